using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pelneno.Example
{
    /// <summary>
    /// The typed commands: pointer input at the centre of a named active object, waits, and a
    /// printout of what is on screen. Every exception the engine loop kept is printed after it.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Simulated seconds run after each pointer command, so that animations settle.
        /// </summary>
        public const float SettleSeconds = 3f;

        /// <summary>
        /// Runs one command line; false once the session should end.
        /// </summary>
        public static bool Execute(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }

            switch (words[0])
            {
                case "click" when words.Length == 2:
                    Point(words[1], centre => EventSystem.current.Click(centre));
                    break;
                case "hold" when words.Length == 2:
                    Point(words[1], centre => EventSystem.current.Hold(centre, HoldSeconds));
                    break;
                case "drag" when words.Length == 3:
                    var to = Named(words[2]);
                    if (to != null)
                    {
                        Point(words[1], from => EventSystem.current.Drag(from, Centre(to)));
                    }
                    break;
                case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                    EngineLoop.Run(seconds);
                    break;
                case "show" when words.Length == 1:
                    Console.Write(Show());
                    break;
                case "show" when words.Length == 2:
                    var root = Named(words[1]);
                    if (root != null)
                    {
                        Console.Write(Show(root));
                    }
                    break;
                case "quit" when words.Length == 1:
                    return false;
                default:
                    Console.WriteLine($"unknown command: {line.Trim()}");
                    break;
            }

            foreach (var exception in EngineLoop.Exceptions)
            {
                Console.WriteLine($"exception: {exception}");
            }
            EngineLoop.Exceptions.Clear();
            return true;
        }

        /// <summary>
        /// A hold lasts past the game's hold threshold.
        /// </summary>
        static float HoldSeconds => (GameLoopManager.Instance != null ? GameLoopManager.Instance.Config.holdThreshold : 0.5f) + 0.2f;

        static void Point(string name, Action<Vector2> input)
        {
            var target = Named(name);
            if (target != null)
            {
                input(Centre(target));
                EngineLoop.Run(SettleSeconds);
            }
        }

        /// <summary>
        /// Find, printing one line when no active object has that name.
        /// </summary>
        static GameObject Named(string name)
        {
            var found = Find(name);
            if (found == null)
            {
                Console.WriteLine($"no active object named {name}");
            }
            return found;
        }

        /// <summary>
        /// The first active object whose path is name or ends with "/" + name.
        /// </summary>
        public static GameObject Find(string name)
        {
            return EngineLoop.Hierarchy().Select(o => (o, path: Path(o))).FirstOrDefault(p => p.path == name || p.path.EndsWith("/" + name)).o;
        }

        public static string Path(GameObject gameObject)
        {
            var parent = gameObject.transform.parent;
            return parent == null ? gameObject.name : Path(parent.gameObject) + "/" + gameObject.name;
        }

        /// <summary>
        /// The screen point at the centre of a UI object, or where the camera sees a world one.
        /// </summary>
        public static Vector2 Centre(GameObject gameObject)
        {
            if (gameObject.transform is RectTransform rt)
            {
                var corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                return new Vector2((corners[0].x + corners[2].x) / 2, (corners[0].y + corners[2].y) / 2);
            }
            return Camera.main.WorldToScreenPoint(gameObject.transform.position);
        }

        /// <summary>
        /// Each visible object under root (or everywhere) that shows something: its path, its
        /// text, its sprite's name, a button's state and the animator states that are on. What
        /// sits under a CanvasGroup at alpha 0 or a zero scale is hidden.
        /// </summary>
        public static string Show(GameObject root = null)
        {
            var lines = new List<string>();
            var objects = root == null ? EngineLoop.Hierarchy() : root.GetComponentsInChildren<Transform>().Select(t => t.gameObject);

            foreach (var gameObject in objects)
            {
                if (!Visible(gameObject))
                {
                    continue;
                }

                var parts = new List<string>();
                var text = gameObject.GetComponent<TMP_Text>();
                if (text != null && text.color.a > 0 && text.text.Length > 0)
                {
                    parts.Add($"\"{text.text.Replace("\n", " | ")}\"");
                }
                var image = gameObject.GetComponent<Image>();
                if (image != null && image.color.a > 0 && image.sprite != null)
                {
                    parts.Add($"[{image.sprite.name}]");
                }
                var button = gameObject.GetComponent<Button>();
                if (button != null)
                {
                    parts.Add(button.interactable ? "(button)" : "(button, disabled)");
                }
                var animator = gameObject.GetComponent<Animator>();
                var states = animator == null ? new string[0] : new[] { "rotate", "reward", "collect", "collectOnFake" }.Where(animator.GetBool).ToArray();
                if (states.Length > 0)
                {
                    parts.Add("{" + string.Join(", ", states) + "}");
                }

                if (parts.Count > 0)
                {
                    lines.Add(Path(gameObject) + " " + string.Join(" ", parts));
                }
            }

            return string.Concat(lines.Select(l => l + Environment.NewLine));
        }

        static bool Visible(GameObject gameObject)
        {
            for (var t = gameObject.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if ((group != null && group.alpha <= 0) || t.localScale.x == 0 || t.localScale.y == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
