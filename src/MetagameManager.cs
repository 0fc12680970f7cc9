/*
 * Holds the metagame tuning tables (rarity drop chances, science costs and gains, rival XP levels,
 * coin and pack prices) and runs the flow after a game ends. HandleGameOver sends tutorial games
 * straight to a coin reward and lets a campaign level finish first. Otherwise
 * CalculateRewardsAndQuestProgress updates user stats, alliance wins and quest progress, then
 * saves quests before it shows the stats dialog. HandleGameOverDialogClose shows a coin chest, a
 * reward selector or nothing, and each path leads on to HandleEndOfRewardDisplay, which returns to
 * the main menu. The class also builds shop item lists, starts purchases, rolls random card
 * rarities and shows rival level-up dialogs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MetagameManager : MonoBehaviour {

    /// <summary>
    /// Assigned in the constructor rather than in Awake, so the most recently constructed instance
    /// is the one every static caller reaches.
    /// </summary>
    public static MetagameManager instance;

    // progression
    [HideInInspector]
    public static List<int> xpPerRivalLevel;

    // rarity chances
    public Dictionary<RarityEnum, float> chancePerRarity = new Dictionary<RarityEnum, float>();
    /// <summary>
    /// Keyed by the same five rarities as chancePerRarity. RARITY_STARTER_CARD is never added, so
    /// indexing any of these dictionaries with it throws KeyNotFoundException.
    /// </summary>
    public Dictionary<RarityEnum, int> scienceCostPerRarity = new Dictionary<RarityEnum, int>();
    public Dictionary<RarityEnum, int> scienceGainPerRarity = new Dictionary<RarityEnum, int>();

    // ======================
    // === PAY FOR PARTS ===
    // ======================
    public const int partsPerCampaign = 3;
    /// <summary>
    /// Each campaign part covers two levels, so a three-part campaign spans six levels.
    /// </summary>
    public const int levelsPerCampaignPart = 2;
    public const int coinCostPerCampaignPart = 1000;
    /// <summary>
    /// Indexed by how many parts are bought at once, from 0 to 3. Buying two parts costs 70, and
    /// any index above 3 is out of range.
    /// </summary>
    public static int[] kredsCostByNumPartsBeingPurchased = new int[] {0, 50, 70, 100};

    // ======================
    // === GAME REWARDS ===
    // ======================
    public const int coinsPerWin = 15;
    public const int coinsPerLoss = 5;
    public const int coinsPerTie = 10;
    /// <summary>
    /// The three arrays line up index by index. Index 0 of the won and loss rewards equals
    /// coinsPerWin (15) and coinsPerLoss (5).
    /// </summary>
    public static int[] gameRewardChances = new int[] {17, 2, 1};
    public static int[] gameWonRewards = new int[] {15, 30, 75};
    public static int[] gameLossRewards = new int[] {5, 10, 35};
    public const int coinsPerTutorial = 50;
    public const int baseCoinsPerCardPack = 100;
    public const int cardsPerCardPack = 3;
    public const int specialCardPackDealCardPacks = 25;
    public const int maxPacksWithoutEpic = 49;

    // ------------
    // --- DAILY ---
    // ------------
    public const int maxQuests = 3;
    /// <summary>
    /// 86400 is the number of seconds in one day.
    /// </summary>
    public const int questDismissInterval = 86400;
    /// <summary>
    /// Reset to 0 each time the constructor runs.
    /// </summary>
    public static int questRefillInterval;

    public GameObject rivalCardPrefab;

    public GameObject goldCoinChestPrefab;
    public GameObject goldCoinShowerParticlePrefab;

    public GameObject gameRewardSelectorPrefab;

    /// <summary>
    /// The single pack for 100 coins always comes first. The larger bundles are priced only in
    /// kreds and are listed only when Kongregate.showKongregateUI is set. The 8-pack reuses
    /// baseCoinsPerCardPack as its kreds price, so changing that constant also changes this
    /// bundle's price.
    /// </summary>
    public List<ShopItem> GetCardPackShopItems() {
        List<ShopItem> result = new List<ShopItem>();

        this.AddShopCardPackItemToList(result, 1, baseCoinsPerCardPack, 0);

        if (Kongregate.showKongregateUI) {
            this.AddShopCardPackItemToList(result, 2, 0, 30);
            this.AddShopCardPackItemToList(result, 8, 0, baseCoinsPerCardPack, "15% Off");
            this.AddShopCardPackItemToList(result, 20, 0, 200, "35% Off");
            this.AddShopCardPackItemToList(result, 55, 0, 500, "40% Off");
            this.AddShopCardPackItemToList(result, 125, 0, 1000, "45% Off");
        }

        return result;
    }

    /// <summary>
    /// Offers 25 packs, with coinsPerTutorial (50) reused as the kreds price, until the user
    /// carries the "BoughtStarterPack" flag. StartShopItemPurchase recognizes this deal by its pack
    /// count alone, so any other bundle of exactly specialCardPackDealCardPacks packs would be
    /// blocked by the same flag.
    /// </summary>
    public List<ShopItem> GetSpecialShopItems() {
        List<ShopItem> result = new List<ShopItem>();

        if (Kongregate.showKongregateUI && !MainMenuManager.instance.user.HasFlag("BoughtStarterPack")) {
            this.AddShopCardPackItemToList(result, specialCardPackDealCardPacks, 0, coinsPerTutorial, "One Time Deal");
        }

        return result;
    }

    /// <summary>
    /// Both coins and kreds can be set here. StartShopItemPurchase acts only when exactly one of
    /// them is positive and the other is zero, so an item with both at zero, or both positive, does
    /// nothing when bought.
    /// </summary>
    private void AddShopCardPackItemToList(List<ShopItem> list, int numPacks, int coins, int kreds, string discountText = null) {
        ShopCardPackPayload payload = new ShopCardPackPayload();
        payload.numPacks = numPacks;

        ShopItemCost cost = new ShopItemCost();
        cost.coins = coins;
        cost.kreds = kreds;
        cost.discountText = discountText;

        ShopItem item = new ShopItem();
        item.cost = cost;
        item.payload = payload;

        list.Add(item);
    }

    /// <summary>
    /// The tables are filled in the constructor, not in Awake. Each instance gets fresh
    /// dictionaries from the field initializers, so the Add calls never hit duplicate keys. The
    /// static xpPerRivalLevel and questRefillInterval are reassigned on every construction.
    /// </summary>
    public MetagameManager() {
        //singleton declaration
        instance = this;

        questRefillInterval = 0;

        // Three rival levels, so maxRivalXP is 2 + 5 + 10 = 17.
        xpPerRivalLevel = new List<int>(new int[] {2, 5, 10});

        // The five chances sum to 1.0 (0.75 + 0.1 + 0.01 + 0.12 + 0.02). GetRandomCardDrop depends
        // on this, because its cumulative walk covers the whole 0–1 roll.
        chancePerRarity.Add(RarityEnum.RARITY_COMMON_CARD, 0.75f);
        chancePerRarity.Add(RarityEnum.RARITY_RARE_CARD, 0.1f);
        chancePerRarity.Add(RarityEnum.RARITY_EPIC_CARD, 0.01f);
        chancePerRarity.Add(RarityEnum.RARITY_RARE_RIVAL, 0.12f);
        chancePerRarity.Add(RarityEnum.RARITY_EPIC_RIVAL, 0.02f);

        scienceCostPerRarity.Add(RarityEnum.RARITY_COMMON_CARD, 30);
        scienceCostPerRarity.Add(RarityEnum.RARITY_RARE_CARD, 100);
        scienceCostPerRarity.Add(RarityEnum.RARITY_EPIC_CARD, 1500);
        scienceCostPerRarity.Add(RarityEnum.RARITY_RARE_RIVAL, 100);
        scienceCostPerRarity.Add(RarityEnum.RARITY_EPIC_RIVAL, 750);

        scienceGainPerRarity.Add(RarityEnum.RARITY_COMMON_CARD, 3);
        scienceGainPerRarity.Add(RarityEnum.RARITY_RARE_CARD, 25);
        scienceGainPerRarity.Add(RarityEnum.RARITY_EPIC_CARD, 250);
        scienceGainPerRarity.Add(RarityEnum.RARITY_RARE_RIVAL, 25);
        scienceGainPerRarity.Add(RarityEnum.RARITY_EPIC_RIVAL, 125);
    }

    /// <summary>
    /// Registers the methods on this instance that carry CommandHandlerAttribute, so the cheat and
    /// game-over handlers can also be invoked as console commands.
    /// </summary>
    void Awake() {
        // register console command handlers
        Opencoding.CommandHandlerSystem.CommandHandlers.RegisterCommandHandlers(this);
    }

    /// <summary>
    /// Set only by UnlockAllCardsCheat in this class and never cleared here.
    /// </summary>
    public bool allCardsUnlocked = false;

    /// <summary>
    /// Passes +1 in the fourth stat slot at the start of a multiplayer reward game. The WON,
    /// WON_BY_FORFEIT_EARLY, LOST and TIED branches of CalculateRewardsAndQuestProgress pass -1 in
    /// that same slot.
    /// </summary>
    public void HandleGameStart() {
        if (this.IsMultiplayerGameForRewards()) {
            UserStatsManager.instance.UpdateUserStats(-1, 0, 0, 1, 0);
        }
    }

    [Opencoding.CommandHandlerSystem.CommandHandlerAttribute]
    public void UnlockAllCardsCheat() {
        this.allCardsUnlocked = true;
        MainMenuManager.instance.RefreshUI();
    }

    /// <summary>
    /// Queries MetricsManager up to three times and counts Randos, Allies and the fake multiplayer
    /// type as reward-earning multiplayer games.
    /// </summary>
    public bool IsMultiplayerGameForRewards() {
        return MetricsManager.instance.GetGameType() == GameTypeEnum.Randos || MetricsManager.instance.GetGameType() == GameTypeEnum.Allies || MetricsManager.instance.GetGameType() == MetricsManager.GAME_TYPE_FAKE_MP;
	}

    /// <summary>
    /// Wins earn coins in every game type except Tutorial and Campaign. Any other result, ties
    /// included, earns coins only in a multiplayer reward game. For example, a tie against the
    /// computer earns nothing.
    /// </summary>
    private bool IsCoinEarningGame(bool won) {
        if (won) {
            return MetricsManager.instance.GetGameType() != GameTypeEnum.Tutorial && MetricsManager.instance.GetGameType() != GameTypeEnum.Campaign;
        } else {
            // losses only reward coins in multiplayer games
            return this.IsMultiplayerGameForRewards();
        }
    }

    [Opencoding.CommandHandlerSystem.CommandHandlerAttribute]
    public void HandleGameOver(GameResult result, string otherPlayerName) {
        GameEngine.instance.StopTimer(false);

        // Tutorial games skip stats and quests entirely. Their reward is queued through
        // AnimationManager2 instead of running directly. hasPendingReward is read before it is
        // cleared, so the coins granted and the coins displayed always agree, and clearing it
        // prevents a second grant. The dialog path always receives GameResult.WON with the
        // selector off.
        if (TutorialManager.instance.inTutorial) {
            AnimationManager2.AddAction(delegate(PendingAction2 invoker) {
                if (TutorialManager.instance.hasPendingReward) {
                    GameSparksManager.instance.AddCoins(MetagameManager.coinsPerTutorial, "Tutorial", TutorialManager.instance.GetCurrentTutorial().id);
                }
                this.HandleGameOverDialogClose(TutorialManager.instance.hasPendingReward ? MetagameManager.coinsPerTutorial : 0, false, GameResult.WON);
                TutorialManager.instance.hasPendingReward = false;
            }, AnimationManager2.GetNewRootAction());
            return;
        }
        // A campaign level handles the game over first and calls back into reward calculation when
        // it is done.
        if (GameEngine.instance.campaignLevel != null) {
            GameEngine.instance.campaignLevel.HandleGameOver(result, () => {
                this.CalculateRewardsAndQuestProgress(result, otherPlayerName);
            });
        } else {
            this.CalculateRewardsAndQuestProgress(result, otherPlayerName);
        }
    }

    /// <summary>
    /// Produces one stats dialog per result. Wins, losses and ties count as finished games and
    /// drive quest progress. FORFEIT and WON_BY_FORFEIT_EARLY set only a title and message. A
    /// result that matches no branch still shows the dialog, with an empty title.
    /// </summary>
    private void CalculateRewardsAndQuestProgress(GameResult result, string otherPlayerName) {
        string content = null;
        string title = string.Empty;
        bool showRewardSelector = false;
        string buttonText = "Okay";

        // The won flag picks which rule IsCoinEarningGame applies. For example, a Campaign loss is
        // not multiplayer, so the result is false.
        bool isCoinEarningGame = this.IsCoinEarningGame(result == GameResult.WON || result == GameResult.WON_BY_FORFEIT);
        bool isMultiplayer = this.IsMultiplayerGameForRewards();
        bool shouldRecordAllianceWin = this.IsMultiplayerGameForRewards();
        bool hasUpdatedQuests = false;
        bool isFinishedGame = false;

        if (result == GameResult.WON || result == GameResult.WON_BY_FORFEIT) {
            title = "You Won!";
            if (result == GameResult.WON_BY_FORFEIT) {
                title += " (Forfeit)";
            }
            // The selector is only requested here; the stats dialog always receives 0 coins from
            // this method.
            if (isCoinEarningGame) {
                if (!this.IsMultiplayerGameForRewards()) {
                    content = "Earn higher rewards playing vs. Anyone!";
                }
                showRewardSelector = true;
            } else {
                content = "Play vs. Anyone or Computer to earn rewards!";
            }

            if (shouldRecordAllianceWin) {
                AllianceManager.instance.AllianceUpdateWin();
            }

            if (isMultiplayer) {
                // In multiplayer, a win passes 2 and 1 in the first two slots and undoes the +1
                // from HandleGameStart.
                UserStatsManager.instance.UpdateUserStats(2, 1, 0, -1, 0);
            }

            // quests
            if (QuestManager.instance.UpdateQuestProgress(Quest.QuestType.WinGame, MetricsManager.instance.GetGameType(), GameEngine.instance.GetLocalPlayer().rivalID, GameEngine.instance.GetLocalPlayer().purchasedCards, 1)) {
                hasUpdatedQuests = true;
            }
            // WinGame quest progress is added only for wins, one per game, before the shared
            // finished-game quests below.
            isFinishedGame = true;
        }
        else if (result == GameResult.FORFEIT) {
            // A forfeit records no stats and is not a finished game, so quest progress and quest
            // saving are skipped.
            title = "You Forfeit";

            if (isCoinEarningGame) {
                content = "Stay for the full game to earn rewards.";
            } else {
                content = "Play vs. Anyone or Computer to earn rewards!";
            }
        }
        else if (result == GameResult.WON_BY_FORFEIT_EARLY) {
            // No content, no selector and not a finished game, so only multiplayer stats are
            // touched.
            title = "Opponent Left Early";

            if (isMultiplayer) {
                UserStatsManager.instance.UpdateUserStats(1, 0, 0, -1, 0);
            }
        }
        else if (result == GameResult.LOST) {
            // Losses get no encouragement text. The selector appears only in multiplayer, because
            // IsCoinEarningGame(false) applies the multiplayer rule.
            title = otherPlayerName + " Won";

            if (isCoinEarningGame) {
                showRewardSelector = true;
            }

            if (isMultiplayer) {
                UserStatsManager.instance.UpdateUserStats(0, 0, 1, -1, 0);
            }

            isFinishedGame = true;
        }
        else if (result == GameResult.TIED) {
            // Ties follow the same coin rule as losses, because the won flag passed above was
            // false.
            title = "Tie Game!";

            if (isCoinEarningGame) {
                showRewardSelector = true;
            }

            if (isMultiplayer) {
                UserStatsManager.instance.UpdateUserStats(1, 0, 0, -1, 1);
            }

            isFinishedGame = true;
        }

        // Checked first so the flag is added only once, whatever the result.
        if (!MainMenuManager.instance.user.HasFlag("FullLoadout")) {
            GameSparksManager.instance.AddFlag("FullLoadout");
        }

        // Each quest type is advanced by the local player's game stat for that category. For
        // example, three knockouts add 3 toward KnockoutEnemies.
        if (isFinishedGame) {
            // quests
            if (QuestManager.instance.UpdateQuestProgress(Quest.QuestType.EarnCultureVP, MetricsManager.instance.GetGameType(), GameEngine.instance.GetLocalPlayer().rivalID, GameEngine.instance.GetLocalPlayer().purchasedCards, GameEngine.instance.stats.GetStat(GameStats.STAT_CULTURE_VP, GameEngine.instance.GetLocalPlayer()))) {
                hasUpdatedQuests = true;
            }
            if (QuestManager.instance.UpdateQuestProgress(Quest.QuestType.EarnConquestVP, MetricsManager.instance.GetGameType(), GameEngine.instance.GetLocalPlayer().rivalID, GameEngine.instance.GetLocalPlayer().purchasedCards, GameEngine.instance.stats.GetStat(GameStats.STAT_CONQUEST_VP, GameEngine.instance.GetLocalPlayer()))) {
                hasUpdatedQuests = true;
            }
            if (QuestManager.instance.UpdateQuestProgress(Quest.QuestType.KnockoutEnemies, MetricsManager.instance.GetGameType(), GameEngine.instance.GetLocalPlayer().rivalID, GameEngine.instance.GetLocalPlayer().purchasedCards, GameEngine.instance.stats.GetStat(GameStats.STAT_KNOCK_OUT, GameEngine.instance.GetLocalPlayer()))) {
                hasUpdatedQuests = true;
            }
            if (QuestManager.instance.UpdateQuestProgress(Quest.QuestType.ActivateAbilities, MetricsManager.instance.GetGameType(), GameEngine.instance.GetLocalPlayer().rivalID, GameEngine.instance.GetLocalPlayer().purchasedCards, GameEngine.instance.stats.GetStat(GameStats.STAT_ABILITY_USED, GameEngine.instance.GetLocalPlayer()))) {
                hasUpdatedQuests = true;
            }
            if (QuestManager.instance.UpdateQuestProgress(Quest.QuestType.CompleteGame, MetricsManager.instance.GetGameType(), GameEngine.instance.GetLocalPlayer().rivalID, GameEngine.instance.GetLocalPlayer().purchasedCards, 1)) {
                hasUpdatedQuests = true;
            }

            // The stats dialog opens from the save callback, so it appears only after the save
            // finishes and the saving dialog has closed.
            if (hasUpdatedQuests) {
                Dialog dlg = DialogManager.instance.ShowSavingDialog();
                QuestManager.instance.SaveCurrentQuests(null, null, null, () => {
                    dlg.Close();
                    DialogManager.instance.ShowGameStatsDialog(title, content, buttonText, 0, showRewardSelector, result);
                });
            } else {
                DialogManager.instance.ShowGameStatsDialog(title, content, buttonText, 0, showRewardSelector, result);
            }
        } else {
            DialogManager.instance.ShowGameStatsDialog(title, content, buttonText, 0, showRewardSelector, result);
        }
    }

    [Opencoding.CommandHandlerSystem.CommandHandlerAttribute]
    public void HandleGameOverDialogClose(int coinsWon, bool showRewardSelector, GameResult result) {
        if (coinsWon > 0) {
            GameObject goldCoinChest = UnityEngine.Object.Instantiate(goldCoinChestPrefab);
            GameObject goldCoinShower = GameObject.Instantiate(goldCoinShowerParticlePrefab);
            goldCoinShower.transform.SetParent(goldCoinChest.transform, false);
            goldCoinShower.transform.localScale = new Vector3(1f, 1f, 1f);
            ParticleSystem ps = goldCoinShower.GetComponent<ParticleSystem>();
            ParticleSystem.EmissionModule psem = ps.emission;
            // EmissionModule is a handle into the particle system, so setting the rate on this
            // copy changes the live shower. It emits at a rate equal to the coin count, so 50
            // coins gives a rate of 50.
            psem.rate = coinsWon;

            // The fanfare plays only for exactly 15 coins, so the tutorial's 50 coins play no
            // fanfare.
            if (coinsWon == MetagameManager.coinsPerWin) {
                AudioManager.instance.PlayEffect(AudioManager.instance.clipTrumpetFanfare);
            }

            // The particles and chest are destroyed, and HandleEndOfRewardDisplay runs, only when
            // the callback sees button2Pressed.
            Dialog rewardDialog = DialogManager.instance.Show("You earned " + coinsWon + " coins!", string.Empty, null, "Okay", null, null, goldCoinChest, false, (Dialog dialog) => {
                if (dialog.button2Pressed) {
                    this.HandleEndOfRewardDisplay();
                    ps.Stop();
                    GameObject.Destroy(goldCoinShower);
                    GameObject.Destroy(goldCoinChest);
                }
            });
            rewardDialog.SetBackgroundActive(false);
            rewardDialog.SetTitleTextColor(Color.white);
            rewardDialog.SetContentTextColor(Color.white);
        } else if (showRewardSelector) {
            // The fanfare plays only for wins. The selector is loaded with the result before it is
            // handed to the dialog as its content.
            if (result == GameResult.WON || result == GameResult.WON_BY_FORFEIT) {
                AudioManager.instance.PlayEffect(AudioManager.instance.clipTrumpetFanfare);
            }
            Dialog rewardDialog = null;
            GameRewardSelector rewardSelector = GameObject.Instantiate(gameRewardSelectorPrefab).GetComponent<GameRewardSelector>();
            rewardSelector.Load(result);

            rewardDialog = DialogManager.instance.Show("Choose Reward!", "Earn the highest rewards playing vs. Anyone!", "Okay", null, null, null, rewardSelector.gameObject, false, (Dialog dlg2) => {
                // The first ParticleSystem under the dialog is stopped before the flow moves on.
                dlg2.GetComponentInChildren<ParticleSystem>().Stop();
                this.HandleEndOfRewardDisplay();
            });
            rewardDialog.SetBackgroundActive(false);
            rewardDialog.SetTitleTextColor(Color.white);
            rewardDialog.SetContentTextColor(Color.white);
        } else {
            // With no coins and no selector, the flow goes straight on to the main menu.
            this.HandleEndOfRewardDisplay();
        }
    }

    /// <summary>
    /// Outside the tutorial, the quests dialog comes first and its callback finishes the round. In
    /// both paths, LogEndOfRound runs before the main menu's HandleGameOver.
    /// </summary>
    public void HandleEndOfRewardDisplay() {
        if (!TutorialManager.instance.inTutorial) {
            MainMenuManager.instance.CheckAndShowQuestsDialog(() => {
                GameEngine.instance.LogEndOfRound();
                MainMenuManager.instance.HandleGameOver();
            });
        } else {
            GameEngine.instance.LogEndOfRound();
            MainMenuManager.instance.HandleGameOver();
        }
    }

    /// <summary>
    /// Read through MainMenuManager on every access rather than cached.
    /// </summary>
    private User user {
        get {
            return MainMenuManager.instance.user;
        }
    }

    /// <summary>
    /// Sums the per-level XP list on every read; with {2, 5, 10} this gives 17.
    /// </summary>
    public int maxRivalXP {
        get {
            int result = 0;
            foreach (int amount in xpPerRivalLevel) {
                result += amount;
            }
            return result;
        }
    }

    /// <summary>
    /// Without a parent, the card stays at its instantiated position. SetParent with
    /// worldPositionStays false keeps the local transform values.
    /// </summary>
    public GameObject CreateRivalCard(string rivalID, Transform parent) {
        GameObject rc = GameObject.Instantiate(rivalCardPrefab);

        if (parent != null) {
            rc.transform.SetParent(parent, false);
            rc.transform.localPosition = new Vector3(0, 0, 0);  // not sure why we have to do this
        }

        RivalCard card = rc.GetComponent<RivalCard>();
        card.SetRivalID(rivalID);
        card.RefreshUI(null);

        return rc;
    }

    // returns -1 if max level
    public int GetXPNeededForNextLevel(string rivalID) {
        // Finds the first level whose threshold exceeds the rival's current XP and returns the
        // gap. For a threshold of 7 and current XP of 4, it returns 3. The copied rival data is
        // only read.
        int result = -1;
        User.RivalData userData = MainMenuManager.instance.user.GetRivalData(rivalID).GetCopy();
        for (int i = 0; i < xpPerRivalLevel.Count; i++) {
            int newTotal = this.user.GetXPNeededForLevel(rivalID, i);
            if (userData.xp < newTotal) {
                result = newTotal - userData.xp;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Shows a dialog only when xpAfterAdd lands exactly on a level threshold; overshooting a
    /// threshold logs a message instead. The loop has no break, so if two levels share a threshold,
    /// the later one wins. Reaching the first threshold gives level 1.
    /// </summary>
    public void ShowRivalLevelUpIfNecessary(string rivalID, int xpAfterAdd) {
        int newLevel = -1;

        // find which level this corresponds to
        for (int i = 0; i < xpPerRivalLevel.Count; i++) {
            if (xpAfterAdd == this.user.GetXPNeededForLevel(rivalID, i)) {
                newLevel = i + 1;
            }
        }

        if (newLevel != -1) {
            GameObject rc = GameObject.Instantiate(rivalCardPrefab);
            RivalCard card = rc.GetComponent<RivalCard>();
            card.SetRivalID(rivalID);
            card.SetLevel(newLevel);
            card.RefreshUI(null);

            string title = string.Empty;
            string content = string.Empty;

            string rivalName = GameData.instance.GetRivalByID(rivalID).rivalName;

            // Level 1 means the rival is unlocked. A higher level reports a slot count equal to
            // the level, so level 3 reads "3 card slots unlocked".
            if (newLevel == 1) {
                title = rivalName + " is unlocked!";
                content = string.Empty;
            } else {
                title = "New Card Slot Unlocked!";
                content = rivalName + " now has " + newLevel + " card slots unlocked.";
            }

            // The card back is hidden so that the face shows in the dialog.
            CardEffects ce = rc.GetComponent<CardEffects>();
            ce.SetCardBackImageActive(false);

            MetricsManager.instance.LogUserMetric("UnlockRivalSlot", newLevel, rivalID);

            // The close callback fetches the CardEffects component again before playing the
            // explode and glow effects on the card.
            Dialog levelUpDialog = DialogManager.instance.Show(title, content, null, "Okay", null, null, rc, false, (Dialog dialog) => {
                ce = rc.GetComponent<CardEffects>();
                ce.Explode();
                ce.GlowBurst(false);
            });
            levelUpDialog.SetBackgroundActive(false);
            levelUpDialog.SetTitleTextColor(Color.white);
            levelUpDialog.SetContentTextColor(Color.white);
        } else {
            UnityEngine.Debug.Log("MetagameManager.cs ShowRivalLevelUpIfNecessary rival: " + rivalID + " at xp: " + xpAfterAdd);
        }
    }

    /// <summary>
    /// Walks the enum values from RARITY_COMMON_CARD up to RARITY_EPIC_RIVAL in numeric order,
    /// subtracting each chance from the roll. A roll of 0.5 returns common. A roll of 0.8 becomes
    /// 0.05 and is tested against the next rarity. Every value in that range needs an entry in
    /// chancePerRarity. If float rounding leaves a remainder after the last rarity, common is
    /// returned.
    /// </summary>
    public RarityEnum GetRandomCardDrop() {
        float rand = UnityEngine.Random.Range(0f, 1f);
        for (RarityEnum rarity = RarityEnum.RARITY_COMMON_CARD; rarity <= RarityEnum.RARITY_EPIC_RIVAL; rarity += 1) {
            if (rand <= chancePerRarity[rarity]) {
                return rarity;
            }
            rand -= chancePerRarity[rarity];
        }
        return RarityEnum.RARITY_COMMON_CARD;
    }

    public RarityEnum GetRandomEpicCardDrop() {
        // The roll spans 0 to 0.03. A roll up to 0.01 gives EPIC_CARD; otherwise 0.01 is
        // subtracted and the rest falls within EPIC_RIVAL's 0.02. Epic cards therefore come up
        // about a third of the time.
        float rand = UnityEngine.Random.Range(0f, chancePerRarity[RarityEnum.RARITY_EPIC_CARD] + chancePerRarity[RarityEnum.RARITY_EPIC_RIVAL]);
        RarityEnum[] epicRarities = new RarityEnum[] {RarityEnum.RARITY_EPIC_CARD, RarityEnum.RARITY_EPIC_RIVAL};
        foreach (RarityEnum rarity in epicRarities) {
            if (rand <= chancePerRarity[rarity]) {
                return rarity;
            }
            rand -= chancePerRarity[rarity];
        }
        return RarityEnum.RARITY_EPIC_RIVAL;
    }

    // never returns rival cards
    public RarityEnum GetRandomCardDropExcludingRivalCards() {
        // Rerolls until a card rarity comes up. With rivals at 0.14 combined, the loop usually
        // ends in one pass. The kept results are renormalized, so common comes up about 0.75 /
        // 0.86, roughly 87%.
        while (true) {
            RarityEnum result = this.GetRandomCardDrop();
            if (result != RarityEnum.RARITY_RARE_RIVAL && result != RarityEnum.RARITY_EPIC_RIVAL) {
                return result;
            }
        }
    }

    public void StartShopItemPurchase(ShopItem item) {
        // check that we can afford the item
        if (item.cost.coins > 0 && item.cost.kreds == 0) {
            if (item.payload is ShopCustomEmotePayload && MainMenuManager.instance.user.HasFlag("BoughtEmoteWithCoins")) {
                // do nothing
                return;
            }

            if (MainMenuManager.instance.user.coins >= item.cost.coins) {
                item.payload.GrantItemToUser(item.cost.coins);
            } else {
                DialogManager.instance.Show("Not enough coins", "Earn coins by playing games and completing missions.", "Okay", null, null, false);
            }
        }
        // Kreds-only items go to Kongregate.PurchaseItem, with no balance check here. The starter
        // deal is refused once it has been bought.
        if (item.cost.kreds > 0 && item.cost.coins == 0) {
            if (item.payload is ShopCardPackPayload && ((ShopCardPackPayload)(item.payload)).numPacks == specialCardPackDealCardPacks && MainMenuManager.instance.user.HasFlag("BoughtStarterPack")) {
                // do nothing
                return;
            }

            Kongregate.PurchaseItem(item.payload);
        }
    }

    /// <summary>
    /// Card and rival variants share their labels. Any value not listed returns an empty string.
    /// </summary>
    public static string RarityToString(RarityEnum rarity) {
        switch (rarity) {
        case RarityEnum.RARITY_STARTER_CARD:
            return "Starter";
        case RarityEnum.RARITY_COMMON_CARD:
            return "Common";
        case RarityEnum.RARITY_RARE_CARD:
        case RarityEnum.RARITY_RARE_RIVAL:
            return "Rare";
        case RarityEnum.RARITY_EPIC_CARD:
        case RarityEnum.RARITY_EPIC_RIVAL:
            return "Epic";
        default:
            return string.Empty;
        }
    }
}
