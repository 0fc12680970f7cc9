/*
 * Turns each target card into Ruins after a queued flying animation, unless the current round has
 * noCardsDestroyed set, in which case nothing is queued or logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DestroyCard : Ability {
	
	public DestroyCard () : base() {
	}

	public override void Init () {
		base.Init ();
	}
	
	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		if (!GameEngine.instance.round.noCardsDestroyed) {
			foreach (Card c in targetCards) {
				Card localTargetCard = c;
				
				AnimationManager2.AddAction ((tempInvoker) => {
					// The metric is logged when the queued action runs, once per target, against
					// the player holding that card.
					MetricsManager.instance.LogGameMetric(localTargetCard.GetCurrentPlayer().userID, "CardRuined", 0, localTargetCard);

					AnimateStatAndCallback(tempInvoker, this, null, "Q", GetAnimationSourcePosition(localTargetCard, string.Empty), localTargetCard.typeStat.transform.position, (tempInvoker2, value) => {
						localTargetCard.TurnToWasteOrRuins(tempInvoker2, false, "Ruins");
					}, false, false, true, null, StatSize.SIZE_FLYING, targetCards.Count);
				}, invoker);
			}
		}
	}
}
