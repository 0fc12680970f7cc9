/*
 * Holds one side of a two-player card game: its gold and VP counters, its district and city card
 * piles, its draft choice and its combat damage assignment. Init resets the per-game state and is
 * called by OnGameStarted, which then seeds gold and income, spreads pinned rival cards over turns
 * and sets up the UI. While placing, a swipe picks a card from currentDrawPool, and
 * CheckPurchaseAndWaste, PurchasePendingCard and PlacePendingCard then pay for it and place it. In
 * combat, SetupDamages builds a descending list of attack values that TrySacrificeCard assigns one
 * at a time to district cards, and StopCombat and AnimateDamage apply them. Most visible work is
 * queued as nested AnimationManager2 actions, so it runs later in queue order rather than during
 * the call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;


public class Player : MonoBehaviour {
	/// <summary>
	/// The pool the player drafts from now. SetDrawPool swaps it for another pool, and
	/// OnGameStarted sets it back to originalDrawPool.
	/// </summary>
	public DrawPool currentDrawPool;
	public DrawPool originalDrawPool;
	public District district;
	public Text playerNameText;
	/// <summary>
	/// Read through playerName, which clips the name to 15 characters.
	/// </summary>
	string _playerName = string.Empty;

	public List<string> unlockedCards = new List<string>(); // Unlocked from various game progression
	public List<string> pinnedRivalCards = new List<string>(); // The cards the user chose for their opponent to put in the draft
	public List<string> purchasedCards = new List<string>(); // Cards the user has bought this game, including the final round

	/// <summary>
	/// When null or empty, RefreshUI skips the rarity border and the large rival card.
	/// </summary>
	public string rivalID;
	public Image rivalFaceImage;
	public Image rivalFaceBGImage;
	public Transform rivalFaceLargeParent;
	public GameObject rivalCardPrefab;
	public Color color;
	[HideInInspector]
	public Stat vp;
	/// <summary>
	/// Created by Init only when GameEngine.HIDE_CONQUEST_VPS is set. The player at location 0 sees
	/// the real value, and the other player's counter shows "?" except in a replay. Callers should
	/// read it through hiddenVP, which falls back to vp.
	/// </summary>
	public Stat _hiddenVP;
	public Transform vpParent;
	[HideInInspector]
	public Stat gold;
	/// <summary>
	/// Tracks whether the hidden VP counter sits at its rest x of 6 (true) or has slid out to x 50
	/// (false).
	/// </summary>
	bool _vpHidden = true;
	public Transform goldParent;
	public Transform playerSummary;
	public ResourcePool resourcePool;

	public List<Card> cardsSacrificed;
	/// <summary>
	/// Changed only by AdjustDamageToAbsorb here, and reset to 0 by Init. AllCardsMustBeSacrificed
	/// and AutoSacrificeCards compare it against the total durability of cards.
	/// </summary>
	int damageToAbsorb;
	/// <summary>
	/// Position in damageValues and damageStats of the next attack value to assign. Once it passes
	/// the end, GetCurrentDamageValue returns -1 and combat counts as done.
	/// </summary>
	int damageIndex;
	public List<Stat> conquestAttackers;
	/// <summary>
	/// Parallel to damageStats: entry i is the value shown by stat i. A split inserts into both
	/// lists at the same index.
	/// </summary>
	public List<int> damageValues;
	public List<Stat> damageStats;
	/// <summary>
	/// The unsplit attack values in descending order, kept so a reset can rebuild damageValues from
	/// the start.
	/// </summary>
	public List<int> originalDamageValues;
	/// <summary>
	/// The endless yoyo scale on the current damage stat. It is rewound before being killed so the
	/// stat goes back to its normal size.
	/// </summary>
	Tween damagePulseTween;
	public Cursor cursor;
	public Transform damagePos;

	public NetworkPlayer networkPlayer;

	/// <summary>
	/// Direction of the drafted card, or NONE when nothing is chosen. selectionReady turns true
	/// only after the queued selection actions have run.
	/// </summary>
	public Direction pendingCardSelection;
	public bool selectionReady;
	public Card pendingCard;
	public bool leftGame;
	public Transform offscreenCards;
	/// <summary>
	/// DrawCityCards pulls from cityDiscards. PrepareCityForFinalTurn moves every discard into
	/// cityDeck. GetDeckCards joins both piles for the waste and ruins counts.
	/// </summary>
	public List<Card> cityDeck;
	public List<Card> cityDiscards;
	/// <summary>
	/// When true, PurchasePendingCard skips the opponent's resource check, so no tax goes to the
	/// opponent. Init and the end-of-round sequence clear it.
	/// </summary>
	public bool alwaysPayBank;

	Sequence _autoHideVPTween; // The one that lets you see your hidden VP for PvE campaign opponents

	// List of <cardID, turn> indicating when to put rival cards into the draft per game
	public List<RivalCardTurn> rivalCardTurns;
	/// <summary>
	/// turn is compared with GameEngine.turnsTaken by TurnHasRivalCard, and cardID names the card
	/// to inject on that turn.
	/// </summary>
	public struct RivalCardTurn 
	{
		public int turn;
		public string cardID;
	};

	public GameObject emoteButton;

	public void Init() {
		// The hidden counter is built once and kept for later games. It is offset to x 6, the rest
		// position ToggleHiddenVP slides back to.
		if (_hiddenVP == null && GameEngine.HIDE_CONQUEST_VPS) {
			_hiddenVP = Stat.AddStat(vpParent, 0, "VP", null, null, StatSize.SIZE_CARD_STAT);
			_hiddenVP.transform.localPosition = new Vector3(6f, 0f, 0f);
			_hiddenVP.noMoveLayerWhenPop = true;
			// Only the player at location 0 gets the burst effect and sound. For the other player,
			// outside a replay, the counter shows "?" and never pops, so changes in its value are
			// not revealed.
			if( GameEngine.instance.GetPlayerByLocation(0) == this ) {
				_hiddenVP.burstPrefab = GameEngine.instance.vpBurstParticle;
				_hiddenVP.burstAudioClip = AudioManager.instance.clipPoints;				
			}
			else {
				if ( !MainMenuManager.instance.fromReplay ) {
					_hiddenVP.overrideText = "?";
					_hiddenVP.noPop = true;
					_hiddenVP.noAutoPop = true;
				}
			}
		}

		// The null checks let Init run again on a new game, reusing the existing stats instead of
		// adding duplicates.
		if(vp == null) {
			vp = Stat.AddStat(vpParent, 0, "VP", null, null, StatSize.SIZE_CARD_STAT);
			vp.noMoveLayerWhenPop = true;
			vp.burstPrefab = GameEngine.instance.vpBurstParticle;
			vp.burstAudioClip = AudioManager.instance.clipPoints;
		}

		if(gold == null) {
			gold = Stat.AddStat(goldParent, 0, "GOLD", null, null, StatSize.SIZE_CARD_STAT);
			gold.burstPrefab = GameEngine.instance.goldBurstParticle;
			gold.burstAudioClip = AudioManager.instance.clipCoins;
		}

		_vpHidden = true;
		cardsSacrificed = new List<Card>();
		damageToAbsorb = 0;
		damageIndex = 0;
		conquestAttackers = new List<Stat>();
		damageValues = new List<int>();
		originalDamageValues = new List<int>();
		damageStats = new List<Stat>();
		ResetSelection();
		pendingCard = null;
		leftGame = false;
		// Cards left from the previous game are released before the lists are replaced, so they
		// are not simply dropped.
		foreach(Card c in cityDeck)
			c.Release();
		foreach(Card c in cityDiscards)
			c.Release();
		cityDeck = new List<Card>();
		cityDiscards = new List<Card>();
		alwaysPayBank = false;
		rivalCardTurns = new List<RivalCardTurn>();
		purchasedCards = new List<string>();

		// grr hack because layout groups are lame
		if(GameEngine.instance.GetPlayerByLocation(1) == this) {
			playerSummary.localPosition = new Vector3(playerSummary.localPosition.x, 4f, 0f);
		}
		else {
			playerSummary.localPosition = new Vector3(playerSummary.localPosition.x, 0f, 0f);
		}
	}

	/// <summary>
	/// Returns the separate hidden counter when conquest VPs are hidden, and the normal vp
	/// otherwise, so callers use one property in both modes.
	/// </summary>
	public Stat hiddenVP { 
		get {
			return GameEngine.HIDE_CONQUEST_VPS ? _hiddenVP : vp;
		}
	}
	

	/// <summary>
	/// Any running pulse is stopped, then the damage stats still under damagePos and the counters
	/// this player created are released.
	/// </summary>
	void OnDestroy () {
		if (damagePulseTween != null) {
			damagePulseTween.Rewind ();
			damagePulseTween.Kill ();
			damagePulseTween = null;
		}


		// The children are gathered into a list before any is released, so the transform is not
		// changed while it is still being enumerated.
		List<Stat> stats = new List<Stat> ();
		foreach (Transform child in damagePos) {
			Stat stat = child.GetComponent<Stat> ();
			if (stat) {
				stats.Add (stat);
			}
		}

		foreach (Stat stat in stats) {
			stat.Release();
		}

		if(_autoHideVPTween != null) {
			_autoHideVPTween.Kill(false);
			_autoHideVPTween = null;
		}

		if ( gold != null ) {
			gold.Release();
		}

		if ( vp != null ) {
			vp.Release();
		}

		if (GameEngine.HIDE_CONQUEST_VPS && _hiddenVP != null ) {
			_hiddenVP.Release();
		}

	}

	/// <summary>
	/// Does nothing unless conquest VPs are hidden. A show while already shown, or a hide while
	/// already hidden, is ignored. With autoHide, any earlier pending auto-hide is killed and a new
	/// one hides the counter after 2 seconds, so only one timer is live.
	/// </summary>
	public void ToggleHiddenVP( bool show, bool autoHide = false ) {
		if ( hiddenVP == null || !GameEngine.HIDE_CONQUEST_VPS ) return;

		if( show && _vpHidden ) {
			_vpHidden = false;
			hiddenVP.transform.DOLocalMoveX(50f, 0.5f);

			if(autoHide) {
				if(_autoHideVPTween != null) _autoHideVPTween.Kill();
				_autoHideVPTween = DOTween.Sequence();
				_autoHideVPTween.PrependInterval(2f).AppendCallback(
					() => 	{
				ToggleHiddenVP(false);
				_autoHideVPTween = null;
			}
				);
			}
		}
		else if( !show && !_vpHidden ) {
			_vpHidden = true;
			hiddenVP.transform.DOLocalMoveX(6f, 0.5f);
		}
	}

	/// <summary>
	/// The player at location 0 is the signed-in user. Any other player is taken to be the remote
	/// one.
	/// </summary>
	public string userID {
		get {
				if( GameEngine.instance.GetPlayerByLocation(0) == this ) {
					return MainMenuManager.instance.user.userID;
				}
				return NetworkPlayer.remotePlayerUserID;
		}
	}

	/// <summary>
	/// Returns 0 when this player's userID matches the ID recorded for net player 0, and 1
	/// otherwise. When that ID is missing it logs an error but still computes the result.
	/// </summary>
	public int netID {
		get {
				if( NetworkPlayer.userIDOfNetPlayer0 == null || NetworkPlayer.userIDOfNetPlayer0 == string.Empty ) {
					LogError.Log("Cannot determine player netID",true);
				}
				return NetworkPlayer.userIDOfNetPlayer0 == userID ? 0 : 1;
		}
	}

	/// <summary>
	/// The AIPlayer component is added only once, but its difficulty and weights are set again on
	/// every call. A null aiType means the balanced profile.
	/// </summary>
	public void AddAI( float difficulty, string aiType = null ) {
		if(aiType == null) aiType = AIWeights.AI_BALANCED_USERID;

		if( GetComponent<AIPlayer>() == null ) {
			gameObject.AddComponent<AIPlayer>();
		}

		GetComponent<AIPlayer>().difficulty = difficulty;
		GetComponent<AIPlayer>().aiWeights.Setup(aiType);
	}

	public void RemoveAI() {

		if( GetComponent<AIPlayer>() != null ) {
			Destroy( GetComponent<AIPlayer>() );
		}
	}



	/// <summary>
	/// Init must run first because it creates the gold and vp stats used just below. noPop is set
	/// around each Set so the starting values appear without a pop animation.
	/// </summary>
	public void OnGameStarted() {
		Init();
		gold.noPop = true;
		gold.Set(null, GameEngine.instance.initialGold);
		gold.noPop = false;

		vp.noPop = true;
		vp.Set(null, 0);
		vp.noPop = false;

		// Repeats the local-only display rule from Init for each new game: the local player sees
		// the real value, and the other player sees "?" with no pop.
		if( GameEngine.HIDE_CONQUEST_VPS ) {
			hiddenVP.gameObject.SetActive(true);
			hiddenVP.Set(null, 0);
			if( GameEngine.instance.GetPlayerByLocation(0) == this ) {
				hiddenVP.noPop = false;
			}
			else {
				hiddenVP.noPop = true;
				hiddenVP.overrideText = "?";
			}
		}
		ToggleHiddenVP(false);

		ToggleLargeRivalFace(true);
		
		resourcePool.AddIncome(null,GameEngine.instance.goldIncome);

		ResetSelection();
		RefreshUI();
		cursor.StartIdle();

		// Undoes any swap made by SetDrawPool in a previous game.
		currentDrawPool = originalDrawPool;

		district.Init();

		SetRivalCardTurns();

		// The emote button is shown only to the local player in a non-PvE game. RemoveAllListeners
		// keeps handlers from piling up when a later game wires the button again.
		if(this == GameEngine.instance.GetLocalPlayer() && !MainMenuManager.instance.isPvEGame) {
			emoteButton.SetActive (true);
			Button emoteBtn = emoteButton.GetComponentInChildren<Button> ();
			if (emoteBtn != null) {
				emoteBtn.onClick.RemoveAllListeners ();
				emoteBtn.onClick.AddListener( () => {
					MainMenuManager.instance.emoticonManager.ToggleEmotePanel();
				});
			}
		}
		else {
			emoteButton.SetActive (false);
		}
	}

	/// <summary>
	/// Gives each pinned card one even turn from 0 to 14, based on its phase: early {0,2}, medium
	/// {4,6,8,10}, late {12,14}, and none or any all eight. The card order and each candidate list
	/// are shuffled first.
	/// </summary>
	void SetRivalCardTurns() {
		rivalCardTurns = new List<RivalCardTurn> ();

		// Increase randomness by shuffling cards
		List<string> shuffledPinnedCards = new List<string>(pinnedRivalCards);
		GameEngine.Shuffle(shuffledPinnedCards, true);

		// Put them in random phases
		foreach (string pinnedCardID in shuffledPinnedCards) 
		{
			RivalCardTurn pinCard = new RivalCardTurn();
			pinCard.cardID = pinnedCardID;

			List<int> potentialTurns = new List<int>();

			PhaseEnum phaseToUse = GameData.instance.GetCardPhase(pinnedCardID);
			switch (phaseToUse) 
			{
			case PhaseEnum.PHASE_NONE:
			case PhaseEnum.PHASE_ANY:
			{
				potentialTurns = new List<int>{0,2,4,6,8,10,12,14};
				break;
			}
			case PhaseEnum.PHASE_EARLY:
			{
				potentialTurns = new List<int>{0,2};
				break;
			}
			case PhaseEnum.PHASE_MEDIUM:
			{
				potentialTurns = new List<int>{4,6,8,10};
				break;
			}
			case PhaseEnum.PHASE_LATE:
			{
				potentialTurns = new List<int>{12,14};
				break;
			}
			default:
				break;
			}
			GameEngine.Shuffle(potentialTurns, true);

			// Try not to be in the same turn as other rival cards this game
			foreach(RivalCardTurn rivalCardTurn in rivalCardTurns)
			{
				if(potentialTurns.Count > 1)
				{
					if(potentialTurns.Contains(rivalCardTurn.turn))
					{
						potentialTurns.Remove(rivalCardTurn.turn);
					}
				}
			}

			pinCard.turn = potentialTurns[0];

			rivalCardTurns.Add(pinCard);

			// A sample card is created only to log the metric, then released at once. The logged
			// index is the card's position in the unshuffled pinnedRivalCards.
			Card samplePinnedCard = GameData.instance.CreateCard(pinnedCardID);

			MetricsManager.instance.LogGameMetric(userID, "PlayWithPinnedCard", pinnedRivalCards.IndexOf(pinnedCardID), samplePinnedCard, null, string.Empty);
			samplePinnedCard.Release();
		}

		MetricsManager.instance.LogGameMetric(userID, "PlayWithRival", pinnedRivalCards.Count, null, null, rivalID);
	}

	/// <summary>
	/// Returns the ID scheduled for the current turnsTaken and removes that entry, or returns null
	/// when none matches. The break after Remove is needed, because going on with foreach over a
	/// changed list would throw.
	/// </summary>
	public string TurnHasRivalCard() {
		string retVal = null;

		foreach ( RivalCardTurn turn in rivalCardTurns )
		{
			if ( turn.turn == GameEngine.instance.turnsTaken ) {
				retVal = turn.cardID;
				rivalCardTurns.Remove(turn);
				break;
			}
		}

		return retVal;
	}

	/// <summary>
	/// Null reads as empty. A longer name returns only its first 15 characters, so a 20-character
	/// name shows its first 15.
	/// </summary>
	public string playerName {
		get {
			return _playerName == null ? string.Empty : _playerName.Substring(0, Mathf.Min(_playerName.Length,15));
		}
		set {
			_playerName = value;
		}
	}
	
	/// <summary>
	/// The target scale is the small face's size divided by the large card's size on each axis, so
	/// the card shrinks to cover the small image exactly. For example, 72 over 288 gives 0.25. The
	/// large view is hidden by an action queued after the move.
	/// </summary>
	public void AnimateFaceLargeToSmall( PendingAction2 invoker  ) {
		CardEffects cardFX = rivalFaceLargeParent.GetComponentInChildren<CardEffects>();
		cardFX.MoveAndScaleTo(invoker, rivalFaceImage.transform.position, new Vector3(rivalFaceImage.GetComponent<RectTransform>().sizeDelta.x / cardFX.GetComponent<RectTransform>().sizeDelta.x,rivalFaceImage.GetComponent<RectTransform>().sizeDelta.y / cardFX.GetComponent<RectTransform>().sizeDelta.y,1f));
		AnimationManager2.AddAction( 
		(PendingAction2 tempInvoker) => {
			ToggleLargeRivalFace(false);
		}
		, invoker );
	}
	
	/// <summary>
	/// The large card is first snapped to the small face's size and position, then grown back to
	/// scale 1 at its own parent.
	/// </summary>
	public void AnimateFaceSmallToLarge( PendingAction2 invoker ) {
		ToggleLargeRivalFace(true);

		CardEffects cardFX = rivalFaceLargeParent.GetComponentInChildren<CardEffects>();
		cardFX.transform.localScale = new Vector3(rivalFaceImage.GetComponent<RectTransform>().sizeDelta.x / cardFX.GetComponent<RectTransform>().sizeDelta.x,rivalFaceImage.GetComponent<RectTransform>().sizeDelta.y / cardFX.GetComponent<RectTransform>().sizeDelta.y,1f);
		cardFX.transform.position = rivalFaceImage.transform.position;
		cardFX.MoveAndScaleTo(invoker, rivalFaceLargeParent.position, new Vector3(1f,1f,1f));
	}

	/// <summary>
	/// The district card list is taken at call time, and the undiscarding happens when the queued
	/// action runs.
	/// </summary>
	public void UndiscardAllCards(PendingAction2 invoker) {
		List<Card> cards = district.GetCards();
		AnimationManager2.AddAction( 
		(PendingAction2 tempInvoker) => {
			foreach(Card card in cards) {
				if(card.discardedPreResolution) {
					card.UndiscardPreResolution(tempInvoker, true);
				}
			}
		}
		, invoker );
	}

	public void RestoreAllCards(PendingAction2 invoker) {
		List<Card> cards = district.GetCards();
		AnimationManager2.AddAction( 
		(PendingAction2 tempInvoker) => {
			foreach(Card card in cards) {
				card.OnRestoration(tempInvoker);
			}
		}
		, invoker );
	}

	// Cards that are eligible to be redrawn
	public List<Card> GetEligibleCityCardsForCurrentRound() {
		// From round 2 on, a discard placed in both of the two previous rounds is skipped. For
		// example, in round 5 a card placed in rounds 3 and 4 is excluded, and one placed only in
		// round 4 is eligible. In rounds 0 and 1 every discard is eligible.
		List<Card> eligibleCards = new List<Card>();

		foreach(Card card in cityDiscards) {
			if(GameEngine.instance.currentRound >= 2 && card.roundsPlaced.Contains(GameEngine.instance.currentRound-1) && card.roundsPlaced.Contains(GameEngine.instance.currentRound-2)) {
				//ignore, can't redraw it this round
				continue;
			}
			eligibleCards.Add(card);
		}

		return eligibleCards;
	}

	/// <summary>
	/// Every discard becomes the shuffled deck, and cityDiscards gets a fresh list so the two piles
	/// do not share one list.
	/// </summary>
	public void PrepareCityForFinalTurn(PendingAction2 invoker) {
		cityDeck = cityDiscards;
		GameEngine.Shuffle(cityDeck, true);
		cityDiscards = new List<Card>();
		originalDrawPool.DiscardDrawnCards( invoker, false );
	}

	/// <summary>
	/// Counts cards whose cardID is "waste" across both city piles.
	/// </summary>
	public int NumWasteDeckCards() {
		List<Card> deckCards = GetDeckCards();
		int count = 0;
		foreach(Card deckCard in deckCards) {
			if(deckCard.cardID == "waste") {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Counts cards whose type is "Ruins" across both city piles.
	/// </summary>
	public int NumRuinedDeckCards() {
		List<Card> deckCards = GetDeckCards();
		int count = 0;
		foreach(Card deckCard in deckCards) {
			if(deckCard.type == "Ruins") {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// A player with more waste cards than the opponent may redraw one waste card, and otherwise
	/// none. Ruins follow the same rule. For example, with 3 wastes against the opponent's 1, the
	/// first eligible waste passes the filter and the rest are skipped.
	/// </summary>
	public void DrawCityCards(PendingAction2 invoker) {
		// Wastes
		int numWasteCards = NumWasteDeckCards();		
		int numOppWasteCards = GameEngine.instance.GetOtherPlayer(this).NumWasteDeckCards();
		
		int wasteToRemove = numWasteCards > numOppWasteCards ? 1 : 0;

		// Ruins
		int numRuinedCards = NumRuinedDeckCards();		
		int numOppRuinedCards = GameEngine.instance.GetOtherPlayer(this).NumRuinedDeckCards();

		int ruinedToRemove = numRuinedCards > numOppRuinedCards ? 1 : 0;

		List<Card> eligibleCards = GetEligibleCityCardsForCurrentRound();

		// filter out Waste and Ruins cards
		List<Card> filteredCards = new List<Card>();

		foreach (Card card in eligibleCards)
		{
			if(card.cardID == "waste") 
			{
				if(wasteToRemove > 0)
				{
					wasteToRemove--;
				}
				else
				{
					continue;
				}
			}
			if(card.type == "Ruins") 
			{
				if(ruinedToRemove > 0)
				{
					ruinedToRemove--;
				}
				else
				{
					continue;
				}
			}
			filteredCards.Add(card);
		}

		// If the filter leaves fewer than 4 cards, the full eligible list is used, waste and ruins
		// included.
		if (filteredCards.Count < 4) {
			filteredCards = eligibleCards;
		}
		GameEngine.Shuffle(filteredCards,true);
		// A campaign level may reorder the shuffled list, and the front of the result decides
		// which cards are drawn.
		if (GameEngine.instance.campaignLevel != null ) {
			filteredCards = GameEngine.instance.campaignLevel.ReorderCityRedrawCards(filteredCards);
		}

		for(int i = 0; i < 4; i++) {
			if(filteredCards.Count < 1) {
				break;
			}
			// Up to 4 cards come off the front. Each is removed from cityDiscards at once, but
			// placed in the district by a queued action. Since card is declared inside the loop,
			// each action keeps its own card.
			Card card = filteredCards[0];
			filteredCards.Remove(card);
			cityDiscards.Remove(card);
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				district.PlaceCard(tempInvoker, card, false);
			}
			, invoker );
		}
	}

	/// <summary>
	/// Lays out a copy of cityDiscards across 80% of the player's width. When sorted, cards are
	/// ordered by type, then by the string made of cardID and the count of roundsPlaced.
	/// </summary>
	public void DisplayAllCityCards(PendingAction2 invoker, bool slowOverlapDelay, bool sorted) {
		List<Card> cards = new List<Card>(cityDiscards);

		if(sorted) {
			cards.Sort(
			(Card x, Card y) => {
				int compareTypeResult = x.type.CompareTo(y.type);
				if(compareTypeResult == 0) {
					return (x.cardID + x.roundsPlaced.Count).CompareTo(y.cardID + y.roundsPlaced.Count);
				}
				return compareTypeResult;
			});
		}

		// With one row, the centre of card i is (i + 0.5 - n/2) times the spacing. For example, 4
		// cards sit at -1.5, -0.5, 0.5 and 1.5 spacings, at the height of district slot 4.
		float xOffset = GetComponent<RectTransform>().sizeDelta.x*0.8f / cards.Count;
		if(GameEngine.instance.cityFull) {
			xOffset = GetComponent<RectTransform>().sizeDelta.x*0.8f / (cards.Count/2f);
		}
		for(int i = 0; i < cards.Count; i++) {
			int index = i;
			Card card = cards[i];
			float y = district.transform.TransformPoint(district.GetPosForSlot(4)).y;
			Vector3 placementPos = new Vector3((index + 0.5f - cards.Count/2f)*xOffset,0f,0f);
			// When the city is full the cards form two rows of n/2 with double spacing. For
			// example, with 16 cards, cards 8 to 15 restart at index 0 at the height of slot 0, at
			// (index + 0.5 - 4) spacings. Each card's move is delayed by FAST_OVERLAP_DELAY times
			// i, tripled when slowOverlapDelay is set.
			if(GameEngine.instance.cityFull) {
				if(i >= cards.Count/2) {
					index = i-cards.Count/2;
					y = district.transform.TransformPoint(district.GetPosForSlot(0)).y;
				}
				placementPos = new Vector3((index + 0.5f - cards.Count/4f)*xOffset,0f,0f);
			}
			placementPos = transform.parent.TransformPoint(placementPos);
			placementPos.y = y;
			card.MoveToNewParent(invoker, transform, placementPos, false, false, AudioManager.instance.clipDeal, null, AnimationManager2.FAST_OVERLAP_DELAY*i*(slowOverlapDelay ? 3 : 1) );
		}
	}

	/// <summary>
	/// Uses the same sort as DisplayAllCityCards so the stagger follows the displayed order. It
	/// runs after DrawCityCards has taken the drawn cards out of cityDiscards, so only the unused
	/// ones move offscreen.
	/// </summary>
	public void HideUnusedCityCards(PendingAction2 invoker, bool slowOverlapDelay, bool sorted) {
		List<Card> cards = new List<Card>(cityDiscards);

		if(sorted) {
			cards.Sort(
				(Card x, Card y) => {
				int compareTypeResult = x.type.CompareTo(y.type);
				if(compareTypeResult == 0) {
					return (x.cardID + x.roundsPlaced.Count).CompareTo(y.cardID + y.roundsPlaced.Count);
				}
				return compareTypeResult;
			});
		}

		for(int i = 0; i < cards.Count; i++) {
			Card card = cards[i];
			card.MoveToNewParent(invoker, offscreenCards, null, false, false, null, AudioManager.instance.clipDeal, AnimationManager2.FAST_OVERLAP_DELAY*i*(slowOverlapDelay ? 3 : 1) );
		}
	}

	/// <summary>
	/// Returns a new list with the discards first, then the deck.
	/// </summary>
	public List<Card> GetDeckCards() {
		List<Card> deckCards = new List<Card>();
		deckCards.AddRange(cityDiscards);
		deckCards.AddRange(cityDeck);
		return deckCards;
	}
	
	/// <summary>
	/// The new pool starts where the old one was. It is reparented to the grandparent, keeping its
	/// world position. With move, it tweens there and then goes under this player and swaps decks.
	/// Without move, it is placed there at once.
	/// </summary>
	public void SetDrawPool(PendingAction2 invoker, DrawPool drawPool, bool move) {
		drawPool.RefreshUI();
		Vector3 startPos = currentDrawPool.transform.position;
		currentDrawPool = drawPool;
		currentDrawPool.currentPlayer = this;
		currentDrawPool.transform.SetParent(transform.parent.parent, true);
		if(move) {
			Tween tween = currentDrawPool.transform.DOMove(startPos, AnimationManager2.MOVE_DURATION);
			AnimationManager2.AddTween(tween, invoker);

			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				currentDrawPool.transform.SetParent(transform, true);
				currentDrawPool.HandleSwapDecks(tempInvoker);
				currentDrawPool.RefreshUI();
			}
			, invoker );
		}
		else {
			currentDrawPool.transform.position = startPos;
		}
	}

	public List<string> GetResourcesNeeded(List<string> resources) {
		return GetResourcesNeeded(resources, null);
	}

	/// <summary>
	/// Works on a copy of the cost list. Callers read generatedResources afterward as the resources
	/// this player's pool supplied, and the returned list as what is still unpaid.
	/// </summary>
	public List<string> GetResourcesNeeded(List<string> resources, List<string> generatedResources) {
		List<string> resourcesNeeded = new List<string>(resources);
		resourcesNeeded = resourcePool.ModifyCardCost(resourcesNeeded, generatedResources);
		return resourcesNeeded;
	}

	public void RefreshUI() {

		// hack to prevent error after destroying GameEngine in replay
		if(!GameEngine.instance) return;
		playerNameText.text = playerName;

		// When only hi-res sprites are in use, the face sprite key gets a "72" suffix.
		if ( SpriteReferences.instance.usingHiResOnly ) {
			SpriteReferences.SetSprite(Rival.RivalIDToSpriteKey(rivalID)+"72",rivalFaceImage);
		}
		else {
			SpriteReferences.SetSprite(Rival.RivalIDToSpriteKey(rivalID),rivalFaceImage);
		}

		rivalFaceImage.GetComponent<RivalFace>().rivalID = rivalID;

		if(rivalID != null && rivalID != string.Empty) {
			SpriteReferences.SetSprite("rivalCardBorder"+MetagameManager.RarityToString(GameData.instance.GetRivalByID(rivalID).rarity),rivalFaceBGImage);
			// The large rival card is created only once and is updated on later refreshes.
			if(rivalFaceLargeParent.childCount == 0) {
				GameObject rivalCard = Instantiate(rivalCardPrefab);
				rivalCard.transform.SetParent(rivalFaceLargeParent, false);
				rivalCard.transform.localPosition = new Vector3(0f,0f,0f);
			}
			rivalFaceLargeParent.GetComponentInChildren<RivalCard>(true).SetRivalID(rivalID);
			rivalFaceLargeParent.GetComponentInChildren<RivalCard>(true).RefreshUI(null);
		}
		// The cursor is active only when input is not blocked, the state is placing and the
		// selection is not yet ready.
		cursor.active = false;
		if(!GameEngine.instance.inputBlocked) {
			if(GameEngine.instance.state == StateEnum.STATE_PLACING) {
				cursor.active = !IsSelectionReady();
			}
			if(GameEngine.instance.state == StateEnum.STATE_COMBAT) {
				cursor.active = false;
			}
		}
	}
	
	/// <summary>
	/// Sums the current durability of the cards chosen so far for sacrifice.
	/// </summary>
	int GetDurabilitySacrificed() {
		int durabilitySacrificed = 0;
		foreach(Card card in cardsSacrificed) {
			durabilitySacrificed += card.GetCurrentDurability();
		}
		return durabilitySacrificed;
	}
	
	/// <summary>
	/// Adds up the current durability, floored at 0, of every non-discarded card with a base
	/// durability above 0. Returns true when that total cannot cover damageToAbsorb. For example,
	/// cards of 3 and 2 against 5 damage give true.
	/// </summary>
	public bool AllCardsMustBeSacrificed() {
		List<Card> cards = district.GetCards();
		int totalDurability = 0;
		foreach(Card card in cards) {
			if(card.durability > 0 && !card.discardedPreResolution) {
				totalDurability += Mathf.Max(0,card.GetCurrentDurability());
			}
		}
		return totalDurability <= damageToAbsorb;
	}
	
	/// <summary>
	/// Combat is done when every damage value has been assigned, or when no card has durability
	/// left after its pending damage.
	/// </summary>
	public bool DoneWithCombat() {
		return GetCurrentDamageValue() == -1 || EnoughCardsSacrificed();
	}

	/// <summary>
	/// Also true for an empty district, because the loop finds no card that could take more damage.
	/// </summary>
	bool EnoughCardsSacrificed() {
		List<Card> cards = district.GetCards();
		foreach(Card card in cards) {
			if(!card.discardedPreResolution && card.GetCurrentDurability()- card.pendingDamage > 0) {
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Random candidates are added until 4 cards are sacrificed, or their durability reaches
	/// damageToAbsorb, or no candidates remain.
	/// </summary>
	void AutoSacrificeCards() {
		List<Card> cards = district.GetCards();
		List<Card> cardsToSacrifice = new List<Card>();
		foreach(Card card in cards) {
			if(card.durability > 0 && !card.discardedPreResolution && !cardsSacrificed.Contains(card)) {
				cardsToSacrifice.Add(card);
			}
		}
		while(cardsSacrificed.Count < 4 && GetDurabilitySacrificed() < damageToAbsorb && cardsToSacrifice.Count > 0) {
			Card cardToSacrifice = cardsToSacrifice[GameRandom.Range(0,cardsToSacrifice.Count)];
			cardsSacrificed.Add(cardToSacrifice);
			cardsToSacrifice.Remove(cardToSacrifice);
		}
	}
	
	/// <summary>
	/// Four stats per row at 40-unit steps, with x from -40 to 80 and rows going down from y 40.
	/// For example, stat 5 lands at (0, 0).
	/// </summary>
	void LayoutDamages() {
		for(int i = 0; i < damageStats.Count; i++) {
			Transform statTransform = damageStats[i].transform;
			float x = -1+i%4;
			float y = 1-Mathf.FloorToInt(i/4f);
			statTransform.localPosition = new Vector3(x*40f,y*40f,0f);
		}
	}
	
	/// <summary>
	/// On the initial setup, the positive attacks of non-discarded opposing cards are collected in
	/// descending order. On a reset (initialSetup false), damageValues is rebuilt from the stored
	/// values, no cards are matched, and the stats show at once without flying in.
	/// </summary>
	void SetupDamages(PendingAction2 invoker, bool initialSetup, List<Card> opposingCards) {
		List<Card> cards = new List<Card>();
		if(initialSetup) {
			originalDamageValues = new List<int>();
			foreach(Card card in opposingCards) {
				if(!card.discardedPreResolution && card.GetCurrentAttack() > 0) {
					originalDamageValues.Add(card.GetCurrentAttack());
					cards.Add(card);
				}
			}
			originalDamageValues.Sort();
			originalDamageValues.Reverse();
			damageValues = new List<int>(originalDamageValues);
			damageStats = new List<Stat>();
		}
		damageIndex = 0;
		for(int i = 0; i < damageValues.Count; i++) {
			int value = damageValues[i];

			Stat stat;
			stat = Stat.AddStat(damagePos, value, "ATTACK", null, null, StatSize.SIZE_FLYING);

			if(stat) {
				damageStats.Add(stat);
				// Each stat is matched to the first unmatched card with the same attack, then
				// hidden so it can fly in from that card. Removing the card before the break makes
				// equal values match different cards.
				foreach(Card card in cards) {
					if(card.GetCurrentAttack() == value) {
						stat.gameObject.SetActive(false);

						cards.Remove(card);
						stat.damageSource = card;
						break;
					}
				}
			}
			
		}
		LayoutDamages();

		// Only stats with a source fly in, each OVERLAP_DELAY after the last one. A queued action
		// shows the real stat once its flying copy has been sent.
		if(initialSetup) {
			int i = 0;
			foreach(Stat start in damageStats) {
				Stat moveStat = start;
				if(moveStat.damageSource) {
					Stat flyStat = Stat.AddStat(null,moveStat.amount,"ATTACK",null, null, StatSize.SIZE_FLYING);
					FlyingIconManager.instance.FlyIcon(invoker, flyStat, moveStat.damageSource.attStat.transform.position, moveStat.transform.position, i*AnimationManager2.OVERLAP_DELAY, AnimationManager2.MOVE_DURATION, null);
					AnimationManager2.AddAction( 
					(PendingAction2 tempInvoker) => {
						moveStat.gameObject.SetActive(true);
					}
					, invoker );
					i++;
				}
			}
		}
		HighlightCurrentDamageStat();
		// Pending damage on every district card is cleared, so assignment starts over against
		// these stats.
		foreach(Card card in district.GetCards()) {
			card.pendingDamage = 0;
			card.RefreshUI();
			card.RefreshDurabilityIconForCombat();
		}
	}

	/// <summary>
	/// When the queued action runs, the attacking cards are sorted by ascending attack. Each gets a
	/// hidden stat laid right to left from the right edge of attackersParent, 0.6 stat widths
	/// apart, so the stat at i = 2 sits 1.2 widths in from the edge. Each stat appears once its
	/// flying copy has gone.
	/// </summary>
	public void StartConquests(PendingAction2 invoker, Transform attackersParent) {
		AnimationManager2.AddAction( 
		(PendingAction2 tempInvoker) => {
			List<Card> cards = district.GetCards();
			cards.Sort(
			(Card x, Card y) => {
				return x.GetCurrentAttack().CompareTo(y.GetCurrentAttack());
			});
			int i = 0;
			conquestAttackers = new List<Stat>();
			foreach(Card card in cards) {
				if(!card.discardedPreResolution && card.GetCurrentAttack() > 0) {
					Stat localStat;
					localStat = Stat.AddStat(attackersParent, card.GetCurrentAttack(),"ATTACK",null, null, StatSize.SIZE_CARD_STAT);
					Vector3 loc = new Vector3(attackersParent.GetComponent<RectTransform>().sizeDelta.x/2f,0f,0f);
					loc.x -= Stat.statSizes[StatSize.SIZE_CARD_STAT].size.x*0.6f*i;
					localStat.transform.localPosition = loc;
					localStat.gameObject.SetActive(false);
					Stat flyStat = Stat.AddStat(null, card.GetCurrentAttack(),"ATTACK",null, null, StatSize.SIZE_CARD_STAT);
					FlyingIconManager.instance.FlyIcon(tempInvoker, flyStat, card.attStat.transform.position, localStat.transform.position, i*AnimationManager2.OVERLAP_DELAY, AnimationManager2.MOVE_DURATION, null);
					AnimationManager2.AddAction( 
					(PendingAction2 tempInvoker2) => {
						localStat.gameObject.SetActive(true);
					}
					, tempInvoker );
					i++;
					conquestAttackers.Add(localStat);
				}
			}
		}
		, invoker );
	}

	public void StopConquests() {
		foreach(Stat attacker in conquestAttackers) {
			RemoveStat(attacker);
		}
		conquestAttackers = new List<Stat>();
	}

	/// <summary>
	/// The face enlargement and damage setup are queued, but RefreshUI runs at once, before either
	/// of them.
	/// </summary>
	public void StartCombat(PendingAction2 invoker, List<Card> opposingCards) {
		AnimationManager2.AddAction( 
		(PendingAction2 tempInvoker) => {
			AnimateFaceSmallToLarge(tempInvoker);
		}
		, invoker );
		AnimationManager2.AddAction( 
		(PendingAction2 tempInvoker) => {
			SetupDamages(tempInvoker,true,opposingCards);
		}
		, invoker );
		RefreshUI();
	}

	public void ToggleLargeRivalFace(bool large) {
		rivalFaceImage.gameObject.SetActive(!large);
		rivalFaceBGImage.gameObject.SetActive(!large);
		rivalFaceLargeParent.gameObject.SetActive(large);
	}
										
	/// <summary>
	/// Only one pulse runs at a time: the old one is rewound and killed before the current stat, if
	/// any, pulses to 1.5 times its size every 0.5 seconds.
	/// </summary>
	void HighlightCurrentDamageStat() {
		if (damagePulseTween != null) {
			damagePulseTween.Rewind ();
			damagePulseTween.Kill ();
			damagePulseTween = null;
		}

		Stat currentStat = GetCurrentDamageStat ();
		if ( currentStat )
			damagePulseTween = currentStat.bgImage.transform.DOScale (new Vector3 (1.5f, 1.5f, 1f), 0.5f).SetLoops(-1, LoopType.Yoyo);
	}
	
	/// <summary>
	/// -1 means every value has been assigned. TrySacrificeCard and DoneWithCombat rely on it.
	/// </summary>
	public int GetCurrentDamageValue() {
		if(damageIndex > -1 && damageIndex < damageValues.Count) {
			return damageValues[damageIndex];
		}
		return -1;
	}
	
	Stat GetCurrentDamageStat() {
		if(damageIndex > -1 && damageIndex < damageStats.Count) {
			return damageStats[damageIndex];
		}
		return null;
	}
	
	/// <summary>
	/// Changes damageToAbsorb and the amount shown on each existing damage stat by the same delta.
	/// The damageValues list is not changed.
	/// </summary>
	public void AdjustDamageToAbsorb(int delta) {
		damageToAbsorb += delta;
		foreach(Stat stat in damageStats) {
			if(stat) {
				// add without animation
				stat.Add(null, delta);
				stat.RefreshUI();
			}
		}
	}
	
	/// <summary>
	/// The random sacrifices are picked at once, and the damage animation is queued after them.
	/// </summary>
	public void StopCombat(PendingAction2 invoker) {
		AutoSacrificeCards();
		AnimationManager2.AddAction(AnimateDamage, invoker );
	}
	
	/// <summary>
	/// One action is queued per stat. A stat with a target flies to that card's durability stat and
	/// then deals its amount; a stat with no target is removed. RefreshUI is queued after all of
	/// them.
	/// </summary>
	public void AnimateDamage(PendingAction2 invoker) {
		for(int i = 0; i < damageStats.Count; i++) {
			int localI = i;
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				Stat stat = damageStats[localI];
		
				if(stat.damageTarget) {
					Card localDamageTarget = stat.damageTarget;
					FlyingIconManager.instance.FlyIcon(tempInvoker, stat, stat.transform.position, stat.damageTarget.durStat.transform.position, 0f, AnimationManager2.MOVE_DURATION, null);
					AnimationManager2.AddAction( 
					(PendingAction2 tempInvoker2) => {
						localDamageTarget.Damage(tempInvoker2, stat.amount, false, true, true);
					}
					, tempInvoker );
				}
				else {
					RemoveStat(stat);
				}
			}
			, invoker );
		}
		AnimationManager2.AddAction( 
		(PendingAction2 tempInvoker) => {
			RefreshUI();
		}
		, invoker );
	}
	
	/// <summary>
	/// The stat is detached and its tweens killed before release, so no running tween goes on
	/// moving it afterward.
	/// </summary>
	public void RemoveStat(Stat stat) {
		stat.transform.SetParent(null, false);
		stat.DOKill();
		stat.transform.DOKill();
		stat.Release();
	}
	
	public void ResetSelection() {
		pendingCardSelection = Direction.NONE;
		selectionReady = false;
		cardsSacrificed = new List<Card>();
		RefreshUI();
	}

	/// <summary>
	/// Needs both the ready flag and a card still present in the pool at the chosen direction.
	/// </summary>
	public bool IsSelectionReady() {
		if(!selectionReady) return false;
		Card c = currentDrawPool.GetCardByDirection(pendingCardSelection);
		if(c == null) return false;
		return true;
	}

	/// <summary>
	/// Resets only the data, not the damage stats or the UI, which matches TrySacrificeCard's
	/// simulateAI mode that likewise leaves stats untouched.
	/// </summary>
	public void AIResetSacrifices() {
		cardsSacrificed = new List<Card>();
		foreach(Card card in district.GetCards()) {
			card.pendingDamage = 0;
		}
		damageValues = new List<int>(originalDamageValues);
		damageIndex = 0;
	}
	
	/// <summary>
	/// A full reset: the stats are removed and rebuilt from the stored values without any fly-in,
	/// then input is accepted again.
	/// </summary>
	public void ResetCombat() {
		cardsSacrificed = new List<Card>();
		foreach(Card card in district.GetCards()) {
			card.pendingDamage = 0;
			card.RefreshUI();
		}
		foreach(Stat stat in damageStats) {
			RemoveStat(stat);
		}
		damageValues = new List<int>(originalDamageValues);
		damageStats = new List<Stat>();
		SetupDamages(null, false, null);
		RefreshUI();
		GameEngine.instance.AcceptInput();
	}
	
	/// <summary>
	/// A tap only flashes in combat, and accepts input. A long tap undoes the current combat
	/// assignment or draft choice. A real swipe is routed by game state.
	/// </summary>
	public void HandleSwipeInput(Direction direction) {
		if(direction == Direction.TAP) {
			if(GameEngine.instance.state == StateEnum.STATE_COMBAT) {
				cursor.Flash(false);
			}
			else if(GameEngine.instance.state == StateEnum.STATE_PLACING) {
			}
			GameEngine.instance.AcceptInput();
		}
		else if(direction == Direction.LONG_TAP) {
			if(GameEngine.instance.state == StateEnum.STATE_COMBAT) {
				ResetCombat();
				cursor.Flash(true);
			}
			else if(GameEngine.instance.state == StateEnum.STATE_PLACING) {
				ResetSelection();
				cursor.Flash(true);
				GameEngine.instance.AcceptInput();
			}
		}
		else  { // real swipe
			if(GameEngine.instance.state == StateEnum.STATE_PLACING) {
				HandlePlacementInput(direction);
			}
			else if(GameEngine.instance.state == StateEnum.STATE_COMBAT) {
				HandleCombatInput(direction);
			}
			else {
				GameEngine.instance.AcceptInput();
			}
		}
	}

	/// <summary>
	/// Once the assignment finishes combat, the engine takes over. Otherwise input reopens, and a
	/// local player who is out of time triggers the timeout.
	/// </summary>
	void HandleCombatInput(Direction direction) {
		TrySacrificeCard(direction);
		if(DoneWithCombat()) {
			GameEngine.instance.HandlePlayerCombatDone();
		}
		else {
			GameEngine.instance.AcceptInput();

			if(GameEngine.instance.GetLocalPlayer() == this && GameEngine.instance.OutOfTime()) {
				GameEngine.instance.OnRanOutOfTime();
			}
		}
	}

	/// <summary>
	/// A direction maps to a district slot: up 0, down 1, left 2, right 3, and diagonals 4 to 7.
	/// Any other direction gives slot -1. cardOverride skips the mapping.
	/// </summary>
	public void TrySacrificeCard(Direction direction, Card cardOverride = null, bool simulateAI = false) {
		Card card = null;
		bool cardSplit = false;
		if(cardOverride != null) {
			card = cardOverride;
		}
		else {
			int slot = -1;
			switch(direction) {
			case Direction.DOWN:
				slot = 1;
				break;
			case Direction.UP:
				slot = 0;
				break;
			case Direction.LEFT:
				slot = 2;
				break;
			case Direction.RIGHT:
				slot = 3;
				break;
			case Direction.UPPER_LEFT:
				slot = 4;
				break;
			case Direction.UPPER_RIGHT:
				slot = 5;
				break;
			case Direction.LOWER_LEFT:
				slot = 6;
				break;
			case Direction.LOWER_RIGHT:
				slot = 7;
				break;
			}
			card = district.GetCardForSlot(slot);
		}
		// A card takes the current value only if it is not discarded, still has durability after
		// its pending damage, and a value remains to assign.
		if(card && !card.discardedPreResolution && card.GetCurrentDurability() - card.pendingDamage > 0 && GetCurrentDamageValue() != -1) {
			int remainingDurability = card.GetCurrentDurability() - card.pendingDamage;
			Stat damageStat = null;
			int currentDamageValue = GetCurrentDamageValue();
			card.pendingDamage += currentDamageValue;
			card.RefreshUI();
			if(!simulateAI) {
				damageStat = GetCurrentDamageStat();
				if(damageStat == null) {
					LogError.Log("null damage stat",false);
					damageIndex++;
					return;
				}
				damageStat.damageTarget = card;
			}
			// A value more than twice the card's remaining durability splits. The card keeps the
			// ceiling of half, and the floor is inserted as the next value. For example, 7 on a
			// card with 3 left: 3.5 > 3, so the entry becomes 4 and 3 comes next. A value of 6
			// would not split.
			if(currentDamageValue/2f > remainingDurability) {
				cardSplit = true;

				int oppDamageValue = Mathf.FloorToInt(currentDamageValue/2f);
				damageValues.Insert(damageIndex+1, oppDamageValue);
				int sacDamageValue = Mathf.CeilToInt(currentDamageValue/2f);
				damageValues[damageIndex] = sacDamageValue;
				if(!simulateAI) {

					Stat newStat = Stat.AddStat(damagePos, damageValues[damageIndex+1],"ATTACK",null, null, StatSize.SIZE_FLYING);
					if(newStat) {
						damageStats.Insert(damageIndex+1, newStat);
					}
					// The sibling order is kept the same as the list order.
					newStat.transform.SetSiblingIndex(damageIndex+1);
					damageStat.counter.Set(damageValues[damageIndex]);
					LayoutDamages();
					FloatingText.Show(newStat.transform.position, "Split!", ColorEnum.White);
				}
			}
			// Advancing after a split makes the inserted half the next value to assign.
			damageIndex++;
			if(!simulateAI) {
				HighlightCurrentDamageStat();
				RefreshUI();
				cursor.Flash(true);
				if(GameEngine.instance.GetLocalPlayer() == this) {
					card.GetComponent<CardEffects>().GlowBurst();
					TutorialManager.instance.TriggerTutorial(TutorialTrigger.DAMAGE_ASSIGNED);

					if(cardSplit) {
						TutorialManager.instance.TriggerTutorial(TutorialTrigger.DAMAGE_SPLIT);
					}
					else if(GetCurrentDamageStat() != null) {
						TutorialManager.instance.TriggerTutorial(TutorialTrigger.DAMAGE_TO_ASSIGN);
					}

					foreach(Card targetCard in district.GetCards()) {
						targetCard.RefreshDurabilityIconForCombat();
					}
				}
			}
		}
		else {
			cursor.Flash(false);
		}
	}

	/// <summary>
	/// Acts only when no card is chosen yet. Input is suspended while the choice resolves. A full
	/// district, an empty direction or an undraftable card rejects the swipe and reopens input.
	/// </summary>
	void HandlePlacementInput(Direction direction) {
		PendingAction2 playInvoker = AnimationManager2.GetNewRootAction();
		if(pendingCardSelection == Direction.NONE) {
			GameEngine.instance.SuspendInput();
			Card card = currentDrawPool.GetCardByDirection(direction);
			if(district.IsFull() || card == null || card.undraftable) {
				cursor.Flash(false);
				ResetSelection();
				GameEngine.instance.AcceptInput();
			}
			else {
				cursor.Flash(true);
				pendingCardSelection = direction;
				RefreshUI();

				// Triggers
				TutorialManager.instance.TriggerTutorial(TutorialTrigger.ANY_DRAFT_CARD_TAPPED);						
				if(pendingCardSelection ==  Direction.LEFT) {
					TutorialManager.instance.TriggerTutorial(TutorialTrigger.LEFT_DRAFT_CARD_TAPPED);		
				}
				else if(pendingCardSelection == Direction.RIGHT) {
					TutorialManager.instance.TriggerTutorial(TutorialTrigger.RIGHT_DRAFT_CARD_TAPPED);		
				}
				else if(pendingCardSelection == Direction.UP) {
					TutorialManager.instance.TriggerTutorial(TutorialTrigger.TOP_DRAFT_CARD_TAPPED);		
				}
				else if( pendingCardSelection == Direction.DOWN ) {
					TutorialManager.instance.TriggerTutorial(TutorialTrigger.BOTTOM_DRAFT_CARD_TAPPED);		
				}

				// Abilities and focus clearing go on the same root action, before the step that
				// finishes the selection.
				GameEngine.instance.TriggerAllCardAbilities(playInvoker, AbilityTrigger.SELECT_DRAFT_CARD, card);
				AnimationManager2.AddAction( 
				(PendingAction2 tempInvoker) => {
					FocusManager.instance.ClearCardFocus(tempInvoker);
				}
				, playInvoker );
				AnimationManager2.AddAction( 
				(PendingAction2 tempInvoker) => {
					// Checked again when the queued action runs, in case the selection was reset
					// after the swipe.
					if(pendingCardSelection != Direction.NONE) {
						selectionReady = true;

						if(GameEngine.instance.GetLocalPlayer() == this) {
							CardEffects cardFX = card.GetComponent<CardEffects>();
							cardFX.StopGlow();
							cardFX.GlowBurst();
							cardFX.StartSelectedGlow();
						}
						if(GameEngine.instance.GetLocalPlayer() == this) {
							TutorialManager.instance.TriggerTutorial(TutorialTrigger.ANY_CARD_DRAFTED);
						}
					}

					RefreshUI();
					// A ready selection hands control to the engine, and otherwise input reopens.
					if(IsSelectionReady()) {
						GameEngine.instance.HandlePlayerSelection();
					}
					else {
						GameEngine.instance.AcceptInput();
					}
				}
				, playInvoker );
			}
		}
		else {
			GameEngine.instance.AcceptInput();
		}
	}
	
	/// <summary>
	/// A card that cannot be placed becomes waste. Inside the queued action, pendingCard then
	/// points to its replacement, and goldPerWaste flies to the player's gold. The metric is logged
	/// at once.
	/// </summary>
	public void CheckPurchaseAndWaste(PendingAction2 invoker) {
		pendingCard = currentDrawPool.GetCardByDirection(pendingCardSelection);
		if(!district.CanPlaceCard(pendingCard)) {
			pendingCard.TurnToWasteOrRuins(invoker, true, "Waste");
			GameEngine.instance.stats.AddStat(GameStats.STAT_WASTE,this,1);
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				pendingCard = pendingCard.wasReplacedWith;
				Stat resourceFlyStat = Stat.AddStat(null, GameEngine.instance.goldPerWaste,"GOLD");
				FlyingIconManager.instance.FlyIcon(tempInvoker, resourceFlyStat, pendingCard.transform.position, gold.transform.position, 0f, AnimationManager2.MOVE_DURATION, null);
				AnimationManager2.AddAction( 
				(PendingAction2 tempInvoker2) => {
					gold.Add(tempInvoker2,GameEngine.instance.goldPerWaste);
				}
				, tempInvoker );
				FloatingText.Show(pendingCard.transform.position, "Gold for Waste");	
			}
			, invoker );
			MetricsManager.instance.LogGameMetric(userID, "GoldFromWaste", GameEngine.instance.goldPerWaste);
		}
	}
	
	/// <summary>
	/// Each resource this player's pool does not supply costs 1 gold on top of goldCost. Unless
	/// alwaysPayBank is set, the opponent's pool is checked against those resources, and each one
	/// it generates pays that opponent 1 gold. For example: 3 resources, 1 supplied, goldCost 2
	/// gives a payment of 4; if the opponent supplies 2 of the rest, the opponent gains 2.
	/// </summary>
	public void PurchasePendingCard(PendingAction2 invoker) {
		if(invoker == null) invoker = AnimationManager2.GetNewRootAction();
		Card card = pendingCard;
		if(district.CanPlaceCard(card)) {
			purchasedCards.Add(card.cardID);
			List<string> generatedResources = new List<string>();
			List<string> resourcesNeeded = GetResourcesNeeded(card.resourceCosts, generatedResources);
			List<string> oppGeneratedResources = new List<string>();
			if(!alwaysPayBank) {
				GameEngine.instance.GetOtherPlayer(this).GetResourcesNeeded(resourcesNeeded, oppGeneratedResources);
			}
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				Stat goldFlyStat = Stat.AddStat(null, resourcesNeeded.Count+card.goldCost,"GOLD");
				FlyingIconManager.instance.FlyIcon(tempInvoker, goldFlyStat, gold.transform.position, card.GetGoldCostStat().transform.position, 0f, AnimationManager2.MOVE_DURATION, delegate() {
					// Gold is taken when the flying icon arrives, not when the action is queued.
					gold.Add(tempInvoker,-(resourcesNeeded.Count+card.goldCost));
					GameEngine.instance.stats.AddStat(GameStats.STAT_GOLD,this,resourcesNeeded.Count+card.goldCost);
				});
				AnimationManager2.AddAction( 
				(PendingAction2 tempInvoker2) => {
					card.hideCost = true;
					card.GetComponent<CardEffects>().StopSelectedGlow();
					card.RefreshUI(tempInvoker2);
					AnimationManager2.AddPause(AnimationManager2.ECONOMY_MANIPULATION_PAUSE, tempInvoker2);
				}
				, tempInvoker );
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				if(oppGeneratedResources.Count > 0) {
					// The icon index restarts whenever the resource changes, so for A, A, B the
					// taxes come from the card's A icons 0 and 1, then its B icon 0.
					string lastResource = string.Empty;
					int index = 0;
					Vector3 resourcePos = Vector3.zero;
					for(int i = 0; i < oppGeneratedResources.Count; i++) {
						string resource = oppGeneratedResources[i];
						if(resource != lastResource) {
							index = 0;
						}
						lastResource = resource;
						Stat inputResourceStat = card.GetResourceStat(resource, index);
						inputResourceStat.Pop(null);
						Stat resourceFlyStat = Stat.AddStat(null, 1,"GOLD");
						FlyingIconManager.instance.FlyIcon(tempInvoker, resourceFlyStat, inputResourceStat.transform.position, GameEngine.instance.GetOtherPlayer(this).gold.transform.position, 0f, AnimationManager2.MOVE_DURATION, null);
						resourcePos = inputResourceStat.transform.position;
						index++;
					}
					FloatingText.Show(resourcePos, "Tax!", ColorEnum.EnemyResource);
					AnimationManager2.AddAction( 
					(PendingAction2 tempInvoker2) => {
						GameEngine.instance.GetOtherPlayer(this).gold.Add(tempInvoker2,oppGeneratedResources.Count);
						MetricsManager.instance.LogGameMetric(GameEngine.instance.GetOtherPlayer(this).userID, "GoldFromResource", oppGeneratedResources.Count);
					}
					, tempInvoker );
					AnimationManager2.AddAction( 
					(PendingAction2 tempInvoker2) => {
						AnimationManager2.AddPause(AnimationManager2.ECONOMY_MANIPULATION_PAUSE, tempInvoker2);
					}
					, tempInvoker );
				}
			}
			, invoker );
			// The discount is the number of costs minus the resources still needed.
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				MetricsManager.instance.LogGameMetric(userID, "CardPurchased", resourcesNeeded.Count+card.goldCost, card);
				if(resourcesNeeded.Count < card.resourceCosts.Count) {
					MetricsManager.instance.LogGameMetric(userID, "ResourceDiscount", card.resourceCosts.Count - resourcesNeeded.Count);
					GameEngine.instance.stats.AddStat(GameStats.STAT_DISCOUNTS,this,card.resourceCosts.Count - resourcesNeeded.Count);
				}
				GameEngine.instance.stats.AddStat(GameStats.STAT_ARMOR,this,card.GetCurrentDurability());

				if(card.drawnAsPinnedCard) {
					MetricsManager.instance.LogGameMetric(userID, "PinnedCardPurchased", pinnedRivalCards.IndexOf(card.cardID), card);
				}

				foreach(Card drawnCard in currentDrawPool.GetCards()) {
					if(drawnCard != card) {
						if(drawnCard.drawnAsPinnedCard) {
							MetricsManager.instance.LogGameMetric(userID, "PinnedCardSkipped", pinnedRivalCards.IndexOf(drawnCard.cardID), drawnCard);
						}						
					}
				}
			}
			, invoker );
		}
	}

	/// <summary>
	/// Runs per card in parallel, after a pause. Cards already discounted or undraftable are
	/// skipped, and costDiscounted stops a card from being discounted again. Each supplied resource
	/// flies from the pool to the card's matching icon, with the icon index kept as in
	/// PurchasePendingCard.
	/// </summary>
	public void DiscountCosts(PendingAction2 invoker) {
		AnimationManager2.AddPause(AnimationManager2.REFRESH_UI_PAUSE, invoker);
		AnimationManager2.AddAction( 
		(PendingAction2 parallel) => {
			foreach(Card card in currentDrawPool.GetCards()) {
				Card localCard = card;
				if(!localCard.costDiscounted && !localCard.undraftable) {
					AnimationManager2.AddAction( 
					(PendingAction2 tempInvoker) => {
						List<string> generatedResources = new List<string>();
						List<string> resourcesNeeded = GetResourcesNeeded(localCard.resourceCosts, generatedResources);
						int index = 0;
						string lastResource = string.Empty;
						for(int i = 0; i < generatedResources.Count; i++) {
							string resource = generatedResources[i];
							if(resource != lastResource) {
								index = 0;
							}
							lastResource = resource;
							// The flying icon's key is "r" plus the first letter of the resource.
							Stat resourceFlyStat = Stat.AddStat(null, default(int?),"r"+resource.Substring(0,1),null,"resourceFrame");
							FlyingIconManager.instance.FlyIcon(tempInvoker, resourceFlyStat, resourcePool.GetResourceStat(resource).transform.position, localCard.GetResourceStat(resource, index).transform.position, 0f, AnimationManager2.MOVE_DURATION, null);
							index++;
						}
						AnimationManager2.AddAction( 
						(PendingAction2 tempInvoker2) => {
							localCard.costDiscounted = true;
							localCard.RefreshUI(tempInvoker2);
						}
						, tempInvoker );
						AnimationManager2.AddAction( 
						(PendingAction2 tempInvoker2) => {
							if(generatedResources.Count > 0) {
								localCard.GetGoldCostStat().Pop(tempInvoker2);
								FloatingText.Show(localCard.GetGoldCostStat().transform.position,"Discount!", ColorEnum.LightBlue);
							}
						}
						, tempInvoker );
					}
					, parallel );
				}
			}
		}
		, invoker, true );
	}
	
	public void PlacePendingCard(PendingAction2 invoker) {
		// The owner is set before placing, so placement sees this player.
		pendingCard.SetPlayer(this);
		district.PlaceCard(invoker, pendingCard, true);
	}
	
	/// <summary>
	/// Every step is queued in order. District cards move to the discards offscreen and their
	/// ability tracking is reset. alwaysPayBank is cleared and the face shrinks. Then either four
	/// city cards are redrawn, or, when the city is full, all of them are shown for the final
	/// round.
	/// </summary>
	public void DiscardDistrictAndRefillFromCity(PendingAction2 invoker) {
		List<Card> cards = district.GetCards();
		AnimationManager2.AddAction( 
		(PendingAction2 tempInvoker) => {
			int index = 0;
			foreach(Card card in cards) {
				card.OnEndOfRound();
				cityDiscards.Add(card);
				card.MoveToNewParent(tempInvoker, offscreenCards, null, false, false, null, AudioManager.instance.clipDeal, AnimationManager2.FAST_OVERLAP_DELAY*index);
				index++;
			}
		}
		, invoker );
		AnimationManager2.AddAction( 
		(PendingAction2 tempInvoker) => {
			foreach(Card card in cityDiscards) {
				card.ResetAbilityTracking();
			}
		}
		, invoker );
		AnimationManager2.AddAction( 
		(PendingAction2 tempInvoker) => {
			alwaysPayBank = false;
			AnimateFaceLargeToSmall(tempInvoker);
			GameEngine.instance.ShowOrHideDrawAreaMask(false,false);
		}
		, invoker );
		if(!GameEngine.instance.cityFull) {
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				TutorialManager.instance.TriggerTutorial(TutorialTrigger.POST_DISCARD_DISTRICT);
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				GameEngine.instance.SetStatusMessage(tempInvoker, "Round "+(GameEngine.instance.currentRound+1));
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				DisplayAllCityCards(tempInvoker, false, false);
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				TutorialManager.instance.TriggerTutorial(TutorialTrigger.PRE_REFILL_DISTRICT);
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				AnimationManager2.AddPause(AnimationManager2.PHASE_PAUSE_DELAY, tempInvoker);
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				DrawCityCards(tempInvoker);
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				HideUnusedCityCards(tempInvoker, false, false);
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				TutorialManager.instance.TriggerTutorial(TutorialTrigger.POST_REFILL_DISTRICT);
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				AnimationManager2.AddPause(AnimationManager2.PHASE_PAUSE_DELAY, tempInvoker);
			}
			, invoker );
		}
		else {
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				GameEngine.instance.SetStatusMessage(tempInvoker, "Final Round: These are the 16 cards of your city");
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				DisplayAllCityCards(tempInvoker, true, true);
			}			
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				AnimationManager2.AddPause(AnimationManager2.PHASE_PAUSE_DELAY*0.5f, tempInvoker);
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				HideUnusedCityCards(tempInvoker, true, true);
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				GameEngine.instance.SetStatusMessage(tempInvoker, "Choose which 8 to re-purchase for the final round");
			}
			, invoker );
			AnimationManager2.AddAction( 
			(PendingAction2 tempInvoker) => {
				PrepareCityForFinalTurn(invoker);
			}
			, invoker );
		}
		// These refreshes run at once, before any of the queued steps above.
		RefreshUI();
		currentDrawPool.RefreshUI();
	}

	/// <summary>
	/// leftGame makes EndGame run only once, however many times this is called.
	/// </summary>
	public void HandleLeaveGame() {
		if(!leftGame) {
			leftGame = true;
			GameEngine.instance.EndGame();
		}
	}

	/// <summary>
	/// Picks a random draftable card and sends its direction as a swipe over the network, so the
	/// choice goes through the normal input path. Without a network player it only picks.
	/// </summary>
	public void BuyRandomCard() {
		List<Card> draftableCards = new List<Card>(currentDrawPool.GetDraftableDrawnCards());
		Card card = draftableCards[UnityEngine.Random.Range(0, draftableCards.Count)];
		if(networkPlayer != null) {
			networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, currentDrawPool.GetDirectionOfCard(card), 0), false);
		}
	}

	/// <summary>
	/// True while placing with no ready selection, or in combat while values remain and some card
	/// can still take damage.
	/// </summary>
	public bool HasMovesToMake() {
		if(GameEngine.instance.state == StateEnum.STATE_PLACING && !IsSelectionReady()) {
			return true;
		}
		if(GameEngine.instance.state == StateEnum.STATE_COMBAT && !DoneWithCombat()) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Picks one random card that is not yet sacrificed, still has durability and is not discarded,
	/// and sends its combat direction as a swipe. An empty candidate list sends nothing.
	/// </summary>
	public void SacrificeRandomCards() {
		List<Card> cards = new List<Card>(district.GetCards());
		List<Card> cardsToSacrifice = new List<Card>();
		foreach(Card card in cards) {
			if(!cardsSacrificed.Contains(card) && card.GetCurrentDurability() > 0 && !card.discardedPreResolution) {
				cardsToSacrifice.Add(card);
			}
		}
		if(cardsToSacrifice.Count > 0) {
			Card cardToSacrifice = cardsToSacrifice[UnityEngine.Random.Range(0, cardsToSacrifice.Count)];
			if(networkPlayer != null) {
				networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, district.GetDirectionForCombatCard(cardToSacrifice), 0), false);
			}
		}
	}

	// Gets called when a touch moved.
	public void HandleTouchMovement(TouchPhase phase, float value) {
	}
}
