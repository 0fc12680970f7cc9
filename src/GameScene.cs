// The scene: Unity would load it; here this class builds the objects it holds, in the order the code needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class GameScene
{
	static List<GameObject> _roots;
	// Inspector fields the scene leaves empty on purpose: the two-button dialog has no third button, the
	// three-button one no input fields; the reward display makes its own rival cards.
	static readonly HashSet<string> _leftEmpty = new HashSet<string> { "Dialog.button3", "Dialog.input1", "Dialog.input2", "Dialog.input3",
		"ClaimableRewardUI.rivalCard1", "ClaimableRewardUI.rivalCard2" };

	public static void Load()
	{
		_roots = new List<GameObject>();

		Add<SpriteReferences>("SpriteReferences");
		Add<WordFilter>("WordFilter").badwordsData = Data("badwords.txt");
		GameData gameData = Add<GameData>("GameData");
		gameData.cardData = Data("cards.tsv");
		gameData.rivalData = Data("rivals.tsv");
		ObjectPoolManager pools = Add<ObjectPoolManager>("ObjectPoolManager");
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
		foreach (Canvas canvas in new[] { phoneCanvas, remoteCanvas }) {
			canvas.gameObject.AddComponent<RandomScale>();
			canvas.gameObject.AddComponent<GameTouchHandler>();
		}
		Camera remoteCamera = Add<Camera>("RemoteCamera");
		remoteCamera.enabled = false;
		GameObject gameView = Child<RectTransform>(remoteCanvas.transform, "GameView").gameObject;

		GameEngine engine = Add<GameEngine>("GameEngine");
		engine.phaseIndicatorPrefab = Prefab("PhaseIndicator", () => {
			CardPhaseIndicator indicator = Object<CardPhaseIndicator>("PhaseIndicator");
			indicator.phaseText = Label(indicator.transform, "Text");
			return indicator.gameObject;
		});
		engine.phaseDisplay = Child<PhaseDisplay>(gameView.transform, "PhaseDisplay");
		engine.phaseDisplay.texts = new List<Text>();
		foreach (string phase in new[] { "Build", "Conquer", "War", "Score", "Restore" })
			engine.phaseDisplay.texts.Add(Label(Child<Image>(engine.phaseDisplay.transform, phase).transform, "Text", phase));
		engine.conquestChests = Child<ConquestChests>(gameView.transform, "ConquestChests");
		for (int location = 0; location < 2; location++)
			engine.orderedPlayers.Add(PlayerObject(gameView.transform, location));

		MainMenuManager menu = Add<MainMenuManager>("MainMenuManager");
		menu.gameObject.AddComponent<PhotonNetworkManager>();
		menu.phoneCanvas = phoneCanvas.gameObject;
		menu.remoteCanvas = remoteCanvas.gameObject;
		menu.remoteCamera = remoteCamera.gameObject;
		menu.gameView = gameView;
		menu.splashScreen = Child<Image>(phoneCanvas.transform, "SplashScreen");
		Label(menu.splashScreen.transform, "Text");
		menu.mainMenuView = Child<RectTransform>(phoneCanvas.transform, "MainMenuView").gameObject;
		menu.userNameText = Label(remoteCanvas.transform, "UserName");
		menu.coinsParent = Child<RectTransform>(remoteCanvas.transform, "Coins");
		menu.cardPacksUpperRight = Child<CardPack>(menu.mainMenuView.transform, "CardPacksUpperRight");
		menu.cardPacksLowerLeft = Child<CardPack>(menu.mainMenuView.transform, "CardPacksLowerLeft");
		menu.shopButtonBadge = Child<GlowBadge>(menu.mainMenuView.transform, "ShopBadge");
		menu.empireButtonBadge = Child<GlowBadge>(menu.mainMenuView.transform, "EmpireBadge");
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
		menu.campaignsView = campaignsView.gameObject;
		menu.settingsDialog = Child<SettingsUI>(phoneCanvas.transform, "SettingsDialog").gameObject;
		menu.spinnerPrefab = Prefab("Spinner", () => Object<Cursor>("Spinner").gameObject);
		menu.emoticonManager = Add<EmoticonManager>("EmoticonManager");
		menu.emoticonManager.emotePanel = Child<RectTransform>(remoteCanvas.transform, "EmotePanel").gameObject;
		menu.emoticonManager.emoteButtonPrefab = Prefab("EmoteButton", () => {
			Button button = Object<Button>("EmoteButton");
			button.gameObject.AddComponent<Text>();
			return button.gameObject;
		});

		DialogManager dialogs = Add<DialogManager>("DialogManager");
		dialogs.dialogsParent = Child<RectTransform>(phoneCanvas.transform, "Dialogs");
		dialogs.topmostDialogsParent = Child<RectTransform>(phoneCanvas.transform, "TopmostDialogs");
		dialogs.gameDialogsParent = Child<RectTransform>(remoteCanvas.transform, "GameDialogs");
		dialogs.dialogPrefab = Prefab("Dialog", () => DialogObject(false));
		dialogs.dialog3Prefab = Prefab("Dialog3", () => DialogObject(true));
		dialogs.referenceSheetPrefab = Prefab("ReferenceSheet", () => Object<ReferenceSheet2>("ReferenceSheet").gameObject);
		dialogs.tutorialDialogPrefab = Prefab("TutorialDialog", () => Object<TutorialDialog>("TutorialDialog").gameObject);
		dialogs.gameStatsDialogPrefab = Prefab("GameStatsDialog", () => Object<GameStatsDialog>("GameStatsDialog").gameObject);
		dialogs.loadoutDialogPrefab = Prefab("LoadoutDialog", () => Object<LoadoutDialog>("LoadoutDialog").gameObject);
		dialogs.questsDialogPrefab = Prefab("QuestsDialog", () => {
			QuestsDialog questsDialog = Object<QuestsDialog>("QuestsDialog");
			questsDialog.questsViewPrefab = Prefab("QuestsView", QuestsViewObject);
			Button(questsDialog.transform, "CloseButton", "Close").onClick.AddListener(questsDialog.Close);
			return questsDialog.gameObject;
		});

		Add<TutorialManager>("TutorialManager").tutorialScreenPrefab = Prefab("TutorialScreen", () => {
			TutorialScreen screen = Object<TutorialScreen>("TutorialScreen");
			screen.gameObject.AddComponent<InputFieldKeyboardHandler>();
			return screen.gameObject;
		});
		Add<QuestManager>("QuestManager");
		Add<CampaignManager>("CampaignManager");
		Add<AllianceManager>("AllianceManager");
		MetagameManager metagame = Add<MetagameManager>("MetagameManager");
		metagame.rivalCardPrefab = Prefab("RivalCard", RivalCardObject);
		Add<DeckManager>("DeckManager");
		Add<UserStatsManager>("UserStatsManager");
		Add<MetricsManager>("MetricsManager");
		Add<Amplitude>("Amplitude");
		Add<Kongregate>("Kongregate");
		Add<AudioManager>("AudioManager");
		Add<GameSparksManager>("GameSparksManager");
		Add<ExceptionLogger>("ExceptionLogger");
		// The frame-rate overlay is a debug aid the scene keeps switched off.
		_roots.Remove(Add<FPSDisplay>("FPSDisplay").gameObject);

		Prefabs.Register("NetworkPlayer", Prefab("NetworkPlayer", () => Object<NetworkPlayer>("NetworkPlayer").gameObject));

		foreach (GameObject root in _roots)
			FillBlanks(root);
		foreach (GameObject root in _roots)
			root.SetActive(true);
	}

	static Player PlayerObject(Transform gameView, int location)
	{
		Player player = Child<Player>(gameView, "Player" + location);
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
		player.gameObject.AddComponent<PlayerKeyboardMapping>();
		return player;
	}

	static GameObject DialogObject(bool threeButtons)
	{
		Dialog dialog = Object<Dialog>(threeButtons ? "Dialog3" : "Dialog");
		Transform root = dialog.transform;
		dialog.titleText = Label(root, "Title");
		dialog.contentText = Label(root, "Content");
		dialog.contentText.gameObject.AddComponent<IconInText>();
		if (!threeButtons) {
			dialog.input1 = Input(root, "Input1");
			dialog.input2 = Input(root, "Input2");
			dialog.input3 = Input(root, "Input3");
		}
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
		return dialog.gameObject;
	}

	static GameObject QuestsViewObject()
	{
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
		card.gameObject.AddComponent<CardEffects>();
		card.gameObject.AddComponent<Button>();
		card.nameText = Label(card.transform, "Name");
		card.specialText = Label(card.transform, "Special");
		card.specialText.gameObject.AddComponent<IconInText>();
		card.attStat = StatObject().GetComponent<Stat>();
		card.culStat = StatObject().GetComponent<Stat>();
		card.durStat = StatObject().GetComponent<Stat>();
		card.costStat = StatObject().GetComponent<Stat>();
		card.typeStat = StatObject().GetComponent<Stat>();
		foreach (Stat stat in new[] { card.attStat, card.culStat, card.durStat, card.costStat, card.typeStat }) {
			stat.transform.SetParent(card.transform, false);
			stat.gameObject.SetActive(true);
		}
		return card.gameObject;
	}

	static GameObject StatObject()
	{
		Stat stat = Object<Stat>("Stat");
		stat.bgImage = stat.gameObject.AddComponent<Image>();
		stat.counter = stat.gameObject.AddComponent<Counter>();
		stat.counter.counterText = Label(stat.transform, "Text");
		return stat.gameObject;
	}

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
		RivalCard rivalCard = Object<RivalCard>("RivalCard");
		rivalCard.gameObject.AddComponent<CardEffects>();
		rivalCard.gameObject.AddComponent<Button>();
		return rivalCard.gameObject;
	}

	// A prefab's root: a new object carrying T, inactive until Prefab has set its fields.
	static T Object<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	// A root object, inactive until the whole scene is built, as Unity sets every field before the first Awake.
	static T Add<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		_roots.Add(go);
		return go.AddComponent<T>();
	}

	public static TextAsset Data(string fileName)
	{
		return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", fileName)));
	}

	public static T Child<T>(Transform parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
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
		button.gameObject.AddComponent<Text>().text = label;
		return button;
	}

	public static InputField Input(Transform parent, string name)
	{
		InputField input = Child<InputField>(parent, name);
		input.placeholder = Label(input.transform, "Placeholder");
		return input;
	}

	public static GameObject Prefab(string name, Func<GameObject> build)
	{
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
		foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
		{
			if (behaviour.GetType().Assembly != typeof(GameScene).Assembly)
				continue;
			for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					if (field.IsNotSerialized || field.IsInitOnly || field.IsDefined(typeof(HideInInspector)) || _leftEmpty.Contains(type.Name + "." + field.Name) || field.GetValue(behaviour) is object value && !(value is UnityEngine.Object o && o == null))
						continue;
					object blank = Blank(field.FieldType, field.Name, behaviour.transform);
					if (blank != null)
						field.SetValue(behaviour, blank);
				}
			}
		}
	}

	static object Blank(Type type, string name, Transform parent)
	{
		if (type == typeof(GameObject))
			// An unwired prefab stands for missing art, most often a particle effect.
			return name.EndsWith("Prefab") ? Prefab(name, () => Object<ParticleSystem>(name).gameObject) : Child<RectTransform>(parent, name).gameObject;
		if (type == typeof(Sprite) || type == typeof(AudioClip))
			return Activator.CreateInstance(type);
		if (type == typeof(Button))
			return Button(parent, name);
		if (type == typeof(InputField))
			return Input(parent, name);
		if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(GameObject).Assembly && !type.IsAbstract) {
			GameObject child = Child<RectTransform>(parent, name).gameObject;
			return type.IsAssignableFrom(typeof(RectTransform)) ? child.transform : child.GetComponent(type) ?? child.AddComponent(type);
		}
		if (type.IsArray)
			return Array.CreateInstance(type.GetElementType(), 0);
		if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
			return Activator.CreateInstance(type);
		if (type.IsClass && type.IsSerializable && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			return Activator.CreateInstance(type);
		return null;
	}
}
