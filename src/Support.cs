/*
 * Manages help overlays: holding F1 shows the kanji overlay, holding F2 shows the key-command
 * overlay, and the regular help text hides while either is up. UpdateCommands fills the command
 * overlay with one panel per key mapping, reusing earlier panels, hiding spare ones and creating
 * more when needed. Initialize must run before UpdateCommands because it creates the panel list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Support : MonoBehaviour
{
    public GameObject displayPrefab;
    public GameObject kanjiBase;
    public GameObject commandBase;
    public Text helpText;
    public Transform commandContentBase;

    List<CommandPanel> m_commandPanels;
    bool m_showingKanji;
    bool m_showingCommands;

    public void Initialize () 
    {
        CommandPanel.Initialize();
        m_commandPanels = new List<CommandPanel>();
    }

    public void UpdateCommands(KeyMap [] mappings)
    {
        int pIdx = 0;
        // E.g. with 5 panels and 3 mappings, panels 0 to 2 are reused and 3 to 4 hidden; with 3
        // panels and 5 mappings, two are created.
        for (; pIdx < m_commandPanels.Count && pIdx < mappings.Length; pIdx += 1) { // Reuse existing panel(s)
            m_commandPanels [pIdx].Set (mappings [pIdx]);
            m_commandPanels [pIdx].gameObject.SetActive (true);
        }
        if (mappings.Length < m_commandPanels.Count) { // Disable extra panels
            for (; pIdx < m_commandPanels.Count; pIdx += 1) {
                m_commandPanels [pIdx].gameObject.SetActive (false);
            }
        } else {
            for (; pIdx < mappings.Length; pIdx += 1) {
                var panelObj = Instantiate (displayPrefab);
                panelObj.transform.SetParent (commandContentBase, false);
                var panel = panelObj.GetComponent<CommandPanel> ();
                panel.Set (mappings [pIdx]);
                m_commandPanels.Add (panel);
            }
        }
    }

    void Update () 
    {
        // F1: Show Kanji help overlay
        if (Input.GetKeyDown(KeyCode.F1)) {
            kanjiBase.SetActive (true);
            m_showingKanji = true;
        } else if (Input.GetKeyUp(KeyCode.F1)) {
            kanjiBase.SetActive (false);
            m_showingKanji = false;
        }

        // F2: Show keyboard overlay
        if (Input.GetKeyDown(KeyCode.F2)) {
            commandBase.SetActive (true);
            m_showingCommands = true;
        } else if (Input.GetKeyUp(KeyCode.F2)) {
            commandBase.SetActive (false);
            m_showingCommands = false;
        }

        // The flags keep the help text hidden until both keys are released.
        helpText.enabled = !(m_showingKanji || m_showingCommands);
    }
}
