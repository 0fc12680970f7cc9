/*
 * Scripts the full guided first game as an ordered list of tutorial steps, and fills in the parts
 * of some steps that depend on the live match. Setup builds the list. Each AddTutorialStep call
 * appends a step with its start trigger, and the calls after it change that newest step through
 * GetLastStep, attaching draft cards, arrows, focus targets, a forced opponent pick or a setup
 * key. RuntimeStepSetup is the other half: the keys stored in runtimeStepSetupKey and
 * runtimeStepPostSetupKey match its case labels, and each case reads player, draw pool or screen
 * state to rewrite text, aim targets, change gold or leave the game. Step order is tutorial order,
 * so later texts rely on the cards and forced picks set up earlier.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq.Expressions;

public class GameTutorial1 : Tutorial {
	static Dictionary<string, int> triggerStepDict;

	/// <summary>
	/// Fills base-class fields only; the steps are built later by Setup.
	/// </summary>
	public GameTutorial1() {
		name = "Full";
		id = "full";
		stepNumberOffsetForMetrics = 5000;
	}

	public override void Setup() {
		// A new list on each call, so running Setup again rebuilds the steps instead of appending
		// a second copy.
		tutorialData = new List<TutorialData>();

		// Set before any step is added. It holds DISTRICT_1_RIGHT for every step until it is
		// switched to DRAWPOOL_2 before the combat steps, and back again before the Finale step.
		_settingUpLocation = TutorialLocationEnum.DISTRICT_1_RIGHT;
		// First step, started by PRE_FIRST_ROUND. The eight AddDraftCardToLastStep calls after it
		// attach the first draft list to this step, so they must come before the next
		// AddTutorialStep call.
		AddTutorialStep("Goal", "Age of Rivals is a quick two player strategy card game.\n\nYour goal is to create a better city than your opponent.", TutorialTrigger.PRE_FIRST_ROUND, preventCardsFromBeingBought: true, useNoButtonPopup: true);
		AddDraftCardToLastStep("angrymob"); // 0
		AddDraftCardToLastStep("ramparts"); // 1
		AddDraftCardToLastStep("theatre"); // 2
		AddDraftCardToLastStep("theatre"); // 3
		AddDraftCardToLastStep("mountedguard"); // 4
		AddDraftCardToLastStep("angrymob"); // 5 (repeat of 0 - player can't buy because of cardsBought)
		AddDraftCardToLastStep("ramparts"); // 6 (repeat of 1 - player can't buy because of cardsBought)
		AddDraftCardToLastStep("theatre"); // 7 (repeat of 2 - player can't buy because of cardsBought)

		// AFTER_PREVIOUS chains this step right behind Goal, and buying stays blocked through the
		// card-parts walkthrough that follows.
		AddTutorialStep("Overview", "First, you buy 8 cards.\n\nThen, there's a combat phase.\n\nFinally, any surviving cards score points.", TutorialTrigger.AFTER_PREVIOUS, preventCardsFromBeingBought:true, useNoButtonPopup: true);
		// Waits on the player: autoAdvance is false and doneTrigger becomes ANY_DRAFT_CARD_TAPPED.
		// The four arrows added next all point at player 0's card, one from each side. They are
		// marked noAutoDestroy so they outlive this step, and each is kept in a local so that one
		// grouped step can remove exactly that arrow.
		AddTutorialStep("Cards", "Cards represent things you can buy.\n\nTap on each one to learn about the different parts of a card.", TutorialTrigger.READY_TO_DRAFT, autoAdvance: false, preventCardsFromBeingBought: false);
		GetLastStep().doneTrigger = TutorialTrigger.ANY_DRAFT_CARD_TAPPED;
		GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.DOWN);
		GetLastStep().GetLastFocusTarget().noAutoDestroy = true;
		TutorialFocusTarget downArrowTarget = GetLastStep().GetLastFocusTarget();
		GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.UP);
		GetLastStep().GetLastFocusTarget().noAutoDestroy = true;
		TutorialFocusTarget upArrowTarget = GetLastStep().GetLastFocusTarget();
		GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.LEFT);
		GetLastStep().GetLastFocusTarget().noAutoDestroy = true;
		TutorialFocusTarget leftArrowTarget = GetLastStep().GetLastFocusTarget();
		GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.RIGHT);
		GetLastStep().GetLastFocusTarget().noAutoDestroy = true;
		TutorialFocusTarget rightArrowTarget = GetLastStep().GetLastFocusTarget();
		// The four grouped steps each start from a different side's tap trigger instead of
		// AFTER_PREVIOUS. Each highlights its stat, hides the other arrows, and is followed by
		// AddTapADifferentCardSteps with the same trigger.
		StartBuildingGroup();
			AddTutorialStep("Attack", "This red number is \nAttack (.a .).\n\nAttacks damage your opponent’s cards during combat.", TutorialTrigger.TOP_DRAFT_CARD_TAPPED, autoAdvance: true, preventCardsFromBeingBought: true);
			GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ATTACK, 0, Direction.UP);
			// Tapping the top card removes the arrow that was created with Direction.UP. Each step
			// pairs its trigger with one arrow in this way.
			GetLastStep().removeFocusTargets.Add(upArrowTarget);
			GetLastStep().hideOtherFocusArrows = true;
			AddTapADifferentCardSteps(TutorialTrigger.TOP_DRAFT_CARD_TAPPED);
		
			// Bottom-tap version of the Attack step. Besides the card's cost it highlights the
			// player's gold counter, which is why it carries two targets.
			AddTutorialStep("Gold", "This yellow number tells you how much Gold (.g .) a card costs.\n\nYou have 20 Gold right now and this card costs .g1.", TutorialTrigger.BOTTOM_DRAFT_CARD_TAPPED, autoAdvance: true, preventCardsFromBeingBought: true);
			GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_GOLD_COST, 0, Direction.DOWN);
			GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.GOLD, 0, Direction.NONE);
			GetLastStep().removeFocusTargets.Add(downArrowTarget);
			GetLastStep().hideOtherFocusArrows = true;
			AddTapADifferentCardSteps(TutorialTrigger.BOTTOM_DRAFT_CARD_TAPPED);
		
			AddTutorialStep("Armor", "This grey number is \nArmor (.d .).\n\nThis is how much damage a card can absorb before it gets knocked out.", TutorialTrigger.LEFT_DRAFT_CARD_TAPPED, autoAdvance: true, preventCardsFromBeingBought: true);
			GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.DURABILITY, 0, Direction.LEFT);
			GetLastStep().removeFocusTargets.Add(leftArrowTarget);
			GetLastStep().hideOtherFocusArrows = true;
			AddTapADifferentCardSteps(TutorialTrigger.LEFT_DRAFT_CARD_TAPPED);
		
			AddTutorialStep("Culture", "This purple number is \nCulture (.c .).\n\nCulture is worth \npoints (.v .) at the end of each round, and whoever scores the most points wins the game.", TutorialTrigger.RIGHT_DRAFT_CARD_TAPPED, autoAdvance: true, preventCardsFromBeingBought: true);
			GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CULTURE, 0, Direction.RIGHT);
			GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.VP, 0, Direction.NONE);
			GetLastStep().removeFocusTargets.Add(rightArrowTarget);
			GetLastStep().hideOtherFocusArrows = true;
			AddTapADifferentCardSteps(TutorialTrigger.RIGHT_DRAFT_CARD_TAPPED);
		FinishBuildingGroup();

		// Runs once the group is done and highlights all six stat targets together, each with the
		// direction used in its own grouped step.
		AddTutorialStep("Icons", "You can hover the mouse over an icon to remember what it means.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ATTACK, 0, Direction.UP);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.DURABILITY, 0, Direction.LEFT);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_GOLD_COST, 0, Direction.DOWN);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.GOLD, 0, Direction.NONE);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CULTURE, 0, Direction.RIGHT);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.VP, 0, Direction.NONE);
		
		// Four TYPE targets on the same card, one from each direction.
		AddTutorialStep("Type", "Every card also has a Type, such as Infantry (.wI.) or Artistic (.wA.).\n\nType affects card abilities, which you'll learn about soon.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE, 0, Direction.UP);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE, 0, Direction.DOWN);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE, 0, Direction.LEFT);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE, 0, Direction.RIGHT);

		// First real purchase: buying is allowed and the step ends on ANY_CARD_DRAFTED.
		// aiCardChoice forces the opponent to take "mountedguard", entry 4 of the first draft
		// list. The Type and Abilities step later names the opponent's Mounted Guard, so the pick
		// and that text must change together.
		AddTutorialStep("Select a Card", "Now tap the card you want to buy.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: false, preventCardsFromBeingBought: false);
		GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		ArrowAllDrawCards();
		GetLastStep().aiCardChoice = "mountedguard";

		// Started by the next READY_TO_DRAFT, with the opponent forced to take "theatre". The
		// eight cards attached after it form the second draft list, entries 0 to 7.
		AddTutorialStep("Swap Choices", "Now you get to buy one of the cards your opponent didn’t pick.  Make another choice.", TutorialTrigger.READY_TO_DRAFT, autoAdvance: false, preventCardsFromBeingBought: false);
		GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		GetLastStep().aiCardChoice = "theatre";
		ArrowAllDrawCards();
		AddDraftCardToLastStep("gems"); // 0
		AddDraftCardToLastStep("wood"); // 1
		AddDraftCardToLastStep("stone"); // 2
		AddDraftCardToLastStep("crafts"); // 3
		AddDraftCardToLastStep("theatre"); // 4
		AddDraftCardToLastStep("stonewall"); // 5
		AddDraftCardToLastStep("horses"); // 6
		AddDraftCardToLastStep("westerntrade"); // 7

		// READY_TO_DRAFT rather than AFTER_PREVIOUS, so this step waits until the next draft is
		// offered before it shows.
		AddTutorialStep("Income", "This is your income, which is how much extra gold you will get each round. So it's okay to spend all your gold because you'll get 8 more later.", TutorialTrigger.READY_TO_DRAFT, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.INCOME, 0, Direction.NONE);

		AddTutorialStep("Discounts", "These are discount resources. If you have them, you don't have to pay full price for cards.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS, 0, Direction.LEFT);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS, 0, Direction.RIGHT);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS, 0, Direction.UP);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS, 0, Direction.DOWN);

		AddTutorialStep("Resources", "You can get resources and extra income by buying one of these cards.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.GENERATOR_STATS, 0, Direction.UP);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.GENERATOR_STATS, 0, Direction.RIGHT, preferredFocusPos: 1);

		// Forces the opponent to take "westerntrade", entry 7 of the second draft list. This
		// step's text asks for a resource card, and the discount1 and discount2 cases read the
		// local player's first resource, so they rely on this purchase.
		AddTutorialStep("Economy", "Tap on the card you want to buy.  All the resources are useful, so pick any of them.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: false, preventCardsFromBeingBought: false);
		GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		ArrowAllDrawCards();
		GetLastStep().aiCardChoice = "westerntrade";

		// Started by AFTER_SWAP. The discount1 case fills the {cardName}, {resource},
		// {resourceName} and {cost} placeholders and aims focusTargets[0]. That index is the
		// CARD_DISCOUNTS target added first here, so the order of these AddFocusTarget calls
		// matters.
		AddTutorialStep("Discount", "The {cardName} card has a {resource} discount. Since you have {resourceName} now, you don't have to pay the full cost of {cost}.\n\nWatch what happens next.", TutorialTrigger.AFTER_SWAP, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS, 0, Direction.NONE);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.RESOURCE, 0, Direction.NONE, preferredFocusPos: 1);
		GetLastStep().runtimeStepSetupKey = "discount1";

		// The discount2 case fills {cost}, {cardName} and {resource} and aims focusTargets[0] at
		// the same discounted card.
		AddTutorialStep("Discount", "Look, now {cardName} only costs {cost}!  The resource turned blue {resource}, so you know you're getting a discount.", TutorialTrigger.READY_TO_DRAFT, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS, 0, Direction.NONE);
		GetLastStep().runtimeStepSetupKey = "discount2";

		// The discount3 case fills {resource} and {cardName} from a resource the opponent owns and
		// the player lacks. It also moves focusTargets[1], the player-1 RESOURCE target added
		// second, onto that resource.
		AddTutorialStep("Opponent Resources", "But watch out! The \n{resource} next to the {cardName} card turned red because your opponent has that resource and you don't.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS, 0, Direction.NONE);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.RESOURCE, 1, Direction.NONE);
		GetLastStep().runtimeStepSetupKey = "discount3";

		// Reuses discount3 only for its focus targets. This text has no placeholders, so the
		// Replace calls leave it as it is.
		AddTutorialStep("Tax", "If you buy a card with a red resource, your opponent gets 1 free gold!", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD_DISCOUNTS, 0, Direction.NONE);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.RESOURCE, 1, Direction.NONE);
		GetLastStep().runtimeStepSetupKey = "discount3";

		AddTutorialStep("Gold Management", "Resources are very important.  Without them, you won't be able to afford the more expensive cards later in the game.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.RESOURCE, 0, Direction.NONE, preferredFocusPos: 1);

		// showPrefab, the arrows and the eight draft cards all attach to this step because no
		// AddTutorialStep call comes between them. The cards form the third draft list.
		AddTutorialStep("Save Gold!", "Buy whichever card you like now.  Try to avoid red resources so your opponent doesn't get free gold.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: false, preventCardsFromBeingBought: false);
		GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		GetLastStep().showPrefab = ReferenceSheet2.instance.buyingReference;
		ArrowAllDrawCards();

		AddDraftCardToLastStep("templeofwisdom"); // 0
		AddDraftCardToLastStep("warriorpoets"); // 1
		AddDraftCardToLastStep("gamblinghall"); // 2
		AddDraftCardToLastStep("poisoner"); // 3
		AddDraftCardToLastStep("weaponsmith"); // 4
		AddDraftCardToLastStep("angrymob"); // 5
		AddDraftCardToLastStep("cataphracts"); // 6
		AddDraftCardToLastStep("shieldwall"); // 7

		AddTutorialStep("Abilities", "Most cards have special abilities that can help you win.\n\nTap each card to see some examples.", TutorialTrigger.READY_TO_DRAFT, autoAdvance: false, preventCardsFromBeingBought: false);
		GetLastStep().doneTrigger = TutorialTrigger.ANY_DRAFT_CARD_TAPPED;
		GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.DOWN);
		GetLastStep().GetLastFocusTarget().noAutoDestroy = true;
		// The locals are reassigned to these new arrows, so the ability group below removes these
		// arrows and not the earlier Cards-step arrows.
		downArrowTarget = GetLastStep().GetLastFocusTarget();
		GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.UP);
		GetLastStep().GetLastFocusTarget().noAutoDestroy = true;
		upArrowTarget = GetLastStep().GetLastFocusTarget();
		GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.LEFT);
		GetLastStep().GetLastFocusTarget().noAutoDestroy = true;
		leftArrowTarget = GetLastStep().GetLastFocusTarget();
		GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.RIGHT);
		GetLastStep().GetLastFocusTarget().noAutoDestroy = true;
		rightArrowTarget = GetLastStep().GetLastFocusTarget();
		// These texts name entries 0, 3, 1 and 2 of the third draft list, so changing that list
		// means changing these texts.
		StartBuildingGroup();
			AddTutorialStep("Abilities", "The Temple of Wisdom temporarily has extra culture (.c .) when you have 3\nHoly (.wH.) cards out at the same time.", TutorialTrigger.TOP_DRAFT_CARD_TAPPED, autoAdvance: true, preventCardsFromBeingBought: true);
			GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.UP);
			GetLastStep().removeFocusTargets.Add(upArrowTarget);
			GetLastStep().hideOtherFocusArrows = true;
			AddTapADifferentCardSteps(TutorialTrigger.TOP_DRAFT_CARD_TAPPED);
		
			AddTutorialStep("Abilities", "The Poisoner will automatically knock out a random enemy after combat.", TutorialTrigger.BOTTOM_DRAFT_CARD_TAPPED, autoAdvance: true, preventCardsFromBeingBought: true);
			GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.DOWN);
			GetLastStep().removeFocusTargets.Add(downArrowTarget);
			GetLastStep().hideOtherFocusArrows = true;
			AddTapADifferentCardSteps(TutorialTrigger.BOTTOM_DRAFT_CARD_TAPPED);
		
			AddTutorialStep("Abilities", "The Warrior Poets permanently gain more culture (.c .) after every combat.", TutorialTrigger.LEFT_DRAFT_CARD_TAPPED, autoAdvance: true, preventCardsFromBeingBought: true);
			GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.LEFT);
			GetLastStep().removeFocusTargets.Add(leftArrowTarget);
			GetLastStep().hideOtherFocusArrows = true;
			AddTapADifferentCardSteps(TutorialTrigger.LEFT_DRAFT_CARD_TAPPED);
		
			AddTutorialStep("Abilities", "The Gambling Hall has a chance of giving you 4 gold at the end of the round.", TutorialTrigger.RIGHT_DRAFT_CARD_TAPPED, autoAdvance: true, preventCardsFromBeingBought: true);
			GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.RIGHT);
			GetLastStep().removeFocusTargets.Add(rightArrowTarget);
			GetLastStep().hideOtherFocusArrows = true;
			AddTapADifferentCardSteps(TutorialTrigger.RIGHT_DRAFT_CARD_TAPPED);
		FinishBuildingGroup();

		AddTutorialStep("Abilities", "You can hover the mouse over an ability to get more information about it.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.RIGHT);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.LEFT);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.UP);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.DOWN);

		// Forces the opponent to take "angrymob", entry 5 of the third draft list. Together with
		// the earlier "mountedguard" pick, this sets up what the Type and Abilities step
		// describes.
		AddTutorialStep("Select a Card", "Now tap the card you want to buy.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: false, preventCardsFromBeingBought: false);
		GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		GetLastStep().aiCardChoice = "angrymob";
		ArrowAllDrawCards();

		// Started by BEFORE_PLACE_ABILITIES. Both targets are on player 1, the opponent. The
		// fourth argument is the parameter the ruination case fills with a card's sibling index;
		// here it is fixed at 0 and 4.
		AddTutorialStep("Type and Abilities", "Wow, your opponent's Mounted Guard has an ability that gives an Infantry (.wI.) card more armor.  And he just bought an Angry Mob, which is an .wI. card.\n\nWatch what happens next.", TutorialTrigger.BEFORE_PLACE_ABILITIES, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 1, Direction.NONE, 0);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE, 1, Direction.NONE, 4);

		AddTutorialStep("Type and Abilities", "Now his Angry Mob will be harder to knock out.\n\nRead your card abilities and try to activate them as well.", TutorialTrigger.READY_TO_DRAFT, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.RIGHT);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.LEFT);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.UP);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.DOWN);

		// The eight cards after this step form the fourth draft list.
		AddTutorialStep("Select a Card", "Choose a card to buy.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: false, preventCardsFromBeingBought: false);
		GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		ArrowAllDrawCards();

		AddDraftCardToLastStep("stronghold"); // 0
		AddDraftCardToLastStep("royaljoust"); // 1
		AddDraftCardToLastStep("templeofcommerce"); // 2
		AddDraftCardToLastStep("northernraids"); // 3
		AddDraftCardToLastStep("jewelmine"); // 4
		AddDraftCardToLastStep("holyknights"); // 5
		AddDraftCardToLastStep("leviathans"); // 6
		AddDraftCardToLastStep("crusaders"); // 7

		AddTutorialStep("Buy 8 Cards", "Buy 2 more cards to fill the field and begin combat.", TutorialTrigger.READY_TO_DRAFT, autoAdvance: false, preventCardsFromBeingBought: false);
		GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		// Forces the opponent to take "leviathans", entry 6 of the fourth draft list.
		GetLastStep().aiCardChoice = "leviathans";
		ArrowAllDrawCards();

		// The waste1 case replaces this step's aiCardChoice with the opponent's most expensive
		// card and, if needed, lowers the opponent's gold so that card can't be afforded. It also
		// aims focusTargets[0], the player-1 CARD target, at that card.
		AddTutorialStep("Out of Gold", "Ha, your opponent does not have enough gold left to afford this card.", TutorialTrigger.READY_TO_DRAFT, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD, 1, Direction.RIGHT);
		GetLastStep().runtimeStepSetupKey = "waste1";

		AddTutorialStep("More Gold", "If you need to, you can get 3 more Gold by selecting an unaffordable card.  You don't actually get to keep the card though.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);

		AddTutorialStep("Buy 8 Cards", "Buy 1 more card to fill the field and begin combat.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: false, preventCardsFromBeingBought: false);
		GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
		ArrowAllDrawCards();

		// Started by PRE_COMBAT. It highlights player 1's card with fourth argument 7, and the
		// text describes the Waste produced by the pick forced in waste1.
		AddTutorialStep("Waste", "Your opponent chose a card he couldn't afford and so he gets 3 free gold, but doing this generates Waste, which is not a very useful card.", TutorialTrigger.PRE_COMBAT, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CARD, 1, Direction.NONE, 7);

		AddTutorialStep("Combat", "The city is full, which means it’s time for Combat!", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);

		// The combat steps that follow are added while _settingUpLocation holds DRAWPOOL_2.
		_settingUpLocation = TutorialLocationEnum.DRAWPOOL_2;
		AddTutorialStep("Attacks", "In Combat, each player must deal with opposing card attacks (.a .) by sacrificing cards.", TutorialTrigger.PRE_SACRIFICE, autoAdvance: true, preventCardsFromBeingBought: true);

		AddTutorialStep("Attacks", "Your opponent sent these attacks at you.  You have to decide which cards get hit by them.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.COMBAT_DAMAGE, 0, Direction.NONE);

		// This step, the next one and the split step all show the combat reference at
		// DISTRICT_1_LEFT and highlight its children 1, 2 and 3 in turn. combat1 and combat2 are
		// post-setup keys, and their cases act on screen.extraPrefab.
		AddTutorialStep("Damage", "Any card hit will lose \narmor (.d .).  If a card loses all its armor, it will get knocked out.\n\nKnocked out cards can't do anything and do NOT score any points.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.REFERENCE_CHILD, 0, Direction.NONE, preferredFocusPos: 1);
		GetLastStep().showPrefab = ReferenceSheet2.instance.combatReference;
		GetLastStep().prefabLocation = TutorialLocationEnum.DISTRICT_1_LEFT;
		GetLastStep().runtimeStepPostSetupKey = "combat1";

		AddTutorialStep("Damage", "Sometimes it's good to put a big attack on a small armor card so you can ignore the excess damage.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.REFERENCE_CHILD, 0, Direction.NONE, preferredFocusPos: 2);
		GetLastStep().showPrefab = ReferenceSheet2.instance.combatReference;
		GetLastStep().prefabLocation = TutorialLocationEnum.DISTRICT_1_LEFT;
		GetLastStep().runtimeStepPostSetupKey = "combat2";

		AddTutorialStep("Damage", "But if the armor is less than half the damage, then half the damage will split off and still need to be assigned somewhere.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.REFERENCE_CHILD, 0, Direction.NONE, preferredFocusPos: 3);
		GetLastStep().showPrefab = ReferenceSheet2.instance.combatReference;
		GetLastStep().prefabLocation = TutorialLocationEnum.DISTRICT_1_LEFT;

		// Entry into damage assignment. It ends on DAMAGE_ASSIGNED, and the damage key fills
		// {damage} with the current value.
		AddTutorialStep("Assign Damage", "Tap on a card to place \nthe {damage}", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: false, preventCardsFromBeingBought: false);
		GetLastStep().doneTrigger = TutorialTrigger.DAMAGE_ASSIGNED;
		GetLastStep().runtimeStepSetupKey = "damage";
		ArrowAllDistrictCards();
		// Repeatable damage steps. Both are marked doNotRemove and started by DAMAGE_TO_ASSIGN or
		// DAMAGE_SPLIT, and the damage case rebuilds their text from originalContent, so each
		// showing names the damage then pending. Permanent Damage closes the group on
		// POST_SACRIFICE.
		StartBuildingGroup();
			AddTutorialStep("Assign Damage", "Tap on a card to place \nthe {damage}", TutorialTrigger.DAMAGE_TO_ASSIGN, autoAdvance: false, preventCardsFromBeingBought: false);
			GetLastStep().doneTrigger = TutorialTrigger.DAMAGE_ASSIGNED;
			GetLastStep().doNotRemove = true;
			GetLastStep().runtimeStepSetupKey = "damage";
			ArrowAllDistrictCards();

			AddTutorialStep("Split Damage", "The damage split in half because it was assigned to a card with less than half as much armor. But sometimes that's the best choice.\n\nTap on a card to place \nthe {damage}", TutorialTrigger.DAMAGE_SPLIT, autoAdvance: false, preventCardsFromBeingBought: false);
			GetLastStep().doneTrigger = TutorialTrigger.DAMAGE_ASSIGNED;
			GetLastStep().doNotRemove = true;
			GetLastStep().runtimeStepSetupKey = "damage";
			ArrowAllDistrictCards();

			AddTutorialStep("Permanent Damage", "Damage lasts for the whole game or until the card is knocked out.", TutorialTrigger.POST_SACRIFICE, autoAdvance: true, preventCardsFromBeingBought: true);
		FinishBuildingGroup();

		// The scoring and end-of-round steps follow the round's phases through their triggers:
		// PRE_SCORING, PRE_RUINATION, PRE_RESTORATION and the two district refill triggers.
		AddTutorialStep("Scoring", "After combat, any surviving cards score points (.v .).\n\nKnocked out cards do NOT score points.", TutorialTrigger.PRE_SCORING, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.VP, 0, Direction.NONE);

		AddTutorialStep("Scoring", "Culture (.c .) earns the most points.  Each culture is worth 1 point.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);

		AddTutorialStep("Scoring", "Attack (.a .) earns less points.  3 attack is worth 1 point.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);

		// The ruination key adds CARD targets at run time, one for each district card flagged
		// discardedPreResolution, so this step adds none of its own.
		AddTutorialStep("Ruination", "This is the sad part.  At the end of the round, one of your knocked out cards (chosen randomly) gets permanently ruined.  It will lose its abilities and most of its stats.", TutorialTrigger.PRE_RUINATION, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().runtimeStepSetupKey = "ruination";

		AddTutorialStep("Restoration", "But any other knocked out cards are restored to full armor, and any temporary card changes end now as well.", TutorialTrigger.PRE_RESTORATION, autoAdvance: true, preventCardsFromBeingBought: true);

		AddTutorialStep("Reusing Cards", "It is now round 2, and you start with 4 cards chosen at random from the cards you've bought so far.", TutorialTrigger.PRE_REFILL_DISTRICT, autoAdvance: true, preventCardsFromBeingBought: true);

		AddTutorialStep("Reusing Cards", "Don't worry, you still own the cards that didn't get chosen.  They may get chosen in the next round.", TutorialTrigger.POST_REFILL_DISTRICT, autoAdvance: true, preventCardsFromBeingBought: true);

		// Back to DISTRICT_1_RIGHT for the closing steps.
		_settingUpLocation = TutorialLocationEnum.DISTRICT_1_RIGHT;
		AddTutorialStep("Finale", "The final (4th) round is the grand finale.  You choose which 8 of your cards to re-purchase, so you can combine your 8 best cards together.\n\nAnd you get 1 point for every 2 gold leftover.", TutorialTrigger.READY_TO_DRAFT, autoAdvance: true, preventCardsFromBeingBought: true);

        AddTutorialStep("Rules", "Whew, that's a lot of rules.  Here's an overview.", TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
        // Empty title and text. This step only carries the showRules post-setup key, which opens
        // the reference sheet and removes the screen. It ends on RULES_CLOSED, the same trigger
        // that starts Menu Button.
        AddTutorialStep(string.Empty, string.Empty, TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
        GetLastStep().doneTrigger = TutorialTrigger.RULES_CLOSED;
        GetLastStep().runtimeStepPostSetupKey = "showRules";

        AddTutorialStep("Menu Button", "You can find that overview by using this Menu Button.", TutorialTrigger.RULES_CLOSED, autoAdvance: true, preventCardsFromBeingBought: true);
        // The menuButton key sets the menu button active, and the MENU_BUTTON target added below
        // points at it.
        GetLastStep().runtimeStepSetupKey = "menuButton";
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.MENU_BUTTON, 0, Direction.NONE);

        // Last step, also empty. Its exitGame post-setup key calls LeaveGame.
        AddTutorialStep(string.Empty, string.Empty, TutorialTrigger.AFTER_PREVIOUS, autoAdvance: true, preventCardsFromBeingBought: true);
		GetLastStep().runtimeStepPostSetupKey = "exitGame";
	}

	/// <summary>
	/// Resolves one step key against the live match and edits step in place. screen is used by
	/// showRules directly, and through extraPrefab by combat1 and combat2. A key with no matching
	/// case falls through the switch and changes nothing.
	/// </summary>
	public override void RuntimeStepSetup(TutorialStep step, string key, TutorialScreen screen) {
		string resource;
		string resourceDisplayName;

		Card discountedCard;
		Direction dir;

		int childPos;

		// Null when no screen is passed; only combat1 and combat2 read it.
		GameObject extraPrefab = screen != null ? screen.extraPrefab : null;

		switch (key) {
		case "discount1":
			// Takes the local player's first resource, so the player must already own at least
			// one.
			resource = GameEngine.instance.GetLocalPlayer().resourcePool.resources[0];
			resourceDisplayName = ResourcePool.GetStatDisplayName(resource);

			// FindCardWithDiscount returns the draw-pool card that discounts this resource and
			// reports its position through childPos. Together with the card's direction, this aims
			// focusTargets[0] at that card.
			discountedCard = GameEngine.instance.GetLocalPlayer().currentDrawPool.FindCardWithDiscount(resource, out childPos);
			dir = GameEngine.instance.GetLocalPlayer().currentDrawPool.GetDirectionOfCard(discountedCard);
			// Each Replace works on step.content, so a placeholder is gone after one pass.
			// {resource} becomes the display name plus a token built from the resource's first
			// character. {cost} takes the same .g<amount>. form as the .g1. in the Gold text: an
			// amount of 3 gives .g3.
			step.content = step.content.Replace("{resource}", resourceDisplayName + " (.r" + resource[0] + ".)");
			step.content = step.content.Replace("{resourceName}", resourceDisplayName);
			step.content = step.content.Replace("{cost}", ".g" + discountedCard.GetGoldCostStat().amount + ".");
			step.content = step.content.Replace("{cardName}", discountedCard.cardName);
			
            step.focusTargets[0].draftDirection = dir;
            step.focusTargets[0].childPos = childPos;
			break;

		case "discount2":
			resource = GameEngine.instance.GetLocalPlayer().resourcePool.resources[0];
			resourceDisplayName = ResourcePool.GetStatDisplayName(resource);

			discountedCard = GameEngine.instance.GetLocalPlayer().currentDrawPool.FindCardWithDiscount(resource, out childPos);
			dir = GameEngine.instance.GetLocalPlayer().currentDrawPool.GetDirectionOfCard(discountedCard);
			// Unlike discount1, {resource} here gets only a token with a different prefix and no
			// display name, and there is no {resourceName} to fill.
			step.content = step.content.Replace("{resource}", "(.H" + resource[0] + ".)");
			step.content = step.content.Replace("{cost}", ".g" + discountedCard.GetGoldCostStat().amount + ".");
			step.content = step.content.Replace("{cardName}", discountedCard.cardName);

			step.focusTargets[0].draftDirection = dir;
			step.focusTargets[0].childPos = childPos;
			break;

		case "discount3":
			// find resource the opponent has and I don't, set it
			resource = string.Empty;
			// Keeps the first opponent resource, in list order, that the local list lacks. For
			// example, opponent [a, b, c] and local [a] gives b. The case relies on one existing,
			// because resource[0] is read below.
			foreach (string opponentResource in GameEngine.instance.GetRemotePlayer().resourcePool.resources) {
				if (!GameEngine.instance.GetLocalPlayer().resourcePool.resources.Contains(opponentResource)) {
					resource = opponentResource;
					break;
				}
			}

			resourceDisplayName = ResourcePool.GetStatDisplayName(resource);

			// Searches the local draw pool for the card whose discount uses this opponent-only
			// resource.
			discountedCard = GameEngine.instance.GetLocalPlayer().currentDrawPool.FindCardWithDiscount(resource, out childPos);
			dir = GameEngine.instance.GetLocalPlayer().currentDrawPool.GetDirectionOfCard(discountedCard);
			step.content = step.content.Replace("{resource}", resourceDisplayName + " (.E" + resource[0] + ".)");
			step.content = step.content.Replace("{cardName}", discountedCard.cardName);

			step.focusTargets[0].draftDirection = dir;
			step.focusTargets[0].childPos = childPos;
			// Places the player-1 RESOURCE target one past the resource's index in the opponent's
			// list: b at index 1 gives childPos 2.
			step.focusTargets[1].childPos = GameEngine.instance.GetRemotePlayer().resourcePool.resources.IndexOf(resource) + 1;
			break;

		case "waste1":
			{
				// Keeps the card with the highest discounted cost. The strict > keeps the earliest
				// of equal maxima, so costs 5, 9, 9 pick the first 9.
				Card wasteInducingCard = null;
				foreach (Card c in GameEngine.instance.GetRemotePlayer().currentDrawPool.GetCards()) {
					if (wasteInducingCard == null || c.GetDiscountedCost() > wasteInducingCard.GetDiscountedCost())
						wasteInducingCard = c;
				}

				// If the opponent could pay, its gold is set one below the cost so the forced pick
				// becomes unaffordable: cost 9 with 12 gold sets gold to 8. RefreshUI redraws the
				// pool after the change.
				if (wasteInducingCard.CanAfford()) {
					GameEngine.instance.GetRemotePlayer().gold.counter.Set(wasteInducingCard.GetDiscountedCost() - 1);
					GameEngine.instance.GetRemotePlayer().currentDrawPool.RefreshUI();
				}

				dir = GameEngine.instance.GetRemotePlayer().currentDrawPool.GetDirectionOfCard(wasteInducingCard);
				step.focusTargets[0].draftDirection = dir;

				// Forces the opponent to pick this card, which the Out of Gold and Waste texts
				// describe.
				step.aiCardChoice = wasteInducingCard.cardID;
			}
			break;

		case "combat1":
			// This hides children 2 and 3 of the combat reference so that only the first point
			// shows; combat2 shows child 2. The split-damage step that follows sets no key and
			// highlights preferredFocusPos 3, so the child must not be hidden there.
			extraPrefab.transform.GetChild(2).gameObject.SetActive(false);
			extraPrefab.transform.GetChild(3).gameObject.SetActive(false);
			break;

		case "combat2":
			extraPrefab.transform.GetChild(3).gameObject.SetActive(false);
			break;

		case "damage":
			// Rebuilds the text from originalContent because this key serves repeated showings,
			// and after the first Replace, content would no longer contain {damage}. With a damage
			// of 0 or less the text is left unchanged; a damage of 4 gives .a4.
			int damage = GameEngine.instance.GetLocalPlayer().GetCurrentDamageValue();
			if (damage > 0) {
				step.content = step.originalContent.Replace("{damage}", ".a" + damage + ".");
			}
			break;

		case "ruination":
			// Each flagged card gets a target placed by its owner's location and its sibling
			// index. If no card is flagged, the step shows no target.
			List<Card> districtCards = GameEngine.instance.GetAllDistrictCards(false);
			foreach (Card c in districtCards) {
				if (c.discardedPreResolution)
					step.AddFocusTarget(TutorialFocusTargetEnum.CARD, GameEngine.instance.GetPlayerLocation(c.GetCurrentPlayer()), Direction.NONE, c.transform.GetSiblingIndex());
			}
			break;

		case "showRules":
			// Opens the reference sheet and removes this step's screen; the step then waits for
			// RULES_CLOSED.
			DialogManager.instance.ToggleReferenceSheet();
			screen.RemoveScreen();
			break;

		case "menuButton":
			GameEngine.instance.menuButton.SetActive(true);
			break;

		case "exitGame":
			GameEngine.instance.LeaveGame();
			break;
		}
	}

}
