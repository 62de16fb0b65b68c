/*
 * Runs the scene as a text game: each command presses keys or works a numbered control, then
 * frames run until no coroutine is left, and the screen is printed. Screen walks the active
 * objects under the canvas in child order. It prints texts, buttons, fields, sliders and pictures,
 * and numbers each control as it goes. Click, type and slide take those numbers, which hold only
 * until the next print. Below the menus it draws the player's slice of the cave from the current
 * floor's children, then any feedback seen during the command's frames.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

// The host's part at the terminal: takes the player's commands, runs the frames on the
// stand-in, and prints what the screen shows.
public class Terminal
{
    // How many cells of the cave are printed on each side of the player.
    const int kRadius = 7;
    /// <summary>
    /// Thirty-six characters, so sprite indexes 0 to 9 print as digits, 10 to 35 as letters, and
    /// any higher index as '?'.
    /// </summary>
    const string kDigits = "0123456789abcdefghijklmnopqrstuvwxyz";

    readonly Scene m_scene;
    readonly List<Behaviour> m_controls = new List<Behaviour>();
    /// <summary>
    /// Keys pressed by the last key command, held through its frames and released at the start of
    /// the next command.
    /// </summary>
    readonly List<KeyCode> m_heldKeys = new List<KeyCode>();
    readonly List<string> m_feedback = new List<string>();
    readonly Dictionary<Sprite, int> m_spriteIndexes = new Dictionary<Sprite, int>();
    Transform m_floor;

    public Terminal(Scene scene)
    {
        m_scene = scene;
        // Both sprite sets map to the same indexes, so in narcosis a cube prints the same
        // character as in normal sight.
        for (int i = 0; i < scene.game.normalSprites.Length; i += 1)
        {
            m_spriteIndexes [scene.game.normalSprites [i]] = i;
            m_spriteIndexes [scene.game.narcosisSprites [i]] = i;
        }
    }

    // The first screen, once the scene has run its first frame.
    public string Start()
    {
        RunFrames();
        return Screen();
    }

    // One command: the keys held by the last one come up on its first frame, which also starts
    // the behaviours enabled since, as a frame would before a player could act. Then it acts,
    // and frames run until no coroutine is running.
    public string Execute(string command)
    {
        // Only feedback seen during this command's frames is listed under its screen.
        m_feedback.Clear();
        foreach (var key in m_heldKeys)
        {
            Input.SetKey(key, false);
        }
        m_heldKeys.Clear();
        Frame();
        string said = Act(command.Trim());
        RunFrames();
        // A successful action says nothing, so only the screen is returned; otherwise the message
        // comes first on its own line.
        return said == null ? Screen() : said + "\n" + Screen();
    }

    public void Quit()
    {
        Engine.Quit();
    }

    string Act(string command)
    {
        // At most three words, so a typed text keeps its spaces: 'type 2 Jane Doe' gives 'type',
        // '2' and 'Jane Doe'.
        var words = command.Split(' ', 3);
        switch (words [0])
        {
        case "key":
            return words.Length < 2 ? "Which key?" : PressKeys(words [1]);
        case "click":
        {
            var button = Control<Button>(words, out string said);
            if (button != null && !button.interactable)
            {
                return "Button " + words [1] + " is not interactable.";
            }
            button?.onClick.Invoke();
            return said;
        }
        case "type":
        {
            var field = Control<InputField>(words, out string said);
            if (field != null)
            {
                field.text = words.Length > 2 ? words [2] : string.Empty;
                // The change is announced by hand after setting the text, which is what runs the
                // listener that Scene wires to the name field.
                field.onValueChanged.Invoke(field.text);
            }
            return said;
        }
        case "slide":
        {
            var slider = Control<Slider>(words, out string said);
            if (slider != null)
            {
                // The value parses with the invariant culture, so '0.5' works in any locale; it is
                // set as given.
                if (words.Length < 3 || !float.TryParse(words [2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    return "Slide to which value?";
                }
                slider.value = value;
            }
            return said;
        }
        default:
            return "Commands: key [shift+][ctrl+][alt+]NAME, click N, type N TEXT, slide N VALUE, quit.";
        }
    }

    string PressKeys(string keys)
    {
        // 'ctrl+shift+f1' splits into three parts. All but the last may be the words shift, ctrl
        // or alt, which become the left-hand keys. Every part is then looked up by key name,
        // ignoring case.
        var parts = keys.Split('+');
        var pressed = new List<KeyCode>();
        for (int i = 0; i < parts.Length; i += 1)
        {
            string name = parts [i].ToLowerInvariant();
            if (i < parts.Length - 1)
            {
                name = name == "shift" ? "LeftShift" : name == "ctrl" ? "LeftControl" : name == "alt" ? "LeftAlt" : name;
            }
            // Names only: a number would name a key by its place in the list.
            string found = Array.Find(Enum.GetNames<KeyCode>(), known => string.Equals(known, name, StringComparison.OrdinalIgnoreCase));
            // An unknown part rejects the whole command before any key is pressed, since pressing
            // waits until every part is found.
            if (found == null)
            {
                return "There is no key " + parts [i] + ".";
            }
            pressed.Add(Enum.Parse<KeyCode>(found));
        }
        foreach (var key in pressed)
        {
            Input.SetKey(key, true);
            m_heldKeys.Add(key);
        }
        return null;
    }

    // The control numbered in the last printed screen, while it is still shown.
    T Control<T>(string[] words, out string said) where T : Behaviour
    {
        said = null;
        // Numbers start at 1. A number out of range, a word that is not a number, or a number
        // naming a control of another kind all give the same answer, for example 'click 3' when
        // control 3 is a slider.
        if (words.Length < 2 || !int.TryParse(words [1], out int number) || number < 1 || number > m_controls.Count ||
            !(m_controls [number - 1] is T control))
        {
            said = "There is no such control.";
            return null;
        }
        // The command's first frame ran after the screen was printed, so the control may have been
        // hidden or disabled since.
        if (!control.enabled || !control.gameObject.activeInHierarchy)
        {
            said = "Control " + number + " is not shown.";
            return null;
        }
        return control;
    }

    void RunFrames()
    {
        // At least one frame runs even with no coroutine, so every action gets an Update before
        // the screen is printed.
        do
        {
            Frame();
        } while (Engine.isCoroutineRunning);
    }

    // A feedback sprite starts each showing at no size.
    void Frame()
    {
        Engine.Frame();
        var feedback = m_scene.game.feedbackSprite;
        if (feedback.enabled && feedback.transform.localScale.x == 0f)
        {
            // Red and cyan are named; any other colour prints as the colour's own text.
            string colour = feedback.color.Equals(Color.red) ? "red" : feedback.color.Equals(Color.cyan) ? "cyan" : feedback.color.ToString();
            m_feedback.Add("Feedback: " + m_spriteIndexes [feedback.sprite] + " " + colour);
        }
    }

    public string Screen()
    {
        var screen = new StringBuilder();
        m_controls.Clear();
        for (int i = 0; i < m_scene.canvas.childCount; i += 1)
        {
            Print(m_scene.canvas.GetChild(i), screen);
        }
        PrintCave(screen);
        foreach (var line in m_feedback)
        {
            screen.AppendLine(line);
        }
        screen.AppendLine("----");
        return screen.ToString();
    }

    // An object whose children are all plain texts and controls prints on one line.
    void Print(Transform transform, StringBuilder screen)
    {
        if (!transform.gameObject.activeSelf)
        {
            return;
        }
        // A tank slot of two texts and two buttons is a row, since a button's own label child is
        // allowed. An object with no children is never a row and prints through Entry.
        bool isRow = transform.childCount > 0;
        for (int i = 0; i < transform.childCount; i += 1)
        {
            var child = transform.GetChild(i);
            isRow = isRow && (child.childCount == 0 || child.GetComponent<Button>() != null);
        }
        if (isRow)
        {
            var entries = new List<string>();
            Collect(transform, entries);
            if (entries.Count > 0)
            {
                screen.AppendLine(string.Join(" | ", entries));
            }
            return;
        }
        string entry = Entry(transform.gameObject);
        if (entry != null)
        {
            screen.AppendLine(entry);
        }
        for (int i = 0; i < transform.childCount; i += 1)
        {
            Print(transform.GetChild(i), screen);
        }
    }

    void Collect(Transform transform, List<string> entries)
    {
        if (!transform.gameObject.activeSelf)
        {
            return;
        }
        string entry = Entry(transform.gameObject);
        if (entry != null)
        {
            entries.Add(entry);
        }
        if (transform.GetComponent<Button>() == null)
        {
            for (int i = 0; i < transform.childCount; i += 1)
            {
                Collect(transform.GetChild(i), entries);
            }
        }
    }

    // What one shown object puts on the screen; a button's label is its child text.
    string Entry(GameObject gameObject)
    {
        var text = gameObject.GetComponent<Text>();
        if (text != null)
        {
            // Rich-text tags are removed and line breaks become spaces, so '<b>Cash</b>' prints as
            // 'Cash'; a disabled or empty text prints nothing.
            return text.enabled && text.text.Length > 0 ? Regex.Replace(text.text, "<[^>]*>", string.Empty).Replace('\n', ' ') : null;
        }
        var button = gameObject.GetComponent<Button>();
        if (button != null && button.enabled)
        {
            m_controls.Add(button);
            string label = button.transform.GetChild(0).GetComponent<Text>().text;
            // Controls are numbered as they are printed, e.g. '[3] Start (disabled)' for a button
            // that is listed but cannot be clicked.
            return "[" + m_controls.Count + "] " + label + (button.interactable ? string.Empty : " (disabled)");
        }
        var field = gameObject.GetComponent<InputField>();
        if (field != null && field.enabled)
        {
            m_controls.Add(field);
            return "[" + m_controls.Count + "] " + gameObject.name + ": " + field.text;
        }
        var slider = gameObject.GetComponent<Slider>();
        if (slider != null && slider.enabled)
        {
            m_controls.Add(slider);
            return "[" + m_controls.Count + "] " + gameObject.name + ": " + slider.value.ToString("0.00", CultureInfo.InvariantCulture);
        }
        var picture = gameObject.GetComponent<SpriteRenderer>();
        if (picture != null && picture.enabled)
        {
            return "(picture: " + picture.sprite.name + ")";
        }
        return null;
    }

    // The player's layer: rows along his up, columns along his right, the player at the middle.
    void PrintCave(StringBuilder screen)
    {
        if (m_floor == null)
        {
            // The floor is searched for by name until it is found, and then kept, which is why the
            // next check asks whether it is still active.
            m_floor = GameObject.Find("Current Floor")?.transform;
        }
        if (m_floor == null || !m_floor.gameObject.activeSelf || !m_scene.player.enabled)
        {
            return;
        }
        var game = m_scene.game;
        // The first Dimension cubed children are the cubes, in the order Cell numbers them; every
        // later child is a decoration.
        int cubes = Game.Dimension * Game.Dimension * Game.Dimension;
        var lineSprite = game.linePrefab.GetComponent<SpriteRenderer>().sprite;
        // Lines come before relics among the floor's children, so a relic shows over a line.
        var decorations = new Dictionary<int, char>();
        for (int i = cubes; i < m_floor.childCount; i += 1)
        {
            var decoration = m_floor.GetChild(i).GetComponent<SpriteRenderer>();
            if (decoration.enabled)
            {
                decorations [Cell(decoration.transform.position)] = decoration.sprite == lineSprite ? '~' : Digit(decoration.sprite);
            }
        }
        var origin = game.pTrans.position;
        // Up and right are turned by the player's rotation, so the printout turns with him rather
        // than following the world's axes.
        var up = game.pTrans.rotation * Vector3.up;
        var right = game.pTrans.rotation * Vector3.right;
        // Fifteen rows from seven cells up to seven down, each of fifteen columns from left to
        // right, so the top line lies along the player's up.
        for (int row = kRadius; row >= -kRadius; row -= 1)
        {
            var line = new StringBuilder();
            for (int col = -kRadius; col <= kRadius; col += 1)
            {
                // For example, row 2, column -1 samples the point two steps up and one step left
                // of the player, rounded and wrapped by Cell.
                int cell = Cell(origin + (float)row * up + (float)col * right);
                if (row == 0 && col == 0)
                {
                    line.Append('@');
                }
                else if (decorations.TryGetValue(cell, out char decorationDigit))
                {
                    line.Append(decorationDigit);
                }
                else
                {
                    var cube = m_floor.GetChild(cell).GetComponent<SpriteRenderer>();
                    // A hidden cube prints as a space, and trailing spaces are trimmed from the
                    // line.
                    line.Append(cube.enabled ? Digit(cube.sprite) : ' ');
                }
            }
            screen.AppendLine(line.ToString().TrimEnd());
        }
        if (game.thingSprites == game.narcosisSprites)
        {
            screen.AppendLine("(narcosis)");
        }
    }

    // The cube's place among the floor's children, wrapped into the cave as the game wraps it.
    static int Cell(Vector3 p)
    {
        // Adding Dimension first keeps a step just below zero inside the cave: a rounded x of -1
        // gives Dimension - 1.
        int x = (Mathf.RoundToInt(p.x) + Game.Dimension) % Game.Dimension;
        int y = (Mathf.RoundToInt(p.y) + Game.Dimension) % Game.Dimension;
        int z = (Mathf.RoundToInt(p.z) + Game.Dimension) % Game.Dimension;
        // x runs fastest, then y, then z: (1, 0, 0) is child 1 and (0, 1, 0) is child Dimension.
        return (z * Game.Dimension + y) * Game.Dimension + x;
    }

    char Digit(Sprite sprite)
    {
        return m_spriteIndexes.TryGetValue(sprite, out int index) && index < kDigits.Length ? kDigits [index] : '?';
    }
}
