// The typed commands of the console host (frames, hold, release, press, axis, click, text, show, map), and what it prints:
// each new line of the game's log window, each new popup, and "scene NAME" when a scene loads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds state that lasts across commands: the instance IDs already printed, the cached log window
/// and menus, and a rescan flag. Run dispatches one typed line and then calls Report. Frames also
/// reports after each frame, so output keeps the order in which things appeared. Dispose removes
/// the SceneLoaded handler that the constructor adds.
/// </summary>
public class Commands : IDisposable
{
    public const string MapLegend = "# wall  . floor  , floor not seen yet  @ player  E enemy  D destructable  i item  > exit";

    // The buttons the game reads; any other name of a hold/press/release is a KeyCode when it is one.
    static readonly string[] Buttons = { "StandStill", "SpeedUp", "CastSpell", "Menu", "Inventory", "SpellList", "Submit", "Cancel", "Multiselect" };

    readonly TextWriter output;
    /// <summary>
    /// Add returns false for an ID that is already present, so each log line or popup object prints
    /// once. The set is never cleared, so an object that stays alive across a scene load is not
    /// printed again.
    /// </summary>
    readonly HashSet<int> printed = new HashSet<int>();
    /// <summary>
    /// Starts true so the first Report searches the scene. OnSceneLoaded sets it again, because the
    /// cached log and menus belong to the old scene.
    /// </summary>
    bool rescan = true;
    scriptLogWindow log;
    List<scriptMenu> menus = new List<scriptMenu>();

    public Commands(TextWriter output)
    {
        this.output = output;
        // Subscribed here and unsubscribed in Dispose.
        Host.SceneLoaded += OnSceneLoaded;
    }

    public void Dispose() => Host.SceneLoaded -= OnSceneLoaded;

    void OnSceneLoaded(string name)
    {
        output.WriteLine("scene " + name);
        // The search is deferred to the next Report instead of running inside the load event.
        rescan = true;
    }

    /// <summary>
    /// A missing argument is passed as null, and each command fails on it in its own way, for
    /// example int.Parse(null) for "frames". The catch below turns that into one "error:" line, and
    /// Report still runs afterwards.
    /// </summary>
    public void Run(string line)
    {
        List<string> words = Split(line);
        // Blank lines and lines whose first word starts with "#" (for example "# comment") do
        // nothing and print nothing, not even a Report.
        if (words.Count == 0 || words[0].StartsWith("#")) return;
        string arg = words.Count > 1 ? words[1] : null;
        try
        {
            switch (words[0])
            {
                case "frames": Frames(int.Parse(arg)); break;
                case "hold": Set(arg, true); break;
                case "release": Set(arg, false); break;
                // The game sees the input down for one frame and up for the next, so "press
                // Submit" advances two frames and reports after each.
                case "press": Set(arg, true); Frames(1); Set(arg, false); Frames(1); break;
                // Parsed with the invariant culture, so "0.5" is read the same on any locale. A
                // missing value makes words[2] throw, which ends in the error line.
                case "axis": Input.SetAxis(arg, float.Parse(words[2], CultureInfo.InvariantCulture)); break;
                case "click": Click(arg, words[2], words.Count > 3 ? words[3] : null); break;
                // The words after the path are joined with single spaces, so "text Name Sir Bob"
                // sets "Sir Bob". Spaces inside one quoted word are kept. If Find returns null,
                // the resulting exception becomes an error line.
                case "text": Find(arg).GetComponentInChildren<InputField>().text = string.Join(" ", words.Skip(2)); break;
                case "show": Show(arg); break;
                case "map": Map(); break;
                default: output.WriteLine("unknown command: " + line); break;
            }
        }
        catch (Exception e)
        {
            // A script's exception, like Unity's console shows it; a bad command, in a line.
            Exception inner = e is TargetInvocationException ? e.InnerException : e;
            // The two differ only for a TargetInvocationException, so only exceptions thrown
            // inside a game method called by click are recorded in Host.Errors with their stack
            // trace.
            if (inner != e)
            {
                Host.Errors.Add(inner);
                Console.Error.WriteLine(inner);
            }
            output.WriteLine("error: " + line + ": " + inner.Message);
        }
        // Runs even after a failed command, so anything the command changed before it failed is
        // still reported.
        Report();
    }

    /// <summary>
    /// For n of zero or less no frame runs.
    /// </summary>
    public void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Host.Frame();
            Report();
        }
    }

    static void Set(string name, bool down)
    {
        // A name listed in Buttons is always a button. Other names become a KeyCode when
        // Enum.TryParse accepts them, which is case-sensitive here, so "Space" is a key and
        // "space" falls through to SetButton.
        if (!Buttons.Contains(name) && Enum.TryParse(name, out KeyCode key)) Input.SetKey(key, down);
        else Input.SetButton(name, down);
    }

    // What a UI Button's OnClick does: call METHOD on the object at PATH (or on the nearest parent that has it).
    void Click(string path, string method, string arg)
    {
        // Passing the method makes Find keep only objects where Target succeeds, so a non-null
        // result also means m below is not null.
        GameObject go = Find(path, method, arg);
        if (!go)
        {
            output.WriteLine("click: no active " + path + " with " + method);
            return;
        }
        // Objects without a Selectable skip the interactable check and are clicked anyway.
        Selectable button = go.GetComponent<Selectable>();
        if (button && !button.IsInteractable())
        {
            output.WriteLine("click: " + path + " is not interactable");
            return;
        }
        (MonoBehaviour target, MethodInfo m) = Target(go, method, arg);
        // With an argument, the method has exactly one parameter, because Target matched on the
        // parameter count.
        Type type = arg == null ? null : m.GetParameters()[0].ParameterType;
        // Enums are parsed ignoring case. Strings pass through as they are. Anything else goes
        // through Convert with the invariant culture, so "1.5" becomes a float 1.5 on any locale.
        m.Invoke(target, arg == null ? new object[0] : new[] { type.IsEnum ? Enum.Parse(type, arg, true)
            : type == typeof(string) ? arg : Convert.ChangeType(arg, type, CultureInfo.InvariantCulture) });
    }

    /// <summary>
    /// Walks from the object up through its parents and, on each, through its MonoBehaviours in
    /// GetComponents order. The first public method with this name and the right parameter count (0
    /// without an argument, 1 with one) wins, so a match on a child shadows one on a parent. It
    /// returns (null, null) when nothing matches.
    /// </summary>
    static (MonoBehaviour, MethodInfo) Target(GameObject go, string method, string arg)
    {
        for (Transform t = go.transform; t; t = t.parent)
        {
            foreach (MonoBehaviour b in t.gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo m = b.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
                if (m != null) return (b, m);
            }
        }
        return (null, null);
    }

    // The newest active object whose name, "a/b" path or label matches PATH (a label: the text of its first Text child).
    // With a method, only objects where a click could call it count.
    public GameObject Find(string path, string method = null, string arg = null)
    {
        GameObject found = null;
        foreach (GameObject go in Host.AllObjects())
            if (go.activeInHierarchy && Matches(go, path) && (method == null || Target(go, method, arg).Item1)) found = go;
        return found;
    }

    /// <summary>
    /// Only the last segment may match by label. Each earlier segment must name the next parent up.
    /// The path need not reach the root, so "Buttons/Use" matches any Use whose parent is called
    /// Buttons.
    /// </summary>
    static bool Matches(GameObject go, string path)
    {
        string[] names = path.Split('/');
        if (go.name != names[names.Length - 1] && Label(go) != names[names.Length - 1]) return false;
        Transform t = go.transform.parent;
        // A path longer than the chain of ancestors hits a null parent and fails.
        for (int i = names.Length - 2; i >= 0; i--, t = t.parent) if (!t || t.name != names[i]) return false;
        return true;
    }

    /// <summary>
    /// Only direct children are searched, and the first one with a Text gives the label. The label
    /// is null when there is none, so an object with no Text child can match only by name.
    /// </summary>
    static string Label(GameObject go)
    {
        for (int i = 0; i < go.transform.childCount; i++)
        {
            Text text = go.transform.GetChild(i).GetComponent<Text>();
            if (text) return Plain(text.text);
        }
        return null;
    }

    // Prints the active texts (and input fields) under PATH, or of the whole UI.
    void Show(string path)
    {
        // Without a path, every root object is listed, including inactive ones. The recursive Show
        // skips those.
        List<GameObject> roots = path == null
            ? Host.AllObjects().Where(go => !go.transform.parent).ToList()
            : new List<GameObject> { Find(path) };
        if (path != null && !roots[0])
        {
            output.WriteLine("show: no active " + path);
            return;
        }
        foreach (GameObject root in roots) Show(root.transform, root.name);
        // GUI boxes print after the tree, whether or not a path was given.
        foreach (string box in GUI.Boxes) output.WriteLine("GUI: " + box);
    }

    void Show(Transform t, string path)
    {
        // Returning here skips the whole subtree under an inactive object.
        if (!t.gameObject.activeSelf) return;
        Text text = t.GetComponent<Text>();
        InputField field = t.GetComponent<InputField>();
        // Empty texts print nothing. TrimEnd drops trailing newlines so no empty indented line
        // follows, and every further line is indented by four spaces.
        if (text && text.text != "") output.WriteLine(path + ": " + Plain(text.text).TrimEnd().Replace("\n", "\n    "));
        // An input field prints even when empty, as "path: []".
        if (field) output.WriteLine(path + ": [" + field.text + "]");
        for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), path + "/" + t.GetChild(i).name);
    }

    // Prints the floor from scriptLevelCreate's map, a character a tile, north up, then where the player stands and looks.
    void Map()
    {
        GameObject stepper = GameObject.Find("Stepper");
        scriptLevelCreate level = stepper ? stepper.GetComponent<scriptLevelCreate>() : null;
        // Prints "map: no floor" unless an object named Stepper carries a scriptLevelCreate that
        // may generate and has left its Initial state.
        if (!level || level.dontGenerate || level.getState() == LevelCreatorState.Initial)
        {
            output.WriteLine("map: no floor");
            return;
        }
        var items = new HashSet<Vector2>();
        foreach (GameObject go in Host.AllObjects())
        {
            if (go.activeInHierarchy && go.GetComponent<scriptItem>())
                items.Add(new Vector2(Mathf.RoundToInt(go.transform.position.x), Mathf.RoundToInt(go.transform.position.z)));
        }
        int w = level.getDim(0), h = level.getDim(1);
        output.WriteLine("map: floor " + scriptLevelCreate.getFloorNumber() + ", " + w + "x" + h + ": " + MapLegend);
        Transform player = null;
        // y counts down from h - 1, so the highest row (north) prints first, and x runs west to
        // east within each row.
        for (int y = h - 1; y >= 0; y--)
        {
            var row = new StringBuilder();
            for (int x = 0; x < w; x++)
            {
                Transform mover = level.getLevelMovingObject(x, y);
                string tag = mover ? mover.tag : "";
                player = tag == "Player" ? mover : player;
                // A moving object on the tile outranks the static map: its tag picks Player, Enemy
                // or Destructable. Any other tag, or no mover, shows the map's own key.
                ObjectKeyNames key = tag == "Player" ? ObjectKeyNames.Player : tag == "Enemy" ? ObjectKeyNames.Enemy
                    : tag == "Destructable" ? ObjectKeyNames.Destructable : level.getLevelMap(x, y);
                // A Blank tile shows 'i' when an item lies there, and otherwise '.' or ',' by
                // whether it was seen.
                row.Append(key != ObjectKeyNames.Blank ? "?#@iED>"[(int)key]
                    : items.Contains(new Vector2(x, y)) ? 'i' : level.getLevelMapSeen(x, y) ? '.' : ',');
            }
            output.WriteLine(row.ToString());
        }
        if (player)
        {
            Vector2 f = player.GetComponent<scriptActiveObject>().getFacing();
            output.WriteLine("player at " + Mathf.RoundToInt(player.position.x) + "," + Mathf.RoundToInt(player.position.z) + " facing "
                + (f.x > 0.5f ? "east" : f.x < -0.5f ? "west" : f.y > 0.5f ? "north" : "south"));
        }
    }

    // Prints what appeared since the last look: lines of the log window, popups and prompts.
    public void Report()
    {
        if (rescan)
        {
            rescan = false;
            List<GameObject> all = Host.AllObjects().ToList();
            // The predicate uses Unity's object-to-bool conversion, so the first object that
            // actually has a scriptLogWindow is kept.
            log = all.Select(go => go.GetComponent<scriptLogWindow>()).FirstOrDefault(c => c);
            menus = all.Select(go => go.GetComponent<scriptMenu>()).Where(c => c).ToList();
        }
        if (log && log.textSample)
        {
            Transform lines = log.textSample.parent;
            for (int i = 0; i < lines.childCount; i++)
            {
                Transform line = lines.GetChild(i);
                if (line.gameObject.activeSelf && printed.Add(line.gameObject.GetInstanceID()))
                    output.WriteLine(Plain(line.GetComponent<Text>().text));
            }
        }
        // Menus destroyed since the last scan test false and are skipped.
        foreach (scriptMenu menu in menus.Where(m => m && m.PopupSample))
        {
            Transform popups = menu.PopupSample.parent;
            for (int i = 0; i < popups.childCount; i++)
            {
                Transform popup = popups.GetChild(i);
                if (popup.gameObject.activeInHierarchy && popup.GetComponent<scriptPopup>() && printed.Add(popup.gameObject.GetInstanceID()))
                {
                    Transform title = popup.Find("PopupTitle") ?? popup.Find("PromptTitle");
                    // A popup with a PromptInput child prints as "prompt:". Each scriptPopupButton
                    // appends its label, for example " [OK]".
                    output.WriteLine((popup.Find("PromptInput") ? "prompt: " : "popup: ") + Plain(title.GetComponent<Text>().text)
                        + string.Concat(popup.GetComponentsInChildren<scriptPopupButton>().Select(b => " [" + Label(b.gameObject) + "]")));
                }
            }
        }
    }

    // The text as shown: without rich text tags.
    static string Plain(string text) => Regex.Replace(text ?? "", "</?(color|b|i|size)(=[^>]*)?>", "");

    // Words split at spaces; "double quotes" keep spaces inside one word.
    static List<string> Split(string line) =>
        Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
}
