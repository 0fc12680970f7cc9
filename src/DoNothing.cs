/*
 * Adds its target cards as extra condition cards to every other ability on the same card, and
 * records them so the undo removes exactly what was added.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class DoNothing : Ability {
	
	/// <summary>
	/// Holds the cards this ability added; being a set, a card targeted twice is recorded once, and
	/// undo empties it.
	/// </summary>
	private HashSet<Card> _addedConditionCards = new HashSet<Card>();

	public DoNothing() : base() {

	}

	public override void Init() {
		base.Init();
		undoable = true;
	}
	
	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		if (targetCards.Count >= 1) {
			foreach (Ability ability in GetComponent<Card>().abilities) {
				if (!(ability is DoNothing)) {		// don't affect the "DoNothing" ability itself
					foreach (Card c in targetCards) {
						// The owning card is never added as its own condition card.
						if (c != GetComponent<Card>()) {
							ability.extraConditionCards.Add(c);
							_addedConditionCards.Add(c);
						}
					}
				}
			}
		}
	}

	protected override void UndoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		foreach (Ability ability in GetComponent<Card>().abilities) {
			if (!(ability is DoNothing)) {
				foreach (Card c in _addedConditionCards) {
					ability.extraConditionCards.Remove(c);
				}
			}
		}
		
		_addedConditionCards = new HashSet<Card>();
	}
}
