/*
 * Scripts the war tutorial. Setup queues steps tied to combat-phase triggers: combat, damage
 * assignment, scoring, ruination and restoration. RuntimeStepSetup builds the board and adjusts
 * each step as it appears. The 'setup' key runs after the first step; it hides both resource
 * pools, assigns rivals, places six prebuilt cards in each player's district and starts combat
 * directly. The later keys trim the combat reference sheet, put the current damage value into the
 * prompt text and point focus targets at cards flagged during resolution. The 'exitGame' key
 * leaves the game.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Security.Cryptography;

using DG.Tweening;

using OC.MH;

public class TutorialWar : Tutorial{
	

	public TutorialWar(){
		name = "War";
		id = "war";

		stepNumberOffsetForMetrics = 16000;

		// Six cards per district matches the six cards each side receives in 'setup' and the six
		// DURABILITY targets below.
		flags[TutorialFlag.SIX_CARDS_PER_DISTRICT] = true;
	}


	public override void Setup(){
		

		tutorialData = new List<TutorialData>();

		// Unlike the constructor's flag, these flags are only set when Setup runs.
		flags[TutorialFlag.HIDE_ECONOMY] = true;
		flags[TutorialFlag.NO_START_ROUND] = true;
		flags[TutorialFlag.END_AFTER_RESTORATION] = true;

		_settingUpLocation = TutorialLocationEnum.DRAWPOOL_2;


		AddTutorialStep("War","Let’s learn about War.\n\nThe War phase happens in every round, after the Conquer phase.\n\nDuring War, each side tries to knock out the other side's cards.",TutorialTrigger.PRE_FIRST_ROUND,true,true);
		GetLastStep().runtimeStepPostSetupKey = "setup";




		// This step waits for the PRE_COMBAT trigger instead of following the first step directly.
		AddTutorialStep("War","First, both sides send their attacks over as Damage.",TutorialTrigger.PRE_COMBAT,true,true);

		AddTutorialStep("Armor","This number .d . , called Armor, represents how much Damage a card can absorb before it gets Knocked Out.",TutorialTrigger.PRE_SACRIFICE,true,true);
		// There are six targets, with a last argument from 0 to 5, one for each card in a six-card
		// district.
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.DURABILITY,0,Direction.NONE,0);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.DURABILITY,0,Direction.NONE,1);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.DURABILITY,0,Direction.NONE,2);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.DURABILITY,0,Direction.NONE,3);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.DURABILITY,0,Direction.NONE,4);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.DURABILITY,0,Direction.NONE,5);

		AddTutorialStep("Assign Damage","You must decide which of your cards will get hit by all this Damage that your opponent sent at you.\n\nAny card hit by Damage  .a .  will lose that much Armor  .d .  .",TutorialTrigger.AFTER_PREVIOUS,true,true);
		AddTutorialStep("Assign Damage","If a card still has Armor left, it survives.  Although now it has less Armor for future rounds.",TutorialTrigger.AFTER_PREVIOUS,true,true);
		// These four steps focus REFERENCE_CHILD indices 1, 2, 2 and 3. Each index is a child that
		// the step's combat key leaves active.
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.REFERENCE_CHILD,0,Direction.NONE,-1,1);
		GetLastStep().showPrefab = ReferenceSheet2.instance.combatReference;
		GetLastStep().prefabLocation = TutorialLocationEnum.MIDDLE_RIGHT;
		// The 'combat1' key hides children 2 and 3 of the reference prefab, 'combat2' hides only
		// child 3, and 'combat3' hides none.
		GetLastStep().runtimeStepPostSetupKey = "combat1";
		
		AddTutorialStep("Damage","If a card loses all its Armor, it will get Knocked Out.\n\nKnocked Out cards can't do anything and do NOT score any points.",TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.REFERENCE_CHILD,0,Direction.NONE,-1,2);
		GetLastStep().showPrefab = ReferenceSheet2.instance.combatReference;
		GetLastStep().prefabLocation = TutorialLocationEnum.MIDDLE_RIGHT;
		GetLastStep().runtimeStepPostSetupKey = "combat2";
		
		AddTutorialStep("Damage","Excess Damage left over after knocking out a card usually just goes away.\n\nIt's a good idea to put big attacks on smaller armor cards so you can ignore the excess damage.",TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.REFERENCE_CHILD,0,Direction.NONE,-1,2);
		GetLastStep().showPrefab = ReferenceSheet2.instance.combatReference;
		GetLastStep().prefabLocation = TutorialLocationEnum.MIDDLE_RIGHT;
		GetLastStep().runtimeStepPostSetupKey = "combat2";

		AddTutorialStep("Damage","BUT this doesn't work if the Armor is less than half the Damage.  In that case half the Damage will split off and still need to be assigned somewhere.",TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.REFERENCE_CHILD,0,Direction.NONE,-1,3);
		GetLastStep().showPrefab = ReferenceSheet2.instance.combatReference;
		GetLastStep().prefabLocation = TutorialLocationEnum.MIDDLE_RIGHT;
		GetLastStep().runtimeStepPostSetupKey = "combat3";




		// Both flags are false and doneTrigger is DAMAGE_ASSIGNED, so this step stays until damage
		// is placed. The 'damage' key fills in {damage}.
		AddTutorialStep("Assign Damage","Try to keep all your Culture  .c .  cards alive so they can score points.\n\n"+Tutorial.GetTapOrClickText(true)+" on a card to place \nthe  {damage}",TutorialTrigger.AFTER_PREVIOUS,false,false);
		GetLastStep().doneTrigger = TutorialTrigger.DAMAGE_ASSIGNED;
		GetLastStep().runtimeStepSetupKey = "damage";
		ArrowAllDistrictCards();
		// This StartBuildingGroup call and the FinishBuildingGroup call after the Scoring step
		// bracket the steps added between them.
		StartBuildingGroup();


		// The next two steps both set doNotRemove. They fire on DAMAGE_TO_ASSIGN and DAMAGE_SPLIT,
		// and each ends on DAMAGE_ASSIGNED.
		AddTutorialStep("Assign Damage",Tutorial.GetTapOrClickText(true)+" on a card to place \nthe  {damage}",TutorialTrigger.DAMAGE_TO_ASSIGN,false,false);
		GetLastStep().doneTrigger = TutorialTrigger.DAMAGE_ASSIGNED;
		GetLastStep().doNotRemove = true;
		GetLastStep().runtimeStepSetupKey = "damage";
		ArrowAllDistrictCards();

		AddTutorialStep("Split Damage","The Damage split in half because it was assigned to a card with less than half as much Armor. But sometimes that's the best choice.\n\n"+Tutorial.GetTapOrClickText(true)+" on a card to place \nthe  {damage}",TutorialTrigger.DAMAGE_SPLIT,false,false);
		GetLastStep().doneTrigger = TutorialTrigger.DAMAGE_ASSIGNED;
		GetLastStep().doNotRemove = true;
		GetLastStep().runtimeStepSetupKey = "damage";
		ArrowAllDistrictCards();




		AddTutorialStep("Scoring","Only surviving cards can score points.",TutorialTrigger.PRE_SCORING,true,true);
		FinishBuildingGroup();





		// The 'ruination' key adds a focus target for each district card that is flagged
		// discardedPreResolution when this step runs.
		AddTutorialStep("Ruination","This is the sad part.  At the end of the round, ONE of your Knocked Out cards (chosen randomly) gets permanently Ruined.  It will lose its abilities and most of its stats.",TutorialTrigger.PRE_RUINATION,true,true);
		GetLastStep().runtimeStepSetupKey = "ruination";

		AddTutorialStep("Restoration","The rest of your Knocked Out cards get restored, but with one less Armor  .d .  , and without any bonuses they may have gained.",TutorialTrigger.PRE_RESTORATION,true,true);

		AddTutorialStep("Permanent Damage","Cards that were not Knocked Out stay damaged.  They do not automatically heal.",TutorialTrigger.POST_RESTORATION,true,true);


		AddTutorialStep("Sacrificing","Remember that anytime a card gets Knocked Out, there is a risk it will get permanently Ruined.",TutorialTrigger.AFTER_PREVIOUS,true,true);


		AddTutorialStep("Continue","Play the last tutorial to learn about resources, income and taxes.",TutorialTrigger.AFTER_PREVIOUS,true,true);

		// This step has no text and only triggers 'exitGame'.
		AddTutorialStep(string.Empty,string.Empty,TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().runtimeStepPostSetupKey = "exitGame";

	}


	/// <summary>
	/// Keys the switch does not list fall through and leave the step unchanged.
	/// </summary>
	public override void RuntimeStepSetup(TutorialStep step, string key, TutorialScreen screen){

		switch(key){
		case "setup":
			// Both resource pools are hidden here, alongside the HIDE_ECONOMY flag set in Setup.
			GameEngine.instance.GetPlayerByLocation(0).resourcePool.gameObject.SetActive(false);
			GameEngine.instance.GetPlayerByLocation(1).resourcePool.gameObject.SetActive(false);


			// Uses fixed rivals entries 2 and 11, then refreshes both players so the UI shows
			// them.
			GameEngine.instance.netPlayer0.rivalID = GameData.instance.rivals[2].rivalID;
			GameEngine.instance.netPlayer1.rivalID = GameData.instance.rivals[11].rivalID;
			GameEngine.instance.netPlayer0.RefreshUI();
			GameEngine.instance.netPlayer1.RefreshUI();


			string[] cardIDs;

			// Each id creates its own card, so the repeated 'theatre' in the second list gives two
			// separate cards.
			cardIDs = new string[]{"stonewall","holyknights","leviathans","warriorpoets","theatre","grandcauseway"};
			for(int i=0; i<cardIDs.Length; i++){
				Card card = GameData.instance.CreateCard(cardIDs[i]);
				// Passing false keeps the card's local position, rotation and scale when
				// reparenting, instead of preserving its world placement. UpdateCardPositions lays
				// the cards out afterwards.
				card.transform.SetParent( GameEngine.instance.netPlayer0.district.transform,false);
				// Marks the card as placed in the current round and owned by player 0 before
				// RefreshUI redraws it.
				card.placed = true;
				card.roundsPlaced.Add(GameEngine.instance.currentRound);
                card.SetPlayer(GameEngine.instance.netPlayer0);
				card.originalOwner = GameEngine.instance.netPlayer0;
				card.RefreshUI();
            }

			cardIDs = new string[]{"warelephants","phalanx","holyknights","theatre","theatre","grandcauseway"};
			for(int i=0; i<cardIDs.Length; i++){
				Card card = GameData.instance.CreateCard(cardIDs[i]);
				card.transform.SetParent( GameEngine.instance.netPlayer1.district.transform,false);
				card.placed = true;
				card.roundsPlaced.Add(GameEngine.instance.currentRound);
				card.SetPlayer(GameEngine.instance.netPlayer1);
				card.originalOwner = GameEngine.instance.netPlayer1;
				card.RefreshUI();
            }


			// This runs once, after all six cards exist, so the layout covers the whole district.
			GameEngine.instance.netPlayer0.district.UpdateCardPositions();
			GameEngine.instance.netPlayer1.district.UpdateCardPositions();


			GameEngine.instance.ShowOrHideDrawAreaMask(true,false);

			// Starts combat straight away, using a new root animation action.
			GameEngine.instance.StartCombat(AnimationManager2.GetNewRootAction());
            break;
		case "combat1":
			// Hides children 2 and 3 of the step's extra prefab, which leaves child 1, the focused
			// child, visible.
			screen.extraPrefab.transform.GetChild(2).gameObject.SetActive(false);
			screen.extraPrefab.transform.GetChild(3).gameObject.SetActive(false);
			break;
		case "combat2":
			screen.extraPrefab.transform.GetChild(3).gameObject.SetActive(false);
			break;
		// Nothing is hidden here, so child 3, which this step focuses, stays visible.
		case "combat3":
			break;
		case "damage":
			// Reads the local player's current damage value. When it is zero or less, the content
			// is left as it was.
			int damage = GameEngine.instance.GetLocalPlayer().GetCurrentDamageValue();
			if(damage > 0){
				// Starts from originalContent, so the placeholder is present on every run. A value
				// of 7 gives the token ".a7.".
				step.content = step.originalContent.Replace("{damage}",".a"+damage+".");
            }
			break;
		case "ruination":
			foreach( Card card in GameEngine.instance.GetAllDistrictCards()){
				if(card.discardedPreResolution){
					// The target uses the owner's board location and the card's sibling index in
					// its district. Targets are appended, and nothing here clears the ones added
					// earlier.
					step.AddFocusTarget(TutorialFocusTargetEnum.CARD,GameEngine.instance.GetPlayerLocation(card.GetCurrentPlayer()),Direction.NONE,card.transform.GetSiblingIndex());
				}
			}
			break;
		case "exitGame":
			GameEngine.instance.LeaveGame();
			break;
		}

	}


}
