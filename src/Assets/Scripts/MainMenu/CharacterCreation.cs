/*
 * Runs the new-character screen: enabling it clears the name, locks the start button and sets a
 * random gender slider position, and StartGame picks an animation from the slider, starts the game
 * with the typed name, then hands control to the town.
 */
using UnityEngine;
using UnityEngine.UI;
using PcgRandom;

public class CharacterCreation : MonoBehaviour
{
    public Game game;
    public Town town;
    public InputField nameField;
    public Slider genderSlider;
    public Button startButton;

    public GameObject menuBase;

    public string[] genderAnimations;

    private Pcg m_pcg;

    void Awake()
    {
        m_pcg = new Pcg((ulong)System.DateTime.Now.Ticks, (ulong)System.DateTime.Now.DayOfWeek);
    }

    void OnEnable()
    {
        nameField.text = string.Empty;
        startButton.interactable = false;
        genderSlider.value = m_pcg.Range32(0, 100) / 100f;

        menuBase.SetActive(true);
    }

    public void TryEnablingButton()
    {
        startButton.interactable = nameField.text.Length > 0;
    }

    public void StartGame()
    {
        // Scales the slider's 0–1 value across the array's indices and rounds to the nearest one;
        // with three animations, 0.7 gives 0.7 × 2 = 1.4, which rounds to index 1.
        int index = Mathf.RoundToInt(genderSlider.value * (genderAnimations.Length - 1));
        game.playerGenderHash = Animator.StringToHash(genderAnimations[index]);

        menuBase.SetActive(false);

        game.NewGame(nameField.text);

        town.enabled = true;
        this.enabled = false;
    }
}
