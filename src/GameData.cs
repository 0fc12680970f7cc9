using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The card and rival database, read from the data files (Data/cards.tsv, Data/rivals.tsv; tab-separated,
/// a header row names the columns). A card has one row per ability; its further rows leave columns 1-17
/// empty. Codes: phase A/E/M/L (- none), rarity S/C/R/E, flags d (not draftable) p (replaced if passed),
/// rival rarity R/E, slot rule - (any card) or RULE=value (SlotRuleType); lists are comma-separated.
/// CreateCard builds a pooled Card with its fields and abilities.
/// </summary>
public class GameData : MonoBehaviour {
	public static GameData instance;

	public TextAsset cardData;
	public TextAsset rivalData;

	// The first row of each card (its own fields, columns 0-17), padded to 24 cells.
	public Dictionary<string, List<string>> cardDataByCardID = new Dictionary<string, List<string>>();
	public List<string> allDraftableCardIDs = new List<string>();
	public List<Rival> rivals = new List<Rival>();

	Dictionary<string, List<List<string>>> abilityRowsByCardID = new Dictionary<string, List<List<string>>>();
	List<string> cardIDs = new List<string>();

	const int COLUMNS = 24;

	GameData() {
		instance = this;
	}

	void Awake() {
		if (cardIDs.Count == 0) Load();
	}

	public void Load() {
		cardDataByCardID = new Dictionary<string, List<string>>();
		abilityRowsByCardID = new Dictionary<string, List<List<string>>>();
		cardIDs = new List<string>();
		allDraftableCardIDs = new List<string>();
		rivals = new List<Rival>();
		if (cardData != null) {
			foreach (List<string> row in Rows(cardData.text)) {
				string cardID = row[0];
				if (!cardDataByCardID.ContainsKey(cardID)) {
					cardDataByCardID[cardID] = row;
					abilityRowsByCardID[cardID] = new List<List<string>>();
					cardIDs.Add(cardID);
					if (!row[10].Contains("d")) allDraftableCardIDs.Add(cardID);
				}
				if (row[18] != string.Empty) abilityRowsByCardID[cardID].Add(row);
			}
		}
		if (rivalData != null) {
			foreach (List<string> row in Rows(rivalData.text)) {
				rivals.Add(new Rival(row));
			}
		}
		Debug.Log("GameData.cs loaded " + cardIDs.Count + " cards, " + rivals.Count + " rivals");
	}

	static IEnumerable<List<string>> Rows(string text) {
		foreach (string rawLine in text.Split('\n').Skip(1)) {
			string line = rawLine.TrimEnd('\r');
			if (line.Trim() == string.Empty) continue;
			List<string> row = new List<string>(line.Split('\t'));
			for (int i = 0; i < row.Count; i++) row[i] = row[i].Trim();
			while (row.Count < COLUMNS) row.Add(string.Empty);
			yield return row;
		}
	}

	List<string> Row(string cardID) {
		List<string> row;
		if (cardID != null && cardDataByCardID.TryGetValue(cardID, out row)) return row;
		return null;
	}

	public Card CreateCard(string cardID) {
		List<string> row = Row(cardID);
		if (row == null) {
			LogError.Log("GameData.cs CreateCard unknown card " + cardID, false);
			row = Row("waste");
		}
		Card card = ObjectPoolManager.instance.GetObject(PoolType.CARD).GetGameObject().GetComponent<Card>();
		card.gameObject.name = row[0];
		card.cardID = row[0];
		card.cardName = row[1];
		card.type = card.preRuinedType = row[2];
		card.phase = DeckManager.StringCodeToPhaseEnum(row[3]);
		card.rarity = RarityFromCode(row[4]);
		card.goldCost = GameEngine.Parse(row[5]);
		card.resourceCosts = GameEngine.ParseLine(row[6], false);
		card.attack = GameEngine.Parse(row[7]);
		card.culture = GameEngine.Parse(row[8]);
		card.durability = GameEngine.Parse(row[9]);
		card.replaceIfPassed = row[10].Contains("p");
		card.combosWith = GameEngine.ParseLine(row[11], false);
		card.worksAgainst = GameEngine.ParseLine(row[12], false);
		card.abilityValue = GameEngine.Parse(row[14]);
		card.totalValue = row[13] != string.Empty ? GameEngine.Parse(row[13]) : card.goldCost + card.resourceCosts.Count + card.abilityValue;
		card.special = row[15];
		card.shortSpecial = row[16];
		card.longSpecial = row[17] != string.Empty ? row[17] : row[15];
		CardEffects cardEffects = card.GetComponent<CardEffects>();
		if (cardEffects) cardEffects.rarity = card.rarity;
		foreach (List<string> abilityRow in abilityRowsByCardID[row[0]]) {
			// AbilityFactory writes back into the list it is given, so each ability gets its own copy.
			AbilityFactory.CreateAbility(card, new List<string>(abilityRow));
		}
		return card;
	}

	static RarityEnum RarityFromCode(string code) {
		switch (code) {
			case "C": return RarityEnum.RARITY_COMMON_CARD;
			case "R": return RarityEnum.RARITY_RARE_CARD;
			case "E": return RarityEnum.RARITY_EPIC_CARD;
		}
		return RarityEnum.RARITY_STARTER_CARD;
	}

	public string GetCardName(string cardID) {
		List<string> row = Row(cardID);
		return row != null ? row[1] : cardID;
	}

	public string GetCardType(string cardID) {
		List<string> row = Row(cardID);
		return row != null ? row[2] : string.Empty;
	}

	public PhaseEnum GetCardPhase(string cardID) {
		List<string> row = Row(cardID);
		return row != null ? DeckManager.StringCodeToPhaseEnum(row[3]) : PhaseEnum.PHASE_NONE;
	}

	public RarityEnum GetCardRarity(string cardID) {
		List<string> row = Row(cardID);
		return row != null ? RarityFromCode(row[4]) : RarityEnum.RARITY_STARTER_CARD;
	}

	// Stats of the card as printed, for rival slot rules.
	public int GetCardStat(string cardID, SlotRuleType stat) {
		List<string> row = Row(cardID);
		if (row == null) return 0;
		switch (stat) {
			case SlotRuleType.ATTACK: return GameEngine.Parse(row[7]);
			case SlotRuleType.CULTURE: return GameEngine.Parse(row[8]);
			case SlotRuleType.DURABILITY: return GameEngine.Parse(row[9]);
			case SlotRuleType.GOLD: return GameEngine.Parse(row[5]) + GameEngine.ParseLine(row[6], false).Count;
		}
		return 0;
	}

	public List<string> GetCardResourceCosts(string cardID) {
		List<string> row = Row(cardID);
		return row != null ? GameEngine.ParseLine(row[6], false) : new List<string>();
	}

	public List<string> GetStarterCards() {
		return allDraftableCardIDs.FindAll(id => GetCardRarity(id) == RarityEnum.RARITY_STARTER_CARD);
	}

	public List<string> GetUnlockableCards() {
		return allDraftableCardIDs.FindAll(id => GetCardRarity(id) != RarityEnum.RARITY_STARTER_CARD);
	}

	// A random draftable card of that rarity (for card packs); null when there is none.
	public string GetRandomCardIDOfRarity(RarityEnum rarity, bool useGameRandom = false) {
		List<string> choices = allDraftableCardIDs.FindAll(id => GetCardRarity(id) == rarity);
		if (choices.Count == 0) return null;
		return choices[useGameRandom ? GameRandom.Range(0, choices.Count) : UnityEngine.Random.Range(0, choices.Count)];
	}

	public Rival GetRivalByID(string rivalID) {
		return rivals.Find(r => r.rivalID == rivalID);
	}

	public RarityEnum GetRarityOfRivalID(string rivalID) {
		Rival rival = GetRivalByID(rivalID);
		return rival != null ? rival.rarity : RarityEnum.RARITY_RARE_RIVAL;
	}

	public List<string> GetRivalsOfRarity(RarityEnum rarity) {
		return rivals.FindAll(r => r.rarity == rarity).ConvertAll(r => r.rivalID);
	}

	public string GetRandomRivalIDOfRarity(RarityEnum rarity) {
		List<string> choices = GetRivalsOfRarity(rarity);
		return choices.Count > 0 ? choices[UnityEngine.Random.Range(0, choices.Count)] : null;
	}

	// Fake opponents get names "Player" + four digits; invitations to such names are not sent.
	public string GetRandomUsername() {
		return "Player" + UnityEngine.Random.Range(1000, 10000);
	}

	public bool isRandomUsername(string name) {
		int number;
		return name != null && name.Length == 10 && name.StartsWith("Player") && int.TryParse(name.Substring(6), out number);
	}
}
