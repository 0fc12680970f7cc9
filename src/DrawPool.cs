/*
 * Manages the pool of up to four drawn cards, one per slot transform (top, right, bottom, left),
 * where each slot's first child is the card it holds. DrawCards deals a new set from the city deck
 * or the main deck, and DiscardDrawnCards sends the set away. HandleSwapDecks swaps marked cards
 * for fresh ones of the same phase. Movement goes through AnimationManager2 actions queued under
 * the caller's PendingAction2, so cards arrive or leave after this code returns. GetCards is the
 * shared lookup that every query and bulk operation uses. RemoveAllCosts and RefreshUI rebuild
 * cost displays after any change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DrawPool : MonoBehaviour {

    public Transform topCardTransform;
    public Transform bottomCardTransform;
    public Transform leftCardTransform;
    public Transform rightCardTransform;
    public Vector3 offscreenPos;
    public GridLayoutGroup topCosts;
    public GridLayoutGroup bottomCosts;
    public GridLayoutGroup leftCosts;
    public GridLayoutGroup rightCosts;

    [HideInInspector]
    public Player currentPlayer;
    public Player originalPlayer;

    /// <summary>
    /// Counts cards as their draw animations start, not when DrawCards is called; Init resets it to
    /// zero.
    /// </summary>
    public int totalCardsDrawn = 0;

    void Start() {
        Init();
    }

    public void Init() {
        currentPlayer = originalPlayer;
        totalCardsDrawn = 0;
    }

    /// <summary>
    /// Releases every card still in a slot before resetting, so the pool is empty and the next
    /// DrawCards call is not skipped.
    /// </summary>
    public void Restart() {
        List<Card> cards = GetCards();
        foreach (Card card in cards) {
            card.Release();
        }

        Init();
        RefreshUI();
    }

    /// <summary>
    /// Returns only the first child of each non-empty slot, in the order right, top, bottom, left,
    /// so the result has zero to four cards. This order differs from the order DrawCards fills
    /// slots.
    /// </summary>
    public List<Card> GetCards() {
        List<Card> cards = new List<Card>();

        Transform[] cardTransforms = new Transform[] { rightCardTransform, topCardTransform, bottomCardTransform, leftCardTransform };
        foreach (Transform cardTransform in cardTransforms) {
            if (cardTransform.childCount > 0) {
                cards.Add(cardTransform.GetChild(0).GetComponent<Card>());
            }
        }

        return cards;
    }

    /// <summary>
    /// Filters out cards flagged undraftable, such as those HandleSwapDecks is about to replace.
    /// </summary>
    public List<Card> GetDraftableDrawnCards() {
        List<Card> list = new List<Card>();

        foreach (Card card in GetCards()) {
            if (!card.undraftable) {
                list.Add(card);
            }
        }

        return list;
    }

    public void DiscardDrawnCards(PendingAction2 invoker, bool toCityDiscards) {
        // Remove all costs
        RemoveAllCosts();

        // Get cards to discard
        List<Card> cardsToDiscard = new List<Card>();
        foreach (Card card in GetCards()) {
            cardsToDiscard.Add(card);
        }

        // Each card gets a larger index so its move starts OVERLAP_DELAY later than the card
        // before it, staggering the animations.
        int delayIndex = 0;
        foreach (Card card in cardsToDiscard) {
            DiscardFromDrawnCards(invoker, card, toCityDiscards, delayIndex);
            delayIndex++;
        }
    }

    /// <summary>
    /// Cards drawn as pinned or marked replaceIfPassed are flagged undraftable and queued for
    /// replacement. Every card has its discount and free flags cleared and its pending turn count
    /// applied. The replacements are queued as one parallel animation group.
    /// </summary>
    public void HandleSwapDecks(PendingAction2 invoker) {
        // Replace pinned cards and swap cards with new cards of the same phase
        List<Card> cardsToReplace = new List<Card>();
        foreach (Card card in GetCards()) {
            card.undraftable = false;
            if (card.drawnAsPinnedCard || card.replaceIfPassed) {
                card.undraftable = true;
                cardsToReplace.Add(card);
            }

            card.costDiscounted = false;
            card.free = false;
            card.numTurnsInDrawPile = card.pendingNumTurnsInDrawPile;
            card.RefreshUI(invoker);
        }

        AnimationManager2.AddAction((PendingAction2 parallel) => {
            for (int i = 0; i < cardsToReplace.Count; i++) {
                // A for-loop variable is shared by all closures made in the loop, so the index is
                // copied for each iteration before the nested action captures it.
                int localI = i;
                Card localCard = cardsToReplace[i];

                Transform newParent = localCard.transform.parent;
                PhaseEnum phaseToPullCardFrom = localCard.phase;
                // A card with no phase borrows the first defined phase among the other pooled
                // cards. If none has one, UNDEFINED is passed on as is.
                if (phaseToPullCardFrom == PhaseEnum.UNDEFINED) {
                    foreach (Card compareCard in GetCards()) {
                        if (compareCard != localCard && compareCard.phase != PhaseEnum.UNDEFINED) {
                            phaseToPullCardFrom = compareCard.phase;
                            break;
                        }
                    }
                }
                string cardNameToGrab = DeckManager.instance.GetRandomCardIDOfPhase(phaseToPullCardFrom, currentPlayer);
                Card newCard = GameData.instance.CreateCard(cardNameToGrab);
                // The chosen ID is removed from the deck so the same card cannot be drawn again
                // while it sits in the pool.
                DeckManager.instance.RemoveCard(cardNameToGrab);

                AnimationManager2.AddAction((PendingAction2 tempInvoker) => {
                    DrawSingleCard(tempInvoker, newCard, currentPlayer.offscreenCards, newParent, localI);
                    // The old card is released in the same action that brings in its replacement,
                    // so the slot is never left empty between the two steps.
                    localCard.Release();
                }, parallel, false);
            }
        }, invoker, true);
    }

    private void DiscardFromDrawnCards(PendingAction2 invoker, Card card, bool toCityDiscards, int delayIndex) {
        // Skips cards that have already left the slots, so calling this for a card that is no
        // longer pooled does nothing.
        if (GetCards().Contains(card)) {
            // Clear booleans
            card.undraftable = false;
            card.free = false;

            // Handle the discard
            OnDiscardDrawnCard(card, toCityDiscards);

            card.MoveToNewParent(invoker, currentPlayer.offscreenCards, null, !toCityDiscards, false, null, AudioManager.instance.clipDeal, AnimationManager2.OVERLAP_DELAY * delayIndex);
        }
    }

    /// <summary>
    /// Decides where a discarded card is recorded. Cards flagged destroyIfDiscardedFromDrawPool go
    /// nowhere. Otherwise the card goes to its current player's city discards, or its ID goes back
    /// to the deck.
    /// </summary>
    public void OnDiscardDrawnCard(Card card, bool toCityDiscards) {
        if (card.destroyIfDiscardedFromDrawPool) {

        } else if (toCityDiscards) {
            card.GetCurrentPlayer().cityDiscards.Add(card);
        } else {
            DeckManager.instance.AddCard(card.cardID);
        }
    }

    public void RemoveAllCosts() {
        List<Stat> currentCosts = new List<Stat>();

        // All cost Stats are gathered first and released afterwards, so releasing does not alter a
        // grid's children while they are being walked.
        GridLayoutGroup[] costGrids = new GridLayoutGroup[] { topCosts, rightCosts, bottomCosts, leftCosts };
        foreach (GridLayoutGroup costGrid in costGrids) {
            foreach (Transform costTransform in costGrid.transform) {
                currentCosts.Add(costTransform.GetComponent<Stat>());
            }
        }

        foreach (Stat currentCost in currentCosts) {
            currentCost.Release();
        }

        // Make sure pool is getting updated correctly when cost barrier puts cost a card that's in the pool
        foreach (Card card in GetCards()) {
            card.currentCostsGrid = null;
            card.currentCostStats = new List<Stat>();
        }
    }

    public void RefreshUI() {
        RemoveAllCosts();

        List<Card> cards = GetCards();
        foreach (Card card in cards) {
            card.RefreshUI(null);
        }
    }

    public void RefreshCardAbilityVisibility() {
        List<Card> cards = GetCards();
        foreach (Card card in cards) {
            card.RefreshAbilityVisibility();
        }
    }

    /// <summary>
    /// Deals 3 cards from the city deck when the city is full, otherwise 4 from the main deck.
    /// Nothing is dealt while any card is still in a slot. A city draw can return fewer cards if
    /// both the city deck and the city discards run out.
    /// </summary>
    public void DrawCards(PendingAction2 invoker) {
        bool isForCity = GameEngine.instance.cityFull;
        List<Card> cardsToDraw = new List<Card>();
        int numCardsToDraw = isForCity ? 3 : 4;
        // if all cards clicked and all anims finished
        if (GetCards().Count > 0) {
            return;
        }

        bool rivalCardDrawn = false;
        for (int i = 0; i < numCardsToDraw; i++) {
            // City draw
            if (isForCity) {
                if (originalPlayer.cityDeck.Count < 1) {
                    if (originalPlayer.cityDiscards.Count < 1) {
                        break;
                    }

                    // Reform city deck
                    GameEngine.Shuffle(originalPlayer.cityDiscards, true);
                    originalPlayer.cityDeck = originalPlayer.cityDiscards;
                    originalPlayer.cityDiscards = new List<Card>();
                }

                // Picks a random index each time rather than taking the head, and removes that
                // card so it cannot be drawn twice.
                Card currCard = originalPlayer.cityDeck[GameRandom.Range(0, originalPlayer.cityDeck.Count, true)];
                originalPlayer.cityDeck.Remove(currCard);
                cardsToDraw.Add(currCard);
            }
            // Normal draw
            else {
                string cardName = null;
                // On the very first turn, the first main-deck draw asks for "Generator" by name.
                // The other draws pass null.
                if (GameEngine.instance.turnsTaken == 0 && i == 0) {
                    cardName = "Generator";
                }
                Card card = DeckManager.instance.DrawCard(originalPlayer, cardName);
                cardsToDraw.Add(card);
                // Records whether any pinned card came up, which turns on the reveal sequence
                // after dealing.
                rivalCardDrawn |= card.drawnAsPinnedCard;
            }
        }

        // Shuffle cards
        if (GameEngine.instance.turnsTaken == 0 && !TutorialManager.instance.inTutorial) {
            GameEngine.Shuffle(cardsToDraw, true);
        }

        // Draw all cards in from offscreen deck
        AnimationManager2.AddAction((PendingAction2 parallel) => {
            // Slot order for dealing is top, left, right, bottom. Index i picks the slot, so a
            // 3-card city draw leaves the bottom slot empty.
            Transform[] cardTransforms = new Transform[] { topCardTransform, leftCardTransform, rightCardTransform, bottomCardTransform };
            for (int i = 0; i < cardsToDraw.Count; i++) {
                int localI = i;
                Card localCard = cardsToDraw[i];
                Transform newParent = cardTransforms[i];

                AnimationManager2.AddAction((PendingAction2 tempInvoker) => {
                    DrawSingleCard(tempInvoker, localCard, currentPlayer.offscreenCards, newParent, localI);
                    totalCardsDrawn++;
                }, parallel, false);
            }
        }, invoker, true);
        AnimationManager2.AddAction((PendingAction2 tempInvoker) => {
            RefreshUI();
            RefreshCardAbilityVisibility();

            // Pinned cards glow and show a label, then wait REVEAL_RIVAL_CARD_PAUSE before each
            // one is flipped face up with an explode and glow burst.
            if (rivalCardDrawn) {
                foreach (Card card in cardsToDraw) {
                    if (card.drawnAsPinnedCard) {
                        card.GetComponent<CardEffects>().StartGlow(true);
                        FloatingText.Show(card.transform.position, "Guaranteed Card!", ColorEnum.Gold);
                    }
                }
                AnimationManager2.AddPause(AnimationManager2.REVEAL_RIVAL_CARD_PAUSE, tempInvoker);
                foreach (Card card in cardsToDraw) {
                    Card localCard = card;
                    if (localCard.drawnAsPinnedCard) {
                        AnimationManager2.AddAction((PendingAction2 tempInvoker2) => {
                            CardEffects cardEffects = localCard.GetComponent<CardEffects>();
                            cardEffects.SetCardBackImageActive(false, null, null);
                            localCard.RefreshUI(tempInvoker2);
                            cardEffects.StopGlow(false);
                            cardEffects.Explode();
                            cardEffects.GlowBurst(true);
                        }, tempInvoker, false);
                    }
                }
            }
        }, invoker, false);
    }

    /// <summary>
    /// Snaps the card to the origin of the source transform, then animates it into the destination
    /// slot after FAST_OVERLAP_DELAY times delayIndex. For example, index 2 starts two delays after
    /// index 0.
    /// </summary>
    public void DrawSingleCard(PendingAction2 invoker, Card card, Transform sourceTransform, Transform destinationParent, int delayIndex) {
        // Reposition card and update UI
        card.originalOwner = currentPlayer;
        card.transform.SetParent(sourceTransform, false);
        card.transform.localPosition = new Vector3(0, 0, 0);
        card.costDiscounted = false;
        card.RefreshUI(null);

        // Move card into position with given delay
        AudioClip clipToPlayOncePerGroup = null;
        // The deal sound is passed only when the current player's netID is 0. Otherwise the move
        // is silent.
        if (currentPlayer.netID == 0) {
            clipToPlayOncePerGroup = AudioManager.instance.clipDeal;
        }

        card.MoveToNewParent(invoker, destinationParent, null, false, false, clipToPlayOncePerGroup, null, AnimationManager2.FAST_OVERLAP_DELAY * delayIndex);

        // Queued after the move so cost displays are rebuilt once the card reaches its slot.
        AnimationManager2.AddAction((PendingAction2 tempInvoker) => {
            RefreshUI();
        }, invoker, false);
    }

    /// <summary>
    /// Looks only at the first child of the matching slot. An empty slot or any other direction
    /// gives null.
    /// </summary>
    public Card GetCardByDirection(Direction direction) {
        Transform cardTransform = null;
        switch (direction) {
            case Direction.UP:
                cardTransform = topCardTransform.childCount > 0 ? topCardTransform.GetChild(0) : null;
                break;
            case Direction.RIGHT:
                cardTransform = rightCardTransform.childCount > 0 ? rightCardTransform.GetChild(0) : null;
                break;
            case Direction.DOWN:
                cardTransform = bottomCardTransform.childCount > 0 ? bottomCardTransform.GetChild(0) : null;
                break;
            case Direction.LEFT:
                cardTransform = leftCardTransform.childCount > 0 ? leftCardTransform.GetChild(0) : null;
                break;
        }
        if (cardTransform != null) {
            return cardTransform.GetComponent<Card>();
        } else {
            return null;
        }
    }

    public Card FindCardByCardID(string cardID) {
        foreach (Card card in GetCards()) {
            if (card.cardID == cardID) {
                return card;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first pooled card, in GetCards order, whose resource costs contain the given
    /// resource, with index set to that resource's first position in the list. On no match, index
    /// is 0 and the result is null, so callers need to check the card rather than the index.
    /// </summary>
    public Card FindCardWithDiscount(string resource, out int index) {
        foreach (Card card in GetCards()) {
            // HACK: Slow-ish, but fast enough
            foreach (string currResource in card.resourceCosts) {
                if (currResource == resource) {
                    index = card.resourceCosts.IndexOf(currResource);
                    return card;
                }
            }
        }
        index = 0;

        return null;
    }

    /// <summary>
    /// Compares against the first child of each slot and returns NONE for a card that sits in none
    /// of them.
    /// </summary>
    public Direction GetDirectionOfCard(Card card) {
        if (topCardTransform.childCount > 0 && card.transform == topCardTransform.GetChild(0)) {
            return Direction.UP;
        }
        if (rightCardTransform.childCount > 0 && card.transform == rightCardTransform.GetChild(0)) {
            return Direction.RIGHT;
        }
        if (bottomCardTransform.childCount > 0 && card.transform == bottomCardTransform.GetChild(0)) {
            return Direction.DOWN;
        }
        if (leftCardTransform.childCount > 0 && card.transform == leftCardTransform.GetChild(0)) {
            return Direction.LEFT;
        }
        return Direction.NONE;
    }
}
