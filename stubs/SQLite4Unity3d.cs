// Stand-in for the SQLite4Unity3d plug-in: its work is done by the NuGet package sqlite-net-pcl
// (namespace SQLite, imported by src/Game.csproj). The game still imports the plug-in's namespace, so it is declared here.
namespace SQLite4Unity3d { }
