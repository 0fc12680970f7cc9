using UnityEngine;
using System;
using System.Collections.Generic;

public class AIStatsLogic : MonoBehaviour
{
	//Score how well each choice fits each function based on different stats.
	
	public AIStatsLogic(){}
	
	//IsRivalCard
	public static float IsRivalCard(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;

        // This always returns 0.
        return score;
    }
	
	//HaveMoreAttackers
	public static float HaveMoreAttackers(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;
        // The card must have attack in both branches. It scores when the player has no more attack
        // cards than the opponent, or fewer than 2.
        if (stats.currentAttackCards <= oppStats.currentAttackCards && choice.GetCurrentAttack(false) > 0)
		{
			score = 1f;
		}
		else if (stats.currentAttackCards < 2 && choice.GetCurrentAttack(false) > 0)
		{
			score = 1f;
		}
        return score;
    }
	
	public static float SendDamage(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;

        // An opponent with no districts returns 0, which also keeps the mean from dividing by
        // zero.
        if (oppStats.districtCards.Count < 1)
        {
            return score;
        }

        float meanHealth = (float)oppStats.currentDurability / oppStats.districtCards.Count; 

		// Attack above the opponent's mean durability per district gets the full attack/9.
		// Otherwise it gets half. For example, attack 6 gives 0.67 or 0.33.
		if (choice.GetCurrentAttack(false) > meanHealth)
		{
			score = choice.GetCurrentAttack(false)/9f;
		}
		else
		{
			score = 0.5f*(choice.GetCurrentAttack(false))/9f;
		}
		
		return Mathf.Min(1f, score);;
    }
	
	//WithstandDamage
	//(duh)
	public static float WithstandDamage(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;

        if (oppStats.districtCards.Count < 1 || stats.districtCards.Count < 1)
        {
            return score;
        }

        score = choice.GetCurrentDurability(false) / 10f;

        // Both means are scaled by 8, so the ratio between them depends only on per-district
        // health and attack.
        float meanHealth = 8f * stats.currentDurability / stats.districtCards.Count;  //When considering damage, scale it so that it is comparable to our remaining health, intead of the opponent's total health bar
        float meanAttack = 8f * oppStats.currentAttack / oppStats.districtCards.Count;

        // Strong enemy attack (over half of health) doubles the score, and weak attack (under a
        // third) zeroes it.
        if (meanAttack > meanHealth / 2f)
        {
            score *= 2f;
        }
        else if (meanAttack < meanHealth / 3f)
        {
            score = 0;
        }

        return Mathf.Min(1, score);
    }
	
	//Culture
	//This is generally helpful besides adding to an asset at/at risk of Friday12 (since we retest cards before each asset gets them, this function doesnt hurt)
	public static float Culture(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;

        float max = 9f;
        // In rounds 0 and 1 culture is scaled by 6 instead of 9, so the same culture scores higher
        // early on.
        if (GameEngine.instance.currentRound < 2)
        {
            max = 6f;
        }
        if (choice.GetCurrentCulture() > 0)
        {
            score = choice.GetCurrentCulture() / max;
        }
        return Mathf.Min(1f, score);
    }
}
