/*
 * Runs a scripted tutorial match. Setup builds an ordered list of steps; each step has a trigger
 * that opens it, and may also have a done trigger, focus highlights, queued draft cards and
 * scripted opponent picks. Steps tagged with a runtime key call back into RuntimeStepSetup, which
 * works on the shared GameEngine singleton. It hides or shows UI, resets points, gold and
 * districts, places fixed cards for a conquest demo, and fills the {result} and {ability}
 * placeholders in step text. The run goes through a simple first round, then resets into a
 * three-city conquest demo, then resets again for a round with abilities, and finally leaves the
 * game.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.ootii.Messages;
using UnityEngine.UI;

/// <summary>
/// Each configuration call goes through GetLastStep(), so it applies to the step most recently
/// added with AddTutorialStep. Moving a call above or below an AddTutorialStep therefore changes
/// which step it configures.
/// </summary>
public class TutorialBasicsMerged : Tutorial {

	/// <summary>
	/// SIX_CARDS_PER_DISTRICT is set in the constructor, while the other flags are set each time
	/// Setup runs.
	/// </summary>
	public TutorialBasicsMerged():base(){
		this.name = "Basics";
		id = "basicsMerged";
		stepNumberOffsetForMetrics = 18000;

		flags[Tutorial.TutorialFlag.SIX_CARDS_PER_DISTRICT] = true;
	}
	
	/// <summary>
	/// Assigns a new list to tutorialData, so a second call to Setup starts from no steps instead
	/// of appending to the old ones.
	/// </summary>
	public override void Setup() {
		tutorialData = new List<TutorialData>();
		
		// These starting flags are changed later at runtime: reset1 clears END_AFTER_SCORING and
		// adds END_AFTER_CONQUESTS and END_AFTER_REFILL_DISTRICT, reset2 clears HIDE_SKILLS, and
		// ability clears END_AFTER_CONQUESTS again.
		flags[Tutorial.TutorialFlag.HIDE_ECONOMY] = true;
		flags[Tutorial.TutorialFlag.HIDE_WAR] = true;
		flags[Tutorial.TutorialFlag.HIDE_SKILLS] = true;
		flags[Tutorial.TutorialFlag.END_AFTER_SCORING] = true;
		flags[Tutorial.TutorialFlag.NO_START_ROUND] = true;

		//FIRST SET A BLANK SCREEN
		
		this._settingUpLocation = TutorialLocationEnum.MIDDLE_CENTER;
		
		// The "presetup" key reaches the case in RuntimeStepSetup that greys the background and
		// hides both player objects and the turn text, so the two intro steps appear over a blank
		// board.
		this.AddTutorialStep("Overview", "Age of Rivals is a competitive strategy game that takes about 15 minutes to play.",Tutorial.TutorialTrigger.PRE_FIRST_ROUND, true,true);
		this.GetLastStep().runtimeStepPostSetupKey = "presetup";
		
		// AFTER_PREVIOUS chains this step straight after the one before it. Most steps below use
		// it to form runs of text pages.
		this.AddTutorialStep("Overview", "You are one of two rulers competing to build the greatest ancient city.  Good luck!",Tutorial.TutorialTrigger.AFTER_PREVIOUS, true,true);

		//Stage Set up
		
		this._settingUpLocation = TutorialLocationEnum.DISTRICT_1_RIGHT;

		// The "setup" key restores the board hidden by "presetup", assigns rivals, hides resource
		// pools and gold, sets one conquest city and starts the round.
		this.AddTutorialStep("Basics","First, let's learn the basics with a simple version of the game.", Tutorial.TutorialTrigger.AFTER_PREVIOUS, true,true);
		this.GetLastStep().runtimeStepPostSetupKey = "setup";

		// The second argument of AddFocusTarget is 0 in steps about the local player and 1 in the
		// steps about the opponent further down.
		this.AddTutorialStep("Goal","The goal of Age of Rivals is to have the most points after 4 rounds.\n\nFind your points  .v0.  highlighted in the upper left of the screen.",Tutorial.TutorialTrigger.AFTER_PREVIOUS, true,true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.VP,0);
		
		//DRAFT ROUND 1
		
		this.AddTutorialStep("Points", "You get points based on what you build for your city each round.",Tutorial.TutorialTrigger.AFTER_PREVIOUS, true,true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.VP,0);

		//PUT CARDS IN DRAFT
		this.AddDraftCardToLastStep("theatre");
		// Eight draft cards, two each of four kinds, are queued on the step just added (the Points
		// step), ahead of the READY_TO_DRAFT steps that follow.
		this.AddDraftCardToLastStep("theatre");
		this.AddDraftCardToLastStep("templeofwisdom");
		this.AddDraftCardToLastStep("joust");
		this.AddDraftCardToLastStep("arena");
		this.AddDraftCardToLastStep("joust");
		this.AddDraftCardToLastStep("arena");
		this.AddDraftCardToLastStep("templeofwisdom");

		this.AddTutorialStep("Cards","Cards represent the things you can build.\n\nHere you have 4 possible choices.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  true,true);

		this.AddTutorialStep("Culture","Cards with purple numbers, called Culture  .c .  , generate points directly.\n\nThis Theatre will give you 2 points because it has 2 Culture.",Tutorial.TutorialTrigger.AFTER_PREVIOUS,  true,true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CULTURE,0,Direction.UP);

		this.AddTutorialStep("Cost","But cards also have a cost, shown in the middle of the card.  The Theatre costs \n1 Gold  .g1.  .",Tutorial.TutorialTrigger.AFTER_PREVIOUS, true,true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_GOLD_COST,0,Direction.UP);

		this.AddTutorialStep("Gold","You start the game with  .g20.  , shown here in the upper left.\n\nBe careful not to run out of gold.",Tutorial.TutorialTrigger.AFTER_PREVIOUS,  true,true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.GOLD,0);
		// Gold counters stay hidden by "setup" until this step introduces gold; the "gold" key
		// then shows both.
		this.GetLastStep().runtimeStepSetupKey = "gold";
		
		// Passing false, false and then setting doneTrigger to ANY_CARD_DRAFTED makes this an
		// interactive step that waits for a purchase. aiCardChoice fixes the opponent's pick, so
		// later text can rely on a known board.
		this.AddTutorialStep("Select a Card","Choose one of these 4 cards to buy first.\n\n"+Tutorial.GetTapOrClickText (true,false)+" on a card.",Tutorial.TutorialTrigger.AFTER_PREVIOUS,  false,false);
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();
		this.GetLastStep().aiCardChoice = "arena";
		
		
		// Opens on the next READY_TO_DRAFT, after the first picks are made. The opponent is
		// scripted to take a theatre here.
		this.AddTutorialStep("Swap Choices", "Now you get to buy one of the cards your opponent didn’t choose.  Make another choice.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  false,false);
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.GetLastStep().aiCardChoice = "theatre";
		this.ArrowAllDrawCards();

		//TEST ATTACK
		
		this.AddDraftCardToLastStep("phalanx");
		// This second batch of eight is attached to the Swap Choices step, since that is the last
		// step added so far.
		this.AddDraftCardToLastStep("phalanx");
		this.AddDraftCardToLastStep("legion");
		this.AddDraftCardToLastStep("ballistas");
		this.AddDraftCardToLastStep("crusaders");
		this.AddDraftCardToLastStep("chariots");
		this.AddDraftCardToLastStep("spearmen");
		this.AddDraftCardToLastStep("theatre");

		this.AddTutorialStep("Attack","Cards with red numbers, called Attack  .a .  , score points by attempting to conquer distant cities for you.\n\nThe player with the most attack cards gets the most bonus points.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  true,true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ATTACK,0,Direction.UP);
		
		this.AddTutorialStep("Attack","These cards can also attack your opponent’s cards during WAR, which you’ll learn about in a separate tutorial.",Tutorial.TutorialTrigger.AFTER_PREVIOUS,  true,true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ATTACK,0,Direction.UP);
		
		// Each "Select a Card" step below repeats the same pattern: an interactive step, a
		// scripted opponent pick and arrows on all draw cards. The texts count down the remaining
		// purchases.
		this.AddTutorialStep("Select a Card","Now buy four more cards.\n\nTry to get as much culture and attack as you can without running out of gold.",Tutorial.TutorialTrigger.AFTER_PREVIOUS,  false, false);
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();
		this.GetLastStep().aiCardChoice = "theatre";
		this.AddTutorialStep("Select a Card","Three more cards to go.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  false, false);
		this.GetLastStep().aiCardChoice = "phalanx";
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();
		
		//TEST GOLD
		this.AddDraftCardToLastStep("theatre");
		// The third batch is queued on the "Three more cards to go" step.
		this.AddDraftCardToLastStep("joust");
		this.AddDraftCardToLastStep("spearmen");
		this.AddDraftCardToLastStep("gladiators");
		this.AddDraftCardToLastStep("valkyries");
		this.AddDraftCardToLastStep("templeofwisdom");
		this.AddDraftCardToLastStep("crossbows");
		this.AddDraftCardToLastStep("phalanx");

		this.AddTutorialStep("Select a Card","Two more cards to go.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  false, false); 
		this.GetLastStep().aiCardChoice = "templeofwisdom";
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();
		
		// This step sets both a first and a second scripted opponent choice, theatre and joust.
		this.AddTutorialStep("Waste","One more card to go.\n\nIf you run out of Gold, you can get 3 more by "+Tutorial.GetTapOrClickText (false, true)+" on a card you cannot afford.\n\nBut doing so wastes a turn.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  false, false); 
		this.GetLastStep().aiCardChoice = "theatre";
		this.GetLastStep().aiCardSecondChoice = "joust";
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();
		
		//Conquests
		this.AddTutorialStep("Conquests","The next phase is Conquests.\n\nAll your attack cards will now send out attacks to help you conquer cities.",Tutorial.TutorialTrigger.PRE_CONQUESTS,  true,true);	
		
		// Uses focus index 0 because the local player is the one described as winning this city.
		this.AddTutorialStep("Conquests","Since you have more attacks than the other player, you will conquer this city and earn the 6 point reward.",Tutorial.TutorialTrigger.PRE_CONQUEST_ANIMATION,  true,true);	
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CONQUEST_ATTACKS,0);
		
		//SCORING 1
		this._settingUpLocation = TutorialLocationEnum.MIDDLE_CENTER;
		// _settingUpLocation is assigned just before the steps it should apply to, and each value
		// stays until the next assignment.
		this.AddTutorialStep("Scoring","We will now skip to the Scoring phase, where you earn points from your culture cards.",Tutorial.TutorialTrigger.PRE_SCORING,  true, true);	
		
		// The "score" key replaces {result} with a win, loss or tie sentence built from both
		// players' points.
		this.AddTutorialStep("Result","{result}\n\nThis was a very simple version of the game.\n\nNow let's tackle some advanced concepts.",Tutorial.TutorialTrigger.POST_SCORING,  true,true);	
		this.GetLastStep().runtimeStepSetupKey = "score";

		//ALTERNATE CONQUEST SCENAIRO 
		
		this._settingUpLocation = TutorialLocationEnum.DISTRICT_2_RIGHT;
		// An empty, non-interactive step whose done trigger is IMMEDIATE. Its only job is to run
		// "reset1", which rebuilds the board for the three-city conquest demo.
		this.AddTutorialStep("","",Tutorial.TutorialTrigger.AFTER_PREVIOUS, false, false);	
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.IMMEDIATE;
		this.GetLastStep().runtimeStepPostSetupKey = "reset1";
		
		// The three steps keyed to PRE_CONQUEST_ANIMATION match, in order, the three conquest
		// cities that reset1 sets up. Their texts assume reset1's three player cards against two
		// opponent phalanxes.
		this.AddTutorialStep("Conquests","In a real game, there are always 3 cities that can be conquered.  Bigger cities reward more points.",Tutorial.TutorialTrigger.PRE_CONQUEST_ANIMATION,  true,true);	
		
		this.AddTutorialStep("Conquests","In this case, you have 3 attackers and your opponent only has two, so you conquer the first (and best) city with your strongest attacker.",Tutorial.TutorialTrigger.AFTER_PREVIOUS,true,true);	
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CONQUEST_ATTACKS,0);
		
		this.AddTutorialStep("Conquests","Now, you both have the same number of attackers, so the tie is broken by whoever has the highest value attacker.\n\n .a4.  is higher than  .a2.  , so you conquer the next city as well.",Tutorial.TutorialTrigger.PRE_CONQUEST_ANIMATION,  true,true);	
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CONQUEST_ATTACKS,0);
		
		this.AddTutorialStep("Conquests","Now, your opponent has more attackers, so he wins the last city even though your last attacker is a higher value.\n\nHaving more attackers is more important than having high value attackers.",Tutorial.TutorialTrigger.PRE_CONQUEST_ANIMATION,  true,true);	
		// Focus index 1 points at the opponent, who wins this last city.
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CONQUEST_ATTACKS,1);
		
		//RETURN TO BASIC SCENARIO	
		
		this._settingUpLocation = TutorialLocationEnum.DISTRICT_1_RIGHT;
		// Fires on POST_CONQUESTS after the demo. "reset2" clears the board again and starts a
		// fresh round with abilities shown.
		this.AddTutorialStep("Abilities","Now let's learn about the special abilities that make each card unique.",Tutorial.TutorialTrigger.POST_CONQUESTS, true,true);	

		this.GetLastStep().runtimeStepPostSetupKey = "reset2";

		// The fourth batch is queued on the Abilities intro step for the round that reset2 starts.
		this.AddDraftCardToLastStep("phalanx");
		this.AddDraftCardToLastStep("raiders");
		this.AddDraftCardToLastStep("arena");
		this.AddDraftCardToLastStep("weaponsmith");
		this.AddDraftCardToLastStep("angrymob");
		this.AddDraftCardToLastStep("spearmen"); 	
		this.AddDraftCardToLastStep("phalanx");
		this.AddDraftCardToLastStep("weaponsmith");
		
		// Adds four focus targets on index 0, one per direction, for the same abilities highlight.
		this.AddTutorialStep("Abilities","Most cards have special abilities that can help you win.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  true,true);	
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES,0,Direction.UP);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES,0,Direction.DOWN);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES,0,Direction.LEFT);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES,0,Direction.RIGHT);
		
		this.AddTutorialStep("Type","Notice that every card also has a Type, such as Infantry  .wI.  or Artistic  .wA.  .\n\nAbilities are often affected by the Types of cards you have.",Tutorial.TutorialTrigger.AFTER_PREVIOUS,  true,true);	
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE,0,Direction.UP);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE,0,Direction.DOWN);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE,0,Direction.LEFT);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE,0,Direction.RIGHT);
		
		this.AddTutorialStep("Abilities","Here is an example.\n\nThe Weaponsmith gives  .a3.  extra attack to a friendly Infantry  .wI.  or Mounted  .wM.  card.",Tutorial.TutorialTrigger.AFTER_PREVIOUS,  true,true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES,0,Direction.DOWN);
		
		
		// The opponent is scripted to take angrymob here and, one step later, arena with phalanx
		// as its second choice. The "ability" case reads these picks back.
		this.AddTutorialStep("Abilities","Hover the mouse over each ability to read more information about it. \n\nAs you choose your cards, try to take advantage of their abilities. \n\nBuy a card.",Tutorial.TutorialTrigger.AFTER_PREVIOUS,  false,false);
		this.GetLastStep().aiCardChoice = "angrymob";
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();

		this.AddTutorialStep("Abilities","Try to purchase cards that will trigger your abilities.\n\nBuy a card.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  false,false);
		this.GetLastStep().aiCardChoice = "arena";
		this.GetLastStep().aiCardSecondChoice = "phalanx";
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();

		this._settingUpLocation = TutorialLocationEnum.DISTRICT_2_RIGHT;
		// Opens on PRE_AI_ABILITY. The "ability" key fills {ability} based on which card the
		// opponent holds second.
		this.AddTutorialStep("Abilities","Your opponent managed to trigger an ability.{ability}",Tutorial.TutorialTrigger.PRE_AI_ABILITY,  true,true);	
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE,1,Direction.NONE,0);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES,1,Direction.NONE,1);
		this.GetLastStep().runtimeStepSetupKey = "ability";

		//DRAFT THE REST TO SHOW MORE COMPLEX INTERACTIONS
	
		this.AddDraftCardToLastStep("joust");
		// The fifth batch is queued on the opponent-ability step.
		this.AddDraftCardToLastStep("epicofgil");
		this.AddDraftCardToLastStep("gamblinghall");
		this.AddDraftCardToLastStep("meditationhall");
		this.AddDraftCardToLastStep("holyknights");
		this.AddDraftCardToLastStep("theoracle");
		this.AddDraftCardToLastStep("moneylender");
		this.AddDraftCardToLastStep("skirmisher");

		this.AddTutorialStep("Abilities","Keep trying to get as much culture and attack as you can.\n\nBuy a card.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  false,false);
		this.GetLastStep().aiCardChoice = "holyknights";
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();

		this._settingUpLocation = TutorialLocationEnum.DISTRICT_2_RIGHT;
		
		this.AddTutorialStep("Abilities","Buy three more cards.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  false,false);
		this.GetLastStep().aiCardChoice = "joust";
		this.GetLastStep().aiCardSecondChoice = "meditationhall";
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();

		// The sixth batch is queued on the "Buy three more cards" step.
		this.AddDraftCardToLastStep("zealots");
		this.AddDraftCardToLastStep("counterfeiter");
		this.AddDraftCardToLastStep("meditationhall");
		this.AddDraftCardToLastStep("holyknights");
		this.AddDraftCardToLastStep("gamblinghall");
		this.AddDraftCardToLastStep("angrymob");
		this.AddDraftCardToLastStep("arena");
		this.AddDraftCardToLastStep("meditationhall");

		this.AddTutorialStep("Abilities","Buy two more cards.  The Conquests phase is coming up soon.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  false,false);
		this.GetLastStep().aiCardChoice = "gamblinghall";
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();

		this.AddTutorialStep("Abilities","Buy one more card.",Tutorial.TutorialTrigger.READY_TO_DRAFT,  false,false);
		this.GetLastStep().aiCardChoice = "counterfeiter";
		this.GetLastStep().aiCardSecondChoice = "meditationhall";
		this.GetLastStep().doneTrigger = Tutorial.TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();

		this._settingUpLocation = TutorialLocationEnum.DRAWPOOL_MIDDLE;
		// Opens on PRE_RESTORATION and reuses the "score" key to fill {result} for the second
		// round.
		this.AddTutorialStep("End of Round","{result}\n\nA full game lasts 4 rounds." ,Tutorial.TutorialTrigger.PRE_RESTORATION,  true, true);	
		this.GetLastStep().runtimeStepSetupKey = "score";


		// These three steps follow the district discard and refill triggers in order. reset1 set
		// END_AFTER_REFILL_DISTRICT, which stays set.
		this.AddTutorialStep("City Cards","The cards you bought are still part of your city, and you will keep them for the whole game.",Tutorial.TutorialTrigger.POST_DISCARD_DISTRICT,  true, true);	
		this.AddTutorialStep("City Cards","In Rounds 2 and 3, you will start with four of your current city cards chosen at random, and then buy 4 new ones.",Tutorial.TutorialTrigger.PRE_REFILL_DISTRICT,  true, true);	
		this.AddTutorialStep("Final Round","But in the Final Round (round 4), you can choose any 8 of your cards.",Tutorial.TutorialTrigger.POST_REFILL_DISTRICT,  true, true);	

		this.AddTutorialStep("Continue","That covers the basics.  Play the next tutorial to learn about WAR!",Tutorial.TutorialTrigger.AFTER_PREVIOUS,  true, true);	
		// An empty final step whose "exitGame" key leaves the game once the closing text has been
		// shown.
		this.AddTutorialStep("","",Tutorial.TutorialTrigger.AFTER_PREVIOUS,  true, true);	
		this.GetLastStep().runtimeStepPostSetupKey = "exitGame";


	

	}

	static Dictionary<string,int> tn;

	/// <summary>
	/// Dispatches on the step's key, and a key with no case does nothing. The score and ability
	/// cases edit step.content in place, so each placeholder is replaced once; a repeat call finds
	/// nothing left to replace.
	/// </summary>
	public override void RuntimeStepSetup(TutorialStep step, string key, TutorialScreen screen) {
		string newContent = string.Empty;

		switch(key) {
			case "presetup":
			// Greys the background to 100,100,100 and hides both players and the turn text.
			// "setup" reverses each of these changes.
			GameEngine.instance.gameBG.color = new Color32(100, 100, 100, 255);
			GameEngine.instance.GetPlayerByLocation(0).gameObject.SetActive(false);
			GameEngine.instance.GetPlayerByLocation(1).gameObject.SetActive(false) ;
			GameEngine.instance.turnsText.gameObject.SetActive(false);

			break;
			case "setup":

			GameEngine.instance.gameBG.color = new Color32(255, 255, 255, 255);
			GameEngine.instance.GetPlayerByLocation(0).gameObject.SetActive(true);
			GameEngine.instance.GetPlayerByLocation(1).gameObject.SetActive(true) ;
			GameEngine.instance.turnsText.gameObject.SetActive(true);

			// The local player and the opponent get the rivals at positions 0 and 2, and RefreshUI
			// shows them.
			GameEngine.instance.netPlayer0.rivalID = GameData.instance.rivals[0].rivalID;
			GameEngine.instance.netPlayer1.rivalID = GameData.instance.rivals[2].rivalID;
			GameEngine.instance.netPlayer0.RefreshUI();
			GameEngine.instance.netPlayer1.RefreshUI();

			GameEngine.instance.GetPlayerByLocation(0).resourcePool.gameObject.SetActive(false);
			GameEngine.instance.GetPlayerByLocation(1).resourcePool.gameObject.SetActive(false);

			GameEngine.instance.GetPlayerByLocation(0).gold.gameObject.SetActive(false);
			GameEngine.instance.GetPlayerByLocation(1).gold.gameObject.SetActive(false);

			// One conquest city matches the first round's text about conquering "this city".
			// reset1 raises it to 3.
			GameEngine.instance.numConquestChests = 1;

			// Starts the round directly with a new root animation action.
			GameEngine.instance.StartRound(AnimationManager2.GetNewRootAction());
			break;
			case "gold":
			GameEngine.instance.GetPlayerByLocation(0).gold.gameObject.SetActive(true);
			GameEngine.instance.GetPlayerByLocation(1).gold.gameObject.SetActive(true);
			break;
			case "score":

				// The win text is the default, and the two checks below override it. Example: 8 to
				// 5 gives "won this round 8 to 5". For 4 to 7, the loss text puts {1vp} first and
				// reads "7 to 4". At 5 to 5 the tie text has no placeholders to fill.
				newContent = "Congratulations, you won this round {0vp} to {1vp}!";
				if(GameEngine.instance.netPlayer0.vp.amount < GameEngine.instance.netPlayer1.vp.amount){
					newContent = "Looks like your opponent won this round {1vp} to {0vp}, but that's okay.";
				}else if(GameEngine.instance.netPlayer0.vp.amount == GameEngine.instance.netPlayer1.vp.amount){
					newContent = "Looks like a tie score so far!";
				}

				// Adding "" turns each point amount into a string for Replace.
				newContent = newContent.Replace("{0vp}",GameEngine.instance.netPlayer0.vp.amount+"");
				newContent = newContent.Replace("{1vp}",GameEngine.instance.netPlayer1.vp.amount+"");

				step.content = step.content.Replace("{result}",newContent);
				break;

			case "reset1": //RESET TO CONQUEST SCENARIO
				// Every player goes back to 0 points and 20 gold, matching the gold the tutorial
				// text quotes. Districts and selections are cleared before the demo cards are
				// placed.
				foreach(Player p in GameEngine.instance.orderedPlayers){
					p.vp.counter.Set(0);
					p.gold.counter.Set(20);
					p.district.Restart();
					p.ResetSelection();

				}
				// currentRound is set before the cards are created because each card records it in
				// roundsPlaced.
				GameEngine.instance.currentRound = 0;
				GameEngine.instance.turnsTaken = 0;
				GameEngine.instance.RefreshUI();
				GameEngine.instance.numConquestChests = 3;

				// From here on, END_AFTER_SCORING is off while END_AFTER_CONQUESTS and
				// END_AFTER_REFILL_DISTRICT are on. These settings stay until reset2 and the
				// "ability" case change them.
				flags[Tutorial.TutorialFlag.HIDE_ECONOMY] = true;
				flags[Tutorial.TutorialFlag.HIDE_WAR] = true;
				flags[Tutorial.TutorialFlag.HIDE_SKILLS] = true;
				flags[Tutorial.TutorialFlag.END_AFTER_CONQUESTS] = true;
				flags[Tutorial.TutorialFlag.END_AFTER_REFILL_DISTRICT] = true;
				flags[Tutorial.TutorialFlag.NO_START_ROUND] = true;
				flags[Tutorial.TutorialFlag.END_AFTER_SCORING] = false;
				
				GameEngine.instance.GetPlayerByLocation(0).resourcePool.gameObject.SetActive(false);
				GameEngine.instance.GetPlayerByLocation(1).resourcePool.gameObject.SetActive(false);
				// Gives the local player three attack cards and the opponent two phalanxes. This 3
				// against 2 setup is what the conquest texts describe.
				string[] playerCards = new string[]{"pikemen","ballistas","mountedguard"};
				for(int i = 0; i < playerCards.Length; i++){
					Card card = GameData.instance.CreateCard(playerCards[i]);
					// SetParent with false keeps the card's local transform under the district
					// rather than its world position.
					card.transform.SetParent(GameEngine.instance.netPlayer0.district.transform,false);
					card.placed = true;
					card.roundsPlaced.Add(GameEngine.instance.currentRound);
					card.SetPlayer(GameEngine.instance.netPlayer0);
					card.originalOwner = GameEngine.instance.netPlayer0;
					card.RefreshUI();
				}
				playerCards = new string[]{"phalanx","phalanx"};
				for(int i = 0; i < playerCards.Length; i++){
					Card card = GameData.instance.CreateCard(playerCards[i]);
					card.transform.SetParent(GameEngine.instance.netPlayer1.district.transform,false);
					card.placed = true;
					card.roundsPlaced.Add(GameEngine.instance.currentRound);
					card.SetPlayer(GameEngine.instance.netPlayer1);
					card.originalOwner = GameEngine.instance.netPlayer1;
					card.RefreshUI();
				}
				// Positions are updated once, after every card is in both districts.
				GameEngine.instance.netPlayer0.district.UpdateCardPositions();
				GameEngine.instance.netPlayer1.district.UpdateCardPositions();


				// Runs conquests at once on the planted cards, with no draft, so the
				// PRE_CONQUEST_ANIMATION steps come next.
				GameEngine.instance.HandleConquests(AnimationManager2.GetNewRootAction());

			break;
			// Repeats reset1's player reset but places no cards, and shows skills for the
			// abilities part.
			case "reset2":
				foreach(Player p in GameEngine.instance.orderedPlayers){
					p.vp.counter.Set(0);
					p.gold.counter.Set(20);
					p.district.Restart();
					p.ResetSelection();
				}
				
				flags[Tutorial.TutorialFlag.HIDE_SKILLS] = false;
				
				GameEngine.instance.currentRound = -1;
				GameEngine.instance.turnsTaken = 0;
				GameEngine.instance.ShowDrawPool();
				GameEngine.instance.ShowOrHideDrawAreaMask(false);
				// Shows the draw pool, unmasks the draw area and starts a new round for the
				// abilities part.
				GameEngine.instance.StartRound(AnimationManager2.GetNewRootAction(),true,true);
			break;

			case "ability":
				flags[Tutorial.TutorialFlag.END_AFTER_CONQUESTS] = false;

				// Reads the opponent's second district card and needs at least two there. With the
				// scripted picks of angrymob then arena, it is arena and the Arena text is used.
				// If phalanx was taken instead, the Angry Mob text is used.
				if(GameEngine.instance.GetRemotePlayer().district.GetCards()[1].cardID=="arena"){
					step.content = step.content.Replace("{ability}","\n\nThe Arena gives the Angry Mob  .c2.  bonus Culture.");
				}else{
					step.content = step.content.Replace("{ability}","\n\nThe Angry Mob allows the Phalanx to have  .a2.  bonus Attack.");
				}

				Debug.Log(step.content);
			break;


			// Toggles the reference sheet and removes the current tutorial screen.
			case "showRules":
				DialogManager.instance.ToggleReferenceSheet();
				screen.RemoveScreen();
				break;
			case "exitGame":
				GameEngine.instance.LeaveGame();
				break;
		}
	}
}
