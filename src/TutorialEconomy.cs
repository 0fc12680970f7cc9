/*
 * Scripts the economy tutorial. Setup builds an ordered list of steps that explain income,
 * discount resources and the gold tax. RuntimeStepSetup then fills in details for each step once
 * the game state exists. Steps call back into RuntimeStepSetup through string keys stored in
 * runtimeStepSetupKey or runtimeStepPostSetupKey, and the switch there must handle each key that
 * is used. The discount steps read the local player's resource pool and draw pool, so they depend
 * on the drafting step that comes before them. A final empty step carries the key that leaves the
 * game.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Security.Cryptography;

using DG.Tweening;

using OC.MH;

public class TutorialEconomy : Tutorial{
	

	public TutorialEconomy(){
		name = "Economy";
		id = "economy";

		// Each tutorial gets its own value here (Economy 15000, War 16000, Overview 19000).
		stepNumberOffsetForMetrics = 15000;

		// Because it is set in the constructor, this flag is in place as soon as the object
		// exists, unlike flags that are assigned inside Setup.
		flags[TutorialFlag.SIX_CARDS_PER_DISTRICT] = true;
	}


	public override void Setup(){
		
		// Setup starts from a new list instead of adding to whatever an earlier call left behind.
		tutorialData = new List<TutorialData>();


		_settingUpLocation = TutorialLocationEnum.DISTRICT_1_RIGHT;


		// Each GetLastStep() call that follows edits the step added most recently, so these
		// configuration lines must stay directly after the AddTutorialStep they belong to.
		AddTutorialStep("Economy","Let’s learn about Gold and how to get more of it.",TutorialTrigger.PRE_FIRST_ROUND,true,true);
		// The 'setup' key runs RuntimeStepSetup, which assigns the two rivals.
		GetLastStep().runtimeStepPostSetupKey = "setup";
		// Eight card ids are attached to this first step. 'westerntrade', which a later step names
		// as aiCardChoice, is one of them.
		AddDraftCardToLastStep("gems");
		AddDraftCardToLastStep("wood");
		AddDraftCardToLastStep("stone");
		AddDraftCardToLastStep("crafts");
		AddDraftCardToLastStep("theatre");
		AddDraftCardToLastStep("stonewall");
		AddDraftCardToLastStep("horses");
		AddDraftCardToLastStep("westerntrade");

		AddTutorialStep("Income","This is your income, which is how much extra gold you will get each round. So it's okay to spend all your gold because you'll get 8 more for the next round.",TutorialTrigger.READY_TO_DRAFT,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.INCOME,0);

		AddTutorialStep("Discounts","These are discount resources. If you have them, you don't have to pay full price for cards.",TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS,0,Direction.LEFT);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS,0,Direction.RIGHT);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS,0,Direction.UP);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS,0,Direction.DOWN);

		AddTutorialStep("Resources","You can get resources and extra income by buying one of these Economic  .wG.  cards.",TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.GENERATOR_STATS,0,Direction.UP);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.GENERATOR_STATS,0,Direction.RIGHT,-1,1);


		// Unlike the explanatory steps, this one passes false for both flags and only completes on
		// ANY_CARD_DRAFTED.
		AddTutorialStep("Economy",Tutorial.GetTapOrClickText(true)+" on the card you want to buy.  All the resources are useful, so pick any of them.",TutorialTrigger.AFTER_PREVIOUS,false,false);
		GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		GetLastStep().aiCardChoice = "westerntrade";
		ArrowAllDrawCards();
				

		// The placeholders in braces are replaced under the 'discount1' key. That code overwrites
		// focusTargets[0], so the CARD_DISCOUNTS target must stay first.
		AddTutorialStep("Discount","Look at the {cardName} card.  It has a {resourceName}  {resource}  discount. Since you have that resource now, you don't have to pay the full cost of  {cost}  .\n\nWatch what happens next.",TutorialTrigger.AFTER_SWAP,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS,0);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.RESOURCE,0);
		GetLastStep().runtimeStepSetupKey = "discount1";

		// The 'discount2' key fills {cardName}, {cost} and {resource}, but not {resourceName},
		// which this text does not use.
		AddTutorialStep("Discount","Look, now the {cardName} only costs  {cost}  !  The resource frame turned blue  {resource}  , so you know you're getting a discount.",TutorialTrigger.READY_TO_DRAFT,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS,0);
		GetLastStep().runtimeStepSetupKey = "discount2";

		// The 'discount3' key writes to both focusTargets[0] and focusTargets[1], so this step
		// needs both targets, in this order.
		AddTutorialStep("Opponent Resources","But watch out! The \n{resource}  next to the {cardName} card has a red frame because your opponent has that resource and you don't.",TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS,0);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.RESOURCE,1);
		GetLastStep().runtimeStepSetupKey = "discount3";

		// This step reuses 'discount3' for the focus positions. Its text has no placeholders, so
		// the Replace calls change nothing.
		AddTutorialStep("Tax","If you buy a card with a red resource frame, your opponent gets 1 free\ngold  .g1.  !\n\nTry to avoid buying cards with red resource frames.",TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS,0);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.RESOURCE,1);
		GetLastStep().runtimeStepSetupKey = "discount3";

		AddTutorialStep("Gold Management","Without resources, you won't be able to afford the more expensive cards later in the game.\n\nTry to get 3 or 4 Economic  .wG.  cards each game.",TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.RESOURCE,0);

		AddTutorialStep("Gold Management","One last rule: if you have extra gold leftover at the very end of the game, you will get 1 point  .v1.  for every \n2 gold  .g2.  .",TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.GOLD,0, Direction.NONE, -1, 1);

		// This step has no text. Its only job is to carry the 'exitGame' key, which calls
		// LeaveGame.
		AddTutorialStep(string.Empty,string.Empty,TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().runtimeStepPostSetupKey = "exitGame";

	}


	/// <summary>
	/// Receives a step's key, fills the placeholders in step.content and repositions the step's
	/// focus targets. A key the switch does not list changes nothing.
	/// </summary>
	public override void RuntimeStepSetup(TutorialStep step, string key, TutorialScreen screen){


		// The 'discount3' key only assigns this inside its loop, so that key needs the opponent to
		// own a resource the local player lacks.
		string resource = string.Empty;
		string resourceDisplayName = string.Empty;
		int cardIndex;
		Card card;
		Direction cardDirection;

		switch(key){

		case "setup":
			// Uses fixed entries 4 and 9 of GameData's rivals list. RefreshUI follows so each
			// player's display picks up the new rivalID.
			GameEngine.instance.netPlayer0.rivalID = GameData.instance.rivals[4].rivalID;
			GameEngine.instance.netPlayer1.rivalID = GameData.instance.rivals[9].rivalID;
			GameEngine.instance.netPlayer0.RefreshUI();
			GameEngine.instance.netPlayer1.RefreshUI();
            break;
		case "discount1":


			// Takes the local player's first resource, so the pool must already hold at least one.
			resource = GameEngine.instance.GetLocalPlayer().resourcePool.resources[0];
			resourceDisplayName = ResourcePool.GetStatDisplayName(resource);

			// cardIndex and the card's direction locate the card in the draw pool so the focus can
			// point at it. The card is used directly, so a card discounted by this resource must
			// be on offer.
			card = GameEngine.instance.GetLocalPlayer().currentDrawPool.FindCardWithDiscount(resource,out cardIndex);
			cardDirection = GameEngine.instance.GetLocalPlayer().currentDrawPool.GetDirectionOfCard(card);

			// Builds an inline token from the resource id's first character: an id starting with
			// 's' gives ".rs.". The cost token wraps the card's gold amount the same way, so 3
			// gives ".g3.".
			step.content = step.content.Replace("{resource}",".r"+resource[0]+".");
			step.content = step.content.Replace("{resourceName}",resourceDisplayName);
			step.content = step.content.Replace("{cost}",".g"+card.GetGoldCostStat().amount+".");
			step.content = step.content.Replace("{cardName}",card.cardName);

			// Overwrites the first focus target added in Setup with the position of the card that
			// was found.
			step.focusTargets[0].draftDirection = cardDirection;
			step.focusTargets[0].childPos = cardIndex;

            break;
		case "discount2":


			// Repeats the 'discount1' lookup against the current draw pool, so the cost is read
			// again at this later trigger.
			resource = GameEngine.instance.GetLocalPlayer().resourcePool.resources[0];
			resourceDisplayName = ResourcePool.GetStatDisplayName(resource);

			card = GameEngine.instance.GetLocalPlayer().currentDrawPool.FindCardWithDiscount(resource,out cardIndex);
			cardDirection = GameEngine.instance.GetLocalPlayer().currentDrawPool.GetDirectionOfCard(card);

			// Builds the same token shape as 'discount1', but with a different prefix letter.
			step.content = step.content.Replace("{resource}",".H"+resource[0]+".");
			step.content = step.content.Replace("{cost}",".g"+card.GetGoldCostStat().amount+".");
			step.content = step.content.Replace("{cardName}",card.cardName);

			step.focusTargets[0].draftDirection = cardDirection;
			step.focusTargets[0].childPos = cardIndex;


			break;
		case "discount3":

			// Finds the first resource, in the opponent's pool order, that the local pool does not
			// contain. The break stops the loop at that first match.
			foreach(string opponentResource in GameEngine.instance.GetRemotePlayer().resourcePool.resources){
				if( ! GameEngine.instance.GetLocalPlayer().resourcePool.resources.Contains(opponentResource)){
					resource = opponentResource;
					break;
				}
			}
			resourceDisplayName = ResourcePool.GetStatDisplayName(resource);

			card = GameEngine.instance.GetLocalPlayer().currentDrawPool.FindCardWithDiscount(resource,out cardIndex);
			cardDirection = GameEngine.instance.GetLocalPlayer().currentDrawPool.GetDirectionOfCard(card);

			// Here the display name and the token share the single {resource} placeholder.
			step.content = step.content.Replace("{resource}",resourceDisplayName+"  .E"+resource[0]+".");
			step.content = step.content.Replace("{cardName}",card.cardName);

			step.focusTargets[0].draftDirection = cardDirection;
			step.focusTargets[0].childPos = cardIndex;

			// Counts the position from the end of the opponent's list. With 3 resources and the
			// match at index 0, childPos is 3 - 1 - 0 = 2.
			step.focusTargets[1].childPos = GameEngine.instance.GetRemotePlayer().resourcePool.resources.Count - 1 - GameEngine.instance.GetRemotePlayer().resourcePool.resources.IndexOf(resource);

			break;
		case "exitGame":
			GameEngine.instance.LeaveGame();
			break;
		}

	}



}
