/*
 * Drives the computer player attached to the same GameObject as a Player: it scores draftable
 * cards and sacrifice orders, and sends its pick as a network swipe. The public SelectGoodCard
 * picks a delay, stops any earlier move coroutine and starts the coroutine version. That coroutine
 * builds a PlayerStats snapshot for both players with GetPlayerStats and scores every choice with
 * CalculateCardScore. CalculateCardScore adds up weighted criteria through ApplyLogic and divides
 * by the summed absolute weights. StartSacrificeCalculations runs a random search over sacrifice
 * orders, scored with GetSacrificeScore, then sends the best order step by step and ends combat.
 * Two static helpers pick random card IDs by rarity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIPlayer : MonoBehaviour
{
	public const float AI_NORMAL = 0.5f;
	public const float AI_HARD = 1f;

	/// <summary>
	/// Holds only the draft coroutine, so CancelCoroutine can stop it before a new one starts; the
	/// sacrifice coroutine is never stored here.
	/// </summary>
	protected Coroutine _makeMoveCoroutine;

	public AIWeights aiWeights = new AIWeights();

	/// <summary>
	/// SelectGoodCard scores at random when a draw from [0,1] is greater than this value. At 1
	/// (AI_HARD) that never happens, and at 0.5 (AI_NORMAL) it happens about half the time.
	/// </summary>
	public float difficulty = 1f;

	/// <summary>
	/// Base delays in seconds, later jittered by up to one second either way; 3 appears three
	/// times, so about 3 seconds is the most likely wait.
	/// </summary>
	protected int[] randomDelays = new int[] { 2, 3, 3, 3, 4, 5, 5, 6, 7, 8, 12, 18 };

	/// <summary>
	/// A value-type snapshot filled by GetPlayerStats. The total* fields come from deck cards, the
	/// current* fields from district cards and the choiceHighest* fields from the candidate list.
	/// </summary>
	public struct PlayerStats
	{
		public Player player;
		public List<Card> deckCards;
		public List<Card> districtCards;
		public int income;
		public List<string> resources;
		public Dictionary<string, int> deckTypeCounts;
		public Dictionary<string, int> districtTypeCounts;
		public int vp;
		public int gold;
		public int totalAttack;
		public int totalDurability;
		public int totalCulture;
		public int currentAttack;
		public int currentDurability;
		public int currentCulture;
		public int totalAttackCards;
		public int currentAttackCards;
		public int choiceHighestAttack;
		public int choiceHighestDurability;
		public int choiceHighestCulture;
		public int choiceHighestCost;
	}

	public AIPlayer()
	{
	}

	protected void CancelCoroutine()
	{
		if (_makeMoveCoroutine != null)
		{
			StopCoroutine(_makeMoveCoroutine);
			_makeMoveCoroutine = null;
		}
	}

	/// <summary>
	/// Writes choice.aiScore and rebuilds choice.aiScoreDetails; the other arguments are only read
	/// and passed on to the logic functions.
	/// </summary>
	protected void CalculateCardScore(Card choice, PlayerStats stats, PlayerStats oppStats, List<Card> choices, List<Card> oppChoices, bool chooseRandomly)
	{
		float totalScore = 0f;

		choice.aiScoreDetails = new List<string>();

		totalScore = AICardSpecificLogic.OverrideAI(choice, stats, oppStats, choices, oppChoices);

		// An override of exactly 0 counts as no override, so such a card falls through to normal
		// scoring. A non-zero override is used as it stands, without being divided by the weights.
		if (totalScore != 0f)
		{
			choice.aiScoreDetails.Add("   Overridden");
		}
		else
		{
			float count = 0f;

			if (!chooseRandomly)
			{
				ApplyLogic(aiWeights.districtCombosWeight, "districtCombos", AICombosLogic.CombosWithDistrictCards(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.deckCombosWeight, "deckCombos", AICombosLogic.CombosWithDeckCards(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.draftCombosWeight, "draftCombos", AICombosLogic.CombosWithDraftCards(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.oppDistrictCountersWeight, "oppDistrictCounters", AICombosLogic.CounteredByOpponentDistrictCards(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.oppDeckCountersWeight, "oppDeckCounters", AICombosLogic.CounteredByOpponentDeckCards(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.oppDraftCountersWeight, "oppDraftCounters", AICombosLogic.CounteredByOpponentDraftCards(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.discountsWeight, "discounts", AIEconomyLogic.Discounted(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.taxWeight, "tax", AIEconomyLogic.Taxed(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.costRangeWeight, "costRange", AIEconomyLogic.WithinCostRange(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.goldWeight, "gold", AIEconomyLogic.ProvidesGold(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.incomeWeight, "income", AIEconomyLogic.ProvidesIncome(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.resourcesWeight, "resources", AIEconomyLogic.ProvidesResources(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.cultureWeight, "culture", AIStatsLogic.Culture(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.conquestsWeight, "conquests", AIStatsLogic.HaveMoreAttackers(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.damageWeight, "damage", AIStatsLogic.SendDamage(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.armorWeight, "armor", AIStatsLogic.WithstandDamage(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.rivalCardWeight, "rivalCard", AIStatsLogic.IsRivalCard(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.specialGoodCardWeight, "specialGoodCard", AICardSpecificLogic.SpecificGoodCardLogic(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				ApplyLogic(aiWeights.specialBadCardWeight, "specialBadCard", AICardSpecificLogic.SpecificBadCardLogic(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);

				// An unaffordable card keeps only its gold criterion. Subtracting goldWeight and
				// then letting ApplyLogic add |goldWeight| leaves count at the full sum of all 19
				// weights when goldWeight is non-negative. For example, with all weights 1 and a
				// gold score of 0.8 the card ends at 0.8/19 ≈ 0.042.
				if (choice.GetDiscountedCost() > stats.gold)
				{
					totalScore = 0f;
					choice.aiScoreDetails = new List<string>();
					count -= aiWeights.goldWeight;
					ApplyLogic(aiWeights.goldWeight, "gold", AIEconomyLogic.ProvidesGold(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
				}

				// Checks the weighted sum before it is divided by count.
				if (float.IsNaN(totalScore) || float.IsInfinity(totalScore))
				{
					LogError.Log("Error: AI Error: score is NaN or Infinity for " + choice.cardID, false);
					totalScore = 0f;
				}
				else
				{
					// Weighted average: weights 2 and 1 with logic scores 0.5 and 1 give (1 + 1) /
					// 3 ≈ 0.667.
					totalScore /= count;
				}
			}
			else
			{
				totalScore = Random.Range(0f, 1f);
				choice.aiScoreDetails.Add("   Random");
			}
		}

		choice.aiScore = totalScore;
	}

	public void SelectGoodCard(bool doSelect, bool randomDelay)
	{
		float delay = 0f;

		if (randomDelay)
		{
			// The int overload of Random.Range excludes its upper bound, so every index of
			// randomDelays can be drawn. For example, a 12 becomes between 11 and 13 seconds.
			delay = randomDelays[Random.Range(0, randomDelays.Length)] + Random.Range(-1f, 1f);
		}

		// Stops a pending pick first, so only one draft decision is in flight at a time.
		CancelCoroutine();
		_makeMoveCoroutine = StartCoroutine(SelectGoodCard(doSelect, delay));
	}

	protected virtual IEnumerator SelectGoodCard(bool doSelect, float delay)
	{
		yield return new WaitForSeconds(delay);

		// In an AI-only game, a call that does not select also does no scoring.
		if (MainMenuManager.instance.aiOnlyGame && !doSelect)
		{
			yield break;
		}

		Player player = GetComponent<Player>();
		Player opponent = GameEngine.instance.GetOtherPlayer(GetComponent<Player>());

		List<Card> choices = new List<Card>(player.currentDrawPool.GetDraftableDrawnCards());
		List<Card> oppChoices = new List<Card>(opponent.currentDrawPool.GetDraftableDrawnCards());

		PlayerStats stats = GetPlayerStats(player, choices);
		PlayerStats oppStats = GetPlayerStats(opponent, oppChoices);

		bool chooseRandomly = false;

		// Decided once per pick, so either every choice is scored at random or none is.
		if (Random.Range(0f, 1f) > difficulty)
		{
			chooseRandomly = true;
		}

		GameRandom.local = true;
		foreach (Card choice in choices)
		{
			CalculateCardScore(choice, stats, oppStats, choices, oppChoices, chooseRandomly);
		}
		GameRandom.local = false;

		if (doSelect)
		{
			// An ascending sort followed by Reverse leaves the highest aiScore at index 0.
			choices.Sort((Card x, Card y) => { return x.aiScore.CompareTo(y.aiScore); });

			choices.Reverse();

			if (choices.Count < 1)
			{
				LogError.Log("Choices length is less than 1", false);
			}
			else
			{
				Card bestCard = choices[0];

				// The pick is sent only as a swipe direction from the draw pool; with no
				// networkPlayer, nothing is sent.
				if (player.networkPlayer)
				{
					player.networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, player.currentDrawPool.GetDirectionOfCard(bestCard), 0), false);
				}
			}
		}
	}

	/// <summary>
	/// An out-of-range logic score is logged but still used. A negative weight lowers the total
	/// while still adding its absolute value to count.
	/// </summary>
	public void ApplyLogic(float weight, string label, float logicScore, ref float totalScore, ref float count, List<string> aiScoreDetails)
	{
		if (logicScore < 0f || logicScore > 1f)
		{
			LogError.Log(label + " " + logicScore + " logic score outside valid range", false);
		}

		count += Mathf.Abs(weight);
		totalScore += logicScore * weight;
	}

	protected PlayerStats GetPlayerStats(Player player, List<Card> choices)
	{
		PlayerStats stats = new PlayerStats();

		stats.player = player;
		stats.deckCards = player.GetDeckCards();
		stats.districtCards = player.district.GetCards();
		stats.income = player.resourcePool.GetIncome();
		// The list is assigned, not copied, so stats.resources is the pool's own list.
		stats.resources = player.resourcePool.resources;
		stats.vp = player.vp.amount;
		stats.gold = player.gold.amount;
		stats.deckTypeCounts = new Dictionary<string, int>();
		stats.districtTypeCounts = new Dictionary<string, int>();
		stats.totalAttack = 0;
		stats.totalDurability = 0;
		stats.totalCulture = 0;
		stats.currentAttack = 0;
		stats.currentDurability = 0;
		stats.currentCulture = 0;
		stats.totalAttackCards = 0;
		stats.currentAttackCards = 0;
		// Starts at -100 so that a choice with negative attack can still set it. The other maxima
		// start at 0, so with an empty choice list (as in the sacrifice code) they stay 0 and
		// attack stays -100.
		stats.choiceHighestAttack = -100;
		stats.choiceHighestDurability = 0;
		stats.choiceHighestCulture = 0;
		stats.choiceHighestCost = 0;

		foreach (Card card in stats.deckCards)
		{
			if (stats.deckTypeCounts.ContainsKey(card.type))
			{
				stats.deckTypeCounts[card.type]++;
			}
			else
			{
				stats.deckTypeCounts[card.type] = 1;
			}

			// Negative attack and durability are clamped to 0 in the totals; culture is added
			// unclamped.
			stats.totalAttack += Mathf.Max(0, card.GetCurrentAttack(false));
			stats.totalDurability += Mathf.Max(0, card.GetCurrentDurability(false));
			stats.totalCulture += card.GetCurrentCulture();

			// A card with positive attack is counted under its own type and also under the extra
			// "Attacker" key. If its type is "Attacker" itself, both increments go to the same
			// entry.
			if (card.GetCurrentAttack(false) > 0)
			{
				stats.totalAttackCards++;

				if (stats.deckTypeCounts.ContainsKey("Attacker"))
				{
					stats.deckTypeCounts["Attacker"]++;
				}
				else
				{
					stats.deckTypeCounts["Attacker"] = 1;
				}
			}
		}

		foreach (Card card in stats.districtCards)
		{
			// Cards discarded before resolution are left out of every district count and sum.
			if (card.discardedPreResolution)
			{
				continue;
			}

			if (stats.districtTypeCounts.ContainsKey(card.type))
			{
				stats.districtTypeCounts[card.type]++;
			}
			else
			{
				stats.districtTypeCounts[card.type] = 1;
			}

			stats.currentAttack += Mathf.Max(0, card.GetCurrentAttack(false));
			stats.currentDurability += Mathf.Max(0, card.GetCurrentDurability(false));
			stats.currentCulture += card.GetCurrentCulture();

			if (card.GetCurrentAttack(false) > 0)
			{
				stats.currentAttackCards++;

				if (stats.districtTypeCounts.ContainsKey("Attacker"))
				{
					stats.districtTypeCounts["Attacker"]++;
				}
				else
				{
					stats.districtTypeCounts["Attacker"] = 1;
				}
			}
		}

		foreach (Card choice in choices)
		{
			if (choice.GetCurrentAttack(false) > stats.choiceHighestAttack)
			{
				stats.choiceHighestAttack = choice.GetCurrentAttack(false);
			}

			if (choice.GetCurrentDurability(false) > stats.choiceHighestDurability)
			{
				stats.choiceHighestDurability = choice.GetCurrentDurability(false);
			}

			if (choice.GetCurrentCulture() > stats.choiceHighestCulture)
			{
				stats.choiceHighestCulture = choice.GetCurrentCulture();
			}

			if (choice.GetDiscountedCost() > stats.choiceHighestCost)
			{
				stats.choiceHighestCost = choice.GetDiscountedCost();
			}
		}

		return stats;
	}

	/// <summary>
	/// Scores how good it is to keep a district card, using 11 weighted criteria with empty choice
	/// lists and the same normalization as CalculateCardScore. As a side effect it rewrites aiScore
	/// and aiScoreDetails.
	/// </summary>
	protected float GetSacrificeScore(Card choice, PlayerStats stats, PlayerStats oppStats)
	{
		float totalScore = 0f;

		choice.aiScoreDetails = new List<string>();

		List<Card> choices = new List<Card>();
		List<Card> oppChoices = new List<Card>();

		float count = 0f;

		ApplyLogic(aiWeights.sacBuffingCultureWeight, "buffingCulture", AISacrificeLogic.TemporarilyBuffingCulture(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
		ApplyLogic(aiWeights.sacIsWasteOrRuins, "wasteOrRuins", AISacrificeLogic.IsWasteOrRuins(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
		ApplyLogic(aiWeights.sacCulture, "culture", AISacrificeLogic.SacCulture(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
		ApplyLogic(aiWeights.sacArmor, "armor", AISacrificeLogic.SacArmor(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
		ApplyLogic(aiWeights.sacValue, "value", AISacrificeLogic.SacValue(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
		ApplyLogic(aiWeights.sacGenerator, "generator", AISacrificeLogic.SacGenerator(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
		ApplyLogic(aiWeights.sacPostCombatAbility, "postCombatAbility", AISacrificeLogic.SacPostCombatAbility(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
		ApplyLogic(aiWeights.sacSpecialCardKeepAlive, "specialCardKeepAlive", AISacrificeLogic.SacSpecialCardKeepAliveValue(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
		ApplyLogic(aiWeights.sacSpecialCardLetItDie, "specialCardLetItDie", AISacrificeLogic.SacSpecialCardLetItDieValue(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
		ApplyLogic(aiWeights.sacDistrictCombosWeight, "districtCombos", AICombosLogic.CombosWithDistrictCards(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);
		ApplyLogic(aiWeights.sacDeckCombosWeight, "deckCombos", AICombosLogic.CombosWithDeckCards(choice, stats, oppStats, choices, oppChoices), ref totalScore, ref count, choice.aiScoreDetails);

		if (float.IsNaN(totalScore) || float.IsInfinity(totalScore))
		{
			LogError.Log("Error: AI Error: score is NaN or Infinity for " + choice.cardID, false);
			totalScore = 0f;
		}
		else
		{
			totalScore /= count;
		}

		choice.aiScore = totalScore;

		return totalScore;
	}

	public void StartSacrificeCalculations(bool randomDelay)
	{
		// The delay is uniform between 2 and 8 seconds. The started coroutine is not kept in
		// _makeMoveCoroutine, so CancelCoroutine does not affect it.
		float delay = randomDelay ? Random.Range(2f, 8f) : 0f;

		StartCoroutine(TrySacrificePossibilities(delay));
	}

	/// <summary>
	/// Random search: it runs 1000 trials, 20 per frame over 50 frames. Each trial sacrifices in a
	/// random order, scores the survivors, keeps the best order and undoes the trial with
	/// AIResetSacrifices. The best order is then sent one swipe at a time.
	/// </summary>
	protected IEnumerator TrySacrificePossibilities(float delay)
	{
		float highestScore = -100f;
		List<Card> bestSacrificeOrder = null;

		Player player = GetComponent<Player>();
		Player opponent = GameEngine.instance.GetOtherPlayer(GetComponent<Player>());

		// Both snapshots are taken once, before any trial, and are not refreshed between trials.
		PlayerStats stats = GetPlayerStats(player, new List<Card>());
		PlayerStats oppStats = GetPlayerStats(opponent, new List<Card>());

		int totalCalculations = 1000;

		while (totalCalculations > 0)
		{
			for (int i = 0; i < 20; i++)
			{
				List<Card> cards = new List<Card>(player.district.GetCards());
				List<Card> choices = new List<Card>();
				List<Card> sacrificeOrder = new List<Card>();

				foreach (Card card in cards)
				{
					// Candidates are district cards not already sacrificed, with durability above
					// 0 and not discarded.
					if (!player.cardsSacrificed.Contains(card) && card.GetCurrentDurability(false) > 0 && !card.discardedPreResolution)
					{
						choices.Add(card);
					}
				}

				// A card stays in the pool and can be drawn again until its durability minus
				// pendingDamage reaches 0. The loop ends when the pool is empty or the player is
				// done with combat.
				while (choices.Count > 0 && !player.DoneWithCombat())
				{
					GameEngine.Shuffle<Card>(choices, false);

					Card sacrificed = choices[0];

					sacrificeOrder.Add(sacrificed);

					player.TrySacrificeCard(Direction.NONE, sacrificed, true);

					if (sacrificed.GetCurrentDurability(false) - sacrificed.pendingDamage <= 0)
					{
						choices.Remove(sacrificed);
					}
				}

				float score = 0f;

				foreach (Card card in cards)
				{
					if (card.discardedPreResolution)
					{
						continue;
					}

					// Counts a card as surviving if it keeps durability after pending damage or
					// has a shieldedStat; the trial's score is the sum of the survivors' sacrifice
					// scores.
					if (card.GetCurrentDurability(false) - card.pendingDamage > 0 || card.shieldedStat != null)
					{
						score += GetSacrificeScore(card, stats, oppStats);
					}
				}

				// highestScore starts at -100, so the first trial replaces it unless its score is
				// -100 or lower.
				if (score > highestScore)
				{
					highestScore = score;
					bestSacrificeOrder = sacrificeOrder;
				}

				player.AIResetSacrifices();

				totalCalculations--;
			}

			yield return new WaitForEndOfFrame();
		}

		yield return new WaitForSeconds(delay);

		while (bestSacrificeOrder.Count > 0 && !player.DoneWithCombat())
		{
			Card next = bestSacrificeOrder[0];

			if (player.networkPlayer)
			{
				player.networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, player.district.GetDirectionForCombatCard(next), 0), false);
			}

			bestSacrificeOrder.Remove(next);

			// Steps are spaced by 0.5 to 3 seconds only when a start delay was used; otherwise
			// every swipe goes out in the same frame.
			if (delay > 0f)
			{
				yield return new WaitForSeconds(Random.Range(0.5f, 3f));
			}
		}

		// Called after the last swipe, or at once if DoneWithCombat is already true.
		GameEngine.instance.HandlePlayerCombatDone();
	}

	/// <summary>
	/// Fills in aiScore for each live district card without choosing anything. Unlike the search,
	/// it skips shielded cards whose durability is used up.
	/// </summary>
	public void GetSacrificeScores()
	{
		Player player = GetComponent<Player>();
		Player opponent = GameEngine.instance.GetOtherPlayer(GetComponent<Player>());

		PlayerStats stats = GetPlayerStats(player, new List<Card>());
		PlayerStats oppStats = GetPlayerStats(opponent, new List<Card>());

		List<Card> cards = new List<Card>(player.district.GetCards());

		foreach (Card card in cards)
		{
			if (!card.discardedPreResolution && card.GetCurrentDurability(false) - card.pendingDamage > 0)
			{
				GetSacrificeScore(card, stats, oppStats);
			}
		}
	}

	/// <summary>
	/// Returns as many IDs as the user has unlocked cards. Each slot draws a rarity and takes the
	/// first remaining shuffled ID with that rarity. When none is left, that slot adds nothing, so
	/// the list can be shorter.
	/// </summary>
	public static List<string> GetRandomUnlockedCards()
	{
		List<string> result = new List<string>();
		List<string> cardIDs = new List<string>(GameData.instance.allDraftableCardIDs);

		GameEngine.Shuffle<string>(cardIDs, false);

		int count = MainMenuManager.instance.user.unlockedCards.Count;

		for (int i = 0; i < count; i++)
		{
			RarityEnum rarity = MetagameManager.instance.GetRandomCardDropExcludingRivalCards();

			foreach (string cardID in cardIDs)
			{
				if (GameData.instance.GetCardRarity(cardID) == rarity && !result.Contains(cardID))
				{
					result.Add(cardID);
					// The break right after Remove ends the foreach before the changed list is
					// enumerated again.
					cardIDs.Remove(cardID);
					break;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// For each slot i, there is a 25% chance of picking from rare or epic cards, otherwise from
	/// starter or common cards. It takes the first shuffled ID that slot accepts and that is not
	/// yet in the result. rival.slots needs at least numCards entries, and the result can be
	/// shorter than numCards.
	/// </summary>
	public static List<string> GetRandomPinnedCards(Rival rival, int numCards)
	{
		List<string> result = new List<string>();
		List<string> cardIDs = new List<string>(GameData.instance.allDraftableCardIDs);

		GameEngine.Shuffle<string>(cardIDs, false);

		float rareChance = 0.25f;

		for (int i = 0; i < numCards; i++)
		{
			bool common = true;

			if (Random.Range(0f, 1f) < rareChance)
			{
				common = false;
			}

			foreach (string cardID in cardIDs)
			{
				RarityEnum rarity = GameData.instance.GetCardRarity(cardID);

				if ((common && (rarity == RarityEnum.RARITY_STARTER_CARD || rarity == RarityEnum.RARITY_COMMON_CARD)) ||
					(!common && (rarity == RarityEnum.RARITY_RARE_CARD || rarity == RarityEnum.RARITY_EPIC_CARD)))
				{
					if (rival.slots[i].IsCardEligible(cardID) && !result.Contains(cardID))
					{
						result.Add(cardID);
						break;
					}
				}
			}
		}

		return result;
	}
}
