// Stand-in for the Unity engine: the console player that runs the scenes and takes typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        public static bool quit => Engine.quit;
        public static void AddScene(string name, Action build) => Engine.scenes.Add((name, build));
        public static void Reset() => Engine.Reset();
        public static void Frame(float deltaTime = 1f / 60f) => Engine.Frame(deltaTime);

        public static bool RunUntil(Func<bool> condition, int maxFrames = 600, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Thread.Sleep(1);
                Frame(deltaTime);
            }
            return condition();
        }

        public static string Command(string line) => Execute(line, () => { Frame(); return 1f / 60f; });

        public static void Run()
        {
            var lines = new ConcurrentQueue<string>();
            bool end = false;
            var reader = new Thread(() =>
            {
                string l;
                while ((l = Console.ReadLine()) != null) lines.Enqueue(l);
                Volatile.Write(ref end, true);
            }) { IsBackground = true };
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            Func<float> step = () =>
            {
                double now;
                while ((now = clock.Elapsed.TotalSeconds) < last + 1.0 / 60) Thread.Sleep(1);
                float dt = (float)Math.Min(now - last, 1.0 / 3);
                last = now;
                Frame(dt);
                return dt;
            };
            Engine.LoadScene(0);
            reader.Start();
            while (!Engine.quit)
            {
                if (lines.TryDequeue(out string line))
                {
                    string output = Execute(line, step);
                    if (output.Length > 0) Console.WriteLine(output);
                }
                else if (Volatile.Read(ref end) && lines.IsEmpty) break;
                else step();
            }
        }

        // one command; step runs one frame and returns its length
        static string Execute(string line, Func<float> step)
        {
            line = line.Trim();
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            string rest = line.Substring(w[0].Length).Trim();
            float[] n = w.Skip(1).Select(Number).ToArray();
            Camera cam = Camera.main;
            switch (w[0])
            {
                case "click":
                    Button button = Active().Where(g => g.m_Name == rest).Select(g => g.GetComponent<Button>())
                        .FirstOrDefault(b => b != null && b.interactable && b.enabled);
                    if (button == null) return "no active button named " + rest;
                    // the mouse is pressed and released over the button, both frames over the UI
                    Engine.click = button;
                    Press(Input.mouse);
                    step();
                    Engine.overUI = true;
                    Release(Input.mouse);
                    step();
                    return "";
                case "type":
                    InputField field = w.Length < 2 ? null : Active().Where(g => g.m_Name == w[1])
                        .Select(g => g.GetComponent<InputField>()).FirstOrDefault(f => f != null);
                    if (field == null) return "no active input field named " + (w.Length < 2 ? "" : w[1]);
                    field.text = rest.Substring(w[1].Length).Trim();
                    return "";
                case "tap":
                    if (n.Length != 2 || n.Any(float.IsNaN)) return "usage: tap X Z";
                    if (cam == null) return "no main camera";
                    Vector3 at = cam.WorldToScreen(n[0], n[1]);
                    Press(at);
                    step();
                    Release(at);
                    step();
                    return "";
                case "drag":
                    if (n.Length != 4 || n.Any(float.IsNaN)) return "usage: drag X1 Z1 X2 Z2";
                    if (cam == null) return "no main camera";
                    Vector3 from = cam.WorldToScreen(n[0], n[1]), to = cam.WorldToScreen(n[2], n[3]);
                    Press(from);
                    float held = step();
                    for (int i = 1; i <= 10 || held < 0.25f; i++)
                    {
                        Input.mouse = Vector3.Lerp(from, to, i / 10f);
                        held += step();
                    }
                    Release(to);
                    step();
                    return "";
                case "scroll":
                    if (n.Length != 1 || float.IsNaN(n[0])) return "usage: scroll D";
                    Input.axes["Mouse ScrollWheel"] = n[0];
                    step();
                    return "";
                case "key":
                    if (w.Length < 2) return "usage: key NAME [VALUE]";
                    bool valued = w.Length > 2 && !float.IsNaN(n[n.Length - 1]);
                    string name = valued ? string.Join(" ", w, 1, w.Length - 2) : rest;
                    if (name == "Horizontal" || name == "Vertical" || name == "Mouse ScrollWheel")
                    {
                        Input.axes[name] = valued ? n[n.Length - 1] : 1;
                        Input.forceFixed = true;
                    }
                    else Input.buttons.Add(name);
                    step();
                    return "";
                case "rightclick":
                    Input.keys.Add(KeyCode.Mouse1);
                    step();
                    return "";
                case "wait":
                    if (n.Length != 1 || float.IsNaN(n[0])) return "usage: wait SECONDS";
                    for (float t = 0; t < n[0] && !Engine.quit; ) t += step();
                    return "";
                case "show":
                    return Show();
                case "quit":
                    Engine.quit = true;
                    return "";
                default:
                    return "unknown command: " + w[0];
            }
        }

        static float Number(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN;

        static void Press(Vector3 at) { Input.mouse = at; Input.down = Input.held = true; }
        static void Release(Vector3 at) { Input.mouse = at; Input.up = true; Input.held = false; }

        // the loaded scene's roots, then the kept ones
        static List<Transform> Roots() => Engine.roots.Where(r => !r.go.kept).Concat(Engine.roots.Where(r => r.go.kept)).ToList();

        static IEnumerable<GameObject> Active() => Roots().SelectMany(Walk);

        static IEnumerable<GameObject> Walk(Transform t)
        {
            if (!t.go.m_Active) yield break;
            yield return t.go;
            foreach (Transform child in t.m_Children.ToArray())
                foreach (GameObject g in Walk(child)) yield return g;
        }

        static string Show()
        {
            var sb = new StringBuilder("scene " + (Engine.scene >= 0 ? Engine.scenes[Engine.scene].name : "none") + "\n");
            bool kept = false;
            foreach (Transform root in Roots())
            {
                if (root.go.kept && !kept && root.go.m_Active) { sb.Append("kept\n"); kept = true; }
                Tree(sb, root, 1);
            }
            return sb.ToString().TrimEnd();
        }

        static void Tree(StringBuilder sb, Transform t, int depth)
        {
            GameObject g = t.go;
            if (!g.m_Active) return;
            sb.Append(' ', depth * 2).Append(g.m_Name).Append(' ').Append(t.position);
            string[] scripts = g.components.Where(c => c is MonoBehaviour && c.GetType().Assembly != typeof(Player).Assembly)
                .Select(c => c.GetType().Name).ToArray();
            if (scripts.Length > 0) sb.Append(" [").Append(string.Join(", ", scripts)).Append(']');
            foreach (Component c in g.components)
            {
                if (c is TextMeshProUGUI text) sb.Append(" text \"").Append(text.text.Replace("\n", "\\n")).Append("\" ").Append(text.color);
                else if (c is InputField field) sb.Append(" input \"").Append(field.text).Append('"');
                else if (c is Image image) sb.Append(" image ").Append(image.color);
                else if (c is Button b) sb.Append(b.interactable ? " button interactable" : " button not interactable");
                else if (c is Renderer r)
                {
                    if (!r.enabled) sb.Append(" hidden");
                    foreach (Material m in r.m_Materials) sb.Append(" material ").Append(m == null ? "none" : m.color.ToString());
                }
            }
            sb.Append('\n');
            foreach (Transform child in t.m_Children.ToArray()) Tree(sb, child, depth + 1);
        }
    }
}
