using UnityEngine;
using System;
using System.Collections.Generic;
using static AIPlayer;

/// <summary>
/// Restricted card AI logic:
/// <br/> - Something to be done on a per-card basis
/// </summary>
public class AICardSpecificLogic
{
    /// <summary>
    /// Some cards require very specific conditions
    /// <br/> This method is run last which means this version of its heuristic overrides all other heuristics
    /// </summary>
    /// <param name="choice">The card to be evaluated</param>
    /// <param name="stats">The owner's card stats</param>
    /// <param name="oppStats">The opponent's card stats</param>
    /// <param name="choices">The list of cards current being considered</param>
    /// <param name="oppChoices">The list of cards the opponent is being offered</param>
    /// <returns>A number to be used as the card's base heuristic weight</returns>
    public static float OverrideAI(Card choice, PlayerStats stats, PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float result = 0;

        // Ruins return 0 before the undraftable check, so an undraftable Ruins card still scores 0
        // rather than -1.
        if (choice.type == "Ruins")
        {
            return result;
        }

        // -1 marks a card the AI should avoid drafting. Since this result overrides the other
        // heuristics, it outweighs any combo bonus.
        if (choice.undraftable)
        {
            result = -1;
        }
        else if (choice.cardID == "brillianttactic") //Brilliant Tactic
        {
            result = -1;
        }
        else if (choice.cardID == "denofthieves") // Den of Thieves
        {
            result = -1;
        }
        else if (choice.cardID == "spy") // Spy
        {
            result = -1;
        }
        else if (choice.cardID == "burningrubble") // Burning Rubble
        {
            result = -1;
        }
        else if (choice.cardID == "masterthief") //Master Thief
        {
            // Has an Undeworld to destroy
            bool targetExists = false;

            // This must stay in step with the Master Thief test in SpecificGoodCardLogic, which
            // scans the same list for the same undiscarded Underworld.
            foreach (Card districtCard in stats.districtCards)
            {
                if (districtCard.type == "Underworld" && !districtCard.discardedPreResolution)
                {
                    targetExists = true;
                    break;
                }
            }
            // A target leaves the weight at 0 here, so the positive weight comes only from the
            // good-card logic.
            result = targetExists ? 0 : -1;
        }
        // The cap is only an upper bound. Results of -1 pass through unchanged.
        return Mathf.Min(1, result);
    }

    /// <summary>
    /// Better cards have some restrictions that don't fit the more general rules
    /// </summary>
    /// <param name="choice">The card to be evaluated</param>
    /// <param name="stats">The owner's card stats</param>
    /// <param name="oppStats">The opponent's card stats</param>
    /// <param name="choices">The list of cards current being considered</param>
    /// <param name="oppChoices">The list of cards the opponent is being offered</param>
    /// <returns>A number to be used as the card's base heuristic weight</returns>
    public static float SpecificGoodCardLogic(Card choice, PlayerStats stats, PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float result = 0;

        // Ruins get no card-specific bonus, even if their cardID matches a case below.
        if (choice.type == "Ruins")
        {
            return result;
        }

        //Master Thief
        if (choice.cardID == "masterthief")
        {
            // Has an Undeworld to destroy
            foreach (Card districtCard in stats.districtCards)
            {
                if (districtCard.type == "Underworld" && !districtCard.discardedPreResolution)
                {
                    // A single undiscarded Underworld district is enough for full weight. The loop
                    // stops at the first one.
                    result = 1;
                    break;
                }
            }
        }
        // Good Trade Deal
        else if (choice.cardID == "goodtradedeal")
        {
            // If there are too many districts, the card AI cannot buy this card. It loses all it's value
            if (!GameEngine.instance.cityFull || stats.districtCards.Count < 4)
            {
                // Needs a generator
                foreach (Card districtCard in stats.districtCards)
                {
                    // This runs only when the city isn't full or fewer than 4 districts are in
                    // play. One undiscarded Generator gives full weight.
                    if (districtCard.type == "Generator" && !districtCard.discardedPreResolution)
                    {
                        result = 1;
                        break;
                    }
                }
            }
        }
        //Valkyries
        else if (choice.cardID == "valkyries")
        {
            // The first local enemy district needs to be 3 health or less
            if (oppStats.districtCards.Count > 0)
            {
                // Only the first entry of the opponent's district list is tested, not the weakest
                // one.
                if (oppStats.districtCards[0].GetCurrentDurability(false) <= 3 && !oppStats.districtCards[0].discardedPreResolution)
                {
                    result = .5f;
                }
            }
        }
        //Plaguebearer
        else if (choice.cardID == "plaguebearer")
        {
            //Player's total district health must be higher than the opponent's
            if (stats.totalDurability > oppStats.totalDurability)
            {
                //For each of the opponent's districts with health below 2 increase weight by 10%
                foreach (Card districtCard in oppStats.districtCards)
                {
                    // Each opponent district below 2 durability adds 0.1, so 3 such districts give
                    // 0.3. Ten or more reach the cap of 1.
                    if (districtCard.GetCurrentDurability(false) < 2 && !districtCard.discardedPreResolution)
                    {
                        result += .1f;
                    }
                }
            }
        }
        //Onagers
        else if (choice.cardID == "onagers")
        {
            // Cannot have anything to destroy for the opponent
            if (!oppStats.districtTypeCounts.ContainsKey("Fortified"))
            {
                // Discarded districts are skipped, so a high-culture card already discarded does
                // not raise the weight.
                int highestCultureInPlay = 0;
                foreach (Card districtCard in oppStats.districtCards)
                {
                    if (!districtCard.discardedPreResolution && districtCard.GetCurrentCulture() > highestCultureInPlay)
                    {
                        highestCultureInPlay = districtCard.GetCurrentCulture();
                    }
                }
                // For example, a highest culture of 7 gives 0.7.
                result = highestCultureInPlay * .1f;
                //Halve weight for each Fortified card in the opponent's draft that the opponent can afford
                foreach (Card card in oppChoices)
                {
                    // Each affordable Fortified card in the opponent's draft halves the weight.
                    // Two of them turn 0.7 into 0.175.
                    if (card.type == "Fortified" && card.GetDiscountedCost() <= oppStats.gold)
                    {
                        result *= .5f;
                    }
                }
            }
        }
        // Oracle
        else if (choice.cardID == "theoracle")
        {
            // Each culture 4 and above in the opponents choices will increase weight. culture is a large consideration in general for the card AI
            foreach (Card card in oppChoices)
            {
                // Each card of culture 4 or more adds 0.05, so it takes 20 such cards to reach the
                // cap.
                if (card.GetCurrentCulture() >= 4)
                {
                    result += .05f;
                }
            }
        }
        // Artful Artifice
        else if (choice.cardID == "artfulartificer")
        {
            // Check that the last district is worth more than the card
            if (stats.districtCards.Count > 0 && stats.districtCards[stats.districtCards.Count - 1].totalValue > choice.GetDiscountedCost())
            {
                // The last district in the list is compared against the discounted cost of this
                // card, not its base cost.
                result = .5f;
            }
        }
        // Moneylender
        else if (choice.cardID == "moneylender")
        {
            // There needs to be space for this card if we buy it, otherwise it needs to be purely gold to be of any use.
            if (stats.districtCards.Count <= 6 && stats.gold < 5)
            {
                // Both conditions are needed: at most 6 districts and under 5 gold. This mirrors
                // the bad-card rule that penalizes it at 7 districts.
                result = .5f;
            }
        }
        // Gleeful Delestroyer
        else if (choice.cardID == "gleefuldestroyer")
        {
            bool canDestroy = false;
            // Needs something destroyable
            foreach (Card districtCard in oppStats.districtCards)
            {
                // Keep the culture threshold of 6 in step with the Gleeful Destroyer check in
                // SpecificBadCardLogic.
                if (districtCard.GetCurrentCulture() > 6 && !districtCard.discardedPreResolution)
                {
                    canDestroy = true;
                    break;
                }
            }
            if (canDestroy)
            {
                result = .5f;
            }
        }
        // Danse Macabre
        else if (choice.cardID == "dansemacabre")
        {
            // This district needs a coresponding district.
            if (stats.districtTypeCounts.ContainsKey("Underworld"))
            {
                // Presence of any Underworld district is enough. The count does not raise the
                // weight.
                result = .33f;
            }
        }
        // Doomsday Machine
        else if (choice.cardID == "doomsdaymachine")
        {
            // This district needs a coresponding district
            if (stats.districtTypeCounts.ContainsKey("Holy"))
            {
                result = .33f;
            }
        }
        // Unholy Practitioner
        else if (choice.cardID == "unholypractitioner")
        {
            // This district will only ever be played in pairs with other cards because of it's reaction
            if (stats.districtTypeCounts.ContainsKey("Underworld") && stats.districtTypeCounts.ContainsKey("Ruins"))
            {
                // Both an Underworld and a Ruins district must already be counted, otherwise the
                // weight stays 0.
                result = 1;
            }
        }
        // Blessed Defenders
        else if (choice.cardID == "blesseddefenders")
        {
            //Will only be played if it will have something to protect
            if (stats.districtTypeCounts.ContainsKey("Fortified") && stats.districtTypeCounts.ContainsKey("Attacker"))
            {
                // 0.25 per Attacker, so 2 Attackers give 0.5 and 4 or more hit the cap.
                result = .25f * stats.districtTypeCounts["Attacker"];
            }
        }
        // Lord of Decay
        else if (choice.cardID == "lordofdecay")
        {
            // Must have something to destroy
            if (stats.districtTypeCounts.ContainsKey("Ruins"))
            {
                result = .33f;
            }
        }
        return Mathf.Min(1, result);
    }

    /// <summary>
    /// Bad cards also have some restrictions that don't fit the more general rules
    /// </summary>
    /// <param name="choice">The card to be evaluated</param>
    /// <param name="stats">The owner's card stats</param>
    /// <param name="oppStats">The opponent's card stats</param>
    /// <param name="choices">The list of cards current being considered</param>
    /// <param name="oppChoices">The list of cards the opponent is being offered</param>
    /// <returns>A number to be used as the card's base heuristic weight</returns>
    public static float SpecificBadCardLogic(Card choice, PlayerStats stats, PlayerStats oppStats, List<Card> choices, List<Card> oppChoices)
    {
        float result = 0;

        if (choice.type == "Ruins")
        {
            return result;
        }

        // Hallowed Ground
        if (choice.cardID == "hallowedground")
        {
            //This card is only good if there are distrcits that we can still protect
            foreach (Card districtCard in stats.districtCards)
            {
                // Only Ranged districts that still have abilities to use this round count. Each
                // adds 0.2, so 5 such districts reach the cap.
                if (districtCard.type == "Ranged" && !districtCard.discardedPreResolution && !districtCard.AbilitiesAreDoneThisRound(true))
                {
                    result += .2f;
                }
            }
        }
        // Infernal Fireworks
        else if (choice.cardID == "infernalfireworks")
        {
            //This card is only good if there are distrcits that we can still protect
            foreach (Card districtCard in stats.districtCards)
            {
                if (districtCard.type == "Infantry" || districtCard.type == "Mounted")
                {
                    if (!districtCard.discardedPreResolution)
                    {
                        // An Infantry or Mounted district counts if it can attack or would die
                        // from a single point of damage.
                        if (districtCard.GetCurrentAttack(false) > 0 || districtCard.GetCurrentDurability(false) == 1)
                        {
                            result += .2f;
                        }
                    }
                }
            }
        }
        // Mural of Peace & Tavern
        else if (choice.cardID == "muralofpeace" || choice.cardID == "tavern")
        {
            //This card is only good if there are distrcits that we can still protect
            foreach (Card districtCard in stats.districtCards)
            {
                // Every undiscarded district with attack above 0 adds 0.2, whatever its type.
                if (districtCard.GetCurrentAttack(false) > 0 && !districtCard.discardedPreResolution)
                {
                    result += .2f;
                }
            }
        }
        //Plaguebearer
        else if (choice.cardID == "plaguebearer")
        {
            //Each player's opponents total district health must be higher, would be an instant loss otherwise
            if (stats.totalDurability < oppStats.totalDurability)
            {
                // Only a strictly lower total gives the full penalty. Equal totals fall through to
                // the per-district penalty below.
                result = 1f;
            }
            else
            {
                //Otherwise, each of our districts with health of 1 or 0 adds 20% to the penalty
                foreach (Card districtCard in stats.districtCards)
                {
                    // Each of our own districts below 2 durability adds 0.2. This is double the
                    // per-district bonus used in the good-card logic.
                    if (districtCard.GetCurrentDurability(false) < 2 && !districtCard.discardedPreResolution)
                    {
                        result += .2f;
                    }
                }
            }
        }
        //Onagers
        else if (choice.cardID == "onagers")
        {
            // Oponent has Fortified districts to destroy
            if (oppStats.districtTypeCounts.ContainsKey("Fortified"))
            {
                // Any Fortified district on the opponent's side gives the full penalty. This
                // matches the good-card logic, which scores Onagers only when there is none.
                result = 1;
            }
        }
        // Scouts & Money Lender
        else if (choice.cardID == "scouts" || choice.cardID == "moneylender")
        {
            // Card cannot be played if you have 7 or more districts
            if (stats.districtCards.Count == 7)
            {
                // The penalty applies at a district count of exactly 7.
                result = .5f;
            }
        }
        // Oracle
        else if (choice.cardID == "theoracle")
        {
            // Each culture below 1 in the opponents choices will decrease weight. culture is a large consideration in general for the card AI
            foreach (Card card in oppChoices)
            {
                // Each opponent draft card with culture below 1 adds 0.2, so 5 such cards reach
                // the cap.
                if (card.GetCurrentCulture() < 1)
                {
                    result += .2f;
                }
            }
        }
        // Gambling Hall
        else if (choice.cardID == "gamblinghall")
        {
            // Without space, the card is complete worthless
            if (GameEngine.instance.cityFull)
            {
                // The penalty depends only on the global city-full flag, not on this player's own
                // district count.
                result = .5f;
            }
        }
        // Gleeful Destroyer
        else if (choice.cardID == "gleefuldestroyer")
        {
            // Nothing to destroy, card it worthless, deter it
            bool canDestroy = false;
            foreach (Card districtCard in oppStats.districtCards)
            {
                // This uses the same culture-above-6 test as the good-card logic, so each game
                // state hits exactly one of the two branches.
                if (districtCard.GetCurrentCulture() > 6 && !districtCard.discardedPreResolution)
                {
                    canDestroy = true;
                    break;
                }
            }
            if (!canDestroy)
            {
                result = 1;
            }
        }
        
        // All branches here add non-negative amounts, so the result stays between 0 and 1.
        return Mathf.Min(1, result);
    }
}
