/*
 * Shows the game-over menu; Restart hides it and the player and hands control to the loader.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOver : MonoBehaviour
{
	public Loader loader; 
	public Button restartButton;
	public Text nameField;
    public GameObject menuBase;

    public Player player;

    public void OnGameOver(string playerName, string reason)
	{
		// The reason is appended right after the name, so it must bring its own spacing.
		nameField.text = playerName + reason + " on " + System.DateTime.Now.ToString ("D") + ".";
		enabled = true;
	}

	void OnEnable()
	{
        menuBase.SetActive(true);
	}

    public void Restart()
    {
        enabled = false;
        player.enabled = false;
        loader.enabled = true;
        menuBase.SetActive(false);
    }
}
