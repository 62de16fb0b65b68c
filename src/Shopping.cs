/*
 * Runs the store. PopulateList builds one panel per catalogue item once, and each enable refreshes
 * the cash label and the panels. Panels are indexed by catalogue position, skipping entry 0, and
 * their owned counts come from counting inventory. Buying and selling change cash, change
 * inventory through game, redraw every panel and save.
 */
using UnityEngine;
using UnityEngine.UI;

public class Shopping : MonoBehaviour
{
	public GameObject menuBase;
	public Game game;
	public Town town;
	public GameObject itemPanelPrefab;
	public Transform panelBase; 
	public Text cashLabel;

	ItemPanel [] itemPanels;

	void OnEnable()
	{
		UpdateCash ();
		menuBase.SetActive (true);
		UpdatePanels(); // This must be after menuBase is enabled.
	}

	// === Actions ===

	public void ReturnToLodge()
	{
        menuBase.SetActive(false);
        town.enabled = true;
		enabled = false;
	}

	public void PopulateList(Item [] items)
	{
		// Sized to items.Length so panel k matches item k; slot 0 stays null.
		itemPanels = new ItemPanel [items.Length];

		for (int itemIdx = 1; itemIdx < items.Length; itemIdx += 1) { // skip zeroth empty item
			var panelObj = Instantiate (itemPanelPrefab);
			panelObj.transform.SetParent (panelBase, false);
			var panel = panelObj.GetComponent<ItemPanel>();
			panel.itemIndex = items [itemIdx].itemIndex;
			panel.ownedCount = 0;
			panel.nameLabel.text = items [itemIdx].name;
			panel.descriptionLabel.text = items [itemIdx].description;
			panel.priceLabel.text = "$" + items [itemIdx].price.ToString ();
			panel.buyButton.onClick.AddListener ( () => { Purchase (panel); });
			panel.sellButton.onClick.AddListener ( () => { Sell (panel); });
			itemPanels [itemIdx] = panel;
		}
	}

	void UpdatePanels ()
	{
		var cash = game.playerCash;
		for (int itemIdx = 1; itemIdx < itemPanels.Length; itemIdx += 1) { // skip zeroth empty item
			itemPanels [itemIdx].ownedCount = 0; // Zero it out here.
			// An item shows only when its price is under twice the cash, e.g. with $100 a $199
			// item shows and a $200 item is hidden.
			itemPanels[itemIdx].gameObject.SetActive (game.items [itemIdx].price < cash * 2);
		}

		// Increment ownedCount for any matching inventory items.
		for (int invIdx = 1; invIdx < game.numInventory; invIdx += 1) {
			// Inventory slot 0 is skipped; each entry's itemIndex picks the panel it counts
			// toward.
			itemPanels [game.inventory [invIdx].itemIndex].ownedCount += 1;
		}

		// Handle button (not text) updates. 
		for (int itemIdx = 1; itemIdx < itemPanels.Length; itemIdx += 1) {
			UpdatePanelButtons (itemPanels [itemIdx]);
		}
	}

	void UpdatePanelButtons(ItemPanel panel)
	{
		// Sell status
		if (panel.ownedCount > 0) {
			panel.sellLabel.text = string.Format("Sell 1 (of {0}) for ${1}", panel.ownedCount, Mathf.RoundToInt 
				(game.items [panel.itemIndex].price * Game.SellPercent));
			panel.sellButton.interactable = true;
		} else {
			panel.sellLabel.text = "Not owned.";
			panel.sellButton.interactable = false;
		}

		// Buy status.
		if (game.numInventory >= game.inventory.Length) {
			panel.buyButton.interactable = false;
			panel.buyLabel.text = "Too many items";
		} else {
			panel.buyButton.interactable = game.playerCash >= game.items[panel.itemIndex].price;
			panel.buyLabel.text = "Buy";
		}
	}

	void UpdateCash()
	{
		cashLabel.text = "Cash: $" + game.playerCash;
	}

	void Purchase(ItemPanel panel)
	{
		// No cash check here; the buy button is only interactable when cash covers the price.
		game.playerCash -= game.items [panel.itemIndex].price;
		game.AddItem (panel.itemIndex);
		panel.ownedCount += 1;
		UpdateCash ();
		UpdatePanels ();
		game.SavePlayer ();
	}

	void Sell(ItemPanel panel)
	{
		game.playerCash += Mathf.RoundToInt (game.items [panel.itemIndex].price * Game.SellPercent);
		game.RemoveItem (panel.itemIndex);
		panel.ownedCount -= 1;
		UpdateCash ();
		UpdatePanels ();
		game.SavePlayer ();
	}


}
