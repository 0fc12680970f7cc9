using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The card pack button of the main menu, showing the unopened packs.
/// </summary>
public class CardPack : MonoBehaviour {
	public Text countText;
	public GameObject canAffordBadge;

	public void RefreshUI(bool canAfford) {
		int packs = MainMenuManager.instance.user.cardPacks;
		countText.text = packs > 0 ? packs.ToString() : string.Empty;
		canAffordBadge.SetActive(packs == 0 && canAfford);
	}
}
