using UnityEngine;
using System.Collections.Generic;

public class AISacrificeLogic {
	
	//Score how well each choice fits each function based on different stats.
	
	public AISacrificeLogic(){}
	/// <summary>
	/// This is the shared culture divisor, so culture of 15 or more maps to a full score.
	/// </summary>
	private static float MAX_CULTURE = 15f;
    public static float TemporarilyBuffingCulture(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float culture = 0f;
		foreach (Ability ability in choice.abilities)
		{
			if (ability is HasBuff)
			{
				if (ability.activeCardTargets.Count > 0 && ability.value.culture> 0) {
					// A buff counts once for each card it is active on. For example, +2 culture on
					// three targets gives 6, and 6/15 = 0.4.
					culture += ability.value.culture * ability.activeCardTargets.Count;
				}
			}
		}

        culture /= MAX_CULTURE;
        return Mathf.Min(1f, culture);
    }

	
	public static float IsWasteOrRuins(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;
		if (choice.IsWasteOrRuins()) 
		{
            score = 1;
		}
		return Mathf.Min(1, score);
    }
	
	//ProvidesCulture
	//You want to avoid valuable cards turned into Ruins/Wastelands, even if there's a way to put culture into it.
	// There's a choice for when the card has 0 culture, so why penalize here?
	public static float SacCulture(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;
		if (choice.GetCurrentCulture() > 0) 
		{
            score = choice.GetCurrentCulture();
		}

        score /= MAX_CULTURE;
        return Mathf.Min(1, score);
    }
	
	public static float SacArmor(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;

        // Durability is reduced by whichever is larger, pending damage or the temporary health
        // buff.
        float adjustedArmour = choice.GetCurrentDurability(false)- Mathf.Max(choice.pendingDamage, choice.GetCurrentTemporaryHealthBuff());

        // The result is floored at 1, so even a doomed card scores at least 1/9. The later
        // positive check always passes.
        if (adjustedArmour < 1)
		{
            adjustedArmour = 1;
		}

        if (adjustedArmour > 0)
		{
            score = adjustedArmour;
		}

        score /= 9f;
        return Mathf.Min(1, score);
    }

    public static float SacValue(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;

        if (choice.totalValue > 0)
		{
            score = choice.totalValue;
		}

        score /= 8f;
        return Mathf.Min(1, score);
    }
	
	//IsGenerator
	//Keeping alive something that makes you money is a good idea.
	public static float SacGenerator(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;

        if (GameEngine.instance.currentRound == 3) // No point in choosing generators to die
        {
            return score;
        }

        foreach (Ability ability in choice.abilities)
        {
            // Because of the full-city check, every generator is skipped while the city is full,
            // so the score stays 0.
            if (!(ability is Generator) || GameEngine.instance.cityFull)
            {
                continue;
            }
            // Each resource is worth 3 and each point of income is worth 1. For example, 2
            // resources plus 1 income gives 7/9.
            score += ability.value.resources.Count * 3f + ability.value.income; //only the 3x multiplier is kinda arbitrary
        }

        score /= 9f;
        return Mathf.Min(1, score);
    }
	
	//IsPostCombat
	//Better than sacrificing a non-committed character
	public static float SacPostCombatAbility(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
		float score = 0f;
		foreach (Ability ability in choice.abilities)
		{
			// END_OF_TURN abilities count only before round 3. Any incomplete matching ability
			// sets the score to 1.
			if (ability.trigger == AbilityTrigger.POST_COMBAT || (GameEngine.instance.currentRound < 3 && ability.trigger == AbilityTrigger.END_OF_TURN) || ability.trigger == AbilityTrigger.DAMAGED || ability.trigger == AbilityTrigger.PRE_DESTROYED || ability.trigger == AbilityTrigger.DISCARD_PRE_RESOLUTION)
			{
		        if(!ability.IsComplete()) 
				{
			       score = 1f;
					break;
			    }
			}
        }
        return Mathf.Min(1, score);
    }
	
	public static float SacSpecialCardKeepAliveValue(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float score = 0f;

        // Cards of type "Ruins" always score 0 in both special-card rules.
        if (choice.type == "Ruins")
        {
            return score;
        }

        if (choice.cardID == "gleefuldestroyer")  //Save the Destructor so that you can pick his Modifier for 5 damage to the biggest asset.
        {
            foreach (Card card in oppStats.districtCards)
            {
                // Only the first opponent district above 6 culture is used, and its culture is
                // scaled by MAX_CULTURE.
                if (card.GetCurrentCulture() > 6)
                {
                    score = card.GetCurrentCulture();
                    break; //No more than one mod in hand at a time.
                }
            }
        }

        score /= MAX_CULTURE;

        return Mathf.Min(1, score);
    }
	
	public static float SacSpecialCardLetItDieValue(Card choice, AIPlayer.PlayerStats stats, AIPlayer.PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float score = 0f;

        if (choice.type == "Ruins")
        {
            return score;
        }

        if (choice.cardID == "collapsiblebridge") //Give up the Bridge if it can let you take an Us Or Them that otherwise would deal 6 damage.
        {
            if (GameEngine.instance.currentRound == 3 && choice.GetCurrentCulture() < 1) //No point in fueling the Bridge last round if it's not keeping you alive.
            {
                // Scores are built in culture units and divided by MAX_CULTURE at the end, so
                // setting MAX_CULTURE here gives a full score of 1.
                score = MAX_CULTURE;
            }
            else
            {
                foreach (Card card in oppStats.districtCards)
                {
                    if (card.GetCurrentAttack(false) > 0 && !card.discardedPreResolution)
                    {
                        // Each live attacking opponent district adds 6 if it has culture or is
                        // worth at least as much as this card, and 3 otherwise. The total is
                        // capped at 1 after scaling.
                        score += (card.GetCurrentCulture() > 0 || card.totalValue >= choice.totalValue) ? 6f : 3f;
                    }
                }
            }
        }
        else if (choice.cardID == "shocktroops") //Don't need them if they can't take you anywhere
        {
            if (choice.GetCurrentCulture() < 1)
            {
                score = MAX_CULTURE;
            }
        }
        else if (choice.cardID == "moat") //Don't need the moat if it's not going to stop someone from taking you for 8-9 damage.
        {
            if (choice.GetCurrentCulture() < 1)
            {
                score = MAX_CULTURE;
            }
        }
        else if (choice.cardID == "ruinerofallthings") //no point keeping alive without assets.
        { 
            foreach (Card card in oppStats.districtCards)
            {
                if (card.GetCurrentCulture() > 0 && !card.discardedPreResolution)
                {
                    score = MAX_CULTURE;
                    break;
                }
            }
        }
        else if (choice.cardID == "gleefuldestroyer") //no point keeping alive without an enhanced target.
        { 
            bool hasOppModifier = false;
            foreach (Card card in oppStats.districtCards)
            {
                if (card.GetCurrentCulture() > 6)
                {
                    hasOppModifier = true;
                    break;
                }
            }
            if (!hasOppModifier)
            {
                score = MAX_CULTURE;
            }
        }          

        score /= MAX_CULTURE;

        return Mathf.Min(1, score);
    }
}
