/*
 * Moves gold according to this ability's value by calling the shared gold animation helper, with
 * no undo.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class MoveGold : Ability {
	
	public MoveGold() : base() {

	}

	public override void Init() {
		base.Init();
	}
	
	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		AnimateAndMoveGoldFromValue(invoker, targetCards);
	}
}
