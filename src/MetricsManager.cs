/*
 * Collects analytics events for the game and sends them out. User events are sent to Amplitude and
 * stored through GameSparksManager. In-match game events are buffered and stored in batches. A
 * shared session timestamp decides when activity after a gap of more than NEW_SESSION_MINUTES is
 * logged as a Return. Both event kinds go through AddCommonMetricsData for shared fields, and
 * GetGameType/GetGameLevelID classify the current match. Entry points are LogGameMetric,
 * LogUserGameMetric and LogUserMetric, plus LogUserRegistration and LogUserReturn for the session
 * lifecycle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Singleton component: the instance field is set in the constructor, and other code reaches the
/// manager through it.
/// </summary>
public class MetricsManager : MonoBehaviour
{
    // User metrics events
    public const string USER_EVENT_UnityLoaded = "UnityLoaded";
    public const string USER_EVENT_KongregateGuest = "KongregateGuest";
    public const string USER_EVENT_StartAuthentication = "StartAuthentication";
    public const string USER_EVENT_AuthenticationSuccess = "AuthenticationSuccess";
    public const string USER_EVENT_AuthenticationFailure = "AuthenticationFailure";
    public const string USER_EVENT_StartRegistration = "StartRegistration";
    public const string USER_EVENT_RegistrationSuccess = "RegistrationSuccess";
    public const string USER_EVENT_RegistrationFailure = "RegistrationFailure";
    public const string USER_EVENT_KongregateAPILoading = "KongregateAPILoading";
    public const string USER_EVENT_KongregatePleaseLogin = "KongregatePleaseLogin";
    public const string USER_EVENT_APIVersionTooLow = "APIVersionTooLow";
    public const string USER_EVENT_PROHIBITED = "Prohibited";

    public const string USER_EVENT_Register = "Register";
    public const string USER_EVENT_Return = "Return";

    public const string USER_EVENT_NewUserButton = "NewUserButton";
    public const string USER_EVENT_Tutorial = "Tutorial";
    public const string USER_EVENT_ViewRules = "ViewRules";
    public const string USER_EVENT_ViewShop = "ViewShop";
    public const string USER_EVENT_ViewEmpire = "ViewEmpire";
    public const string USER_EVENT_ViewCampaign = "ViewCampaign";
    public const string USER_EVENT_PremiumMarketingDialog = "PremiumMarketingDialog";
    public const string USER_EVENT_AddCoins = "AddCoins";
    public const string USER_EVENT_AddScience = "AddScience";
    public const string USER_EVENT_SpendCoins = "SpendCoins";
    public const string USER_EVENT_SpendScience = "SpendScience";
    public const string USER_EVENT_CraftCard = "CraftCard";
    public const string USER_EVENT_CraftRivalCard = "CraftRivalCard";
    public const string USER_EVENT_UnlockRivalSlot = "UnlockRivalSlot";
    public const string USER_EVENT_BuyCardPack = "BuyCardPack";
    public const string USER_EVENT_OpenCardPack = "OpenCardPack";
    public const string USER_EVENT_GetCardFromPack = "GetCardFromPack";
    public const string USER_EVENT_GetRivalCardFromPack = "GetRivalCardFromPack";
    public const string USER_EVENT_GetCardFromCampaign = "GetCardFromCampaign";
    public const string USER_EVENT_GetRivalCardFromCampaign = "GetRivalCardFromCampaign";
    public const string USER_EVENT_GetCardFromQuest = "GetCardFromQuest";
    public const string USER_EVENT_GetRivalCardFromQuest = "GetRivalCardFromQuest";
    public const string USER_EVENT_BuyCampaign = "BuyCampaign";
    public const string USER_EVENT_BuyCustomEmote = "BuyCustomEmote";
    public const string USER_EVENT_CompleteQuest = "CompleteQuest";
    public const string USER_EVENT_DismissQuest = "DismissQuest";
    public const string USER_EVENT_KongregateStartPurchase = "KongregateStartPurchase";
    public const string USER_EVENT_KongregatePurchaseDialogSuccess = "KongregatePurchaseDialogSuccess";
    public const string USER_EVENT_KongregatePurchaseDialogFailure = "KongregatePurchaseDialogFailure";
    public const string USER_EVENT_KongregateStartUseItem = "KongregateStartUseItem";
    public const string USER_EVENT_KongregateUseItemSuccess = "KongregateUseItemSuccess";
    public const string USER_EVENT_KongregateUseItemFailure = "KongregateUseItemFailure";

    public const string USER_EVENT_AllianceCreate = "AllianceCreate";
    public const string USER_EVENT_AllianceEdit = "AllianceEdit";
    public const string USER_EVENT_AllianceInvite = "AllianceInvite";
    public const string USER_EVENT_AllianceRequest = "AllianceRequest";
    public const string USER_EVENT_AllianceJoin = "AllianceJoin";
    public const string USER_EVENT_AllianceRemoveInvite = "AllianceRemoveInvite";
    public const string USER_EVENT_AllianceQuit = "AllianceQuit";
    public const string USER_EVENT_AllianceAcceptRequest = "AllianceAcceptRequest";
    public const string USER_EVENT_AllianceUpdateWin = "AllianceUpdateWin";
    public const string USER_EVENT_AllianceRemoveMember = "AllianceRemoveMember";

    public const string USER_EVENT_StartNewGameSearch = "StartNewGameSearch";
    public const string USER_EVENT_CancelNewGameSearch = "CancelNewGameSearch";
    public const string USER_EVENT_StartGame = "StartGame";
    public const string USER_EVENT_AbandonGame = "AbandonGame";
    public const string USER_EVENT_OpponentAbandonedGame = "OpponentAbandonedGame";
    public const string USER_EVENT_WonGame = "WonGame";
    public const string USER_EVENT_LostGame = "LostGame";
    public const string USER_EVENT_TiedGame = "TiedGame";
    public const string USER_EVENT_FinishedGame = "FinishedGame";
    public const string USER_EVENT_Disconnected = "Disconnected";
    public const string USER_EVENT_OpponentDisconnected = "OpponentDisconnected";
    public const string USER_EVENT_Reconnected = "Reconnected";
    public const string USER_EVENT_OpponentReconnected = "OpponentReconnected";
    public const string USER_EVENT_OpponentTimedout = "OpponentTimedout";
    public const string USER_EVENT_TournamentButtonClicked = "TournamentButtonClicked";

    public const string USER_EVENT_Error = "Error";
    public const string USER_EVENT_CommunicationsError = "CommunicationsError";

    public const string USER_EVENT_FPS = "FPS";

    // Game metrics events
    public const string GAME_EVENT_Won = "Won";
    public const string GAME_EVENT_Lost = "Lost";
    public const string GAME_EVENT_Tied = "Tied";
    public const string GAME_EVENT_GoldFromIncome = "GoldFromIncome";
    public const string GAME_EVENT_GoldFromAbility = "GoldFromAbility";
    public const string GAME_EVENT_AttackFromAbility = "AttackFromAbility";
    public const string GAME_EVENT_CultureFromAbility = "CultureFromAbility";
    public const string GAME_EVENT_DurabilityFromAbility = "DurabilityFromAbility";
    public const string GAME_EVENT_DamageFromAbility = "DamageFromAbility";
    public const string GAME_EVENT_EnemyGoldFromAbility = "EnemyGoldFromAbility";
    public const string GAME_EVENT_EnemyAttackFromAbility = "EnemyAttackFromAbility";
    public const string GAME_EVENT_EnemyCultureFromAbility = "EnemyCultureFromAbility";
    public const string GAME_EVENT_EnemyDurabilityFromAbility = "EnemyDurabilityFromAbility";
    public const string GAME_EVENT_EnemyDamageFromAbility = "EnemyDamageFromAbility";
    public const string GAME_EVENT_InitialGold = "InitialGold";
    public const string GAME_EVENT_GoldFromWaste = "GoldFromWaste";
    public const string GAME_EVENT_GoldFromConquest = "GoldFromConquest";
    public const string GAME_EVENT_ResourceDiscount = "ResourceDiscount";
    public const string GAME_EVENT_GoldFromResource = "GoldFromResource";
    public const string GAME_EVENT_CardInDraftCost = "CardInDraftCost";
    public const string GAME_EVENT_CardPurchased = "CardPurchased";
    public const string GAME_EVENT_AbilityActivated = "AbilityActivated";
    public const string GAME_EVENT_NonCombatCardDamageReceived = "NonCombatCardDamageReceived";
    public const string GAME_EVENT_NonCombatCardDisabled = "NonCombatCardDisabled";
    public const string GAME_EVENT_CombatCardDisabled = "CombatCardDisabled";
    public const string GAME_EVENT_CombatInitialTotalDurability = "CombatInitialTotalDurability";
    public const string GAME_EVENT_CombatFinalTotalDurability = "CombatFinalTotalDurability";
    public const string GAME_EVENT_CombatTotalDamageSent = "CombatTotalDamageSent";
    public const string GAME_EVENT_CombatTotalDamageReceived = "CombatTotalDamageReceived";
    public const string GAME_EVENT_CombatCardDamageReceived = "CombatCardDamageReceived";
    public const string GAME_EVENT_VPFromAttack = "VPFromAttack";
    public const string GAME_EVENT_VPFromCulture = "VPFromCulture";
    public const string GAME_EVENT_VPFromGold = "VPFromGold";
    public const string GAME_EVENT_VPFromConquest = "VPFromConquest";
    public const string GAME_EVENT_GameDuration = "GameDuration";
    public const string GAME_EVENT_RoundDuration = "RoundDuration";
    public const string GAME_EVENT_CardRuined = "CardRuined";
    public const string GAME_EVENT_DistrictCardAtEnd = "DistrictCardAtEnd";
    public const string GAME_EVENT_DeckCardAtEnd = "DeckCardAtEnd";
    public const string GAME_EVENT_PlayWithRival = "PlayWithRival";
    public const string GAME_EVENT_PlayerEmote = "PlayerEmote";
    public const string GAME_EVENT_AIEmote = "AIEmote";
    public const string GAME_EVENT_PlayWithPinnedCard = "PlayWithPinnedCard";
    public const string GAME_EVENT_PinnedCardPurchased = "PinnedCardPurchased";
    public const string GAME_EVENT_PinnedCardSkipped = "PinnedCardSkipped";

    // Game types
    public const int GAME_TYPE_TUTORIAL = 0;
    public const int GAME_TYPE_SOLO_HARD = 1;
    public const int GAME_TYPE_MATCH_MP = 2;
    public const int GAME_TYPE_FAKE_MP = 3;
    public const int GAME_TYPE_FRIEND_MP = 4;
    public const int GAME_TYPE_SOLO_NORMAL = 5;
    public const int GAME_TYPE_CAMPAIGN = 6;

    /// <summary>
    /// Gap threshold for sessions: activity after more than this many minutes since the last user
    /// event counts as a return.
    /// </summary>
    public const int NEW_SESSION_MINUTES = 30;

    /// <summary>
    /// Set when the manager is constructed; static callers in this class and elsewhere reach the
    /// manager through it.
    /// </summary>
    public static MetricsManager instance;

    /// <summary>
    /// Buffers of unsent events. SaveMetricsToDatastore replaces each one with a new empty list
    /// after its contents are serialized.
    /// </summary>
    public List<GameMetricsEvent> gameEvents;
    public List<UserMetricsEvent> userEvents;

    /// <summary>
    /// Time of the last user activity in the current session. Null means no session is running, so
    /// ContinueSession does nothing and LogUserReturn never skips as too recent.
    /// </summary>
    public DateTime? timeOfLastUserEventInSession;

    private MetricsManager()
    {
        // Registers this object as the singleton before the lists are created, so instance is
        // usable as soon as construction finishes.
        instance = this;

        Restart();
    }

    /// <summary>
    /// Replaces both buffers with empty lists, discarding any events not yet saved.
    /// </summary>
    public void Restart()
    {
        gameEvents = new List<GameMetricsEvent>();
        userEvents = new List<UserMetricsEvent>();
    }

    /// <summary>
    /// Fills the fields shared by user and game events. The timestamp comes from GameEngine's Unix
    /// clock.
    /// </summary>
    private void AddCommonMetricsData(MetricsEvent metricsEvent, string userID, string category, int value)
    {
        metricsEvent.version = MainMenuManager.GAME_VERSION;
        metricsEvent.timestamp = GameEngine.instance.UnixTimestamp();
        metricsEvent.userID = userID;

        // The game ID is attached only while the game canvas is showing, so menu-time events keep
        // whatever default gameID the event type has.
        if (MainMenuManager.instance.gameCanvasVisible)
        {
            metricsEvent.gameID = GameEngine.instance.gameID;
        }

        metricsEvent.category = category;
        metricsEvent.value = value;
    }

    /// <summary>
    /// Records a match event only on the device that runs the game logic. For a networked match
    /// that is the server player; for a solo game, the solo player. Replays, tutorials and missing
    /// player objects are all ignored, so the same match event is not logged by both clients.
    /// </summary>
    public void LogGameMetric(string userID, string category, int value = 1, Card card = null, Ability ability = null, string overrideCardID = "")
    {
        if (MainMenuManager.instance.fromReplay)
        {
            return;
        }

        if (!GameEngine.instance.isDeviceRunningGame)
        {
            return;
        }

        if (GameEngine.instance.GetLocalPlayer() == null || GameEngine.instance.GetLocalPlayer().networkPlayer == null)
        {
            return;
        }

        // Both flags false means this client only mirrors a match hosted elsewhere, so the event
        // is skipped.
        if (!GameEngine.instance.GetLocalPlayer().networkPlayer.isServer && !GameEngine.instance.GetLocalPlayer().networkPlayer.isSolo)
        {
            return;
        }

        if (TutorialManager.instance.inTutorial)
        {
            return;
        }

        GameMetricsEvent metricsEvent = new GameMetricsEvent();

        AddCommonMetricsData(metricsEvent, userID, category, value);

        // Round and turn come from GameEngine at call time, so the event records when it was
        // logged, not when the underlying action began.
        metricsEvent.gameType = GetGameType();
        metricsEvent.gameLevelID = GetGameLevelID();
        metricsEvent.round = GameEngine.instance.currentRound;
        metricsEvent.turn = GameEngine.instance.turnsTaken;

        // Card stats are read through the GetCurrent methods, capturing modified values at this
        // moment rather than the card's base stats.
        if (card)
        {
            metricsEvent.cardID = card.cardID;
            metricsEvent.cardType = card.type;
            metricsEvent.cardPhase = DeckManager.PhaseEnumToString(card.phase);
            metricsEvent.cardCulture = card.GetCurrentCulture();
            metricsEvent.cardAttack = card.GetCurrentAttack();
            metricsEvent.cardDurability = card.GetCurrentDurability();

            if (ability)
            {
                // List.IndexOf gives the ability's position in the card's ability list, or -1 if
                // the ability is not in that list. The ability index is only recorded when a card
                // is also passed.
                metricsEvent.abilityID = card.abilities.IndexOf(ability);
            }
        }

        // A non-empty overrideCardID replaces any card-derived ID. It is stored even when no card
        // was passed, while the other card fields stay unset.
        if (overrideCardID != string.Empty && overrideCardID != null)
        {
            metricsEvent.cardID = overrideCardID;
        }

        gameEvents.Add(metricsEvent);

        // Game events are flushed in batches: the 41st buffered event triggers a save of all 41,
        // and the buffer then starts empty.
        if (gameEvents.Count > 40)
        {
            SaveMetricsToDatastore(false, true);
        }

        // Counts game events as user activity, which can trigger a Return event if the session has
        // lapsed.
        ContinueSession();
    }

    /// <summary>
    /// Returns the campaign level ID for campaign games and null for every other game type.
    /// </summary>
    public string GetGameLevelID()
    {
        if (GetGameType() == GAME_TYPE_CAMPAIGN)
        {
            return GameEngine.instance.campaignLevel.levelID;
        }

        return null;
    }

    /// <summary>
    /// The checks run in priority order: tutorial first, then PvE (campaign if a campaign level is
    /// set, otherwise decided by the AI difficulty on netPlayer1), then fake multiplayer. Real
    /// multiplayer is split by whether a private room name is in use.
    /// </summary>
    public int GetGameType()
    {
        if (TutorialManager.instance.inTutorial)
        {
            return GAME_TYPE_TUTORIAL;
        }
        else if (MainMenuManager.instance.isPvEGame)
        {
            if (GameEngine.instance.campaignLevel != null)
            {
                return GAME_TYPE_CAMPAIGN;
            }
            else if (GameEngine.instance.netPlayer1.GetComponent<AIPlayer>().difficulty == AIPlayer.AI_NORMAL)
            {
                return GAME_TYPE_SOLO_NORMAL;
            }
            else
            {
                return GAME_TYPE_SOLO_HARD;
            }
        }
        else if (MainMenuManager.instance.isFakeMP)
        {
            return GAME_TYPE_FAKE_MP;
        }
        else if (MainMenuManager.instance.photonNetworkManager.privateRoomName == string.Empty)
        {
            return GAME_TYPE_MATCH_MP;
        }
        else
        {
            return GAME_TYPE_FRIEND_MP;
        }
    }

    /// <summary>
    /// Logs a user event about the current game. The value is the elapsed game time in seconds, sc
    /// is the game-type number as a string (for example "6" for a campaign), and ssc is the
    /// campaign level ID or null.
    /// </summary>
    public void LogUserGameMetric(string category)
    {
        if (TutorialManager.instance.inTutorial || MainMenuManager.instance.fromReplay)
        {
            return;
        }

        LogUserMetric(category, GameEngine.instance.GameTimeInSeconds(), instance.GetGameType() + string.Empty, instance.GetGameLevelID());
    }

    /// <summary>
    /// Builds a user event for the logged-in user, stores and routes it, keeps the session alive,
    /// and updates completed-game counters. In the stored event sc and ssc are free-form
    /// sub-categories; callers here pass a vendor or a game type and level.
    /// </summary>
    public void LogUserMetric(string category, int value = 1, string sc = null, string ssc = null)
    {
        if (MainMenuManager.instance.fromReplay)
        {
            return;
        }

        UserMetricsEvent metricsEvent = new UserMetricsEvent();

        AddCommonMetricsData(metricsEvent, MainMenuManager.instance.user.userID, category, value);

        metricsEvent.sc = sc;
        metricsEvent.ssc = ssc;

        // UnityLoaded still goes to Amplitude below but is kept out of the stored batch.
        if (category != USER_EVENT_UnityLoaded)
        {
            userEvents.Add(metricsEvent);
        }

        // Every buffered user event is saved at once, so the user list is flushed on any call that
        // adds an event and normally holds at most one event.
        if (userEvents.Count > 0)
        {
            SaveMetricsToDatastore(true, false);
        }

        RouteUserMetricToAmplitude(metricsEvent);

        // Return and Register are excluded because their callers start the session themselves.
        // Calling ContinueSession from a Return could also re-enter LogUserReturn.
        if (category != USER_EVENT_Return && category != USER_EVENT_Register)
        {
            ContinueSession();
        }

        // Only FinishedGame events update the user's completed-game counters, based on the
        // game-type string in sc. Tutorial, campaign and friend games increase neither counter.
        if (category == USER_EVENT_FinishedGame)
        {
            if (sc == GAME_TYPE_FAKE_MP + string.Empty || sc == GAME_TYPE_MATCH_MP + string.Empty)
            {
                MainMenuManager.instance.user.completedMPGames++;
            }
            else if (sc == GAME_TYPE_SOLO_HARD + string.Empty || sc == GAME_TYPE_SOLO_NORMAL + string.Empty)
            {
                MainMenuManager.instance.user.completedSoloGames++;
            }
        }

        Debug.Log("<color=blue>Logged metric: " + category + " " + sc + " " + value + "</color>");
    }

    /// <summary>
    /// Registration logs a Register event tagged with the vendor and starts a fresh session from
    /// now.
    /// </summary>
    public void LogUserRegistration()
    {
        MetricsManager.instance.LogUserMetric(MetricsManager.USER_EVENT_Register, 1, MainMenuManager.instance.GetVendor());

        StartSession();
    }

    /// <summary>
    /// Logs a Return event unless the last user event was under NEW_SESSION_MINUTES ago. The value
    /// is the number of whole days between the start of today and the start of the user's creation
    /// day. updateUserProperty also stores that day count on the Amplitude user.
    /// </summary>
    public void LogUserReturn(bool updateUserProperty)
    {
        if (timeOfLastUserEventInSession.HasValue)
        {
            if ((GameEngine.instance.Now() - timeOfLastUserEventInSession.Value).TotalMinutes < NEW_SESSION_MINUTES)
            {
                return;
            }
        }

        // Both times are taken at start of day, so the difference is a multiple of whole days
        // regardless of the hour of play.
        int nowStart = GameEngine.instance.UnixTimestampAtStartOfDay();
        int userStart = GameEngine.instance.StartOfDay(MainMenuManager.instance.user.created);

        Debug.Log(nowStart + " " + userStart);

        // The second difference is divided as a float and floored. For example, 259200 seconds
        // divided by 86400 gives 3 days since registration.
        int days = (int)Mathf.Floor((nowStart - userStart) / (24f * 60 * 60));

        if (updateUserProperty)
        {
            Amplitude.setUserPropertyInt("returnDay", days);
        }

        // Because LogUserMetric skips ContinueSession for Return, this call does not recurse;
        // StartSession below then resets the session clock.
        MetricsManager.instance.LogUserMetric(MetricsManager.USER_EVENT_Return, days, MainMenuManager.instance.GetVendor());

        StartSession();
    }

    public void StartSession()
    {
        timeOfLastUserEventInSession = GameEngine.instance.Now();
    }

    /// <summary>
    /// Extends a running session. After a gap of more than NEW_SESSION_MINUTES it logs a return,
    /// which also restarts the session. A gap of exactly the threshold just refreshes the
    /// timestamp, since the checks here use &gt; and LogUserReturn uses &lt;.
    /// </summary>
    public void ContinueSession()
    {
        if (timeOfLastUserEventInSession.HasValue)
        {
            if ((GameEngine.instance.Now() - timeOfLastUserEventInSession.Value).TotalMinutes > NEW_SESSION_MINUTES)
            {
                LogUserReturn(true);
            }
            else
            {
                timeOfLastUserEventInSession = GameEngine.instance.Now();
            }
        }
    }

    /// <summary>
    /// Clears the session, so activity stops extending it until StartSession or LogUserReturn runs
    /// again.
    /// </summary>
    public void StopSession()
    {
        timeOfLastUserEventInSession = null;
    }

    /// <summary>
    /// Serializes the requested buffers and hands each to GameSparksManager as its own payload.
    /// Each JSON carries one kind of event and an empty list for the other. A buffer is only sent
    /// when it is non-empty, then replaced so later events start a new batch.
    /// </summary>
    public void SaveMetricsToDatastore(bool user, bool game)
    {
        if (user && userEvents.Count > 0)
        {
            MetricsEventsForSerializing metricsEventsToSave = new MetricsEventsForSerializing();
            metricsEventsToSave.userEvents = userEvents;
            metricsEventsToSave.gameEvents = new List<GameMetricsEvent>();

            string json = JsonUtility.ToJson(metricsEventsToSave);

            GameSparksManager.instance.SaveGameMetrics(json);

            userEvents = new List<UserMetricsEvent>();
        }

        if (game && gameEvents.Count > 0)
        {
            MetricsEventsForSerializing metricsEventsToSave = new MetricsEventsForSerializing();
            metricsEventsToSave.userEvents = new List<UserMetricsEvent>();
            metricsEventsToSave.gameEvents = gameEvents;

            string json = JsonUtility.ToJson(metricsEventsToSave);

            GameSparksManager.instance.SaveGameMetrics(json);

            gameEvents = new List<GameMetricsEvent>();
        }
    }

    /// <summary>
    /// Forwards category, both sub-categories, value and game version to Amplitude. User ID,
    /// timestamp and game ID are not passed on this call.
    /// </summary>
    public void RouteUserMetricToAmplitude(UserMetricsEvent metricsEvent)
    {
        Amplitude.logEvent(metricsEvent.category, metricsEvent.sc, metricsEvent.ssc, metricsEvent.value, metricsEvent.version);
    }

    /// <summary>
    /// Builds a SQL INSERT for one game event, quoting every column as a string literal. String
    /// fields go through EscapeSqlValue; the numeric fields are appended directly. Version,
    /// timestamp, user ID, game type and level are not part of the statement.
    /// </summary>
    public string GetInsertDBQueryString(GameMetricsEvent metricsEvent)
    {
        string queryString =
        "INSERT INTO events(gameID, round, turn, category, value, cardID, cardType, cardPhase, cardCulture, cardAttack, cardDurability, abilityID) VALUES ('" + EscapeSqlValue(metricsEvent.gameID) + "','" + metricsEvent.round + "','" + metricsEvent.turn + "','" + EscapeSqlValue(metricsEvent.category) + "','" + metricsEvent.value + "','" + EscapeSqlValue(metricsEvent.cardID) + "','" + EscapeSqlValue(metricsEvent.cardType) + "','" + EscapeSqlValue(metricsEvent.cardPhase) + "','" + metricsEvent.cardCulture + "','" + metricsEvent.cardAttack + "','" + metricsEvent.cardDurability + "','" + metricsEvent.abilityID + "');";

        return queryString;
    }

    /// <summary>
    /// Turns null into an empty string and doubles each single quote, so a value such as O'Neil
    /// becomes O''Neil inside the quoted literal.
    /// </summary>
    private static string EscapeSqlValue(object value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        return value.ToString().Replace("'", "''");
    }
}
