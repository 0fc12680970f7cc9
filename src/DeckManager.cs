/*
 * Builds and draws from the match's card pool. LoadDeck sets up a phase-weight table with one row
 * per two turns, then fills the pool from all draftable IDs, grouped by phase, minus pinned rival
 * cards and campaign removals. DrawCard takes a forced card first, then the player's pinned rival
 * card, and otherwise rolls a phase by the current row's weights. It then picks a random card the
 * player has unlocked, or a default-rarity card where allowed. Each drawn card leaves both the
 * phase bucket and fullDeck, and a campaign game rebuilds the pool when it runs dry.
 */
using System.Collections.Generic;
using System;
using SimpleJSON;
using UnityEngine;

public class DeckManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in the constructor, so the most recently constructed DeckManager becomes the
    /// instance.
    /// </summary>
    public static DeckManager instance;

    Dictionary<PhaseEnum, List<string>> decksByPhase;
    List<string> fullDeck;
    public List<string> forceDrawDeck;

    /// <summary>
    /// Row k covers turnsTaken 2k and 2k+1. Each row maps all four phases to a weight.
    /// </summary>
    List<Dictionary<PhaseEnum, int>> phaseCountsByTurn;

    DeckManager()
    {
        instance = this;
    }

    void AddPhaseCounts(int anyCount, int earlyCount, int mediumCount, int lateCount)
    {
        var phaseCounts = new Dictionary<PhaseEnum, int>();
        phaseCounts[PhaseEnum.PHASE_ANY] = anyCount;
        phaseCounts[PhaseEnum.PHASE_EARLY] = earlyCount;
        phaseCounts[PhaseEnum.PHASE_MEDIUM] = mediumCount;
        phaseCounts[PhaseEnum.PHASE_LATE] = lateCount;
        phaseCountsByTurn.Add(phaseCounts);
    }

    /// <summary>
    /// Each row adds its weight for the phase as copies of turn*2, so the result is an even
    /// turnsTaken value that maps back to that row. For MEDIUM, rows 2–7 contribute 6, 6, 7, 7, 3,
    /// 3 copies, 32 entries in all, so turnsTaken 8 is picked with probability 7/32.
    /// </summary>
    public int GetRandomTurnForPhaseWithWeighting(PhaseEnum phase)
    {
        var listWeightedTurns = new List<int>();
        for(int turn = 0; turn < phaseCountsByTurn.Count; turn++)
        {
            for(int i = 0; i < phaseCountsByTurn[turn][phase]; i++ )
            {
                listWeightedTurns.Add(turn * 2);
            }
        }
        return listWeightedTurns[GameRandom.Range(0, listWeightedTurns.Count)];
    }

    public void LoadDeck()
    {
        phaseCountsByTurn = new List<Dictionary<PhaseEnum, int>>();
        // Arguments are the weights for ANY, EARLY, MEDIUM and LATE. Every row sums to 8, and the
        // weight shifts from EARLY to MEDIUM to LATE over the eight rows.
        AddPhaseCounts(1, 7, 0, 0);
        AddPhaseCounts(1, 7, 0, 0);
        AddPhaseCounts(1, 1, 6, 0);
        AddPhaseCounts(1, 1, 6, 0);
        AddPhaseCounts(1, 0, 7, 0);
        AddPhaseCounts(1, 0, 7, 0);
        AddPhaseCounts(1, 0, 3, 4);
        AddPhaseCounts(1, 0, 3, 4);
        forceDrawDeck = new List<string>();
        InitDrawDeck(false);
    }

    /// <summary>
    /// Rebuilds every list from scratch, so cards drawn earlier return to the pool unless they are
    /// pinned or removed by the campaign. isAReshuffle is passed on to the campaign level.
    /// </summary>
    void InitDrawDeck(bool isAReshuffle)
    {
        fullDeck = new List<string>(GameData.instance.allDraftableCardIDs);

        decksByPhase = new Dictionary<PhaseEnum, List<string>>();
        decksByPhase[PhaseEnum.PHASE_ANY] = new List<string>();
        decksByPhase[PhaseEnum.PHASE_EARLY] = new List<string>();
        decksByPhase[PhaseEnum.PHASE_MEDIUM] = new List<string>();
        decksByPhase[PhaseEnum.PHASE_LATE] = new List<string>();

        foreach (string cardID in fullDeck)
        {
            var phase = GameData.instance.GetCardPhase(cardID);
            // Only the four phases are keys, so a card whose phase is anything else would make
            // this indexer throw.
            decksByPhase[phase].Add(cardID);
        }

        foreach (Player player in GameEngine.instance.orderedPlayers)
        {
            foreach (string cardID in player.pinnedRivalCards)
            {
                RemoveCard(cardID);
            }
        }

        // remove cards for special campaign mode that has custom card pool
        if (GameEngine.instance.campaignLevel != null)
        {
            var toRemove = GameEngine.instance.campaignLevel.GetAllCardsToRemoveFromFullDeck(isAReshuffle);
            foreach (string cardID in toRemove)
            {
                RemoveCard(cardID);
            }
        }
    }

    Dictionary<PhaseEnum, int> GetCurrentPhaseCounts()
    {
        return phaseCountsByTurn[GameEngine.instance.turnsTaken / 2];
    }

    /// <summary>
    /// Weighted cumulative pick. For row (1,1,6,0) the total is 8: a roll of 0 gives ANY, 1 gives
    /// EARLY and 2–7 give MEDIUM. If no running sum exceeds the roll, it logs and falls back to
    /// ANY.
    /// </summary>
    PhaseEnum GetNextPhaseToDraw()
    {
        PhaseEnum[] phases = new PhaseEnum[] { PhaseEnum.PHASE_ANY, PhaseEnum.PHASE_EARLY, PhaseEnum.PHASE_MEDIUM, PhaseEnum.PHASE_LATE };

        var phaseCounts = GetCurrentPhaseCounts();
        int countOfAllCardsToChooseFrom = 0;
        foreach (var phase in phases)
        {
            countOfAllCardsToChooseFrom += phaseCounts[phase];
        }

        var nextPhaseIndex = GameRandom.Range(0, countOfAllCardsToChooseFrom);
        var currentSum = 0;
        foreach (var phase in phases)
        {
            currentSum += phaseCounts[phase];
            if (nextPhaseIndex < currentSum)
            {
                return phase;
            }
        }

        LogError.Log("phaseCounts config error");
        return PhaseEnum.PHASE_ANY;
    }

    /// <summary>
    /// The order is: forced queue, then the player's pinned rival card (only when no type is
    /// required), then a weighted random draw. Each path decrements the drawn card's phase weight
    /// in the current row, never below zero, so that phase becomes less likely for the rest of the
    /// two-turn window.
    /// </summary>
    public Card DrawCard(Player player, string guaranteeType = null)
    {
        Card card = null;

        string cardID = string.Empty;

        var phaseCounts = GetCurrentPhaseCounts();

        //grab the next card from the special queue
        if (forceDrawDeck.Count > 0)
        {
            // A null entry is dropped from the queue and the draw falls through to the later
            // steps.
            cardID = forceDrawDeck[0];
            forceDrawDeck.Remove(cardID);
            if (cardID != null)
            {
                card = GameData.instance.CreateCard(cardID);
                RemoveCard(cardID);

                if (phaseCounts[card.phase] > 0)
                    phaseCounts[card.phase]--;

                return card;
            }
        }

        if (guaranteeType == null)
        {
            cardID = player.TurnHasRivalCard();
            if (cardID != null)
            {
                card = GameData.instance.CreateCard(cardID);
                // Pinned rival cards are flagged so they can be handled separately. Their card
                // back shows the rival's sprite with a border chosen by the rival's rarity.
                card.destroyIfDiscardedFromDrawPool = true;
                card.drawnAsPinnedCard = true;
                card.GetComponent<CardEffects>().SetCardBackImageActive(true, Rival.RivalIDToSpriteKey(player.rivalID), "rivalCardBorder" + MetagameManager.RarityToString(GameData.instance.GetRivalByID(player.rivalID).rarity));
                card.RefreshUI();
                RemoveCard(cardID);

                if (phaseCounts[card.phase] > 0)
                    phaseCounts[card.phase]--;

                return card;
            }
        }

        // pick a phase to draw, pick a random card for that phase. If it is unlocked (or it is a default card), finally draw that card
        int maxRetries = 1000;
        // The loop allows 1001 tries, with maxRetries counting from 1000 down to 0. If no card of
        // guaranteeType turns up, the last rolled ID is drawn regardless of type.
        while (maxRetries-- >= 0)
        {
            cardID = GetRandomCardIDOfPhase(GetNextPhaseToDraw(), player);
            if (guaranteeType == null || GameData.instance.GetCardType(cardID) == guaranteeType)
            {
                break;
            }
        }

        card = GameData.instance.CreateCard(cardID);

        // Removing the card keeps it from being drawn again until a rebuild or AddCard returns it.
        RemoveCard(cardID);

        if (phaseCounts[card.phase] > 0)
            phaseCounts[card.phase]--;

        return card;
    }

    /// <summary>
    /// Removes the ID from its phase bucket and from fullDeck. An ID that is not present leaves
    /// both lists unchanged.
    /// </summary>
    public void RemoveCard(string cardID)
    {
        var phase = GameData.instance.GetCardPhase(cardID);
        decksByPhase[phase].Remove(cardID);
        fullDeck.Remove(cardID);
    }

    /// <summary>
    /// If no eligible card remains in a campaign game, the pool is rebuilt. It retries only when
    /// the rebuild actually added cards, which keeps the recursion from looping forever. Otherwise
    /// it logs and returns null.
    /// </summary>
    public string GetRandomCardID(Player player)
    {
        string cardID = GetRandomCardFromListForPlayer(fullDeck, player);
        if (cardID != null)
        {
            return cardID;
        }

        //weirdness from campaign mode, reshuffle
        if (GameEngine.instance.campaignLevel != null)
        {
            Debug.Log("ran out of cards in campaign game, reshuffling");
            var startingCount = fullDeck.Count;
            InitDrawDeck(true);
            if (fullDeck.Count > startingCount)
            {
                return GetRandomCardID(player);
            }
            
        }

        LogError.Log("Ran out of cards!!!", true);
        return null;
    }

    /// <summary>
    /// Scans a shuffled copy and returns the first eligible card of the type. If there is none, it
    /// falls back to any eligible card from the full pool.
    /// </summary>
    public string GetRandomCardIDOfType(string type, Player player)
    {
        List<string> all = new List<string>(fullDeck);
        GameEngine.Shuffle(all);
        bool allowDefaultCards = AllowsDefaultCards(player);
        foreach (string cardID in all)
        {
            if (GameData.instance.GetCardType(cardID) == type)
            {
                if (player.unlockedCards.Contains(cardID) || (allowDefaultCards && GameData.instance.GetCardRarity(cardID) == CardRarityEnum.RARITY_DEFAULT))
                {
                    return cardID;
                }
            }
        }
        LogError.Log("Ran out of cards of that type!!! " + type);
        return GetRandomCardID(player);
    }

    public string GetRandomCardIDOfPhase(PhaseEnum phase, Player player)
    {
        // make it 'ANY' cost, because LATE cards include 'ANY' cost cards
        if (phase == PhaseEnum.PHASE_NONE)
        {
            phase = PhaseEnum.PHASE_ANY;
        }

        // If no card in the bucket is eligible for the player, the draw falls back to the whole
        // pool.
        List<string> choices = decksByPhase[phase];
        string cardID = GetRandomCardFromListForPlayer(choices, player);
        if (cardID != null)
        {
            return cardID;
        }

        return GetRandomCardID(player);
    }

    /// <summary>
    /// Samples without replacement from a copy, so the caller's list is untouched. Each ineligible
    /// pick is dropped, so at most Count picks are made before returning null.
    /// </summary>
    string GetRandomCardFromListForPlayer(List<string> choices, Player player)
    {
        bool allowDefaultCards = AllowsDefaultCards(player);

        List<string> candidates = new List<string>(choices);
        while (candidates.Count>0)
        {
            string cardID = candidates[GameRandom.Range(0,candidates.Count)];
            if (player.unlockedCards.Contains(cardID) || (allowDefaultCards && GameData.instance.GetCardRarity(cardID) == CardRarityEnum.RARITY_DEFAULT))
            {
                return cardID;
            }
            candidates.Remove(cardID);
        }
        return null;
    }

    /// <summary>
    /// A campaign level can forbid the starter cards to the AI or to the person.
    /// </summary>
    bool AllowsDefaultCards(Player player)
    {
        // Without a campaign level, and for any player that is neither the remote nor the local
        // one, default cards stay allowed.
        bool allowDefaultCards = true;
        if(GameEngine.instance.campaignLevel != null)
        {
            if(!GameEngine.instance.campaignLevel.aiHasStarterCards && player == GameEngine.instance.GetRemotePlayer())
            {
                allowDefaultCards = false;
            }
            else if (!GameEngine.instance.campaignLevel.humanHasStarterCards && player == GameEngine.instance.GetLocalPlayer())
            {
                allowDefaultCards = false;
            }
        }
        return allowDefaultCards;
    }

    /// <summary>
    /// Returns a card to the pool. The Contains checks keep it from appearing twice in either list.
    /// </summary>
    public void AddCard(string cardID)
    {
        var phase = GameData.instance.GetCardPhase(cardID);
        if (!decksByPhase[phase].Contains(cardID))
            decksByPhase[phase].Add(cardID);

        if (!fullDeck.Contains(cardID))
            fullDeck.Add(cardID);
    }

    /// <summary>
    /// Converts a one-letter phase code. Any other string, including null, yields PHASE_NONE.
    /// </summary>
    static public PhaseEnum StringCodeToPhaseEnum(string phase)
    {
        PhaseEnum phaseEnum = PhaseEnum.PHASE_NONE;
        switch (phase)
        {
            case "A":
                phaseEnum = PhaseEnum.PHASE_ANY;
                break;
            case "E":
                phaseEnum = PhaseEnum.PHASE_EARLY;
                break;
            case "M":
                phaseEnum = PhaseEnum.PHASE_MEDIUM;
                break;
            case "L":
                phaseEnum = PhaseEnum.PHASE_LATE;
                break;

        }
        return phaseEnum;
    }

    /// <summary>
    /// Full names are matched exactly and case-sensitively. Unmatched input gives PHASE_NONE.
    /// </summary>
    static public PhaseEnum StringToPhaseEnum(string phase)
    {
        PhaseEnum phaseEnum = PhaseEnum.PHASE_NONE;
        switch (phase)
        {
            case "Any":
                phaseEnum = PhaseEnum.PHASE_ANY;
                break;
            case "Early":
                phaseEnum = PhaseEnum.PHASE_EARLY;
                break;
            case "Medium":
                phaseEnum = PhaseEnum.PHASE_MEDIUM;
                break;
            case "Late":
                phaseEnum = PhaseEnum.PHASE_LATE;
                break;

        }
        return phaseEnum;
    }

    /// <summary>
    /// Returns the inverse of StringToPhaseEnum for the four phases. PHASE_NONE and any other value
    /// give an empty string.
    /// </summary>
    static public string PhaseEnumToString(PhaseEnum phaseEnum)
    {
        var phase = string.Empty;
        switch (phaseEnum)
        {
            case PhaseEnum.PHASE_ANY:
                phase = "Any";
                break;
            case PhaseEnum.PHASE_EARLY:
                phase = "Early";
                break;
            case PhaseEnum.PHASE_MEDIUM:
                phase = "Medium";
                break;
            case PhaseEnum.PHASE_LATE:
                phase = "Late";
                break;
        }
        return phase;
    }
}
