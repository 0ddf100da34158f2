// The start: builds the scenes, runs the engine stand-in's frame loop about every 20 ms, and reads
// the device's commands from standard input, one a line (see README.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Loads the login scene, then loops until quit. A new command is taken only when the last
        /// one's queued actions are used up and any wait has passed. Each pass runs at most one
        /// queued action, then steps the engine and sleeps 20 ms, so a click (press, then release)
        /// spans two passes and two Step calls.
        /// </summary>
        public static void Main(string[] args)
        {
            // The data folder sits beside the executable, and Register reads the JSON catalogues
            // from it, so a missing or unreadable file throws here, before any scene is loaded.
            Scenes.Register(Path.Combine(AppContext.BaseDirectory, "Data"));
            Engine.LoadScene(Scenes.Login);
            Engine.Step();

            var lines = new BlockingCollection<string>();
            // ReadLine blocks, so input is read on its own thread and handed over through the
            // blocking collection; as a background thread it does not keep the process alive once
            // the loop ends.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                // End of input, where ReadLine gives null, becomes a quit command, so the loop
                // still ends and DestroyAll runs.
                lines.Add("quit");
            }) { IsBackground = true }.Start();

            var frames = new Queue<Action>();
            DateTime waitUntil = DateTime.MinValue;
            while (true)
            {
                string command;
                // TryTake comes last, so through short-circuiting no line is taken while actions
                // remain or a wait runs; after "click 3", for example, the next line waits until
                // both click actions have run.
                if (frames.Count == 0 && DateTime.UtcNow >= waitUntil && lines.TryTake(out command))
                {
                    if (command.Trim() == "quit")
                        break;
                    try
                    {
                        // Every case parses and resolves its arguments before queuing anything, so
                        // a command that throws queues nothing and the loop goes on with the next
                        // line.
                        waitUntil = Run(command.Trim(), frames);
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine("Bad command '" + command + "': " + exception.Message);
                    }
                }
                if (frames.Count > 0)
                    frames.Dequeue()();
                Engine.Step();
                Thread.Sleep(20);
            }
            Engine.DestroyAll();
        }

        /// <summary>
        /// Queues what the command does, one action a frame; returns until when the next command waits.
        /// </summary>
        private static DateTime Run(string command, Queue<Action> frames)
        {
            string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Everything after the first space, with inner spaces kept: for "press Fire 1", words
            // has three entries but rest is "Fire 1". Main trims the command, so the first space
            // ends the verb.
            string rest = words.Length > 1 ? command.Substring(command.IndexOf(' ') + 1) : string.Empty;
            switch (words.Length > 0 ? words[0] : string.Empty)
            {
                case "show":
                    Show();
                    break;
                case "scene":
                    foreach (GameObject root in Engine.LiveObjects.Where(o => o.transform.parent == null))
                        Tree(root.transform, 0);
                    break;
                case "click":
                {
                    Vector2 at = Target(words[1]);
                    int button = words.Length > 2 ? int.Parse(words[2]) : 0;
                    // Point and button are fixed now, when the command is read; pressing and
                    // releasing in separate frames makes the click span two Engine.Step calls.
                    frames.Enqueue(() => { Input.MouseScreen = at; Input.SetMouseButton(button, true); });
                    frames.Enqueue(() => Input.SetMouseButton(button, false));
                    break;
                }
                case "drag":
                {
                    Vector2 from = Target(words[1]), to = Target(words[2]);
                    frames.Enqueue(() => { Input.MouseScreen = from; Input.SetMouseButton(0, true); });
                    frames.Enqueue(() => Input.MouseScreen = to);
                    frames.Enqueue(() => Input.SetMouseButton(0, false));
                    break;
                }
                case "type":
                {
                    Rect rect = Control(words[1]).Rect;
                    // Text is rest after the target word: "type 2 hello world" gives rest "2 hello
                    // world" and text "hello world".
                    string text = words.Length > 2 ? rest.Substring(rest.IndexOf(' ') + 1) : string.Empty;
                    frames.Enqueue(() => Engine.Type(rect, text));
                    break;
                }
                case "key":
                {
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]);
                    frames.Enqueue(() => Engine.KeyDown(key));
                    break;
                }
                case "press":
                    frames.Enqueue(() => Input.SetButton(rest, true));
                    break;
                case "release":
                    frames.Enqueue(() => Input.SetButton(rest, false));
                    break;
                case "axis":
                {
                    // The name is everything before the last space and the value is the last word:
                    // "axis Mouse X 0.5" gives name "Mouse X" and value 0.5. With no space in
                    // rest, LastIndexOf gives -1 and Substring throws.
                    string name = rest.Substring(0, rest.LastIndexOf(' '));
                    float value = float.Parse(words.Last(), System.Globalization.CultureInfo.InvariantCulture);
                    frames.Enqueue(() => Input.SetAxis(name, value));
                    break;
                }
                case "wait":
                    // Queues nothing; the returned deadline holds back the next command, so "wait
                    // 500" delays it by at least 500 ms.
                    return DateTime.UtcNow.AddMilliseconds(int.Parse(words[1]));
                default:
                    Console.WriteLine("Commands: show, scene, click T [B], drag T U, type T TEXT, key K, press NAME, release NAME, axis NAME VALUE, wait MS, quit");
                    break;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// One line per control, led by its index, which is the number click, drag and type accept.
        /// Empty tooltips, absent images and null names are left off, and line breaks print as a
        /// backslash and n, so each control stays on one line.
        /// </summary>
        private static void Show()
        {
            List<GuiControl> controls = Engine.Controls;
            for (int i = 0; i < controls.Count; i++)
            {
                GuiControl c = controls[i];
                Console.WriteLine(i + " " + c.Kind + " " + c.Rect + " \"" + c.Text.Replace(Environment.NewLine, "\\n") + "\""
                    + (c.Tooltip.Length > 0 ? " tooltip=\"" + c.Tooltip.Replace(Environment.NewLine, "\\n") + "\"" : string.Empty)
                    + (c.HasImage ? " image" : string.Empty) + (c.Name != null ? " name=" + c.Name : string.Empty));
            }
            Console.WriteLine("cursor " + (Screen.showCursor ? "shown" : "hidden"));
        }

        private static void Tree(Transform transform, int depth)
        {
            Console.WriteLine(new string(' ', depth * 2) + transform.name + " [" + transform.tag + "] " + transform.position + " " + transform.eulerAngles
                + (transform.gameObject.activeInHierarchy ? string.Empty : " (inactive)"));
            for (int i = 0; i < transform.childCount; i++)
                Tree(transform.GetChild(i), depth + 1);
        }

        /// <summary>
        /// Without a comma the target is an index into Engine.Controls, and a bad index throws.
        /// With x,y it is the last control in list order whose Rect holds the point, and Last
        /// throws if none does. Target calls back here only in the index form, so the two never
        /// loop.
        /// </summary>
        private static GuiControl Control(string target)
        {
            if (!target.Contains(','))
                return Engine.Controls[int.Parse(target)];
            Vector2 at = Target(target);
            return Engine.Controls.Last(c => c.Rect.Contains(at));
        }

        /// <summary>
        /// A control's number from `show` (its centre), or x,y on the screen.
        /// </summary>
        private static Vector2 Target(string target)
        {
            if (!target.Contains(','))
            {
                Rect rect = Control(target).Rect;
                // The centre of the control: a rect at 100,40 sized 80 by 20 gives 140,50.
                return new Vector2(rect.x + rect.width / 2, rect.y + rect.height / 2);
            }
            // "120,45" gives 120 and 45; parts after a second comma are ignored.
            string[] xy = target.Split(',');
            return new Vector2(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
