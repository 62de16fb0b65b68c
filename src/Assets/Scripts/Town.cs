/*
 * Runs the town menu between cave dives. Start fills the shop list from the game's items and
 * builds the gear panels. Each time the menu is enabled, it moves cash and relic counts still
 * pending from the last dive into the game's totals and reports the sale. The ChangeGear, Dive and
 * Shop buttons hand control to another component by disabling this one and hiding the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class Town : MonoBehaviour {
	public Game game;
	public Shopping shopping;
	public Gear gear;
	public GameObject menuBase;
	public Text resultText;

	void Start() {
		shopping.PopulateList( game.items );
		gear.CreatePanels();
	}

	void OnEnable() {
		menuBase.SetActive( true );
		game.playerInCave = false;
		// Checked before the pending cash is zeroed below, so the result line shows only right
		// after a dive that earned cash.
		resultText.gameObject.SetActive( game.playerPendingCash > 0 );

		// display and reconcile player state
		if (game.playerPendingCash > 0) {
			string format;
			// {0} is the cash and {1} the relic count; the singular wording is used only when
			// exactly one relic came back.
			if (game.playerPendingRelicsRecovered == 1)
				format = "Your relic sold for ${0}.";
			else
				format = "Your {1} relics sold for ${0}.";
			resultText.text = string.Format (
				format,
				game.playerPendingCash,
				game.playerPendingRelicsRecovered
			);
			game.playerCash += game.playerPendingCash;
			// Zeroing the pending values after moving them keeps a later re-enable from counting
			// the same sale twice.
			game.playerPendingCash = 0;
			game.relicsRemaining -= game.playerPendingRelicsRecovered;
			game.playerRelicsRecovered += game.playerPendingRelicsRecovered;
			game.playerPendingRelicsRecovered = 0;
			// For example, 2 relics remaining and 2 recovered leaves 0, so the congratulations
			// line is appended.
			if (game.relicsRemaining < 1) {
				resultText.text += "\nThe cave is empty of Yendori relics!\n" + "<b>Congratulations!</b>";
			}
		}
	}

	public void ChangeGear() {
		this.enabled = false;
		menuBase.SetActive( false );
		gear.enabled = true;
	}

	public void Dive() {
		this.enabled = false;
		menuBase.SetActive( false );
		// The cave is entered before the game component is switched on.
		game.EnterCave();
		game.enabled = true;
	}

	public void Shop() {
		this.enabled = false;
		menuBase.SetActive( false );
		shopping.enabled = true;
	}

	public void Sleep() {
		game.ClearSilt();
		// Sleep keeps the town menu active and only hides the last result.
		resultText.gameObject.SetActive( false );
	}
}
