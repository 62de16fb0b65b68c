using UnityEngine;
using UnityEngine.UI;

public class ItemPanel : MonoBehaviour
{
	/// <summary>
	/// In the shop this indexes game.items; on the gear screen it indexes game.inventory, or the
	/// gas list for gas panels.
	/// </summary>
	public int    itemIndex;      // Index in the game.items or game.inventory lists
	public int    ownedCount;     // Number owned; only sets to 0 or 1 in the inventory.
	public Text   nameLabel;
	public Text   descriptionLabel;
	public Text   priceLabel;
	public Text   buyLabel;
	public Text   sellLabel;      // if ownedCount > 0, sell for this much
	public Button buyButton; 
	public Button sellButton;     // enabled only if ownedCount > 0
}
