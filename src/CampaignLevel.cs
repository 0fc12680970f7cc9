/*
 * Holds the setup of one campaign level and applies it to a game: the rival, which cards are
 * unlocked or kept out of the deck, the starting state, scripted turns, emotes and the reward.
 * Neither levelIndex nor the campaign is stored; each read asks CampaignManager, so the level has
 * to be registered there first. SetupGameStartState seeds both districts, counters and resources.
 * For scripted turns, SetupDraftForTurn queues forced draws and BuyAICardForTurn sends the AI's
 * purchase. ReorderCityRedrawCards and FilterRuinableCards steer AI choices, and the ownership
 * helpers compare the user's stored progress with levelIndex.
 */
using UnityEngine;
using System.Collections.Generic;

public class CampaignLevel
{
	public string partName = null;       // e.g. "Xiong's Bridge"
	public string flavorText = null;     // e.g. "Xiong accidentally invents a highly effective deterrent..."

	// The campaignIndex can be determined automatically from the levelIndex. It doesn't need separate entry.
	public int levelIndex { get { return CampaignManager.instance.GetCampaignLevelIndex(this); } }
	/// <summary>
	/// Levels come in pairs per part: levelIndex 5 gives partNumber 2 and levelIndexWithinPart 1.
	/// Integer division has already dropped the remainder before FloorToInt.
	/// </summary>
	public int partNumber { get { return Mathf.FloorToInt(levelIndex/2); } }
	public int levelIndexWithinPart { get { return Mathf.FloorToInt(levelIndex%2); } }

	public string difficultyLabel { get { return hardVersion ? "Hard" : "Normal"; } }
	public bool hardVersion = false;

	public string ruleText = null;      // e.g. "Special: Get 3 points when an enemy is knocked out"

	public Campaign campaign { get { return CampaignManager.instance.GetCampaignForLevel(this); } }
	/// <summary>
	/// A campaign whose ID is X gives "X_3" for the level at index 3.
	/// </summary>
	public string levelID { get { return campaign.campaignID + "_" + levelIndex; } }

	// Reward types and IDs
	public enum RewardType  { Card, RivalCard }
	public RewardType rewardType;
	/// <summary>
	/// Shown as a count for RivalCard rewards; CampaignLevelCard ignores it for Card rewards.
	/// </summary>
	public int rewardValue;
	public string rewardID = null;

	// Emotes for after a win or a loss
	public string lossEmote = null;               // null for no emote
	/// <summary>
	/// The names follow the rival's side: HandleGameOver plays winEmote when the human loses and
	/// lossEmote when the human wins.
	/// </summary>
	public string winEmote = null;                // null for no emote

	// AI (default) settings
	public bool aiHasStarterCards;
	
	public string aiRivalID = null;
	public string humanRivalID = null;

	public string[] aiUnlockedCards;
	public string[] humanUnlockedCards;
	public string[] deckExcludedCards;
	public string[] aiStartDistrictCards;
	public string[] humanStartDistrictCards;
	/// <summary>
	/// These two arrays are read without a null check by FilterRuinableCards and
	/// ReorderCityRedrawCards, so they must be set before those calls.
	/// </summary>
	public string[] aiTryNotToRuinCards;
	public string[] aiTryToRedrawCards;
	/// <summary>
	/// A null value leaves the game's own default untouched in SetupGameStartState.
	/// </summary>
	public int? aiStartVP = null;
	public int? aiStartGold = null;
	public int? humanStartGold = null;
	public int? aiStartIncome = null;
	public int? humanStartIncome = null;
	public string[] aiStartResources;
	public string[] humanStartResources;
	public int? vpPerKnockout = null;

	public float aiDifficulty = 1.0f;

	public bool humanHasStarterCards = true;
	public bool humanCanPinCards = true;

	// Scripted Turns key = turnNumber, value is the scripted turn data
	public struct ScriptedTurn
	{
		public string aiBuyCardID;
		public string[] aiDraftCards;
		public string[] humanDraftCards;
		public string emote;
	}
	/// <summary>
	/// Keyed by turn number. A turn with no entry gets no forced draws, purchase or emote.
	/// </summary>
	public Dictionary<int, ScriptedTurn> scriptedTurns = new Dictionary<int, ScriptedTurn>();
	public CampaignLevel()
	{
		
	}
	
	public void AddScriptedTurn(int turn, string aiBuyCardID, string[] aiDraftCards, string[] humanDraftCards, string emote)
	{
		ScriptedTurn scriptedTurn = new ScriptedTurn();
		scriptedTurn.aiBuyCardID = aiBuyCardID;
		scriptedTurn.aiDraftCards = aiDraftCards;
		scriptedTurn.humanDraftCards = humanDraftCards;
		scriptedTurn.emote = emote;
		// Dictionary.Add throws on a repeated key, so each turn number can be scripted only once.
		scriptedTurns.Add(turn, scriptedTurn);		
	}

	/// <summary>
	/// Builds four human slots and four AI slots, padding each with nulls and shuffling it, then
	/// appends the human slots before the AI slots to forceDrawDeck. For example, human cards
	/// {stone, training} become {stone, training, null, null} in random order. Lists longer than
	/// four are not trimmed.
	/// </summary>
	public void SetupDraftForTurn(int turn)
	{
		if (scriptedTurns.ContainsKey(turn))
		{
			ScriptedTurn scriptedTurn = scriptedTurns[turn];

			List<string> humanDraftCards = new List<string>();
			if (scriptedTurn.humanDraftCards != null)
			{
				foreach (string humanDraft in scriptedTurn.humanDraftCards)
				{
					humanDraftCards.Add(humanDraft);
				}
			}
			while (humanDraftCards.Count < 4)
			{
				humanDraftCards.Add(null); // We'll randomize the ones that are null
			}
			GameEngine.Shuffle(humanDraftCards);
			List<string> aiDraftCards = new List<string>();
			// BuyAICardForTurn later looks this same ID up in the remote player's draw pool.
			if (scriptedTurn.aiBuyCardID != null)
			{
				aiDraftCards.Add(scriptedTurn.aiBuyCardID); // The first AI card is usually their card to buy on this turn
			}
			if (scriptedTurn.aiDraftCards != null)
			{
				foreach (string aiDraft in scriptedTurn.aiDraftCards)
				{
					aiDraftCards.Add(aiDraft);
				}
			}
			while (aiDraftCards.Count < 4)
			{
				aiDraftCards.Add(null); // We'll randomize the ones that are null
			}
			GameEngine.Shuffle(aiDraftCards);

			DeckManager.instance.forceDrawDeck.AddRange(humanDraftCards);
			DeckManager.instance.forceDrawDeck.AddRange(aiDraftCards);

			if (scriptedTurn.emote != null)
			{
				EmoticonManager.instance.EmitEmote(scriptedTurn.emote, GameEngine.instance.GetRemotePlayer());
			}
		}
	}

	/// <summary>
	/// Returns true only when this turn has a scripted purchase, that card is in the remote
	/// player's draw pool, it can be afforded and a network player exists. The purchase is sent as
	/// a swipe in the card's direction. Returns false in every other case.
	/// </summary>
	public bool BuyAICardForTurn(int turn)
	{
		if (scriptedTurns.ContainsKey(turn))
		{
			Card aiCardToBuy = null;
			string aiCardToBuyID = scriptedTurns[turn].aiBuyCardID;
			// An empty string counts the same as no purchase.
			if (aiCardToBuyID != null && aiCardToBuyID != string.Empty)
			{
				aiCardToBuy = GameEngine.instance.GetRemotePlayer().currentDrawPool.FindCardByCardID(aiCardToBuyID);
			}
			if (aiCardToBuy && aiCardToBuy.CanAfford() && GameEngine.instance.GetRemotePlayer().networkPlayer != null)
			{
				GameEngine.instance.GetRemotePlayer().networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, GameEngine.instance.GetRemotePlayer().currentDrawPool.GetDirectionOfCard(aiCardToBuy)));
				return true;
			}
		}
		return false;
	}

	public void SetupGameStartState()
	{

		// SETUP THE PLAYER'S STARTING STATE
		if (humanStartDistrictCards != null)
		{
			for (int i = 0; i < humanStartDistrictCards.Length; i++)
			{
				Card newCard = GameData.instance.CreateCard(humanStartDistrictCards[i]);
				// SetParent with false keeps the card's local layout values instead of its world
				// position.
				newCard.transform.SetParent(GameEngine.instance.netPlayer0.district.transform, false);
				newCard.placed = true;
				newCard.roundsPlaced.Add(0);	// In case they try to move it
                newCard.turnBought = i; // This is just to appear in the proper order in the district during routing board placement (see Card::OnMouseEnter())
				newCard.SetPlayer(GameEngine.instance.netPlayer0);
				newCard.originalOwner = GameEngine.instance.netPlayer0;
				newCard.RefreshUI();
			}
			// Positions are laid out once, after every starting card has been parented.
			GameEngine.instance.netPlayer0.district.UpdateCardPositions();
		}
		
		// SETUP THE RIVAL'S STARTING STATE
		if (aiStartDistrictCards != null)
        {
            for (int i = 0; i < aiStartDistrictCards.Length; i++)
            {
				Card newCard = GameData.instance.CreateCard(aiStartDistrictCards[i]);
				newCard.transform.SetParent(GameEngine.instance.netPlayer1.district.transform, false);
				newCard.placed = true;
                newCard.roundsPlaced.Add(0);    // In case they try to move it
                newCard.turnBought = i; // This is just to appear in the proper order in the district during routing board placement (see Card::OnMouseEnter())
                newCard.SetPlayer(GameEngine.instance.netPlayer1);
                newCard.originalOwner = GameEngine.instance.netPlayer1;
                newCard.RefreshUI();
            }
            GameEngine.instance.netPlayer1.district.UpdateCardPositions();
        }

		// Counts every card in the AI district after placement. The hard Dark Arts level places
		// four cards, so turnsTaken becomes 4; with no starting cards it becomes 0.
		GameEngine.instance.turnsTaken = GameEngine.instance.netPlayer1.district.GetCards().Count;

		if (humanStartGold != null)
		{
			GameEngine.instance.netPlayer0.gold.counter.Set((int)humanStartGold);
		}
		if (aiStartVP != null)
		{
			GameEngine.instance.netPlayer1.vp.counter.Set((int)aiStartVP);
		}
		if (aiStartGold != null)
		{
			GameEngine.instance.netPlayer1.gold.counter.Set((int)aiStartGold);
		}
		if (humanStartIncome != null)
		{
			GameEngine.instance.netPlayer0.resourcePool.GetIncomeStat().counter.Set((int)humanStartIncome);
		}
		if (aiStartIncome != null)
		{
			GameEngine.instance.netPlayer1.resourcePool.GetIncomeStat().counter.Set((int)aiStartIncome);
		}
		if (humanStartResources != null)
		{
			foreach (string resourceName in humanStartResources)
			{
				GameEngine.instance.netPlayer0.resourcePool.AddResource(resourceName);
			}
		}
		if (aiStartResources != null)
		{
			foreach (string resourceName in aiStartResources)
			{
				GameEngine.instance.netPlayer1.resourcePool.AddResource(resourceName);
			}
		}
		if (vpPerKnockout != null)
		{
			GameEngine.instance.vpPerKnockout = (int)vpPerKnockout;
		}
	}
	
	/// <summary>
	/// Emotes are emitted from the remote player. Completion is saved only on a win at a level
	/// beyond the stored levelCompleted: with levelCompleted 2, winning level 3 saves and winning
	/// level 2 does not. When a save happens, onComplete runs after the server callback whatever
	/// its success, and otherwise it runs at once.
	/// </summary>
	public void HandleGameOver(GameResult result, System.Action onComplete)
	{
		if (winEmote != null && result == GameResult.LOST)
		{
			EmoticonManager.instance.EmitEmote(winEmote, GameEngine.instance.GetRemotePlayer());
		}
		if (lossEmote != null && result == GameResult.WON)
		{
			EmoticonManager.instance.EmitEmote(lossEmote, GameEngine.instance.GetRemotePlayer());
		}
		if (result == GameResult.WON && MainMenuManager.instance.user.GetOwnedCampaignDataByID(campaign.campaignID).levelCompleted < this.levelIndex)
		{
			Dialog savingDialog = DialogManager.instance.ShowSavingDialog();
			GameSparksManager.instance.SetCompletedCampaignLevel(campaign.campaignID, levelIndex, delegate(bool success) {
				savingDialog.Close();
				if (onComplete != null)
				{
					onComplete();
				}
			});
		}
		else 
		{
			if (onComplete != null) 
			{
				onComplete();
			}
		}
	}
	
	/// <summary>
	/// Start district cards, excluded cards and scripted AI purchases are always removed. Scripted
	/// draft cards are removed only when isAReshuffle is false. An ID listed in several places
	/// appears more than once in the result.
	/// </summary>
	public List<string> GetAllCardsToRemoveFromFullDeck(bool isAReshuffle)
	{
		List<string> removeFromFullDeck = new List<string>();
		
		if (deckExcludedCards != null) removeFromFullDeck.AddRange(deckExcludedCards);
		if (aiStartDistrictCards != null) removeFromFullDeck.AddRange(aiStartDistrictCards);
		if (humanStartDistrictCards != null) removeFromFullDeck.AddRange(humanStartDistrictCards);
		foreach (KeyValuePair<int, ScriptedTurn> entry in scriptedTurns)
		{
			if (entry.Value.aiBuyCardID != null) removeFromFullDeck.Add(entry.Value.aiBuyCardID);
			if (!isAReshuffle)
			{
				if (entry.Value.aiDraftCards != null) removeFromFullDeck.AddRange(entry.Value.aiDraftCards);
				if (entry.Value.humanDraftCards != null) removeFromFullDeck.AddRange(entry.Value.humanDraftCards);
			}
		}
	
		return removeFromFullDeck;
	}
	
	/// <summary>
	/// Works on a copy, so the caller's list is unchanged. For each preferred ID the first matching
	/// card moves to the front, those moved cards are shuffled, and the rest keep their order: [A,
	/// bridge, B] with preference [bridge] gives [bridge, A, B].
	/// </summary>
	public List<Card> ReorderCityRedrawCards(List<Card> orderedDraws)
	{
		List<Card> newOrderedDraws = new List<Card>();
		List<Card> oldOrderedDraws = new List<Card>(orderedDraws);
		
		foreach (string cardID in aiTryToRedrawCards)
		{
			for (int i=0; i < oldOrderedDraws.Count; i++)
			{
				if (oldOrderedDraws[i].cardID == cardID)
				{
					newOrderedDraws.Add(oldOrderedDraws[i]);
					oldOrderedDraws.RemoveAt(i);
					break;
				}
			}
		}
		
		GameEngine.Shuffle(newOrderedDraws); // In case they have more than one of the remaining draw cards to try to redraw
		
		newOrderedDraws.AddRange(oldOrderedDraws);
		
		return newOrderedDraws;
	}
	
	/// <summary>
	/// Removes the first card matching each protected ID, in list order, but stops once a single
	/// candidate is left. [bridge] stays [bridge], while [bridge, X] becomes [X], so a non-empty
	/// input never comes back empty.
	/// </summary>
	public List<Card> FilterRuinableCards(List<Card> possibilities)
	{
		List<Card> filtered = new List<Card>(possibilities);
		List<string> tryNotToRuin = new List<string>(aiTryNotToRuinCards);
		while (filtered.Count > 1 && tryNotToRuin.Count > 0)
		{
			string notRuinCardID = tryNotToRuin[0];
			tryNotToRuin.RemoveAt(0);
			for (int i=0; i < filtered.Count; i++)
			{
				if (filtered[i].cardID == notRuinCardID)
				{
					filtered.RemoveAt(i);
					break;
				}
			}
		}
		return filtered;
	}
	
	// User data access convenience functions
	public bool IsOwned(User.OwnedCampaignData ownedCampaignData)
	{
		// numParts 1 owns part 0, which holds levels 0 and 1.
		return ownedCampaignData != null && ownedCampaignData.numParts > this.partNumber;
	}

	public bool HasAlreadyBeaten(User.OwnedCampaignData ownedCampaignData)
	{
		return IsOwned(ownedCampaignData) && ownedCampaignData.levelCompleted >= this.levelIndex;
	}

	/// <summary>
	/// Unlike the other checks, this one does not require ownership.
	/// </summary>
	public bool HasAlreadyClaimed(User.OwnedCampaignData ownedCampaignData)
	{
		return ownedCampaignData != null && ownedCampaignData.levelClaimed >= this.levelIndex;
	}

	public bool IsClaimable(User.OwnedCampaignData ownedCampaignData)
	{
		return HasAlreadyBeaten (ownedCampaignData) && !HasAlreadyClaimed (ownedCampaignData);
	}

	public bool IsPlayable(User.OwnedCampaignData ownedCampaignData)
	{
		// Level 3 needs both levelCompleted and levelClaimed to be at least 2. Level 0 compares
		// against -1.
		return IsOwned(ownedCampaignData) && ownedCampaignData.levelCompleted >= this.levelIndex-1 && ownedCampaignData.levelClaimed >= this.levelIndex-1; // ie: Has collected the reward of the previous level
	}
}
