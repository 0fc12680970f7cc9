/*
 * Builds the first introductory tutorial as a sequence of steps and changes the game scene as
 * certain steps run. Setup sets the flags that hide economy, war and skills, then appends steps in
 * order, each with the trigger that shows it, any highlighted target, the cards on offer and the
 * card the opponent takes. Some steps carry string keys that match the cases in RuntimeStepSetup.
 * Those cases dim and restore the board, start the round, reveal gold, write the final score into
 * the last message and leave the game. GetLastStep is used right after each AddTutorialStep, so it
 * always edits the step just added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
public class TutorialBasics : Tutorial
{
	private static Dictionary<string, int> tl;

	/// <summary>
	/// Only the name, id, metrics step offset and six-cards-per-district flag are set here; the
	/// flags that shape play are set in Setup.
	/// </summary>
	public TutorialBasics()
	{
		this.name = "Basics I";
		this.id = "basics";


		this.stepNumberOffsetForMetrics = 18000;
		this.flags[TutorialFlag.SIX_CARDS_PER_DISTRICT] = true;
	}
 
	public override void Setup()
	{
		
		// A new list means calling Setup again rebuilds the steps rather than appending a second
		// copy.
		this.tutorialData = new List<TutorialData>();
		this.flags[TutorialFlag.HIDE_ECONOMY] = true;
		this.flags[TutorialFlag.HIDE_WAR] = true;
		this.flags[TutorialFlag.HIDE_SKILLS] = true;
		this.flags[TutorialFlag.END_AFTER_SCORING] = true;
		this.flags[TutorialFlag.NO_START_ROUND] = true;
		// This location changes between AddTutorialStep calls, so each block of steps is added
		// while a different location is current.
		this._settingUpLocation = TutorialLocationEnum.MIDDLE_CENTER;
		
		this.AddTutorialStep("Overview", "Age of Rivals is a competitive strategy game that takes about 15 minutes to play.", TutorialTrigger.PRE_FIRST_ROUND, true, true);
		// The "presetup" key matches the RuntimeStepSetup case that greys the background and hides
		// both players before any game UI is explained.
		this.GetLastStep().runtimeStepPostSetupKey = "presetup";
		this.AddTutorialStep("Overview", "You are one of two rulers competing to build the greatest ancient city, but only one of you will be victorious.  Good luck!", TutorialTrigger.AFTER_PREVIOUS, true, true);

		this._settingUpLocation = TutorialLocationEnum.DISTRICT_1_RIGHT;
		this.AddTutorialStep("Basics", "First, let's learn the basics with a simple version of the game.", TutorialTrigger.AFTER_PREVIOUS, true, true);
		// The "setup" key restores the board, hides gold and starts the round, so the cards
		// offered later exist.
		this.GetLastStep().runtimeStepPostSetupKey = "setup";


		this.AddTutorialStep("Goal", "The goal of Age of Rivals is to have the most points after 4 rounds.\n\nFind your points  .v0.  highlighted in the upper left of the screen.", TutorialTrigger.AFTER_PREVIOUS, true, true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.VP, 0, Direction.NONE);

		this.AddTutorialStep("Points", "You get points based on what you build for your city each round.", TutorialTrigger.AFTER_PREVIOUS, true, true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.VP, 0, Direction.NONE);



		// These eight cards are attached before the "Cards" step is added, so they go onto the
		// "Points" step, which is still the last one.
		this.AddDraftCardToLastStep("theatre");
		this.AddDraftCardToLastStep("theatre");
		this.AddDraftCardToLastStep("templeofwisdom");
		this.AddDraftCardToLastStep("joust");
		this.AddDraftCardToLastStep("arena");
		this.AddDraftCardToLastStep("joust");
		this.AddDraftCardToLastStep("arena");
		this.AddDraftCardToLastStep("templeofwisdom");
		this.AddTutorialStep("Cards", "Cards represent the things you can build.\n\nHere you have 4 possible choices.", TutorialTrigger.READY_TO_DRAFT, true, true);

		this.AddTutorialStep("Culture", "Cards with purple numbers, called Culture  .c .  , will give you that many points at the end of the round.\n\nThis Theatre is worth 2 points because it has 2 Culture.", TutorialTrigger.AFTER_PREVIOUS, true, true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CULTURE, 0, Direction.UP);

		this.AddTutorialStep("Cost", "But cards also have a cost, shown in the middle of the card.  The Theatre costs \n1 Gold  .g1.  .", TutorialTrigger.AFTER_PREVIOUS, true, true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_GOLD_COST, 0, Direction.UP);

		this.AddTutorialStep("Gold", "You start the game with  .g20.  , shown here in the upper left.\n\nBe careful not to run out of gold.", TutorialTrigger.AFTER_PREVIOUS, true, true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.GOLD, 0, Direction.NONE);
		this.GetLastStep().runtimeStepSetupKey = "gold";


		// The two false arguments and the ANY_CARD_DRAFTED done trigger make this step wait for
		// the player's pick rather than a tap to continue; aiCardChoice names the opponent's pick.
		this.AddTutorialStep("Select a Card", "Choose one of these 4 cards to buy first.\n\nTap on a card.", TutorialTrigger.AFTER_PREVIOUS, false, false);
		this.GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();
		this.GetLastStep().aiCardChoice = "arena";

		// This step again ends only when the player drafts, and the opponent takes "theatre" this
		// time.
		this.AddTutorialStep("Swap Choices", "Now you get to buy one of the cards your opponent didn’t choose.  Make another choice.", TutorialTrigger.READY_TO_DRAFT, false, false);
		this.GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		this.GetLastStep().aiCardChoice = "theatre";
		this.ArrowAllDrawCards();



		// This second batch of eight attaches to the "Swap Choices" step, the last one at this
		// point.
		this.AddDraftCardToLastStep("phalanx");
		this.AddDraftCardToLastStep("phalanx");
		this.AddDraftCardToLastStep("legion");
		this.AddDraftCardToLastStep("ballistas");
		this.AddDraftCardToLastStep("crusaders");
		this.AddDraftCardToLastStep("chariots");
		this.AddDraftCardToLastStep("spearmen");
		this.AddDraftCardToLastStep("theatre");
		this.AddTutorialStep("Attack", "Cards with red numbers, called Attack  .a .  , can do two things.  First, they can attack your opponent’s cards during War, which we’ll learn about later.", TutorialTrigger.READY_TO_DRAFT, true, true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ATTACK, 0, Direction.UP);
		this.AddTutorialStep("Attack", "Second, they can conquer distant cities to earn bonus points for you.\n\nThe player with the most attack cards gets the most bonus points.", TutorialTrigger.AFTER_PREVIOUS, true, true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ATTACK, 0, Direction.UP);

		this.AddTutorialStep("Select a Card", "Now buy four more cards.\n\nTry to get as much culture and attack as you can without running out of gold.", TutorialTrigger.AFTER_PREVIOUS, false, false);
		this.GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();
		this.GetLastStep().aiCardChoice = "theatre";

		this.AddTutorialStep("Select a Card", "Three more cards to go.", TutorialTrigger.READY_TO_DRAFT, false, false);
		this.GetLastStep().aiCardChoice = "phalanx";
		this.GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();



		// The third batch attaches to the "Three more cards to go." step added just above.
		this.AddDraftCardToLastStep("theatre");
		this.AddDraftCardToLastStep("joust");
		this.AddDraftCardToLastStep("spearmen");
		this.AddDraftCardToLastStep("gladiators");
		this.AddDraftCardToLastStep("valkyries");
		this.AddDraftCardToLastStep("templeofwisdom");
		this.AddDraftCardToLastStep("crossbows");
		this.AddDraftCardToLastStep("phalanx");
		this.AddTutorialStep("Waste", "Two more cards to go.\n\nIf you run out of Gold, you can get 3 more by tapping on a card you cannot afford.\n\nBut doing so wastes a turn.", TutorialTrigger.READY_TO_DRAFT, false, false);
		this.GetLastStep().aiCardChoice = "templeofwisdom";
		this.GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();

		this.AddTutorialStep("Waste", "One more card to go.\n\nIf you run out of Gold, you can get 3 more by tapping on a card you cannot afford.\n\nBut doing so wastes a turn.", TutorialTrigger.READY_TO_DRAFT, false, false);
		this.GetLastStep().aiCardChoice = "theatre";
		// aiCardSecondChoice gives the opponent a second named card as well as "theatre" for this
		// last draft.
		this.GetLastStep().aiCardSecondChoice = "joust";
		this.GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		this.ArrowAllDrawCards();


		this.AddTutorialStep("Conquests", "After buying all your cards, the next phase is Conquests.\n\nAll your attack cards will now send out attacks to help you conquer cities.", TutorialTrigger.PRE_CONQUESTS, true, true);
		// The text promises a 6 point reward, so it depends on the conquest set up with a single
		// chest in RuntimeStepSetup.
		this.AddTutorialStep("Conquests", "Since you have more attacks than the other player, you will conquer this city and earn the 6 point reward.", TutorialTrigger.PRE_CONQUEST_ANIMATION, true, true);
		this.GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CONQUEST_ATTACKS, 0, Direction.NONE);
		this._settingUpLocation = TutorialLocationEnum.MIDDLE_CENTER;
		this.AddTutorialStep("Conquests", "That was a very simple example, but you'll learn more about conquests later.\n\nThe last phase to learn about here is Scoring.", TutorialTrigger.POST_CONQUESTS, true, true);
		this.AddTutorialStep("Scoring", "Now you earn points from your culture cards. Each culture is worth 1 point.", TutorialTrigger.PRE_SCORING, true, true);
		// "{result}" is replaced at runtime by the "score" case with the actual points.
		this.AddTutorialStep("Result", "{result}\n\nThis was a very simple version of the game.\n\nPlay the remaining tutorials to learn about special abilities, war, and more.", TutorialTrigger.POST_SCORING, true, true);
		this.GetLastStep().runtimeStepSetupKey = "score";
		// An empty step exists only to carry the "exitGame" key, which leaves the game after the
		// result message.
		this.AddTutorialStep(string.Empty, string.Empty, TutorialTrigger.AFTER_PREVIOUS, true, true);
		this.GetLastStep().runtimeStepPostSetupKey = "exitGame";
	}

	/// <summary>
	/// Called with the key attached to a step; unknown keys match no case and do nothing.
	/// </summary>
	public override void RuntimeStepSetup(TutorialStep step, string key, TutorialScreen screen)
	{
		switch (key)
		{
		case "presetup":
			// Greys the background and hides both players and the turn text during the opening
			// overview; "setup" undoes each of these.
			GameEngine.instance.gameBG.color = new Color32(100, 100, 100, 255);
			GameEngine.instance.GetPlayerByLocation(0).gameObject.SetActive(false);
			GameEngine.instance.GetPlayerByLocation(1).gameObject.SetActive(false);
			GameEngine.instance.turnsText.gameObject.SetActive(false);
			break;
		case "setup":
			GameEngine.instance.gameBG.color = new Color32(255, 255, 255, 255);
			GameEngine.instance.GetPlayerByLocation(0).gameObject.SetActive(true);
			GameEngine.instance.GetPlayerByLocation(1).gameObject.SetActive(true);
			GameEngine.instance.turnsText.gameObject.SetActive(true);
			// The player and the opponent take the rivals at index 0 and 2; RefreshUI is called so
			// the new rivals show.
			GameEngine.instance.netPlayer0.rivalID = GameData.instance.rivals[0].rivalID;
			GameEngine.instance.netPlayer1.rivalID = GameData.instance.rivals[2].rivalID;
			GameEngine.instance.netPlayer0.RefreshUI();
			GameEngine.instance.netPlayer1.RefreshUI();
			// Resource pools stay hidden for the whole tutorial, and gold stays hidden until the
			// "gold" step reveals it.
			GameEngine.instance.GetPlayerByLocation(0).resourcePool.gameObject.SetActive(false);
			GameEngine.instance.GetPlayerByLocation(1).resourcePool.gameObject.SetActive(false);
			GameEngine.instance.GetPlayerByLocation(0).gold.gameObject.SetActive(false);
			GameEngine.instance.GetPlayerByLocation(1).gold.gameObject.SetActive(false);
			// One conquest chest gives the single city described in the Conquests steps. The round
			// is started here, and Setup sets NO_START_ROUND.
			GameEngine.instance.numConquestChests = 1;
			GameEngine.instance.StartRound(AnimationManager2.GetNewRootAction(), true, false);

			break;
		case "gold":
			// Shows both gold displays at the step that first explains gold.
			GameEngine.instance.GetPlayerByLocation(0).gold.gameObject.SetActive(true);
			GameEngine.instance.GetPlayerByLocation(1).gold.gameObject.SetActive(true);
			break;
		case "score":
			// The winning message is the default and is kept when player 0 has more points or, as
			// the else-if shows, exactly when neither other branch matches. For 10 to 6 it reads
			// "you won the first round 10 to 6!".
			string result = "Congratulations, you won the first round {0vp} to {1vp}!";
			if (GameEngine.instance.netPlayer0.vp.amount < GameEngine.instance.netPlayer1.vp.amount)
			{
				// The placeholders are swapped so the higher score comes first: for 4 to 9 the
				// text reads "won the first round 9 to 4".
				result = "Looks like your opponent won the first round {1vp} to {0vp}, but that's okay.";
			}
			else if (GameEngine.instance.netPlayer0.vp.amount == GameEngine.instance.netPlayer1.vp.amount)
			{
				// The tie text has no placeholders, so the two Replace calls below leave it
				// unchanged.
				result = "Looks like a tie score so far!";
			}
			result = result.Replace("{0vp}", GameEngine.instance.netPlayer0.vp.amount + "");
			result = result.Replace("{1vp}", GameEngine.instance.netPlayer1.vp.amount + "");
			// This edits step.content in place, so once it has run the "{result}" placeholder is
			// gone from this step's content.
			step.content = step.content.Replace("{result}", result);
			break;
		case "exitGame":
			// Reached through the final empty step, so the player leaves as soon as the result
			// message is done.
			GameEngine.instance.LeaveGame();
			break;
		}
	}
}
