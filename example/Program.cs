/*
 * Runs the game from a console: it parses the command-line options, registers the scenes and data,
 * loads scene 0, then drives the engine's frames in real time at the target frame rate. A
 * background thread fills a concurrent queue from standard input, and the main loop takes at most
 * one queued command per frame, so every command runs on the frame thread. Run returns a time
 * before which no further command is taken, which is how wait lets frames run on. Commands address
 * objects by the slash paths that Walk builds, and Screen prints what each active object shows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Finger.Profile;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host: it does the engine's part for a player (the build list, the resources, the frame
/// loop in real time) and reads commands on standard input, one a line, run between frames.
/// </summary>
public static class Program
{
    const string Usage = "usage: example [--server HOST[:PORT]] [--mode local|client|server] [--save local|server] [--prefs FILE]";

    public static string ServerHost = "127.0.0.1";
    public static int ServerPort = 22992;
    public static Network.NetworkMode Mode = Network.NetworkMode.Local;

    static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();

    public static int Main(string[] args)
    {
        string prefs = "prefs.json";
        try
        {
            // Options come in pairs, so i steps by 2; a flag without a value makes args[i + 1]
            // throw, and the catch turns that, an unknown flag, a bad port or a bad enum name into
            // the usage text and exit code 1.
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--server":
                        // "HOST:7000" sets both host and port; "HOST" alone keeps the port 22992.
                        var parts = value.Split(':');
                        ServerHost = parts[0];
                        if (parts.Length > 1) ServerPort = int.Parse(parts[1]);
                        break;
                    // Enum names match ignoring case, so "server" and "Server" both parse.
                    case "--mode": Mode = Enum.Parse<Network.NetworkMode>(value, true); break;
                    case "--save": PlayerProfile.saveMethod = Enum.Parse<PlayerProfile.SaveMethod>(value, true); break;
                    case "--prefs": prefs = value; break;
                    default: throw new ArgumentException(args[i]);
                }
            }
        }
        catch (Exception)
        {
            Console.WriteLine(Usage);
            return 1;
        }

        EngineHost.PlayerPrefsPath = prefs;
        EngineHost.RegisterScene("Menu", MenuScene.Build);
        // The arenas, built in code as the menu is.
        EngineHost.RegisterScene("TagArena", TagArena.Build);
        EngineHost.RegisterScene("FootballArena", FootballArena.Build);
        // Order matters: the scenes, the data and the ball and car must all be in place before
        // scene 0 loads, because building the menu makes the managed objects, which take
        // GameData.NetworkPrefabs as it stands then.
        GameData.Register();
        FootballArena.AddPrefabs();
        SceneManager.LoadScene(0);

        // Console.ReadLine blocks, so it runs on its own thread; at end of input it queues "quit",
        // so a piped script ends the program.
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Enqueue(line);
            commands.Enqueue("quit");
        });
        // A background thread does not keep the process alive after Main returns.
        reader.IsBackground = true;
        reader.Start();

        var clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (!EngineHost.QuitRequested)
        {
            // A command is taken only once the clock has passed waitUntil, and at most one per
            // frame; commands sent during a wait stay queued.
            if (clock.Elapsed.TotalSeconds >= waitUntil && commands.TryDequeue(out var command))
            {
                try
                {
                    // Run returns now for every command but a valid wait, which returns now plus
                    // its seconds.
                    waitUntil = Run(command.Trim(), clock.Elapsed.TotalSeconds);
                }
                catch (Exception e)
                {
                    // The engine logs an exception thrown by a tap's handler and goes on.
                    UnityEngine.Debug.LogException(e);
                }
            }
            // A command may have asked to quit; stopping here skips the frame that would otherwise
            // follow.
            if (EngineHost.QuitRequested) break;

            double now = clock.Elapsed.TotalSeconds;
            // The frame gets the real time since the last frame; the first delta is the time since
            // the clock started, since last begins at 0.
            EngineHost.Frame((float)(now - last));
            last = now;

            // At 60 frames per second each frame's share is about 0.0167 s, so a frame that took
            // 0.005 s sleeps about 0.0117 s, and one that ran over sleeps not at all.
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double rest = last + 1.0 / rate - clock.Elapsed.TotalSeconds;
            if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
        }
        return 0;
    }

    /// <summary>
    /// Runs one command; returns the time until which frames run before the next command.
    /// </summary>
    static double Run(string command, double now)
    {
        // Only the command word is split off, so "type Path some text" keeps "Path some text"
        // whole in rest; an empty line returns now and does nothing.
        string[] words = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return now;
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "screen":
                Screen();
                return now;
            case "click":
                // Only the button's onClick handlers run; a missing object, a missing Button or a
                // non-interactable button prints a message instead.
                var button = Find(rest)?.GetComponent<Button>();
                if (button == null) Console.WriteLine("no button " + rest);
                else if (!button.interactable) Console.WriteLine(rest + " is not interactable");
                else button.onClick.Invoke();
                return now;
            case "type":
                // The path ends at the first space and the rest is the text, so a path must hold
                // no space; "type Popup/Name Bob" sets that field to "Bob", and a bare path sets
                // it to empty.
                int space = rest.IndexOf(' ');
                var field = Find(space < 0 ? rest : rest.Substring(0, space))?.GetComponent<TMP_InputField>();
                if (field == null) Console.WriteLine("no input field " + rest);
                else
                {
                    // Typing changes the text; ending the edit (leaving the field or Enter) reports it.
                    string text = space < 0 ? "" : rest.Substring(space + 1);
                    field.text = text;
                    field.onEndEdit.Invoke(text);
                }
                return now;
            case "touch":
                // Exactly two paths, both with colliders, are needed; the contact is sent with
                // phase Enter, with a first.
                var paths = rest.Split(' ');
                var a = paths.Length == 2 ? Find(paths[0])?.GetComponent<Collider>() : null;
                var b = paths.Length == 2 ? Find(paths[1])?.GetComponent<Collider>() : null;
                if (a == null || b == null) Console.WriteLine("touch needs two paths of objects with colliders");
                else EngineHost.Contact(a, b, ContactPhase.Enter);
                return now;
            case "key":
                // The name is parsed as a KeyCode ignoring case, so "escape" is accepted.
                if (Enum.TryParse<KeyCode>(rest, true, out var key)) EngineHost.PressKey(key);
                else Console.WriteLine("no key " + rest);
                return now;
            case "wait":
                // Seconds parse in the invariant culture, so "wait 1.5" means one and a half
                // seconds on any locale.
                if (float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) return now + seconds;
                Console.WriteLine("wait SECONDS");
                return now;
            case "quit":
                Application.Quit();
                return now;
            default:
                Console.WriteLine("commands: screen, click PATH, type PATH TEXT, touch PATH PATH, key NAME, wait SECONDS, quit");
                return now;
        }
    }

    /// <summary>
    /// The active objects in the loaded scenes as the screen shows them: their path, with "#n" on
    /// the n-th later sibling of the same name.
    /// </summary>
    static IEnumerable<(string path, GameObject obj)> Objects()
    {
        // The roots are the Transforms with no parent, in the order FindObjectsOfType returns
        // them; that call leaves out inactive objects, and Walk skips inactive children.
        var roots = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToList();
        return Walk(roots, "");
    }

    static IEnumerable<(string, GameObject)> Walk(List<Transform> siblings, string prefix)
    {
        // Names are counted among these siblings only: the first "Close" is plain, the second
        // "Close#1", the third "Close#2".
        var seen = new Dictionary<string, int>();
        foreach (var t in siblings)
        {
            seen.TryGetValue(t.name, out int n);
            seen[t.name] = n + 1;
            string path = prefix + t.name + (n > 0 ? "#" + n : "");
            yield return (path, t.gameObject);

            // Only active children are walked, so hidden windows and everything under them are
            // left out of paths and of the screen.
            var children = new List<Transform>();
            for (int i = 0; i < t.childCount; i++)
            {
                if (t.GetChild(i).gameObject.activeInHierarchy) children.Add(t.GetChild(i));
            }
            foreach (var child in Walk(children, path + "/")) yield return child;
        }
    }

    static GameObject Find(string path)
    {
        // Paths with "#" search the full walk, since GameObject.Find returns only one object for a
        // repeated name; other paths go straight to GameObject.Find.
        return path.Contains('#') ? Objects().FirstOrDefault(o => o.path == path).obj : GameObject.Find(path);
    }

    static void Screen()
    {
        // An object is printed only if it shows something: non-empty text in quotes, any input
        // field even when empty, a sprite's name, a fill other than 1 to two decimals, and a
        // button's state.
        foreach (var (path, obj) in Objects())
        {
            var parts = new List<string>();
            var tmp = obj.GetComponent<TMP_Text>();
            if (tmp != null && !string.IsNullOrEmpty(tmp.text)) parts.Add("\"" + tmp.text + "\"");
            var text = obj.GetComponent<Text>();
            if (text != null && !string.IsNullOrEmpty(text.text)) parts.Add("\"" + text.text + "\"");
            var field = obj.GetComponent<TMP_InputField>();
            if (field != null) parts.Add("input \"" + field.text + "\"");
            var image = obj.GetComponent<Image>();
            if (image != null && image.sprite != null) parts.Add("image " + image.sprite.name);
            if (image != null && image.fillAmount != 1f) parts.Add("fill " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
            var button = obj.GetComponent<Button>();
            if (button != null) parts.Add(button.interactable ? "button" : "button (not interactable)");
            if (parts.Count > 0) Console.WriteLine(path + ": " + string.Join(", ", parts));
        }
        foreach (var box in EngineHost.GuiBoxes)
        {
            // The first lines of each box (the network overlay carries a long log).
            var lines = box.Trim('\n').Split('\n');
            // At most 20 lines per box are printed: a box of 25 lines prints 20 and then "(5 more
            // lines)".
            Console.WriteLine("GUI box: " + string.Join("\n  ", lines.Take(20)) + (lines.Length > 20 ? "\n  (" + (lines.Length - 20) + " more lines)" : ""));
        }
    }
}
