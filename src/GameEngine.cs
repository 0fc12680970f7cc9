using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs a game: start, four rounds of BUILD (draft), CONQUER, WAR, SCORE and RESTORE, and the end.
/// Both sides run it from the same seed and the same moves, so all game logic goes through the
/// animation queue and GameRandom, and moves go through the input queue.
/// </summary>
public class GameEngine : MonoBehaviour {
	public static GameEngine instance;
	public static bool HIDE_CONQUEST_VPS = false;

	public int initialGold = 20;
	public int goldIncome = 8;
	public int goldPerWaste = 3;
	public int cardsPerDistrict = 8;
	public int numConquestChests = 3;
	public int totalTurns = 16;
	public int culVPPerWin = 0;
	public int milVPPerWin = 0;
	public float vpPerCul = 1f;
	public float vpPerMil = 0f;
	public float vpPerGold = 0.5f;
	public int vpPerKnockout = 0;
	public float turnTimeLimit = 45f;

	public List<Player> orderedPlayers = new List<Player>();
	public PhaseDisplay phaseDisplay;
	public ConquestChests conquestChests;
	public Image gameBG;
	public Text turnsText;
	public Text statusText;
	public Text networkStatusText;
	public GameObject drawAreaMask;
	public GameObject menuButton;
	public GameObject pauseDialog;
	public GameObject vpBurstParticle;
	public GameObject goldBurstParticle;
	public GameObject phaseIndicatorPrefab;

	public StateEnum state = StateEnum.STATE_PREGAME;
	public bool inputBlocked = true;
	public bool inputShouldBeQueued;
	public int currentRound = -1;
	public int turnsTaken;
	public bool cityFull;
	public Round round = new Round();
	public CampaignLevel campaignLevel;
	public GameStats stats = new GameStats();
	public ReplayLog replayLog = new ReplayLog();
	public string gameID;
	public bool isDeviceRunningGame;
	public bool gameOver;
	public bool afterEndPhase;
	public bool afterPreCombat;

	Player _netPlayer0, _netPlayer1;
	List<KeyValuePair<Player, Direction>> _inputQueue = new List<KeyValuePair<Player, Direction>>();
	bool _dispatching, _passedPools, _resolving, _combatResolved = true, _replaying, _timerRunning;
	float _gameStartTime, _timerStart, _timerPausedAt = -1f, _lastTimeout;
	int _serverTimeOffset;
	GameResult _result;
	Dictionary<Player, int> _absorbed = new Dictionary<Player, int>();
	Dictionary<DrawPool, KeyValuePair<Transform, Vector3>> _poolHomes = new Dictionary<DrawPool, KeyValuePair<Transform, Vector3>>();

	GameEngine() {
		instance = this;
	}

	// ---------------------------------------------------------------- players

	public Player netPlayer0 {
		get { return _netPlayer0 != null ? _netPlayer0 : GetPlayerByLocation(0); }
	}

	public Player netPlayer1 {
		get { return _netPlayer1 != null ? _netPlayer1 : GetPlayerByLocation(1); }
	}

	// Net order, the same on both sides: everything that draws from GameRandom walks this list.
	List<Player> players {
		get { return new List<Player> { netPlayer0, netPlayer1 }; }
	}

	public Player GetPlayerByLocation(int location) {
		return location >= 0 && location < orderedPlayers.Count ? orderedPlayers[location] : null;
	}

	public int GetPlayerLocation(Player player) {
		return orderedPlayers.IndexOf(player);
	}

	public Player GetLocalPlayer() {
		return GetPlayerByLocation(0);
	}

	public Player GetRemotePlayer() {
		return GetPlayerByLocation(1);
	}

	public Player GetOtherPlayer(Player player) {
		return player == GetPlayerByLocation(0) ? GetPlayerByLocation(1) : GetPlayerByLocation(0);
	}

	// By Player.netID, as the replay log records moves.
	public Player GetPlayerByPlayerNetID(int playerNetID) {
		if(!string.IsNullOrEmpty(NetworkPlayer.userIDOfNetPlayer0)) {
			Player player = orderedPlayers.Find(p => p.netID == playerNetID);
			if(player) return player;
		}
		return playerNetID == 0 ? netPlayer0 : netPlayer1;
	}

	public List<Card> GetAllDistrictCards(bool includeDiscarded = true) {
		List<Card> cards = new List<Card>();
		foreach(Player p in players) {
			cards.AddRange(p.district.GetCards().Where(c => includeDiscarded || !c.discardedPreResolution));
		}
		return cards;
	}

	public int maxCardsPerDistrict {
		get { return Flag(Tutorial.TutorialFlag.SIX_CARDS_PER_DISTRICT) ? 6 : cardsPerDistrict; }
	}

	public bool IsDraftingTurn() {
		return !cityFull && !_passedPools;
	}

	static bool Flag(Tutorial.TutorialFlag flag) {
		return TutorialManager.instance.FlagSet(flag);
	}

	static void Trigger(TutorialTrigger trigger) {
		TutorialManager.instance.TriggerTutorial(trigger);
	}

	static PendingAction2 Then(Action<PendingAction2> action, PendingAction2 parent) {
		return AnimationManager2.AddAction(action, parent);
	}

	// ---------------------------------------------------------------- start

	// Net player 0 is the side whose network player is the server (the room's master).
	void AssignNetPlayers() {
		if(_netPlayer0 != null && _netPlayer1 != null && _netPlayer0 != _netPlayer1) return;
		Player a = GetPlayerByLocation(0), b = GetPlayerByLocation(1);
		bool swap = a.networkPlayer && b.networkPlayer && !a.networkPlayer.isServer && b.networkPlayer.isServer;
		_netPlayer0 = swap ? b : a;
		_netPlayer1 = swap ? a : b;
	}

	/// <summary>
	/// Called once both sides have the seed (TYPE_START_GAME). A second call is ignored.
	/// </summary>
	public void StartGame() {
		if(state != StateEnum.STATE_PREGAME) return;
		AssignNetPlayers();
		Debug.Log("GameEngine.cs StartGame seed " + GameRandom.seed + " " + netPlayer0.name + " vs " + netPlayer1.name);
		state = StateEnum.STATE_PLACING;
		gameOver = false;
		inputBlocked = true;
		inputShouldBeQueued = false;
		_inputQueue.Clear();
		gameID = Guid.NewGuid().ToString("N");
		isDeviceRunningGame = true;
		_gameStartTime = Time.time;
		currentRound = -1;
		turnsTaken = 0;
		cityFull = false;
		_passedPools = _resolving = afterEndPhase = afterPreCombat = false;
		_combatResolved = true;
		vpPerKnockout = 0;
		numConquestChests = 3;
		_absorbed.Clear();
		stats = new GameStats();
		round = new Round();
		round.Setup(RoundType.NONE);
		MainMenuManager.instance.OnGameStarted();
		DeckManager.instance.LoadDeck();
		ConquestChest.Init();
		phaseDisplay.Init();
		conquestChests.Reset();
		foreach(Player p in players) {
			if(p.cityDeck == null) p.cityDeck = new List<Card>();
			if(p.cityDiscards == null) p.cityDiscards = new List<Card>();
			Transform pool = p.originalDrawPool.transform;
			if(!_poolHomes.ContainsKey(p.originalDrawPool)) _poolHomes[p.originalDrawPool] = new KeyValuePair<Transform, Vector3>(pool.parent, pool.localPosition);
			p.OnGameStarted();
		}
		if(campaignLevel != null) campaignLevel.SetupGameStartState();
		if(!MainMenuManager.instance.fromReplay) MetagameManager.instance.HandleGameStart();
		EmoticonManager.instance.InitializeEmoticonManager();
		EmitAIEmote(AIEmoteProfile.EMOTE_EVENT_TYPE.START_GAME);
		MetricsManager.instance.LogUserGameMetric(MetricsManager.USER_EVENT_StartGame);
		RefreshUI();
		Trigger(TutorialTrigger.PRE_FIRST_ROUND);
		if(!Flag(Tutorial.TutorialFlag.NO_START_ROUND)) {
			StartRound(AnimationManager2.GetNewRootAction());
		}
	}

	// ---------------------------------------------------------------- BUILD

	/// <summary>
	/// Starts the next round. From the second round on, each district goes back to its city and is
	/// refilled (all 16 city cards in the final round) and income is paid. redrawPools discards what
	/// a tutorial left in the pools; hideMask uncovers the draw area.
	/// </summary>
	public void StartRound(PendingAction2 invoker, bool redrawPools = false, bool hideMask = false) {
		if(invoker == null) invoker = AnimationManager2.GetNewRootAction();
		currentRound++;
		Debug.Log("GameEngine.cs StartRound " + currentRound);
		state = StateEnum.STATE_PLACING;
		inputBlocked = true;
		SuspendInput();
		if(currentRound >= 3) cityFull = true;
		if(hideMask) ShowOrHideDrawAreaMask(false);
		if(redrawPools) {
			foreach(Player p in players) p.currentDrawPool.DiscardDrawnCards(invoker, false);
		}
		if(currentRound > 0) {
			foreach(Player p in players) p.DiscardDistrictAndRefillFromCity(invoker);
		}
		Then(inv => {
			if(currentRound > 0 && Flag(Tutorial.TutorialFlag.END_AFTER_REFILL_DISTRICT)) return;
			BeginRound(inv);
		}, invoker);
	}

	void BeginRound(PendingAction2 invoker) {
		afterEndPhase = afterPreCombat = _resolving = false;
		round = new Round();
		round.Setup(currentRound >= 3 ? RoundType.LAST_ROUND : RoundType.NONE);
		stats.ClearAbilityActivatedTracking();
		ShowOrHideDrawAreaMask(false);
		RefreshUI();
		Then(inv => phaseDisplay.ShowPhase(inv, PhaseDisplay.BUILD), invoker);
		if(currentRound > 0) {
			foreach(Player p in players) {
				Player lp = p;
				int income = p.resourcePool.GetIncome();
				if(income > 0 && !Flag(Tutorial.TutorialFlag.HIDE_ECONOMY)) {
					Then(inv => {
						FlyGain(inv, lp.resourcePool.GetIncomeStat().transform.position, lp.gold, income, "GOLD");
						MetricsManager.instance.LogGameMetric(lp.userID, MetricsManager.GAME_EVENT_GoldFromIncome, income);
					}, invoker);
				}
				foreach(Card card in p.district.GetCards()) {
					TriggerAllCardAbilities(invoker, AbilityTrigger.EACH_PLACE, card, p);
				}
			}
		}
		Then(StartTurn, invoker);
	}

	void StartTurn(PendingAction2 invoker) {
		if(gameOver) return;
		if(players.Any(p => p.district.IsFull())) {
			HandleConquests(invoker);
			return;
		}
		if(!cityFull && campaignLevel != null && players.All(p => p.currentDrawPool.GetCards().Count == 0)) {
			campaignLevel.SetupDraftForTurn(turnsTaken);
		}
		TriggerAllCardAbilities(invoker, AbilityTrigger.PRE_DRAFT, null);
		Then(inv => {
			foreach(Player p in players) p.currentDrawPool.DrawCards(inv);
		}, invoker);
		Then(inv => {
			foreach(Player p in players) p.DiscountCosts(inv);
		}, invoker);
		Then(ReadyToDraft, invoker);
	}

	void ReadyToDraft(PendingAction2 invoker) {
		if(gameOver) return;
		state = StateEnum.STATE_PLACING;
		_resolving = false;
		foreach(Player p in players) p.ResetSelection();
		inputBlocked = false;
		StartTimer();
		RefreshUI();
		AcceptInput();
		Trigger(TutorialTrigger.READY_TO_DRAFT);
		// The round's random-chance rolls happen here on every side, not first in an AI's look-ahead
		// (which only this side runs, on GameRandom.local).
		foreach(Ability ability in GetAllDistrictCards().SelectMany(c => c.abilities)) ability.CheckSequence();
		foreach(Player p in players) {
			AIPlayer ai = p.GetComponent<AIPlayer>();
			if(ai == null || MainMenuManager.instance.fromReplay) continue;
			if(campaignLevel != null && p == GetRemotePlayer() && campaignLevel.BuyAICardForTurn(turnsTaken)) continue;
			ai.SelectGoodCard(true, AIDelay());
		}
	}

	bool AIDelay() {
		return !MainMenuManager.instance.aiOnlyGame;
	}

	/// <summary>
	/// Called by a player whose pick is ready. Once both are, the turn resolves: unaffordable picks
	/// become Waste, both buy (tax to the opponent), place, and trigger PLACE/EACH_PLACE; then the
	/// pools are swapped (first pick of a pair) or returned (second pick, and every final-round
	/// pick).
	/// </summary>
	public void HandlePlayerSelection() {
		List<Player> ps = players;
		if(_resolving || gameOver || state != StateEnum.STATE_PLACING || !ps.All(p => p.IsSelectionReady())) {
			AcceptInput();
			return;
		}
		_resolving = true;
		inputBlocked = true;
		SuspendInput();
		StopTimer(false);
		if(GameRandom.Range(0, 2) == 1) ps.Reverse();
		PendingAction2 root = AnimationManager2.GetNewRootAction();
		Then(inv => { foreach(Player p in ps) p.CheckPurchaseAndWaste(inv); }, root);
		Then(inv => { foreach(Player p in ps) p.PurchasePendingCard(inv); }, root);
		Then(inv => { foreach(Player p in ps) p.PlacePendingCard(inv); }, root);
		Then(inv => Trigger(TutorialTrigger.BEFORE_PLACE_ABILITIES), root);
		foreach(Player p in ps) {
			Player lp = p;
			Then(inv => {
				TriggerAllCardAbilities(inv, AbilityTrigger.PLACE, lp.pendingCard, lp);
				TriggerAllCardAbilities(inv, AbilityTrigger.EACH_PLACE, lp.pendingCard, lp);
			}, root);
		}
		Then(EndTurn, root);
	}

	void EndTurn(PendingAction2 invoker) {
		turnsTaken++;
		TriggerAllCardAbilities(invoker, AbilityTrigger.POST_DRAFT, null);
		Then(inv => {
			foreach(Player p in players) p.ResetSelection();
			if(cityFull) {
				foreach(Player p in players) p.currentDrawPool.DiscardDrawnCards(inv, true);
			}
			else if(!_passedPools) {
				_passedPools = true;
				ExchangePools(inv);
				Then(inv2 => Trigger(TutorialTrigger.AFTER_SWAP), inv);
			}
			else {
				_passedPools = false;
				foreach(Player p in players) p.currentDrawPool.DiscardDrawnCards(inv, false);
				ExchangePools(inv);
			}
			Then(StartTurn, inv);
		}, invoker);
	}

	// Each player takes the pool the other holds: the leftovers pass over, and after the second
	// pick the empty pools go home.
	void ExchangePools(PendingAction2 invoker) {
		Player a = netPlayer0, b = netPlayer1;
		DrawPool poolA = a.currentDrawPool, poolB = b.currentDrawPool;
		a.SetDrawPool(invoker, poolB, true);
		b.SetDrawPool(invoker, poolA, true);
	}

	// ---------------------------------------------------------------- CONQUER

	/// <summary>
	/// Resolves the cities best first. The player with more attackers wins a city, a tie goes to the
	/// higher attackers, and the winner spends its strongest attacker there. The last city also
	/// holds the rewards of the cities not played (one city is worth 3+2+1).
	/// </summary>
	public void HandleConquests(PendingAction2 invoker) {
		if(invoker == null) invoker = AnimationManager2.GetNewRootAction();
		state = StateEnum.STATE_PLACING;
		inputBlocked = true;
		SuspendInput();
		StopTimer(false);
		ShowOrHideDrawAreaMask(true);
		Then(inv => phaseDisplay.ShowPhase(inv, PhaseDisplay.CONQUER), invoker);
		Then(inv => Trigger(TutorialTrigger.PRE_CONQUESTS), invoker);
		Then(inv => {
			GetPlayerByLocation(0).StartConquests(inv, conquestChests.player0Attackers);
			GetPlayerByLocation(1).StartConquests(inv, conquestChests.player1Attackers);
		}, invoker);
		int numCities = numConquestChests;
		List<ConquestChest> chests = new List<ConquestChest>();
		foreach(Transform child in conquestChests.chestsParent) {
			ConquestChest chest = child.GetComponent<ConquestChest>();
			if(!chest) continue;
			chests.Add(chest);
			if(chests.Count > numCities) chest.Hide();
			else chest.gameObject.SetActive(true);
		}
		for(int i = 0; i < numCities; i++) {
			int city = i;
			ConquestChest chest = city < chests.Count ? chests[city] : null;
			Then(inv => {
				if(chest) {
					chest.HandleStartConquest();
					conquestChests.AnimateVsTo(inv, chest.transform.position);
				}
				Trigger(TutorialTrigger.PRE_CONQUEST_ANIMATION);
			}, invoker);
			Then(inv => Conquer(inv, city, numCities, chest), invoker);
		}
		Then(inv => {
			foreach(Player p in players) p.StopConquests();
			conquestChests.Reset();
			bool end = Flag(Tutorial.TutorialFlag.END_AFTER_CONQUESTS), hideWar = Flag(Tutorial.TutorialFlag.HIDE_WAR);
			Trigger(TutorialTrigger.POST_CONQUESTS);
			if(end) return;
			if(hideWar) Score(inv);
			else StartCombat(inv);
		}, invoker);
	}

	void Conquer(PendingAction2 invoker, int city, int numCities, ConquestChest chest) {
		Player a = GetPlayerByLocation(0), b = GetPlayerByLocation(1);
		int compare = CompareAttackers(a.conquestAttackers, b.conquestAttackers);
		Player winner = compare > 0 ? a : compare < 0 ? b : null;
		if(winner != null) {
			Stat attacker = winner.conquestAttackers[winner.conquestAttackers.Count - 1];
			Vector3 from = chest ? chest.transform.position : attacker.transform.position;
			winner.conquestAttackers.Remove(attacker);
			winner.RemoveStat(attacker);
			int vp = ConquestReward(round.vpPerConquest, city, numCities);
			int gold = ConquestReward(round.goldPerConquest, city, numCities);
			FloatingText.Show(from, winner.playerName + " conquers!");
			if(vp != 0) {
				stats.AddStat(GameStats.STAT_CONQUEST_VP, winner, vp);
				FlyGain(invoker, from, winner.hiddenVP, vp, "VP");
			}
			if(gold != 0) FlyGain(invoker, from, winner.gold, gold, "GOLD");
			TriggerAllCardAbilities(invoker, AbilityTrigger.CONQUER, null, winner);
		}
		if(chest) Then(inv => chest.HandleEndConquest(), invoker);
	}

	// Attackers are sorted weakest first, so the comparison runs from the end.
	static int CompareAttackers(List<Stat> x, List<Stat> y) {
		if(x.Count != y.Count) return x.Count - y.Count;
		for(int k = 1; k <= x.Count; k++) {
			int diff = x[x.Count - k].amount - y[y.Count - k].amount;
			if(diff != 0) return diff;
		}
		return 0;
	}

	static int ConquestReward(List<int> rewards, int city, int numCities) {
		if(rewards == null || city >= rewards.Count) return 0;
		if(city < numCities - 1) return rewards[city];
		return rewards.Skip(city).Sum();
	}

	// ---------------------------------------------------------------- WAR

	/// <summary>
	/// Each side receives one hit per opposing attacker, largest first, and assigns them to its own
	/// cards (Player.TrySacrificeCard splits a hit that is more than twice what the card can take).
	/// When both are done the hits land (Card.Damage counts damage and knock-outs) and the round goes
	/// on to scoring.
	/// </summary>
	public void StartCombat(PendingAction2 invoker) {
		if(invoker == null) invoker = AnimationManager2.GetNewRootAction();
		state = StateEnum.STATE_PLACING;
		inputBlocked = true;
		_combatResolved = true;
		SuspendInput();
		Then(inv => phaseDisplay.ShowPhase(inv, PhaseDisplay.WAR), invoker);
		Then(inv => {
			Trigger(TutorialTrigger.PRE_COMBAT);
			TriggerAllCardAbilities(inv, AbilityTrigger.PRE_COMBAT, null);
		}, invoker);
		Then(inv => {
			afterPreCombat = true;
			foreach(Player p in players) p.district.MoveToCombatPos(inv);
		}, invoker);
		Then(inv => {
			foreach(Player p in players) {
				List<Card> opposing = GetOtherPlayer(p).district.GetCards();
				int incoming = opposing.Where(c => !c.discardedPreResolution).Sum(c => Mathf.Max(0, c.GetCurrentAttack()));
				int absorbed;
				_absorbed.TryGetValue(p, out absorbed);
				p.damageStats = new List<Stat>();
				p.AdjustDamageToAbsorb(incoming - absorbed);
				_absorbed[p] = incoming;
				p.StartCombat(inv, opposing);
			}
		}, invoker);
		Then(inv => {
			state = StateEnum.STATE_COMBAT;
			Trigger(TutorialTrigger.PRE_SACRIFICE);
			TriggerAllCardAbilities(inv, AbilityTrigger.PRE_SACRIFICE, null);
		}, invoker);
		Then(inv => {
			if(gameOver) return;
			_combatResolved = false;
			inputBlocked = false;
			StartTimer();
			RefreshUI();
			AcceptInput();
			foreach(Player p in players) {
				AIPlayer ai = p.GetComponent<AIPlayer>();
				if(ai != null && !MainMenuManager.instance.fromReplay && !p.DoneWithCombat()) ai.StartSacrificeCalculations(AIDelay());
			}
			HandlePlayerCombatDone();
		}, invoker);
	}

	/// <summary>
	/// Checks both sides; only when both have no hit left (or nothing left to hit) does the war
	/// resolve, so extra calls (the AI calls it after its own last swipe) do nothing.
	/// </summary>
	public void HandlePlayerCombatDone() {
		if(_combatResolved || gameOver || state != StateEnum.STATE_COMBAT) return;
		if(!players.All(p => p.DoneWithCombat())) return;
		_combatResolved = true;
		inputBlocked = true;
		SuspendInput();
		StopTimer(false);
		PendingAction2 root = AnimationManager2.GetNewRootAction();
		Then(inv => { foreach(Player p in players) p.StopCombat(inv); }, root);
		Then(inv => {
			Trigger(TutorialTrigger.POST_SACRIFICE);
			TriggerAllCardAbilities(inv, AbilityTrigger.POST_COMBAT, null);
		}, root);
		Then(inv => {
			state = StateEnum.STATE_PLACING;
			foreach(Player p in players) {
				p.damageStats = new List<Stat>();
				p.district.MoveToNormalPos(inv);
			}
		}, root);
		Then(Score, root);
	}

	// ---------------------------------------------------------------- SCORE

	void Score(PendingAction2 invoker) {
		if(gameOver) return;
		Then(inv => phaseDisplay.ShowPhase(inv, PhaseDisplay.SCORE), invoker);
		Then(inv => {
			Trigger(TutorialTrigger.PRE_SCORING);
			TriggerAllCardAbilities(inv, AbilityTrigger.PRE_SCORING, null);
		}, invoker);
		Then(inv => {
			List<Player> ps = players;
			int[] culture = new int[2], attack = new int[2];
			for(int k = 0; k < 2; k++) {
				foreach(Card card in ps[k].district.GetCards().Where(c => !c.discardedPreResolution)) {
					culture[k] += card.GetCurrentCulture();
					attack[k] += Mathf.Max(0, card.GetCurrentAttack());
				}
			}
			for(int k = 0; k < 2; k++) {
				int other = 1 - k;
				Award(inv, ps[k], Mathf.FloorToInt(culture[k] * round.vpPerCul) + (culture[k] > culture[other] ? round.culVPPerWin : 0), GameStats.STAT_CULTURE_VP);
				Award(inv, ps[k], Mathf.FloorToInt(attack[k] * round.vpPerMil) + (attack[k] > attack[other] ? round.milVPPerWin : 0), GameStats.STAT_OTHER_VP);
				Award(inv, ps[k], Mathf.FloorToInt(ps[k].gold.amount * round.vpPerGold), GameStats.STAT_GOLD_VP);
			}
			// The AI's side on how the round's scoring went for it.
			int ai = ps.IndexOf(GetRemotePlayer()), them = culture[1 - ai] + attack[1 - ai];
			if(culture[ai] + attack[ai] != them) EmitAIEmote(culture[ai] + attack[ai] > them ? AIEmoteProfile.EMOTE_EVENT_TYPE.POSITIVE : AIEmoteProfile.EMOTE_EVENT_TYPE.NEGATIVE);
		}, invoker);
		Then(inv => {
			bool end = Flag(Tutorial.TutorialFlag.END_AFTER_SCORING);
			Trigger(TutorialTrigger.POST_SCORING);
			if(end) return;
			if(currentRound >= 3) Then(i => EndGame(), inv);
			else Restore(inv);
		}, invoker);
	}

	void Award(PendingAction2 invoker, Player player, int vp, string label) {
		if(vp == 0) return;
		stats.AddStat(label, player, vp);
		FlyGain(invoker, player.district.transform.position, player.vp, vp, "VP");
	}

	void FlyGain(PendingAction2 invoker, Vector3 from, Stat target, int amount, string spriteKey) {
		Stat flyStat = Stat.AddStat(null, amount, spriteKey);
		FlyingIconManager.instance.FlyIcon(invoker, flyStat, from, target.transform.position, 0f, AnimationManager2.MOVE_DURATION, null);
		Then(inv => target.Add(inv, amount), invoker);
	}

	// ---------------------------------------------------------------- RESTORE

	void Restore(PendingAction2 invoker) {
		Then(inv => phaseDisplay.ShowPhase(inv, PhaseDisplay.RESTORE), invoker);
		Then(inv => TriggerAllCardAbilities(inv, AbilityTrigger.END_OF_TURN, null), invoker);
		Then(inv => Trigger(TutorialTrigger.PRE_RUINATION), invoker);
		Then(inv => { foreach(Player p in players) p.district.TurnCardsToRuins(inv); }, invoker);
		Then(inv => Trigger(TutorialTrigger.PRE_RESTORATION), invoker);
		Then(inv => {
			foreach(Player p in players) {
				p.RestoreAllCards(inv);
				p.UndiscardAllCards(inv);
			}
		}, invoker);
		Then(inv => {
			bool end = Flag(Tutorial.TutorialFlag.END_AFTER_RESTORATION);
			afterEndPhase = true;
			Trigger(TutorialTrigger.POST_RESTORATION);
			if(!end) StartRound(inv);
		}, invoker);
	}

	// ---------------------------------------------------------------- abilities

	/// <summary>
	/// Runs every card's abilities for the trigger, one card after the other: district cards of
	/// both sides by purchase turn (ties between the sides decided at random), then pool cards that
	/// can trigger from the draft.
	/// </summary>
	public void TriggerAllCardAbilities(PendingAction2 invoker, AbilityTrigger trigger, Card card, Player player = null) {
		AbilityTriggerer triggerer = new AbilityTriggerer { triggeringCard = card, triggeringPlayer = player };
		List<Player> ps = players;
		if(GameRandom.Range(0, 2) == 1) ps.Reverse();
		List<Card> cards = ps.SelectMany(p => p.district.GetCards()).OrderBy(c => c.turnBought).ToList();
		foreach(Player p in ps) {
			cards.AddRange(p.currentDrawPool.GetCards().Where(c => c.abilities != null && c.abilities.Any(a => a.sequence.canTriggerFromDraft)));
		}
		foreach(Card c in cards) {
			if(c.abilities == null || c.abilities.Count == 0) continue;
			Card lc = c;
			Then(inv => {
				if(!lc) return;
				foreach(Ability ability in new List<Ability>(lc.abilities)) {
					ability.Execute(inv, trigger, triggerer);
				}
			}, invoker);
		}
	}

	// ---------------------------------------------------------------- end

	/// <summary>
	/// Ends the game after the fourth round or when a player leaves, and hands the result, from the
	/// local player's side, to MetagameManager.
	/// </summary>
	public void EndGame() {
		if(gameOver) return;
		gameOver = true;
		state = StateEnum.STATE_POSTGAME;
		inputBlocked = true;
		_inputQueue.Clear();
		_replaying = false;
		StopTimer(false);
		Player me = GetLocalPlayer(), them = GetRemotePlayer();
		if(me.leftGame || them.leftGame) AnimationManager2.instance.RemoveAllPendingActions();
		AnimationManager2.instance.paused = false;
		if(me.leftGame) _result = GameResult.FORFEIT;
		else if(them.leftGame) _result = currentRound < 1 ? GameResult.WON_BY_FORFEIT_EARLY : GameResult.WON_BY_FORFEIT;
		else _result = FinalScore(me) > FinalScore(them) ? GameResult.WON : FinalScore(me) < FinalScore(them) ? GameResult.LOST : GameResult.TIED;
		Debug.Log("GameEngine.cs EndGame " + _result + " " + FinalScore(me) + " to " + FinalScore(them));
		EmitAIEmote(AIEmoteProfile.EMOTE_EVENT_TYPE.END_GAME);
		replayLog.UploadToDatastore();
		if(!MainMenuManager.instance.fromReplay) MetagameManager.instance.HandleGameOver(_result, them.playerName);
		else MainMenuManager.instance.HandleGameOver();
	}

	// The AI presented as a matched player emotes on the game's events, as it answers the player's emotes.
	void EmitAIEmote(AIEmoteProfile.EMOTE_EVENT_TYPE eventType) {
		if(MainMenuManager.instance.isFakeMP) EmoticonManager.instance.EmitAIEmoteIfNecessary(eventType);
	}

	int FinalScore(Player player) {
		return player.vp.amount + (HIDE_CONQUEST_VPS && player.hiddenVP != null ? player.hiddenVP.amount : 0);
	}

	public void LogEndOfRound() {
		if(state != StateEnum.STATE_POSTGAME) return;
		foreach(Player p in players) {
			int score = FinalScore(p), other = FinalScore(GetOtherPlayer(p));
			MetricsManager.instance.LogGameMetric(p.userID, score > other ? MetricsManager.GAME_EVENT_Won : score < other ? MetricsManager.GAME_EVENT_Lost : MetricsManager.GAME_EVENT_Tied, score);
		}
		MetricsManager.instance.SaveMetricsToDatastore(false, true);
		switch(_result) {
		case GameResult.FORFEIT: MetricsManager.instance.LogUserGameMetric(MetricsManager.USER_EVENT_AbandonGame); return;
		case GameResult.WON_BY_FORFEIT:
		case GameResult.WON_BY_FORFEIT_EARLY: MetricsManager.instance.LogUserGameMetric(MetricsManager.USER_EVENT_OpponentAbandonedGame); return;
		case GameResult.WON: MetricsManager.instance.LogUserGameMetric(MetricsManager.USER_EVENT_WonGame); break;
		case GameResult.LOST: MetricsManager.instance.LogUserGameMetric(MetricsManager.USER_EVENT_LostGame); break;
		default: MetricsManager.instance.LogUserGameMetric(MetricsManager.USER_EVENT_TiedGame); break;
		}
		MetricsManager.instance.LogUserGameMetric(MetricsManager.USER_EVENT_FinishedGame);
	}

	/// <summary>
	/// The local player leaves: the other side hears of it through the network, and the game ends
	/// as a forfeit.
	/// </summary>
	public void LeaveGame() {
		Player me = GetLocalPlayer();
		if(me.networkPlayer) me.networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_LEFT_GAME, Direction.NONE), false);
		me.HandleLeaveGame();
	}

	/// <summary>
	/// Back to the state before a game: cards released, pools home, no AI, no tutorial screen.
	/// </summary>
	public void Restart() {
		Debug.Log("GameEngine.cs Restart");
		AnimationManager2.instance.RemoveAllPendingActions();
		AnimationManager2.instance.paused = false;
		AnimationManager2.CATCHING_UP = AnimationManager2.FORFEITING = false;
		foreach(Player p in orderedPlayers) {
			p.RemoveAI();
			if(p.conquestAttackers != null) p.StopConquests();
			p.district.Restart();
			p.district.MoveToNormalPos(null);
			p.originalDrawPool.Restart();
			p.currentDrawPool = p.originalDrawPool;
			KeyValuePair<Transform, Vector3> home;
			if(_poolHomes.TryGetValue(p.originalDrawPool, out home)) {
				p.originalDrawPool.transform.SetParent(home.Key, false);
				p.originalDrawPool.transform.localPosition = home.Value;
			}
		}
		conquestChests.Reset();
		TutorialManager.instance.StopTutorial();
		state = StateEnum.STATE_PREGAME;
		inputBlocked = true;
		inputShouldBeQueued = false;
		_inputQueue.Clear();
		gameOver = _replaying = _resolving = _passedPools = _timerRunning = false;
		_combatResolved = true;
		campaignLevel = null;
		currentRound = -1;
		turnsTaken = 0;
		cityFull = false;
		_netPlayer0 = _netPlayer1 = null;
		replayLog = new ReplayLog();
		ShowOrHideDrawAreaMask(false);
		SetNetworkStatusMessage(null);
		if(statusText) statusText.gameObject.SetActive(false);
		RefreshUI();
	}

	// ---------------------------------------------------------------- input

	/// <summary>
	/// Where moves arrive (NetworkPlayer TYPE_SWIPE). A move waits while input is suspended or the
	/// game is between input phases, and then runs in arrival order, so both sides apply it at the
	/// same point of the game.
	/// </summary>
	public void QueueInput(Player player, Direction direction) {
		// While a tutorial step waits for a tap, the local player's tap dismisses it and a swipe is refused.
		if(player == GetLocalPlayer() && TutorialManager.instance.HandleInput()) {
			if(direction == Direction.TAP) Trigger(TutorialTrigger.TAP);
			return;
		}
		_inputQueue.Add(new KeyValuePair<Player, Direction>(player, direction));
		ProcessInputQueue();
	}

	void ProcessInputQueue() {
		if(_dispatching) return;
		_dispatching = true;
		try {
			while(_inputQueue.Count > 0 && !inputShouldBeQueued && !inputBlocked && !gameOver && (state == StateEnum.STATE_PLACING || state == StateEnum.STATE_COMBAT)) {
				KeyValuePair<Player, Direction> move = _inputQueue[0];
				_inputQueue.RemoveAt(0);
				if(move.Key) move.Key.HandleSwipeInput(move.Value);
			}
		}
		finally {
			_dispatching = false;
		}
	}

	public void SuspendInput() {
		inputShouldBeQueued = true;
	}

	public void AcceptInput() {
		inputShouldBeQueued = false;
		ProcessInputQueue();
	}

	void Update() {
		if(orderedPlayers.Count < 2) return;
		if(state == StateEnum.STATE_PREGAME && MainMenuManager.instance.fromReplay && !_replaying && orderedPlayers.All(p => p.networkPlayer)) {
			_replaying = true;
			replayLog.DownloadFromDatastore(key => replayLog.StartReplay());
		}
		ProcessInputQueue();
		if(_replaying && state != StateEnum.STATE_PREGAME && _inputQueue.Count == 0 && !inputBlocked && !inputShouldBeQueued && players.Any(p => p.HasMovesToMake())) {
			replayLog.CatchUp();
		}
		if(_timerRunning && OutOfTime() && Time.time - _lastTimeout > 0.5f) {
			_lastTimeout = Time.time;
			OnRanOutOfTime();
		}
		if(turnsText && state != StateEnum.STATE_PREGAME) turnsText.text = TurnsLabel();
	}

	// ---------------------------------------------------------------- timer

	bool TimerApplies() {
		Player me = GetLocalPlayer();
		return !MainMenuManager.instance.isPvEGame && !MainMenuManager.instance.fromReplay && !TutorialManager.instance.inTutorial && me != null && me.GetComponent<AIPlayer>() == null;
	}

	void StartTimer() {
		_timerRunning = TimerApplies();
		_timerStart = Time.time;
		_timerPausedAt = -1f;
	}

	float TimeLeft() {
		return turnTimeLimit - ((_timerPausedAt >= 0f ? _timerPausedAt : Time.time) - _timerStart);
	}

	public void StopTimer(bool pause) {
		if(!pause) {
			_timerRunning = false;
			_timerPausedAt = -1f;
		}
		else if(_timerRunning && _timerPausedAt < 0f) {
			_timerPausedAt = Time.time;
		}
	}

	public void UnpauseTimer() {
		if(_timerPausedAt >= 0f) {
			_timerStart += Time.time - _timerPausedAt;
			_timerPausedAt = -1f;
		}
	}

	public bool OutOfTime() {
		return _timerRunning && _timerPausedAt < 0f && TimeLeft() <= 0f;
	}

	/// <summary>
	/// The local player's time is up: a random card is bought, or a random card takes the next hit.
	/// </summary>
	public void OnRanOutOfTime() {
		Player me = GetLocalPlayer();
		if(inputBlocked || !me.HasMovesToMake()) return;
		if(state == StateEnum.STATE_PLACING && me.pendingCardSelection == Direction.NONE && me.currentDrawPool.GetDraftableDrawnCards().Count > 0) me.BuyRandomCard();
		else if(state == StateEnum.STATE_COMBAT) me.SacrificeRandomCards();
	}

	public int GameTimeInSeconds() {
		return Mathf.FloorToInt(Time.time - _gameStartTime);
	}

	// ---------------------------------------------------------------- UI

	string TurnsLabel() {
		int phase = phaseDisplay ? phaseDisplay.currentPhase : -1;
		string label = "Round " + Mathf.Min(Mathf.Max(currentRound + 1, 1), 4) + "/4   " + (phase >= 0 && phase < phaseDisplay.texts.Count ? phaseDisplay.texts[phase].text + "   " : "") + "Turn " + (turnsTaken + 1);
		return _timerRunning ? label + "   " + Mathf.Max(0, Mathf.CeilToInt(TimeLeft())) + "s" : label;
	}

	public void RefreshUI() {
		if(state != StateEnum.STATE_PREGAME) {
			foreach(Player p in orderedPlayers) p.RefreshUI();
		}
		if(turnsText) turnsText.text = TurnsLabel();
	}

	public void SetStatusMessage(PendingAction2 invoker, string message) {
		Then(inv => {
			if(statusText) {
				statusText.text = message;
				statusText.gameObject.SetActive(true);
			}
			AnimationManager2.AddPause(Math.Min(Math.Max(message.Length * AnimationManager2.STATUS_MESSAGE_DURATION, AnimationManager2.MIN_STATUS_MESSAGE_DURATION), AnimationManager2.MAX_STATUS_MESSAGE_DURATION), inv);
		}, invoker);
		Then(inv => {
			if(statusText && statusText.text == message) statusText.gameObject.SetActive(false);
		}, invoker);
	}

	public void SetNetworkStatusMessage(string message) {
		if(!networkStatusText) return;
		networkStatusText.text = message ?? string.Empty;
		networkStatusText.gameObject.SetActive(!string.IsNullOrEmpty(message));
	}

	public void UpdateNetworkStatusMessage() {
		MainMenuManager menu = MainMenuManager.instance;
		if(menu.localPlayerDisconnected || menu.remotePlayerDisconnected) {
			StopTimer(true);
			SetNetworkStatusMessage((menu.localPlayerDisconnected ? "Connection lost, reconnecting... " : "Opponent disconnected, waiting... ") + menu.reconnectSecondsLeft);
		}
		else {
			SetNetworkStatusMessage(null);
		}
	}

	public void ShowOrHideDrawAreaMask(bool show, bool animate = false) {
		if(drawAreaMask) drawAreaMask.SetActive(show);
	}

	public void ShowDrawPool() {
		foreach(Player p in orderedPlayers) p.currentDrawPool.gameObject.SetActive(true);
		ShowOrHideDrawAreaMask(false);
	}

	public void TogglePauseDialog() {
		if(pauseDialog) pauseDialog.SetActive(!pauseDialog.activeSelf);
	}

	// ---------------------------------------------------------------- statics

	/// <summary>
	/// useGameRandom: the game's synchronised stream; false for local choices (AI, music).
	/// </summary>
	public static void Shuffle<T>(List<T> list, bool useGameRandom = true) {
		for(int i = list.Count - 1; i > 0; i--) {
			int j = useGameRandom ? GameRandom.Range(0, i + 1) : UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	// An int from a data token, 0 when it is not a number (icon codes such as "?" or "E").
	public static int Parse(string s) {
		int value;
		return s != null && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
	}

	public static double ParseDouble(string s) {
		double value;
		return s != null && double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
	}

	/// <summary>
	/// csvRow true: one CSV row into its cells (commas, double quotes around cells that hold
	/// commas, "" for a quote). false: one cell into its tokens, separated by spaces, commas or
	/// semicolons.
	/// </summary>
	public static List<string> ParseLine(string line, bool csvRow) {
		List<string> result = new List<string>();
		if(string.IsNullOrEmpty(line)) return result;
		if(!csvRow) {
			result.AddRange(line.Split(new char[] { ' ', ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
			return result;
		}
		StringBuilder cell = new StringBuilder();
		bool quoted = false;
		for(int i = 0; i < line.Length; i++) {
			char c = line[i];
			if(quoted) {
				if(c != '"') cell.Append(c);
				else if(i + 1 < line.Length && line[i + 1] == '"') cell.Append(line[++i]);
				else quoted = false;
			}
			else if(c == '"') quoted = true;
			else if(c == ',') {
				result.Add(cell.ToString());
				cell.Clear();
			}
			else if(c != '\r' && c != '\n') cell.Append(c);
		}
		result.Add(cell.ToString());
		return result;
	}

	public int UnixTimestamp(bool serverTime = false) {
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + (serverTime ? _serverTimeOffset : 0);
	}

	public void SetServerTime(int now) {
		_serverTimeOffset = now - UnixTimestamp(false);
	}

	public int StartOfDay(int timestamp) {
		return timestamp - ((timestamp % 86400) + 86400) % 86400;
	}

	public int UnixTimestampAtStartOfDay(int dayOffset = 0) {
		return StartOfDay(UnixTimestamp(true)) + dayOffset * 86400;
	}

	// Months counted from year 0, so the same month of another year differs.
	public int GetMonthOfTimestamp(int timestamp) {
		DateTime date = DateTimeOffset.FromUnixTimeSeconds(timestamp).UtcDateTime;
		return date.Year * 12 + date.Month - 1;
	}

	public DateTime Now() {
		return DateTime.Now;
	}

	public int MillisecondsSince(DateTime time) {
		return (int)(Now() - time).TotalMilliseconds;
	}
}
