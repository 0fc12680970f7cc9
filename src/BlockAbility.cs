/*
 * Marks target cards' abilities as blocked, or strips them outright when permanent is set,
 * applying the change in the callback of a queued "BLOCK" animation that flies to each card's
 * special text.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class BlockAbility : Ability {
	public bool permanent = false;

	public BlockAbility () : base() {
	}

	public override void Init () {
		base.Init ();

		target.excludeNoAbilities = true;

		// Only a temporary block narrows targeting to cards not already blocked and still able to
		// use abilities this round, so a permanent removal can still hit those cards.
		if (!permanent) {
			target.excludeBlocked = true;
			target.excludeNoMoreAbilitiesThisRound = true;
		}

		target.excludeNoAbilities = true;
	}

	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		foreach (Card c in targetCards) {
			Card localTargetCard = c;

			AnimationManager2.AddAction((tempInvoker) => {
				AnimateStatAndCallback (tempInvoker, this, null, "BLOCK", GetAnimationSourcePosition (localTargetCard, string.Empty), localTargetCard.specialText.transform.position, (tempInvoker2, value) => {
					if (!permanent) {
						localTargetCard.BlockAbilities (tempInvoker2);
					} else {
						localTargetCard.RemoveAbilities (tempInvoker2);
					}
				}, true, false, true, null, StatSize.SIZE_FLYING, targetCards.Count);
			}, invoker);
		}
	}
}
