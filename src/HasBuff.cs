/*
 * Applies a non-permanent buff from this ability's value and reverses it on undo, both through the
 * shared buff helper, differing only in the undo flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class HasBuff : Ability {
		
	public HasBuff () : base() {
	}

	public override void Init () {
		base.Init ();
		undoable = true;
	}
	
	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		AnimateAndBuffFromValue(invoker, targetCards, floatAnimation: false, permanent: false, undo: false);
	}

	protected override void UndoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		AnimateAndBuffFromValue(invoker, targetCards, floatAnimation: false, permanent: false, undo: true);
	}
}
