// Host example: stands in for Unity running the app (not the engine itself): loads the first scene, runs frames in real time
// and passes typed commands on, as the scenes' buttons, sliders and toggles would.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    public static void Main()
    {
        // The scene builders must be in Engine.scenes before the first load, because a name that
        // is not registered only logs an error and nothing is built.
        Scenes.Register();
        SceneManager.LoadScene("Intro");
        // Console input is read on a background thread so that a blocking ReadLine never holds up
        // frames. CompleteAdding at end of input lets the loop below see that no more commands
        // will come.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        // The loop runs until quit is requested, or until input has ended and the last wait has
        // passed. For example, "wait 2" at 5 s sets waitUntil to 7, and frames keep running to 7 s
        // even if stdin has already closed.
        while (!Engine.quitRequested && !(lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil))
        {
            // The sleep paces frames at about 60 per second, and each frame gets the real elapsed
            // time since the last one, not a fixed step.
            Thread.Sleep(16);
            var now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - last));
            last = now;
            // Commands queued together run back to back within one frame until one of them returns
            // a wait. While now is below waitUntil, none is taken, so frames run between them.
            while (now >= waitUntil && !Engine.quitRequested && lines.TryTake(out var line))
                waitUntil = now + Run(line);
        }
        // Engine.Quit sends OnApplicationQuit and can keep stepping frames for pending coroutines,
        // so it comes after the loop ends.
        Engine.Quit();
    }

    // Runs one command; returns how long to let frames run before the next one.
    public static float Run(string line)
    {
        try
        {
            // RemoveEmptyEntries makes a blank line an empty array, which Execute treats as a
            // no-op.
            return Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }
        catch (Exception e)
        {
            // Members are invoked by reflection, which wraps their exceptions in
            // TargetInvocationException. The inner exception is logged so the member's own error
            // shows. Any failure, such as "wait" with no number, counts as no wait.
            Debug.LogError((e as TargetInvocationException)?.InnerException ?? e);
            return 0;
        }
    }

    static float Execute(string[] words)
    {
        // The built-in words are checked before object names, so an object named show, wait or
        // quit can only be reached through a longer path such as Parent/show.
        switch (words.FirstOrDefault())
        {
            case null:
                return 0;
            case "show":
                Console.Write(Show());
                return 0;
            case "wait":
                // "wait 1.5" gives 1.5 s of frames before the next command. The invariant culture
                // makes the decimal point a dot everywhere.
                return float.Parse(words[1], CultureInfo.InvariantCulture);
            case "quit":
                Application.Quit();
                return 0;
        }
        // Find gives null both when nothing matches and when several objects match, so an
        // ambiguous name is refused rather than guessed.
        var target = Find(words[0]);
        if (target == null || words.Length < 2)
        {
            Console.WriteLine("no single object " + words[0] + " with a member to use");
            return 0;
        }
        // A control whose Selectable is not interactable is refused, as a person could not use it
        // either.
        if (target.GetComponent<Selectable>() is { interactable: false })
        {
            Console.WriteLine(words[0] + " is not interactable");
            return 0;
        }
        // A method gets each remaining word as its own argument. A field or property gets all of
        // them joined, so "Name text Hello world" sets "Hello world".
        var args = words.Skip(2).ToArray();
        var value = string.Join(" ", args);
        // Components are tried in order, and the first one with a matching member wins. On one
        // component a method comes before a field, and a field before a writable property.
        foreach (var component in target.GetComponents<Component>())
        {
            var type = component.GetType();
            // An overload is chosen by name and argument count alone, so "Slider SetValue 0.5"
            // picks the first one-parameter SetValue, and its string is converted to that
            // parameter's type.
            var method = type.GetMethods().FirstOrDefault(m => m.Name == words[1] && m.GetParameters().Length == args.Length);
            var field = type.GetField(words[1]);
            var property = type.GetProperty(words[1]);
            // Each argument is converted with Convert.ChangeType, for example "0.5" to 0.5f for a
            // float parameter. A word that does not convert throws, and Run logs it.
            if (method != null)
                method.Invoke(component, method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
            else if (field != null)
                field.SetValue(component, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
            else if (property?.CanWrite == true)
                property.SetValue(component, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
            else
                continue;
            return 0;
        }
        // Reached only when no component on the target had a usable member of that name.
        Console.WriteLine("no member " + words[1] + " on " + words[0]);
        return 0;
    }

    // An object is named by any tail of its path that is unique in the scene; a segment may be a child's index.
    public static GameObject Find(string path)
    {
        // Segments are matched from the last one upward through the parents. Prefabs are left out
        // because roots excludes them.
        var segments = path.Split('/');
        var found = Engine.roots.SelectMany(Tree).Where(o => Matches(o.transform, segments, segments.Length - 1)).ToList();
        return found.Count == 1 ? found[0] : null;
    }

    static bool Matches(Transform t, string[] segments, int i)
    {
        // All segments are used up, so the path matched a tail; it need not reach a root.
        if (i < 0)
            return true;
        // The path has more segments than the object has ancestors.
        if (t == null)
            return false;
        // A numeric segment matches the child at that zero-based index, so "Grid/2" is the third
        // child of Grid. A child actually named "2" matches too.
        bool index = int.TryParse(segments[i], out var n) && t.parent != null && n < t.parent.childCount && t.parent.GetChild(n) == t;
        return (t.name == segments[i] || index) && Matches(t.parent, segments, i - 1);
    }

    /// <summary>
    /// Gives a depth-first list with each parent before its children; Show prints in this order.
    /// </summary>
    static GameObject[] Tree(GameObject go) => Enumerable.Range(0, go.transform.childCount).SelectMany(i => Tree(go.transform.GetChild(i).gameObject)).Prepend(go).ToArray();

    // The scene as a person would see it.
    public static string Show()
    {
        var text = new StringBuilder("scene " + Engine.scene + "\n");
        // Only active objects are listed, each on one line as its full path followed by the state
        // of every component that reports one.
        foreach (var go in Engine.roots.SelectMany(Tree).Where(o => o.activeInHierarchy))
        {
            text.Append(Path(go.transform));
            foreach (var state in go.GetComponents<Component>().Select(State).Where(s => s != null))
                text.Append(" | " + state);
            text.Append('\n');
        }
        // The mixer exists only in the Player scene. GetFloat fails for a parameter that was never
        // set, which leaves its line out.
        if (Engine.scene == "Player")
            foreach (var name in new[] { "MasterTrackVolume", "RythmTrackVolume", "ClickVolume" })
                if (Scenes.mixer.GetFloat(name, out var value))
                    text.Append($"mixer {name} {value}\n");
        return text.Append("orientation " + Screen.orientation + "\n").ToString();
    }

    /// <summary>
    /// Always the full path from the root, even though Find also accepts a shorter unique tail.
    /// </summary>
    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    /// <summary>
    /// The arms are tried in order, so Slider, Toggle and InputField, which are Selectables, show
    /// their values before the general Selectable arm. That arm prints only a non-interactable
    /// state. An Image shows its sprite's name, or its texture size when the name is empty, and a
    /// fill only below 1. A RectTransform is shown only under a LayoutGroup, with y negated.
    /// </summary>
    static string State(Component c) => c switch
    {
        Text t => "text " + Quote(t.text) + Tint(t.color),
        TMP_Text t => "text " + Quote(t.text) + Tint(t.color),
        Image i => "sprite " + (i.sprite == null ? "none" : i.sprite.name != "" ? i.sprite.name : $"{i.sprite.texture.width}x{i.sprite.texture.height}") + (i.fillAmount < 1 ? $" fill {i.fillAmount}" : ""),
        Slider s => $"value {s.value:0.###}" + Locked(s),
        Toggle t => (t.isOn ? "on" : "off") + Locked(t),
        InputField f => "input " + Quote(f.text) + Locked(f),
        Selectable s => s.interactable ? null : "not interactable",
        CanvasGroup g => $"alpha {g.alpha}",
        AudioSource a => $"clip {(a.clip == null ? "none" : a.clip.name)} time {a.time:0.00} {(a.isPlaying ? "playing" : "stopped")}{(a.mute ? " muted" : "")} volume {a.volume:0.##}",
        RectTransform r when r.parent != null && r.parent.GetComponent<LayoutGroup>() != null => $"at {r.position.x:0},{-r.position.y:0} size {r.sizeDelta.x:0}x{r.sizeDelta.y:0}",
        _ => null,
    };

    /// <summary>
    /// Newlines are escaped so each object stays on one line. Null text prints as "".
    /// </summary>
    static string Quote(string text) => "\"" + text?.Replace("\n", "\\n") + "\"";
    /// <summary>
    /// Pure white is left out whatever the alpha; any other colour is printed.
    /// </summary>
    static string Tint(Color c) => c.r == 1 && c.g == 1 && c.b == 1 ? "" : " color " + c;
    static string Locked(Selectable s) => s.interactable ? "" : " not interactable";
}
