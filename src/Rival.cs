using System.Collections.Generic;

/// <summary>
/// A rival from the rival data file: who the player plays as, and which cards may be pinned in its
/// slots (one slot unlocks per rival level).
/// </summary>
public class Rival {
	public string rivalID;
	public string rivalName;
	public RarityEnum rarity;
	public string description;
	public string defaultCard;
	public List<RivalSlot> slots = new List<RivalSlot>();

	public Rival(List<string> row) {
		rivalID = row[0];
		rivalName = row[1];
		rarity = row[2] == "E" ? RarityEnum.RARITY_EPIC_RIVAL : RarityEnum.RARITY_RARE_RIVAL;
		defaultCard = row[3] == "-" ? string.Empty : row[3];
		for (int i = 4; i < 7; i++) {
			slots.Add(new RivalSlot(row[i]));
		}
		description = row[7];
	}

	public static string RivalIDToSpriteKey(string rivalID) {
		return "rival_" + rivalID;
	}
}

/// <summary>
/// A slot rule: "-" (or empty) takes any card, otherwise RULE=value (see the rival data file).
/// </summary>
public class RivalSlot {
	public bool anyCard = true;
	public SlotRuleType ruleType;
	public string ruleValue;

	public RivalSlot(string rule) {
		string[] parts = rule.Split('=');
		if (parts.Length == 2 && System.Enum.TryParse(parts[0], out ruleType)) {
			anyCard = false;
			ruleValue = parts[1];
		}
	}

	public bool IsCardEligible(string cardID) {
		if (anyCard) return true;
		GameData data = GameData.instance;
		int number;
		int.TryParse(ruleValue, out number);
		switch (ruleType) {
			case SlotRuleType.CARD_TYPE: return data.GetCardType(cardID) == ruleValue;
			case SlotRuleType.RESOURCE: return data.GetCardResourceCosts(cardID).Contains(ruleValue);
			case SlotRuleType.PHASE: return data.GetCardPhase(cardID) == DeckManager.StringCodeToPhaseEnum(ruleValue);
		}
		return data.GetCardStat(cardID, ruleType) >= number;
	}
}
