// Stand-in for the Input System package (UnityEngine.InputSystem): an action asset read from
// .inputactions JSON, with maps, actions, bindings and 2DVector composites, read through the legacy Input.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        /// <summary>
        /// Reads only map, action and binding names, paths, action links and composite flags, so
        /// interactions and processors in the JSON are ignored here, while Unity applies them.
        /// </summary>
        public static InputActionAsset FromJson(string json)
        {
            InputActionAsset asset = new InputActionAsset();
            using JsonDocument document = JsonDocument.Parse(json);
            foreach (JsonElement mapJson in document.RootElement.GetProperty("maps").EnumerateArray())
            {
                InputActionMap map = new InputActionMap(mapJson.GetProperty("name").GetString());
                foreach (JsonElement actionJson in mapJson.GetProperty("actions").EnumerateArray())
                {
                    map.actions.Add(new InputAction(actionJson.GetProperty("name").GetString()));
                }
                InputBinding composite = null;
                foreach (JsonElement bindingJson in mapJson.GetProperty("bindings").EnumerateArray())
                {
                    InputBinding binding = new InputBinding(bindingJson.GetProperty("name").GetString(), bindingJson.GetProperty("path").GetString());
                    if (bindingJson.GetProperty("isPartOfComposite").GetBoolean())
                    {
                        composite.parts.Add(binding);
                        continue;
                    }
                    if (bindingJson.GetProperty("isComposite").GetBoolean())
                    {
                        composite = binding;
                    }
                    map.FindAction(bindingJson.GetProperty("action").GetString()).bindings.Add(binding);
                }
                asset.maps.Add(map);
            }
            return asset;
        }

        /// <summary>
        /// Compares names exactly and never ids, while Unity's lookup also accepts a map's id and
        /// ignores case.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId)
        {
            return maps.Find(map => map.name == nameOrId);
        }
    }

    public class InputActionMap
    {
        internal readonly string name;
        internal readonly List<InputAction> actions = new List<InputAction>();

        internal InputActionMap(string name)
        {
            this.name = name;
        }

        public InputAction FindAction(string actionNameOrId)
        {
            return actions.Find(action => action.name == actionNameOrId);
        }

        public void Enable()
        {
            foreach (InputAction action in actions)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction action in actions)
            {
                action.Disable();
            }
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
        }

        public event Action<CallbackContext> performed;

        internal readonly string name;
        internal readonly List<InputBinding> bindings = new List<InputBinding>();

        internal InputAction(string name)
        {
            this.name = name;
        }

        // Engine.Reset clears beforeUpdate, so each Enable subscribes afresh (removing first keeps it single).
        internal void Enable()
        {
            Engine.beforeUpdate -= CheckPerformed;
            Engine.beforeUpdate += CheckPerformed;
        }

        internal void Disable()
        {
            Engine.beforeUpdate -= CheckPerformed;
        }

        /// <summary>
        /// Always builds a Vector2 from the sum of the bindings, so any other TValue throws
        /// InvalidCastException here, while Unity reads the value type of the bound control.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 value = new Vector2(0, 0);
            foreach (InputBinding binding in bindings)
            {
                value += binding.ReadVector2();
            }
            return (TValue)(object)value;
        }

        private void CheckPerformed()
        {
            if (bindings.Exists(binding => binding.WentDown()))
            {
                try
                {
                    performed?.Invoke(new CallbackContext());
                }
                catch (Exception e)
                {
                    Engine.Report(e, "performed of " + name);
                }
            }
        }
    }

    internal class InputBinding
    {
        private static readonly Dictionary<string, KeyCode> mouseButtons = new Dictionary<string, KeyCode>
        {
            { "<Mouse>/leftButton", KeyCode.Mouse0 },
            { "<Mouse>/rightButton", KeyCode.Mouse1 },
            { "<Mouse>/middleButton", KeyCode.Mouse2 },
        };

        internal readonly List<InputBinding> parts = new List<InputBinding>();
        private readonly string name;
        private readonly string path;
        private readonly KeyCode key;

        internal InputBinding(string name, string path)
        {
            this.name = name;
            this.path = path;
            if (mouseButtons.ContainsKey(path))
            {
                key = mouseButtons[path];
            }
            else if (path.StartsWith("<Keyboard>/"))
            {
                // <Keyboard>/a -> A, escape -> Escape, upArrow -> UpArrow, leftCtrl -> LeftControl
                string control = path.Substring("<Keyboard>/".Length).Replace("Ctrl", "Control");
                key = Enum.Parse<KeyCode>(char.ToUpperInvariant(control[0]) + control.Substring(1));
            }
        }

        internal Vector2 ReadVector2()
        {
            if (path == "<Mouse>/scroll")
            {
                return Input.scrollDelta;
            }
            if (path != "2DVector")
            {
                return new Vector2(0, 0);
            }
            // Parts are summed without normalizing, so up with right gives (1, 1), where Unity's
            // 2DVector composite by default normalizes that to about (0.71, 0.71).
            Vector2 value = new Vector2(0, 0);
            foreach (InputBinding part in parts)
            {
                if (Input.GetKey(part.key))
                {
                    value += part.Direction();
                }
            }
            return value;
        }

        internal bool WentDown()
        {
            if (path == "<Mouse>/scroll")
            {
                return Input.scrollDelta.x != 0 || Input.scrollDelta.y != 0;
            }
            if (path == "2DVector")
            {
                return parts.Exists(part => part.WentDown());
            }
            return Input.GetKeyDown(key);
        }

        private Vector2 Direction()
        {
            switch (name)
            {
                case "up": return new Vector2(0, 1);
                case "down": return new Vector2(0, -1);
                case "left": return new Vector2(-1, 0);
                default: return new Vector2(1, 0);
            }
        }
    }
}

