/*
 * Returns each target card to play from the discard, with one queued action per card. Each action
 * plays a stat flight, keyed with the DURABILITY sprite name, onto the card's durability stat, and
 * its callback undiscards the card and then queues an EACH_PLACE trigger for it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UndiscardCard : Ability {
	
	public override void Init () {
		base.Init ();
	}
	
	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) 
	{
		foreach (Card targetCard in targetCards) 
		{
		    // Copied into a local so each queued delegate keeps its own card from the loop.
		    Card localTargetCard = targetCard;
		
	        AnimationManager2.AddAction (delegate(PendingAction2 tempInvoker) 
            {

                AnimateStatAndCallback (
                tempInvoker,
                this, 
                null, 
                StatType.DURABILITY.ToString(), 
                GetAnimationSourcePosition(
                localTargetCard,
                string.Empty,
                null
                ),
                localTargetCard.durStat.transform.position,
                (tempInvoker2, value) => {
                    // The undiscard happens in the flight's callback, when the queued animation
                    // reaches it, not while DoAbility runs; with no targets nothing is queued.
                    localTargetCard.UndiscardPreResolution(tempInvoker2, false);
                    AnimationManager2.AddAction (delegate (PendingAction2 tempInvoker3) {
                        // Queued under tempInvoker2 so EACH_PLACE runs after the card is back in play.
                        GameEngine.instance.TriggerAllCardAbilities(tempInvoker3, AbilityTrigger.EACH_PLACE, localTargetCard, null);
                    }, tempInvoker2);
                },
                false,
                false,
                true,
                null,
                StatSize.SIZE_FLYING,
                targetCards.Count
                );
            
	        }, invoker);
		}
	}
}
