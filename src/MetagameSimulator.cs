/*
 * Runs a Monte Carlo model of a card-collection economy. Each run uses a fresh simulated User.
 * Every session it grants a fixed coin income, buys card packs with the coins, and spends science
 * on one chosen card or rival goal. It also rolls for bonus rivals and adds science every 30th
 * session. Within a run, each session's SessionData holds running totals, so after all runs the
 * entries are summed by session index, divided by the run count and written to a CSV. The
 * simulated User, the two goal IDs and the per-rarity exhausted flags are shared by all methods
 * and reset at the start of each run.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class MetagameSimulator : MonoBehaviour
{
	/// <summary>
	/// Replaced by ResetUser at the start of each run; every pack, grant and purchase mutates this
	/// object directly.
	/// </summary>
	protected User simulationUser;
	/// <summary>
	/// One list per run, indexed by session number. Each entry holds totals accumulated since the
	/// run began, not just that session's changes.
	/// </summary>
	private List<List<SessionData>> userRuns;
	private bool debugSim = false;
	/// <summary>
	/// Card being saved for with science; empty means no card goal. SpendScienceIfPossible only
	/// chooses a goal when both goal IDs are empty and stops at the first one found, so at most one
	/// of the two is set at a time.
	/// </summary>
	private string purchaseCardGoalID = string.Empty;
	private string purchaseRivalGoalID = string.Empty;
	/// <summary>
	/// Indexed by (int)RarityEnum, the same size as the SessionData rarity arrays. An entry becomes
	/// true once selecting a goal of that rarity finds nothing left to buy.
	/// </summary>
	private bool[] allCardsPurchased = new bool[6];

	public MetagameSimulator()
	{
	}

	public void Awake()
	{
		Debug.Log("MetagameSimulator.cs Awake");
		// Starts the delayed simulation coroutine by name.
		StartCoroutine("RunSimulationAfterDelay");
	}

	public IEnumerator RunSimulationAfterDelay()
	{
		// Defers the run by one frame instead of running it inside Awake.
		yield return 0;

		// Worked value: 2 quests × 72.9 = 145.8, plus 8 games × 13.25 = 106, plus 50 alliance
		// coins, gives 301.8. This is floored to 301 coins per session for 100 runs of 365
		// sessions.
		float expectedCoinsPerDay = 0f;

		float coinsPerQuest = 72.9f;
		float questsPerDay = 2f;
		expectedCoinsPerDay += (questsPerDay * coinsPerQuest);

		float coinsPerGame = 13.25f;
		float gamesPerDay = 8f;
		expectedCoinsPerDay += (gamesPerDay * coinsPerGame);

		float allianceCoinsPerDay = 50f;
		expectedCoinsPerDay += allianceCoinsPerDay;

		RunSimulation(100, 365, Mathf.FloorToInt(expectedCoinsPerDay));
	}

    /// <summary>
    /// Logging helper. It prints every draftable card ID of the given rarity, then the count found.
    /// </summary>
    public void PrintAllCardsWithRarity(RarityEnum rarity)
    {
        int numFound = 0;
    	for(int i = 0; i < GameData.instance.allDraftableCardIDs.Count; i++)
    	{
    		string id = GameData.instance.allDraftableCardIDs[i];
    		if(GameData.instance.GetCardRarity(id) == rarity)
    		{
    			numFound++;
    			Debug.Log(id);
    		}
    	}

    	Debug.Log("PrintAllRareCards " + numFound + " cards with rarity: " + rarity);
    }

	/// <summary>
	/// Simulates numberOfSimulations independent players for numberOfSessionsPerSimulation sessions
	/// each. It then averages the cumulative totals per session across runs and writes them to the
	/// CSV.
	/// </summary>
	public void RunSimulation(int numberOfSimulations, int numberOfSessionsPerSimulation, int coinsPerSession)
	{
		Debug.Log("MetagameSimulator.cs RunSimulation with " + numberOfSimulations + " simulations");

		userRuns = new List<List<SessionData>>();

		for(int i = 0; i < numberOfSimulations; i++)
		{
			List<SessionData> userSessionData = new List<SessionData>();

			// Clears the user, the goals and the exhausted flags so runs do not leak state into
			// each other.
			ResetUser();
			purchaseCardGoalID = string.Empty;
			purchaseRivalGoalID = string.Empty;
			for(int j = 0; j < allCardsPurchased.Length; j++)
			{
				allCardsPurchased[j] = false;
			}
			
			for(int j = 0; j < numberOfSessionsPerSimulation; j++)
			{
				SessionData currentSession = new SessionData();
				currentSession.sessionNumber = j;
				if(j > 0)
				{
					// Starts the session from the previous session's totals, which makes each
					// entry cumulative; session 0 starts from zero.
					currentSession.SetTotalsFromPreviousSession(userSessionData[j-1]);
				}

				if(debugSim)
				{
					Debug.Log("Simulation: " + i + " BeforeCardPackOpen: " + j + ": " + currentSession.printSessionData(1));
				}

				// Add coins
				simulationUser.coins += coinsPerSession;
				currentSession.totalGoldAdded += coinsPerSession;

				// Open card packs
				while(simulationUser.coins >= MetagameManager.baseCoinsPerCardPack)
				{
					simulationUser.coins -= MetagameManager.baseCoinsPerCardPack;
					// SimulateOpenCardPack returns only that pack's changes, which are added onto
					// the running totals.
					currentSession.AddSessionData(SimulateOpenCardPack(j));
				}

				if(debugSim)
				{
					Debug.Log("Simulation: " + i + " AfterCardPackOpen: " + j + ": " + currentSession.printSessionData(1));
				}

				// Spend Science
				SpendScienceIfPossible(currentSession);

				// Two independent 25% rolls give an expected 0.5 bonus rare rivals per session. A
				// roll grants nothing if every rare rival is too close to max XP.
				float bonusRivalChance = 0.25f;
				if(UnityEngine.Random.Range(0f,1f) < bonusRivalChance)
				{
					GrantRivalOfRarity(ref currentSession, RarityEnum.RARITY_RARE_RIVAL);
				}
				if(UnityEngine.Random.Range(0f,1f) < bonusRivalChance)
				{
					GrantRivalOfRarity(ref currentSession, RarityEnum.RARITY_RARE_RIVAL);
				}

				// Fires at sessions 30, 60, …, 360, so 12 times over 365 sessions; session 0 is
				// excluded explicitly.
				if(j != 0 && j % 30 == 0)
				{
					int scienceGain = User.UserRank.RankLevelToReward(User.UserRankLevel.COUNTY);
					simulationUser.science += scienceGain;
					currentSession.totalScienceAdded += scienceGain;
					if(debugSim)
					{
						Debug.Log("Monthly science tournament reward");
					}
				}

				userSessionData.Add(currentSession);

				// Only read by the debug log below.
				int totalRivalXP = simulationUser.TotalRivalXP();
				if(debugSim)
				{
					Debug.Log("Simulation: " + i + " End of Session: " + j + ": " + currentSession.printSessionData(1));
				}
				if(debugSim)
				{
					Debug.Log(" coins: " + simulationUser.coins + 
					" science: " + simulationUser.science + 
					" total unlocked cards: " + simulationUser.unlockedCards.Count + 
					" totalRivalXP: " + totalRivalXP +
					" totalCardsAndXP: " + (simulationUser.unlockedCards.Count + totalRivalXP) + 
					" goldAdded: " + currentSession.totalGoldAdded);
				}
			}

			userRuns.Add(userSessionData);
		}

		// Entry i becomes the sum over all runs of the cumulative totals at session i. The output
		// methods divide this by numberOfSimulations to give the mean.
		List<SessionData> totalUserSessionData = new List<SessionData>();
		for(int i = 0; i < numberOfSessionsPerSimulation; i++)
		{
			SessionData currentSession = new SessionData();
			currentSession.sessionNumber = i;
			totalUserSessionData.Add(currentSession);
			for(int j = 0; j < numberOfSimulations; j++)
			{
				List<SessionData> currentSimulationData = userRuns[j];
				// Requires every run to have exactly numberOfSessionsPerSimulation entries, which
				// the loop above guarantees.
				totalUserSessionData[i].AddSessionData(currentSimulationData[i]);
			}
		}

		// The file name embeds the coin income, so 301 coins gives Simulation301.csv. Any earlier
		// file with that name is deleted and rewritten.
		string path = Application.dataPath + "/Database/Simulation" + coinsPerSession.ToString() + ".csv";
		// Column order follows outputSessionData. The header names three rival-level columns,
		// which lines up only when xpPerRivalLevel has three entries.
		string header = "session," +
		"totalStarter," + 
		"totalCommon," + 
		"totalRare," + 
		"totalEpic," + 
		"totalRareRival," + 
		"totalEpicRival," + 
		"duplicateStarter," +
		"duplicateCommon," +
		"duplicateRare," +
		"duplicateEpic," +
		"duplicateRareRival," +
		"duplicateEpicRival," +
		"level1Rivals," +
		"level2Rivals," +
		"level3Rivals," +
		"totalNewCards, " +
		"totalDuplicateCards, " +
		"totalRivalCards, " +
		"totalRivalLevelUps, " +
		"totalScience, " +
		"totalGold" +
		"\n";
		Debug.Log("MetagameSimulator.cs writing totals to file: " + path);
		if(System.IO.File.Exists(path))
		{
			System.IO.File.Delete(path);
		}

		// Writes the header first; each session row is then appended in session order.
		System.IO.File.WriteAllText(path, header);
		for(int i = 0; i < numberOfSessionsPerSimulation; i++)
		{
			// The log line uses the labelled format, while the CSV row uses the unlabelled one.
			// Both are averaged over the run count.
			string sessionString = totalUserSessionData[i].printSessionData(numberOfSimulations);
			Debug.Log("Total session " + i + ": " + sessionString);
			System.IO.File.AppendAllText(path, totalUserSessionData[i].outputSessionData(numberOfSimulations) + "\n");
		}
	}

	/// <summary>
	/// Collects every rival of the given rarity that is either unowned or has XP below maxRivalXP -
	/// 1, then picks one uniformly at random and gives it one XP. This threshold is stricter than
	/// selectRivalOfRarity's: if maxRivalXP were 5, a rival at XP 4 is skipped here but still
	/// selectable there. Returns the chosen ID, or empty when none qualify.
	/// </summary>
	public string GrantRivalOfRarity(ref SessionData currentSession, RarityEnum rarity)
	{
		List<string> eligibleIDs = new List<string>();
		string idOfNewRival = string.Empty;

		for(int i = 0; i < GameData.instance.rivals.Count; i++)
		{
			Rival rival = GameData.instance.rivals[i];
			if(rival.rarity == rarity)
			{
				User.RivalData rivalData = null;
				bool exists = simulationUser.unlockedRivals.TryGetValue(rival.rivalID, out rivalData);
				if(exists)
				{
					if(rivalData.xp < MetagameManager.instance.maxRivalXP - 1)
					{
						eligibleIDs.Add(rival.rivalID);
					}
				}
				else
				{
					eligibleIDs.Add(rival.rivalID);
				}
			}
		}

		if(eligibleIDs.Count > 0)
		{
			int randIndex = UnityEngine.Random.Range(0, eligibleIDs.Count);
			idOfNewRival = eligibleIDs[randIndex];
			if(debugSim)
			{
				Debug.Log("MetagameSimulator.cs granting rival named: " + idOfNewRival + " with rarity: " + rarity);
			}

			AddNewRivalCardToSession(ref currentSession, idOfNewRival);
		}

		return idOfNewRival;
	}

	/// <summary>
	/// Returns the first rival in GameData order with this rarity that is unowned or below
	/// maxRivalXP, so the choice is deterministic. An empty result tells the caller that this
	/// rarity is exhausted.
	/// </summary>
	public string selectRivalOfRarity(RarityEnum rarity)
	{
		string rivalID = string.Empty;

		for(int i = 0; i < GameData.instance.rivals.Count; i++)
		{
			Rival rival = GameData.instance.rivals[i];
			if(rival.rarity == rarity)
			{
				User.RivalData rivalData = null;
				bool exists = simulationUser.unlockedRivals.TryGetValue(rival.rivalID, out rivalData);
				if(exists)
				{
					if(rivalData.xp < MetagameManager.instance.maxRivalXP)
					{
						rivalID = rival.rivalID;
						break;
					}
				}
				else
				{
					rivalID = rival.rivalID;
					break;
				}
			}
		}

		return rivalID;
	}

	/// <summary>
	/// Returns true when the purchase failed, which happens only when the rival is already at
	/// maxRivalXP. Affordability is not checked here; the caller checks it before calling. On
	/// success one XP is added and the rarity's science cost deducted, and the XP step may clear
	/// purchaseRivalGoalID if it causes a level-up.
	/// </summary>
	public bool PurchaseRivalCardOfRarity(ref SessionData currentSession, string rivalID, RarityEnum rarity)
	{
		bool purchaseFailed = false;

		User.RivalData rivalData = null;
		bool exists = simulationUser.unlockedRivals.TryGetValue(rivalID, out rivalData);
		if(exists)
		{
			if(rivalData.xp < MetagameManager.instance.maxRivalXP)
			{
				AddNewRivalCardToSession(ref currentSession, rivalData.rivalID);
				simulationUser.science -= MetagameManager.instance.scienceCostPerRarity[rarity];
				currentSession.totalPurchasedRivals++;
				if(debugSim)
				{
					Debug.Log("MetagameSimulator.cs successfully purchased rival: " + rivalID);
				}

				purchaseFailed = false;
			}
			else
			{
				purchaseFailed = true;
			}
		}
		else
		{
			AddNewRivalCardToSession(ref currentSession, rivalID);
			currentSession.totalPurchasedRivals++;
			simulationUser.science -= MetagameManager.instance.scienceCostPerRarity[rarity];
			if(debugSim)
			{
				Debug.Log("MetagameSimulator.cs successfully purchased rival: " + rivalID);
			}

			purchaseFailed = false;
		}

		return purchaseFailed;
	}

	/// <summary>
	/// Returns the first unowned draftable card of this rarity in list order, or empty if all are
	/// owned.
	/// </summary>
	public string SelectCardOfRarity(RarityEnum rarity)
	{
		string cardID = string.Empty;
		for(int i = 0; i < GameData.instance.allDraftableCardIDs.Count; i++)
		{
			string currentCardID = GameData.instance.allDraftableCardIDs[i];
			if(simulationUser.unlockedCards.Contains(currentCardID))
				continue;

			if(GameData.instance.GetCardRarity(currentCardID) != rarity)
				continue;

			cardID = currentCardID;
			break;
		}

		if(debugSim)
		{
			Debug.Log("MetagameSimulator.cs SelectCardofRarity selected: " + cardID + " with rarity: " + rarity
				+ " and science cost of: " + MetagameManager.instance.scienceCostPerRarity[rarity]);
		}

		return cardID;

	}

	/// <summary>
	/// Deducts the card's science cost and records it as a new card; returns false only for an
	/// empty ID. The caller must check science first, because the balance is not checked here.
	/// </summary>
	public bool PurchaseCard(ref SessionData currentSession, string selectedCardID)
    {
    	if(selectedCardID != string.Empty)
    	{
	        RarityEnum rarity = GameData.instance.GetCardRarity(selectedCardID);

	        if(debugSim)
	        {
	        	Debug.Log("MetagameSimulator.cs purchasing card: " + selectedCardID + " with rarity: " + rarity + " and science cost of: " + MetagameManager.instance.scienceCostPerRarity[rarity]);
	        }
	        simulationUser.science -= MetagameManager.instance.scienceCostPerRarity[rarity];
	        currentSession.totalPurchasedCards++;
	        AddNewCardToSession(ref currentSession, selectedCardID, rarity);
		}
		else
		{
			Debug.LogError("MetagameSimulator.cs PurchaseCard selectedCardID blank ");
			return false;
		}
		return true;
    }

    /// <summary>
    /// SessionData is a class, so changes made through this parameter land in the caller's session
    /// object.
    /// </summary>
    public void SpendScienceIfPossible(SessionData currentSession)
    {
    	if(debugSim)
    	{
    		Debug.Log("SpendScienceIfPossible science at start userscience: " + simulationUser.science);
    	}

    	// Runs only while there is no goal. Each pass draws a rarity: below 0.40 is a rare rival,
    	// 0.40–0.80 an epic card, 0.80–0.90 an epic rival, and the rest a rare card. For example,
    	// 0.85 tries an epic rival. When a selection comes back empty, that rarity is flagged as
    	// exhausted.
    	while(purchaseCardGoalID == string.Empty && purchaseRivalGoalID == string.Empty)
    	{
    		float randomValue = UnityEngine.Random.Range(0f, 1f);
    		if(randomValue < 0.40f)  // rare rival
    		{
				purchaseRivalGoalID = selectRivalOfRarity(RarityEnum.RARITY_RARE_RIVAL);
				if(purchaseRivalGoalID == string.Empty)
				{
    				allCardsPurchased[(int)RarityEnum.RARITY_RARE_RIVAL] = true;
				}
    		}
    		else if(randomValue >= 0.40f && randomValue < 0.80f)  // epic card
    		{
    			purchaseCardGoalID = SelectCardOfRarity(RarityEnum.RARITY_EPIC_CARD);
    			if(purchaseCardGoalID == string.Empty)
    			{
    				allCardsPurchased[(int)RarityEnum.RARITY_EPIC_CARD] = true;
    			}
    		}
    		else if(randomValue >= 0.80f && randomValue < 0.90f)  // epic rival
    		{
    			purchaseRivalGoalID = selectRivalOfRarity(RarityEnum.RARITY_EPIC_RIVAL);
				if(purchaseRivalGoalID == string.Empty)
				{
    				allCardsPurchased[(int)RarityEnum.RARITY_EPIC_RIVAL] = true;
				}
    		}
    		else  // rare card
    		{
    			purchaseCardGoalID = SelectCardOfRarity(RarityEnum.RARITY_RARE_CARD);
    			if(purchaseCardGoalID == string.Empty)
    			{
    				allCardsPurchased[(int)RarityEnum.RARITY_RARE_CARD] = true;
    			}
    		}

    		if(purchaseRivalGoalID != string.Empty || purchaseCardGoalID != string.Empty)
    		{
				if(debugSim)
				{
	    			if(purchaseRivalGoalID != string.Empty)
	    			{
	    				Debug.Log("MetagameSimulator.cs selected a rival goal of : " + purchaseRivalGoalID);
	    			}
	    			else if(purchaseCardGoalID != string.Empty)
	    			{
	    				Debug.Log("MetagameSimulator.cs selected a card goal of : " + purchaseCardGoalID);	
	    			}
	    		}

    			break;
    		}

    		// Without this exit the loop would spin forever once all four rarities are exhausted.
    		if(allCardsPurchased[(int)RarityEnum.RARITY_EPIC_CARD] && 
    			allCardsPurchased[(int)RarityEnum.RARITY_EPIC_RIVAL] &&
    			allCardsPurchased[(int)RarityEnum.RARITY_RARE_CARD] && 
    			allCardsPurchased[(int)RarityEnum.RARITY_RARE_RIVAL])
    		{
    			Debug.Log("MetagameSimulator.cs all rare and epic cards have been purchased");
    			break;
    		}
    	}

    	// Buys only when the balance covers the cost. Otherwise the goal is kept and science keeps
    	// accumulating over later sessions until it can be bought.
    	if(purchaseCardGoalID != string.Empty)
    	{
    		RarityEnum currentPurchaseTarget = GameData.instance.GetCardRarity(purchaseCardGoalID);
    		if(simulationUser.science >= MetagameManager.instance.scienceCostPerRarity[currentPurchaseTarget] && !allCardsPurchased[(int)currentPurchaseTarget])
    		{
    			bool cardPurchased = PurchaseCard(ref currentSession, purchaseCardGoalID);
    			if(cardPurchased)
    			{
					if(debugSim)
					{
    					Debug.Log("MetagameSimulator.cs successfully purchased card id: " + purchaseCardGoalID);
					}
					
					purchaseCardGoalID = string.Empty;
    			}
    			else
    			{
    				Debug.LogError("MetagameSimulator.cs error attempted purchase card of id:" + purchaseCardGoalID + " failed");
    			}
    		}
    	}

    	if(purchaseRivalGoalID != string.Empty)
    	{
    		RarityEnum currentPurchaseTarget = GameData.instance.GetRarityOfRivalID(purchaseRivalGoalID);
			if(debugSim)
			{
				Debug.Log("MetagameSimulator.cs rarity of purchaserivalgoalid: " + purchaseRivalGoalID + " is: " + currentPurchaseTarget);
			}
    		
    		if(simulationUser.science >= MetagameManager.instance.scienceCostPerRarity[currentPurchaseTarget] && !allCardsPurchased[(int)currentPurchaseTarget])
    		{
    			bool rivalPurchaseFailed = PurchaseRivalCardOfRarity(ref currentSession, purchaseRivalGoalID, currentPurchaseTarget);
    			// Failure means the rival is already maxed, so the goal is dropped. On success the
    			// goal is kept, so later sessions keep buying levels of the same rival unless a
    			// level-up clears it first.
    			if(rivalPurchaseFailed)
    			{
					if(debugSim)
					{
	    				Debug.Log("MetagameSimulator.cs done purchasing all levels of rival id: " + purchaseCardGoalID);
					}
					
					purchaseRivalGoalID = string.Empty;
    			}
    		}
    	}

		if(debugSim)
    	{
    		Debug.Log("SpendScienceIfPossible science at end userscience: " + simulationUser.science);
    	}
    }

    /// <summary>
    /// Gives the next run a freshly constructed User.
    /// </summary>
    public void ResetUser()
    {
    	Debug.Log("MetagameSimulator.cs ResetUser");
		simulationUser = new User();
    }

	/// <summary>
	/// Records a card the user does not own yet: it counts it under its rarity and in
	/// totalNewCards, then unlocks it. If the card was the current purchase goal, the goal is
	/// cleared so science is not spent on a card already obtained. A card that is already owned
	/// only logs an error and changes no counts.
	/// </summary>
	public void AddNewCardToSession(ref SessionData currentSession, string cardID, RarityEnum rarity)
	{
		if(!simulationUser.unlockedCards.Contains(cardID))
		{
			if(debugSim && rarity == RarityEnum.RARITY_RARE_CARD)
			{
				Debug.Log("AddNewCardToSession rarecard with id:" + cardID + " int of rarity is: " + (int)rarity);
			}
			// Debug check that the rarity passed in agrees with GameData's rarity for the card.
			if(debugSim && GameData.instance.GetCardRarity(cardID) != rarity)
			{
				Debug.LogError("AAAArgh");
			}
			currentSession.newCards[(int)rarity]++;
			currentSession.totalNewCards++;
			simulationUser.unlockedCards.Add(cardID);

			if(cardID == purchaseCardGoalID)
			{
				if(debugSim)
				{
					Debug.Log("received a card we were already trying to purchase");
				}
				purchaseCardGoalID = string.Empty;
			}
		}
		else
		{
			Debug.LogError("Trying to purchase add a card we already have: " + cardID);
		}
	}

	/// <summary>
	/// Each rival card adds one XP, creating the RivalData on first receipt. Writing it back into
	/// the dictionary is what stores a newly created entry.
	/// </summary>
	public void AddNewRivalCardToSession(ref SessionData currentSession, string rivalID)
	{
		User.RivalData currentRivalData = null;
		bool exists = simulationUser.unlockedRivals.TryGetValue(rivalID, out currentRivalData);
		if(exists)
		{
			currentRivalData.xp += 1;
			currentRivalData.addedXP += 1;
		}
		else
		{
			currentRivalData = new User.RivalData(rivalID);
			currentRivalData.xp += 1;
			currentRivalData.addedXP += 1;
		}

		simulationUser.unlockedRivals[rivalID] = currentRivalData;

		if(debugSim)
		{
			Debug.Log("Received new rival: " + rivalID + 
				" rarity: " + (int)GameData.instance.GetRarityOfRivalID(rivalID) + 
				" rivalXP: " + currentRivalData.xp +
				" simulationUser totalrivalxp: " + simulationUser.TotalRivalXP());
		}

		// Scans every level and records the one whose XP requirement equals the new XP exactly; if
		// several match, the last index wins, and -1 means no level was reached. For example, if
		// the levels needed 1, 3 and 6 XP, reaching 3 counts a level-up at index 1.
		int rivalLevelUp = -1;
		for(int i = 0; i < MetagameManager.xpPerRivalLevel.Count; i++)
		{
			if(currentRivalData.xp == simulationUser.GetXPNeededForLevel(currentRivalData.rivalID, i))
			{
				rivalLevelUp = i;
			}
		}

		if(debugSim)
		{
			Debug.Log("Received rival: " + currentRivalData.rivalID + " xp now at: " + currentRivalData.xp + " rivalLevelUp: " + rivalLevelUp);
		}

		if(rivalLevelUp != -1)
		{
			currentSession.rivalLevelUps[rivalLevelUp]++;
			currentSession.totalRivalLevelUps++;
			// If we got a new level of a rival who's goal we are saving for, remove the goal because a new one is more useful
			if(purchaseRivalGoalID != string.Empty)
			{
				if(debugSim)
				{
					Debug.Log("MetagameSimulators.cs rival: " + currentRivalData.rivalID + " leveled up. Allowing spendscience to choose a new goal if desired. ");
				}
				purchaseRivalGoalID = string.Empty;
			}
		}

		// Every rival card is counted under its rarity in newCards and in totalRivalCards, whether
		// or not it levelled up. It is not counted in totalNewCards.
		currentSession.newCards[(int)GameData.instance.GetRarityOfRivalID(currentRivalData.rivalID)]++;
		currentSession.totalRivalCards++;

	}

	/// <summary>
	/// Simulates one pack and returns a SessionData holding only this pack's counts. The user's
	/// cards, rivals, science and packsSinceEpic are updated in place as it goes.
	/// </summary>
	public SessionData SimulateOpenCardPack(int sessionNumber)
	{
		SessionData sessionData = new SessionData();
		if(debugSim)
		{
			Debug.Log("MetagameSimulator.cs SimulateOpenCardPack");
		}


		/*
		* User open packs
		*/
		User.CardPackData cardPackData = new User.CardPackData();

		int overallScienceGain = 0;

		bool forceEpicDrop = false;

		// Pity rule: once maxPacksWithoutEpic packs in a row had no epic, draws use the epic-only
		// roll.
		if(simulationUser.packsSinceEpic >= MetagameManager.maxPacksWithoutEpic)
		{
			forceEpicDrop = true;
			if(debugSim)
			{
				Debug.Log("forcing epic card since it's been too long without one");
			}
		}

		for(int i = 0; i < MetagameManager.cardsPerCardPack; i++)
		{
			// forceEpicDrop is cleared when an epic arrives, so the remaining draws in the pack
			// use the normal roll.
			RarityEnum dropRarity = forceEpicDrop ? MetagameManager.instance.GetRandomEpicCardDrop() : MetagameManager.instance.GetRandomCardDrop();

			if(dropRarity == RarityEnum.RARITY_EPIC_CARD || dropRarity == RarityEnum.RARITY_EPIC_RIVAL)
			{
				cardPackData.hasEpic = true;
				forceEpicDrop = false;
			}

			if(dropRarity == RarityEnum.RARITY_RARE_RIVAL || dropRarity == RarityEnum.RARITY_EPIC_RIVAL)
			{
				// A rival already at maxRivalXP is converted into science by its rarity and
				// counted as a duplicate, with excessXP incremented. Otherwise the rival gains one
				// XP.
				string rivalID = GameData.instance.GetRandomRivalIDOfRarity(dropRarity);
				User.RivalData rivalData = null;
				bool rivalDataExists = simulationUser.unlockedRivals.TryGetValue(rivalID, out rivalData);
				if(rivalDataExists && rivalData.xp >= MetagameManager.instance.maxRivalXP)
				{
					int scienceGain = MetagameManager.instance.scienceGainPerRarity[GameData.instance.GetRivalByID(rivalID).rarity];
					cardPackData.science += scienceGain;
					overallScienceGain += scienceGain;
					if(debugSim)
					{
						Debug.Log("Received extra rival: " + rivalID + " rarity: " + (int)dropRarity + " scienceGain: " + scienceGain);
					}
					rivalData.excessXP++;
					sessionData.duplicateCards[(int)dropRarity]+=1;
					sessionData.totalDuplicateCards+=1;
				}
				else
				{
					AddNewRivalCardToSession(ref sessionData, rivalID);
				}
			}
			else
			{
				string cardID = string.Empty;
				// Rerolls until the card differs from every card already drawn in this pack, new
				// or recycled, so no card appears twice in one pack. This requires the rarity to
				// have more distinct cards than the pack draws of it.
				while(true)
				{
					cardID = GameData.instance.GetRandomCardIDOfRarity(dropRarity, false);
					if(!cardPackData.cardIDs.Contains(cardID) && !cardPackData.recycledCardIDs.Contains(cardID))
					{
						break;
					}
				}

				// A card the user already owns turns into science by rarity and counts as a
				// duplicate; an unowned card is unlocked as new.
				if(simulationUser.unlockedCards.Contains(cardID))
				{
					int scienceGain = MetagameManager.instance.scienceGainPerRarity[GameData.instance.GetCardRarity(cardID)];
					cardPackData.science += scienceGain;
					overallScienceGain += scienceGain;
					cardPackData.recycledCardIDs.Add(cardID);
					if(debugSim)
					{
						Debug.Log("Received extra card: " + cardID + " rarity: " + (int)dropRarity + " scienceGain: " + scienceGain);
					}
					sessionData.duplicateCards[(int)dropRarity]+=1;
					sessionData.totalDuplicateCards+=1;
				}
				else
				{
					if(debugSim && dropRarity == RarityEnum.RARITY_RARE_CARD)
					{
						Debug.Log("Received new card: " + cardID + " rarity: " + (int)dropRarity);
					}
					cardPackData.cardIDs.Add(cardID);
					AddNewCardToSession(ref sessionData, cardID, dropRarity);
				}
			}
		}
		
		// Science from duplicates is credited once, after all draws. The epic counter resets if
		// any draw was epic and otherwise grows by one.
		simulationUser.science += overallScienceGain;
		sessionData.totalScienceAdded += overallScienceGain;
		if(cardPackData.hasEpic)
		{
			simulationUser.packsSinceEpic = 0;
		}
		else
		{
			simulationUser.packsSinceEpic++;
		}

		if(debugSim)
		{
			Debug.Log("MetagameSimulator.cs End of SimulateOpenCardPack user science: " + simulationUser.science + " pendinceScienceAdded " + overallScienceGain);
		}

		return sessionData;
	}

	/// <summary>
	/// A set of counters used in three roles: one pack's changes, a session's running totals within
	/// a run, and the sum of those totals across runs.
	/// </summary>
	public class SessionData
	{
		public int sessionNumber;
		/// <summary>
		/// Indexed by (int)RarityEnum; cards and rivals share these six slots.
		/// </summary>
		public int[] newCards;
		public int[] duplicateCards;
		/// <summary>
		/// One counter per rival level, sized from xpPerRivalLevel.Count.
		/// </summary>
		public List<int> rivalLevelUps;
		public int totalNewCards;
		public int totalDuplicateCards;
		public int totalRivalCards;
		public int totalRivalLevelUps;
		public int totalScienceAdded;
		public int totalPurchasedRivals;
		public int totalPurchasedCards;
		public int totalGoldAdded;

		public SessionData()
		{
			sessionNumber = 0;
			newCards = new int[6];
			duplicateCards = new int[6];
			rivalLevelUps = new List<int>();
			for(int i = 0; i < MetagameManager.xpPerRivalLevel.Count; i++)
			{
				rivalLevelUps.Add(0);	
			}
			totalNewCards = 0;
			totalDuplicateCards = 0;
			totalRivalCards = 0;
			totalRivalLevelUps = 0;
			totalScienceAdded = 0;
			totalGoldAdded = 0;
			totalPurchasedRivals = 0;
			totalPurchasedCards = 0;
		}

		/// <summary>
		/// Overwrites every counter with the previous session's values, which gives the cumulative
		/// baseline. sessionNumber is left unchanged.
		/// </summary>
		public void SetTotalsFromPreviousSession(SessionData sessionToAdd)
		{
			for(int i = 0; i < newCards.Length; i++)
			{
				newCards[i] = sessionToAdd.newCards[i];
			}
			for(int i = 0; i < newCards.Length; i++)
			{
				duplicateCards[i] = sessionToAdd.duplicateCards[i];
			}
			for(int i = 0; i < MetagameManager.xpPerRivalLevel.Count; i++)
			{
				rivalLevelUps[i] = sessionToAdd.rivalLevelUps[i];
			}
			totalNewCards = sessionToAdd.totalNewCards;
			totalDuplicateCards = sessionToAdd.totalDuplicateCards;
			totalRivalCards = sessionToAdd.totalRivalCards;
			totalRivalLevelUps = sessionToAdd.totalRivalLevelUps;
			totalScienceAdded = sessionToAdd.totalScienceAdded;
			totalGoldAdded = sessionToAdd.totalGoldAdded;
			totalPurchasedCards = sessionToAdd.totalPurchasedCards;
			totalPurchasedRivals = sessionToAdd.totalPurchasedRivals;
		}

		 /// <summary>
		 /// Adds every counter element-wise; used both to merge a pack into a session and to sum
		 /// runs.
		 /// </summary>
		 public void AddSessionData(SessionData sessionToAdd)
		{
			for(int i = 0; i < newCards.Length; i++)
			{
				newCards[i] += sessionToAdd.newCards[i];
			}
			for(int i = 0; i < newCards.Length; i++)
			{
				duplicateCards[i] += sessionToAdd.duplicateCards[i];
			}
			for(int i = 0; i < MetagameManager.xpPerRivalLevel.Count; i++)
			{
				rivalLevelUps[i] += sessionToAdd.rivalLevelUps[i];
			}
			totalNewCards += sessionToAdd.totalNewCards;
			totalDuplicateCards += sessionToAdd.totalDuplicateCards;
			totalRivalCards += sessionToAdd.totalRivalCards;
			totalRivalLevelUps += sessionToAdd.totalRivalLevelUps;
			totalScienceAdded += sessionToAdd.totalScienceAdded;
			totalGoldAdded += sessionToAdd.totalGoldAdded;
			totalPurchasedCards += sessionToAdd.totalPurchasedCards;
			totalPurchasedRivals += sessionToAdd.totalPurchasedRivals;
		}

		/// <summary>
		/// Labelled log form, with each value divided by divisor and shown to two decimals.
		/// Sessions are printed 1-based. For example, totalNewCards 1234 with divisor 100 gives
		/// "tnc:12.34".
		/// </summary>
		public string printSessionData(float divisor)
		{ 
			string result = (sessionNumber + 1) + ",";
			float value = 0f;
			for(int i = 0; i < newCards.Length; i++)
			{
				value = newCards[i] / divisor;
				result += "n" + i + ":" + value.ToString("F2") + ",";
			}
			for(int i = 0; i < newCards.Length; i++)
			{
				value = duplicateCards[i] / divisor;
				result += "d" + i + ":" + value.ToString("F2") + ",";
			}
			for(int i = 0; i < MetagameManager.xpPerRivalLevel.Count; i++)
			{
				value = rivalLevelUps[i] / divisor;
				result += "rlu:" + i + ":" + value.ToString("F2") + ",";
			}
			value = totalNewCards / divisor;
			result += "tnc:" + value.ToString("F2") + ",";
			value = totalDuplicateCards / divisor;
			result += "tdc:" + value.ToString("F2") + ",";
			value = totalRivalCards / divisor;
			result += "trc:" + value.ToString("F2") + ",";
			value = totalRivalLevelUps / divisor;
			result += "trlu:" + value.ToString("F2") + ",";
			value = totalScienceAdded / divisor;
			result += "tsa:" + value.ToString("F2") + ",";
			value = totalPurchasedCards / divisor;
			result += "tpc:" + value.ToString("F2") + ",";
			value = totalPurchasedRivals / divisor;
			result += "tpr:" + value.ToString("F2") + ",";
			value = totalGoldAdded / divisor;
			result += "tga:" + value.ToString("F2");
			return result; 
		}

		/// <summary>
		/// Same values in the same order without labels, for the CSV. It omits the two purchase
		/// counters, so its columns follow the file header.
		/// </summary>
		public string outputSessionData(float divisor)
		{ 
			string result =  (sessionNumber + 1) + ",";
			float value = 0f;
			for(int i = 0; i < newCards.Length; i++)
			{
				value = newCards[i] / divisor;
				result += value.ToString("F2") + ",";
			}
			for(int i = 0; i < newCards.Length; i++)
			{
				value = duplicateCards[i] / divisor;
				result += value.ToString("F2") + ",";
			}
			for(int i = 0; i < MetagameManager.xpPerRivalLevel.Count; i++)
			{
				value = rivalLevelUps[i] / divisor;
				result += value.ToString("F2") + ",";
			}
			value = totalNewCards / divisor;
			result += value.ToString("F2") + ",";
			value = totalDuplicateCards / divisor;
			result += value.ToString("F2") + ",";
			value = totalRivalCards / divisor;
			result += value.ToString("F2") + ",";
			value = totalRivalLevelUps / divisor;
			result += value.ToString("F2") + ",";
			value = totalScienceAdded / divisor;
			result += value.ToString("F2") + ",";

			value = totalGoldAdded / divisor;
			result += value.ToString("F2");
			return result; 
		}
	}

}
