/*
 * Queues one animation per target that flies a bonus icon to the card's bonus stat grid, then adds
 * the matching bonus stat and refreshes the card.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class GiveShield : Ability {
	/// <summary>
	/// The flags are checked in the order shield, damage magnet, ability bonus, and only the first
	/// one set takes effect.
	/// </summary>
	public bool giveShield = false;
	public bool giveDamageMagnet = false;
	public bool giveAbilityBonus = false;

	public GiveShield () : base() {
	}

	public override void Init () {
		base.Init ();

		// Only a shield restricts targeting to cards that do not already have one.
		if (giveShield)
			target.unshielded = true;
	}

	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		foreach (Card c in targetCards) {
			Card localTargetCard = c;

			AnimationManager2.AddAction((tempInvoker) => {
				string sprite = null;
				// This local shadows the ability's value field, hence this.value below; only the
				// ability bonus shows a number, which is its damage amount.
				int? value = null;
				Vector3 sourcePosition = new Vector3(0, 0, 0);
				if (giveShield) {
					sprite = "shield";
					sourcePosition = localTargetCard.bonusStatsGrid.transform.position; 
				} else if (giveDamageMagnet) {
					sprite = "damageMagnet";
					sourcePosition = localTargetCard.bonusStatsGrid.transform.position; 
				} else if (giveAbilityBonus) {
					sprite = "abilityBonus";
					value = this.value.damage;
					sourcePosition = localTargetCard.bonusStatsGrid.transform.position; 
				}
				
				// With no flag set, the sprite is null and the callback only refreshes the card.
				AnimateStatAndCallback(tempInvoker, this, value, sprite, localTargetCard, sourcePosition, (tempInvoker2, amount) => {
					if (giveShield) {
						localTargetCard.AddBonusStat(tempInvoker2, BonusStatType.SHIELD);
					} else if (giveDamageMagnet) {
						localTargetCard.AddBonusStat(tempInvoker2, BonusStatType.DAMAGE_MAGNET);
					} else if (giveAbilityBonus) {
						localTargetCard.AddBonusStat(tempInvoker2, BonusStatType.ABILITY_BONUS, this.value.damage);
					}
					
					localTargetCard.RefreshUI(tempInvoker2);
				}, false, false, true, null, StatSize.SIZE_FLYING, targetCards.Count);
				
			}, invoker);
		}
	}
}
