// Stand-in for two Unity namespaces that the game imports but uses no type of: UnityEngine.Serialization
// and UnityEngine.InputSystem.Utilities. An empty namespace can be imported only from the same assembly,
// so src/Game.csproj compiles this file in.
namespace UnityEngine.Serialization { }

namespace UnityEngine.InputSystem.Utilities { }
