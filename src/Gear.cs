/*
 * Runs the gear screen, where the player equips a harness, a regulator, tanks and d-rings from
 * inventory, fills tanks with gas, and sells items. CreatePanels must run once before the
 * component is enabled. It builds a fixed pool of inventory panels plus one panel per gas after
 * gas 0. RefreshPage draws the gear page from the equipment indexes held on game, while
 * ShowSelection and OnFillTank switch to the selection page. The m_last fields remember which slot
 * the selection page is editing, so Select, Sell and Fill act on that slot, and each change is
 * saved through game.SavePlayer.
 */
using UnityEngine;
using UnityEngine.UI;

public class Gear : MonoBehaviour
{
	public Game        game;
	public Town        town;

	public GameObject  gearMenuBase;
	public GameObject  selectionMenuBase;
	public GameObject  itemPanelPrefab;
	public Transform   panelBase;

	public Text        gearCashLabel;
	public Text        selectionCashLabel;
	public Text        harnessLabel;
	public Text        regulatorLabel;
	public Text[]      tankLabels;
	public Text[]      psiLabels;
	public Text[]      dRingLabels;

	public Button      harnessButton;
	public Button      regulatorButton;
	public Button[]    tankButtons;
	public Button[]    fillButtons;
	public Button[]    dRingButtons;

	/// <summary>
	/// Owned item count per ItemId, rebuilt by RefreshPage from inventory slot 1 onward, so slot 0
	/// is never counted.
	/// </summary>
	int [] m_typeCounts;
	/// <summary>
	/// Pool sized to Game.MaxInventoryItems and reused for every selection list.
	/// </summary>
	ItemPanel [] m_itemPanels;
	ItemPanel [] m_gasPanels;
	/// <summary>
	/// Selection context: the type being edited, the inventory index of the item now in that slot,
	/// and the slot position (tank or d-ring number, 0 for harness and regulator).
	/// </summary>
	ItemId       m_lastType;
	int          m_lastItemIndex;
	int          m_lastTargetIndex;

	public void CreatePanels()
	{
		m_typeCounts = new int [(int)ItemId.Length];
		m_itemPanels = new ItemPanel [Game.MaxInventoryItems];
		// Gas 0 gets no panel, so panel k shows gas k+1; with 4 gasses this makes 3 panels.
		m_gasPanels = new ItemPanel [game.gasses.Length - 1];

		for (int pIdx = 0; pIdx < m_itemPanels.Length; pIdx += 1) {
			var panelObj = Instantiate (itemPanelPrefab);
			panelObj.transform.SetParent (panelBase, false);
			m_itemPanels [pIdx] = panelObj.GetComponent<ItemPanel> ();
			m_itemPanels [pIdx].buyLabel.text = "Select";
			m_itemPanels [pIdx].priceLabel.enabled = false;
		}

		for (int gasIdx = 1; gasIdx < game.gasses.Length; gasIdx += 1) {
			var panelObj = Instantiate (itemPanelPrefab);
			panelObj.transform.SetParent (panelBase, false);
			var gas = game.gasses [gasIdx];
			var panel = panelObj.GetComponent<ItemPanel> ();
			m_gasPanels [gasIdx - 1] = panel;
			panel.itemIndex = gasIdx;
			panel.ownedCount = 0;
			panel.nameLabel.text = gas.name;
			panel.descriptionLabel.text = gas.description;
			panel.priceLabel.text = "$" + gas.price;
			panel.buyLabel.text = "Fill";
			// The lambda captures the panel and reads itemIndex when clicked, not when added.
			panel.buyButton.onClick.AddListener ( () => { Fill (panel.itemIndex); });
			panel.sellButton.gameObject.SetActive (false);
			panel.gameObject.SetActive (false);
		}
		// Panel 0 holds the first entry that passes the filter in PopulatePanels; its sell button
		// is hidden here and nothing shows it again.
		m_itemPanels [0].sellButton.gameObject.SetActive (false); // No gear, never sell.
	}

	/// <summary>
	/// Redrawing before showing keeps cash and equipment current after changes made elsewhere.
	/// </summary>
	void OnEnable()
	{
		RefreshPage ();
		gearMenuBase.SetActive (true);
	}

	// === Actions ===

	public void ReturnToLodge()
	{
		gearMenuBase.SetActive (false);
		selectionMenuBase.SetActive (false);
		town.enabled = true;
		enabled = false;
	}

	// === Local methods ===

	void RefreshPage()
	{
		gearCashLabel.text = "$" + game.playerCash;
		// Counts must be cleared first because the array is reused across refreshes.
		System.Array.Clear (m_typeCounts, 0, m_typeCounts.Length); 
		for (int invIdx = 1; invIdx < game.numInventory; invIdx += 1) {
			m_typeCounts [(int)game.inventory[invIdx].id] += 1;
		}

		// When any harness is owned, the label shows whatever sits at harnessIndex, which is slot
		// 0 when none is equipped.
		if (m_typeCounts [(int)ItemId.Harness] > 0) {
			harnessLabel.text = game.inventory [game.harnessIndex].name;
			harnessButton.interactable = true;
		} else {
			harnessLabel.text = "None owned";
			harnessButton.interactable = false;
		}
		if (m_typeCounts [(int)ItemId.Regulator] > 0) {
			regulatorLabel.text = game.inventory [game.regulatorIndex].name;
			regulatorButton.interactable = true;
		} else {
			regulatorLabel.text = "None owned";
			regulatorButton.interactable = false;
		}

		// Usable tank slots are the smaller of the harness and regulator limits, e.g. a harness
		// taking 3 and a regulator taking 2 gives 2 slots.
		if (game.harnessIndex > 0) {
			var numTanks = Mathf.Min (game.inventory [game.harnessIndex].maxNumTanks,
									  game.inventory [game.regulatorIndex].maxNumTanks);
			var numDRings = game.inventory [game.harnessIndex].maxNumDRings;

			for (int tIdx = 0; tIdx < numTanks; tIdx += 1) {
				var tank = game.inventory [game.tankIndexes [tIdx]];
				tankLabels [tIdx].enabled = true;
				tankLabels [tIdx].text = string.Format (tank.name + "\n({0})", tank.gasName);
				// An itemIndex above 0 means a real tank sits in the slot; only then are pressure
				// and Fill shown.
				psiLabels [tIdx].enabled = (tank.itemIndex > 0);
				if (tank.itemIndex > 0) {
					psiLabels [tIdx].text = string.Format ("<size='14'>{0}</size>\n/{1} PSI", 
														   game.PsiForTank (game.tankIndexes [tIdx]), 
														   game.MaxPsiForTank (game.tankIndexes [tIdx]));
				}
				fillButtons [tIdx].gameObject.SetActive (tank.itemIndex > 0);
				tankButtons [tIdx].gameObject.SetActive (true);
				tankButtons [tIdx].interactable = true;
			}
			// Slots past the usable count up to Game.MaxAccessories are hidden, so every label and
			// button array needs at least that many entries.
			for (int tIdx = numTanks; tIdx < Game.MaxAccessories; tIdx += 1) {
				tankLabels [tIdx].enabled = false;
				psiLabels [tIdx].enabled = false;
				tankButtons [tIdx].gameObject.SetActive (false);
				fillButtons [tIdx].gameObject.SetActive (false);
			}
			if (numTanks == 0) {
				DisableTank0 ("No regulator");
			}

			for (int dIdx = 0; dIdx < numDRings; dIdx += 1) {
				dRingLabels [dIdx].enabled = true;
				dRingLabels [dIdx].text = game.inventory [game.dRingIndexes [dIdx]].name;
				dRingButtons [dIdx].gameObject.SetActive (true);
				dRingButtons [0].interactable = true;
			}
			for (int dIdx = numDRings; dIdx < Game.MaxAccessories; dIdx += 1) {
				dRingLabels [dIdx].enabled = false;
				dRingButtons [dIdx].gameObject.SetActive (false);
			}

		} else { // No harness
			// Without a harness, only slot 0 of tanks and d-rings is shown, both unclickable and
			// labelled with the reason.
			if (game.regulatorIndex > 0) {
				DisableTank0 ("No harness.");
			} else {
				DisableTank0 ("No harness & regulator");
			}
			dRingLabels [0].enabled = true;
			dRingLabels [0].text = "No harness"; 
			dRingButtons [0].interactable = false;
			dRingButtons [0].gameObject.SetActive (true);
			for (int tIdx = 1; tIdx < Game.MaxAccessories; tIdx += 1) {
				tankLabels [tIdx].enabled = false;
				psiLabels [tIdx].enabled = false;
				tankButtons [tIdx].gameObject.SetActive (false);
				fillButtons [tIdx].gameObject.SetActive (false);
				dRingLabels [tIdx].enabled = false;
				dRingButtons [tIdx].gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Shows tank slot 0 as an unclickable button carrying the reason, with pressure and Fill
	/// hidden.
	/// </summary>
	void DisableTank0 (string reason)
	{
		tankLabels [0].enabled = true;
		tankLabels [0].text = reason;
		psiLabels [0].enabled = false;
		tankButtons [0].gameObject.SetActive (true);
		tankButtons [0].interactable = false;
		fillButtons [0].gameObject.SetActive (false);
	}

	public void OnChangeHarness ()
	{
		// Harness and regulator have a single slot, so the target is always 0.
		ShowSelection (ItemId.Harness, game.harnessIndex, 0);
	}

	public void OnChangeRegulator ()
	{
		ShowSelection (ItemId.Regulator, game.regulatorIndex, 0);
	}

	// === Actions ===
	public void OnChangeTank (int index)
	{
		// The item now in that tank slot is passed so that it stays listed even though it is
		// equipped.
		ShowSelection (ItemId.Tank, game.tankIndexes [index], index);
	}

	/// <summary>
	/// Lists only the gas panels; each Fill button is clickable only when cash covers that gas's
	/// price. The tank's inventory index is stored for Fill.
	/// </summary>
	public void OnFillTank (int index)
	{
		var itemIdx = game.tankIndexes [index];
		m_lastType = ItemId.Gas;
		m_lastItemIndex = itemIdx;
		m_lastTargetIndex = index;

		for (int pIdx = 0; pIdx < m_itemPanels.Length; pIdx += 1) {
			m_itemPanels [pIdx].gameObject.SetActive (false);
		}
		for (int pIdx = 0; pIdx < m_gasPanels.Length; pIdx += 1) {
			var panel = m_gasPanels [pIdx];
			panel.gameObject.SetActive (true);
			panel.buyButton.interactable = game.playerCash >= game.gasses [panel.itemIndex].price;
		}

		gearMenuBase.SetActive (false);
		selectionMenuBase.SetActive (true);
	}

	public void OnChangeAccessory (int index)
	{
		ShowSelection (ItemId.Accessory, game.dRingIndexes [index], index);
	}
		
	/// <summary>
	/// Fills the remembered tank to its maximum volume with the chosen mix and charges the price;
	/// cash is not checked here, only by the button state set in OnFillTank.
	/// </summary>
	void Fill (int gasIndex)
	{
		var tank = game.inventory [m_lastItemIndex];
		var gas = game.gasses [gasIndex];
		tank.gasName = gas.name;
		tank.gasVolume = tank.maxGasVolume;
		tank.oxygen = gas.oxygen;
		tank.nitrogen = gas.nitrogen;
		tank.helium = gas.helium;
		game.playerCash -= game.gasses [gasIndex].price;
		ShowGear ();
		game.SavePlayer ();
	}

	/// <summary>
	/// Fills the pool with inventory entries of the given type or id All. Clicking one equips it
	/// into targetIndex and returns to the gear page.
	/// </summary>
	void PopulatePanels (ItemId type, int itemIndex, int targetIndex)
	{
		selectionCashLabel.text = "$" + game.playerCash;
		m_lastType = type;
		m_lastItemIndex = itemIndex;
		m_lastTargetIndex = targetIndex;

		int pIdx = 0;
		for (int invIdx = 0; invIdx < game.numInventory; invIdx += 1) {
			var item = game.inventory [invIdx];
			// && binds tighter than ||: skip when the type is wrong, or when the item is equipped
			// and is not the current slot's item, e.g. tanks equipped elsewhere are left out.
			if (item.id != ItemId.All && item.id != type ||
				(item.flags & ItemFlags.IsEquipped) == ItemFlags.IsEquipped && itemIndex != item.inventoryIndex) {
				continue;
			}

			ItemPanel panel = m_itemPanels [pIdx++];
			panel.itemIndex = item.inventoryIndex;
			panel.ownedCount = 0;
			panel.nameLabel.text = item.name;
			panel.descriptionLabel.text = item.description;
			// Pooled panels are reused on every call, so old handlers are cleared or clicks would
			// fire several of them.
			panel.buyButton.onClick.RemoveAllListeners();
			// Captures this iteration's item plus the call's type and targetIndex.
			panel.buyButton.onClick.AddListener ( () => { Select (type, item.inventoryIndex, targetIndex); ShowGear ();});
			panel.sellButton.onClick.RemoveAllListeners();
			panel.sellButton.onClick.AddListener ( () => { Sell (panel); });
			// The sale price is the inventory price times Game.SellPercent, rounded to a whole
			// dollar.
			panel.sellLabel.text = string.Format("Sell for ${0}", Mathf.RoundToInt (game.inventory [item.inventoryIndex].price * Game.SellPercent));
			panel.gameObject.SetActive (true);
		}

		while (pIdx < m_itemPanels.Length) {
			m_itemPanels [pIdx++].gameObject.SetActive (false);
		}

		// Hides gas panels left over from a fill view.
		pIdx = 0;
		while (pIdx < m_gasPanels.Length) {
			m_gasPanels [pIdx++].gameObject.SetActive (false);
		}
	}

	void ShowGear()
	{
		RefreshPage ();
		selectionMenuBase.SetActive (false);
		gearMenuBase.SetActive (true);
	}

	void ShowSelection (ItemId type, int inventoryIndex, int targetIndex)
	{
		PopulatePanels (type, inventoryIndex, targetIndex);
		gearMenuBase.SetActive (false);
		selectionMenuBase.SetActive (true);
	}

	/// <summary>
	/// Clears IsEquipped on the item now in the slot, stores the new inventory index, then flags
	/// the new item.
	/// </summary>
	void Select (ItemId type, int inventoryIndex, int targetIndex)
	{
		switch (type) {
		case ItemId.Harness:    
			game.inventory [game.harnessIndex].flags &= ~ItemFlags.IsEquipped;
			game.harnessIndex = inventoryIndex;
			break;
		case ItemId.Regulator:  
			game.inventory [game.regulatorIndex].flags &= ~ItemFlags.IsEquipped;
			game.regulatorIndex = inventoryIndex;
			break;
		case ItemId.Tank:       
			game.inventory [game.tankIndexes [targetIndex]].flags &= ~ItemFlags.IsEquipped;
			game.tankIndexes [targetIndex] = inventoryIndex;
			break;
		case ItemId.Accessory:  
			game.inventory [game.dRingIndexes [targetIndex]].flags &= ~ItemFlags.IsEquipped;
			game.dRingIndexes [targetIndex] = inventoryIndex;
			break;
		}

		// Index 0 means an empty slot and is never flagged.
		if (inventoryIndex > 0) {
			game.inventory [inventoryIndex].flags |= ItemFlags.IsEquipped;
		}

		game.SavePlayer ();
	}

	public void Sell (ItemPanel panel)
	{
		// Selling the slot's own item empties the slot first. If instead the slot's item is the
		// last inventory entry, its index is moved to the sold index.
		if (panel.itemIndex == m_lastItemIndex) {
			Select (m_lastType, 0, m_lastTargetIndex);
			m_lastItemIndex = 0;
		} else if (m_lastItemIndex == game.numInventory - 1) {
			m_lastItemIndex = panel.itemIndex; // RemoveInventory() backfills with the last item
		}
		// The price is read before RemoveInventory, which changes what that slot holds.
		game.playerCash += Mathf.RoundToInt (game.inventory [panel.itemIndex].price * Game.SellPercent);
		game.RemoveInventory (panel.itemIndex);

		// Rebuilds the list with the adjusted context so the panels point at the current entries.
		PopulatePanels (m_lastType, m_lastItemIndex, m_lastTargetIndex);
		game.SavePlayer ();
	}

	public void OnCancelSelection()
	{
		selectionMenuBase.SetActive (false);
		RefreshPage ();
		gearMenuBase.SetActive (true);
	}
}
