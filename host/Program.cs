// The start: does Unity's part (the data folder, one builder per scene, the frame loop) and reads commands from
// standard input: wait <seconds>, tap <ObjectName>[#n] [value] | tap <Component>.<Method> [arg], drag x1 y1 x2 y2, show, prefs,
// pause, resume, quit.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
            Start(data);
            Run(Console.In, Console.Out);
            return 0;
        }

        /// <summary>Sets the data folder, registers the scenes and loads the first one.</summary>
        public static void Start(string dataFolder)
        {
            Scenes.Register();
            Engine.Reset(dataFolder);
            Engine.LoadScene("Preload");
        }

        public static void Run(TextReader input, TextWriter output)
        {
            string line;
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#")) continue;
                output.WriteLine("> " + line.Trim());
                if (parts[0] == "quit") break;
                try { Execute(parts, output); }
                catch (Exception e) { output.WriteLine("command failed: " + e.Message); }
            }
            Engine.Quit();
        }

        public static void Execute(string[] parts, TextWriter output)
        {
            switch (parts[0])
            {
                case "wait": Engine.RunSeconds(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                case "tap": output.WriteLine(Tap(parts[1], parts.Length > 2 ? parts[2] : null)); break;
                case "drag":
                    var v = parts.Skip(1).Select(p => float.Parse(p, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    Input.FeedDrag(new Vector2(v[0], v[1]), new Vector2(v[2], v[3]));
                    while (Input.IsFeeding && !Engine.QuitRequested) Engine.Step();
                    break;
                case "show": foreach (var root in Engine.RootObjects().Where(g => g.activeInHierarchy)) Show(root.transform, 0, output); break;
                case "prefs": foreach (var kv in PlayerPrefs.All()) output.WriteLine($"{kv.Key} = {kv.Value}"); break;
                case "pause": Engine.Broadcast("OnApplicationPause", true); Engine.Broadcast("OnApplicationFocus", false); break;
                case "resume": Engine.Broadcast("OnApplicationPause", false); Engine.Broadcast("OnApplicationFocus", true); break;
                default: output.WriteLine("unknown command: " + parts[0]); break;
            }
        }

        /// <summary>Clicks the Button on the named active object ("Name#n": the n-th of that name, in the order `show` prints them) (or sets its Dropdown or InputField to the value), or calls a public handler on the active instance of a component.</summary>
        public static string Tap(string target, string arg)
        {
            var nameParts = target.Split('#');
            int nth = nameParts.Length > 1 ? int.Parse(nameParts[1]) - 1 : 0;
            int dot = target.LastIndexOf('.');
            // With a value, a dropdown on the named object takes the option of that text, an input field takes the text.
            var dropdown = Engine.RootObjects().SelectMany(r => r.GetComponentsInChildren<Dropdown>()).Where(d => d.name == nameParts[0]).ElementAtOrDefault(nth);
            if (dropdown != null && arg != null)
            {
                int i = dropdown.options.FindIndex(o => o.text == arg);
                if (i < 0) return target + " has no option " + arg;
                dropdown.value = i;
                return "chose " + arg;
            }
            var input = Engine.RootObjects().SelectMany(r => r.GetComponentsInChildren<InputField>()).Where(f => f.name == nameParts[0]).ElementAtOrDefault(nth);
            if (input != null && arg != null) { input.text = arg; return "typed " + arg; }
            var button = Engine.RootObjects().SelectMany(r => r.GetComponentsInChildren<Button>()).Where(b => b.name == nameParts[0]).ElementAtOrDefault(nth);
            if (button != null) return button.Press() ? "tapped " + target : target + " is not interactable";
            if (dot < 0) return "no active button " + target;
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(target.Substring(0, dot))).FirstOrDefault(t => t != null);
            var component = type == null ? null : Object.FindObjectOfType(type);
            var method = type?.GetMethods().FirstOrDefault(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Length == (arg == null ? 0 : 1));
            if (component == null || method == null) return "no active " + target;
            Engine.SendMessage(component, method.Name, arg == null ? null : Convert.ChangeType(arg, method.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture));
            return "called " + target;
        }

        static void Show(Transform t, int depth, TextWriter output)
        {
            var text = t.GetComponent<Text>();
            output.WriteLine(new string(' ', depth * 2) + t.name + (text != null && text.text != "" ? $" \"{text.text.Replace("\n", "|")}\"" : ""));
            foreach (Transform child in t) if (child.gameObject.activeSelf) Show(child, depth + 1, output);
        }
    }
}
