// Stand-in for Unity: a console that acts as the player's mouse and keyboard and prints what the screen shows.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.UI;
using TMPro;

namespace UnityEngine
{
    public static class StandInConsole
    {
        /// <summary>Runs the frame loop, carrying out the console's commands as they come, until quit or end of input.</summary>
        public static void Run(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = input.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
            float waitUntil = 0;
            while (true)
            {
                EngineLoop.Tick();
                if (Time.time < waitUntil || !lines.TryTake(out string line)) { if (lines.IsCompleted && Time.time >= waitUntil) break; continue; }
                line = line.Trim();
                if (line == "quit") break;
                if (line.StartsWith("wait ")) { waitUntil = Time.time + float.Parse(line.Substring(5), CultureInfo.InvariantCulture); continue; }
                Console.Out.Write(Execute(line));
                Console.Out.Flush();
            }
            EngineLoop.Quit();
        }

        /// <summary>Carries out one command (show, type, click, key) and returns what it prints.</summary>
        public static string Execute(string line)
        {
            string[] words = line.Split(' ', 3);
            try
            {
                switch (words[0])
                {
                    case "": return "";
                    case "show": return words.Length > 1 ? Value(words[1]) + "\n" : Show();
                    case "type": Type(words[1], words.Length > 2 ? words[2] : ""); return "";
                    case "click": return Click(words[1], words.Length > 2 ? words[2] : "");
                    case "key": GameObject.FindGameObjectWithTag("GameController").GetComponent<UnityEngine.InputSystem.PlayerInput>().actions[words[1]].Trigger(UnityEngine.InputSystem.InputActionPhase.Performed); return "";
                    default: return "commands: show | type <Script>.<field> <text> | click <Script>.<Method> [args] | key <Submit|Cancel|Tab|Step> | wait <seconds> | quit\n";
                }
            }
            catch (Exception e) { return "error: " + (e is TargetInvocationException t ? t.InnerException : e) + "\n"; }
        }

        /// <summary>Each active object's path with the text of its Text / TMP / InputField components (when a root is given: every object under it, hidden ones too).</summary>
        public static string Show(Transform root = null)
        {
            var sb = new StringBuilder();
            foreach (GameObject g in EngineLoop.AllObjects)
            {
                if (root == null ? !g.activeInHierarchy : !Under(g.transform, root)) continue;
                foreach (Component c in g.GetComponents<Component>())
                {
                    string text = c is InputField f ? f.text : c is TMP_InputField tf ? tf.text : c is Text t ? t.text : c is TMP_Text tt ? tt.text : null;
                    if (!string.IsNullOrEmpty(text)) sb.Append(Path(g.transform)).Append(": ").Append(text.Replace("\n", "\\n")).Append('\n');
                }
            }
            return sb.ToString();
        }

        /// <summary>"show &lt;Script&gt;.&lt;field&gt;[.&lt;member&gt;...]": the value there, e.g. a text's colour or a button's interactable.</summary>
        static object Value(string target)
        {
            int dot = target.IndexOf('.', Math.Max(0, target.IndexOf(']')));    // the dot after the script (and its [text])
            string[] names = target.Substring(dot + 1).Split('.');
            object v = Member(target.Substring(0, dot + 1) + names[0], out _);
            foreach (string n in names.Skip(1))
            {
                Type t = v.GetType();
                v = t.GetField(n)?.GetValue(v) ?? t.GetProperty(n)?.GetValue(v) ?? throw new MissingMemberException(target);
            }
            return v;
        }

        static bool Under(Transform t, Transform root) { return t == root || (t.parent != null && Under(t.parent, root)); }

        static string Path(Transform t) { return t.parent == null ? t.gameObject.name : Path(t.parent) + "/" + t.gameObject.name; }

        /// <summary>Types text into the input field held by a script's field.</summary>
        public static void Type(string target, string text)
        {
            object value = Member(target, out _);
            if (value is GameObject go) value = (object)go.GetComponent<InputField>() ?? go.GetComponent<TMP_InputField>();
            if (value is InputField f) { f.Select(); f.text = text; f.onEndEdit.Invoke(text); }    // clicked into, typed, then its end of edit
            else if (value is TMP_InputField tf) { tf.Select(); tf.text = text; }
            else if (value is Slider sl) sl.value = float.Parse(text, CultureInfo.InvariantCulture);    // a slider dragged to that value
            else if (value is Dropdown d) d.value = int.Parse(text);    // the option of that index picked
            else if (value is Toggle tg) tg.isOn = text == "1";    // a toggle checked (1) or not
            else throw new ArgumentException(target + " is not an input field");
        }

        /// <summary>Does what a button wired to the handler does: calls it with the given arguments.</summary>
        public static string Click(string target, string args)
        {
            int dot = target.LastIndexOf('.');
            Component script = Find(target.Substring(0, dot));
            string[] given = args.Length == 0 ? new string[0] : args.Split(' ');
            MethodInfo m = script.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == target.Substring(dot + 1) && x.GetParameters().Length == given.Length);
            if (m == null && given.Length == 0 && script.GetType().GetField(target.Substring(dot + 1))?.GetValue(script) is Object held)
            {
                // a button the script holds: what the scene wired to its onClick
                Button b = held as Button ?? (held as GameObject)?.GetComponent<Button>() ?? throw new MissingMethodException(target);
                if (!b.interactable) return target + " is not interactable\n";
                b.onClick.Invoke();
                return "";
            }
            if (m == null && script is Button pressed && target.EndsWith(".onClick"))
            {
                // a scene button found by its label ("Button[Deposit].onClick"): what the scene wired to it
                if (!pressed.interactable) return target + " is not interactable\n";
                pressed.onClick.Invoke();
                return "";
            }
            if (m == null && given.Length == 0)
            {
                // a pointer handler (OnPointerClick): the pointer's click on that object
                m = script.GetType().GetMethods().FirstOrDefault(x => x.Name == target.Substring(dot + 1) && x.GetParameters().Length == 1
                    && typeof(UnityEngine.EventSystems.BaseEventData).IsAssignableFrom(x.GetParameters()[0].ParameterType));
                if (m != null) { m.Invoke(script, new object[] { null }); return ""; }
            }
            if (m == null) throw new MissingMethodException(target);
            object[] values = m.GetParameters().Select((p, i) => Convert(given[i], p.ParameterType)).ToArray();
            object r = m.Invoke(script, values);
            return r == null || m.ReturnType == typeof(void) ? "" : r + "\n";
        }

        static object Convert(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s);
            if (t == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static object Member(string target, out Component script)
        {
            int dot = target.LastIndexOf('.');
            script = Find(target.Substring(0, dot));
            FieldInfo f = script.GetType().GetField(target.Substring(dot + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                ?? throw new MissingFieldException(target);
            return f.GetValue(script);
        }

        /// <summary>The scene's component of that script type, an active one first; "Type[text]": one whose object shows a text starting with that.</summary>
        static Component Find(string typeName)
        {
            int open = typeName.IndexOf('[');
            string shown = open < 0 ? null : typeName.Substring(open + 1).TrimEnd(']');
            if (open >= 0) typeName = typeName.Substring(0, open);
            var all = EngineLoop.AllObjects.SelectMany(g => g.GetComponents<Component>()).Where(c => c.GetType().Name == typeName)
                .Where(c => shown == null || Show(c.transform).Contains(": " + shown)).ToList();
            return all.FirstOrDefault(c => c.gameObject.activeInHierarchy) ?? all.FirstOrDefault() ?? throw new ArgumentException("no " + typeName + " in the scene");
        }
    }
}
