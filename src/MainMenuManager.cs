/*
 * Runs the main menu and the session around each game. It controls which menu view is active and
 * shows the login, registration, multiplayer-search and new-user dialogs. It starts solo,
 * campaign, tutorial and online games, and handles disconnects and reconnection timeouts during a
 * match. RefreshUI is the central re-sync point: state changes set fields and then call it, and it
 * picks the dialog or splash screen from Photon and GameSparks state. Init resets per-game fields
 * and returns to the main menu; startup, game over and every login path call it, so it must
 * tolerate repeated calls. Coroutines drive the splash-text animation, canvas scaling, reconnect
 * waits and Kongregate auth retries.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using GameSparks.Api;
using GameSparks.Api.Responses;
using GameSparks.Core;

using GameSparks;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using SimpleJSON;
using DG.Tweening;
using Opencoding.CommandHandlerSystem;

/// <summary>
/// Start fetches the PhotonNetworkManager with GetComponent, so one must sit on the same
/// GameObject. Every view, canvas and camera field is assigned in the Inspector and used directly,
/// so each must be set.
/// </summary>
public class MainMenuManager : MonoBehaviour {

    /// <summary>
    /// Assigned in the constructor, so it refers to the most recently constructed component.
    /// Lambdas in this class read the user through it.
    /// </summary>
    public static MainMenuManager instance;

    /// <summary>
    /// Tells CheckAndShowAllDialogs what just happened. JustSkippedWelcomeScreen suppresses the
    /// welcome dialog, JustCompletedATutorialAndThereAreMore reopens the tutorial list, and
    /// JustCompletedCampaignGame returns to the campaigns view. Every other value takes the default
    /// path.
    /// </summary>
    public enum ShowDialogAfterAction {
        JustSkippedWelcomeScreen,
        JustClosedANewUserDialog,
        JustCompletedATutorialAndThereAreMore,
        JustLoadedMainMenu,
        JustCompletedAGame,
        JustExitedRulesheet,
        JustLoadedAccount,
        JustCompletedCampaignGame
    }

    public static string GAME_VERSION = "0.10.11";

    /// <summary>
    /// When false, a disconnect ends things at once: the opponent is made to leave, or the local
    /// player goes to game over with a message. No reconnection wait is started.
    /// </summary>
    public static bool RECONNECT = true;

    /// <summary>
    /// Base reconnection window. WaitForReconnection subtracts 10 seconds for each earlier wait in
    /// the same game, with a floor of 15, giving 60, 50, 40, 30, 20, 15, 15.
    /// </summary>
    public static int RECONNECT_SECONDS_TOTAL = 60;

    /// <summary>
    /// Number of automatic Kongregate re-authentications after a failure before the reload-the-page
    /// dialog is shown.
    /// </summary>
    public static int MAX_KONGREGATE_RETRIES = 5;

    public const bool PREMIUM = true;

    /// <summary>
    /// Sets the singleton during construction, so instance is already usable when Awake runs.
    /// </summary>
    public MainMenuManager() {
        instance = this;
    }

    /// <summary>
    /// When set, Start returns immediately and skips all UI and network setup, including Init.
    /// </summary>
    [HideInInspector]
    public bool isSimulation;
    [HideInInspector]
    public PhotonNetworkManager photonNetworkManager;
    public EmoticonManager emoticonManager;

    public Text photonButtonText;
    public Text reconnectText;

    public GameObject mainMenuView;
    public GameObject gameMenuView;
    public GameObject cardsView;
    public GameObject rivalsView;
    public GameObject openCardPackView;
    public GameObject shopView;
    public GameObject empireView;
    public GameObject campaignsView;

    public GameObject settingsDialog;

    public GameObject playButton;
    public GameObject practiceButton;

    public Image playBG;
    public Image splashScreen;

    public Text userNameText;
    public Transform coinsParent;

    public CardPack cardPacksUpperRight;
    public CardPack cardPacksLowerLeft;

    public GlowBadge shopButtonBadge;
    public GlowBadge empireButtonBadge;

    /// <summary>
    /// True from the moment a game is requested until OnGameStarted, a cancel or Init. RefreshUI
    /// uses it to choose the waiting message, and PhotonPlay uses it to ignore repeat requests.
    /// </summary>
    public bool attemptingToPlay = false;

    // cast
    public GameObject castRemoteDisplayManager;
    public GameObject castDefaultUI;

    public GameObject phoneCanvas;
    public GameObject phoneCamera;

    public GameObject remoteCamera;
    public GameObject remoteCanvas;

    // game view
    public GameObject gameView;
    public GameObject spinnerPrefab;

    // Learn
    public GameObject learnButton;

    // Misc
    public GameObject changeUserButton;

    public List<Slider> scaleSliders;

    public bool remoteDeviceRunningGame = false;

    /// <summary>
    /// Last orientation requested through SetScreenOrientation. SetCanvasScale waits until the
    /// remote canvas's pixel rect matches it.
    /// </summary>
    ScreenOrientation _desiredScreenOrientation = ScreenOrientation.LandscapeLeft;
    /// <summary>
    /// Width seen at the last rescale. It starts at 0, so the first pass of
    /// SetCanvasScaleIfNecessary rescales for any nonzero width.
    /// </summary>
    int screenWidth;

    // network disconnect properties
    public bool fromReplay = false;
    public bool isSolo = false;
    public bool isFakeMP = false;
    /// <summary>
    /// Countdown shown while waiting for a reconnection; recomputed at the start of each
    /// WaitForReconnection.
    /// </summary>
    public int reconnectSecondsLeft = RECONNECT_SECONDS_TOTAL;

    /// <summary>
    /// These two flags drive connected, the Reconnecting text in RefreshUI and the
    /// WaitForReconnection loop. OnPlayersReconnected, OnGameStarted, Init and the end of
    /// WaitForReconnection clear them.
    /// </summary>
    public bool remotePlayerDisconnected = false;
    public bool localPlayerDisconnected = false;
    /// <summary>
    /// Reset to 0 on each new local disconnect and incremented by ReconnectAfter.
    /// </summary>
    public int reconnectAttempts = 0;
    /// <summary>
    /// Keeps ReconnectAfter to one scheduled rejoin at a time; cleared when the wait ends or Init
    /// runs.
    /// </summary>
    public bool reconnectInProgress = false;
    /// <summary>
    /// Counts reconnection waits since the last Init; each later wait is shorter.
    /// </summary>
    public int totalReconnectAttemptsThisGame = 0;

    // login/registration dialogs
    private Dialog _loginFlowDialog = null;
    private Dialog _kongregateManualLoginDialog = null;
    private Dialog _requireKongregateLoginDialog = null;
    private Dialog _failedKongregateLoginDialog = null;
    /// <summary>
    /// Kongregate auth failures retried so far. Reset to 0 on success and capped by
    /// MAX_KONGREGATE_RETRIES.
    /// </summary>
    private int _numKongregateAuthRetriesSoFar = 0;
    /// <summary>
    /// Set while a Kongregate auth request is outstanding, so a second call to
    /// HandleKongregateAuthentication is dropped instead of overlapping.
    /// </summary>
    private bool _waitingOnKongregateAuth = false;

    // MP dialog
    private Dialog _mpFlowDialog = null;

    // Marketing dialog
    public GameObject premiumMarketingImage;
    /// <summary>
    /// Non-null while the marketing dialog is open, which makes ShowMarketingDialog return early.
    /// </summary>
    private Dialog _premiumMarketingDialog = null;

    /// <summary>
    /// Set when PhotonPlay starts a search with an empty roomName. HandleCancelMPSearch logs the
    /// milliseconds elapsed since then.
    /// </summary>
    public DateTime startNewGameSearchTime;
    /// <summary>
    /// Makes RefreshUI log the UnityLoaded metric only once, on the first refresh with GameSparks
    /// available.
    /// </summary>
    private bool _loggedLoadEvent = false;
    /// <summary>
    /// Level time of the last version check. MainMenu checks again only after more than 60 seconds.
    /// </summary>
    private float timeSinceLastVersionCheck;
    /// <summary>
    /// The new-user or tip dialog currently open. While non-null, CheckAndShowAllDialogs shows
    /// nothing else. The learn-tip and welcome dialog callbacks clear it.
    /// </summary>
    private Dialog _newUserDialog = null;
    /// <summary>
    /// Non-null while WaitForReconnection runs, so StartWaitingForReconnection never starts a
    /// second countdown.
    /// </summary>
    private Coroutine _waitingForReconnectionCoroutine = null;
    /// <summary>
    /// Handle of the running splash-text animation, used by ToggleSplashScreen to start it once and
    /// stop it.
    /// </summary>
    private Coroutine _splashCoroutine = null;

    public User user = new User();
    public bool browserTabActive = true;

    /// <summary>
    /// Supplies the AI difficulty for FakeMP games.
    /// </summary>
    public NewUserAdjustor newUserAdjustor = new NewUserAdjustor();

    /// <summary>
    /// True only when neither side is flagged as disconnected.
    /// </summary>
    public bool connected {
        get {
            return !remotePlayerDisconnected && !localPlayerDisconnected;
        }
    }

    public void SetRemotePlayerInfo(bool runningGame) {
        remoteDeviceRunningGame = runningGame;
    }

    /// <summary>
    /// Returns the fixed vendor label Steam, which is sent with the login, registration and load
    /// metrics.
    /// </summary>
    public string GetVendor() {
        string vendor = string.Empty;
        vendor = "Steam";
        return vendor;
    }

    /// <summary>
    /// Registers this object's [CommandHandler] methods with the command-handler system, which lets
    /// them be invoked as commands by name.
    /// </summary>
    void Awake() {
        CommandHandlers.RegisterCommandHandlers(this);
    }

    // Use this for initialization
    void Start() {
        // Simulation instances skip everything below, so views and dialogs stay as authored.
        if(isSimulation) {
            return;
        }

        // Caps the per-frame time step at one second, so a long stall does not feed one huge
        // deltaTime into game logic.
        Time.maximumDeltaTime = 1f;

        // note this may be necessary for the browser build https://forum.unity3d.com/threads/solved-easy-browser-frame-rate-fix-vsync.254726/
        Application.targetFrameRate = 60;

        settingsDialog.SetActive(false);
        ToggleCast(false);

        // Fetched before Init because Init's RefreshUI reads photonNetworkManager whenever isSolo
        // is false, which Init guarantees.
        photonNetworkManager = GetComponent<PhotonNetworkManager>();

        Init();

        // Polls the screen width every 0.1 s for 50 ticks (about five seconds) and rescales both
        // canvases whenever the width changes.
        StartCoroutine(SetCanvasScaleIfNecessary());

        Amplitude.setAoRUnityReady();

        // Starting the version-check clock here means MainMenu's first version check waits until
        // 60 seconds have passed.
        timeSinceLastVersionCheck = Time.timeSinceLevelLoad;
    }

    /// <summary>
    /// Returns to a clean main-menu state: clears every play and reconnect flag, clears the
    /// tutorial, hides the game views and shows the main menu. It runs at startup, after each game
    /// and at the start of every login attempt.
    /// </summary>
    private void Init() {
        SetScreenOrientation(ScreenOrientation.LandscapeLeft);

        attemptingToPlay = false;
        reconnectInProgress = false;

        reconnectSecondsLeft = RECONNECT_SECONDS_TOTAL;
        totalReconnectAttemptsThisGame = 0;
        remotePlayerDisconnected = false;
        localPlayerDisconnected = false;

        isSolo = isFakeMP = false;
        remoteDeviceRunningGame = false;

        // Cleared before MainMenu runs, because MainMenu's CheckAndShowAllDialogs reads
        // TutorialManager.instance.inTutorial.
        TutorialManager.instance.ClearTutorial();

        fromReplay = false;

        NetworkPlayer.Init();

        gameView.SetActive(false);
        gameMenuView.SetActive(false);

        // MainMenu already refreshes once. This second call runs after MainMenu's dialog chain and
        // tutorial trigger have had their effect.
        MainMenu();
        RefreshUI();
    }

    /// <summary>
    /// Re-derives the visible UI from current state and is called after almost every change. First
    /// it picks the multiplayer dialog from isSolo, the fake-game switch, Photon state and
    /// attemptingToPlay. Then it picks the splash screen and login prompts from GameSparks and
    /// Kongregate auth state. Once the user is loaded, it updates coins, name, badges and music.
    /// </summary>
    [ContextMenu("RefreshUI")]
    public void RefreshUI() {
        if(Kongregate.hostedOnKongregate) {
            changeUserButton.SetActive(false);
        } else {
            changeUserButton.SetActive(true);
        }

        // Branch order matters. A solo game never shows the dialog. A pending switch to a fake
        // game shows the same waiting message as a public search, but never with a cancel button.
        if(isSolo) {
            CloseMPConnectionDialog();
        } else if (photonNetworkManager.switchingToFakeGame) {
            ShowMPConnectionDialog("Waiting for an opponent...\n\nAverage wait time: " + photonNetworkManager.avgWaitTimeGuess + " seconds", false);
        } else if(PhotonNetwork.connectedAndReady) {
            // Being in a room with the game canvas hidden means still waiting. Cancel is offered
            // only while fewer than two players are in the room, and ShowMPConnectionDialog can
            // still hide it during Photon transitions.
            if(attemptingToPlay == true && PhotonNetwork.inRoom && !gameCanvasVisible) {
                if (photonNetworkManager.privateRoomName != string.Empty) {
                    ShowMPConnectionDialog("Waiting for friend...", PhotonNetwork.room.playerCount < 2);
                } else {
                    ShowMPConnectionDialog("Waiting for an opponent...\n\nAverage wait time: " + photonNetworkManager.avgWaitTimeGuess + " seconds", PhotonNetwork.room.playerCount < 2);
                }
            } else if(attemptingToPlay) {
                if (photonNetworkManager.privateRoomName != string.Empty) {
                    ShowMPConnectionDialog("Looking for friend room...", true);
                } else {
                    ShowMPConnectionDialog("Looking for a match...\n\nAverage wait time: " + photonNetworkManager.avgWaitTimeGuess + " seconds", true);
                }
            } else {
                CloseMPConnectionDialog();
            }
        } else if(attemptingToPlay) {
            // Not connected to Photon yet, so the Connecting message is shown with no cancel
            // button.
            ShowMPConnectionDialog("Connecting to server...\n\n ", false);
        } else {
            CloseMPConnectionDialog();
        }

        if (GS.Available) {
            // Authenticated requires both a GameSparks session and a loaded user record. A token
            // alone only means a login is under way.
            bool authenticated = GS.Authenticated && user.loaded;
            // A token that is null, empty or "0" counts as no token.
            bool hasAuthToken = GS.GSPlatform.AuthToken != string.Empty && GS.GSPlatform.AuthToken != null && GS.GSPlatform.AuthToken != "0";
            // On Kongregate, a missing Kongregate token clears both flags, which forces the
            // no-token branch below.
            if (Kongregate.hostedOnKongregate) {
                hasAuthToken &= Kongregate.authToken != string.Empty;
                authenticated &= Kongregate.authToken != string.Empty;
                Debug.Log("MainMenuMager.cs RefreshUI: Kongregate.authToken present: " + (Kongregate.authToken != null && Kongregate.authToken != string.Empty));
            }
            // No token and not authenticated: show the splash, drop a leftover Connecting...
            // dialog, and prompt for login. When hosted on Kongregate, the prompt goes through
            // Kongregate's own sign-in.
            if (!hasAuthToken && !authenticated) {
                ToggleSplashScreen(true);
                // Matched by title, so only the dialog created by ShowConnectingDialog is closed
                // here.
                if (_loginFlowDialog && _loginFlowDialog.titleText.text == "Connecting...") {
                    _loginFlowDialog.Close();
                    _loginFlowDialog = null;
                }
                if(!Kongregate.hostedOnKongregate) {
                    ShowLoginOrRegisterDialog(false);
                } else {
                    // The Kongregate prompt is rebuilt on each refresh, so the previous one is
                    // closed first to avoid stacking copies.
                    if (_requireKongregateLoginDialog != null) {
                        _requireKongregateLoginDialog.Close();
                        _requireKongregateLoginDialog = null;
                    }
                    // An unknown Kongregate user gets a Connecting notice. A known guest gets a
                    // prompt whose Okay opens Kongregate's sign-in box. A known non-guest gets no
                    // prompt here.
                    if (!Kongregate.isUserKnown) {
                        int timestamp = Mathf.RoundToInt(Time.timeSinceLevelLoad);
                        MetricsManager.instance.LogUserMetric("KongregateAPILoading", timestamp, GetVendor());
                        _requireKongregateLoginDialog = DialogManager.instance.Show("Connecting to Kongregate...", "If this doesn't work, please make sure Flash is enabled and try again.", null, null, null, null, null, false, null);
                        _requireKongregateLoginDialog.MoveToTopmost();
                    } else if (Kongregate.isUserKnown && Kongregate.isGuest) {
                        int timestamp = Mathf.RoundToInt(Time.timeSinceLevelLoad);
                        MetricsManager.instance.LogUserMetric("KongregatePleaseLogin", timestamp, GetVendor());
                        _requireKongregateLoginDialog = DialogManager.instance.Show("Please Login", "Please login to Kongregate to continue.", null, "Okay", null, null, null, false, (Dialog dlg) => {
                            if (dlg.button2Pressed) {
                                Kongregate.ShowSignInBox();
                            }
                        });
                        _requireKongregateLoginDialog.MoveToTopmost();
                    }
                }
            } else if (hasAuthToken && !authenticated) {
                // Token present but not yet authenticated, so the splash stays up while the login
                // completes.
                ToggleSplashScreen(true);
            }
            else if(authenticated && _loginFlowDialog) {
                // Authenticated with a login dialog still open. The splash is hidden, but that
                // dialog is closed only on Kongregate; elsewhere it stays until its own handler
                // closes it.
                ToggleSplashScreen(false);
                if (Kongregate.hostedOnKongregate) {
                    _loginFlowDialog.Close();
                    _loginFlowDialog = null;
                }
            }
            else if (authenticated) {
                ToggleSplashScreen(false);
            }

            if (!_loggedLoadEvent)
            {
                _loggedLoadEvent = true;
                // The metric value is seconds since level load, rounded; for example, 12.6 s logs
                // 13.
                int timestamp = Mathf.RoundToInt(Time.timeSinceLevelLoad);
                MetricsManager.instance.LogUserMetric("UnityLoaded", timestamp, GetVendor());
            }
        } else {
            // GameSparks is not available yet, so the splash screen stays up.
            ToggleSplashScreen(true);
        }

        reconnectText.text = localPlayerDisconnected ? "Reconnecting" : string.Empty;

        // Everything below needs account data, so it runs only once the user has loaded.
        if (user.loaded) {
            // The coin Stat is created on the first refresh after load. Later refreshes only set
            // its value through GetComponentInChildren.
            if (coinsParent.childCount == 0) {
                Stat stat = Stat.AddStat(coinsParent, user.coins, "COINS", null, null, StatSize.SIZE_LARGE);
                stat.burstPrefab = GameEngine.instance.goldBurstParticle;
                stat.burstAudioClip = AudioManager.instance.clipCoins;
            }
            // An empty display name shows Login! instead, and admins get a trailing asterisk.
            userNameText.text = user.displayName != string.Empty ? user.displayName : "Login!";
            if (user.admin) {
                userNameText.text += "*";
            }

            coinsParent.GetComponentInChildren<Stat>().Set(null, user.coins);

            rivalsView.GetComponent<RivalsView>().scienceStat.gameObject.SetActive(false);
            cardsView.GetComponent<CardsView>().scienceStat.gameObject.SetActive(false);
            openCardPackView.GetComponent<OpenCardPackView>().totalScienceStat.gameObject.SetActive(false);
            shopView.GetComponent<ShopView>().coinStat.Set(null, user.coins);
            campaignsView.GetComponent<CampaignsView>().coinStat.Set(null, user.coins);
            empireView.GetComponent<EmpireView>().coinStat.Set(null, user.coins);

            // Gets whether the player has at least 100 coins, the same pack threshold used by
            // ShopView and CheckAndShowAllDialogs.
            cardPacksLowerLeft.RefreshUI(user.coins >= 100);
            cardPacksUpperRight.gameObject.SetActive(false);

            // The empire badge glows when any quest is complete, alliance requests are waiting, or
            // an alliance reward is available.
            if (user.HasACompleteQuest() || AllianceManager.instance.AreRequestsPresent() || AllianceManager.instance.IsRewardAvailable()) {
                empireButtonBadge.StartGlow();
            } else {
                empireButtonBadge.StopGlow();
            }

            AudioManager.instance.StartMusic();
        }
    }

    /// <summary>
    /// Shows or hides the splash and starts or stops its text animation. The stored handle keeps at
    /// most one animation running and lets hiding stop it.
    /// </summary>
    void ToggleSplashScreen(bool active) {
        splashScreen.gameObject.SetActive(active);
        if(_splashCoroutine == null && active)
        {
            _splashCoroutine = StartCoroutine(UpdateSplashScreenMessage());
        } else if (_splashCoroutine != null && !active)
        {
            StopCoroutine(_splashCoroutine);
            _splashCoroutine = null;
        }
    }

    /// <summary>
    /// Every half second, cycles the splash text Connecting → Connecting. → Connecting.. →
    /// Connecting... → Connecting. Any other text is left unchanged. The loop ends once the text
    /// object is missing or inactive.
    /// </summary>
    IEnumerator UpdateSplashScreenMessage()
    {
        while(true)
        {
            yield return new WaitForSeconds(0.5f);
            Text text = splashScreen.GetComponentInChildren<Text>();
            if (text == null || !text.gameObject.activeInHierarchy)
            {
                break;
            }
            switch (text.text)
            {
                case "Connecting":
                    text.text = "Connecting.";
                    break;
                case "Connecting.":
                    text.text = "Connecting..";
                    break;
                case "Connecting..":
                    text.text = "Connecting...";
                    break;
                case "Connecting...":
                    text.text = "Connecting";
                    break;
            }
        }
    }

    /// <summary>
    /// Refills quests first so the state key reflects new ones. The dialog opens only if that key
    /// differs from the last one QuestsView recorded, and onComplete is handed to it. Otherwise
    /// onComplete runs at once, if given.
    /// </summary>
    public void CheckAndShowQuestsDialog(System.Action onComplete) {
        QuestManager.instance.CheckAndRefillQuests(null);
        string currentQuestStateKey = QuestManager.instance.GetCurrentStateKey();
        if(QuestsView.lastSeenQuestsStateKey != currentQuestStateKey) {
            DialogManager.instance.ShowQuestsDialog(onComplete);
        } else if(onComplete != null) {
            onComplete();
        }
    }

    /// <summary>
    /// Shows at most one dialog per call, in priority order: custom emote setup, welcome, tutorial
    /// list, learn tip, buy-pack tip, chained tutorials, then quests. Each branch returns after
    /// opening its dialog. Some of these dialogs call back in when closed so the next one can
    /// appear.
    /// </summary>
    public void CheckAndShowAllDialogs(ShowDialogAfterAction afterAction) {

        if(gameCanvasVisible) { // don't try to show dialogs if the game canvas is visible. wait until they get to the main menu to avoid weird interactions w/ alert mode
            return;
        }

        // Any empty entry in customEmotes sends the player to create a custom emote before any
        // other dialog.
        if (instance.user.customEmotes != null && instance.user.customEmotes.IndexOf(string.Empty) != -1) {
            ShopCustomEmotePayload.CreateCustomEmote();
            return;
        }

        // New-user dialogs are considered only when the user is loaded, no tutorial is running,
        // and no new-user or tutorial dialog is open.
        if (user.loaded && !TutorialManager.instance.inTutorial && _newUserDialog == null && !DialogManager.instance.IsTutorialDialogShowing()) {

            // new user (existing user coming after welcome screen)
            bool hasTutorialToComplete = user.GetNextTutorialToComplete() != null;
            // True whenever the next tutorial is not the first in order, including when none
            // remain (null). A fresh user whose next tutorial is orderedTutorials[0] gives false.
            bool hasCompletedFirstTutorial = user.GetNextTutorialToComplete() != TutorialManager.instance.orderedTutorials[0];
            bool appropriateToShowNewUserDialog = afterAction != ShowDialogAfterAction.JustSkippedWelcomeScreen && !user.HasFlag("NoShowNewUserScreen");
            bool appropriateToShowLearnTip = !user.HasFlag("NoShowLearnTip");
            bool appropriateToShowBuyPackTip = !user.HasFlag("NoShowBuyPackTip");

            // A fresh user with the first tutorial still next gets the welcome dialog with
            // Tutorial and Rulebook buttons, handled by HandleIntroDialogSubmit.
            if (hasTutorialToComplete && !hasCompletedFirstTutorial && appropriateToShowNewUserDialog) {
                _newUserDialog = DialogManager.instance.Show("Welcome to Age of Rivals!", "A quick 2 player strategy card game.", "Tutorial", "Rulebook", null, true, HandleIntroDialogSubmit);
                return;
            } else if(hasTutorialToComplete && hasCompletedFirstTutorial && appropriateToShowNewUserDialog)
            {
                DialogManager.instance.ShowTutorialDialog();
                return;
            } else if(appropriateToShowLearnTip)
            {
                // The learn tip points an arrow at the Learn button. Okay sets NoShowLearnTip and,
                // once the flag is saved, re-runs this method so the next tip can appear. Closing
                // any other way only removes the arrow, so the tip returns next time.
                var arrow = FocusArrow.ShowArrowAt(learnButton, 0f, 20f, 120f);
                Dialog dialog = DialogManager.instance.Show(null, "You can always access the tutorials and rulebook from the Learn button on the Main Menu.", null, "Okay", null, null, null, false, (dlg) => {
                    _newUserDialog = null;
                    arrow.Remove();
                    if(dlg.button2Pressed && !instance.user.HasFlag("NoShowLearnTip")) {
                        GameSparksManager.instance.AddFlag("NoShowLearnTip", (success) => {
                            CheckAndShowAllDialogs(ShowDialogAfterAction.JustClosedANewUserDialog);
                        });
                    }
                });
                dialog.HideMask();
                _newUserDialog = dialog;
                return;
            } else if(appropriateToShowBuyPackTip && user.coins >= 100)
            {
                // The buy-pack tip is shown once: its flag is set as soon as the dialog opens,
                // whatever the player then chooses.
                Dialog dialog = AskAndBuyCardPack(true);
                if(!instance.user.HasFlag("NoShowBuyPackTip"))
                    GameSparksManager.instance.AddFlag("NoShowBuyPackTip");
                _newUserDialog = dialog;
                return;
            }
        }

        // exit if a dialog is already showing
        if (_newUserDialog != null) return;

        // is returning user after chaining tutorials
        if (afterAction == ShowDialogAfterAction.JustCompletedATutorialAndThereAreMore) {
            // After finishing a tutorial with more left, the tutorial list reopens instead of
            // quests. If a tutorial dialog is already showing, nothing more is shown.
            DialogManager.instance.ShowTutorialDialog();
            return;
        } else if (DialogManager.instance.IsTutorialDialogShowing()) {
            return;
        }
        // not a new user
        CheckAndShowQuestsDialog(null);
        // Quests are checked first, then a finished campaign game goes straight back to the
        // campaigns view.
        if (afterAction == ShowDialogAfterAction.JustCompletedCampaignGame) CampaignsView();
    }

    /// <summary>
    /// Tutorial opens the tutorial list and Rulebook toggles the reference sheet. Any other close
    /// sets NoShowNewUserScreen and re-runs the dialog chain as JustSkippedWelcomeScreen, so the
    /// welcome dialog is not repeated. Each choice is logged as a NewUserButton metric.
    /// </summary>
    void HandleIntroDialogSubmit(Dialog dlg) {
        // Cleared first, so the CheckAndShowAllDialogs call below is not blocked by this dialog.
        _newUserDialog = null;
        if (dlg.button1Pressed) {
            MetricsManager.instance.LogUserMetric("NewUserButton", 1, "Tutorial");
            ShowLearnDialog();
        } else if (dlg.button2Pressed) {
            MetricsManager.instance.LogUserMetric("NewUserButton", 1, "Rules");
            DialogManager.instance.ToggleReferenceSheet();
        } else {
            MetricsManager.instance.LogUserMetric("NewUserButton", 1, "Close");
            if (!instance.user.HasFlag("NoShowNewUserScreen"))
            {
                GameSparksManager.instance.AddFlag("NoShowNewUserScreen");
            }
            CheckAndShowAllDialogs(ShowDialogAfterAction.JustSkippedWelcomeScreen);
        }
    }

    // WEBGL VERSION
    public void OpenLinkJSPlugin(string url) {
        // Writes the given URL to the log and does nothing else.
        Debug.Log("OpenLinkJSPlugin called with URL: " + url);
    }

    /// <summary>
    /// Opens the tutorial video in the browser, then continues the new-user dialog chain as if a
    /// new-user dialog had just closed.
    /// </summary>
    public void LaunchTutorialVideo() {
        MetricsManager.instance.LogUserMetric("NewUserButton", 1, "Video");
        Application.OpenURL("https://www.youtube.com/watch?v=SmkTHEldkNQ&feature=youtu.be");
        CheckAndShowAllDialogs(ShowDialogAfterAction.JustClosedANewUserDialog);
    }

    #region Hacky Marketing hiyo

    /// <summary>
    /// Console command that shows the marketing dialog with its image, one at a time. The second
    /// button and the image are rewired to act on pointer down, which logs the click, closes the
    /// dialog and opens the page.
    /// </summary>
    [CommandHandler]
    public void ShowMarketingDialog() {
        if (_premiumMarketingDialog != null) return;

        var premiumMarketingImageGO = Instantiate(premiumMarketingImage);

        _premiumMarketingDialog = DialogManager.instance.Show("Age of Rivals on Steam", "Support Age of Rivals by voting for our Steam Greenlight?", "No, thank you", "Sure, I'll help", null, null, premiumMarketingImageGO, true, (Dialog dlg) => {
            if (dlg.button1Pressed) {
                MetricsManager.instance.LogUserMetric("PremiumMarketingDialog", 1, "No");
            }
            _premiumMarketingDialog = null;
        });

        if (_premiumMarketingDialog != null) {
            _premiumMarketingDialog.backgroundImage.rectTransform.sizeDelta = new Vector2(750, 550);

            AddGreenLightPointerDownHandlingToButton(_premiumMarketingDialog.button2, "Yes");
            Button buttonFromImage = premiumMarketingImageGO.GetComponent<Button>();
            if(buttonFromImage != null) {
                AddGreenLightPointerDownHandlingToButton(buttonFromImage, "ImageClick");
            }
        }
    }

    /// <summary>
    /// Replaces a button's click behavior with a pointer-down EventTrigger. Existing onClick
    /// listeners and trigger entries are discarded, and a PointerDownHandler is added if missing.
    /// The new entry logs eventSubcategory, closes the marketing dialog without submitting, and
    /// opens the page.
    /// </summary>
    protected void AddGreenLightPointerDownHandlingToButton(Button buttonToModify, string eventSubcategory) {

        buttonToModify.onClick.RemoveAllListeners();
        if (buttonToModify.gameObject.GetComponent<PointerDownHandler>() == null) {
            buttonToModify.gameObject.AddComponent<PointerDownHandler>();
        }

        var triggerFromImage = buttonToModify.GetComponent<EventTrigger>();
        if (triggerFromImage == null) {
            triggerFromImage = buttonToModify.gameObject.AddComponent<EventTrigger>();
        }
        // Replacing the whole trigger list means repeated calls on one button leave a single
        // entry, not several.
        triggerFromImage.triggers = new List<EventTrigger.Entry>();

        var entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((eventData) => {
            MetricsManager.instance.LogUserMetric("PremiumMarketingDialog", 1, eventSubcategory);
            if (_premiumMarketingDialog != null) {
                _premiumMarketingDialog.CloseWithoutSubmit();
                _premiumMarketingDialog = null;
            }
            OpenGreenlightPage();
        });

        triggerFromImage.triggers.Add(entry);
    }

    public void OpenGreenlightPage() {
        Application.OpenURL("http://steamcommunity.com/sharedfiles/filedetails/?id=839641752");
    }

    #endregion

    /// <summary>
    /// Acts only mid-game, outside pregame and postgame, with the game canvas visible. If the local
    /// player still has its network player and the game is not fake multiplayer, the loss is the
    /// opponent's. Otherwise, including every fake multiplayer game, the local side is marked
    /// disconnected and a rejoin is scheduled. Both UIs refresh in every case.
    /// </summary>
    public void OnNetworkPlayerDestroyed(NetworkPlayer networkPlayer) {
        if(GameEngine.instance && GameEngine.instance.state != StateEnum.STATE_POSTGAME && GameEngine.instance.state != StateEnum.STATE_PREGAME && gameCanvasVisible) {
            // show message
            if (GameEngine.instance.GetLocalPlayer() && GameEngine.instance.GetLocalPlayer().networkPlayer != null && !instance.isFakeMP) {
                // A remote loss counts only once: its network player must be gone, it must not
                // already be flagged, and the game must not be over.
                if(GameEngine.instance.GetRemotePlayer().networkPlayer == null && !remotePlayerDisconnected && !GameEngine.instance.gameOver) {
                    remotePlayerDisconnected = true;
                    MetricsManager.instance.LogUserGameMetric("OpponentDisconnected");
                    if (!RECONNECT) {
                        GameEngine.instance.GetRemotePlayer().HandleLeaveGame();
                    } else {
                        Debug.Log("remote player disconnected, start wait for reconnection");
                        // start waiting for connection
                        StartWaitingForReconnection();
                    }
                }
            } else {
                if (!localPlayerDisconnected) {
                    MetricsManager.instance.LogUserGameMetric("Disconnected");
                    localPlayerDisconnected = true;
                    if (RECONNECT) {
                        Debug.Log("local player disconnected, start wait for reconnection");
                        // The attempt count restarts on each new local disconnect. The first
                        // rejoin is scheduled 0.5 s later while the countdown runs alongside it.
                        reconnectAttempts = 0;
                        StartCoroutine(ReconnectAfter(0.5f));
                        // start waiting for connection
                        StartWaitingForReconnection();
                    } else {
                        // With reconnection off, the player goes straight back to the menu with an
                        // explanation.
                        HandleGameOver();
                        DialogManager.instance.Show("Lost Connection", "Lost connection to the server.  Please check your internet connection and try again.", "Okay", null, null, null, null, false, null);
                    }
                }
            }
        }
        RefreshUI();
        GameEngine.instance.RefreshUI();
    }

    // Call in the case where we're waiting for players to reconnect
    void StartWaitingForReconnection() {
        // A second disconnect during a wait joins the running countdown instead of starting
        // another.
        if (_waitingForReconnectionCoroutine == null) {
            _waitingForReconnectionCoroutine = StartCoroutine(WaitForReconnection());
        }
    }

    /// <summary>
    /// Counts down once per second while either side is flagged disconnected, updating the status
    /// message, and stops early if the opponent has left. Afterwards the side still disconnected
    /// loses: locally via HandleGameOver, remotely by making the opponent leave. Flags, handle and
    /// status message are then reset.
    /// </summary>
    IEnumerator WaitForReconnection() {
        // Example: the third wait in one game starts at 60 - 10 * 2 = 40 seconds.
        reconnectSecondsLeft = RECONNECT_SECONDS_TOTAL - 10 * totalReconnectAttemptsThisGame;
        if(reconnectSecondsLeft < 15) {
            reconnectSecondsLeft = 15;
        }
        totalReconnectAttemptsThisGame++;
        // OnPlayersReconnected clearing both flags ends this loop early. The outcome checks below
        // then find nothing to do.
        while (reconnectSecondsLeft > 0 && (remotePlayerDisconnected || localPlayerDisconnected)) {
            yield return new WaitForSeconds(1);
            //update status count
            reconnectSecondsLeft--;
            GameEngine.instance.UpdateNetworkStatusMessage();
            if(GameEngine.instance.GetRemotePlayer().leftGame) {
                break;
            }
        }
        // Cleared so a later local disconnect can schedule a fresh rejoin.
        reconnectInProgress = false;
        // still not reconnected player loses
        if (localPlayerDisconnected) {
            // if local player not reconnected, local player loses
            Debug.Log("Local player disconnected and ran out of time");
            //presumably lost connection! but wasn't necessarily too far into the game, so need to take them back to the main menu.
            HandleGameOver();
        } else if (remotePlayerDisconnected && !GameEngine.instance.GetRemotePlayer().leftGame) {
            // if remote player not reconnected, remote player loses
            Debug.Log("Remote player disconnected and ran out of time");
            // An opponent who already left is not also logged as timed out or made to leave a
            // second time.
            MetricsManager.instance.LogUserGameMetric("OpponentTimedout");
            GameEngine.instance.GetRemotePlayer().HandleLeaveGame();
        }

        // Cleared in every outcome, so connected reads true again and RefreshUI drops the
        // Reconnecting text.
        remotePlayerDisconnected = false;
        localPlayerDisconnected = false;
        _waitingForReconnectionCoroutine = null;
        GameEngine.instance.SetNetworkStatusMessage(null);
    }

    /// <summary>
    /// Console command that disconnects from Photon through the network manager.
    /// </summary>
    [CommandHandler]
    public void DisconnectLocalPlayer() {
        photonNetworkManager.Disconnect();
    }

    public void ShowLearnDialog() {
        DialogManager.instance.ShowTutorialDialog();
    }

    public void ShowSoloDialog() {
        DialogManager.instance.Show("Difficulty", null, "Normal", "Hard", null, true, HandleSoloDialogSubmit);
    }

    /// <summary>
    /// Normal maps to AI difficulty 0.5 and Hard to 1.0. Either choice goes through the loadout
    /// dialog before Solo starts. Closing without a button does nothing.
    /// </summary>
    public void HandleSoloDialogSubmit(Dialog dialog) {
        System.Action<float> handleDifficultyChosen = (difficulty) => {
            DialogManager.instance.ShowLoadoutDialog(() => { Solo(difficulty); });
        };
        if (dialog.button1Pressed) {
            handleDifficultyChosen(0.5f);
        }
        else if (dialog.button2Pressed) {
            handleDifficultyChosen(1.0f);
        }
    }

    /// <summary>
    /// vs Computer leads to the difficulty dialog rather than starting a game; the other two go
    /// through the loadout dialog first.
    /// </summary>
    public void ShowMPDialog() {
        DialogManager.instance.Show(null, null, "vs Anyone", "vs Friend", "vs Computer", true, HandleMPDialogSubmit);
    }

    public void HandleMPDialogSubmit(Dialog dialog) {
        if (dialog.button1Pressed) {
            DialogManager.instance.ShowLoadoutDialog(() => { PlayVsAnyone(); });
        } else if (dialog.button2Pressed) {
            DialogManager.instance.ShowLoadoutDialog(() => { PlayVsFriend(); });
        } else if(dialog.button3Pressed) {
            ShowSoloDialog();
        }
    }

    // called by button, so don't remove
    public void ToggleSettingsDialog() {
        settingsDialog.SetActive(!settingsDialog.activeSelf);
    }

    public void ToggleCast(bool active) {
    }

    /// <summary>
    /// Turns GameTouchHandler on or off separately for the phone and remote canvases. Game start
    /// and game over both pass false for each.
    /// </summary>
    public void EnableTouchHandler(bool phone, bool remote) {
        phoneCanvas.GetComponent<GameTouchHandler>().enabled = phone;
        remoteCanvas.GetComponent<GameTouchHandler>().enabled = remote;
    }

    // called by button, so don't remove
    public void TogglePhoneScreenAsMainCanvas(bool usePhoneScreen) {
        // true switches to the game: it hides the phone canvas and camera and enables the remote
        // camera, which is what gameCanvasVisible reads. The remote canvas is rescaled once its
        // shape matches the desired orientation. false restores the phone canvas and camera.
        if (usePhoneScreen) {
            phoneCanvas.gameObject.SetActive(false);
            phoneCamera.gameObject.SetActive(false);
            remoteCamera.GetComponent<Camera>().enabled = true;
            // The coroutine is hosted on the canvas's RandomScale component, so it stops if that
            // object is deactivated.
            remoteCanvas.GetComponent<RandomScale>().StartCoroutine(SetCanvasScale());
        } else {
            phoneCanvas.gameObject.SetActive(true);
            phoneCamera.gameObject.SetActive(true);
            remoteCamera.GetComponent<Camera>().enabled = false;
        }
    }

    /// <summary>
    /// Follows the remote camera's enabled state, so it changes only through
    /// TogglePhoneScreenAsMainCanvas.
    /// </summary>
    public bool gameCanvasVisible {
        get {
            return remoteCamera.GetComponent<Camera>().enabled;
        }
    }

    /// <summary>
    /// True when both net players carry an AIPlayer component, as after AIOnly.
    /// </summary>
    public bool aiOnlyGame {
        get {
            return GameEngine.instance.netPlayer0.GetComponent<AIPlayer>() != null && GameEngine.instance.netPlayer1.GetComponent<AIPlayer>() != null;
        }
    }

    /// <summary>
    /// Solo play against the computer. Fake multiplayer games also set isSolo but are excluded
    /// here.
    /// </summary>
    public bool isPvEGame {
        get {
            return isSolo && !isFakeMP;
        }
    }

    // called by photon network manager
    public void OnGameStarted() {
        // Switches from menu to game. Clearing attemptingToPlay makes RefreshUI close the waiting
        // dialog. It also shows the game canvas, disables touch on both canvases, and resets the
        // disconnect flags before the network manager's own start handling. The card views then
        // release their cards.
        attemptingToPlay = false;
        gameView.SetActive(true);
        mainMenuView.SetActive(false);
        SetScreenOrientation(ScreenOrientation.LandscapeLeft);
        ToggleCast(false);
        // default to phone UI
        TogglePhoneScreenAsMainCanvas(true);
        EnableTouchHandler(false, false);

        remotePlayerDisconnected = false;
        localPlayerDisconnected = false;

        photonNetworkManager.OnGameStarted();

        RefreshUI();

        cardsView.GetComponent<CardsView>().ReleaseCards();
        rivalsView.GetComponent<RivalsView>().ReleaseCards();
    }

    // called by remote device
    public void OnPlayersReconnected() {
        // reset to be safe
        if(!remotePlayerDisconnected && !localPlayerDisconnected) {
            return;
        }

        // Reached only when a disconnect was flagged. It logs which side came back, then clears
        // both flags, which ends WaitForReconnection's loop, and unpauses the game timer.
        if(remotePlayerDisconnected) {
            MetricsManager.instance.LogUserGameMetric("OpponentReconnected");
        }

        if(localPlayerDisconnected) {
            MetricsManager.instance.LogUserGameMetric("Reconnected");
        }

        remotePlayerDisconnected = false;
        localPlayerDisconnected = false;
        GameEngine.instance.RefreshUI();
        GameEngine.instance.UnpauseTimer();
    }

    /// <summary>
    /// Records the target so SetCanvasScale can wait for it, then asks the platform to rotate.
    /// </summary>
    void SetScreenOrientation(ScreenOrientation orientation) {
        _desiredScreenOrientation = orientation;
        Screen.orientation = orientation;
    }

    /// <summary>
    /// The width comparison skips the rescale on ticks where the screen has not changed.
    /// </summary>
    IEnumerator SetCanvasScaleIfNecessary() {
        for (int i = 0; i < 50; i++) {
            if (Screen.width != screenWidth) {
                screenWidth = Screen.width;
                remoteCanvas.GetComponent<RandomScale>().SetScale();
                phoneCanvas.GetComponent<RandomScale>().SetScale();
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Waits frame by frame while the remote canvas is the wrong shape for the desired orientation,
    /// then applies the scale once. Wrong means wider than tall for portrait, or taller than wide
    /// for landscape. Because &amp;&amp; binds tighter than ||, each orientation's test is
    /// evaluated as its own pair.
    /// </summary>
    IEnumerator SetCanvasScale() {
        while (_desiredScreenOrientation == ScreenOrientation.Portrait && remoteCanvas.GetComponent<Canvas>().pixelRect.height < remoteCanvas.GetComponent<Canvas>().pixelRect.width ||
            _desiredScreenOrientation == ScreenOrientation.LandscapeLeft && remoteCanvas.GetComponent<Canvas>().pixelRect.width < remoteCanvas.GetComponent<Canvas>().pixelRect.height) {
            yield return new WaitForEndOfFrame();
            Debug.Log(Screen.orientation + " " + _desiredScreenOrientation + " " + remoteCanvas.GetComponent<Canvas>().pixelRect.width + " " + remoteCanvas.GetComponent<Canvas>().pixelRect.height);
        }
        remoteCanvas.GetComponent<RandomScale>().SetScale();
    }

    // called by buttons, so don't delete
    public void SwitchActiveView(GameObject newActiveView) {
        // Activates only the given view among these seven and deactivates the rest. An object not
        // in the list leaves all seven hidden.
        GameObject[] views = { cardsView, rivalsView, mainMenuView, openCardPackView, shopView, campaignsView, empireView };
        foreach (GameObject view in views) {
            view.SetActive(view == newActiveView);
        }
    }

    // called by the about button in MainMenu, so don't delete this.
    public void EmpireView() {
        // ViewEmpire is logged only when arriving from another view; the empire data is loaded
        // each time.
        if(!empireView.gameObject.activeInHierarchy) {
            MetricsManager.instance.LogUserMetric("ViewEmpire", 1, null);
        }
        SwitchActiveView(empireView);
        empireView.GetComponent<EmpireView>().Load();
    }

    // called by buttons, so don't delete this.
    public void CardsView() {
        SwitchActiveView(cardsView);
        cardsView.GetComponent<CardsView>().Load();
        TutorialManager.instance.TriggerTutorial(TutorialTrigger.COLLECTION_TAB_CLICKED);
    }

    // called by buttons, so don't delete this.
    public void RivalsView() {
        SwitchActiveView(rivalsView);
        rivalsView.GetComponent<RivalsView>().Load();
    }

    // called by buttons, so don't delete this.
    public void OpenCardPackView() {
        SwitchActiveView(openCardPackView);
        openCardPackView.GetComponent<OpenCardPackView>().Load();
    }

    // called by buttons, so don't delete this.
    public void ShopView() {
        // Unopened packs take priority and open the pack view. Otherwise a player with at least
        // 100 coins is offered a purchase, and anyone else gets the cost explanation.
        if (instance.user.cardPacks > 0) {
            OpenCardPackView();
        }
        else if (user.coins >= 100) {
            AskAndBuyCardPack(false);
        } else {
            DialogManager.instance.Show("Not enough coins", "Card packs cost .K1. .\n\nEarn coins by playing games and completing missions.", "Okay", null, null, false, null);
        }
    }

    /// <summary>
    /// Okay starts the purchase of the first item in the card-pack shop list. firstTime only
    /// changes the wording. The dialog is returned so CheckAndShowAllDialogs can track it as
    /// _newUserDialog.
    /// </summary>
    public Dialog AskAndBuyCardPack(bool firstTime) {
        var dialog = DialogManager.instance.Show("Buy Card Pack", firstTime ? "You have enough coins to buy a card pack!\n\nCard packs cost .K1. ." : "Spend .K1. to buy a card pack?", "Okay", null, null, true, (dlg) => {
            if (dlg.button1Pressed) {
                MetagameManager.instance.StartShopItemPurchase(MetagameManager.instance.GetCardPackShopItems()[0]);
            }
        });

        return dialog;
    }

    // called by buttons, so don't delete this.
    public void CampaignsView() {
        // With campaigns disabled, shows a coming-soon notice and logs TournamentButtonClicked
        // instead of switching views.
        if(CampaignManager.ENABLED == false) {
            DialogManager.instance.Show("Coming soon", "Campaigns are coming soon. Leave feedback below if you have a specific feature request.", "Okay", null, null, null, null, false, null);
            MetricsManager.instance.LogUserMetric("TournamentButtonClicked");
        }
        else
        {
            SwitchActiveView(campaignsView);
            campaignsView.GetComponent<CampaignsView>().Load();
        }
    }

    // called by buttons, so don't delete this.
    public void MainMenu() {
        // Shows the main menu and refreshes. For a loaded user it also runs the dialog chain, plus
        // a version check at most once per 60 seconds of level time. Because Init calls this, it
        // runs at startup and after every game.
        SwitchActiveView(mainMenuView);
        RefreshUI();
        if (instance.user.loaded) {
            CheckAndShowAllDialogs(ShowDialogAfterAction.JustLoadedMainMenu);
            // Example: last check at 65 s, now 130 s gives 65 > 60, so the check runs and the
            // clock moves to 130.
            if(Time.timeSinceLevelLoad - timeSinceLastVersionCheck > 60.0f) {
                timeSinceLastVersionCheck = Time.timeSinceLevelLoad;
                GameSparksManager.instance.VersionCheck();
            }
        }
        TutorialManager.instance.TriggerTutorial(TutorialTrigger.PLAY_TAB_CLICKED);
    }

    // called by buttons, so don't delete this.
    public void HandleGameOver() {
        // Leaves the Photon game, restores the menu canvas, resets through Init, then restarts the
        // engine and metrics. The tutorial and campaign state are read before Init clears the
        // tutorial, and they choose the follow-up dialog.
        photonNetworkManager.LeaveGame();
        TogglePhoneScreenAsMainCanvas(false);
        EnableTouchHandler(false, false);
        // True when the game was a tutorial and at least one tutorial is still left to complete.
        bool finishedTutorial = TutorialManager.instance.inTutorial && instance.user.GetNextTutorialToComplete() != null;
        bool wasCampaignGame = GameEngine.instance.campaignLevel != null;
        Init();
        GameEngine.instance.Restart();
        MetricsManager.instance.Restart();
        RefreshUI();
        if (finishedTutorial) CheckAndShowAllDialogs(ShowDialogAfterAction.JustCompletedATutorialAndThereAreMore);
        else if (wasCampaignGame) CheckAndShowAllDialogs(ShowDialogAfterAction.JustCompletedCampaignGame);
    }

    /// <summary>
    /// Common setup for every offline game: marks it solo and pending, switches the network manager
    /// to offline, and stops any tutorial. Callers set their own state around it (campaignLevel,
    /// tutorial, isFakeMP) and add AI afterwards.
    /// </summary>
    public void SetupForSoloPlay() {
        isSolo = true;
        attemptingToPlay = true;
        photonNetworkManager.ConnectOffline();
        TutorialManager.instance.StopTutorial(); // tutorial is separate - start tutorial after calling this
    }

    public void Solo(float difficulty) {
        SetupForSoloPlay();
        // add AI
        GameEngine.instance.orderedPlayers[1].AddAI(difficulty);
        RefreshUI();
    }

    public void CampaignGame(CampaignLevel level) {
        GameEngine.instance.campaignLevel = level;
        SetupForSoloPlay();
        GameEngine.instance.orderedPlayers[1].AddAI(level.aiDifficulty);
        RefreshUI();
    }

    /// <summary>
    /// Plays offline against AI while presenting it as multiplayer. isFakeMP is set after
    /// SetupForSoloPlay, and NewUserAdjustor picks the difficulty.
    /// </summary>
    public void FakeMP() {
        SetupForSoloPlay();
        isFakeMP = true;
        float difficulty = newUserAdjustor.GetFakeMPDifficulty();
        GameEngine.instance.orderedPlayers[1].AddAI(difficulty);
        RefreshUI();
    }

    /// <summary>
    /// Order matters because SetupForSoloPlay stops any tutorial. The tutorial is set before that
    /// call and started only after it. The opponent plays at AI difficulty 1.
    /// </summary>
    public void StartTutorial(Tutorial tutorial) {
        Debug.Log("starting tutorial " + tutorial.name);
        TutorialManager.instance.SetCurrentTutorial(tutorial);
        SetupForSoloPlay();
        TutorialManager.instance.StartCurrentTutorial(); // start after calling above
        GameEngine.instance.orderedPlayers[1].AddAI(1);
        RefreshUI();
    }

    /// <summary>
    /// Console command that gives both seats AI at difficulty 1, producing a game with no human
    /// player.
    /// </summary>
    [CommandHandler]
    public void AIOnly() {
        SetupForSoloPlay();
        GameEngine.instance.GetPlayerByLocation(0).AddAI(1);
        GameEngine.instance.GetPlayerByLocation(1).AddAI(1);
        RefreshUI();
    }

    [CommandHandler]
    public void FromReplay() {
        // Console command that marks the game as a replay and starts offline without adding any
        // AI.
        fromReplay = true;
        SetupForSoloPlay();
        RefreshUI();
    }

    /// <summary>
    /// An empty private room name means public matchmaking.
    /// </summary>
    public void PlayVsAnyone() {
        photonNetworkManager.privateRoomName = string.Empty;
        PhotonPlay();
    }

    /// <summary>
    /// The password typed here becomes the private room name, so both friends must enter the same
    /// text.
    /// </summary>
    public void PlayVsFriend() {
        DialogManager.instance.Show("Private Game", "Type a password and tell your friend to use the same.", null, "Play", "Password", null, null, true, HandlePlayVsFriendSubmit);
    }

    /// <summary>
    /// Only Play starts the search; any other close abandons it.
    /// </summary>
    public void HandlePlayVsFriendSubmit(Dialog dialog) {
        if (dialog.button2Pressed) {
            photonNetworkManager.privateRoomName = dialog.input1.text;
            PhotonPlay();
        }
    }

    /// <summary>
    /// Switches Photon back online and starts matchmaking unless a request is already pending. A
    /// search starting with no current room name records its start time and logs StartNewGameSearch
    /// with game type and level ID.
    /// </summary>
    private void PhotonPlay() {
        TutorialManager.instance.StopTutorial(); // tutorial is separate - start tutorial after calling this
        // Set before the attemptingToPlay guard, so offline mode is turned off even on a repeated
        // request.
        PhotonNetwork.offlineMode = false;
        if (attemptingToPlay) {
            return;
        }
        attemptingToPlay = true;
        if (photonNetworkManager.roomName == string.Empty) {
            startNewGameSearchTime = GameEngine.instance.Now();
            int gameType = MetricsManager.instance.GetGameType();
            MetricsManager.instance.LogUserMetric("StartNewGameSearch", 1, gameType + string.Empty, MetricsManager.instance.GetGameLevelID());
        }
        photonNetworkManager.MPPlay();
        RefreshUI();
    }

    /// <summary>
    /// In fake multiplayer it only counts an attempt every seconds + 4 (4.5 s when called with 0.5)
    /// until the local flag clears. Otherwise it schedules one Photon rejoin after the delay. It
    /// does nothing if a rejoin is already in progress or the player is no longer disconnected.
    /// </summary>
    public IEnumerator ReconnectAfter(float seconds) {
        if (isFakeMP) {
            while(localPlayerDisconnected) {
                yield return new WaitForSeconds(seconds + 4);
                reconnectAttempts++;
                GameEngine.instance.RefreshUI();
            }
        }
        else if (!reconnectInProgress && localPlayerDisconnected) {
            reconnectInProgress = true;
            yield return new WaitForSeconds(seconds);
            Debug.Log("attempting reconnect");
            reconnectAttempts++;
            photonNetworkManager.Rejoin();
            GameEngine.instance.RefreshUI();
        }
        else {
            yield return new WaitForEndOfFrame();
        }
    }
    #region login and reg

    /// <summary>
    /// Allows only one login-flow dialog and returns if one exists. The first dialog offers
    /// Register or Login and replaces itself in _loginFlowDialog with the matching form. Register
    /// shows email, username and password fields; Login shows username and password. Both submit to
    /// HandleLoginOrRegisterSubmit.
    /// </summary>
    public void ShowLoginOrRegisterDialog(bool cancelable) {
        string message = string.Empty;
        if (_loginFlowDialog) {
            return;
        }
        settingsDialog.gameObject.SetActive(false);
        // Captured by the Register lambda below as the form's message text.
        message = "Enter the email associated with your Steam account.";
        _loginFlowDialog = DialogManager.instance.Show("Register or Login", "Register a new account or login to an existing account", "Register", "Login", null, cancelable,
            (Dialog dlg) => {
                if (dlg.button1Pressed) {
                    _loginFlowDialog = DialogManager.instance.ShowThreeInputDialog("Register", message, null, "Submit", "Email", "Username", "Password", null, cancelable, HandleLoginOrRegisterSubmit);
                    _loginFlowDialog.input1.contentType = InputField.ContentType.EmailAddress;
                    _loginFlowDialog.input1.characterValidation = InputField.CharacterValidation.EmailAddress;
                    _loginFlowDialog.input2.contentType = InputField.ContentType.Alphanumeric;
                    _loginFlowDialog.input3.contentType = InputField.ContentType.Password;
                    _loginFlowDialog.MoveToTopmost();
                }
                if (dlg.button2Pressed) {
                    _loginFlowDialog = DialogManager.instance.Show("Login", "Enter username and password", null, "Submit", "Username", "Password", null, cancelable, HandleLoginOrRegisterSubmit);
                    _loginFlowDialog.input1.contentType = InputField.ContentType.Alphanumeric;
                    _loginFlowDialog.input1.characterValidation = InputField.CharacterValidation.Alphanumeric;
                    _loginFlowDialog.input2.contentType = InputField.ContentType.Password;
                    _loginFlowDialog.MoveToTopmost();
                }
            }
        );
        _loginFlowDialog.MoveToTopmost();
    }

    /// <summary>
    /// On submit, resets through Init, then registers or logs in. Registration passes the username
    /// field twice with the password, and on success loads account details and saves the email.
    /// Login passes username and password. Each failure shows a dialog.
    /// </summary>
    public void HandleLoginOrRegisterSubmit(Dialog dialog) {
        if (dialog.button2Pressed) {
            Init();
            // The two-field login form has no active third input, which is how the two forms are
            // told apart.
            if (dialog.input3.isActiveAndEnabled) {
                // registering
                MetricsManager.instance.LogUserMetric("StartRegistration", Mathf.RoundToInt(Time.timeSinceLevelLoad), GetVendor());
                string userName = dialog.input2.text;
                GameSparksManager.instance.RegisterPlayer(userName, dialog.input3.text, dialog.input2.text, (bool regSuccess) => {
                    if (regSuccess) {
                        MetricsManager.instance.LogUserMetric("RegistrationSuccess", Mathf.RoundToInt(Time.timeSinceLevelLoad), GetVendor());
                        Debug.Log("MainMenuManager.cs RegisterPlayerSuccess calling RefreshAccountDetails");
                        GameSparksManager.instance.RefreshAccountDetails(null);
                        GameSparksManager.instance.SaveEmail(dialog.input1.text);
                    } else {
                        MetricsManager.instance.LogUserMetric("RegistrationFailure", Mathf.RoundToInt(Time.timeSinceLevelLoad), GetVendor());
                        // Closing this failure dialog calls RefreshUI, whose no-token branch opens
                        // a fresh login dialog because _loginFlowDialog has been cleared.
                        Dialog failureDialog = DialogManager.instance.Show("Failed Registration", "That username is already taken.  Please try again.", "Okay", null, null, null, null, false, (dlg) => {
                            // fixes not showing dialog
                            RefreshUI();
                        });
                        failureDialog.MoveToTopmost();
                        Debug.Log("Error registering player");
                    }
                });
            } else {
                // authenticating
                MetricsManager.instance.LogUserMetric("StartAuthentication", Mathf.RoundToInt(Time.timeSinceLevelLoad), GetVendor());
                GameSparksManager.instance.AuthenticatePlayer(dialog.input1.text, dialog.input2.text, (bool success) => {
                    if (!success) {
                        MetricsManager.instance.LogUserMetric("AuthenticationFailure", Mathf.RoundToInt(Time.timeSinceLevelLoad), GetVendor());
                        // display error
                        Dialog failureDialog = DialogManager.instance.Show("Failed Login", "That username or password is incorrect.  Please try again.", "Okay", null, null, null, null, false, (dlg) => {
                            // fixes not showing dialog
                            RefreshUI();
                        });
                        failureDialog.MoveToTopmost();
                    } else {
                        MetricsManager.instance.LogUserMetric("AuthenticationSuccess", Mathf.RoundToInt(Time.timeSinceLevelLoad), GetVendor());
                    }
                });
            }
        }
        // Cleared on every close, submitted or not, so a new login dialog can open later.
        _loginFlowDialog = null;
    }

    /// <summary>
    /// Console command for entering a Kongregate user id and auth token by hand; only one such
    /// dialog at a time.
    /// </summary>
    [CommandHandler]
    public void ShowKongregateLoginDialog() {

        if (_kongregateManualLoginDialog) {
            return;
        }
        settingsDialog.gameObject.SetActive(false);
        _kongregateManualLoginDialog = DialogManager.instance.Show("Kongregate Login", "Enter user id and auth token", null, "Submit", "UserID", "AuthToken", null, false, HandleKongregateLoginSubmit);
    }

    /// <summary>
    /// Submit passes both fields unchanged to HandleKongregateAuthentication.
    /// </summary>
    public void HandleKongregateLoginSubmit(Dialog dialog) {
        if (dialog.button2Pressed) {
            HandleKongregateAuthentication(dialog.input1.text, dialog.input2.text);
        }
        _kongregateManualLoginDialog = null;
    }

    /// <summary>
    /// Logs out of GameSparks, waits, then retries with the ids Kongregate reports. The counter is
    /// already incremented, so the first retry (counter 1) waits 0.5 s. Retries two to five wait 2,
    /// 3, 4 and 5 seconds.
    /// </summary>
    public IEnumerator RetryKongregateAuthentication() {
        Debug.Log("MainMenuManager.cs RetryKongregateAuthentication userID: " + Kongregate.userId + " numRetries: " + _numKongregateAuthRetriesSoFar);
        GameSparksManager.instance.Logout();
        // first retry is super quick, for users who have already logged into the server just not the client
        //   this is especially necessary for end to end tests to run smoothly
        float delay = _numKongregateAuthRetriesSoFar <= 1 ? 0.5f : _numKongregateAuthRetriesSoFar * 1;
        yield return new WaitForSeconds(delay);
        HandleKongregateAuthentication(Kongregate.userId, Kongregate.authToken);
    }

    /// <summary>
    /// Returns early while a previous request is outstanding or when either value is null.
    /// Otherwise resets through Init and authenticates with GameSparks. Failures retry through
    /// RetryKongregateAuthentication until the limit, then show a reload dialog. Success resets the
    /// counter, closes the failure and login prompts, submits the initialized stat, refreshes and
    /// loads the account if needed.
    /// </summary>
    public void HandleKongregateAuthentication(string userId, string authToken) {
        if (_waitingOnKongregateAuth) {
            Debug.Log("MainMenuManager.cs HandleKongregateAuthentication skipping because already waiting for previous auth");
            return;
        }
        if (userId != null && authToken != null) {
            Debug.Log("MainMenuManager.cs HandleKongregateAuthentication userID: " + userId);
            Init();
            Debug.Log("MainMenuManager.cs HandleKongregateAuthentication post Init");
            int timestamp = Mathf.RoundToInt(Time.timeSinceLevelLoad);
            MetricsManager.instance.LogUserMetric("StartAuthentication", timestamp, GetVendor());
            Debug.Log("MainMenuManager.cs HandleKongregateAuthentication Kong Init");
            _waitingOnKongregateAuth = true;
            GameSparksManager.instance.KongregateAuthenticatePlayer(userId, authToken, (bool success) => {
                // Cleared before the result is handled, so the retry path can call this method
                // again.
                _waitingOnKongregateAuth = false;
                if (!success) {
                    Debug.Log("MainMenuManager.cs HandleKongregateAuthentication failed.");
                    MetricsManager.instance.LogUserMetric("AuthenticationFailure", Mathf.RoundToInt(Time.timeSinceLevelLoad), GetVendor());
                    if (_numKongregateAuthRetriesSoFar < MAX_KONGREGATE_RETRIES) {
                        _numKongregateAuthRetriesSoFar++;
                        StartCoroutine(RetryKongregateAuthentication());
                    } else {
                        Debug.Log("MainMenuManager.cs HandleKongregateAuthentication failed, out of retries");
                        // Only one failure dialog is shown, however often this branch is reached.
                        if (_failedKongregateLoginDialog == null) {
                            _failedKongregateLoginDialog = DialogManager.instance.Show("Failed Kongregate Authentication", "Please reload the page to try again", null, null, null, null, null, false, (dlg) => {
                                // intentionally blank
                            });
                            _failedKongregateLoginDialog.MoveToTopmost();
                        }
                    }
                } else {
                    MetricsManager.instance.LogUserMetric("AuthenticationSuccess", Mathf.RoundToInt(Time.timeSinceLevelLoad), GetVendor());
                    _numKongregateAuthRetriesSoFar = 0;
                    if(_failedKongregateLoginDialog != null) {
                        _failedKongregateLoginDialog.Close();
                        _failedKongregateLoginDialog = null;
                    }
                    Kongregate.SubmitStat("initialized", 1);
                    if (_requireKongregateLoginDialog != null) {
                        _requireKongregateLoginDialog.Close();
                        _requireKongregateLoginDialog = null;
                    }
                    Debug.Log("MainMenuManager.cs HandleKongregateAuthentication success. displayName is: " + instance.user.userID);
                    RefreshUI();
                    if (Kongregate.items != null) {
                        for (int i = 0; i < Kongregate.items.Length; ++i) {
                            Debug.Log("MainMenuManager.cs Kongregate items[" + i + "] is: " + Kongregate.items[i]);
                        }
                    } else {
                        Debug.Log("MainMenuManager.cs Kongregate items is null");
                    }
                    // Account details are fetched only if they have not loaded already.
                    if (!instance.user.loaded) {
                        GameSparksManager.instance.RefreshAccountDetails(null);
                    }
                }
            });
        } else {
            Debug.Log("MainMenuManager.cs HandleKongregateAuthentication userID or authToken is null");
        }
    }

    #endregion

    #region Console login

    /// <summary>
    /// Console command that passes a username and password to GameSparksManager.LoginOrRegister.
    /// </summary>
    [CommandHandler]
    public void LoginConsole(string userName, string password) {
        GameSparksManager.instance.LoginOrRegister(userName, password);
    }

    #endregion

    #region MP connection dialog handling

    /// <summary>
    /// Reuses an open dialog by updating its message and Cancel visibility; otherwise creates one
    /// with a spinner. Cancel is forced off while Photon is connecting, disconnecting,
    /// authenticating, joining or leaving.
    /// </summary>
    public void ShowMPConnectionDialog(string message, bool showCancelButton) {

        // hide cancel button
        if (showCancelButton) {
            if (PhotonNetwork.connecting || PhotonNetwork.connectionState == ConnectionState.Disconnecting || PhotonNetwork.connectionState == ConnectionState.Connecting ||
                PhotonNetwork.connectionStateDetailed == ClientState.Authenticating || PhotonNetwork.connectionStateDetailed == ClientState.Joining || PhotonNetwork.connectionStateDetailed == ClientState.Leaving) {
                Debug.Log("not showing button because " + PhotonNetwork.connectionStateDetailed);
                showCancelButton = false;
            }
        }

        if (_mpFlowDialog != null) {
            _mpFlowDialog.contentText.text = message;
            _mpFlowDialog.button1.gameObject.SetActive(showCancelButton);
            _mpFlowDialog.button1.GetComponentInChildren<Text>().text = "Cancel";
            return;
        }
        var mpFlowSpinner = Instantiate(spinnerPrefab);
        mpFlowSpinner.GetComponent<Cursor>().active = true;
        _mpFlowDialog = DialogManager.instance.Show("Multiplayer", message, showCancelButton ? "Cancel" : null, null, null, null, mpFlowSpinner, false, HandleCancelMPSearch);
        _mpFlowDialog.button1.transform.parent.gameObject.SetActive(true);
    }

    /// <summary>
    /// Does nothing when no dialog is open, which lets RefreshUI call it freely.
    /// </summary>
    public void CloseMPConnectionDialog() {
        if (_mpFlowDialog) {
            _mpFlowDialog.Close();
            _mpFlowDialog = null;
        }
    }

    /// <summary>
    /// Runs as the dialog's callback, so the handle is cleared first. Cancel in a room with fewer
    /// than two players leaves that room; when connected but not in such a room, it disconnects.
    /// Both log the search time as CancelNewGameSearch. In other states attemptingToPlay stays set.
    /// </summary>
    public void HandleCancelMPSearch(Dialog dialog) {
        _mpFlowDialog = null;
        if (dialog.button1Pressed) {
            // leave
            if (PhotonNetwork.inRoom && PhotonNetwork.room.playerCount < 2) {
                attemptingToPlay = false;
                int gameType = MetricsManager.instance.GetGameType();
                MetricsManager.instance.LogUserMetric("CancelNewGameSearch", GameEngine.instance.MillisecondsSince(startNewGameSearchTime), gameType + string.Empty, MetricsManager.instance.GetGameLevelID());
                photonNetworkManager.LeaveGame();
            } else if (PhotonNetwork.connectedAndReady) {
                attemptingToPlay = false;
                int gameType = MetricsManager.instance.GetGameType();
                MetricsManager.instance.LogUserMetric("CancelNewGameSearch", GameEngine.instance.MillisecondsSince(startNewGameSearchTime), gameType + string.Empty, MetricsManager.instance.GetGameLevelID());
                photonNetworkManager.Disconnect();
            }
        }
    }

    /// <summary>
    /// Replaces any login-flow dialog with a Connecting... dialog, optionally with a Yes button to
    /// change user. RefreshUI later matches this title when closing it.
    /// </summary>
    public void ShowConnectingDialog(bool withChangeUser) {
        if (_loginFlowDialog) {
            _loginFlowDialog.Close();
        }
        if (withChangeUser)
        {
            _loginFlowDialog = DialogManager.instance.Show("Connecting...", "Change user?", "Yes", null, null, null, null, false, HandleChangeUserSubmit);
            _loginFlowDialog.MoveToTopmost();
        } else {
            _loginFlowDialog = DialogManager.instance.Show("Connecting...", "Please wait", null, null, null, null, null, false, null);
            _loginFlowDialog.MoveToTopmost();
        }
        _loginFlowDialog.HideMask();
    }

    /// <summary>
    /// Yes goes back to the Register or Login choice, without a cancel option.
    /// </summary>
    public void HandleChangeUserSubmit(Dialog dialog) {
        _loginFlowDialog = null;
        if (dialog.button1Pressed) {
            ShowLoginOrRegisterDialog(false);
        }
    }

    #endregion

    /// <summary>
    /// Only the exact string "true" counts as visible. When the tab becomes hidden during a search
    /// whose Cancel button is showing, it presses Cancel on that dialog and explains why.
    /// </summary>
    public void HandleTabVisibility(string visible) {
        browserTabActive = visible == "true";
        Debug.Log("tab visibility: " + browserTabActive);
        if (!browserTabActive && _mpFlowDialog != null && _mpFlowDialog.button1.gameObject.activeInHierarchy) {
            _mpFlowDialog.HandleButton1();
            DialogManager.instance.Show("Canceled", "Cannot connect while browser tab is inactive. You can switch windows but not tabs while searching for a game.", "Okay", null, null, null, null, false, null);
        }
    }

    /// <summary>
    /// Console command that marks the next incomplete tutorial as done; nothing happens once all
    /// are complete.
    /// </summary>
    [CommandHandler]
    public void CompleteNextTutorial() {
        if (instance.user.GetNextTutorialToComplete() != null) {
            GameSparksManager.instance.SetTutorialCompleted(instance.user.GetNextTutorialToComplete().id, (success) => { });
        }
    }

    /// <summary>
    /// Console command that opens the quests dialog and presses claim on the first QuestCard found
    /// in it.
    /// </summary>
    [CommandHandler]
    public void ClaimQuestCheat() {
        DialogManager.instance.ShowQuestsDialog(null);
        DialogManager.instance.GetQuestsDialog().GetComponentInChildren<QuestCard>().HandleClaimButton();
    }

    /// <summary>
    /// Console command that backdates the last quest and dismiss times by exactly one refill and
    /// one dismiss interval, then saves them with the current quests.
    /// </summary>
    [CommandHandler]
    public void ResetQuestTimers() {
        user.lastQuestTime = GameEngine.instance.UnixTimestamp() - MetagameManager.questRefillInterval;
        user.lastQuestDismissTime = GameEngine.instance.UnixTimestamp() - MetagameManager.questDismissInterval;
        QuestManager.instance.SaveCurrentQuests(null, user.lastQuestTime, user.lastQuestDismissTime);
    }
}
