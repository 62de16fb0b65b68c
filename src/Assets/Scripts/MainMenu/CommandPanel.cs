/*
 * Fills one row of a controls list. Set looks up the action's label in a static table shared by
 * every panel and builds the key text by prefixing the names of any held modifier keys. Initialize
 * must run before the first Set, because the table stays null until then.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CommandPanel : MonoBehaviour
{
    public Text command;
    public Text input;

    /// <summary>
    /// Static, so one table serves every panel; it is null until Initialize runs.
    /// </summary>
    private static Dictionary<ActionId, string> m_commandStrings;

    public static void Initialize()
    {
        // Each call builds a new table and replaces the old one.
        m_commandStrings = new Dictionary<ActionId, string>()
        {
            { ActionId.Forward, "<b>Swim Forward</b>" },
            { ActionId.Backward, "<b>Swim Backward</b>" },
            { ActionId.YawLeft, "<b>Head Left</b>" },
            { ActionId.YawRight, "<b>Head Right</b>" },
            { ActionId.Hover, "<b>Wait</b>" },

            { ActionId.Descend, "<b>Swim Down</b>" },
            { ActionId.Ascend, "<b>Swim Up</b>" },
            { ActionId.PitchDown, "<b>Rotate Up</b>" },
            { ActionId.PitchUp, "<b>Rotate Down</b>" },

            { ActionId.RollLeft, "<b>Roll Left</b>" },
            { ActionId.RollRight, "<b>Roll Right</b>" },

            { ActionId.AttachLine, "<b>Anchor Line</b>" },
            { ActionId.CutLine, "<b>Cut Line</b>" },
            { ActionId.TakeRelic, "<b>Take Relic</b>" },
            { ActionId.SearchLine, "<b>Search for Line</b>" },

            { ActionId.LeftGauges, "<b>Check Left Gauges</b>" },
            { ActionId.RightGauges, "<b>Check Right Gauges</b>" },

            { ActionId.NextLight, "<b>Next Light</b>" },
            { ActionId.PrevLight, "<b>Previous Light</b>" },

            { ActionId.NextTank, "<b>Next Tank</b>" },
            { ActionId.PrevTank, "<b>Previous Tank</b>" },

            { ActionId.ToggleBreath, "<b>Toggle Breath Holding</b>" },

            { ActionId.Modifier, "<b>Modify Input</b>" }
        };
    }

    /// <summary>
    /// The Dictionary indexer throws KeyNotFoundException for an action that has no label in the
    /// table.
    /// </summary>
    public void Set(KeyMap map)
    {
        command.text = m_commandStrings[map.actionId];

        input.text = map.code.ToString();

        // Each check prepends its prefix, so the last check ends up outermost. With Shift and
        // Control both set, a key X becomes "Shift + X" and then "Control + Shift + X".
        if ((map.mask & KeyMap.Modifier) == KeyMap.Modifier)
            input.text = "Modifier + " + input.text;

        if ((map.mask & KeyMap.Meta) == KeyMap.Meta)
            input.text = "Alt/Option + " + input.text;

        if ((map.mask & KeyMap.Shift) == KeyMap.Shift)
            input.text = "Shift + " + input.text;

        if ((map.mask & KeyMap.Control) == KeyMap.Control)
            input.text = "Control + " + input.text;
    }
}
