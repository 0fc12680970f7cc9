/*
 * Grants a permanent buff from this ability's value, with no undo, by calling the shared buff
 * animation helper with undo off.
 */
using System.Collections.Generic;
using UnityEngine;

public class GiveBuff : Ability {
	
	public GiveBuff () : base() {
	}

	public override void Init () {
		base.Init ();
	}
	
	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		AnimateAndBuffFromValue(invoker, targetCards, floatAnimation: false, permanent: true, undo: false);
	}
}
