/*
 * Adds this ability's damage to a player's damage values: the enemy's when targeting picks the
 * enemy player, otherwise the owner's. For each target card it queues a focus on that card. It
 * then queues a grouped action that animates the increase onto each damage stat and raises the
 * damage and original-damage lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModifyDamage : Ability {
	
	public ModifyDamage() : base () {
	}

	public override void Init () {
		base.Init ();
	}

	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		List<Stat> stats = null;
		List<int> original_dam_vals = null;
		List<int> dam_vals = null;
		if (target.enemyPlayer) {
			stats = GameEngine.instance.GetOtherPlayer(GetComponent<Card>().GetCurrentPlayer()).damageStats;
			dam_vals = GameEngine.instance.GetOtherPlayer(GetComponent<Card>().GetCurrentPlayer()).damageValues;
			original_dam_vals = GameEngine.instance.GetOtherPlayer(GetComponent<Card>().GetCurrentPlayer()).originalDamageValues;
		} else {
			stats = GetComponent<Card>().GetCurrentPlayer().damageStats;
			dam_vals = GetComponent<Card>().GetCurrentPlayer().damageValues;
			original_dam_vals = GetComponent<Card>().GetCurrentPlayer().originalDamageValues;
		}

		// The increase is queued once per target card, so two targets add the damage twice.
		foreach (Card c in targetCards) {
			Card localTargetCard = c;

			AnimationManager2.AddAction((tempInvoker) => {
				var focusCards = new List<Card>();
				focusCards.Add(localTargetCard);

				FocusManager.instance.FocusCards(tempInvoker, GetComponent<Card>(), focusCards, AnimationManager2.ABILITY_FOCUS_PAUSE_DELAY, false);
			}, invoker);

			AnimationManager2.AddAction((parallelized) => {
				foreach (Stat s in stats) {
					Stat localStat = s;
					
					AnimationManager2.AddAction((tempInvoker2) => {
						// Values of 1 or less are left unchanged, so with damage 2 the values
						// {1,3} become {1,5}. The check runs when the action executes, not when it
						// is queued.
						if (localStat.amount > 1) {
							AnimateStatAndCallback (tempInvoker2, this, this.value.damage, "ATTACK", GetAnimationSourcePosition(GetComponent<Card>(), string.Empty), localStat.transform.position, (tempInvoker3, amount) => {
								localStat.Add (tempInvoker3, amount);
							}, false, false, false, null, StatSize.SIZE_FLYING, targetCards.Count);
						}
					}, parallelized);
				}
				
				for (int i = 0; i < original_dam_vals.Count; ++i) {
					if (original_dam_vals[i] > 1) {
						original_dam_vals [i] += value.damage;
					}
				}
				
				for (int i = 0; i < dam_vals.Count; ++i) {
					if (dam_vals[i] > 1) {
						dam_vals [i] += value.damage;
					}
				}
			}, invoker, true);

		}
	}
}
