/*
 * Moves stat values between the first target card and the first current condition card, or between
 * two stats of the target card when there is no condition card. The value settings pick the stats:
 * card one's is whichever of culture, attack or durability equals 1, and card two's is the one
 * equal to 2 or a fallback chosen when the other two are 0. DoAbility reads both amounts at once,
 * then queues a focus on this card, a parallel group of flying-stat animations whose callbacks
 * write the new values, and STAT_CHANGE triggers for both cards. A swap on one card always goes
 * both ways; between two cards it copies card two's stat into card one unless custom is
 * "bothWays".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SwapStat : Ability
{
    public override void Init ()
    {
        base.Init ();
    }
    /// <summary>
    /// With no targets nothing is queued. cardTwo defaults to cardOne, so a swap between two stats
    /// of one card needs no condition card. Both amounts are read here, before any queued action
    /// runs, so the flights carry the values the stats had when the ability resolved.
    /// </summary>
    protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger)
    {
        if (targetCards.Count > 0)
        {
            Card cardOne = targetCards[0];
            Card cardTwo = cardOne;
            if (currentConditionCards.Count > 0)
            {
                cardTwo = currentConditionCards[0];
            }

            int amountOne = FindAmountToSwap (cardOne, false);
            Stat statOne = cardOne.StatTypeToStat (StatTypeOfStat (false));

            int amountTwo = FindAmountToSwap (cardTwo, true);
            Stat statTwo = cardTwo.StatTypeToStat (StatTypeOfStat (true));

            AnimationManager2.AddAction (delegate(PendingAction2 tempInvoker) 
            {
                FocusManager.instance.FocusCards (tempInvoker, GetComponent<Card> (), Ability.GetSecondaryFocusCards (this), AnimationManager2.ABILITY_FOCUS_PAUSE_DELAY, this.sequence.pauseBetween);

                AnimationManager2.AddAction (delegate(PendingAction2 parallelized) {

                    // Same card and same stat means nothing would move, so the flights are
                    // skipped, though the STAT_CHANGE actions queued after this group are still
                    // queued.
                    if (cardOne == cardTwo && statOne == statTwo)
                    {
                        return;
                    }

                    // Both stat objects are hidden only when both will receive a value; in a
                    // one-way copy between two cards neither is hidden.
                    if (SwapBothWays () || cardOne == cardTwo)
                        {
                        cardOne.StatTypeToStat (StatTypeOfStat (false)).gameObject.SetActive (false);
                        cardTwo.StatTypeToStat (StatTypeOfStat (true)).gameObject.SetActive (false);
                    }

                    if (cardOne == cardTwo)
                    {
                        // Two flights cross in the same parallel group: card two's amount lands in
                        // stat one and card one's amount in stat two. With attack=1 and culture=2,
                        // the card's attack and culture trade values.
                        AnimationManager2.AddAction (delegate(PendingAction2 tempInvoker2)
                        {
                            Ability.AnimateStatAndCallback (tempInvoker2, this, amountTwo, SpriteKeyOfStat(true), statTwo.transform.position, statOne.transform.position, (PendingAction2 tempInvoker3, int value) => 
                            {
                                cardOne.InitStatByType(tempInvoker3, StatTypeOfStat(false), value);
                            }, false, false, false, null, StatSize.SIZE_FLYING, 1);
                        }, parallelized);

                        AnimationManager2.AddAction (delegate(PendingAction2 tempInvoker2)
                        {
                            Ability.AnimateStatAndCallback (tempInvoker2, this, amountOne, SpriteKeyOfStat(false), statOne.transform.position, statTwo.transform.position, (PendingAction2 tempInvoker3, int value) =>                     
                            {
                                cardTwo.InitStatByType(tempInvoker3, StatTypeOfStat(true), value);
                            }, false, false, false, null, StatSize.SIZE_FLYING, 1);
                        }, parallelized);
                        
                   }
                   else 
                   {
                       // Between two different cards, card one always receives card two's value;
                       // card two receives card one's only when SwapBothWays is true.
                       AnimationManager2.AddAction (delegate(PendingAction2 tempInvoker2)
                       {
                            Ability.AnimateStatAndCallback (tempInvoker2, this, amountTwo, SpriteKeyOfStat(true), statTwo.transform.position, statOne.transform.position, (PendingAction2 tempInvoker3, int value) => 
                            {
                                // As on one card, the value from stat two lands in card one's
                                // stat one.
                                cardOne.InitStatByType(tempInvoker3, StatTypeOfStat(false), value);
                            }, false, false, false, null, StatSize.SIZE_FLYING, 1);
                        }, parallelized);

                        if (SwapBothWays ())
                        {
                            AnimationManager2.AddAction (delegate(PendingAction2 tempInvoker2)
                            {
                                Ability.AnimateStatAndCallback (tempInvoker2, this, amountOne, SpriteKeyOfStat(false), statOne.transform.position, statTwo.transform.position, (PendingAction2 tempInvoker3, int value) =>                     
                                {
                                    cardTwo.InitStatByType(tempInvoker3, StatTypeOfStat(true), value);
                                }, false, false, false, null, StatSize.SIZE_FLYING, 1);
                            }, parallelized);
                        }
                    }
                }, tempInvoker, true);

	                // Each card gets its STAT_CHANGE trigger in its own action after the parallel
	                // group; when cardOne and cardTwo are the same card it is triggered for that
	                // card twice.
	                AnimationManager2.AddAction (delegate(PendingAction2 tempInvoker2) {
                    GameEngine.instance.TriggerAllCardAbilities(tempInvoker, AbilityTrigger.STAT_CHANGE, cardOne, null);
                }, tempInvoker, false);

                AnimationManager2.AddAction (delegate(PendingAction2 tempInvoker2) {
                    GameEngine.instance.TriggerAllCardAbilities(tempInvoker, AbilityTrigger.STAT_CHANGE, cardTwo, null);
                }, tempInvoker, false);
                
            }, invoker);
        }
    }

    /// <summary>
    /// The first of culture, attack and durability equal to 1 wins, in that order, so value tokens
    /// "a1c2" give card one ATTACK and card two CULTURE. With none equal to 1 the result is NONE.
    /// </summary>
    private StatType GetStatForCardOne () 
    {
        if (value.culture == 1)
        {
            return StatType.CULTURE;
        }
        if (value.attack == 1)
        {
            return StatType.ATTACK;
        }
        if (value.durability == 1)
        {
            return StatType.DURABILITY;
        }
        return StatType.NONE;
    }

    /// <summary>
    /// A stat set to 2 is chosen first, checked culture, attack, durability; failing that, a stat
    /// is picked when the other two are 0. With only attack=1, card two also gets ATTACK; with all
    /// three at 0, card one gets NONE and card two CULTURE.
    /// </summary>
    private StatType GetStatForCardTwo () 
    {
        if (value.culture == 2 || 
            (value.attack == 0 && value.durability == 0)) 
        {
            return StatType.CULTURE;
        }
        if (value.attack == 2 ||
            (value.culture == 0 && value.durability == 0))
        {
            return StatType.ATTACK;
        }
        if (value.durability == 2 ||
            (value.attack == 0 && value.culture == 0))
        {
            return StatType.DURABILITY;
        }
        return StatType.NONE;
    }

    /// <summary>
    /// Reads the card's current value of the chosen stat; the second argument is true only for
    /// CULTURE.
    /// </summary>
    private int FindAmountToSwap (Card card, bool card2=false) 
    {
        StatType relevantStat = card2 ? GetStatForCardTwo () : GetStatForCardOne ();
        return card.StatTypeToCurrentValue (relevantStat, relevantStat == StatType.CULTURE);
    }

    /// <summary>
    /// Only attack, culture and durability have a sprite key; NONE or any other stat gives null.
    /// </summary>
    private string SpriteKeyOfStat (bool card2 = false)
    {
        StatType stat = card2 ? GetStatForCardTwo () : GetStatForCardOne ();
        switch (stat)
        {
            case StatType.ATTACK:
                return "ATTACK";
            case StatType.CULTURE:
                return "CULTURE";
            case StatType.DURABILITY:
                return "DURABILITY";
            default:
                return null;
        }
    }

    private StatType StatTypeOfStat (bool card2)
    {
        return card2 ? GetStatForCardTwo () : GetStatForCardOne ();
    }

    /// <summary>
    /// True only when the value tokens included "custom=bothWays".
    /// </summary>
    private bool SwapBothWays ()
    {
        return value.custom == "bothWays";
    }
}
