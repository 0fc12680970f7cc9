/*
 * Holds one player's saved profile: currencies and pack counts, unlocked cards, completed
 * tutorials, flags, quests, owned campaigns, monthly leaderboard stats and per-rival progress.
 * Rival progress lives in unlockedRivals, which GetRivalData fills lazily, and each rival's XP is
 * turned into unlocked pin slots by walking the shared MetagameManager.xpPerRivalLevel costs in
 * order. Pinned cards are read and edited as the live list inside a rival's RivalData, and
 * PinRandomCardsInEmptySlots fills gaps and then pushes the result through GameSparksManager.
 * Monthly stats carry a UserRank that is rebuilt from leaderboard position and entry count
 * whenever the stats are updated.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class User
{
    // Flags start ------------------------------------------------------------

    // Used to disable loadout view from showing on new user screen
    public const string USERFLAG_NO_SHOW_NEW_USER_SCREEN = "NoShowNewUserScreen";
    /// <summary>
    /// Flag strings are kept in the flags list and tested with HasFlag; a flag counts as set when
    /// its string is present.
    /// </summary>
    public const string USERFLAG_NO_SHOW_LEARN_TIP = "NoShowLearnTip";
    public const string USERFLAG_FULL_LOADOUT = "FullLoadout";
    public const string USERFLAG_NO_SHOW_BUY_PACK_TIP = "NoShowBuyPackTip";
    public const string USERFLAG_BOUGHT_STARTER_PACK = "BoughtStarterPack";
    public const string USERFLAG_BOUGHT_EMOTE_WITH_COINS = "BoughtEmoteWithCoins";
    public const string USERFLAG_NO_SHOW_GREENLIGHT_DIALOG = "NoShowGreenlightDialog";
    //---------------------------------------------------------------------------

    private string _userID = string.Empty;
    public string displayName = string.Empty;

    public int coins;
    public int science;
    public int cardPacks;
    public int packsSinceEpic;
    public int created;
    public bool loaded;
    public bool admin;
    public int lastQuestTime;
    public int lastQuestDismissTime;
    public int lastMonthlyStatsRewardTime;
    public int completedMPGames;
    public int completedSoloGames;
    /// <summary>
    /// Unlike the other lists here it has no initializer, so it is null until something assigns it.
    /// </summary>
    public List<string> customEmotes;

    // List of cardIDs the user has unlocked
    private List<string> _unlockedCards = new List<string>();
    /// <summary>
    /// The getter hands out the backing list itself, so callers adding to it change the user's data
    /// directly; the setter replaces the whole list.
    /// </summary>
    public List<string> unlockedCards { get { return _unlockedCards; } set { _unlockedCards = value; } }

    public List<string> tutorialsCompleted = new List<string>();
    public List<string> flags = new List<string>();

    /// <summary>
    /// Progress record for one active quest; HasACompleteQuest passes it to the matching Quest
    /// definition to decide completion.
    /// </summary>
    [Serializable]
    public class QuestData
    {
        public string questID;
        public int progress;
        public string rivalID;  // Used to track rivalID for kill rival with T1 quests
        public string cardID;   // Used to track cardID for collection cards
        public string rewardRivalID;   // Used to track which rival the reward is for - only used for kill rival and collect cards
        /// <summary>
        /// Private, so it is set and read only through the two methods below and no constructor
        /// gives it a value.
        /// </summary>
        private bool _hasRecentProgress;
        public QuestData() { }
        public void SetRecentProgress(bool hasRecentProgress) { _hasRecentProgress = hasRecentProgress; }
        public bool HasRecentProgress() { return _hasRecentProgress; }
    }
    public List<QuestData> currentQuests = new List<QuestData>();

    public List<string> completedIntroQuests = new List<string>(); // List of quests completed by user

    /// <summary>
    /// Per-rival progress, created empty by GetRivalData on first access and copied into card packs
    /// through GetCopy.
    /// </summary>
    [Serializable]
    public class RivalData
    {
        public string rivalID;

        // Experience points for this rival. Every rival is level 1 by default, but will reach more levels as they
        // gain enough xp
        public int xp;
        public int excessXP;
        public int addedXP;
        public bool dirty;
        // List of default card unlocked for each rival 
        public List<string> pinnedCards = new List<string>();

        public RivalData(string rivalID)
        {
            this.rivalID = rivalID;
        }

        /// <summary>
        /// Copies rivalID, xp and excessXP; addedXP and dirty start at their defaults, and
        /// pinnedCards refers to the same list object as the source, so pin edits through either
        /// one show in both.
        /// </summary>
        public RivalData GetCopy()
        {
            RivalData copy = new RivalData(rivalID);
            copy.xp = xp;
            copy.pinnedCards = pinnedCards;
            copy.excessXP = excessXP;
            return copy;
        }
    }

    /// <summary>
    /// Backing field for rivalID; an empty value is replaced by the first rival in GameData when
    /// read.
    /// </summary>
    private string _rivalID = string.Empty;

    /// <summary>
    /// Keyed by rivalID. Entries appear whenever GetRivalData is first called for an ID, not only
    /// when a rival is unlocked.
    /// </summary>
    public Dictionary<string, RivalData> unlockedRivals = new Dictionary<string, RivalData>();

    public class OwnedCampaignData
    {
        public OwnedCampaignData(string campaignID)
        {
            this.campaignID = campaignID;
        }

        public string campaignID;
        public int numParts;
        /// <summary>
        /// Both level fields start at -1 rather than 0 until something sets them.
        /// </summary>
        public int levelCompleted = -1;
        public int levelClaimed = -1;
    }

    public List<OwnedCampaignData> ownedCampaigns = new List<OwnedCampaignData>();

    [Serializable]
    public class CardPackData
    {
        public int science;
        public bool hasEpic;
        public List<string> recycledCardIDs = new List<string>();
        public List<RivalData> rivalDatas = new List<RivalData>();
        public List<string> cardIDs = new List<string>();

        public CardPackData() { }

        /// <summary>
        /// Returns the pack's own copy for the rival if it has one; otherwise copies the main menu
        /// user's RivalData (creating that user's entry if absent), stores it in the pack and
        /// returns it, so repeated calls for one rival share a single copy.
        /// </summary>
        public RivalData GetOrAddRivalDataCopy(string rivalID)
        {
            foreach (RivalData rivalData in rivalDatas)
            {
                if (rivalData.rivalID == rivalID)
                    return rivalData;
            }
            RivalData newRivalData = MainMenuManager.instance.user.GetRivalData(rivalID).GetCopy();
            rivalDatas.Add(newRivalData);
            return newRivalData;
        }
    }

    /// <summary>
    /// Returns the live pinned list for the rival. With autoFill it first fills empty slots when
    /// unlocked slots exceed pins, e.g. 3 slots and 1 pin triggers PinRandomCardsInEmptySlots.
    /// Calling it also creates the rival's entry if absent.
    /// </summary>
    public List<string> GetPinnedCardsForRival(string rivalID, bool autoFill)
    {
        User.RivalData rivalData = GetRivalData(rivalID);

        if (autoFill && GetSlotsUnlockedForRival(rivalID) > rivalData.pinnedCards.Count)
            PinRandomCardsInEmptySlots(rivalID);

        return rivalData.pinnedCards;
    }

    /// <summary>
    /// Lazily defaults to the first rival listed in GameData when unset or empty; if GameData has
    /// no rivals it stays empty.
    /// </summary>
    public string rivalID
    {
        get {
            if (_rivalID == null || _rivalID == string.Empty)
            {
                if (GameData.instance.rivals.Count > 0)
                    _rivalID = GameData.instance.rivals[0].rivalID;
            }
            return _rivalID;
        }
        set { _rivalID = value; }
    }

    /// <summary>
    /// Pins for the current rivalID, with empty unlocked slots auto-filled before the live list is
    /// returned.
    /// </summary>
    public List<string> pinnedCardsForSelectedRival
    {
        get {
            if (rivalID == null || rivalID == string.Empty)
                rivalID = GameData.instance.rivals[0].rivalID;
            return GetPinnedCardsForRival(rivalID, true);
        }
    }

    // Return the experience points for a particular rival
    public int GetRivalXP(string rivalID)
    {
        // An unknown rivalID gets a fresh entry and so reads as 0 XP.
        User.RivalData rivalData = GetRivalData(rivalID);
        return rivalData.xp;
    }

    // Return the total amount of experience points the user has earned with all rivals
    public int TotalRivalXP()
    {
        // Sums XP only for rivals listed in GameData; entries in unlockedRivals for any other ID
        // are ignored.
        int totalXP = 0;
        for (int i = 0; i < GameData.instance.rivals.Count; i++)
        {
            if (unlockedRivals.ContainsKey(GameData.instance.rivals[i].rivalID))
                totalXP += unlockedRivals[GameData.instance.rivals[i].rivalID].xp;
        }
        return totalXP;
    }

    // Return RivalData for a specific rival 
    public RivalData GetRivalData(string rivalID)
    {
        // First access adds an empty RivalData, so this never returns null and lookups have the
        // side effect of growing unlockedRivals.
        if (!unlockedRivals.ContainsKey(rivalID))
            unlockedRivals.Add(rivalID, new RivalData(rivalID));
        return unlockedRivals[rivalID];
    }

    // Return the amount of leves unlocked for the user for a particular Rival
    public int GetSlotsUnlockedForRival(string rivalID)
    {
        // Subtracts each level's cost in order and returns the index where XP first goes negative.
        // With costs [100, 200] and 250 XP: 150 after the first, -50 after the second, so 1 slot.
        // XP that covers every cost returns the full count.
        int xp = GetRivalXP(rivalID);
        for (int i = 0; i < MetagameManager.xpPerRivalLevel.Count; i++)
        {
            xp -= MetagameManager.xpPerRivalLevel[i];
            if (xp < 0)
                return i;
        }
        return MetagameManager.xpPerRivalLevel.Count;
    }

    /// <summary>
    /// Cumulative cost of levels 0 through level inclusive, e.g. costs [100, 200] and level 1 give
    /// 300; a level at or past the list's count throws ArgumentOutOfRangeException.
    /// </summary>
    public int GetXPNeededForLevel(string rivalID, int level)
    {
        int totalXP = 0;
        for (int i = 0; i <= level;i++)
        {
            totalXP += MetagameManager.xpPerRivalLevel[i];
        }
        return totalXP;
    }

    /// <summary>
    /// Cumulative cost through slotIndex minus the rival's XP, floored at 0: costs [100, 200], slot
    /// 1 and 250 XP leave 50 still needed.
    /// </summary>
    public int GetXPNeededForSlot(string rivalID, int slotIndex)
    {
        int neededXP = 0;

        for (int i = 0; i <= slotIndex; i++)
        {
            neededXP += MetagameManager.xpPerRivalLevel[i];
        }

        return Mathf.Max(0, neededXP - GetRivalXP(rivalID));
    }

    /// <summary>
    /// XP left after paying for every slot before slotIndex, floored at 0 and not capped at this
    /// slot's cost: costs [100, 200], slot 1 and 250 XP give 150.
    /// </summary>
    public int GetXPProgressForSlot(string rivalID, int slotIndex)
    {
        int rivalXP = GetRivalXP(rivalID);

        for (int i = 0; i < slotIndex; i++)
        {
            rivalXP -= MetagameManager.xpPerRivalLevel[i];
        }

        return Mathf.Max(0, rivalXP);
    }

    /// <summary>
    /// Setting the ID also forwards it to Amplitude.setUserId.
    /// </summary>
    public string userID
    {
        get {
            return _userID;
        }
        set
        {
            _userID = value;
            Amplitude.setUserId(_userID);
        }
    }

    public bool CompletedTutorial(string tutorialID)
    {
        return tutorialsCompleted.Contains(tutorialID);
    }

    /// <summary>
    /// Walks TutorialManager's ordered list and returns the first tutorial whose id is not in
    /// tutorialsCompleted, or null once all are done.
    /// </summary>
    public Tutorial GetNextTutorialToComplete()
    {
        foreach (Tutorial tutorial in TutorialManager.instance.orderedTutorials)
        {
            if (!tutorialsCompleted.Contains(tutorial.id))
                return tutorial;
        }
        return null;
    }

    // Remove card (if it exisits) from users selected Rivals pinned cards
    public int RemovePinnedCard(string rivalID, string cardID)
    {
        // Returns the card's former position, or -1 when it was not pinned; Remove drops only the
        // first occurrence.
        int index = GetPinnedCardsForRival(rivalID, false).IndexOf(cardID);
        if (index != -1)
        {
            GetPinnedCardsForRival(rivalID, false).Remove(cardID);
        }
        return index;
    }

    // Pin a card for a rival
    public void PinRivalCard(string rivalID, string cardID, int index)
    {
        // Adds only while pins are fewer than unlocked slots; index -1 appends, any other index
        // inserts at that position, and a full list just logs an error.
        if (GetPinnedCardsForRival(rivalID, false).Count < GetSlotsUnlockedForRival(rivalID))
        {
            if (index == -1)
                GetPinnedCardsForRival(rivalID, false).Add(cardID);
            else
                GetPinnedCardsForRival(rivalID, false).Insert(index, cardID);
        }
        else
            LogError.Log("No space to pin another card");
    }

    /// <summary>
    /// Fills unlocked slots beyond the current pin count with eligible cards, then saves the
    /// rival's data through GameSparksManager.
    /// </summary>
    public void PinRandomCardsInEmptySlots(string rivalID)
    {
        Rival rival = GameData.instance.GetRivalByID(rivalID);

        // Works on a shuffled copy so the shared draftable list in GameData keeps its order.
        List<string> shuffledCardIDs = new List<string>(GameData.instance.allDraftableCardIDs);
        GameEngine.Shuffle(shuffledCardIDs);

        // The slot count is re-read on each pass; indices below the pin count are already covered
        // and skipped.
        for (int i = 0; i < GetSlotsUnlockedForRival(rivalID); i++)
        {
            if (GetPinnedCardsForRival(rivalID, false).Count > i)
                continue;

            // For slot 0 the rival's default card, if it names known card data, is put at the
            // front so it is tried before the shuffled cards.
            if (i == 0 && rival.defaultCard != null && rival.defaultCard != string.Empty && GameData.instance.cardDataByCardID.ContainsKey(rival.defaultCard))
                shuffledCardIDs.Insert(0, rival.defaultCard);

            foreach (string cardID in shuffledCardIDs)
            {
                // A card qualifies if it is a starter card, is unlocked by the main menu user, or
                // all cards are unlocked; it must also fit slot i and not be pinned already, which
                // keeps the default card from being pinned twice. If nothing qualifies, the slot
                // stays empty.
                if (GameData.instance.GetCardRarity(cardID) == RarityEnum.RARITY_STARTER_CARD || MainMenuManager.instance.user.unlockedCards.Contains(cardID) || MetagameManager.instance.allCardsUnlocked)
                {
                    if (rival.slots[i].IsCardEligible(cardID) && !GetPinnedCardsForRival(rivalID, false).Contains(cardID))
                    {
                        // Appended: the pins are packed, so an earlier slot left empty leaves no gap.
                        PinRivalCard(rivalID, cardID, -1);
                        break;
                    }
                }
            }
        }

        // Runs once after the loop, even when no card was pinned.
        GameSparksManager.instance.SetRivalData(rivalID, GetRivalData(rivalID), 0);
    }

    // Return true/false whether a specific flagID is found in flags list
    public bool HasFlag(string flag)
    {
        return flags.Contains(flag);
    }

    public bool CanDismissQuest(Quest quest)
    {
        // Intro-line quests cannot be dismissed except iComplete1Friend, and any dismissal needs
        // more than questDismissInterval elapsed since lastQuestDismissTime; exactly the interval
        // is not enough.
        return ((quest.questLine != Quest.QuestLine.Intro || quest.id == "iComplete1Friend") && GameEngine.instance.UnixTimestamp(true) - lastQuestDismissTime > MetagameManager.questDismissInterval);
    }

    public bool HasACompleteQuest()
    {
        // True as soon as any current quest reports complete through its Quest definition; an
        // empty list gives false.
        foreach (User.QuestData questData in currentQuests)
        {
            Quest quest = QuestManager.instance.GetQuestByID(questData.questID);
            if (quest.IsComplete(questData))
            {
                return true;
            }
        }
        return false;
    }

    public OwnedCampaignData GetOwnedCampaignDataByID(string campaignID)
    {
        // Linear search by campaignID; null when the user does not own the campaign.
        foreach (OwnedCampaignData ownedCampaignData in ownedCampaigns)
        {
            if (ownedCampaignData.campaignID == campaignID)
                return ownedCampaignData;
        }
        return null;
    }

    /// <summary>
    /// Monthly leaderboard numbers; the rank is derived from position and leaderboardEntryCount, so
    /// those two must be set together.
    /// </summary>
    public class UserStatsData
    {
        public int score;
        public int position;
        public int wins;
        public int losses;
        public int abandons;
        public int ties;
        public int leaderboardEntryCount;
        public UserRank userRank;

        public UserStatsData(int score = 0, int position = 0, int wins = 0, int losses = 0, int abandons = 0, int ties = 0, int leaderboardEntryCount = 0)
        {
            this.score = score;
            this.position = position;
            this.wins = wins;
            this.losses = losses;
            this.abandons = abandons;
            this.ties = ties;
            this.leaderboardEntryCount = leaderboardEntryCount;
            // Building the rank here means a zero position or entry count yields the unranked NONE
            // state.
            userRank = new UserRank(this);
        }

        public void UpdateUserStatsData(int score, int position, int wins, int losses, int abandons, int ties, int leaderboardEntryCount)
        {
            this.score = score;
            this.position = position;
            this.wins = wins;
            this.losses = losses;
            this.abandons = abandons;
            this.ties = ties;
            this.leaderboardEntryCount = leaderboardEntryCount;
            // Recalculates the existing rank in place, or creates one if it was never built.
            if (userRank == null)
                userRank = new UserRank(this);
            else
                userRank.CalculateUserRank(this);
        }
    }

    /// <summary>
    /// Three separate records that start all zero and therefore unranked.
    /// </summary>
    public UserStatsData thisMonthStats = new UserStatsData(0, 0, 0, 0, 0, 0, 0);
    public UserStatsData previousMonthStats = new UserStatsData(0, 0, 0, 0, 0, 0, 0);
    public UserStatsData bestMonthStats = new UserStatsData(0, 0, 0, 0, 0, 0, 0);

    /// <summary>
    /// NONE first, then from best (EMPIRE) to worst (SETTLEMENT); RankLevelToReward maps each level
    /// to a reward amount.
    /// </summary>
    public enum UserRankLevel
    {
        NONE,
        EMPIRE,
        KINGDOM,
        REALM,
        PROVINCE,
        COUNTY,
        CITY,
        TOWN,
        SETTLEMENT
    }

    public class UserRank
    {
        public UserRankLevel rankLevel;
        public string rankName;
        public float rankPercentage;
        public string rankDetails;

        public UserRank(UserStatsData userStatsData)
        {
            // A null stats object leaves every field at its default.
            if (userStatsData == null)
                return;

            // Position 0 or no entries means no ranked games, so the unranked text is set here
            // instead of calling CalculateUserRank.
            if (userStatsData.position == 0 || userStatsData.leaderboardEntryCount == 0)
            {
                rankLevel = UserRankLevel.NONE;
                rankName = "–"; // Note: this is an en-dash unicode
                rankPercentage = 0.0f;
                rankDetails = "Play at least 1 multiplayer game to Rank";
            }
            else
            {
                CalculateUserRank(userStatsData);
            }
        }

        public void CalculateUserRank(UserStatsData userStatsData)
        {
            float rankPercent = 0.0f;

            // Check if the data received is what we expect: a position of 0 means no ranked games
            if (userStatsData.position != 0 && userStatsData.leaderboardEntryCount > 0)
            {
                // Percent of players beaten: position 3 of 100 gives 100 - 3 = 97. Position 0 is
                // the unranked marker handled in the else branch.
                rankPercent = 100.0f - ((float)userStatsData.position / userStatsData.leaderboardEntryCount) * 100;
                Debug.Log("CalculateUserRank: position: " + userStatsData.position + " Entry count: " + userStatsData.leaderboardEntryCount + " rankPercentage: " + rankPercent);
            }
            else
            {
                rankLevel = UserRankLevel.NONE;
                rankName = "–"; // Note: this is an en-dash unicode
                rankPercentage = 0.0f;
                rankDetails = "Play at least 1 multiplayer game to Rank";

                return;
            }

            // Bands are checked from worst upward. Position 3 of 100 (97) lands in EMPIRE with
            // details "3rd Place"; position 30 of 100 (about 70) lands in PROVINCE. A position
            // beyond the entry count gives a negative percent and SETTLEMENT, while a negative
            // position gives over 100 and falls to the error branch.
            if (rankPercent < 20.0f)
            {
                rankLevel = UserRankLevel.SETTLEMENT;
                rankName = "VIII. Settlement";
                rankPercentage = rankPercent;
                rankDetails = string.Empty;
            }
            else if (rankPercent >= 20.0f && rankPercent < 35.0f)
            {
                rankLevel = UserRankLevel.TOWN;
                rankName = "VII. Town";
                rankPercentage = rankPercent;
                rankDetails = "Better than 20% of players.";
            }
            else if (rankPercent >= 35.0f && rankPercent < 50.0f)
            {
                rankLevel = UserRankLevel.CITY;
                rankName = "VI. City";
                rankPercentage = rankPercent;
                rankDetails = "Better than 35% of players.";
            }
            else if (rankPercent >= 50.0f && rankPercent < 65.0f)
            {
                rankLevel = UserRankLevel.COUNTY;
                rankName = "V. County";
                rankPercentage = rankPercent;
                rankDetails = "Better than 50% of players.";
            }
            else if (rankPercent >= 65.0f && rankPercent < 80.0f)
            {
                rankLevel = UserRankLevel.PROVINCE;
                rankName = "IV. Province";
                rankPercentage = rankPercent;
                rankDetails = "Better than 65% of players.";
            }
            else if (rankPercent >= 80.0f && rankPercent < 90.0f)
            {
                rankLevel = UserRankLevel.REALM;
                rankName = "III. Realm";
                rankPercentage = rankPercent;
                rankDetails = "Better than 80% of players.";
            }
            else if (rankPercent >= 90.0f && rankPercent < 95.0f)
            {
                rankLevel = UserRankLevel.KINGDOM;
                rankName = "II. Kingdom";
                rankPercentage = rankPercent;
                rankDetails = "Better than 90% of players.";
            }
            else if (rankPercent >= 95.0f && rankPercent <= 100.0f)
            {
                rankLevel = UserRankLevel.EMPIRE;
                rankName = "I. Empire";
                rankPercentage = rankPercent;
                rankDetails = AddOrdinal(userStatsData.position) + " Place";
            }
            else
            {
                rankLevel = UserRankLevel.NONE;
                rankName = "–"; // Note: this is an en-dash unicode
                rankPercentage = 0.0f;
                rankDetails = "ERROR calculating rank";
            }
        }

        /// <summary>
        /// Converts an integer into an ordinal string.
        /// </summary>
        /// <param name="num">The integer to be converted.</param>
        /// <returns>The ordinal string (1 -> 1st, 212 -> 212th, etc; zero and negatives stay plain).</returns>
        private string AddOrdinal(int num)
        {
            if (num <= 0) return num.ToString();

            // 11, 12 and 13 in the last two digits take th, so 112 gives 112th while 122 gives
            // 122nd.
            switch (num % 100)
            {
                case 11:
                case 12:
                case 13:
                    return num + "th";
            }

            switch (num % 10)
            {
                case 1:
                    return num + "st";
                case 2:
                    return num + "nd";
                case 3:
                    return num + "rd";
                default:
                    return num + "th";
            }
        }

        /** Convert class data to a string representing the user's Rank as a Place */
        // Used to display only on leadeboard UI
        public override string ToString()
        {
            return rankName;
        }

        /// <summary>
        /// EMPIRE gives 1000, falling step by step to 100 for SETTLEMENT; NONE and any unlisted
        /// value give 0.
        /// </summary>
        public static int RankLevelToReward(UserRankLevel rankLevel)
        {
            switch (rankLevel)
            {
                case UserRankLevel.NONE:
                    return 0;
                case UserRankLevel.EMPIRE:
                    return 1000;
                case UserRankLevel.KINGDOM:
                    return 900;
                case UserRankLevel.REALM:
                    return 750;
                case UserRankLevel.PROVINCE:
                    return 600;
                case UserRankLevel.COUNTY:
                    return 450;
                case UserRankLevel.CITY:
                    return 300;
                case UserRankLevel.TOWN:
                    return 200;
                case UserRankLevel.SETTLEMENT:
                    return 100;
            }
            return 0;
        }
    }
}
