// Stand-in for the device and the Unity player loop: Engine.Run runs frames at 60 a second and reads the
// typed commands (one a line, see the README) that stand for the keyboard, the mouse and the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;

namespace UnityEngine
{
    public static partial class Engine
    {
        // Loads the first scene and runs frames until Application.Quit. Commands may be null: then none are read.
        public static void Run(string firstScene, TextReader commands)
        {
            var lines = new BlockingCollection<string>();
            if (commands != null)
                new Thread(() =>
                {
                    string line;
                    while ((line = commands.ReadLine()) != null)
                        lines.Add(line);
                }) { IsBackground = true }.Start();
            LoadSceneNow(firstScene);
            IEnumerator<bool> command = null;
            var clock = Stopwatch.StartNew();
            double next = 0;
            while (!quitRequested)
            {
                Input.Clear();
                bool fast = false;
                if (command == null && lines.TryTake(out var text))
                    command = Execute(text);
                if (command != null)
                {
                    if (command.MoveNext())
                        fast = command.Current;
                    else
                        command = null;
                }
                Frame();
                next += 1.0 / 60;
                if (fast && !Unity.Netcode.Transport.Remote)
                    next = clock.Elapsed.TotalSeconds;
                else if (next > clock.Elapsed.TotalSeconds)
                    Thread.Sleep(TimeSpan.FromSeconds(next - clock.Elapsed.TotalSeconds));
            }
        }

        // A typed command, one step for each frame; a step that yields true lets frames run as fast as they can.
        private static IEnumerator<bool> Execute(string line)
        {
            var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
            if (words.Length == 0 || words[0].StartsWith("#"))
                yield break;
            var target = words.Length > 1 ? Live().FirstOrDefault(g => g.name == words[1] && g.activeInHierarchy) : null;
            string rest = string.Join(" ", words.Skip(2));
            if (target == null && new[] { "point", "click", "type", "choose", "menu" }.Contains(words[0]))
            {
                Console.WriteLine($"No active object named \"{(words.Length > 1 ? words[1] : "")}\".");
                yield break;
            }
            switch (words[0])
            {
                case "wait":
                    var end = Time.time + float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
                    while (Time.time < end - 0.0001f)
                        yield return true;
                    break;
                case "down":
                    Input.Press(Key(words[1]));
                    break;
                case "up":
                    Input.Release(Key(words[1]));
                    break;
                case "press":
                    Input.Press(Key(words[1]));
                    yield return false;
                    Input.Release(Key(words[1]));
                    break;
                case "mouse":
                    Input.mousePosition = new Vector3(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture), 0);
                    break;
                case "point":
                case "click":
                    Input.mousePosition = PointOf(target);
                    if (words[0] == "click")
                    {
                        yield return false;
                        Input.Press(KeyCode.Mouse0);
                        yield return false;
                        Input.Release(KeyCode.Mouse0);
                    }
                    break;
                case "scroll":
                    Input.scrollDelta = new Vector2(0, float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "type":
                    target.GetComponent<TMP_InputField>().text = rest;
                    break;
                case "choose":
                    target.GetComponent<TMP_Dropdown>().value = int.Parse(words[2]);
                    break;
                case "menu":
                    // Unity runs a ContextMenu method only when it is picked from the Inspector in
                    // the Editor; here the menu command invokes every method, public or private,
                    // on any component of the object whose attribute's name matches the rest of
                    // the line.
                    foreach (var c in target.GetComponents<Component>())
                        foreach (var m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                            if (m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == rest))
                                m.Invoke(c, null);
                    break;
                case "screen":
                    PrintScreen();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine($"Unknown command: {line}");
                    break;
            }
        }

        private static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);

        // The centre of a UI element's rect, or a world object's position as Camera.main sees it.
        private static Vector3 PointOf(GameObject target)
        {
            if (target.GetComponentInParent<Canvas>() != null)
                return target.transform.position;
            var point = Camera.main.WorldToScreenPoint(target.transform.position);
            return new Vector3(point.x, point.y, 0);
        }

        private static void PrintScreen()
        {
            Gizmos.drawn.Clear();
            foreach (var go in Live().Where(g => g.activeInHierarchy))
                foreach (var c in go.components.ToList())
                {
                    if (c is IScreenItem item)
                        Console.WriteLine(item.ScreenLine());
                    // Unity calls OnDrawGizmos only in the Editor while it draws gizmos; here each
                    // screen command calls it on the components of active objects and prints what
                    // they draw, after each screen line, instead of drawing it.
                    if (c.enableNotified)
                        Send(c, "OnDrawGizmos");
                }
            foreach (var gizmo in Gizmos.drawn)
                Console.WriteLine(gizmo);
        }
    }
}
