/*
 * Drives the title menu: New hands off to character creation, while Continue loads the saved
 * session and resumes in the cave or in town. Continue is clickable only when a session file
 * exists.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Loader : MonoBehaviour
{
	public GameObject menuBase;
	public CharacterCreation creator;
	public Game game;
	public Town town;
	public Button newButton;
	public Button continueButton;
	public Text loadingText;

	void OnEnable()
	{
        menuBase.SetActive(true);
		newButton.gameObject.SetActive(true);
		continueButton.gameObject.SetActive(true);
		continueButton.interactable = game.IsSessionFilePresent();
		loadingText.enabled = false;
	}

    public void NewGame()
    {
        enabled = false;
        creator.enabled = true;
		menuBase.SetActive(false);
	}

    public void ContinueGame()
    {
        newButton.gameObject.SetActive(false);
        continueButton.gameObject.SetActive(false);
		loadingText.enabled = true;
		StartCoroutine(LoadGame());
    }

	IEnumerator LoadGame()
	{
		// We need to let Unity render the loading message before bogging the UI thread down with the load.
		yield return null;
        game.LoadGame();
		// playerInCave picks where play resumes; the cave is restored before game is enabled.
		if (game.playerInCave) {
			game.RestoreCave();
			game.enabled = true;
		} else {
			town.enabled = true;
		}
		enabled = false;
		menuBase.SetActive(false);
	}
}
