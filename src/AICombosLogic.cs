using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using static AIPlayer;

/// <summary>
/// Combo AI logic:
/// <br/> - Protecting, combos, and working against cards in all relevant card groups
/// </summary>
public class AICombosLogic
{
    /// <summary>Highest amount of cards combos or protections that the heuristics system is expecting</summary>
    public static float ASSUMED_MAX = 4;

    /// <summary>
    /// Calculates bonues relevant to protecting or combos with the playing district cards
    /// </summary>
    /// <param name="choice">The card to be evaluated</param>
    /// <param name="stats">The owner's card stats</param>
    /// <param name="oppStats">The opponent's card stats</param>
    /// <param name="choices">The list of cards current being considered</param>
    /// <param name="oppChoices">The list of cards the opponent is being offered</param>
    /// <returns>A number to be used as the card's base heuristic weight</returns>
    public static float CombosWithDistrictCards(Card choice, PlayerStats stats, PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float result = 0;

        //Verifies there are districts to use this logic
        if (stats.districtCards.Count == 0)
        {
            // With no districts of our own, even the opponent-counter part below is skipped.
            return 0;
        }

        //Good for working in combos to add points to what will eventually be played
        foreach (string type in choice.combosWith)
        {
            // Each matching type adds its whole count, so 3 Holy districts add 3.
            if (stats.districtTypeCounts.ContainsKey(type))
            {
                result += stats.districtTypeCounts[type];
            }
            else if (type == "Attacker")
            {
                if (stats.districtTypeCounts.ContainsKey("Attacker"))
                {
                    result += stats.districtTypeCounts["Attacker"];
                }
            }
        }


        //Good for modifying their combos with cards already in play
        foreach (Card card in stats.districtCards.Where(c => !c.discardedPreResolution && !c.abilitiesBlockedForRound && !c.AbilitiesAreDoneThisRound(false)))
        {
            // This +2 and the Attacker +1 below are independent, so one in-play card can add up to
            // 3.
            if (card.combosWith.Contains(choice.type))
            {
                result += 2;
            }
            if (card.combosWith.Contains("Attacker") && choice.GetCurrentAttack(false) > 0)
            {
                result++;
            }
        }

        //Good for working against the opponent's districts
        foreach (string type in choice.worksAgainst)
        {
            if (oppStats.districtTypeCounts.ContainsKey(type))
            {
                result += oppStats.districtTypeCounts[type];
            }
            else if (type == "Attacker")
            {
                if (oppStats.districtTypeCounts.ContainsKey("Attacker"))
                {
                    result += oppStats.districtTypeCounts["Attacker"];
                }
            }
        }
        // Every raw total is divided by ASSUMED_MAX before capping. With the value 4, a total of 3
        // gives 0.75 and anything from 4 up gives 1.
        result /= ASSUMED_MAX;

        return Mathf.Min(1, result);
    }

    /// <summary>
    /// Calculates bonues relevant to protecting or combos with the playing deck cards
    /// </summary>
    /// <param name="choice">The card to be evaluated</param>
    /// <param name="stats">The owner's card stats</param>
    /// <param name="oppStats">The opponent's card stats</param>
    /// <param name="choices">The list of cards current being considered</param>
    /// <param name="oppChoices">The list of cards the opponent is being offered</param>
    /// <returns>A number to be used as the card's base heuristic weight</returns>
    public static float CombosWithDeckCards(Card choice, PlayerStats stats, PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float result = 0;
        // An empty deck returns 0, even when the opponent's deck would match the works-against
        // types.
        if (stats.deckCards.Count == 0)
        {
            return 0;
        }

        //Good for working in combos to add points to what will eventually be played
        foreach (string type in choice.combosWith)
        {
            if (stats.deckTypeCounts.ContainsKey(type))
            {
                result += stats.deckTypeCounts[type];
            }
            else if (type == "Attacker")
            {
                if (stats.deckTypeCounts.ContainsKey("Attacker"))
                {
                    result += stats.deckTypeCounts["Attacker"];
                }
            }
        }

        //Good for modifying their combos with cards already in the deck (that will eventually by played)
        foreach (Card card in stats.deckCards)
        {
            // These are if/else, so each deck card adds at most 1.
            if (card.combosWith.Contains(choice.type))
            {
                result += 1;
            }
            else if (card.combosWith.Contains("Attacker") && choice.GetCurrentAttack(false) > 0)
            {
                result += 1;
            }
        }

        //Good for working against the opponent's deck cards
        foreach (string type in choice.worksAgainst)
        {
            if (oppStats.deckTypeCounts.ContainsKey(type))
            {
                result += oppStats.deckTypeCounts[type];
            }
            else if (type == "Attacker")
            {
                if (oppStats.deckTypeCounts.ContainsKey("Attacker"))
                {
                    result += oppStats.deckTypeCounts["Attacker"];
                }
            }
        }
        // The same scaling applies: 2 matches give 0.5 with ASSUMED_MAX at 4.
        result /= ASSUMED_MAX;

        return Mathf.Min(1, result);
    }

    /// <summary>
    /// Calculates bonues relevant to protecting or combos with the draft cards yet to be played
    /// </summary>
    /// <param name="choice">The card to be evaluated</param>
    /// <param name="stats">The owner's card stats</param>
    /// <param name="oppStats">The opponent's card stats</param>
    /// <param name="choices">The list of cards current being considered</param>
    /// <param name="oppChoices">The list of cards the opponent is being offered</param>
    /// <returns>A number to be used as the card's base heuristic weight</returns>
    public static float CombosWithDraftCards(Card choice, PlayerStats stats, PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float result = 0;

        //Good for working in combos to add points to what will eventually be played
        foreach (string type in choice.combosWith)
        {
            //Cards arent done playing yet
            if (!GameEngine.instance.cityFull && GameEngine.instance.IsDraftingTurn())
            {
                // The drafting check sits inside the type loop, so outside a drafting turn, or
                // with a full city, this section adds nothing.
                foreach (Card card in oppChoices)
                {
                    if (card.type == type)
                    {
                        // A card in oppChoices matching several of the choice's combo types is
                        // counted once per type.
                        result++;
                    }
                    else if (card.GetCurrentAttack(false) > 0 && type == "Attacker")
                    {
                        result++;
                    }
                }
            }
        }

        //Good for modifying their combos with cards in the draft (that will eventually be played)
        //Cards arent done playing yet
        if (!GameEngine.instance.cityFull && GameEngine.instance.IsDraftingTurn())
        {
            // Each card adds at most 1, since the two tests are if/else.
            foreach (Card card in oppChoices)
            {
                if (card.combosWith.Contains(choice.type))
                {
                    result++;
                }
                else if (card.combosWith.Contains("Attacker") && choice.GetCurrentAttack(false) > 0)
                {
                    result++;
                }
            }
        }

        //Good for working against the cards in the opponent's draft
        foreach (string type in choice.worksAgainst)
        {
            // Unlike the sections above, this works-against count does not depend on the drafting
            // turn or the city-full flag.
            foreach (Card card in oppChoices)
            {
                if (card.type == type)
                {
                    result++;
                }
                else if (card.GetCurrentAttack(false) > 0 && type == "Attacker")
                {
                    result++;
                }
            }
        }
        // For example, 2 type matches plus 1 reverse combo gives 3, which is 0.75 after scaling.
        result /= ASSUMED_MAX;

        return Mathf.Min(1, result);
    }

    /// <summary>
    /// Calculates penalties based on how many of the active cards are being worked againt (but too poorly to destroy) 
    /// <br/> Big penalty, they are playing cards already, lowering a card based on certain criteria as played cards will not change
    /// </summary>
    /// <param name="choice">The card to be evaluated</param>
    /// <param name="stats">The owner's card stats</param>
    /// <param name="oppStats">The opponent's card stats</param>
    /// <param name="choices">The list of cards current being considered</param>
    /// <param name="oppChoices">The list of cards the opponent is being offered</param>
    /// <returns>A number to be used as the card's base heuristic weight (negative)</returns>
    public static float CounteredByOpponentDistrictCards(Card choice, PlayerStats stats, PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float result = 0;

        //Verifies there are districts to use this logic
        if (oppStats.districtCards.Count == 0)
        {
            return 0;
        }

        //Bad for working against the opponent's combos with cards already in play
        foreach (Card card in oppStats.districtCards.Where(c => !c.discardedPreResolution && !c.abilitiesBlockedForRound && !c.AbilitiesAreDoneThisRound(false)))
        {
            // Only cards whose abilities are still live this round are counted. Discarded, blocked
            // or finished cards are skipped by the filter.
            if (card.worksAgainst.Contains(choice.type) || (card.worksAgainst.Contains("Attacker") && choice.GetCurrentAttack(false) > 0))
            {
                // Each qualifying ability adds separately, so one card with several abilities can
                // reach the cap alone.
                foreach (Ability ability in card.abilities.Where(a => !a.IsComplete() && a.CanStillTriggerThisRound()))
                {
                    // The choice stands in as the triggering card with our player as owner, so
                    // ConditionExists is tested as if the choice were played.
                    AbilityTriggerer triggerer = new AbilityTriggerer();
                    triggerer.triggeringCard = choice;
                    triggerer.triggeringPlayer = stats.player;

                    // Removal abilities weigh double: 4 if their condition holds now, else 2.
                    // Other abilities weigh 2 or 1.
                    if (ability is DestroyCard || ability is DiscardCard || ability is ReplaceCard)
                    {
                        if (ability.ConditionExists(triggerer))
                        {
                            result += 4;
                        }
                        else
                        {
                            result += 2;
                        }
                    }
                    else if (ability.ConditionExists(triggerer))
                    {
                        result += 2;
                    }
                    else
                    {
                        result++;
                    }
                }
            }
        }
        // One removal ability whose condition holds already gives 4 / 4 = 1, the full penalty.
        result /= ASSUMED_MAX;

        return Mathf.Min(1, result);
    }

    /// <summary>
    /// Calculates penalties based on how many of the active cards are being worked againt (but too poorly to destroy) 
    /// <br/> Smaller penalty, they haven't actually played cards yet, lowering a card based on certain criteria as played cards will not change 
    /// </summary>
    /// <param name="choice">The card to be evaluated</param>
    /// <param name="stats">The owner's card stats</param>
    /// <param name="oppStats">The opponent's card stats</param>
    /// <param name="choices">The list of cards current being considered</param>
    /// <param name="oppChoices">The list of cards the opponent is being offered</param>
    /// <returns>A number to be used as the card's base heuristic weight (negative)</returns>
    public static float CounteredByOpponentDeckCards(Card choice, PlayerStats stats, PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float result = 0;

        //Verifies there are deck cards to use this logic
        if (oppStats.deckCards.Count == 0)
        {
            return 0;
        }

        //Bad for working against the opponent's combos with cards that will eventually be played
        foreach (Card card in oppStats.deckCards)
        {
            // Each opposing deck card adds at most 1, whatever abilities it has.
            if (card.worksAgainst.Contains(choice.type))
            {
                result += 1;
            }
            else if (card.worksAgainst.Contains("Attacker") && choice.GetCurrentAttack(false) > 0)
            {
                result += 1;
            }
        }
        result /= ASSUMED_MAX;

        return Mathf.Min(1, result);
    }

    /// <summary>
    /// Calculates penalties based on how many of the possible cards are being worked againt (but too poorly to destroy) 
    /// <br/> Assumes that both choices will actually be played, either through purchase or destruction
    /// </summary>
    /// <param name="choice">The card to be evaluated</param>
    /// <param name="stats">The owner's card stats</param>
    /// <param name="oppStats">The opponent's card stats</param>
    /// <param name="choices">The list of cards current being considered</param>
    /// <param name="oppChoices">The list of cards the opponent is being offered</param>
    /// <returns>A number to be used as the card's base heuristic weight (negative)</returns>
    public static float CounteredByOpponentDraftCards(Card choice, PlayerStats stats, PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float result = 0;

        //Bad for working against the opponent's combos with cards in the draft (that will eventually be played)
        foreach (Card card in oppChoices)
        {
            // The opponent's draft is always checked. Our own choices below are checked only
            // during a drafting turn with room in the city.
            if (card.worksAgainst.Contains(choice.type))
            {
                result += 1;
            }
            else if (card.worksAgainst.Contains("Attacker") && choice.GetCurrentAttack(false) > 0)
            {
                result += 1;
            }
        }

        //Bad for working against other card combos in the draft (that will eventually be played)
        if (!GameEngine.instance.cityFull && GameEngine.instance.IsDraftingTurn())
        {
            // The choice itself is skipped, so a card that works against its own type does not
            // penalize itself.
            foreach (Card card in choices)
            {
                if (card != choice && card.worksAgainst.Contains(choice.type))
                {
                    result += 1;
                }
                else if (card != choice && card.worksAgainst.Contains("Attacker") && choice.GetCurrentAttack(false) > 0)
                {
                    result += 1;
                }
            }
        }
        // For example, 1 opposing draft card and 1 of our other choices give 2, which is 0.5 after
        // scaling.
        result /= ASSUMED_MAX;

        return Mathf.Min(1, result);
    }
}
