using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Each scorer shares one signature so it can be swapped in by the caller, and returns a value from
/// 0 to 1.
/// </summary>
public class AIEconomyLogic {
	//Score how well each choice fits each function based on different stats.
	
	public AIEconomyLogic(){}
	
	//Discounted - How "discounted" is this card (based on the # of Common resource costs)? Burning resources is an investment that you want to cash in usually.
	// Free cards (Artifacts) always score the full amount.
    public static float Discounted(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float bestScore = 0f;

        if (choice.free)
        {
            bestScore = 1f;

        }
        else
        {
            int commonPenalty = 0;
            // Only costs the player can already produce count here, so more matching costs mean
            // the card uses up more of what the player holds.
            foreach (string rCost in choice.resourceCosts)
            {
                if (stats.player.resourcePool.GetResourceStat(rCost) != null)
                {
                    commonPenalty += 1;
                }
            }
            // The score steps up unevenly with the count: 0, 0.15, 0.4, 0.75, then 1 for four or
            // more matches.
            if (commonPenalty == 0)
            {
                bestScore = 0;
            }
            else if (commonPenalty == 1)
            {
                bestScore = 0.15f;
            }
            else if (commonPenalty == 2)
            {
                bestScore = 0.4f;
            }
            else if (commonPenalty == 3)
            {
                bestScore = 0.75f;
            }
            else
            {
                bestScore = 1f;
            }
        }
		return bestScore;
    }
	
	//Taxed - lose gold or prevent opponents from gaining a new resource
	//AI shouldn't worry about leaving money on the table to tax (at the moment), but opponents can avoid being taxed by holding onto resources.
	// Free cards (Artifacts) never score this criteria above 0.
	public static float Taxed(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float bestScore = 0f;

        if (choice.free)
        {
            bestScore = 0f;

        }
        else
        {
            int uniquePenalty = 0;
            foreach (string uCost in choice.resourceCosts)
            {
                // A cost the player covers alone, or any cost at all when the player always pays
                // the bank, never counts toward taxing.
                if (stats.player.resourcePool.GetResourceStat(uCost) != null || stats.player.alwaysPayBank)
                {
                    continue;
                }
                // A cost counts only when the opponent holds that resource and the player does
                // not.
                if (oppStats.player.resourcePool.GetResourceStat(uCost) != null)
                {
                    uniquePenalty += 1;
                }
            }
            // This steps to 0, 0.1, 0.5, then 1 for three or more counted costs.
            if (uniquePenalty == 0)
            {
                bestScore = 0;
            }
            else if (uniquePenalty == 1)
            {
                bestScore = 0.1f;
            }
            else if (uniquePenalty == 2)
            {
                bestScore = 0.5f;
            }
            else if (uniquePenalty >= 3)
            {
                bestScore = 1f;
            }
        }
		return bestScore;
    }
	
	//WithinCostRange - In a turn, there are 3 cards and you get enough gold to take the scaled price of the middle one. Getting up close to that price is ideal.
	// Thinking "mathematically" may let AIs easily accumulate more gold and transition to economy, which we want to prevent unless they really need that gold.
	// We may try making building harder, under this scenario.
    public static float WithinCostRange(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;

        if (GameEngine.instance.cityFull) //Towns over city card limit don't get any income.
        {
            return score;
        }

        // At six or more districts this returns 0, which also keeps the divisor below positive (at
        // least 3).
        if (stats.districtCards.Count >= 6)
        {
            return score;
        }

        // Gold is spread over the district slots left out of eight. For example, 12 gold with 4
        // districts gives 12 / 4 = 3.
        float idealCost = stats.gold / (8f - stats.districtCards.Count);
        float largestOffset = 0f;

        // The card furthest from the ideal cost across all choices sets the scale for the score.
        foreach (Card c in choices)
        {
            float offset = Mathf.Abs(c.GetDiscountedCost() - idealCost);
            if (offset > largestOffset)
            {
                largestOffset = offset;
            }
        }
        // Every choice sits exactly on the ideal cost, so each one scores full marks.
        if (largestOffset == 0)
        {
            return 1f;
        }
        // With a floor of 5, a card 2 away from the ideal scores 1 - 2/5 = 0.6 even when no other
        // card is further away.
        if (largestOffset < 5f)
        {
            largestOffset = 5f; //Cap it off at 5 so that there are some cards with 0 unless choices change.
        }

        float cardOffset = Mathf.Abs(choice.GetDiscountedCost() - idealCost);

        // The card furthest away scores 0 when the offset is 5 or more.
        score = 1 - cardOffset / largestOffset;

        return score;
    }

	
	//ProvidesGold
	// Main thing here is to make sure no drop in the bank. (Or, if loss in the bank is good from an enemy player with a resource that steals gold, ensure no drop in gold overall.)
	// Taken from previous function = (card.income && stats.income < oppStats.income)
	public static float ProvidesGold(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0;
		
		//Nothing is given for this category if the card is too expensive.
        // Make sure that income doesn't get you out of favoring building cards.
		if (choice.GetDiscountedCost() > stats.gold)
		{
            if (stats.districtCards.Count != 7) //Unless we're at 7 districts, in which case, choose buildings with no negatives or positives on gold.
            {
                return 0.5f;
            }
			return 0;
		}

        if (GameEngine.instance.cityFull) //Towns over city card limit don't get any income.
        {
            return 0;
        }

        bool positiveIncome = false;
		bool negativeIncome = false;

        foreach (Ability ability in choice.abilities)
        {
            // Only MoveGold abilities are looked at. Gold going to the player counts as positive;
            // taking gold from the enemy counts as negative.
            if (!(ability is MoveGold))
            {
                continue;
            }
            if (ability.value.gold > 0 && !ability.target.enemyPlayer)
            {
                positiveIncome = true;
            }
            if (ability.value.gold < 0 && ability.target.enemyPlayer) // There may be some cases where a negative in this category for an opponent is good. (eg Black Market)
            {
                negativeIncome = true;
            }
        }
		
		if (positiveIncome)
		{
			score++;
		}

		// Each flag adds half a point: 0.5 for one and 1 for both. Taking gold counts only while
		// the opponent has some.
		if (negativeIncome && oppStats.gold > 0) // We want to be careful that an enemy with no gold isn't being stolen from...
		{
            score++;
		}
		
		score = score / 2f;
		
		return score;
    }
	
	//ProvidesIncome - this works out to be nearly exclusive with ProvidesGold
    public static float ProvidesIncome(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float score = 0f;

        if (GameEngine.instance.cityFull) //Towns over city card limit don't get any income.
        {
            return score;
        }

        int income = 0;
        // Only Generator abilities that add positive income to the player are summed.
        foreach (Ability ability in choice.abilities)
        {
            if (!(ability is Generator))
            {
                continue;
            }
            if (ability.value.income > 0 && !ability.target.enemyPlayer)
            {
                income += ability.value.income;
            }
        }
		
		if (income > 0) 
		{
			// Income scores only while the player trails the opponent or is below the base gold
			// income plus 3.
			if (stats.income < oppStats.income || stats.income < GameEngine.instance.goldIncome + 3)//Techincally, a 3xGold, 1xIn card always beats a 3x(Res + Gold), 1x In card unless goldIncome is greater than 3
			{
				// Income is scaled by 8 and capped at 1 below. For example, 2 income gives 0.25.
				score = (income / 8f);
			}
		}
		
        return Mathf.Min(1, score);
    }
	
	//ProvidesResource - Brings the AI closer to a resource that an enemy has.
	public static float ProvidesResources(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0;

        // Unlike the other income checks, a full city blocks this score only past three districts.
        if (GameEngine.instance.cityFull && stats.districtCards.Count > 3) //Towns over city card limit don't get any income.
        {
            return score;
        }

        int resources = 0;
        foreach (Ability ability in choice.abilities)
        {
            if (!(ability is MoveGold) && !(ability is Generator))
            {
                continue;
            }
            // Each granted resource the player lacks adds one, and duplicates across abilities are
            // counted again.
            foreach (string resource in ability.value.resources)
            {
                if (!stats.resources.Contains(resource))
                {
                    resources += 1;
                }
            }
        }
		
		if (resources > 0) 
		{
			// This scores only while the player has fewer than 3 resources or has no more than the
			// opponent.
			if (stats.resources.Count < 3 || stats.resources.Count < oppStats.resources.Count + 1)
			{
                if (stats.resources.Count < 2)
                {
                    score = 1; 
                }
                else if (GameEngine.instance.currentRound == 0) // While eventually we want more than 2 resources, after 2 resources the game is all about card gen. So for now, swap so we can get more in play and more efficient.
                {
                    score = 1;
                }
                else
                {
                    // Two or more new resources score 1, and a single one scores 0.8.
                    score = resources > 1 ? 1f : 0.8f; //Double payoff; if they already have the resource, we should lower its' score. (Shouldn't matter too much because with 2 equal choices we're going to take one anyway?)
                }
			}
		}
		
        return score;
    }
}
