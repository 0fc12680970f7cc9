/*
 * Holds one card's data, its state during a game and its on-screen face, and rebuilds that face
 * from the state. Current attack, culture and durability are never stored. They are computed on
 * demand by running the base value through the `changes` list for that stat, in the order the
 * changes were added. Game actions take a PendingAction2 invoker. Steps that must wait are queued
 * with AnimationManager2.AddAction, and the queued step checks its condition again when it runs:
 * knock-out, ruining, replacement and ability removal. Because cards are pooled, OnReleaseToPool
 * gives back the stats and abilities a card owns, and OnGetFromPool resets every field before a
 * card is filled in again.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// A card on a pooled prefab: its data (set by GameData.CreateCard), its state in the game, and its
/// face. The Ability components on the same GameObject register themselves in abilities.
/// </summary>
public class Card : MonoBehaviour, IPooledObject {
	public static string[] STANDARD_TYPES = { "Infantry", "Mounted", "Ranged", "Fortified", "Arts", "Holy", "Civic", "Underworld" };
	/// <summary>
	/// The same eight types as STANDARD_TYPES, with Generator added at the end.
	/// </summary>
	public static List<string> ORDERED_TYPES = new List<string> { "Infantry", "Mounted", "Ranged", "Fortified", "Arts", "Holy", "Civic", "Underworld", "Generator" };

	// Face (children of the prefab)
	public Text nameText, specialText;
	public Stat attStat, culStat, durStat, costStat, typeStat;
	public GameObject bonusStatsGrid, generatorGrid;

	// Data
	public string cardID, cardName, type, preRuinedType, special, shortSpecial, longSpecial, specialTextOverride;
	public PhaseEnum phase;
	public RarityEnum rarity;
	public int attack, culture, durability, totalValue, abilityValue;
	public List<string> resourceCosts = new List<string>(), combosWith = new List<string>(), worksAgainst = new List<string>();
	public bool replaceIfPassed;
	/// <summary>
	/// Backing value for goldCost. Every read of goldCost goes through the free check and the round
	/// discount.
	/// </summary>
	int _goldCost;

	// State
	public List<Ability> abilities = new List<Ability>();
	public List<int> roundsPlaced = new List<int>();
	public Player originalOwner;
	public Card wasReplacedWith;
	/// <summary>
	/// turnBought stays -1 until the card is bought. OnGetFromPool resets it to -1, and ReplaceWith
	/// copies it to the new card.
	/// </summary>
	public int damage, pendingDamage, turnBought = -1, savedAbilityValue, numTurnsInDrawPile, pendingNumTurnsInDrawPile, attackBeforeRuined, cultureBeforeRuined;
	public bool placed, destroyed, discardedPreResolution, discardPending, abilitiesBlockedForRound, undraftable, free, costDiscounted, hideCost, noClick, drawnAsPinnedCard, destroyIfDiscardedFromDrawPool;
	public Stat shieldedStat, damageMagnetStat, abilityBonusStat;
	public List<Stat> specialStats = new List<Stat>(), currentCostStats = new List<Stat>();
	public GameObject currentCostsGrid, cardsViewCostsGrid;
	public float aiScore;
	public List<string> aiScoreDetails = new List<string>();
	Player player;
	/// <summary>
	/// Set together with discardedPreResolution. It survives UndiscardPreResolution(restoring:
	/// true), so OnRestoration can still recognise a knocked-out card. OnEndOfRound clears it.
	/// </summary>
	bool knockedOut;
	/// <summary>
	/// The text last written to specialText. RefreshSpecialText uses it to skip rewrites. It is
	/// null after pooling, so the first refresh always writes.
	/// </summary>
	string shownSpecial;
	/// <summary>
	/// Only these three stat types have lists. AddStatChange ignores any other type, and Apply is
	/// only ever called with these three.
	/// </summary>
	Dictionary<StatType, List<StatChange>> changes = new Dictionary<StatType, List<StatChange>> {
		{ StatType.ATTACK, new List<StatChange>() }, { StatType.CULTURE, new List<StatChange>() }, { StatType.DURABILITY, new List<StatChange>() }
	};

	void Start() {
		Button button = GetComponent<Button>();
		// Start runs once in a component's lifetime, so a pooled card keeps a single HandleClick
		// listener across reuse.
		if (button) button.onClick.AddListener(HandleClick);
	}

	// Free cards cost nothing; in a DISCOUNT_TYPE round cards of that type cost half.
	public int goldCost {
		get {
			if (free) return 0;
			Round round = GameEngine.instance ? GameEngine.instance.round : null;
			// Integer halving: with _goldCost 5, a card whose type matches the round's
			// cardTypeWithDiscount costs 2. With no GameEngine or round there is no discount, and
			// a free card costs 0 whatever its type.
			return round != null && !string.IsNullOrEmpty(type) && round.cardTypeWithDiscount == type ? _goldCost / 2 : _goldCost;
		}
		set { _goldCost = value; }
	}

	// A card in a draw pool belongs to whoever holds the pool; elsewhere to its player or first owner.
	public Player GetCurrentPlayer() {
		DrawPool pool = Pool();
		// Unity's bool test treats a destroyed object as false, so a destroyed pool or player
		// falls through to the next candidate.
		if (pool && pool.currentPlayer) return pool.currentPlayer;
		return player ? player : originalOwner;
	}

	// The draw pool holding the card, found even when the pool is inactive.
	DrawPool Pool() {
		// The search starts at the parent, not the card itself. GetComponent also finds components
		// on inactive objects.
		for (Transform t = transform.parent; t != null; t = t.parent) {
			DrawPool pool = t.GetComponent<DrawPool>();
			if (pool) return pool;
		}
		return null;
	}

	public void SetPlayer(Player newPlayer) {
		player = newPlayer;
	}

	int Apply(StatType statType, int value) {
		// Changes apply in the order they were added, so order matters. Base 3 with ADD 2 then
		// MULTIPLY 2 gives 10; in the reverse order it gives 8. DIVIDE truncates and leaves the
		// value unchanged when dividing by 0. Any other change type replaces the value outright.
		foreach (StatChange change in changes[statType]) {
			if (change.type == StatChangeType.ADD) value += change.value;
			else if (change.type == StatChangeType.MULTIPLY) value *= change.value;
			else if (change.type == StatChangeType.DIVIDE) value = change.value != 0 ? value / change.value : value;
			else value = change.value;
		}
		return value;
	}

	public int GetCurrentAttack(bool unused = false) {
		// Attack is floored at 0. Culture is not floored, and durability can go below 0 once
		// damage is subtracted.
		return Mathf.Max(0, Apply(StatType.ATTACK, attack));
	}

	public int GetCurrentCulture() {
		return Apply(StatType.CULTURE, culture);
	}

	public int GetCurrentDurability(bool unused = false) {
		// Example: base 4 plus an ADD 1 change with damage 3 gives 2. Damage treats a result of 0
		// or less as a knock-out.
		return Apply(StatType.DURABILITY, durability) - damage;
	}

	public int GetCurrentTemporaryHealthBuff() {
		int buff = 0;
		foreach (StatChange change in changes[StatType.DURABILITY]) {
			// Only non-permanent ADD changes count. A temporary MULTIPLY or set change adds
			// nothing to the buff.
			if (!change.permanent && change.type == StatChangeType.ADD) buff += change.value;
		}
		return buff;
	}

	public int StatTypeToCurrentValue(StatType statType, bool isCulture) {
		switch (statType) {
			case StatType.ATTACK: return GetCurrentAttack();
			case StatType.CULTURE: return GetCurrentCulture();
			case StatType.DURABILITY: return GetCurrentDurability();
			// DAMAGE returns the raw damage count. Every other stat type returns 0.
			case StatType.DAMAGE: return damage;
		}
		return 0;
	}

	public int GetCurrentStatByAbilityTargetType(AbilityTargetType targetType, bool isCulture) {
		if (targetType == AbilityTargetType.ATTACK) return GetCurrentAttack();
		if (targetType == AbilityTargetType.CULTURE) return GetCurrentCulture();
		if (targetType == AbilityTargetType.DURABILITY) return GetCurrentDurability();
		return 0;
	}

	public Stat StatTypeToStat(StatType statType) {
		switch (statType) {
			case StatType.ATTACK: return attStat;
			case StatType.CULTURE: return culStat;
			case StatType.DURABILITY:
			// Damage is shown on the durability stat, so both types map to durStat. Any other type
			// falls through to typeStat.
			case StatType.DAMAGE: return durStat;
		}
		return typeStat;
	}

	// An undo passes the negated value of an earlier change from the same source: that change is removed.
	public void AddStatChange(PendingAction2 invoker, StatType statType, StatChangeType changeType, int value, bool permanent, Ability source) {
		List<StatChange> list;
		if (!changes.TryGetValue(statType, out list)) return;
		// An earlier change matches when it has the same source, type and permanence, and exactly
		// the negated value. For example, ADD +2 from source S is removed by a later ADD -2 from
		// S.
		StatChange earlier = list.Find(c => c.source == source && c.type == changeType && c.permanent == permanent && c.value == -value);
		// An ADD with no match is always added. A positive ADD is added even when a -value match
		// exists. Any other type removes its match whatever the sign, and when there is no match
		// it is added only if value is at least 0, so an unmatched negative MULTIPLY is dropped.
		if (earlier != null && (changeType != StatChangeType.ADD || value < 0)) list.Remove(earlier);
		else if (changeType == StatChangeType.ADD || value >= 0) list.Add(new StatChange { type = changeType, permanent = permanent, value = value, source = source });
		RefreshUI(invoker);
	}

	public void InitStatByType(PendingAction2 invoker, StatType statType, int value) {
		// Shifts the base so the current value lands on the target. Example: attack 3 with ADD +2
		// reads 5; setting it to 7 adds 2 to the base, giving attack 5 and a current value of 7.
		// For durability the current value already has damage subtracted.
		if (statType == StatType.DAMAGE) damage = Mathf.Max(0, value);
		else if (statType == StatType.ATTACK) attack += value - GetCurrentAttack();
		else if (statType == StatType.CULTURE) culture += value - GetCurrentCulture();
		else if (statType == StatType.DURABILITY) durability += value - GetCurrentDurability();
		RefreshUI(invoker);
	}

	void ClearChanges(bool onlyTemporary) {
		// With onlyTemporary false every change goes; with true only the non-permanent ones go.
		foreach (List<StatChange> list in changes.Values) list.RemoveAll(c => !onlyTemporary || !c.permanent);
	}

	public void AddBonusStat(PendingAction2 invoker, BonusStatType bonusType, int amount = 0) {
		// Without a bonusStatsGrid the stat goes under the card itself. Shield and damage magnet
		// are created only once and ignore amount. Ability bonus adds amount to an existing
		// counter.
		Transform grid = bonusStatsGrid ? bonusStatsGrid.transform : transform;
		if (bonusType == BonusStatType.SHIELD && !shieldedStat) shieldedStat = Stat.AddStat(grid, null, "shield", null, null, StatSize.SIZE_CARD_STAT);
		else if (bonusType == BonusStatType.DAMAGE_MAGNET && !damageMagnetStat) damageMagnetStat = Stat.AddStat(grid, null, "damageMagnet", null, null, StatSize.SIZE_CARD_STAT);
		else if (bonusType == BonusStatType.ABILITY_BONUS) {
			if (abilityBonusStat) abilityBonusStat.counter.Add(amount);
			else abilityBonusStat = Stat.AddStat(grid, amount, "abilityBonus", null, null, StatSize.SIZE_CARD_STAT);
		}
	}

	public void RemoveBonusStat(PendingAction2 invoker, BonusStatType bonusType) {
		// Any type other than SHIELD or DAMAGE_MAGNET removes the ability bonus. Drop returns
		// null, which clears the field.
		if (bonusType == BonusStatType.SHIELD) shieldedStat = Drop(shieldedStat);
		else if (bonusType == BonusStatType.DAMAGE_MAGNET) damageMagnetStat = Drop(damageMagnetStat);
		else abilityBonusStat = Drop(abilityBonusStat);
	}

	static Stat Drop(Stat stat) {
		if (stat) stat.Release();
		return null;
	}

	static void ReleaseAll(List<Stat> stats) {
		foreach (Stat stat in stats) {
			if (stat) stat.Release();
		}
		stats.Clear();
	}

	public bool IsWasteOrRuins() {
		return type == "Waste" || type == "Ruins";
	}

	public int GetDiscountedCost() {
		Player owner = GetCurrentPlayer();
		// Each resource the owner still needs costs one. If GetResourcesNeeded lists one resource,
		// goldCost 3 gives 4. With no owner, every listed resource counts.
		return goldCost + (owner ? owner.GetResourcesNeeded(resourceCosts).Count : resourceCosts.Count);
	}

	public bool CanAfford() {
		Player owner = GetCurrentPlayer();
		// A card without an owner, or whose owner has no gold stat, counts as affordable.
		return !owner || !owner.gold || owner.gold.amount >= GetDiscountedCost();
	}

	public Stat GetGoldCostStat() {
		return costStat;
	}

	public Stat GetResourceStat(string resource, int index) {
		for (int i = 0; i < resourceCosts.Count && i < currentCostStats.Count; i++) {
			// The index-- only runs on a matching resource, so index picks the n-th occurrence.
			// With [Wood, Stone, Wood], Wood at index 1 returns currentCostStats[2]. If there is
			// no match, or the cost stats are not built yet, costStat is returned.
			if (resourceCosts[i] == resource && index-- == 0) return currentCostStats[i];
		}
		return costStat;
	}

	public bool AbilitiesAreDoneThisRound(bool blockedCountsAsDone) {
		if (blockedCountsAsDone && abilitiesBlockedForRound) return true;
		// Null ability entries are skipped. A card with no abilities counts as done.
		foreach (Ability ability in abilities) {
			if (ability && ability.CanStillTriggerThisRound()) return false;
		}
		return true;
	}

	public void BlockAbilities(PendingAction2 invoker) {
		// The flag is set before the trigger, so the abilities that CHECK_UNDO_ONLY checks see the
		// block.
		abilitiesBlockedForRound = true;
		GameEngine.instance.TriggerAllCardAbilities(invoker, AbilityTrigger.CHECK_UNDO_ONLY, null);
		RefreshAbilityVisibility();
	}

	public void RemoveAbilities(PendingAction2 invoker) {
		GameEngine.instance.TriggerAllCardAbilities(invoker, AbilityTrigger.UNDO_ALL, this);
		// The components are destroyed in an action queued on invoker after the UNDO_ALL trigger
		// is issued, not at once. A new list replaces the old one.
		AnimationManager2.AddAction((PendingAction2 tempInvoker) => {
			foreach (Ability ability in abilities) Destroy(ability);
			abilities = new List<Ability>();
			RefreshUI(tempInvoker);
		}, invoker);
	}

	public void ResetAbilityTracking() {
		foreach (Ability ability in abilities) ability.ResetTracking(GameEngine.instance.cityFull);
	}

	public void RefreshAbilityVisibility() {
		// The text turns grey while abilities are blocked or the card is knocked out.
		if (specialText) specialText.color = abilitiesBlockedForRound || discardedPreResolution ? new Color(0.5f, 0.5f, 0.5f, 1f) : Color.white;
	}

	// Reparenting happens now (child order is the game state); the tween only moves the card there.
	public void MoveToNewParent(PendingAction2 invoker, Transform newParent, Vector3? position = null, bool releaseAfter = false, bool landing = false, AudioClip clipOncePerGroup = null, AudioClip clip = null, float delay = 0f) {
		// Keeping the world position makes the card start where it was and tween to end. end is
		// the given position, else the new parent's position, else the card's own position when
		// the parent is null.
		transform.SetParent(newParent, true);
		Vector3 end = position ?? (newParent ? newParent.position : transform.position);
		AnimationManager2.AddTween(transform.DOMove(end, AnimationManager2.MOVE_DURATION).SetDelay(delay), invoker);
		if (releaseAfter) AnimationManager2.AddAction((PendingAction2 tempInvoker) => Release(), invoker);
	}

	public void Damage(PendingAction2 invoker, int amount, bool ignoreShield, bool triggerAbilities, bool fromCombat = false) {
		Player owner = GetCurrentPlayer();
		// A negative amount heals, and damage never drops below 0. Without combat, pendingDamage
		// is left as it is.
		damage = Mathf.Max(0, damage + amount);
		if (fromCombat) {
			pendingDamage = Mathf.Max(0, pendingDamage - amount);
			AddGameStat(GameStats.STAT_DAMAGE, Other(owner), amount);
		}
		RefreshUI(invoker);
		// Healing and zero damage stop here, without triggers or a knock-out check.
		if (amount <= 0) return;
		if (triggerAbilities) GameEngine.instance.TriggerAllCardAbilities(invoker, AbilityTrigger.DAMAGED, this);
		if (GetCurrentDurability() > 0 || discardedPreResolution) return;
		discardPending = true;
		AnimationManager2.AddAction((PendingAction2 tempInvoker) => {
			discardPending = false;
			// Checked again when the action runs, because actions queued before it may have healed
			// or discarded the card.
			if (GetCurrentDurability() > 0 || discardedPreResolution) return;
			if (shieldedStat && !ignoreShield) {
				// The shield absorbs the knock-out and is spent.
				RemoveBonusStat(tempInvoker, BonusStatType.SHIELD);
				// Example: durability 3 and a hit of 3 brings damage from 0 to 3. The shield is
				// spent and damage returns to 0, so the card stays at 3.
				damage = Mathf.Max(0, damage - amount);
				RefreshUI(tempInvoker);
			}
			else {
				DiscardPreResolution(tempInvoker, true, fromCombat ? "CombatCardDisabled" : "NonCombatCardDisabled");
			}
		}, invoker);
	}

	// Knocks the card out: it stops scoring and its opponent gets the knock-out stat (and vpPerKnockout).
	public void DiscardPreResolution(PendingAction2 invoker, bool triggerAbilities, string metric) {
		// Repeat calls do nothing, so the metric, the opponent's knock-out stat and vpPerKnockout
		// are counted once per knock-out.
		if (discardedPreResolution) return;
		discardedPreResolution = knockedOut = true;
		discardPending = false;
		Player owner = GetCurrentPlayer();
		if (owner && MetricsManager.instance) MetricsManager.instance.LogGameMetric(owner.userID, metric, 0, this);
		Player other = Other(owner);
		AddGameStat(GameStats.STAT_KNOCK_OUT, other, 1);
		if (other && GameEngine.instance.vpPerKnockout > 0) {
			other.vp.Add(invoker, GameEngine.instance.vpPerKnockout);
			AddGameStat(GameStats.STAT_OTHER_VP, other, GameEngine.instance.vpPerKnockout);
		}
		RefreshUI(invoker);
		if (triggerAbilities) {
			GameEngine.instance.TriggerAllCardAbilities(invoker, AbilityTrigger.DISCARD_PRE_RESOLUTION, this);
			GameEngine.instance.TriggerAllCardAbilities(invoker, AbilityTrigger.POST_DISCARD_PRE_RESOLUTION, this);
		}
	}

	public void UndiscardPreResolution(PendingAction2 invoker, bool restoring) {
		// An ability bringing the card back clears the knock-out; a restoration keeps it for OnRestoration.
		if (!restoring) knockedOut = false;
		discardedPreResolution = discardPending = false;
		// Both damage and combat damage not yet dealt are wiped, so the card comes back at full
		// current durability.
		damage = pendingDamage = 0;
		RefreshUI(invoker);
	}

	// A knocked-out card comes back with one less armor and without bonuses (TutorialWar).
	public void OnRestoration(PendingAction2 invoker) {
		if (!discardedPreResolution && !knockedOut) return;
		knockedOut = false;
		// The base durability drops by one, floored at 0. ClearChanges(false) removes permanent
		// changes too, and every bonus stat is dropped.
		durability = Mathf.Max(0, durability - 1);
		ClearChanges(false);
		shieldedStat = Drop(shieldedStat);
		damageMagnetStat = Drop(damageMagnetStat);
		abilityBonusStat = Drop(abilityBonusStat);
		UndiscardPreResolution(invoker, true);
	}

	public void OnEndOfRound() {
		// Permanent changes survive the round. discardedPreResolution and damage are left as they
		// are.
		placed = hideCost = costDiscounted = abilitiesBlockedForRound = knockedOut = false;
		pendingDamage = 0;
		ClearChanges(true);
		RefreshUI();
	}

	public void TurnToWasteOrRuins(PendingAction2 invoker, bool fromGame, string newType) {
		if (newType == "Waste") {
			Player owner = GetCurrentPlayer();
			DrawPool pool = Pool();
			// Waste is a new card that takes this card's slot. This card is then disposed of
			// instead of being changed in place.
			Card waste = ReplaceWith(GameData.instance.CreateCard("waste"));
			waste.preRuinedType = type;
			Dispose(owner, pool, false);
			waste.RefreshUI(invoker);
			return;
		}
		// Any other type changes this card in place. PRE_DESTROYED fires first and the abilities
		// are removed, then the stripping is queued.
		GameEngine.instance.TriggerAllCardAbilities(invoker, AbilityTrigger.PRE_DESTROYED, this);
		RemoveAbilities(invoker);
		AnimationManager2.AddAction((PendingAction2 tempInvoker) => {
			preRuinedType = type;
			// These are recorded before ClearChanges, so they include the card's changes at that
			// moment.
			attackBeforeRuined = GetCurrentAttack();
			cultureBeforeRuined = GetCurrentCulture();
			type = newType;
			attack = culture = durability = damage = 0;
			special = shortSpecial = string.Empty;
			ClearChanges(false);
			ReleaseAll(specialStats);
			RefreshUI(tempInvoker);
		}, invoker);
	}

	public void ReplaceWithNew(PendingAction2 invoker, string newCardID, bool fromDrawDeck, bool fromCityDeck, bool animate) {
		Player owner = GetCurrentPlayer();
		DrawPool pool = Pool();
		Card cityCard = null;
		if (fromCityDeck && owner) {
			// The deck is searched before the discards. If neither holds the ID, cityCard is null,
			// both Removes do nothing, and a new card is created.
			cityCard = owner.cityDeck.Find(c => c.cardID == newCardID) ?? owner.cityDiscards.Find(c => c.cardID == newCardID);
			owner.cityDeck.Remove(cityCard);
			owner.cityDiscards.Remove(cityCard);
		}
		if (fromDrawDeck) DeckManager.instance.RemoveCard(newCardID);
		GameEngine.instance.TriggerAllCardAbilities(invoker, AbilityTrigger.UNDO_ALL, this);
		AnimationManager2.AddAction((PendingAction2 tempInvoker) => {
			// The swap is queued after the UNDO_ALL trigger. Afterwards CHECK_UNDO_ONLY rechecks
			// every ability, and PLACE fires if the new card inherited placed.
			Card newCard = ReplaceWith(cityCard ? cityCard : GameData.instance.CreateCard(newCardID));
			Dispose(owner, pool, fromCityDeck);
			newCard.RefreshUI(tempInvoker);
			GameEngine.instance.TriggerAllCardAbilities(tempInvoker, AbilityTrigger.CHECK_UNDO_ONLY, null);
			if (newCard.placed) GameEngine.instance.TriggerAllCardAbilities(tempInvoker, AbilityTrigger.PLACE, newCard);
		}, invoker);
	}

	// Puts newCard in this card's slot with this card's ownership and placement.
	Card ReplaceWith(Card newCard) {
		wasReplacedWith = newCard;
		newCard.originalOwner = originalOwner;
		newCard.player = player;
		newCard.placed = placed;
		// roundsPlaced is copied, not shared, so later changes to one card's list do not reach the
		// other.
		newCard.roundsPlaced = new List<int>(roundsPlaced);
		newCard.turnBought = turnBought;
		newCard.destroyed = false;
		int index = transform.GetSiblingIndex();
		newCard.transform.SetParent(transform.parent, false);
		// The same sibling index keeps the child order, which the MoveToNewParent comment calls
		// game state.
		newCard.transform.SetSiblingIndex(index);
		newCard.transform.position = transform.position;
		newCard.gameObject.SetActive(true);
		// This card is marked destroyed and linked through wasReplacedWith. Dispose decides
		// whether it is released or kept.
		destroyed = true;
		return newCard;
	}

	// The replaced card goes back where a discarded draw would go: the city in the final round, else the deck.
	void Dispose(Player owner, DrawPool pool, bool toCity) {
		// A kept card becomes an undestroyed, unplaced city discard parked under offscreenCards,
		// and is not released.
		if (owner && (toCity || (pool && GameEngine.instance.cityFull))) {
			destroyed = placed = false;
			owner.cityDiscards.Add(this);
			transform.SetParent(owner.offscreenCards, false);
			return;
		}
		// An unplaced card still in a pool is reported to the pool as discarded before it returns
		// to the object pool.
		if (pool && !placed) pool.OnDiscardDrawnCard(this, false);
		Release();
	}

	static Player Other(Player owner) {
		// Null when there is no owner or no GameEngine, and then AddGameStat does nothing.
		return owner && GameEngine.instance ? GameEngine.instance.GetOtherPlayer(owner) : null;
	}

	static void AddGameStat(string label, Player target, int value) {
		if (target && GameEngine.instance && GameEngine.instance.stats != null) GameEngine.instance.stats.AddStat(label, target, value);
	}

	public void RefreshUI(PendingAction2 invoker = null) {
		if (nameText) nameText.text = cardName;
		Show(attStat, GetCurrentAttack());
		Show(culStat, GetCurrentCulture());
		Show(durStat, GetCurrentDurability());
		// The discounted cost shows only when costDiscounted is set; otherwise it is goldCost plus
		// one per resource.
		Show(costStat, costDiscounted ? GetDiscountedCost() : goldCost + resourceCosts.Count);
		if (costStat) costStat.gameObject.SetActive(!hideCost);
		if (typeStat) {
			typeStat.spriteKey = string.IsNullOrEmpty(type) ? null : SpriteReferences.GetSpriteKeyForType(type);
			typeStat.overrideText = type;
			typeStat.RefreshUI();
		}
		CardEffects effects = GetComponent<CardEffects>();
		if (effects) effects.rarity = rarity;
		RefreshCosts();
		RefreshSpecialText();
		RefreshAbilityVisibility();
	}

	public void RefreshDurabilityIconForCombat() {
		// During combat the icon shows durability minus combat damage not yet dealt, floored at 0.
		Show(durStat, Mathf.Max(0, GetCurrentDurability() - pendingDamage));
	}

	static void Show(Stat stat, int value) {
		if (!stat) return;
		stat.gameObject.SetActive(true);
		if (stat.counter) stat.counter.Set(value);
	}

	// Resource costs show in the cost grid of the draw pool slot holding the card (or the collection grid).
	void RefreshCosts() {
		// Outside a pool the collection grid is used, and hidden costs use no grid. In a pool,
		// only the four slot transforms map to cost grids, so a card in any other child gets none.
		GameObject grid = hideCost ? null : cardsViewCostsGrid;
		DrawPool pool = Pool();
		if (pool && !hideCost) {
			Transform slot = transform.parent;
			GridLayoutGroup costs = slot == pool.topCardTransform ? pool.topCosts : slot == pool.bottomCardTransform ? pool.bottomCosts
				: slot == pool.leftCardTransform ? pool.leftCosts : slot == pool.rightCardTransform ? pool.rightCosts : null;
			grid = costs ? costs.gameObject : null;
		}
		// Nothing is rebuilt while the grid is unchanged and holds one stat per resource. With no
		// grid, zero stats are expected.
		if (grid == currentCostsGrid && currentCostStats.Count == (grid ? resourceCosts.Count : 0)) return;
		// Pool grids are emptied by DrawPool.RemoveAllCosts; only the collection grid is this card's to clear.
		if (currentCostsGrid && currentCostsGrid == cardsViewCostsGrid) ReleaseAll(currentCostStats);
		currentCostStats = new List<Stat>();
		currentCostsGrid = grid;
		if (!grid) return;
		foreach (string resource in resourceCosts) {
			// The key is "r" plus the resource's first letter, so [Stone, Wood] gives rS and rW.
			currentCostStats.Add(Stat.AddStat(grid.transform, null, "r" + resource.Substring(0, 1), null, "resourceFrame", StatSize.SIZE_CARD_COST));
		}
	}

	void RefreshSpecialText() {
		if (!specialText) return;
		string source = string.IsNullOrEmpty(shortSpecial) ? special : shortSpecial;
		// This skips only when the text is unchanged and either empty or overridden. Non-empty
		// text without an override is rewritten and IconInText is run again on every refresh.
		if (source == shownSpecial && (string.IsNullOrEmpty(source) || !string.IsNullOrEmpty(specialTextOverride))) return;
		shownSpecial = source;
		specialText.text = source;
		IconInText iconInText = specialText.GetComponent<IconInText>();
		if (iconInText) iconInText.Init(specialText.GetComponentInParent<Canvas>(), this, true);
	}

	// Card clicks go to a view above it that handles them (CampaignsView, OpenCardPackView ...), as
	// Unity's SendMessageUpwards would; in a game they pick a draft card or a card to take a hit.
	public void HandleClick() {
		if (noClick) return;
		// Ancestors are searched from the nearest upward. On each one, the first component with a
		// public HandleCardClick(Card) takes the click and stops the search.
		for (Transform t = transform.parent; t != null; t = t.parent) {
			foreach (MonoBehaviour behaviour in t.GetComponents<MonoBehaviour>()) {
				MethodInfo handler = behaviour.GetType().GetMethod("HandleCardClick", new System.Type[] { typeof(Card) });
				if (handler != null) {
					handler.Invoke(behaviour, new object[] { this });
					return;
				}
			}
		}
		Player local = GameEngine.instance ? GameEngine.instance.GetLocalPlayer() : null;
		if (!local || local.networkPlayer == null) return;
		Direction direction = Direction.NONE;
		// While placing, only cards in the local player's current draw pool count. In combat, only
		// direct children of the local district count. Anything else gives NONE and sends nothing.
		if (GameEngine.instance.state == StateEnum.STATE_PLACING && Pool() == local.currentDrawPool) direction = local.currentDrawPool.GetDirectionOfCard(this);
		else if (GameEngine.instance.state == StateEnum.STATE_COMBAT && transform.parent == local.district.transform) direction = local.district.GetDirectionForCombatCard(this);
		if (direction != Direction.NONE) local.networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, direction));
	}

	public void Release() {
		// Without an ObjectPoolManager the object is destroyed instead of pooled.
		if (ObjectPoolManager.instance) ObjectPoolManager.instance.ReleaseObject(PoolType.CARD, this);
		else Destroy(gameObject);
	}

	public GameObject GetGameObject() {
		return gameObject;
	}

	public void OnReleaseToPool() {
		transform.DOKill();
		// The Ability components are read from the GameObject, not from the abilities list. Cost
		// stats in pool grids are left for the pool to clear.
		foreach (Ability ability in GetComponents<Ability>()) Destroy(ability);
		ReleaseAll(specialStats);
		if (currentCostsGrid && currentCostsGrid == cardsViewCostsGrid) ReleaseAll(currentCostStats);
		shieldedStat = Drop(shieldedStat);
		damageMagnetStat = Drop(damageMagnetStat);
		abilityBonusStat = Drop(abilityBonusStat);
		IconInText iconInText = specialText ? specialText.GetComponent<IconInText>() : null;
		if (iconInText) iconInText.Reset();
		CardEffects effects = GetComponent<CardEffects>();
		if (effects) effects.ResetEffects();
	}

	public void OnGetFromPool() {
		// Every field returns to a blank state. Fresh lists are assigned rather than cleared, and
		// cardsViewCostsGrid is nulled, so it must be set again before costs can show in a
		// collection grid.
		cardID = cardName = type = preRuinedType = special = shortSpecial = longSpecial = specialTextOverride = string.Empty;
		shownSpecial = null;
		phase = PhaseEnum.PHASE_NONE;
		rarity = RarityEnum.RARITY_STARTER_CARD;
		attack = culture = durability = _goldCost = totalValue = abilityValue = damage = pendingDamage = savedAbilityValue = 0;
		numTurnsInDrawPile = pendingNumTurnsInDrawPile = attackBeforeRuined = cultureBeforeRuined = 0;
		turnBought = -1;
		aiScore = 0f;
		replaceIfPassed = placed = destroyed = discardedPreResolution = discardPending = abilitiesBlockedForRound = knockedOut = false;
		undraftable = free = costDiscounted = hideCost = noClick = drawnAsPinnedCard = destroyIfDiscardedFromDrawPool = false;
		resourceCosts = new List<string>();
		combosWith = new List<string>();
		worksAgainst = new List<string>();
		aiScoreDetails = new List<string>();
		roundsPlaced = new List<int>();
		abilities = new List<Ability>();
		specialStats = new List<Stat>();
		currentCostStats = new List<Stat>();
		currentCostsGrid = cardsViewCostsGrid = null;
		originalOwner = player = null;
		ClearChanges(false);
		transform.localScale = Vector3.one;
		transform.localPosition = Vector3.zero;
	}
}
