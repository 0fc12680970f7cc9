// The scene: Unity would load it; here this class builds the objects it holds, in the order the code needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

/// <summary>
/// Each public Load method builds one scene the same way: it replaces _roots, creates root objects
/// inactive through Add, sets their fields and child objects, then calls Activate. Objects built
/// through Prefab are filled and activated by Prefab's own wrapper, not by Activate.
/// </summary>
public static class GameScene
{
	/// <summary>
	/// The roots of the scene being built: Add appends to it and Activate walks it. Objects made by
	/// Object, Child or Prefab are not in it, so they are filled and activated through their root
	/// or their prefab instead.
	/// </summary>
	static List<GameObject> _roots;
	// Inspector fields the scene leaves empty on purpose: the two-button dialog has no third button, the
	// three-button one no input fields; the reward display makes its own rival cards; a tutorial popup has no extra art.
	static readonly HashSet<string> _leftEmpty = new HashSet<string> { "Dialog.button3", "Dialog.input1", "Dialog.input2", "Dialog.input3",
		"ClaimableRewardUI.rivalCard1", "ClaimableRewardUI.rivalCard2", "TutorialScreen.extraPrefab" };

	/// <summary>
	/// Order matters here: later steps read fields set by earlier ones (MenuViews needs
	/// menu.campaignsView and menu.settingsDialog, TutorialObjects needs menu.gameView and dialogs,
	/// AllianceObjects needs dialogs.dialogsParent), and Activate turns the roots on in the order
	/// they were added.
	/// </summary>
	public static void Load()
	{
		// A fresh list, so Activate only touches roots added by this call.
		_roots = new List<GameObject>();

		Add<SpriteReferences>("SpriteReferences");
		// Data reads the text from the Data folder beside the application, so a missing file
		// throws here, before anything is activated.
		Add<WordFilter>("WordFilter").badwordsData = Data("badwords.txt");
		GameData gameData = Add<GameData>("GameData");
		gameData.cardData = Data("cards.tsv");
		gameData.rivalData = Data("rivals.tsv");
		ObjectPoolManager pools = Add<ObjectPoolManager>("ObjectPoolManager");
		// StatObject is passed as the builder itself: the pooled stat gets FillBlanks and is
		// activated by Prefab, unlike the stats a card builds into itself.
		pools.cardPrefab = Prefab("Card", CardObject);
		pools.statPrefab = Prefab("Stat", StatObject);
		pools.floatingTextPrefab = Prefab("FloatingText", () => {
			FloatingText text = Object<FloatingText>("FloatingText");
			text.text = Label(text.transform, "Text");
			return text.gameObject;
		});
		Add<AnimationManager2>("AnimationManager2");
		Add<FlyingIconManager>("FlyingIconManager");
		Add<FocusManager>("FocusManager");

		// The two canvases: the menus on the phone canvas, the game on the remote canvas, whose camera
		// being on means a game is on screen.
		Canvas phoneCanvas = Add<Canvas>("PhoneCanvas");
		Canvas remoteCanvas = Add<Canvas>("RemoteCanvas");
		// Both canvases get a RandomScale and a GameTouchHandler; the settings slider later
		// reaches the phone canvas's RandomScale by GetComponent, so it has to be added here.
		foreach (Canvas canvas in new[] { phoneCanvas, remoteCanvas }) {
			canvas.gameObject.AddComponent<RandomScale>();
			canvas.gameObject.AddComponent<GameTouchHandler>();
		}
		Camera remoteCamera = Add<Camera>("RemoteCamera");
		// Off at load, so by the rule above no game is on screen yet.
		remoteCamera.enabled = false;
		// A plain RectTransform under the remote canvas; the phase display, chests, texts, game
		// menu, both players and the tutorial anchors are all built under it.
		GameObject gameView = Child<RectTransform>(remoteCanvas.transform, "GameView").gameObject;

		GameEngine engine = Add<GameEngine>("GameEngine");
		engine.phaseIndicatorPrefab = Prefab("PhaseIndicator", () => {
			CardPhaseIndicator indicator = Object<CardPhaseIndicator>("PhaseIndicator");
			indicator.phaseText = Label(indicator.transform, "Text");
			return indicator.gameObject;
		});
		engine.phaseDisplay = Child<PhaseDisplay>(gameView.transform, "PhaseDisplay");
		// The list has to exist before the loop adds to it: FillBlanks, which would give an empty
		// list, only runs when Activate is called.
		engine.phaseDisplay.texts = new List<Text>();
		// Texts go in in this order, so index 0 is Build and 4 is Restore; each is a Text named
		// Text under an Image named after its phase, showing the phase's name.
		foreach (string phase in new[] { "Build", "Conquer", "War", "Score", "Restore" })
			engine.phaseDisplay.texts.Add(Label(Child<Image>(engine.phaseDisplay.transform, phase).transform, "Text", phase));
		engine.conquestChests = Child<ConquestChests>(gameView.transform, "ConquestChests");
		engine.turnsText = Label(gameView.transform, "Turns");
		engine.statusText = Label(gameView.transform, "Status");
		engine.networkStatusText = Label(gameView.transform, "NetworkStatus");
		// Builds the menu button and the hidden pause dialog under the game view; see GameMenu.
		GameMenu(engine, gameView.transform);
		// Players 0 and 1 go into orderedPlayers in location order, named Player0 and Player1;
		// only location 0 gets keyboard keys.
		for (int location = 0; location < 2; location++)
			engine.orderedPlayers.Add(PlayerObject(gameView.transform, location));

		MainMenuManager menu = Add<MainMenuManager>("MainMenuManager");
		// The Photon manager shares the MainMenuManager's object, so it is filled and activated
		// with that root.
		menu.gameObject.AddComponent<PhotonNetworkManager>();
		menu.phoneCanvas = phoneCanvas.gameObject;
		menu.remoteCanvas = remoteCanvas.gameObject;
		menu.remoteCamera = remoteCamera.gameObject;
		menu.gameView = gameView;
		menu.splashScreen = Child<Image>(phoneCanvas.transform, "SplashScreen");
		// The splash's label shows Connecting from the start; it is not kept in any field.
		Label(menu.splashScreen.transform, "Text", "Connecting");
		menu.mainMenuView = Child<RectTransform>(phoneCanvas.transform, "MainMenuView").gameObject;
		MainMenuButtons(menu);
		// The user name and the coins sit on the remote canvas, not on the phone canvas with the
		// other menu parts.
		menu.userNameText = Label(remoteCanvas.transform, "UserName");
		menu.coinsParent = Child<RectTransform>(remoteCanvas.transform, "Coins");
		menu.cardPacksUpperRight = Child<CardPack>(menu.mainMenuView.transform, "CardPacksUpperRight");
		menu.cardPacksLowerLeft = Child<CardPack>(menu.mainMenuView.transform, "CardPacksLowerLeft");
		menu.shopButtonBadge = Child<GlowBadge>(menu.mainMenuView.transform, "ShopBadge");
		menu.empireButtonBadge = Child<GlowBadge>(menu.mainMenuView.transform, "EmpireBadge");
		// Each view gets its stat through SceneStat, which builds the stat outside Prefab and
		// parents it under the view, so Activate fills it as part of this root.
		CardsView cardsView = Child<CardsView>(phoneCanvas.transform, "CardsView");
		cardsView.scienceStat = SceneStat(cardsView.transform, "Science");
		menu.cardsView = cardsView.gameObject;
		RivalsView rivalsView = Child<RivalsView>(phoneCanvas.transform, "RivalsView");
		rivalsView.scienceStat = SceneStat(rivalsView.transform, "Science");
		menu.rivalsView = rivalsView.gameObject;
		OpenCardPackView openCardPackView = Child<OpenCardPackView>(phoneCanvas.transform, "OpenCardPackView");
		openCardPackView.totalScienceStat = SceneStat(openCardPackView.transform, "TotalScience");
		menu.openCardPackView = openCardPackView.gameObject;
		ShopView shopView = Child<ShopView>(phoneCanvas.transform, "ShopView");
		shopView.coinStat = SceneStat(shopView.transform, "Coins");
		menu.shopView = shopView.gameObject;
		EmpireView empireView = Child<EmpireView>(phoneCanvas.transform, "EmpireView");
		empireView.coinStat = SceneStat(empireView.transform, "Coins");
		menu.empireView = empireView.gameObject;
		CampaignsView campaignsView = Child<CampaignsView>(phoneCanvas.transform, "CampaignsView");
		campaignsView.coinStat = SceneStat(campaignsView.transform, "Coins");
		// CampaignsObjects sets the view's parts and buy buttons before menu.campaignsView is set;
		// MenuViews then reads menu.campaignsView for its back button.
		CampaignsObjects(campaignsView);
		menu.campaignsView = campaignsView.gameObject;
		menu.settingsDialog = Child<SettingsUI>(phoneCanvas.transform, "SettingsDialog").gameObject;
		// Has to come after menu.campaignsView and menu.settingsDialog are set: MenuViews reads
		// both, and either left null would throw there.
		MenuViews(menu, shopView, openCardPackView, cardsView, rivalsView, empireView);
		// The spinner prefab's root is a Cursor.
		menu.spinnerPrefab = Prefab("Spinner", () => Object<Cursor>("Spinner").gameObject);
		menu.emoticonManager = Add<EmoticonManager>("EmoticonManager");
		menu.emoticonManager.emotePanel = Child<RectTransform>(remoteCanvas.transform, "EmotePanel").gameObject;
		menu.emoticonManager.emoteButtonPrefab = Prefab("EmoteButton", () => {
			Button button = Object<Button>("EmoteButton");
			// The button's label is a Text on its own object, not a child.
			button.gameObject.AddComponent<Text>();
			return button.gameObject;
		});
		// A said line over the sender (the campaign rivals' scripted lines too): its text and the sender's rival card.
		menu.emoticonManager.emotePrefab = Prefab("Emote", () => {
			EmoteUI emote = Object<EmoteUI>("Emote");
			emote.text = Label(emote.transform, "Text");
			emote.rivalCardPrefab = Prefab("RivalCard", RivalCardObject);
			return emote.gameObject;
		});

		DialogManager dialogs = Add<DialogManager>("DialogManager");
		// Two dialog parents on the phone canvas and one on the remote canvas, for dialogs shown
		// during a game.
		dialogs.dialogsParent = Child<RectTransform>(phoneCanvas.transform, "Dialogs");
		dialogs.topmostDialogsParent = Child<RectTransform>(phoneCanvas.transform, "TopmostDialogs");
		dialogs.gameDialogsParent = Child<RectTransform>(remoteCanvas.transform, "GameDialogs");
		// Both dialog prefabs come from DialogObject; the flag picks two buttons with input fields
		// or three buttons without them.
		dialogs.dialogPrefab = Prefab("Dialog", () => DialogObject(false));
		dialogs.dialog3Prefab = Prefab("Dialog3", () => DialogObject(true));
		dialogs.gameStatsDialogPrefab = Prefab("GameStatsDialog", GameStatsDialogObject);
		dialogs.loadoutDialogPrefab = Prefab("LoadoutDialog", LoadoutDialogObject);
		dialogs.questsDialogPrefab = Prefab("QuestsDialog", () => {
			QuestsDialog questsDialog = Object<QuestsDialog>("QuestsDialog");
			questsDialog.questsViewPrefab = Prefab("QuestsView", QuestsViewObject);
			Button(questsDialog.transform, "CloseButton", "Close").onClick.AddListener(questsDialog.Close);
			return questsDialog.gameObject;
		});

		// Needs dialogs, menu.gameView and menu.mainMenuView set above: it writes the tutorial
		// dialog and rulebook prefabs into dialogs and hangs tutorial anchors under the two views.
		TutorialObjects(Add<TutorialManager>("TutorialManager"), dialogs, menu);
		Add<QuestManager>("QuestManager");
		Add<CampaignManager>("CampaignManager");
		// After DialogManager because the alliance dialogs share dialogs.dialogsParent.
		AllianceObjects(Add<AllianceManager>("AllianceManager"), empireView, dialogs);
		MetagameManager metagame = Add<MetagameManager>("MetagameManager");
		metagame.rivalCardPrefab = Prefab("RivalCard", RivalCardObject);
		metagame.gameRewardSelectorPrefab = Prefab("GameRewardSelector", GameRewardSelectorObject);
		Add<DeckManager>("DeckManager");
		Add<UserStatsManager>("UserStatsManager");
		Add<MetricsManager>("MetricsManager");
		Add<Amplitude>("Amplitude");
		Add<Kongregate>("Kongregate");
		// Missing music is one silent clip, as missing art is a blank sprite.
		Add<AudioManager>("AudioManager").directlyIncludedMusic.Add(new AudioClip { length = 3600 });
		Add<GameSparksManager>("GameSparksManager");
		Add<ExceptionLogger>("ExceptionLogger");
		Add<UnityEngine.EventSystems.EventSystem>("EventSystem");
		// The frame-rate overlay is a debug aid the scene keeps switched off.
		_roots.Remove(Add<FPSDisplay>("FPSDisplay").gameObject);

		// A networked object, as every PUN-instantiated one is.
		Prefabs.Register("NetworkPlayer", Prefab("NetworkPlayer", () => Object<PhotonView>("NetworkPlayer").gameObject.AddComponent<NetworkPlayer>().gameObject));
		// The game's animation queue is work the frames still have to do, unless a tutorial paused it.
		PlayerLoop.RegisterSystem("AnimationQueue", null, () => AnimationManager2.instance && !AnimationManager2.instance.paused && AnimationManager2.instance.rootPendingActions.Count > 0, null);
		// In a game the players' numbers carry their icons' names in words, as the cards' faces do: the stand-in draws no sprites.
		PlayerLoop.RegisterSystem("PlayerNumbers", () => {
			// The bool test on engine uses Unity's overloaded check, so a destroyed engine counts
			// as missing too; before a game starts nothing is written.
			if (!engine || engine.state == StateEnum.STATE_PREGAME) return;
			// For each player the VP, gold and income stats get their words; a title is written
			// and the stat refreshed only when it differs, so a pass with nothing changed
			// refreshes nothing, and a missing stat is skipped.
			foreach (Player p in engine.orderedPlayers)
				foreach ((Stat stat, string word) in new[] { (p.vp, " VP"), (p.gold, " gold"), (p.resourcePool.GetIncomeStat(), " income") })
					if (stat && stat.counter.title != word) { stat.counter.title = word; stat.RefreshUI(); }
		}, null, null);
		// Fills every root's blank fields, then activates the roots; see Activate.
		Activate();
	}

	// The metagame simulator's own scene: the game data and the metagame tables it reads; it runs from its Awake.
	public static void LoadSimulator()
	{
		_roots = new List<GameObject>();
		// The same card and rival tables as the full scene, without any UI.
		GameData gameData = Add<GameData>("GameData");
		gameData.cardData = Data("cards.tsv");
		gameData.rivalData = Data("rivals.tsv");
		Add<MetagameManager>("MetagameManager");
		// The simulator writes under Application.dataPath/Database, a folder of the project it expects to be there.
		Directory.CreateDirectory(Path.Combine(Application.dataPath, "Database"));
		// Added after the folder exists; it runs once Activate below turns its root on.
		Add<MetagameSimulator>("MetagameSimulator");
		Activate();
	}

	// The status monitor's own scene: the Photon counts and five columns of recent events.
	public static void LoadStatusMonitor()
	{
		_roots = new List<GameObject>();
		GameStatus status = Add<GameStatus>("GameStatus");
		status.statusText = Label(status.transform, "Status");
		status.eventsGrid = Child<HorizontalLayoutGroup>(status.transform, "Events");
		// Five labels, Column0 to Column4, under the Events row in that order.
		for (int column = 0; column < 5; column++)
			Label(status.eventsGrid.transform, "Column" + column);
		Activate();
	}

	/// <summary>
	/// Two passes: every root is filled before any is turned on, so a component that reaches into
	/// another root when it wakes finds that root's blank fields already filled. Roots activate in
	/// the order Add put them in.
	/// </summary>
	static void Activate()
	{
		foreach (GameObject root in _roots)
			FillBlanks(root);
		foreach (GameObject root in _roots)
			root.SetActive(true);
	}

	// The main menu's buttons to the views of the menus and the settings.
	static void MainMenuButtons(MainMenuManager menu)
	{
		// Only the Play and Learn buttons are kept on the menu; the rest are wired and left.
		Transform mainMenu = menu.mainMenuView.transform;
		Wired(mainMenu, "ShopButton", "Shop", menu.ShopView);
		Wired(mainMenu, "EmpireButton", "Empire", menu.EmpireView);
		Wired(mainMenu, "CardsButton", "Cards", menu.CardsView);
		Wired(mainMenu, "RivalsButton", "Rivals", menu.RivalsView);
		Wired(mainMenu, "CampaignsButton", "Campaigns", menu.CampaignsView);
		Wired(mainMenu, "SettingsButton", "Settings", menu.ToggleSettingsDialog);
		menu.playButton = Wired(mainMenu, "PlayButton", "Play", menu.ShowMPDialog).gameObject;
		menu.learnButton = Wired(mainMenu, "LearnButton", "Learn", menu.ShowLearnDialog).gameObject;
	}

	// The menu views' parts (shop, card packs, cards, rivals, empire, settings) and their buttons as the Inspector wired them.
	static void MenuViews(MainMenuManager menu, ShopView shop, OpenCardPackView packs, CardsView cards, RivalsView rivals, EmpireView empire)
	{
		// One Back button to the main menu on five views; the campaigns view goes in as its
		// transform since menu.campaignsView holds a GameObject. The card pack view gets its own
		// Back button below, with its own handler.
		foreach (Component view in new Component[] { shop, cards, rivals, empire, menu.campaignsView.transform })
			Wired(view.transform, "BackButton", "Back", menu.MainMenu);

		// Built first because the rivals view reuses this same prefab object below.
		shop.filterButtonPrefab = Prefab("FilterButton", FilterButtonObject);
		// The shop card's root is its own Button and label Text; a click calls HandleButton.
		shop.shopCardPrefab = Prefab("ShopCard", () => {
			ShopCard card = Object<ShopCard>("ShopCard");
			card.gameObject.AddComponent<Button>().onClick.AddListener(card.HandleButton);
			card.label = card.gameObject.AddComponent<Text>();
			return card.gameObject;
		});

		// The card pack view: Open while packs are held, else Store (the shop's pages); Done once every card is turned.
		packs.cardPackText = Label(packs.transform, "CardPacks");
		packs.statusTextObject = Label(packs.transform, "Status").gameObject;
		packs.openCardPackButton = Wired(packs.transform, "OpenCardPackButton", "Open Pack", packs.OpenCardPack).gameObject;
		// Store switches the menu to the shop view, then loads the shop.
		packs.storeButton = Wired(packs.transform, "StoreButton", "Store", () => { menu.SwitchActiveView(shop.gameObject); shop.Load(); }).gameObject;
		packs.doneButton = Wired(packs.transform, "DoneButton", "Done", packs.OnDoneButtonClicked).gameObject;
		packs.backButton = Wired(packs.transform, "BackButton", "Back", packs.OnBackButtonClicked).gameObject;
		packs.targetLocationObjects = new List<GameObject>();
		// One target per card in a pack, named Target0 upward; the count is read from
		// MetagameManager.cardsPerCardPack at the moment this loop runs.
		for (int i = 0; i < MetagameManager.cardsPerCardPack; i++)
			packs.targetLocationObjects.Add(Child<RectTransform>(packs.transform, "Target" + i).gameObject);

		rivals.filterButtonPrefab = shop.filterButtonPrefab;
		rivals.pinnedCardsParent = Child<RectTransform>(rivals.transform, "PinnedCards");
		rivals.lockedSlotsParent = Child<RectTransform>(rivals.transform, "LockedSlots");
		rivals.lockedSlotPrefab = Prefab("LockedRivalSlot", () => {
			LockedRivalSlot slot = Object<LockedRivalSlot>("LockedRivalSlot");
			slot.description = Label(slot.transform, "Description");
			// The slot's CardEffects holds its Unlock Early button, which calls the slot's
			// HandleCraftClick.
			slot.gameObject.AddComponent<CardEffects>().craftButton = Wired(slot.transform, "CraftButton", "Unlock Early", slot.HandleCraftClick).gameObject;
			return slot.gameObject;
		});
		rivals.lockedRivalCardHolder = Prefab("LockedRivalCardHolder", () => {
			// A holder with no parent, set inactive while built; Prefab's wrapper then calls
			// FillBlanks and SetActive(true) on whatever the builder returns.
			GameObject holder = Child<RectTransform>(null, "LockedRivalCardHolder").gameObject;
			holder.SetActive(false);
			Child<RectTransform>(holder.transform, "Card");
			Label(holder.transform, "LockedText");
			return holder;
		});

		empire.questsViewPrefab = Prefab("QuestsView", QuestsViewObject);
		empire.statsViewPrefab = Prefab("StatsView", () => {
			StatsView stats = Object<StatsView>("StatsView");
			// Empty label: nothing here sets the claim button's text.
			stats.claimButton = Wired(stats.transform, "ClaimButton", "", stats.HandleClaimButton);
			return stats.gameObject;
		});

		// Settings: music, sound effects, quit, close, and the UI scale slider, which scales the menus' canvas.
		SettingsUI settings = menu.settingsDialog.GetComponent<SettingsUI>();
		settings.musicButton = Wired(settings.transform, "MusicButton", "", settings.ToggleMusic);
		settings.soundEffectsButton = Wired(settings.transform, "SoundEffectsButton", "", settings.ToggleSoundEffects);
		settings.quitGameButton = Wired(settings.transform, "QuitButton", "Quit", settings.QuitGame);
		Wired(settings.transform, "CloseButton", "Close", menu.ToggleSettingsDialog);
		// Range 0.5 to 1.5, starting at 0.8; the listener ignores the new value and calls
		// OnSliderChange on the phone canvas's RandomScale, added in Load.
		Slider scale = Child<Slider>(settings.transform, "UIScale");
		scale.minValue = 0.5f;
		scale.maxValue = 1.5f;
		scale.value = 0.8f;
		scale.onValueChanged.AddListener(v => menu.phoneCanvas.GetComponent<RandomScale>().OnSliderChange());
		// The menu's slider list, holding just this one slider.
		menu.scaleSliders = new List<Slider> { scale };
	}

	// A card's back image (a card pack's cards until clicked; a rival's guaranteed card in a game).
	static void CardBack(CardEffects effects)
	{
		// The back is a Text reading Card back, kept as the cardBack object and hidden until
		// shown.
		effects.cardBack = Label(effects.transform, "CardBack", "Card back").gameObject;
		effects.cardBack.SetActive(false);
	}

	/// <summary>
	/// A filter button's root: a FilterButton with its Text and a Button whose click calls
	/// HandleClick. The shop, rivals, campaigns and rulebook use it as is; the loadout dialog adds
	/// a RivalFace to it.
	/// </summary>
	static GameObject FilterButtonObject()
	{
		FilterButton filterButton = Object<FilterButton>("FilterButton");
		filterButton.text = filterButton.gameObject.AddComponent<Text>();
		filterButton.gameObject.AddComponent<Button>().onClick.AddListener(filterButton.HandleClick);
		return filterButton.gameObject;
	}

	/// <summary>
	/// Builds a labelled button and adds onClick as a listener, returning the button so callers can
	/// keep it or its object.
	/// </summary>
	static Button Wired(Transform parent, string name, string label, UnityEngine.Events.UnityAction onClick)
	{
		Button button = Button(parent, name, label);
		button.onClick.AddListener(onClick);
		return button;
	}

	static Player PlayerObject(Transform gameView, int location)
	{
		Player player = Child<Player>(gameView, "Player" + location);
		// The current draw pool starts as the original one, and that pool points back at this
		// player.
		player.originalDrawPool = player.currentDrawPool = Child<DrawPool>(player.transform, "DrawPool");
		player.currentDrawPool.originalPlayer = player;
		player.district = Child<District>(player.transform, "District");
		player.district.player = player;
		// The district's children are its cards, in slot order.
		player.district.combatCards = Child<RectTransform>(player.transform, "CombatCards");
		player.resourcePool = Child<ResourcePool>(player.transform, "ResourcePool");
		player.cursor = Child<Cursor>(player.transform, "Cursor");
		player.rivalFaceImage = Child<Image>(player.transform, "RivalFace");
		player.rivalFaceImage.gameObject.AddComponent<RivalFace>();
		player.rivalCardPrefab = Prefab("RivalCard", RivalCardObject);
		player.emoteButton = Button(player.transform, "EmoteButton", "Emote").gameObject;
		// The local player's keys (README): the four draft cards as a 2x2 block, reset, trash.
		PlayerKeyboardMapping keys = player.gameObject.AddComponent<PlayerKeyboardMapping>();
		// Only player 0 gets keys; player 1's mapping keeps its fields' default values.
		if (location == 0) {
			keys.topLeft = KeyCode.Q;
			keys.topRight = KeyCode.W;
			keys.botLeft = KeyCode.A;
			keys.botRight = KeyCode.S;
			keys.reset = KeyCode.R;
			keys.trash = KeyCode.X;
		}
		return player;
	}

	// The empire view's alliance panel and the alliance dialogs; ALLIANCES_ENABLED=1 sets the Inspector switch.
	static void AllianceObjects(AllianceManager alliances, EmpireView empireView, DialogManager dialogs)
	{
		// Only the exact string 1 turns alliances on; unset, empty or any other value leaves them
		// off.
		alliances.alliancesEnabled = Environment.GetEnvironmentVariable("ALLIANCES_ENABLED") == "1";
		alliances.allianceViewParent = Child<RectTransform>(empireView.transform, "AllianceViewParent");
		// The phone canvas's Dialogs object, set on DialogManager before this method is called.
		alliances.dialogParent = dialogs.dialogsParent.gameObject;
		alliances.allianceViewComingSoonPrefab = Prefab("AllianceViewComingSoon", () => {
			AllianceView view = Object<AllianceView>("AllianceViewComingSoon");
			Label(view.transform, "ComingSoon", "Alliances: coming soon");
			return view.gameObject;
		});
		alliances.allianceViewPrefab = Prefab("AllianceView", () => {
			AllianceView view = Object<AllianceView>("AllianceView");
			Transform t = view.transform;
			view.allianceName = Label(t, "Name");
			view.allianceDescription = Label(t, "Description");
			view.noAllianceText = Label(t, "NoAlliance", "You are not in an alliance.").gameObject;
			view.allianceHeaders = Label(t, "Headers", "Member / Won today").gameObject;
			view.allianceMembersHolder = Child<RectTransform>(t, "Members").gameObject;
			view.joinAllianceButton = Wired(t, "JoinAllianceButton", "Join Alliance", view.AllianceViewJoin).gameObject;
			view.allianceEditButton = Wired(t, "EditButton", "Edit", view.AllianceViewEdit).gameObject;
			view.inviteAllianceButton = Wired(t, "InviteButton", "Invite", view.AllianceViewInvite).gameObject;
			view.collectRewardAllianceButton = Wired(t, "CollectRewardButton", "Collect Reward", view.AllianceViewCollectReward).gameObject;
			view.allianceRequestButton = Wired(t, "RequestsButton", "Requests", view.AllianceViewRequests).gameObject;
			view.leaveAllianceButton = Wired(t, "LeaveAllianceButton", "Leave Alliance", view.AllianceViewLeave).gameObject;
			return view.gameObject;
		});
		alliances.allianceMemberPrefab = Prefab("AllianceMember", () => {
			AllianceMemberView row = Object<AllianceMemberView>("AllianceMember");
			row.memberNameText = Label(row.transform, "Name");
			row.collectedText = Label(row.transform, "Collected");
			row.coinRewardStat = SceneStat(row.transform, "CoinReward");
			row.acceptRequestButton = Wired(row.transform, "AcceptButton", "Accept", row.AcceptRequest).gameObject;
			row.dismissRequestButton = Wired(row.transform, "DismissButton", "Dismiss", row.DismissRequest).gameObject;
			row.removeFromAllianceButton = Wired(row.transform, "RemoveButton", "Remove", row.RemoveMember).gameObject;
			return row.gameObject;
		});
		alliances.allianceDocViewPrefab = Prefab("AllianceDocViewItem", () => {
			AllianceDocViewItem item = Object<AllianceDocViewItem>("AllianceDocViewItem");
			item.allianceName = Label(item.transform, "Name");
			item.allianceDescription = Label(item.transform, "Description");
			item.allianceNumMembers = Label(item.transform, "NumMembers");
			// The action button's label is the Text the button carries on its own object, so
			// GetComponent finds it; a StaticTooltipShower goes on the same object.
			GameObject action = Wired(item.transform, "ActionButton", "", item.JoinOrRequestAlliance).gameObject;
			action.AddComponent<StaticTooltipShower>();
			item.actionButtonText = action.GetComponent<Text>();
			item.removeInviteButton = Wired(item.transform, "RemoveInviteButton", "Remove Invite", item.RemoveInvite).gameObject;
			return item.gameObject;
		});
		alliances.joinAllianceDialogPrefab = Prefab("JoinAllianceDialog", () => {
			JoinAllianceDialog dialog = Object<JoinAllianceDialog>("JoinAllianceDialog");
			Transform t = dialog.transform;
			dialog.allianceInviteTitle = Label(t, "InviteTitle");
			dialog.noInvitesText = Label(t, "NoInvites");
			dialog.allianceInviteHeaders = Label(t, "InviteHeaders", "Alliance / Members").gameObject;
			dialog.allianceInviteHolder = Child<RectTransform>(t, "Invites").gameObject;
			dialog.availableAlliancesTitle = Label(t, "AvailableTitle");
			dialog.noAlliancesText = Label(t, "NoAlliances");
			dialog.availableAlliancesHeaders = Label(t, "AvailableHeaders", "Alliance / Members").gameObject;
			dialog.availableAlliancesHolder = Child<RectTransform>(t, "Available").gameObject;
			dialog.createAllianceButton = Wired(t, "CreateAllianceButton", "Create Alliance", dialog.JoinAllianceDialogCreateAlliance).gameObject;
			Wired(t, "CloseButton", "Close", dialog.Close);
			return dialog.gameObject;
		});
		alliances.allianceMembersDialogPrefab = Prefab("AllianceMembersDialog", () => {
			AllianceMembersDialog dialog = Object<AllianceMembersDialog>("AllianceMembersDialog");
			Transform t = dialog.transform;
			dialog.allianceTitle = Label(t, "Title");
			dialog.allianceHeaders = Label(t, "Headers", "Member / Won yesterday").gameObject;
			dialog.rewardHeaderText = Label(t, "RewardHeader", "Reward");
			dialog.allianceMembersHolder = Child<RectTransform>(t, "Members").gameObject;
			dialog.wonYesterdayText = Label(t, "WonYesterday");
			dialog.rewardStatusText = Label(t, "RewardStatus");
			dialog.collectRewardButton = Wired(t, "CollectButton", "Collect", dialog.CollectReward).gameObject;
			Wired(t, "CloseButton", "Close", dialog.Close);
			return dialog.gameObject;
		});
	}

	// The in-game menu: its button opens the pause dialog, whose Leave Game forfeits.
	static void GameMenu(GameEngine engine, Transform gameView)
	{
		// The menu button toggles the pause dialog, which starts hidden.
		engine.menuButton = Wired(gameView, "MenuButton", "Menu", engine.TogglePauseDialog).gameObject;
		engine.pauseDialog = Child<RectTransform>(gameView, "PauseDialog").gameObject;
		engine.pauseDialog.SetActive(false);
		// The dialog is open when this is clicked, so the toggle closes it before LeaveGame runs.
		Wired(engine.pauseDialog.transform, "LeaveButton", "Leave Game", () => { engine.TogglePauseDialog(); engine.LeaveGame(); });
		Wired(engine.pauseDialog.transform, "ResumeButton", "Resume", engine.TogglePauseDialog);
	}

	// Before a game: a button per rival in a scrolled list, the chosen rival's pinned cards and locked slots, the cards per type.
	static GameObject LoadoutDialogObject()
	{
		LoadoutDialog loadout = Object<LoadoutDialog>("LoadoutDialog");
		Transform t = loadout.transform;
		ScrollRect list = Child<ScrollRect>(t, "RivalList");
		// One RectTransform is both the scroll content and the parent for rival buttons, so the
		// buttons scroll with the list.
		loadout.filterButtonsParent = list.content = Child<RectTransform>(list.transform, "Rivals");
		// A rival button is a filter button with a RivalFace on its root.
		loadout.filterButtonPrefab = Prefab("RivalButton", () => {
			GameObject button = FilterButtonObject();
			button.AddComponent<RivalFace>();
			return button;
		});
		loadout.scrollbar = Child<GameScrollbar>(t, "Scrollbar");
		loadout.descriptionText = Label(t, "Description");
		Label(t, "PinnedTitle", "Guaranteed Cards");
		loadout.pinnedCardsParent = Child<RectTransform>(t, "PinnedCards");
		loadout.lockedSlotsParent = Child<RectTransform>(t, "LockedSlots");
		loadout.lockedSlotPrefab = Prefab("LoadoutLockedSlot", () => {
			LockedRivalSlot slot = Object<LockedRivalSlot>("LockedSlot");
			Label(slot.transform, "Title", "Locked slot");
			slot.description = Label(slot.transform, "Description");
			return slot.gameObject;
		});
		loadout.statsDescriptionText = Label(t, "StatsDescription", "Your cards by type");
		loadout.statsParent = Child<RectTransform>(t, "Stats");
		loadout.labelsParent = Child<RectTransform>(t, "Labels");
		// A label kept as the template that label copies are made from.
		loadout.textToDuplicateForLabels = Label(t, "LabelTemplate").gameObject;
		Wired(t, "PlayButton", "Play", loadout.HandlePlayButton);
		Wired(t, "EditButton", "Edit", loadout.HandleEditButton);
		Wired(t, "CancelButton", "Cancel", loadout.HandleCancelButton);
		return loadout.gameObject;
	}

	// After a game: both players' names, a row per stat, and the button that goes on to the rewards.
	static GameObject GameStatsDialogObject()
	{
		GameStatsDialog dialog = Object<GameStatsDialog>("GameStatsDialog");
		Transform t = dialog.transform;
		dialog.titleText = Label(t, "Title");
		dialog.contentText = Label(t, "Content");
		dialog.contentText.gameObject.AddComponent<IconInText>();
		dialog.player0Text = Label(t, "Player0");
		dialog.player1Text = Label(t, "Player1");
		dialog.rowParent = Child<RectTransform>(t, "Rows");
		dialog.rowPrefab = Prefab("GameStatRow", () => {
			GameStatRow row = Object<GameStatRow>("GameStatRow");
			row.labelText = Label(row.transform, "Label");
			// Value0 and Value1 line up with the Player0 and Player1 labels.
			row.valueTexts = new List<Text> { Label(row.transform, "Value0"), Label(row.transform, "Value1") };
			return row.gameObject;
		});
		// The back button's label starts empty; its Text is the one on the button's own object.
		dialog.buttonText = Wired(t, "BackButton", "", dialog.HandleBackButton).GetComponent<Text>();
		return dialog.gameObject;
	}

	// "Choose Reward!": three chests (art, coins, open button) and the coin shower, always active, that the dialog stops.
	static GameObject GameRewardSelectorObject()
	{
		GameRewardSelector selector = Object<GameRewardSelector>("GameRewardSelector");
		// Three chests named Chest0 to Chest2; GameRewardSelector.Load finds them by
		// GetComponentsInChildren and gives each its coins and onOpened handler.
		for (int i = 0; i < 3; i++) {
			Chest chest = Child<Chest>(selector.transform, "Chest" + i);
			Child<Image>(chest.transform, "Image");
			chest.coinsText = Label(chest.transform, "Coins");
			chest.openButton = Button(chest.transform, "OpenButton", "Open");
		}
		selector.coinShower = Child<ParticleSystem>(selector.transform, "CoinShower");
		return selector.gameObject;
	}

	static GameObject DialogObject(bool threeButtons)
	{
		Dialog dialog = Object<Dialog>(threeButtons ? "Dialog3" : "Dialog");
		Transform root = dialog.transform;
		dialog.titleText = Label(root, "Title");
		dialog.contentText = Label(root, "Content");
		dialog.contentText.gameObject.AddComponent<IconInText>();
		// Only the two-button dialog gets input fields; the three-button one keeps them null, and
		// _leftEmpty stops FillBlanks filling them, as it does the two-button dialog's button3.
		if (!threeButtons) {
			dialog.input1 = Input(root, "Input1");
			dialog.input2 = Input(root, "Input2");
			dialog.input3 = Input(root, "Input3");
		}
		// The card slot is the transform of a LayoutElement child.
		dialog.cardParent = Child<LayoutElement>(root, "CardParent").transform;
		Transform buttons = Child<RectTransform>(root, "Buttons");
		dialog.button1 = Button(buttons, "Button1");
		dialog.button2 = Button(buttons, "Button2");
		dialog.button1.onClick.AddListener(dialog.HandleButton1);
		dialog.button2.onClick.AddListener(dialog.HandleButton2);
		if (threeButtons) {
			dialog.button3 = Button(buttons, "Button3");
			dialog.button3.onClick.AddListener(dialog.HandleButton3);
		}
		dialog.closeButton = Button(root, "CloseButton", "Close");
		dialog.closeButton.onClick.AddListener(dialog.Close);
		dialog.backgroundImage = Child<Image>(root, "Background");
		dialog.backgroundImage.gameObject.AddComponent<VerticalLayoutGroup>();
		// Tab moves between the input fields, Return submits (HandleEnter does nothing where there is a third button).
		InputFieldKeyboardHandler keys = dialog.gameObject.AddComponent<InputFieldKeyboardHandler>();
		// For the three-button dialog this list holds three nulls, since its inputs are never set.
		keys.selectables = new List<Selectable> { dialog.input1, dialog.input2, dialog.input3 };
		// Made here because the listener is added at once, and FillBlanks only runs after the
		// builder returns.
		keys.enterEvent = new UnityEngine.Events.UnityEvent();
		keys.enterEvent.AddListener(dialog.HandleEnter);
		return dialog.gameObject;
	}

	// The campaigns view: campaign filters, a card and slot text per part, the part's level cards, the unlock buttons.
	static void CampaignsObjects(CampaignsView view)
	{
		Transform t = view.transform;
		view.description = Label(t, "Description");
		view.filterButtonsParent = Child<HorizontalLayoutGroup>(t, "FilterButtons").transform;
		view.filterButtonPrefab = Prefab("FilterButton", FilterButtonObject);
		view.partCardsParent = Child<HorizontalLayoutGroup>(t, "PartCards").transform;
		view.slotGlow = Child<Image>(t, "SlotGlow");
		view.slotDescriptionsParent = Child<HorizontalLayoutGroup>(t, "SlotDescriptions").transform;
		// A slot description is a bare Text root.
		view.slotDescriptionPrefab = Prefab("SlotDescription", () => Object<Text>("SlotDescription").gameObject);
		view.selectedPartTitle = Label(t, "SelectedPartTitle");
		view.selectedPartDescription = Label(t, "SelectedPartDescription");
		view.allCardsGrid = Child<GridLayoutGroup>(t, "AllCards");
		// A level card: title, special rule with icons, a reward display with its own rival card
		// prefab, and Play and Claim buttons, Play also carrying a tooltip.
		view.campaignCardPrefab = Prefab("CampaignLevelCard", () => {
			CampaignLevelCard card = Object<CampaignLevelCard>("CampaignLevelCard");
			card.titleText = Label(card.transform, "Title");
			card.specialRuleText = Label(card.transform, "SpecialRule");
			card.specialRuleText.gameObject.AddComponent<IconInText>();
			card.rewardUI = Child<ClaimableRewardUI>(card.transform, "Reward");
			card.rewardUI.rivalCardPrefab = Prefab("RivalCard", RivalCardObject);
			card.playButton = Wired(card.transform, "PlayButton", "Play", card.HandlePlayButton);
			card.playButton.gameObject.AddComponent<StaticTooltipShower>();
			card.claimButton = Wired(card.transform, "ClaimButton", "Claim", card.HandleClaimButton);
			return card.gameObject;
		});
		view.cantPlayYetText = Label(t, "CantPlayYet");
		view.blueBox = Child<RectTransform>(t, "BlueBox").gameObject;
		// Each buy parent is itself the button (its label a Text on it); its child 0 holds the price.
		view.buyBundleParent = BuyButton(view.blueBox.transform, "BuyBundle", "Unlock All Parts", view.HandleBuyBundle);
		// The kreds and coins buttons start with empty labels, with the or text between them; the
		// bundle button sits in the blue box.
		view.buyPartKredsParent = BuyButton(t, "BuyPartKreds", "", view.HandleBuyPartWithKreds);
		view.orText = Label(t, "Or", "or");
		view.buyPartCoinsParent = BuyButton(t, "BuyPartCoins", "", view.HandleBuyPartWithCoins);
		view.infoText = Label(t, "Info");
	}

	/// <summary>
	/// Price is the first child made under the button, so it is child 0, because the label is a
	/// Text on the button itself, not a child. The button's transform is returned as the buy
	/// parent.
	/// </summary>
	static Transform BuyButton(Transform parent, string name, string label, UnityEngine.Events.UnityAction action)
	{
		Button button = Wired(parent, name, label, action);
		Child<RectTransform>(button.transform, "Price");
		return button.transform;
	}

	// The tutorial's popup, its anchors (one per TutorialLocationEnum, named after it), the tutorial dialog and the rulebook.
	static void TutorialObjects(TutorialManager tutorials, DialogManager dialogs, MainMenuManager menu)
	{
		tutorials.tutorialScreenPrefab = Prefab("TutorialScreen", () => {
			TutorialScreen screen = Object<TutorialScreen>("TutorialScreen");
			screen.titleText = Label(screen.transform, "Title");
			screen.contentText = Label(screen.transform, "Content");
			screen.contentText.gameObject.AddComponent<IconInText>();
			screen.doneButton = Wired(screen.transform, "DoneButton", "Next", screen.OnClick);
			// Return dismisses a step that waits for a tap too; Show switches the handler off for the other steps.
			InputFieldKeyboardHandler keys = screen.gameObject.AddComponent<InputFieldKeyboardHandler>();
			keys.selectables = new List<Selectable> { screen.doneButton };
			// As in DialogObject, the event is created here because the listener is added before
			// FillBlanks runs.
			keys.enterEvent = new UnityEngine.Events.UnityEvent();
			keys.enterEvent.AddListener(screen.OnClick);
			return screen.gameObject;
		});
		// Created before the loop fills it, since FillBlanks runs only at Activate.
		tutorials.locations = new List<TutorialLocation>();
		Transform anchors = Child<RectTransform>(menu.gameView.transform, "TutorialLocations");
		// One location per enum value, named by its ToString; MENU_LOWER_LEFT hangs under the main
		// menu view, every other one under the TutorialLocations anchor in the game view.
		foreach (TutorialLocationEnum where in Enum.GetValues(typeof(TutorialLocationEnum))) {
			TutorialLocation location = Child<TutorialLocation>(where == TutorialLocationEnum.MENU_LOWER_LEFT ? menu.mainMenuView.transform : anchors, where.ToString());
			location.location = where;
			tutorials.locations.Add(location);
		}
		dialogs.tutorialDialogPrefab = Prefab("TutorialDialog", () => {
			TutorialDialog dialog = Object<TutorialDialog>("TutorialDialog");
			Label(dialog.transform, "Title", "Tutorials");
			// A tutorial button: a FilterButton root with its Text and a Button.
			dialog.buttonPrefab = Prefab("TutorialButton", () => {
				FilterButton button = Object<FilterButton>("TutorialButton");
				button.text = button.gameObject.AddComponent<Text>();
				button.gameObject.AddComponent<Button>();
				return button.gameObject;
			});
			dialog.buttonContainer = Child<VerticalLayoutGroup>(dialog.transform, "Buttons").transform;
			dialog.videoTutorialButton = Wired(dialog.transform, "VideoButton", "Video", dialog.HandleVideoButtonClick).gameObject;
			dialog.rulesheetTutorialButton = Wired(dialog.transform, "RulesheetButton", "Rulebook", dialog.HandleRulesheetButtonClick).gameObject;
			dialog.closeButton = Wired(dialog.transform, "CloseButton", "Close", dialog.HandleCloseButtonClick).gameObject;
			return dialog.gameObject;
		});
		// Registers the rulebook prefab; the call after it builds one more sheet outside Prefab.
		dialogs.referenceSheetPrefab = Prefab("ReferenceSheet", ReferenceSheetObject);
		// Unity constructs a prefab's components as it loads the scene, so ReferenceSheet2.instance (TutorialWar.Setup
		// reads its combatReference) is the prefab's own until a sheet is opened.
		ReferenceSheetObject();
	}

	// The rulebook: one page per child of contentParent, named as its metric label; a filter button per page shows it.
	static GameObject ReferenceSheetObject()
	{
		ReferenceSheet2 sheet = Object<ReferenceSheet2>("ReferenceSheet");
		Transform t = sheet.transform;
		Label(t, "Title", "Rulebook");
		sheet.filterButtonPrefab = Prefab("FilterButton", FilterButtonObject);
		sheet.filterButtonsParent = Child<HorizontalLayoutGroup>(t, "FilterButtons").transform;
		sheet.contentParent = Child<RectTransform>(t, "Pages");
		// Must exist before the first Page call, which adds to it.
		sheet.iconInTexts = new List<IconInText>();
		// The Overview page's rows, plus a Card child that becomes the sheet's cardParent.
		sheet.cardParent = Child<RectTransform>(Page(sheet, "Overview", "The most points  .v .  after 4 rounds wins.",
			"Each round: Build, Conquer, War, Score, Restore."), "Card");
		sheet.buyingReference = Page(sheet, "Buying", "Each turn buy one of 4 cards for its gold  .g .  cost; then the choices swap.",
			"Resources you have discount a card. A red frame: your opponent has it and you don't, and gets  .g1.  .",
			"A card you cannot afford can be wasted for  .g3.  . Income  .i .  comes each round.").gameObject;
		Page(sheet, "Conquer", "Each Attack  .a .  card attacks. More attackers conquer the best city; a tie goes to the highest attacker.");
		// The War tutorial shows copies of these rows, whose icons nothing places: plain words.
		sheet.combatReference = Page(sheet, "War", "Both sides send their Attack over as Damage.",
			"A card hit by Damage loses that much Armor; with Armor left it survives, damaged.",
			"With no Armor left it is Knocked Out and scores nothing; excess Damage goes away.",
			"Armor less than half the Damage: half the Damage splits off to be assigned again.").gameObject;
		Page(sheet, "Scoring", "Culture  .c .  of surviving cards scores points. Then one Knocked Out card is Ruined, the rest restored.",
			"At the end, every  .g2.  left scores  .v1.  .");
		// The Abilities page has no rows; its text is a separate Text child that is not added to
		// iconInTexts.
		sheet.abilitiesText = Label(Page(sheet, "Abilities"), "Text");
		// The Rivals page holds two rival card slots and the science section under its row.
		Transform rivals = Page(sheet, "Rivals", "You play as a Rival; the cards pinned in its slots come up as Guaranteed Cards.");
		sheet.rivalCardPrefab = Prefab("RivalCard", RivalCardObject);
		sheet.rivalCardParent1 = Child<RectTransform>(rivals, "RivalCard1");
		sheet.rivalCardParent2 = Child<RectTransform>(rivals, "RivalCard2");
		sheet.scienceSection = Child<RectTransform>(rivals, "Science");
		Wired(t, "BackButton", "Back", sheet.HandleBackButton);
		return sheet.gameObject;
	}

	/// <summary>
	/// Adds a page under contentParent, so pages keep the order of the calls: Overview, Buying,
	/// Conquer, War, Scoring, Abilities, Rivals. Each row is a Text named Row with an IconInText,
	/// which also goes into sheet.iconInTexts.
	/// </summary>
	static Transform Page(ReferenceSheet2 sheet, string name, params string[] rows)
	{
		Transform page = Child<VerticalLayoutGroup>(sheet.contentParent, name).transform;
		foreach (string row in rows)
			sheet.iconInTexts.Add(Label(page, "Row", row).gameObject.AddComponent<IconInText>());
		return page;
	}

	static GameObject QuestsViewObject()
	{
		// Shared by the quests dialog and the empire view: each quest card has Claim and Dismiss
		// buttons and a reward display.
		QuestsView questsView = Object<QuestsView>("QuestsView");
		questsView.questCardPrefab = Prefab("QuestCard", () => {
			QuestCard questCard = Object<QuestCard>("QuestCard");
			questCard.claimButton = Button(questCard.transform, "ClaimButton", "Claim");
			questCard.claimButton.onClick.AddListener(questCard.HandleClaimButton);
			questCard.dismissButton = Button(questCard.transform, "DismissButton", "Dismiss");
			questCard.dismissButton.onClick.AddListener(questCard.HandleDismissButton);
			questCard.rewardUI = Child<ClaimableRewardUI>(questCard.transform, "Reward");
			questCard.rewardUI.rivalCardPrefab = Prefab("RivalCard", RivalCardObject);
			return questCard.gameObject;
		});
		return questsView.gameObject;
	}

	static GameObject CardObject()
	{
		Card card = Object<Card>("Card");
		// The card's back goes on a CardEffects on the card root.
		CardBack(card.gameObject.AddComponent<CardEffects>());
		card.gameObject.AddComponent<Button>();
		card.nameText = Label(card.transform, "Name");
		card.specialText = Label(card.transform, "Special");
		card.specialText.gameObject.AddComponent<IconInText>();
		// StatObject returns inactive roots; the loop below parents each under the card and turns
		// it on, so the card prefab's FillBlanks reaches them as children.
		card.attStat = StatObject().GetComponent<Stat>();
		card.culStat = StatObject().GetComponent<Stat>();
		card.durStat = StatObject().GetComponent<Stat>();
		card.costStat = StatObject().GetComponent<Stat>();
		card.typeStat = StatObject().GetComponent<Stat>();
		// The face numbers carry their icons' names in words: the stand-in draws no sprites.
		string[] icons = { " attack", " culture", " armor", " gold", "" };
		Stat[] stats = { card.attStat, card.culStat, card.durStat, card.costStat, card.typeStat };
		for (int i = 0; i < stats.Length; i++) {
			stats[i].counter.title = icons[i];
			stats[i].transform.SetParent(card.transform, false);
			stats[i].gameObject.SetActive(true);
		}
		return card.gameObject;
	}

	static GameObject StatObject()
	{
		// An inactive root whose Counter shows its number through a child Text; the caller parents
		// and activates it, or Prefab does.
		Stat stat = Object<Stat>("Stat");
		stat.bgImage = stat.gameObject.AddComponent<Image>();
		stat.counter = stat.gameObject.AddComponent<Counter>();
		stat.counter.counterText = Label(stat.transform, "Text");
		return stat.gameObject;
	}

	/// <summary>
	/// A stat outside Prefab, renamed, parented and turned on here. Its blanks are filled by
	/// whoever fills its parent: the scene root at Activate, or a prefab root's FillBlanks.
	/// </summary>
	static Stat SceneStat(Transform parent, string name)
	{
		GameObject stat = StatObject();
		stat.name = name;
		stat.transform.SetParent(parent, false);
		stat.SetActive(true);
		return stat.GetComponent<Stat>();
	}

	static GameObject RivalCardObject()
	{
		// A rival card: a card back on a CardEffects, and a Button.
		RivalCard rivalCard = Object<RivalCard>("RivalCard");
		CardBack(rivalCard.gameObject.AddComponent<CardEffects>());
		rivalCard.gameObject.AddComponent<Button>();
		return rivalCard.gameObject;
	}

	// A prefab's root: a new object carrying T, inactive until Prefab has set its fields.
	static T Object<T>(string name) where T : Component
	{
		// Inactive from the start, so nothing on it runs while its fields are still being set.
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	// A root object, inactive until the whole scene is built, as Unity sets every field before the first Awake.
	static T Add<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		// Only Add records roots for Activate.
		_roots.Add(go);
		return go.AddComponent<T>();
	}

	public static TextAsset Data(string fileName)
	{
		// Reads the file under the Data folder beside AppContext.BaseDirectory; File.ReadAllText
		// throws if it is missing.
		return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", fileName)));
	}

	public static T Child<T>(Transform parent, string name) where T : Component
	{
		// Always a new object, even if the parent already has a child with this name; a null
		// parent leaves it at the root.
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		// If the new object already carries a T, that one is returned rather than a second being
		// added.
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	public static Text Label(Transform parent, string name, string text = "")
	{
		Text label = Child<Text>(parent, name);
		label.text = text;
		return label;
	}

	public static Button Button(Transform parent, string name, string label = "")
	{
		Button button = Child<Button>(parent, name);
		// The label is a Text on the button's own object, which is why callers find it with
		// GetComponent<Text>.
		button.gameObject.AddComponent<Text>().text = label;
		return button;
	}

	public static InputField Input(Transform parent, string name)
	{
		InputField input = Child<InputField>(parent, name);
		// Its placeholder is an empty Text child.
		input.placeholder = Label(input.transform, "Placeholder");
		return input;
	}

	public static GameObject Prefab(string name, Func<GameObject> build)
	{
		// The built object gets FillBlanks before activation, so fields the builder set stay as
		// set and only the rest are filled; anything the builder itself uses, such as a list it
		// adds to, must be created there.
		return Prefabs.Create(name, () => {
			GameObject go = build();
			FillBlanks(go);
			go.SetActive(true);
			return go;
		});
	}

	// What Unity's serialization gives an Inspector field that nothing wired: a blank object of its type,
	// empty lists and arrays, and new instances of [Serializable] classes.
	public static void FillBlanks(GameObject go)
	{
		// Inactive children are included, so a prefab's or a root's whole inactive tree is filled.
		foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
		{
			// Only this assembly's behaviours are filled; library components are left as they are.
			if (behaviour.GetType().Assembly != typeof(GameScene).Assembly)
				continue;
			// Each level of the type chain up to MonoBehaviour lists only its own public instance
			// fields, so an inherited field is visited once, under its declaring type; that type's
			// name forms the _leftEmpty key, as in Dialog.button3.
			for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					// Skipped: non-serialized, readonly, HideInInspector, listed in _leftEmpty, or
					// already holding a value. A Unity object that compares equal to null counts
					// as empty and is filled. A value-type field boxes to a non-null value, so
					// only reference fields reach Blank.
					if (field.IsNotSerialized || field.IsInitOnly || field.IsDefined(typeof(HideInInspector)) || _leftEmpty.Contains(type.Name + "." + field.Name) || field.GetValue(behaviour) is object value && !(value is UnityEngine.Object o && o == null))
						continue;
					// The blank is named after the field, and any child is made under the
					// behaviour's own transform.
					object blank = Blank(field.FieldType, field.Name, behaviour.transform);
					// A null blank, as for a string, leaves the field as it is.
					if (blank != null)
						field.SetValue(behaviour, blank);
				}
			}
		}
	}

	static object Blank(Type type, string name, Transform parent)
	{
		// A GameObject field whose name ends in Prefab becomes a registered prefab of that name
		// holding a ParticleSystem; any other becomes a RectTransform child named after the field.
		if (type == typeof(GameObject))
			// An unwired prefab stands for missing art, most often a particle effect.
			return name.EndsWith("Prefab") ? Prefab(name, () => Object<ParticleSystem>(name).gameObject) : Child<RectTransform>(parent, name).gameObject;
		// Sprite and AudioClip blanks are new empty instances.
		if (type == typeof(Sprite) || type == typeof(AudioClip))
			return Activator.CreateInstance(type);
		if (type == typeof(Button))
			return Button(parent, name);
		if (type == typeof(InputField))
			return Input(parent, name);
		// Concrete component types from the library's assembly get a child named after the field:
		// a Transform or RectTransform field gets that child's transform, any other type the
		// component found on or added to the child, such as an Image. Components of this assembly
		// fail the assembly check and fall through.
		if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(GameObject).Assembly && !type.IsAbstract) {
			GameObject child = Child<RectTransform>(parent, name).gameObject;
			return type.IsAssignableFrom(typeof(RectTransform)) ? child.transform : child.GetComponent(type) ?? child.AddComponent(type);
		}
		// Arrays become length 0 of their element type.
		if (type.IsArray)
			return Array.CreateInstance(type.GetElementType(), 0);
		// Generic lists such as List<Text> become empty; an IList that is not generic is not
		// matched here.
		if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
			return Activator.CreateInstance(type);
		// Other [Serializable] classes with a parameterless constructor get a new instance;
		// strings and delegate types never do.
		if (type.IsClass && type.IsSerializable && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			return Activator.CreateInstance(type);
		// Anything else, such as an interface type, stays null and the field is left alone.
		return null;
	}
}
