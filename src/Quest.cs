/*
 * Defines one quest type and turns it into per-user quest data. CreateQuestData copies the
 * settings and resolves the random rival, random card and reward rival. Matches decides whether a
 * reported game event counts toward that data. GetProgress and IsComplete read progress against
 * the target count. GetTitle, GetDescription and GetGameType build the text a quest card shows.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Quest
{
	/// <summary>
	/// Placeholder ids: when a quest is created with these as its rival or card, CreateQuestData
	/// swaps in a concrete id for each new quest instance.
	/// </summary>
	public const string RANDOM_RIVAL = "RandomRival";
	public const string RANDOM_CARD = "RandomCard";
	
	public enum QuestLine
	{
		Intro,
		Main
	};

	public enum QuestType
	{
		CompleteGame,
		WinGame,
		Tutorials,
		ViewRules,
		ActivateAbilities,
		KnockoutEnemies,
		EarnConquestVP,
		EarnCultureVP
	};

	public enum RewardType
	{
		Coins,
		RivalCardsSame,
		RivalCardsNew,
		RivalCardsRandom
	};
	
	string _title;
	string _description;
	QuestLine _questLine;
	RewardType _rewardType;
	int _rewardValue;
	/// <summary>
	/// A null list means the quest accepts any game type in Matches, and GetGameType returns an
	/// empty label for it.
	/// </summary>
	int[] _gameTypes;
	QuestType _questType;
	string _id;
	/// <summary>
	/// Target compared with GetProgress in IsComplete, so progress at or above it counts as
	/// complete.
	/// </summary>
	int _count;
	
	string _rivalID;
	string _cardID;
	
	public string id { get { return _id; } }
	public int count { get { return _count; } }
	public int rewardValue { get { return _rewardValue; } }
	public RewardType rewardType { get { return _rewardType; } }
	public QuestLine questLine { get { return _questLine; } }

	public static Quest CreateQuest(string id, string title, string description, QuestLine questLine, RewardType rewardType, int rewardValue, int[] gameTypes, QuestType questType, int count, string rivalID, string cardID)
	{
		Quest quest = new Quest();
		quest._title = title;
		quest._description = description;
		quest._questLine = questLine;
		quest._rewardType = rewardType;
		quest._rewardValue = rewardValue;
		quest._gameTypes = gameTypes;
		quest._questType = questType;
		quest._id = id;
		quest._count = count;
		quest._rivalID = rivalID;
		quest._cardID = cardID;
		
		return quest;
	}
	
	/// <summary>
	/// Progress starts at 0; the rival and card ids are copied as given and replaced only when they
	/// hold the random placeholders.
	/// </summary>
	public User.QuestData CreateQuestData()
	{
		User.QuestData data = new User.QuestData();
		data.questID = _id;
		data.progress = 0;
		data.rivalID = _rivalID;
		data.cardID = _cardID;
		
		// Picks a shuffled rare rival the player already has at least one slot unlocked for; if
		// none qualifies, the first shuffled rival, as the reward rival below falls back to.
		if (_rivalID == RANDOM_RIVAL)
		{
			List<string> rivalIDs = GameData.instance.GetRivalsOfRarity(RarityEnum.RARITY_RARE_RIVAL);
			GameEngine.Shuffle(rivalIDs);
			data.rivalID = rivalIDs[0];
			foreach (string rivalID in rivalIDs)
			{
				if (MainMenuManager.instance.user.GetSlotsUnlockedForRival(rivalID) > 0)
				{
					data.rivalID = rivalID;
					break;
				}
			}
		}

		// The pool is the starter cards followed by the user's unlocked cards, so a card in both
		// lists is twice as likely to be picked; the upper bound of Random.Range is exclusive, so
		// the index stays in range.
		if (_cardID == RANDOM_CARD)
		{
			List<string> nextCardsToUnlock = GameData.instance.GetStarterCards();
			nextCardsToUnlock.AddRange(MainMenuManager.instance.user.unlockedCards);
			data.cardID = nextCardsToUnlock[UnityEngine.Random.Range(0, nextCardsToUnlock.Count)];
		}
		
		// This is the reverse of the rival pick above: it prefers a shuffled rare rival with no
		// unlocked slots (fewer than 1), and otherwise keeps the first shuffled rival.
		if (_rewardType == RewardType.RivalCardsNew)
		{
			List<string> rivalIDs = GameData.instance.GetRivalsOfRarity(RarityEnum.RARITY_RARE_RIVAL);
			GameEngine.Shuffle(rivalIDs);
			data.rewardRivalID = rivalIDs[0];
			foreach (string rivalID in rivalIDs)
			{
				if (MainMenuManager.instance.user.GetSlotsUnlockedForRival(rivalID) < 1)
				{
					data.rewardRivalID = rivalID;
					break;
				}
			}
		}
		else if (_rewardType == RewardType.RivalCardsSame)
		{
			// Reuses the rival resolved above, so a quest created without a rival gets a null
			// reward rival here.
			data.rewardRivalID = data.rivalID;
		}
		else if (_rewardType == RewardType.RivalCardsRandom)
		{
			// A uniform pick from all rare rivals, with no check of which slots the user has
			// unlocked; a Coins reward leaves rewardRivalID unset.
			List<string> rivalIDs = GameData.instance.GetRivalsOfRarity(RarityEnum.RARITY_RARE_RIVAL);
			data.rewardRivalID = rivalIDs[UnityEngine.Random.Range(0, rivalIDs.Count)];
		}

		return data;
	}
	
	/// <summary>
	/// Every filter must pass. The type must be equal, the game type must be listed unless the
	/// quest allows any, the rival must match when the data has one, and the card must be in
	/// cardIDs when the data has one. For example, data with cardID "stone" rejects a WinGame event
	/// whose cardIDs list lacks "stone".
	/// </summary>
	public bool Matches(User.QuestData questData, QuestType questType, int? gameType, string rivalID, List<string> cardIDs)
	{
		if (questType != _questType)
			return false;
		
		if (_gameTypes != null)
		{
			// When the quest limits game types, an event that reports no game type is rejected.
			if (gameType == null || !_gameTypes.Contains(gameType.Value))
				return false;
		}
		
		// A null or empty rival on the quest data means any rival passes.
		if (questData.rivalID != null && questData.rivalID != string.Empty && rivalID != questData.rivalID)
			return false;
		
		if (questData.cardID != null && questData.cardID != string.Empty)
		{
			if (cardIDs == null || !cardIDs.Contains(questData.cardID))
				return false;
		}
		
		return true;
	}

	/// <summary>
	/// Tutorial quests read the user's count of completed tutorials instead of the stored progress,
	/// so UpdateQuestProgress has no effect on their completion.
	/// </summary>
	public int GetProgress(User.QuestData questData)
	{
		switch (_questType)
		{
		case QuestType.Tutorials:
			return MainMenuManager.instance.user.tutorialsCompleted.Count;
		default:
			return questData.progress;
		}
	}
	
	public bool IsComplete(User.QuestData questData)
	{
		return GetProgress(questData) >= _count;
	}
	
	/// <summary>
	/// Placeholders are replaced only when the matching id is set; without an id, a literal
	/// "&lt;rival&gt;" or "&lt;card&gt;" stays in the text.
	/// </summary>
	public string GetDescription(User.QuestData questData)
	{
		string description = _description;
		
		if (questData.rivalID != null && questData.rivalID != string.Empty)
		{
			description = description.Replace("<rival>", GameData.instance.GetRivalByID(questData.rivalID).rivalName);
		}
		
		if (questData.cardID != null && questData.cardID != string.Empty)
		{
			description = description.Replace("<card>", GameData.instance.GetCardName(questData.cardID));
		}
		
		return description;
	}
	
	public string GetTitle(User.QuestData questData)
	{
		string title = _title;
		
		if (questData.rivalID != null && questData.rivalID != string.Empty)
		{
			title = title.Replace("<rival>", GameData.instance.GetRivalByID(questData.rivalID).rivalName);
		}
		
		if (questData.cardID != null && questData.cardID != string.Empty)
		{
			title = title.Replace("<card>", GameData.instance.GetCardName(questData.cardID));
		}
		
		return title;
	}
	
	/// <summary>
	/// Two known pairs get a combined label, and five or more types read as any game type. Anything
	/// else is built by appending one label per type, each with a trailing space. For example,
	/// friend plus campaign gives "vs Friend Campaign ". A type without a case adds nothing, and an
	/// empty array yields an empty string.
	/// </summary>
	public string GetGameType()
	{
		string gameType = string.Empty;
		
		if (_gameTypes == null)
			return gameType;
		else if (_gameTypes.Length == 2 && _gameTypes.Contains(MetricsManager.GAME_TYPE_SOLO_HARD) && _gameTypes.Contains(MetricsManager.GAME_TYPE_SOLO_NORMAL))
		{
			gameType = "vs Computer";
		}
		else if (_gameTypes.Length == 2 && _gameTypes.Contains(MetricsManager.GAME_TYPE_MATCH_MP) && _gameTypes.Contains(MetricsManager.GAME_TYPE_FAKE_MP))
		{
			gameType = "vs Anyone";
		}
		else if (_gameTypes.Length >= 5)
		{
			gameType = "Any game type";
		}
		else
		{
			foreach (int qgameType in _gameTypes)
			{
				switch (qgameType)
				{
				case MetricsManager.GAME_TYPE_TUTORIAL:
					gameType = gameType + "Tutorial ";
					break;
				case MetricsManager.GAME_TYPE_SOLO_HARD:
					gameType = gameType + "vs Hard Computer ";
					break;
				case MetricsManager.GAME_TYPE_MATCH_MP:
				case MetricsManager.GAME_TYPE_FAKE_MP:
					gameType = gameType + "vs Anyone ";
					break;
				case MetricsManager.GAME_TYPE_FRIEND_MP:
					gameType = gameType + "vs Friend ";
					break;
				case MetricsManager.GAME_TYPE_SOLO_NORMAL:
					gameType = gameType + "vs Normal Computer ";
					break;
				case MetricsManager.GAME_TYPE_CAMPAIGN:
					gameType = gameType + "Campaign ";
					break;
				}
			}
		}
		
		return gameType;
	}
}
