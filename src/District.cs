using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using static AnimationManager2;

/// <summary>
/// Lays out one player's placed cards in a grid and moves the district between its normal and
/// combat positions.
/// </summary>
public class District : MonoBehaviour
{
    public Vector3 normalPos;
    public Vector3 combatPos;
    public Vector2 cellSize;
    public Vector2 cellSpacing;
    public Player player;
    public Transform combatCards;

    bool inCombatPos;

    void Start()
    {
    }

    public void Init()
    {
    }

    public void Restart()
    {
        List<Card> cards = GetCards();
        foreach (Card card in cards)
        {
            card.Release();
        }

        inCombatPos = false;
    }

    public Card GetCardForSlot(int slot)
    {
        List<Card> cards = GetCards();
        // Slots follow child order, so an index past the last card gives null.
        if (cards.Count > slot)
            return cards[slot];
        return null;
    }

    public Direction GetDirectionForCombatCard(Card card)
    {
        // Combat direction depends on the card's child index; index 8 and up, or a card not in
        // this district, gives NONE.
        int pos = GetCards().IndexOf(card);

        switch (pos)
        {
            case 0:
                return Direction.UP;
            case 1:
                return Direction.DOWN;
            case 2:
                return Direction.LEFT;
            case 3:
                return Direction.RIGHT;
            case 4:
                return Direction.UPPER_LEFT;
            case 5:
                return Direction.UPPER_RIGHT;
            case 6:
                return Direction.LOWER_LEFT;
            case 7:
                return Direction.LOWER_RIGHT;
            default:
                return Direction.NONE;
        }
    }

    /// <summary>
    /// Returns a local position; the layout depends on inCombatPos, so set that first.
    /// </summary>
    public Vector3 GetPosForSlot(int slot)
    {
        float x = 0, y = 0;

        if (inCombatPos)
        {
            // y
            if (slot == 4 || slot == 0 || slot == 5)
                y = -0.5f * cellSize.y;
            else if (slot == 2 || slot == 3)
                y = -1.5f * cellSize.y - 1 * cellSpacing.y;
            else
                y = -2.5f * cellSize.y - 2 * cellSpacing.y;

            // x
            if (slot == 4 || slot == 2 || slot == 6)
                x = 0.5f * cellSize.x;
            else if (slot == 0 || slot == 1)
                x = 1.5f * cellSize.x + 1 * cellSpacing.x;
            else
                x = 2.5f * cellSize.x + 2 * cellSpacing.x;
        }
        else
        {
            // Normal layout is two rows of four centred on x. With cellSize.x 100 and spacing 10:
            // slot 0 has pos -2, so x = -1.5*100 - 20 = -170; slot 3 has pos 1, so x = 150 + 10 =
            // 160.
            int pos = slot % 4 - 2;
            x = (0.5f + pos) * cellSize.x + pos * cellSpacing.x;
            if (slot < 4)
                y = 0.5f * cellSize.y;
            else
                y = -0.5f * cellSize.y - 1 * cellSpacing.y;
        }
        return new Vector3(x, y);
    }

    public void MoveToCombatPos(PendingAction2 invoker)
    {
        if (!inCombatPos)
        {
            // We set this with no animation first. Normally we'd want to animate this but it causes a conflict when our invoker is erased due to Depth. So instead we set is instantly and then let the animated action play. This may cause a jump at the beginning of each draw, but it's better than a jump at then end, like we were getting.
            inCombatPos = true;
            // The flag is set before UpdateCardPositions, so the cards tween toward their combat
            // slots.
            UpdateCardPositions();

            Tween tween = transform.DOLocalMove(combatPos, COMBAT_POS_DURATION);
            AnimationManager2.AddTween(tween, invoker);

            AnimationManager2.AddAction((tempInvoker) =>
            {
                // Re-parenting waits until the move tween finishes; true keeps the world position,
                // so nothing jumps.
                transform.SetParent(combatCards.transform, true);
            }, invoker);
        }
    }

    public void MoveToNormalPos(PendingAction2 invoker)
    {
        if (inCombatPos)
        {
            // We set this with no animation first. Normally we'd want to animate this but it causes a conflict when our invoker is erased due to Depth. So instead we set is instantly and then let the animated action play. This may cause a jump at the beginning of each draw, but it's better than a jump at then end, like we were getting.
            inCombatPos = false;
            UpdateCardPositions();

            // Re-parenting happens before the tween, so normalPos is read in the player's local
            // space.
            transform.SetParent(player.transform, true);
            Tween tween = transform.DOLocalMove(normalPos, COMBAT_POS_DURATION);
            AnimationManager2.AddTween(tween, invoker);
        }
    }

    [ContextMenu("UpdateCardPositions")]
    public void UpdateCardPositions()
    {
        int i = 0;
        foreach (Transform child in transform)
        {
            Card card = child.GetComponent<Card>();
            // Each child needs a Card component; the child's index is its slot.
            card.GetComponent<RectTransform>().DOLocalMove(GetPosForSlot(i), COMBAT_POS_DURATION);
            i++;
        }
    }

    public bool IsFull()
    {
        return transform.childCount >= GameEngine.instance.maxCardsPerDistrict;
    }

    public bool CanPlaceCard(Card card)
    {
        if (IsFull())
            return false;

        // A card that is already placed can be moved without paying again.
        if (!card.placed && !card.CanAfford())
            return false;

        return true;
    }

    public void PlaceCard(PendingAction2 invoker, Card card, bool fromDrawPool)
    {
        if (invoker == null)
        {
            invoker = AnimationManager2.GetNewRootAction();
        }

        // The new card takes the next free slot, one past the current count.
        int slot = GetCards().Count;
        // The target is turned into world space because MoveToNewParent takes a world point.
        card.MoveToNewParent(invoker, transform, transform.TransformPoint(GetPosForSlot(slot)), false, true, AudioManager.instance.clipBuild);

        AnimationManager2.AddAction((tempInvoker) => {
            // These flags are set in a queued action, so they change only after the move animation
            // has run in the sequence.
            card.placed = true;
            card.destroyIfDiscardedFromDrawPool = false;
            card.roundsPlaced.Add(GameEngine.instance.currentRound);
            if (fromDrawPool)
                card.turnBought = GameEngine.instance.turnsTaken;
            // Important to refresh UI here. Do it before things like Ruins happen
            card.RefreshUI(tempInvoker);

        }, invoker);
    }

    public void TurnCardsToRuins(PendingAction2 invoker)
    {
        List<Card> cards = new List<Card>();
        List<Card> allCards = GetCards();
        foreach (Card card in allCards)
        {
            if(card.discardedPreResolution && !card.destroyed && !card.IsWasteOrRuins())
                cards.Add(card);
        }

        // Only one random card is ruined, chosen from those discarded before resolution that are
        // not destroyed, waste or ruins.
        if (cards.Count > 0)
        {
            // Filter out unruinable cards
            if (GameEngine.instance.campaignLevel != null)
            {
                cards = GameEngine.instance.campaignLevel.FilterRuinableCards(cards);
            }
            
            // Range here is used as exclusive of its upper bound. A campaign filter that returns
            // an empty list would make this indexing fail.
            Card card = cards[GameRandom.Range(0, cards.Count)];
            MetricsManager.instance.LogGameMetric(player.userID, "CardRuined", 0, card);
            card.TurnToWasteOrRuins(invoker, true, "Ruins");
        }
    }

    public List<Card> GetCards()
    {
        // Follows transform child order, which defines the slot order used everywhere else.
        List<Card> cards = new List<Card>();
        foreach (Transform child in transform)
        {
            Card card = child.GetComponent<Card>();
            cards.Add(card);
        }
        return cards;
    }
}
