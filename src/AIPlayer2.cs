/*
 * Scores draft choices by value instead of weights: each candidate is added to a copy of the
 * player's district, the whole team is valued with GetTeamScore, and the card's cost from
 * GetCardCost is subtracted. The coroutine override scores every choice without randomness or
 * PlayerStats, then swipes toward the highest score. Sacrifice handling is inherited from AIPlayer
 * unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIPlayer2 : AIPlayer
{
	/// <summary>
	/// Struct, so UpdateCardData takes it by ref to fill in the generator value.
	/// </summary>
	public struct AICardData
	{
        public float culture;
        public float attack;
        public float durability;
        public float abilityValue;
    };

    public AIPlayer2()
	{
	}

	/// <summary>
	/// Example: a team worth 10 that rises to 13 with the card, at a cost of 2, gives an aiScore of
	/// 11. The existing cards count toward every candidate's total.
	/// </summary>
	void CalculateCardScore (Card choice, Player player, Player opponent)
	{
		choice.aiScoreDetails = new List<string>();

		List<Card> districtCards = new List<Card>(player.district.GetCards());
		List<Card> oppDistrictCards = new List<Card>(opponent.district.GetCards());

		districtCards.Add(choice);

		float totalScore = GetTeamScore(districtCards, oppDistrictCards);

		float cost = GetCardCost(player, opponent, choice);

		choice.aiScore = totalScore - cost;
	}
		
	protected override IEnumerator SelectGoodCard (bool doSelect, float delay)
	{
		yield return new WaitForSeconds(delay);

		if (MainMenuManager.instance.aiOnlyGame && !doSelect)
		{
			yield break;
		}

		Player player = GetComponent<Player>();
		Player opponent = GameEngine.instance.GetOtherPlayer(GetComponent<Player>());

		List<Card> choices = new List<Card>(player.currentDrawPool.GetDraftableDrawnCards());

		foreach (Card choice in choices)
		{
			CalculateCardScore(choice, player, opponent);
		}

		if (doSelect)
		{
			choices.Sort((Card x, Card y) => { return x.aiScore.CompareTo(y.aiScore); });

			choices.Reverse();

			if (choices.Count < 1)
			{
				LogError.Log("Choices length is less than 1", false);
				yield break;
			}

			Card bestCard = choices[0];

			if (player.networkPlayer)
			{
				player.networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, player.currentDrawPool.GetDirectionOfCard(bestCard), 0), false);
			}
		}
    }

	public float GetTeamScore(List<Card> districtCards, List<Card> oppDistrictCards)
	{
        float totalScore = 0f;

		foreach (Card card in districtCards)
		{
			AICardData cardData = GetAICardData(card);

			// UpdateCardData replaces abilityValue in place, which is why cardData is passed by
			// ref.
			UpdateCardData(card, ref cardData, districtCards, oppDistrictCards);

			totalScore += GetCardValue(card, cardData);
		}

		return totalScore;
    }
    
    public float GetCardValue(Card card, AICardData data)
	{
		float totalScore = 0f;

		// Example: durability 3, attack 2, culture 1 and abilityValue 0 give 1.575 + 1.05 + 0.5 =
		// 3.125.
		totalScore += 0.525f * data.durability;
		totalScore += 0.525f * data.attack;
		totalScore += 0.5f * data.culture;

        totalScore += data.abilityValue;

        return totalScore;
	}
    /// <summary>
    /// Cost is the gold price plus the number of resources the player still needs.
    /// opponentResources stays empty unless the opponent's call adds to it, and that call is
    /// skipped when alwaysPayBank is true.
    /// </summary>
    public float GetCardCost(Player player, Player opponent, Card card)
	{
        List<string> resources = player.GetResourcesNeeded(card.resourceCosts, null);

		List<string> opponentResources = new List<string>();

        if (player.alwaysPayBank == false)
        {
            opponent.GetResourcesNeeded(resources, opponentResources);
        }

        return card.goldCost + resources.Count + opponentResources.Count;
    }


	public void UpdateCardData(Card card, ref AICardData data, List<Card> districtCards, List<Card> oppDistrictCards)
	{
		GeneratesIncomeAndResources(card, ref data, districtCards, oppDistrictCards);
	}

	public void GeneratesIncomeAndResources(Card card, ref AICardData data, List<Card> districtCards, List<Card> oppDistrictCards)
	{
		// Example: with 20 total turns and 15 taken, turnsLeft is 13.
		int turnsLeft = GameEngine.instance.totalTurns + 8 - GameEngine.instance.turnsTaken;

		List<string> resources = new List<string>();
		int income = 0;

		foreach (Ability ability in card.abilities)
		{
			if (ability is Generator)
			{
				income += ability.value.income;
				resources.AddRange(ability.value.resources);

				Debug.Log("resources " + resources.Count);

				// Only district cards listed before this one are checked, so a resource produced
				// earlier is removed once (List.Remove takes the first match). If the card is not
				// in the list, every card is checked.
				foreach (Card other in districtCards)
				{
					if (other == card)
					{
						break;
					}

					foreach (Ability otherAbility in other.abilities)
					{
						if (otherAbility is Generator)
						{
							foreach (string resource in otherAbility.value.resources)
							{
								if (resources.Contains(resource))
								{
									resources.Remove(resource);
								}
							}
						}
					}
				}
			}
		}

		// This overwrites the card.abilityValue loaded by GetAICardData. Example: income 1 and one
		// new resource with 10 turns left give 1 + 10 × 0.25 = 3.5.
		data.abilityValue = income + resources.Count * turnsLeft * 0.25f;

		card.aiScoreDetails.Add("   resources/income " + data.abilityValue);
	}


	public AICardData GetAICardData(Card card)
	{
		return new AICardData { culture = card.GetCurrentCulture(), attack = card.GetCurrentAttack(false), durability = card.GetCurrentDurability(false), abilityValue = card.abilityValue };
    }

}
