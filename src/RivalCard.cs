/*
 * Shows a rival's name, level and face sprite on a card, and copies the rival's rarity onto the
 * card's CardEffects. SetRivalID resets the level to 0, so SetLevel has to come after it, and then
 * RefreshUI draws both values. Start wires a click to the OpenCardPackView that encloses the card,
 * if there is one.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A rival's card face (prefab with CardEffects). A click goes to the card pack view holding it.
/// </summary>
public class RivalCard : MonoBehaviour {
	public Image faceImage;
	public Text nameText;
	public Text levelText;
	public string tooltipOverride;

	string rivalID;
	int level;

	void Start() {
		Button button = GetComponent<Button>();
		if (button) button.onClick.AddListener(HandleClick);
	}

	public void SetRivalID(string newRivalID) {
		rivalID = newRivalID;
		// With level 0 the level text is blank until SetLevel gives a value.
		level = 0;
	}

	public string GetRivalID() {
		return rivalID;
	}

	public void SetLevel(int newLevel) {
		level = newLevel;
	}

	public void RefreshUI(PendingAction2 invoker = null) {
		Rival rival = GameData.instance.GetRivalByID(rivalID);
		// An unknown ID leaves the card exactly as it was.
		if (rival == null) return;
		if (nameText) nameText.text = rival.rivalName;
		if (levelText) levelText.text = level > 0 ? "Level " + level : string.Empty;
		if (faceImage && SpriteReferences.instance && SpriteReferences.instance.spriteReferenceDictionary != null) {
			SpriteReferences.SetSprite(Rival.RivalIDToSpriteKey(rivalID), faceImage);
		}
		CardEffects cardEffects = GetComponent<CardEffects>();
		if (cardEffects) cardEffects.rarity = rival.rarity;
	}

	// A rival drawn at max XP gives science instead; the stat shows how much.
	public void AddScienceGainStatIfMaxLevel(bool pop = true) {
		Rival rival = GameData.instance.GetRivalByID(rivalID);
		CardEffects cardEffects = GetComponent<CardEffects>();
		// Nothing is added when the rival or CardEffects is missing, or when the user's XP for
		// this rival is below maxRivalXP.
		if (rival == null || !cardEffects || MainMenuManager.instance.user.GetRivalXP(rivalID) < MetagameManager.instance.maxRivalXP) return;
		cardEffects.AddScienceStat(MetagameManager.instance.scienceGainPerRarity[rival.rarity], false, false, true, CardEffects.scienceCostLargerPosNoButton);
		cardEffects.GetScienceStat().noPop = !pop;
		cardEffects.GetScienceStat().tooltipOverride = "Science gained";
	}

	public void HandleClick() {
		OpenCardPackView view = GetComponentInParent<OpenCardPackView>();
		if (view) view.HandleRivalCardClick(this);
	}
}
