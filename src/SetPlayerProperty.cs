/*
 * Sets a player property named in value.custom on the player holding each target card, and reverts
 * it on undo. The do path applies the change in an animation callback, while undo applies it at
 * once without animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SetPlayerProperty : Ability {
	public SetPlayerProperty () : base() {
	}

	public override void Init () {
		base.Init ();
		undoable = true;
	}

	private void SetPlayerPropertyFromValue (PendingAction2 invoker, List<Card> targetCards, bool undo) {
		foreach (Card c in targetCards) {
			Card localTargetCard = c;

			if (undo) {
				// We don't want to animate this
				SetPlayerPropertyCallback (localTargetCard, undo);

			} else {
				AnimationManager2.AddAction((tempInvoker) => {
					AnimateStatAndCallback(tempInvoker, this, null, "DURABILITY", GetAnimationSourcePosition(localTargetCard, string.Empty), localTargetCard.GetCurrentPlayer().gold.transform.position, (tempInvoker2, amount) => { 
						SetPlayerPropertyCallback (localTargetCard, undo);
					}, false, false, true, null, StatSize.SIZE_LARGE, targetCards.Count);
				}, invoker);
			}
		}
	}

	private void SetPlayerPropertyCallback (Card card, bool undo) {
		// value.custom has the form "name|value"; for example, "alwaysPayBank|true" sets the flag
		// to true on do and to false on undo.
		string parameter = value.custom.Split ('|')[0];
		object parameter_value = value.custom.Split ('|')[1];

		// Only the strings "true" and "false" become booleans, and both are inverted on undo; any
		// other value stays a string.
		if (((string)parameter_value) == "true") {
			parameter_value = undo ? (object)false : (object)true;
		} else if ((string)parameter_value == "false") {
			parameter_value = undo ? (object)true : (object)false;
		}

		Player player = card.GetCurrentPlayer ();
		
		// Only alwaysPayBank is handled, and any other name is ignored.
		switch (parameter) {
		case "alwaysPayBank":
			player.alwaysPayBank = (bool)parameter_value;
			break;
		}
	}

	// Interesting wrinkle here: since the function is shared between do and undo, it has to take
	// parameters so it knows whether it's doing or undoing.
	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		SetPlayerPropertyFromValue(invoker, targetCards, false);
	}
	
	protected override void UndoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		SetPlayerPropertyFromValue(invoker, targetCards, true);
	}
}
