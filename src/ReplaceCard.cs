/*
 * Replaces each target card, marks it undraftable or makes it free, choosing the mode from
 * value.custom: a card ID, "nameOfTarget", "undraftable", "free", "deckSameType", "deckAny" or
 * "deckRedraw". The choice is made inside the queued action, so it sees the game state at the time
 * the action runs. It then animates an icon toward the card and calls DoReplace in the callback,
 * or calls DoReplace directly when the sequence skips animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class ReplaceCard : Ability {
	
	public ReplaceCard() : base () {
	}
	
	public override void Init() {
		base.Init();
		target.excludeUndraftable = true;
	}
	
	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		foreach (Card c in targetCards) {
			Card localTargetCard = c;
			// This stays the animation source even when switchTargetAndSelf redirects the change
			// to this card.
			Card originalLocalTargetCard = c;

			AnimationManager2.AddAction((tempInvoker) => {
				bool from_draw_deck = false;
				bool from_city_deck = false;
				bool makeUndraftable = false;
				bool makeFree = false;
				
				string cardID = this.value.custom;
				if (cardID == "nameOfTarget") {
					cardID = localTargetCard.cardID;
					
				} else if (cardID == "undraftable") {
					makeUndraftable = true;
					
					// keep at least one draftable card in the hand
					if (localTargetCard.GetComponentInParent<DrawPool>().GetDraftableDrawnCards().Count <= 1) {
						return;
					}
					
				} else if (cardID == "free") {
					makeFree = true;
					
				} else if (cardID == "deckSameType") {
					// A ruined or wasted card falls back to its type from before it was ruined;
					// without a usable type, a card of the target's phase, or of any phase, is
					// drawn instead.
					string type = localTargetCard.type;
					if (type == "Ruins" || type == "Waste") {
						type = localTargetCard.preRuinedType;
					}
					
					if (type != "Ruins" && type != "Waste" && type != null && type != string.Empty) {
						cardID = DeckManager.instance.GetRandomCardIDOfType(type, localTargetCard.GetCurrentPlayer());
					} else {
						if (localTargetCard.phase != PhaseEnum.PHASE_NULL)
							cardID = DeckManager.instance.GetRandomCardIDOfPhase(localTargetCard.phase, localTargetCard.GetCurrentPlayer());
						else
							cardID = DeckManager.instance.GetRandomCardIDOfPhase(PhaseEnum.PHASE_ANY, localTargetCard.GetCurrentPlayer());
					}
					
					from_draw_deck = true;
					
				} else if (cardID == "deckAny") {
					cardID = DeckManager.instance.GetRandomCardID(localTargetCard.GetCurrentPlayer());
					from_draw_deck = true;
					
				} else if (cardID == "deckRedraw") {
					
					// With the city full, the redraw comes from the player's city deck, or from
					// its discards when the deck is empty; otherwise it comes from the draw deck
					// by phase.
					if (GameEngine.instance.cityFull) {
						from_city_deck = true;
						
						List<Card> city_discards = localTargetCard.GetCurrentPlayer().cityDeck;
						if (city_discards.Count < 1) {
							city_discards = localTargetCard.GetCurrentPlayer().cityDiscards;
						}
						// With both empty there is nothing to redraw.
						if (city_discards.Count < 1) {
							return;
						}
						
						int index = GameRandom.Range(0, city_discards.Count);
						cardID = city_discards[index].cardID;
						
					} else {
						if (localTargetCard.phase != PhaseEnum.PHASE_NULL)
							cardID = DeckManager.instance.GetRandomCardIDOfPhase(localTargetCard.phase, localTargetCard.GetCurrentPlayer());
						else
							cardID = DeckManager.instance.GetRandomCardIDOfPhase(PhaseEnum.PHASE_ANY, localTargetCard.GetCurrentPlayer());
						from_draw_deck = true;
					}
				}
				
				// A draft-selection trigger clears the player's selection before the card changes.
				if (trigger == AbilityTrigger.SELECT_DRAFT_CARD) {
					localTargetCard.GetCurrentPlayer().ResetSelection();
				}
				
				// The card ID was already worked out from the original target, and only the card
				// that receives it changes here.
				if (sequence.switchTargetAndSelf) {
					localTargetCard = GetComponent<Card>();
				}
				
				string sprite = null;
				int? value = null;
				if (makeUndraftable) {
					sprite = "ATTACK";
				} else if (makeFree) {
					sprite = "GOLD";
					value = 0;
				} else if (cardID == "waste") {
					sprite = "W";
				} else {
					// The icon is the first letter of the new card's type.
					sprite = GameData.instance.GetCardType(cardID).Substring(0, 1);
				}
				
				Vector3 sourcePosition = localTargetCard.typeStat.transform.position;
				if (makeFree) {
					sourcePosition = localTargetCard.costStat.transform.position;
				}
				
				if (sequence.skipAnimation) {
					DoReplace(tempInvoker, localTargetCard, makeUndraftable, makeFree, cardID, from_draw_deck, from_city_deck);
				} else {
					AnimateStatAndCallback(tempInvoker, this, value, sprite, GetAnimationSourcePosition (originalLocalTargetCard, string.Empty), sourcePosition, (tempInvoker2, amount) => {
						DoReplace(tempInvoker2, localTargetCard, makeUndraftable, makeFree, cardID, from_draw_deck, from_city_deck);
					}, false, false, true, null, StatSize.SIZE_FLYING, targetCards.Count);
				}
			}, invoker);
		}
	}

	/// <summary>
	/// Applies the chosen mode: undraftable and free only set a flag and refresh the card, while
	/// any other mode swaps in the card with cardID.
	/// </summary>
	private void DoReplace(PendingAction2 invoker, Card card, bool makeUndraftable, bool makeFree, string cardID, bool fromDrawDeck, bool fromCityDeck) {
		if (makeUndraftable) {
			card.undraftable = true;
			card.RefreshUI(invoker);
		} else if (makeFree) {
			card.free = true;
			card.RefreshUI(invoker);
		} else {
			// The replacement is animated unless the city is full and the card is not placed.
			bool animate = card.placed || !GameEngine.instance.cityFull;
			card.ReplaceWithNew(invoker, cardID, fromDrawDeck, fromCityDeck, animate);
		}
	}
}
