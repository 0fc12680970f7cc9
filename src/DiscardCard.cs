/*
 * Attacks each target card through a queued animation aimed at its durability stat, and the
 * callback decides per card whether the hit is absorbed or the card is discarded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DiscardCard : Ability {
	
	public DiscardCard () : base() {
	}

	public override void Init () {
		base.Init ();
	}
	
	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		foreach (Card c in targetCards) {
			Card localTargetCard = c;
			
			AnimationManager2.AddAction((tempInvoker) => {
				AnimateStatAndCallback(tempInvoker, this, null, "ATTACK", GetAnimationSourcePosition (localTargetCard, string.Empty), localTargetCard.durStat.transform.position, (tempInvoker2, value) => {
					// A shielded card loses its shield instead of being discarded by this hit.
					if (localTargetCard.shieldedStat) {
						localTargetCard.RemoveBonusStat(tempInvoker2, BonusStatType.SHIELD);
					} else {
						localTargetCard.DiscardPreResolution(tempInvoker2, true, "NonCombatCardDisabled");
					}
				}, false, false, true, null, StatSize.SIZE_LARGE, targetCards.Count);
			}, invoker);
		}
	}
}
