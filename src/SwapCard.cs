/*
 * Swaps this card with the first target card, exchanging their parents, positions, sibling order
 * and owning players. Each step is queued in order. Both cards' abilities are undone, both are
 * flagged destroyed while other undo conditions are re-checked, and they are moved in parallel.
 * Sibling order and ownership are then restored, and post-move triggers fire for each card.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class SwapCard : Ability {
	
	public SwapCard() : base () {
	}
	
	public override void Init() {
		base.Init();
		target.excludeUndraftable = true;
	}
	
	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		
		if (targetCards.Count < 1)
			return;
		
		Card card1 = GetComponent<Card>();
		// Only the first target is swapped; any others are only focused.
		Card card2 = targetCards[0];
		
		// A random draw decides which card is handled first in the undo, move and post-move steps,
		// and the end result is the same swap either way.
		if (GameRandom.Range(0, 2) == 0) {
			Card temp = card1;
			card1 = card2;
			card2 = temp;
		}
		
		// These are captured now, before any queued action runs, so each card takes the other's
		// original place.
		Transform parent1 = card1.transform.parent;
		Transform parent2 = card2.transform.parent;
		
		Vector3 position1 = card1.transform.position;
		Vector3 position2 = card2.transform.position;
		
		int siblingIndex1 = card1.transform.GetSiblingIndex();
		int siblingIndex2 = card2.transform.GetSiblingIndex();
		
		Player player1 = card1.GetCurrentPlayer();
		Player player2 = card2.GetCurrentPlayer();
		
		FocusManager.instance.FocusCards(invoker, GetComponent<Card>(), new List<Card>(targetCards), AnimationManager2.ABILITY_FOCUS_PAUSE_DELAY, false);

		AnimationManager2.AddAction((tempInvoker) => {
			GameEngine.instance.TriggerAllCardAbilities(tempInvoker, AbilityTrigger.UNDO_ALL, card1, null);
		}, invoker);
		
		AnimationManager2.AddAction((tempInvoker) => {
			GameEngine.instance.TriggerAllCardAbilities(tempInvoker, AbilityTrigger.UNDO_ALL, card2, null);
		}, invoker);
		
		AnimationManager2.AddAction((tempInvoker) => {
			// Both cards stay flagged destroyed while the undo check runs, and the flag is cleared
			// once the move is done.
			card2.destroyed = true;
			card1.destroyed = true;
			GameEngine.instance.TriggerAllCardAbilities(tempInvoker, AbilityTrigger.CHECK_UNDO_ONLY, null, null);
		}, invoker);
		
		AnimationManager2.AddAction((parallelized) => {
			AnimationManager2.AddAction((tempInvoker2) => {
				card1.MoveToNewParent(tempInvoker2, parent2, position2);
			}, parallelized);
			
			AnimationManager2.AddAction((tempInvoker2) => {
				card2.MoveToNewParent(tempInvoker2, parent1, position1);
			}, parallelized);
		}, invoker, true);
		
		AnimationManager2.AddAction((tempInvoker) => {
			card1.transform.SetSiblingIndex(siblingIndex2);
			card2.transform.SetSiblingIndex(siblingIndex1);
			
			card1.destroyed = false;
			card2.destroyed = false;
			
			card1.SetPlayer(player2);
			card2.SetPlayer(player1);
		}, invoker);
		
		AnimationManager2.AddAction((tempInvoker) => {
			GameEngine.instance.TriggerAllCardAbilities(tempInvoker, AbilityTrigger.POST_MOVE, card1, null);
		}, invoker);
		
		AnimationManager2.AddAction((tempInvoker) => {
			GameEngine.instance.TriggerAllCardAbilities(tempInvoker, AbilityTrigger.POST_MOVE, card2, null);
		}, invoker);
	}
}
