/*
 * Holds every quest definition and manages the user's current quest list, which lives on
 * MainMenuManager.instance.user. Intro quests are offered in list order until each is completed.
 * After that, main quests are drawn from a randomly chosen group, skipping any too similar to an
 * active quest. Progress updates, refills and removals change the user's list, and
 * SaveCurrentQuests then sends it through GameSparksManager. RemoveQuest always ends in
 * CheckAndRefillQuests, which always ends in a save.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class QuestManager : MonoBehaviour
{
	public static QuestManager instance;
	
	[HideInInspector]
	public List<Quest> introQuestLine = new List<Quest>();
	[HideInInspector]
	public List<Quest> mainQuestGroup1 = new List<Quest>();
	[HideInInspector]
	public List<Quest> mainQuestGroup2 = new List<Quest>();
	[HideInInspector]
	public List<Quest> mainQuestGroup3 = new List<Quest>();
	[HideInInspector]
	public List<Quest> allQuests = new List<Quest>();

	[HideInInspector]
	public User.QuestData questThatWasJustDismissed;
	
	/// <summary>
	/// These initial values are overwritten in the constructor with 0.7, 0.0 and 0.3, which are the
	/// values GetRandomMainQuestGroup uses.
	/// </summary>
	float group1Chance = 0.45f;
	float group2Chance = 0.25f;
	float group3Chance = 0.30f;
	
	/// <summary>
	/// Sets the static instance and builds all quest lists. GetQuestByID can only find quests added
	/// to allQuests here.
	/// </summary>
	private QuestManager()
	{
		instance = this;
		
		// With group 2 at 0.0, GetRandomMainQuestGroup never returns mainQuestGroup2: a roll below
		// 0.7 picks group 1 and anything else falls through to group 3.
		group1Chance = 0.7f;
		group2Chance = 0.0f;
		group3Chance = 0.3f;
		
		// The order of this list is the order GetNextQuest offers intro quests in.
		introQuestLine.Add(Quest.CreateQuest("iTutorials", "Learn the Game", "Complete all 3 tutorials", Quest.QuestLine.Intro, Quest.RewardType.Coins, 50, null, Quest.QuestType.Tutorials, 3, null, null));
		introQuestLine.Add(Quest.CreateQuest("iWin1Normal", "Straw Victory", "Win 1 game against the Normal Computer", Quest.QuestLine.Intro, Quest.RewardType.Coins, 100, new int[]{5}, Quest.QuestType.WinGame, 1, null, null));
		introQuestLine.Add(Quest.CreateQuest("iWin1Hard", "Metal Victory", "Win 1 game against the Hard Computer", Quest.QuestLine.Intro, Quest.RewardType.Coins, 100, new int[]{1}, Quest.QuestType.WinGame, 1, null, null));
		introQuestLine.Add(Quest.CreateQuest("iViewRules", "Learned Scholar", "View the rulebook", Quest.QuestLine.Intro, Quest.RewardType.Coins, 50, null, Quest.QuestType.ViewRules, 1, null, null));
		introQuestLine.Add(Quest.CreateQuest("iComplete2Anyone", "First Blood", "Complete 2 games against Anyone", Quest.QuestLine.Intro, Quest.RewardType.Coins, 100, new int[]{2,3}, Quest.QuestType.CompleteGame, 2, null, null));
		introQuestLine.Add(Quest.CreateQuest("iWin2Ziana", "Orphan Queen", "Win 2 games as Ziana", Quest.QuestLine.Intro, Quest.RewardType.RivalCardsNew, 2, new int[]{1,2,3,4,5,6}, Quest.QuestType.WinGame, 2, "ziana", null));
		introQuestLine.Add(Quest.CreateQuest("iComplete2Anyone_2", "Worthy Opponents", "Complete 2 games against Anyone", Quest.QuestLine.Intro, Quest.RewardType.Coins, 100, new int[]{2,3}, Quest.QuestType.CompleteGame, 2, null, null));
		introQuestLine.Add(Quest.CreateQuest("iWin2Hard", "Computer Victory", "Win 2 games against the Hard Computer", Quest.QuestLine.Intro, Quest.RewardType.Coins, 150, new int[]{1}, Quest.QuestType.WinGame, 2, null, null));
		introQuestLine.Add(Quest.CreateQuest("iWin2Stone", "Stone Soup", "Win 2 games buying Stone", Quest.QuestLine.Intro, Quest.RewardType.RivalCardsNew, 2, new int[]{1,2,3,4,5}, Quest.QuestType.WinGame, 2, null, "stone"));
		introQuestLine.Add(Quest.CreateQuest("iComplete5AnyMode", "The Choice is Yours", "Complete 5 games in any mode", Quest.QuestLine.Intro, Quest.RewardType.Coins, 200, new int[]{1,2,3,4,5,6}, Quest.QuestType.CompleteGame, 5, null, null));

		// The random rival or card placeholders give each issued instance of these quests its own
		// rival or card, chosen in CreateQuestData.
		mainQuestGroup1.Add(Quest.CreateQuest("win2AsRival", "<rival> Victory", "Win 3 games as <rival>", Quest.QuestLine.Main, Quest.RewardType.Coins, 100, new int[]{2,3}, Quest.QuestType.WinGame, 3, Quest.RANDOM_RIVAL, null));
		mainQuestGroup1.Add(Quest.CreateQuest("win2WithCard", "<card> Victory", "Win 2 games buying <card>", Quest.QuestLine.Main, Quest.RewardType.Coins, 100, new int[]{2,3}, Quest.QuestType.WinGame, 2, null, Quest.RANDOM_CARD));
		
		mainQuestGroup2.Add(Quest.CreateQuest("win4AsRival", "<rival> Mastery", "Win 6 games as <rival>", Quest.QuestLine.Main, Quest.RewardType.RivalCardsSame, 1, new int[]{2,3}, Quest.QuestType.WinGame, 6, Quest.RANDOM_RIVAL, null));
		mainQuestGroup2.Add(Quest.CreateQuest("win3WithCard", "<card> Mastery", "Win 4 games buying <card>", Quest.QuestLine.Main, Quest.RewardType.RivalCardsRandom, 1, new int[]{2,3}, Quest.QuestType.WinGame, 4, null, Quest.RANDOM_CARD));

		mainQuestGroup3.Add(Quest.CreateQuest("earn200CultureVP", "Refined and Educated", "Earn 200 culture points", Quest.QuestLine.Main, Quest.RewardType.Coins, 80, new int[]{2,3}, Quest.QuestType.EarnCultureVP, 200, null, null));
		mainQuestGroup3.Add(Quest.CreateQuest("earn60ConquestVP", "The Great Conqueror", "Earn 60 conquest points", Quest.QuestLine.Main, Quest.RewardType.Coins, 80, new int[]{2,3}, Quest.QuestType.EarnConquestVP, 60, null, null));
		mainQuestGroup3.Add(Quest.CreateQuest("knockout20Enemies", "Knock Them Out", "Knockout 20 enemies", Quest.QuestLine.Main, Quest.RewardType.Coins, 80, new int[]{2,3}, Quest.QuestType.KnockoutEnemies, 20, null, null));
		mainQuestGroup3.Add(Quest.CreateQuest("activate60Abilities", "Skilled and Proficient", "Activate 60 abilities", Quest.QuestLine.Main, Quest.RewardType.Coins, 80, new int[]{2,3}, Quest.QuestType.ActivateAbilities, 60, null, null));
		mainQuestGroup3.Add(Quest.CreateQuest("win2Hard", "Hard Yet Worthwhile", "Win 2 games against the Hard Computer", Quest.QuestLine.Main, Quest.RewardType.Coins, 80, new int[]{1}, Quest.QuestType.WinGame, 2, null, null));
		mainQuestGroup3.Add(Quest.CreateQuest("complete2Friend", "Friendly Competition", "Complete 2 games against a Friend", Quest.QuestLine.Main, Quest.RewardType.Coins, 100, new int[]{4}, Quest.QuestType.CompleteGame, 2, null, null));
		mainQuestGroup3.Add(Quest.CreateQuest("complete8AnyMode", "The Choice is Yours", "Complete 8 games in any mode", Quest.QuestLine.Main, Quest.RewardType.Coins, 150, new int[]{1,2,3,4,5,6}, Quest.QuestType.CompleteGame, 8, null, null));
		
		foreach (Quest quest in introQuestLine)
			allQuests.Add(quest);

		foreach (Quest quest in mainQuestGroup1)
			allQuests.Add(quest);

		foreach (Quest quest in mainQuestGroup2)
			allQuests.Add(quest);

		foreach (Quest quest in mainQuestGroup3)
			allQuests.Add(quest);

		// This quest is in allQuests only, so GetQuestByID resolves it but GetNextQuest never
		// issues it.
		allQuests.Add(Quest.CreateQuest("iComplete1Friend", "Friendly Game", "Complete 1 game against a Friend", Quest.QuestLine.Intro, Quest.RewardType.Coins, 150, new int[]{4}, Quest.QuestType.CompleteGame, 1, null, null));
	}
	
	/// <summary>
	/// A linear search that returns the first quest with the id, or null for an unknown id.
	/// </summary>
	public Quest GetQuestByID(string questID)
	{
		foreach (Quest quest in allQuests)
		{
			if (quest.id == questID)
			{
				return quest;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Two quest instances are too similar only when the quest id, rival and card all agree. A null
	/// and an empty id count as equal, so two quests without a rival pass that check. For example,
	/// "win2AsRival" for two different rivals is allowed.
	/// </summary>
	bool AreQuestsTooSimilar(User.QuestData one, User.QuestData two)
	{
		if (one.questID != two.questID)
			return false;
		if (((one.rivalID != null && one.rivalID != string.Empty) || (two.rivalID != null && two.rivalID != string.Empty)) && (one.rivalID != two.rivalID))
			return false;
		if (((one.cardID != null && one.cardID != string.Empty) || (two.cardID != null && two.cardID != string.Empty)) && (one.cardID != two.cardID))
			return false;
		return true;
	}
	
	List<Quest> GetRandomMainQuestGroup()
	{
		// Cumulative roll: with a roll of 0.8, 0.8 is not below 0.7, so 0.7 is subtracted to give
		// 0.1, which is not below 0.0, and group 3 is returned.
		float roll = UnityEngine.Random.Range(0.0f, 1.0f);
		if (roll < group1Chance)
		{
			return mainQuestGroup1;
		}
		roll -= group1Chance;
		if (roll < group2Chance)
		{
			return mainQuestGroup2;
		}
		return mainQuestGroup3;
	}
	
	public User.QuestData GetNextQuest()
	{
		// A copy, so adding the just-dismissed quest does not change the user's real list.
		List<User.QuestData> activeQuests = new List<User.QuestData>(MainMenuManager.instance.user.currentQuests);
		if (questThatWasJustDismissed != null)
		{
			activeQuests.Add(questThatWasJustDismissed);
		}
		
		// The first uncompleted intro quest that is not similar to an active one is returned.
		// Because an intro quest still in the current list is skipped as similar, the next one can
		// be issued alongside it.
		foreach (Quest quest in introQuestLine)
		{
			if (!MainMenuManager.instance.user.completedIntroQuests.Contains(quest.id))
			{
				User.QuestData questData = quest.CreateQuestData();
				bool similarFound = false;
				foreach (User.QuestData activeQuest in activeQuests)
				{
					if (AreQuestsTooSimilar(activeQuest, questData))
					{
						similarFound = true;
						break;
					}
				}
				
				if (similarFound)
					continue;
				
				return questData;
			}
		}
		
		// Candidates are built with CreateQuestData before the similarity check, so random rival
		// and card picks are rolled again for each candidate.
		List<Quest> questGroup = GetRandomMainQuestGroup();
		GameEngine.Shuffle(questGroup);
		
		foreach (Quest quest in questGroup)
		{
			User.QuestData questData = quest.CreateQuestData();
			bool similarFound = false;
			foreach (User.QuestData activeQuest in activeQuests)
			{
				if (AreQuestsTooSimilar(activeQuest, questData))
				{
					similarFound = true;
					break;
				}
			}
			
			if (similarFound)
				continue;
			
			return questData;
		}
		
		// Null when every candidate in the chosen group is similar to an active quest; callers
		// treat this as nothing to give.
		return null;
	}
	
	public void SaveCurrentQuests(string completedIntroQuestID, int? lastQuestTime, int? lastQuestDismissTime, Action onComplete = null)
	{
		// The callback ignores the success flag and calls onComplete whether or not the save
		// succeeded.
		GameSparksManager.instance.SetCurrentQuests(MainMenuManager.instance.user.currentQuests, completedIntroQuestID, lastQuestTime, lastQuestDismissTime, delegate(bool success) {
			Debug.Log("Saved new quest data");
			if (onComplete != null)
				onComplete();
		});
	}
	
	/// <summary>
	/// Adds amount to every current quest that is not yet complete and matches the event. It
	/// returns whether any quest advanced. onComplete runs after the save when one is made, and
	/// right away otherwise, including when doNotSave suppresses the save.
	/// </summary>
	public bool UpdateQuestProgress(Quest.QuestType questType, int? gameType = null, string rivalID = null, List<string> cardIDs = null, int amount = 1, bool doNotSave = false, Action onComplete = null)
	{
		bool progressFound = false;
		
		// A zero or negative amount changes nothing.
		if (amount > 0)
		{
			foreach (User.QuestData questData in MainMenuManager.instance.user.currentQuests)
			{
				Quest quest = GetQuestByID(questData.questID);
				// Only quests below their target advance, but a large amount can still push
				// progress past the count. For example, 190 of 200 plus 30 gives 220.
				if (quest.GetProgress(questData) < quest.count && quest.Matches(questData, questType, gameType, rivalID, cardIDs))
				{
					questData.progress += amount;
					questData.SetRecentProgress(true);
					progressFound = true;
				}
			}
		}
		
		if (progressFound && !doNotSave)
		{
			SaveCurrentQuests(null, null, null, onComplete);
		}
		else if (onComplete != null)
		{
			onComplete();
		}
		
		return progressFound;
	}
	
	public void CheckAndRefillQuests(string completedIntroQuestID, int? lastQuestDismissTime = null, Action onComplete = null, bool forceSave = false)
	{
		bool changesMade = forceSave;
		int? lastQuestTime = null;
		// A non-null dismiss time lets the first added main quest skip the refill interval check.
		bool ignoreDuration = lastQuestDismissTime != null;
		// Computed once, as seconds since the last quest was added; later changes to lastQuestTime
		// inside the loop do not affect it.
		int questDuration = GameEngine.instance.UnixTimestamp(true) - MainMenuManager.instance.user.lastQuestTime;
		
		while (MainMenuManager.instance.user.currentQuests.Count < MetagameManager.maxQuests)
		{
			User.QuestData questData = GetNextQuest();
			if (questData != null)
			{
				Quest quest = GetQuestByID(questData.questID);
				
				// Intro quests are always added; main quests need the dismissal bypass or a full
				// refill interval of elapsed time.
				if (quest.questLine == Quest.QuestLine.Intro || ignoreDuration || questDuration >= MetagameManager.questRefillInterval)
				{
					MainMenuManager.instance.user.currentQuests.Add(questData);
					lastQuestTime = GameEngine.instance.UnixTimestamp(true);
					MainMenuManager.instance.user.lastQuestTime = lastQuestTime.Value;
					// Each added quest uses up one interval. With 2.5 intervals elapsed, two main
					// quests are added, 0.5 remains, and the loop stops.
					questDuration -= MetagameManager.questRefillInterval;
					// The dismissal bypass applies to one quest only.
					ignoreDuration = false;
					changesMade = true;
				}
				else
				{
					// We need to break out to avoid an infinite loop when the next quest is unavailable.
					break;
				}
			}
			else
			{
				// We need to break out in the case there are no more quests to give due to the player having completed everything in the game.
				break;
			}
		}

		// forceSave makes this save happen even when nothing was added; lastQuestTime is null when
		// no quest was added.
		if (changesMade)
		{
			// Save new quests to server
			SaveCurrentQuests(completedIntroQuestID, lastQuestTime, lastQuestDismissTime, onComplete);
		}
		else if (onComplete != null)
		{
			onComplete();
		}
	}
	
	/// <summary>
	/// Matches by object reference, not by quest id. It returns false when the object is not in the
	/// current list, and in that case onComplete is never called.
	/// </summary>
	public bool RemoveQuest(User.QuestData questDataToRemove, int? lastQuestDismissTime, Action onComplete)
	{
		foreach (User.QuestData questData in MainMenuManager.instance.user.currentQuests)
		{
			if (questData == questDataToRemove)
			{
				string currentIntroQuestID = null;
				// The method returns right after this removal, so the foreach never advances over
				// the changed list.
				MainMenuManager.instance.user.currentQuests.Remove(questData);

				// An intro quest is marked completed whether it was claimed or dismissed, so
				// GetNextQuest will not offer it again.
				if ((GetQuestByID(questData.questID).questLine == Quest.QuestLine.Intro) && !MainMenuManager.instance.user.completedIntroQuests.Contains(questData.questID))
				{
					MainMenuManager.instance.user.completedIntroQuests.Add(questData.questID);
					currentIntroQuestID = questData.questID;
				}
				
				if (lastQuestDismissTime != null)
				{
					MainMenuManager.instance.user.lastQuestDismissTime = lastQuestDismissTime.Value;
				}
				
				// The refill is forced to save, so the removal is always persisted.
				CheckAndRefillQuests(currentIntroQuestID, lastQuestDismissTime, delegate {
					if (onComplete != null)
						onComplete();
				}, true);

				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Builds a string like "iTutorials,2,iWin1Normal,0," from the id and progress of each current
	/// quest in list order, so any change to them gives a different key.
	/// </summary>
	public string GetCurrentStateKey()
	{
		string key = string.Empty;
		foreach (User.QuestData questData in MainMenuManager.instance.user.currentQuests)
		{
			Quest quest = GetQuestByID(questData.questID);
			key = key + quest.id + "," + quest.GetProgress(questData) + ",";
		}
		return key;
	}
}
