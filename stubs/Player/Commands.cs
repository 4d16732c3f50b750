// Stand-in for the Unity player's input and screen: the typed commands (show, click, type, call, key,
// swipe, wait, quit) that drive the frame loop and the app's UI, and the text form of what is shown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BestHTTP;
using BestHTTP.Statistics;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public class Commands
    {
        readonly TextWriter output;

        public Commands(TextWriter output) { this.output = output; }

        /// <summary>Runs one command line; false on quit.</summary>
        public bool Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            string[] parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = parts[0], arg = parts.Length > 1 ? parts[1] : null, rest = parts.Length > 2 ? parts[2] : null;
            try
            {
                switch (verb)
                {
                    case "show": output.Write(Show()); Console.Error.WriteLine(); break;   // an empty log line marks where the screen was taken
                    case "click": Click(Find(rest == null ? arg : arg + " " + rest)); break;   // a name may hold spaces
                    case "type": Type(Find(arg), rest ?? ""); break;
                    case "call": Call(arg, rest); break;
                    case "key": EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
                    case "swipe": Lean.LeanTouch.SimulateSwipe(Swipe(arg)); break;
                    case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); return !EngineHost.QuitRequested;
                    case "quit": Application.Quit(); Wait(0.1f); return !EngineHost.QuitRequested;
                    default: output.WriteLine("unknown command: " + verb); return true;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException || e is TargetInvocationException)
            {
                output.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
            Wait(EngineHost.FrameStep);
            output.Flush();
            return !EngineHost.QuitRequested;
        }

        /// <summary>Runs frames for that many simulated seconds. The clock waits for HTTP requests that are
        /// out (up to 2 s each frame), so a reply arrives in the frame after its request, however slow the machine.</summary>
        public void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / EngineHost.FrameStep));
            for (int i = 0; i < frames && !EngineHost.QuitRequested; i++)
            {
                for (int ms = 0; ms < 2000 && HTTPManager.GetGeneralStatistics(StatisticsQueryFlags.All).ActiveConnections > 0; ms += 2)
                    System.Threading.Thread.Sleep(2);
                EngineHost.Frame();
            }
        }

        static Vector2 Swipe(string dir)
        {
            switch (dir.ToLowerInvariant())
            {
                case "left": return new Vector2(-200, 0);
                case "right": return new Vector2(200, 0);
                case "up": return new Vector2(0, 200);
                case "down": return new Vector2(0, -200);
                default: throw new ArgumentException("swipe left|right|up|down");
            }
        }

        public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        static IEnumerable<GameObject> Roots() =>
            UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.root.gameObject).Distinct();

        static IEnumerable<Transform> Walk(Transform t)
        {
            yield return t;
            for (int i = 0; i < t.childCount; i++)
                foreach (Transform c in Walk(t.GetChild(i))) yield return c;
        }

        /// <summary>The active object whose path ends with the given path (a name, or names joined by '/');
        /// "path#N": the Nth of them in scene order (copies that share a name).</summary>
        public static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("a path is needed");
            int hash = path.LastIndexOf('#'), n = 0;
            if (hash > 0 && int.TryParse(path.Substring(hash + 1), out n)) path = path.Substring(0, hash);
            List<GameObject> found = Roots().SelectMany(r => Walk(r.transform)).Select(t => t.gameObject)
                .Where(g => g.activeInHierarchy && ("/" + PathOf(g.transform)).EndsWith("/" + path)).ToList();
            if (found.Count == 0) throw new ArgumentException("nothing active at " + path);
            if (n > 0) return n <= found.Count ? found[n - 1] : throw new ArgumentException("only " + found.Count + " active at " + path);
            return found.FirstOrDefault(g => g.GetComponent<Selectable>() != null) ?? found[0];
        }

        public static void Click(GameObject go)
        {
            PointerEventData data = new PointerEventData(EventSystem.current) { pointerPress = go };
            IPointerClickHandler handler = go.GetComponents<IPointerClickHandler>().FirstOrDefault();
            if (handler == null) throw new ArgumentException(go.name + " has nothing to click");
            EventSystem.current.SetSelectedGameObject(go, data);
            handler.OnPointerClick(data);
        }

        /// <summary>Types into an input field, or picks the dropdown option with that text (as a player would).</summary>
        public static void Type(GameObject go, string text)
        {
            TMP_Dropdown dropdown = go.GetComponent<TMP_Dropdown>();
            if (dropdown != null)
            {
                int index = dropdown.options.FindIndex(o => o.text == text);
                if (index < 0) throw new ArgumentException(go.name + " has no option " + text);
                dropdown.value = index;
                return;
            }
            InputField field = go.GetComponent<InputField>();
            if (field == null) throw new ArgumentException(go.name + " is not an input field");
            EventSystem.current.SetSelectedGameObject(go);
            field.text = text;
            EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>Calls a public method of the active component of that type, as a scene button would.</summary>
        public static object Call(string typeName, string rest)
        {
            string[] words = (rest ?? "").Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) throw new ArgumentException("call TYPE METHOD [ARGS]");
            Type type = typeof(GeneralData).Assembly.GetType(typeName) ?? throw new ArgumentException("no type " + typeName);
            string[] args = words.Length > 1 ? words[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
            MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == words[0] && m.GetParameters().Length == args.Length)
                ?? throw new ArgumentException("no method " + typeName + "." + words[0] + " with " + args.Length + " arguments");
            // A static method (of a static class too) needs no active component.
            Component target = method.IsStatic ? null : UnityEngine.Object.FindObjectsOfType(type).OfType<Component>().FirstOrDefault()
                ?? throw new ArgumentException("no active " + typeName);
            object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
            return method.Invoke(method.IsStatic ? null : target, values);
        }

        static object Convert(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (typeof(GameObject) == type) return Find(text);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>A text on one line: its line breaks written as \n.</summary>
        static string Quote(string text) => "\"" + (text ?? "").Replace("\r", "").Replace("\n", "\\n") + "\"";

        /// <summary>The active objects with their texts, inputs, toggles, buttons and pictures, one a line, and an empty line.</summary>
        public static string Show()
        {
            StringWriter w = new StringWriter();
            foreach (GameObject root in Roots())
                foreach (Transform t in Walk(root.transform))
                {
                    GameObject g = t.gameObject;
                    if (!g.activeInHierarchy) continue;
                    List<string> items = new List<string>();
                    foreach (Component c in g.GetComponents<Component>())
                    {
                        if (c is Behaviour b && !b.enabled) continue;
                        switch (c)
                        {
                            case Text x: items.Add("text " + Quote(x.text)); break;
                            case TMP_Text x: items.Add("text " + Quote(x.text)); break;
                            case InputField x: items.Add("input " + Quote(x.text)); break;
                            case Toggle x: items.Add("toggle " + (x.isOn ? "on" : "off") + (x.interactable ? "" : " (disabled)")); break;
                            case Button x: items.Add("button" + (x.interactable ? "" : " (disabled)")); break;
                            case TMP_Dropdown x: items.Add("dropdown " + x.value + (x.options.Count > x.value && x.value >= 0 ? " \"" + x.options[x.value].text + "\"" : "")); break;
                            case Slider x: items.Add("slider " + x.value.ToString(CultureInfo.InvariantCulture)); break;
                            case Image x when x.type == Image.Type.Filled: items.Add("fill " + x.fillAmount.ToString("0.##", CultureInfo.InvariantCulture)); break;
                        }
                    }
                    // A picture shows its sprite (named after its asset), last on the line.
                    Image picture = g.GetComponent<Image>();
                    if (picture && picture.enabled && picture.sprite && picture.type != Image.Type.Filled) items.Add("image " + picture.sprite.name);
                    if (items.Count > 0) w.WriteLine(PathOf(t) + ": " + string.Join(", ", items));
                }
            w.WriteLine();
            return w.ToString();
        }
    }
}
