// The host's commands: wait, click, select, tile, key and show, as shared/DESIGN.md lists them.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    /// <summary>Makes the shared assets and registers the two scenes.</summary>
    public static void Register()
    {
        // Assets are made before the scenes are registered, because both scene builders read
        // GameAssets.
        GameAssets.Make();
        Engine.Scenes["menu"] = MenuScene.Build;
        Engine.Scenes["stage"] = StageScene.Build;
    }

    /// <summary>Runs one command and returns what it prints.</summary>
    public static string Run(string command)
    {
        // Empty entries are dropped, so repeated spaces don't shift word positions. An empty
        // command leaves no words, words[0] throws IndexOutOfRangeException, and the reply is the
        // unknown-command text, the same as for any verb not listed.
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "wait":
                    Engine.Run(Number(words[1]));
                    return "";
                case "click":
                    // A click of at least four words ending in two floats is a pointer click, so
                    // "click Board/Tile 120 45" taps Board/Tile at 120,45. With three words or
                    // fewer, or non-numeric endings, every word after click forms the path, so
                    // "click Start Button" clicks the object named Start Button.
                    var point = words.Length > 3 && float.TryParse(words[words.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                        && float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out _);
                    return point
                        ? PointerClick(Path(words, 2), Number(words[words.Length - 2]), Number(words[words.Length - 1]))
                        : Click(Path(words, 0));
                case "select":
                    // The last word is the option index, and the words between the command and
                    // that index form the path.
                    return Select(Path(words, 1), int.Parse(words[words.Length - 1]));
                case "tile":
                    return Tile(int.Parse(words[1]), int.Parse(words[2]));
                case "key":
                    Input.PressKey(words[1]);
                    Engine.Step();
                    return "";
                case "show":
                    return Show();
            }
        }
        catch (IndexOutOfRangeException)
        {
        }
        return "unknown command: " + command + "\n";
    }

    /// <summary>The path between the command and its last numbers; a path may hold spaces.</summary>
    private static string Path(string[] words, int numbers)
    {
        // Skips the command word and drops the trailing numbers. For the words select, Shop,
        // Panel, 2 with numbers 1, it takes 2 words and gives "Shop Panel".
        return string.Join(" ", words.Skip(1).Take(words.Length - 1 - numbers));
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Finds an object by its scene path, active or not. A name repeated among siblings takes its
    /// index, as show prints it: Content/ShopItem(Clone)[2].
    /// </summary>
    public static GameObject Find(string path)
    {
        // Matching starts at the root: the first part is compared against live objects without a
        // parent, and each later part against the children of the previous match.
        Transform found = null;
        foreach (var part in path.Trim('/').Split('/'))
        {
            var siblings = found == null
                ? Engine.LiveObjects.Where(o => o.transform.parent == null).Select(o => o.transform).ToArray()
                : found.Cast<Transform>().ToArray();
            // The indexed form is tried first, then the plain name, so "ShopItem(Clone)" without
            // an index still finds the first sibling of that name. Any part that matches nothing
            // makes the whole lookup return null.
            found = siblings.FirstOrDefault(t => NameOf(t, siblings) == part) ?? siblings.FirstOrDefault(t => t.name == part);
            if (found == null) return null;
        }
        return found.gameObject;
    }

    private static string NameOf(Transform t, Transform[] siblings)
    {
        var same = siblings.Where(s => s.name == t.name).ToList();
        // The index counts only same-named siblings in child order, starting at 0; a unique name
        // gets no brackets.
        return same.Count > 1 ? t.name + "[" + same.IndexOf(t) + "]" : t.name;
    }

    public static string PathOf(Transform t)
    {
        var siblings = t.parent == null
            ? Engine.LiveObjects.Where(o => o.transform.parent == null).Select(o => o.transform).ToArray()
            : t.parent.Cast<Transform>().ToArray();
        // Built from the root down with the same naming as Find, so a path printed by show can be
        // passed back to click or select.
        return (t.parent == null ? "" : PathOf(t.parent) + "/") + NameOf(t, siblings);
    }

    private static string Click(string path)
    {
        var go = Find(path);
        if (go == null) return "no object at " + path + "\n";
        var button = go.GetComponent<Button>();
        var toggle = go.GetComponent<Toggle>();
        // A Button takes precedence when both components are present.
        Selectable selectable = (Selectable)button ?? toggle;
        if (selectable == null) return path + " is not a button or toggle\n";
        if (!selectable.isActiveAndEnabled || !selectable.interactable) return path + " is inactive or not interactable: the click is refused\n";
        // The clicked object is marked as selected before its handler runs.
        EventSystem.current.currentSelectedGameObject = go;
        if (button != null) button.onClick.Invoke();
        else toggle.isOn = !toggle.isOn;
        Engine.Step();
        return "";
    }

    private static string PointerClick(string path, float x, float y)
    {
        var go = Find(path);
        // Only activity is checked here; unlike Click, there is no interactable test.
        if (go == null || !go.activeInHierarchy) return "no active object at " + path + "\n";
        // The mouse position is set as well, for handlers that read Input rather than the event
        // data.
        Input.mousePosition = new Vector3(x, y, 0);
        foreach (var handler in go.GetComponents<IPointerClickHandler>())
            handler.OnPointerClick(new PointerEventData(EventSystem.current) { position = new Vector2(x, y) });
        Engine.Step();
        return "";
    }

    private static string Select(string path, int index)
    {
        var dropdown = Find(path)?.GetComponent<TMP_Dropdown>();
        if (dropdown == null || !dropdown.isActiveAndEnabled) return "no active dropdown at " + path + "\n";
        // The index must fall within the options list, so with three options only 0 to 2 are
        // accepted.
        if (index < 0 || index >= dropdown.options.Count) return "no option " + index + "\n";
        dropdown.value = index;
        Engine.Step();
        return "";
    }

    /// <summary>Taps the stage tile in that grid cell, at its place on the screen.</summary>
    private static string Tile(int column, int row)
    {
        var stage = UnityEngine.Object.FindObjectOfType<StageManager>();
        if (stage == null || stage.Tiles == null) return "no stage\n";
        // Rejects cells outside the grid and empty cells before any tap is made.
        if (column < 0 || row < 0 || column >= stage.columns || row >= stage.rows || stage.Tiles[column, row] == null) return "no tile at " + column + "," + row + "\n";
        // The tile's world position is projected through the main camera to screen coordinates for
        // the tap.
        Input.Tap(Camera.main.WorldToScreenPoint(stage.Tiles[column, row].transform.position));
        Engine.Step();
        return "";
    }

    /// <summary>What the screen shows: texts, buttons, toggles, dropdowns, images and, on the stage, the grid.</summary>
    public static string Show()
    {
        var output = new StringBuilder();
        output.AppendFormat("== {0}, frame {1}\n", Engine.CurrentScene, Engine.FrameCount);
        // Copied to an array first, so the walk runs over a fixed snapshot of the live objects.
        foreach (var go in Engine.LiveObjects.Where(o => o.activeInHierarchy).ToArray())
        {
            var path = PathOf(go.transform);
            foreach (var text in go.GetComponents<TMP_Text>().Where(t => t.enabled && t.text.Length > 0))
                output.AppendFormat("text {0}: {1}\n", path, text.GetParsedText().Replace("\n", " | "));
            foreach (var text in go.GetComponents<Text>().Where(t => t.enabled && t.text.Length > 0))
                output.AppendFormat("text {0}: {1}\n", path, text.text);
            foreach (var button in go.GetComponents<Button>())
            {
                var group = go.GetComponent<CanvasGroup>();
                output.AppendFormat("button {0}{1}{2}\n", path, button.interactable ? "" : " (not interactable)", group != null ? " alpha " + group.alpha : "");
            }
            foreach (var toggle in go.GetComponents<Toggle>())
                output.AppendFormat("toggle {0}: {1}\n", path, toggle.isOn ? "on" : "off");
            foreach (var dropdown in go.GetComponents<TMP_Dropdown>())
                output.AppendFormat("dropdown {0}: {1}\n", path, string.Join(" ", dropdown.options.Select((o, i) =>
                    (i == dropdown.value ? "[" : "") + i + ":" + (string.IsNullOrEmpty(o.text) ? o.image?.name : o.text) + (i == dropdown.value ? "]" : ""))));
            foreach (var image in go.GetComponents<Image>().Where(i => i.sprite != null))
                output.AppendFormat("image {0}: {1}\n", path, image.sprite.name);
        }
        var stage = UnityEngine.Object.FindObjectOfType<StageManager>();
        if (stage != null && stage.Tiles != null) output.Append(Grid(stage));
        return output.ToString();
    }

    private static string Grid(StageManager stage)
    {
        var output = new StringBuilder();
        output.AppendFormat("difficulty {0}, timer {1:0.00}\n", stage.Difficulty, stage.timer.Seconds);
        var gadget = UnityEngine.Object.FindObjectOfType<BaseGadget>();
        // Equipped takes precedence; "ready to equip" appears only when the gadget is not
        // equipped.
        if (gadget != null)
            output.AppendFormat("gadget {0}: charge {1:0.0}/30{2}\n", gadget.GetType().Name, gadget.Charge, gadget.IsEquipped ? ", equipped" : gadget.CanEquip ? ", ready to equip" : "");
        // Rows are printed from the highest y downward, so row 0 is the last line.
        for (var y = stage.rows - 1; y >= 0; y--)
        {
            output.AppendFormat("row {0}:", y);
            for (var x = 0; x < stage.columns; x++)
            {
                var tile = stage.Tiles[x, y];
                var cell = ".";
                if (tile != null)
                {
                    var shield = tile.GetComponentInChildren<EnemyShield>();
                    // A cell reads Id:PartIndex plus markers. A selected, shielded tile with Id 3,
                    // part 1 and health 2 prints 3:1[shield 2]*, and an empty cell stays a dot.
                    cell = tile.Id + ":" + tile.PartIndex
                        + (shield != null ? "[shield " + shield.health + "]" : "")
                        + (tile.Swapper != null && tile.Swapper.gameObject.activeSelf ? "[swapper]" : "")
                        + (tile.IsSelected ? "*" : "");
                }
                // Padded to 10 characters so the columns line up while cells are that short or
                // shorter.
                output.Append(" " + cell.PadRight(10));
            }
            output.Append("\n");
        }
        return output.ToString();
    }
}
