/*
 * Scripts the second basics tutorial. The constructor sets SIX_CARDS_PER_DISTRICT, and Setup
 * rebuilds the step list from scratch, sets the HIDE_ and END_AFTER_ flags plus NO_START_ROUND,
 * and then adds a fixed sequence of steps about conquests, abilities and types, ability order, and
 * the end of a round. Some steps carry a string key in runtimeStepPostSetupKey or
 * runtimeStepSetupKey that names a case in RuntimeStepSetup. Those cases change live game state:
 * they place preset cards and run conquests, reset players and start a round, fill in the ability
 * text, or leave the game. Two of the cases clear flags that Setup set, so flag values change as
 * the tutorial runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialAdvanced : Tutorial
{
    public TutorialAdvanced() : base()
    {
        name = "Basics II";
        id = "advanced";

        stepNumberOffsetForMetrics = 17000;

        // Set in the constructor rather than in Setup, so it holds before Setup runs, and Setup
        // never changes it.
        flags[TutorialFlag.SIX_CARDS_PER_DISTRICT] = true;
    }

    public override void Setup()
    {
        // A fresh list on each call, so running Setup again discards earlier steps instead of
        // appending to them. No group is opened here, so every step goes straight into this list.
        tutorialData = new List<TutorialData>();

        flags[TutorialFlag.HIDE_ECONOMY] = true;
        flags[TutorialFlag.HIDE_WAR] = true;
        flags[TutorialFlag.HIDE_SKILLS] = true;
        flags[TutorialFlag.END_AFTER_CONQUESTS] = true;
        flags[TutorialFlag.END_AFTER_REFILL_DISTRICT] = true;
        flags[TutorialFlag.NO_START_ROUND] = true;

        // Applies to the opening conquest steps until it is switched back to DISTRICT_1_RIGHT
        // before the Abilities section.
        _settingUpLocation = TutorialLocationEnum.DISTRICT_2_RIGHT;
        AddTutorialStep("Full Game", "Let’s learn more about how a real game works, starting with Conquests.", TutorialTrigger.PRE_FIRST_ROUND, true, true);
        // The "setup" case in RuntimeStepSetup places three cards for player 0 and two for player
        // 1, then runs conquests, which produces the matchups the following steps describe.
        GetLastStep().runtimeStepPostSetupKey = "setup";
        AddTutorialStep("Conquests", "In a real game, there are always 3 cities that can be conquered.  Bigger cities reward more points.", TutorialTrigger.PRE_CONQUEST_ANIMATION, true, true);
        // Chained with AFTER_PREVIOUS, so it follows the first conquest step without waiting for
        // another PRE_CONQUEST_ANIMATION. The next two steps each wait for that trigger again.
        AddTutorialStep("Conquests", "In this case, you have 3 attackers and your opponent only has two, so you conquer the first (and best) city with your strongest attacker.", TutorialTrigger.AFTER_PREVIOUS, true, true);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CONQUEST_ATTACKS, 0, Direction.NONE, -1, 0);
        AddTutorialStep("Conquests", "Now, you both have the same number of attackers, so the tie is broken by whoever has the highest value attacker.\n\n .a4.  is higher than  .a2.  , so you conquer the next city as well.", TutorialTrigger.PRE_CONQUEST_ANIMATION, true, true);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CONQUEST_ATTACKS, 0, Direction.NONE, -1, 0);
        AddTutorialStep("Conquests", "Now, your opponent has more attackers, so he wins the last city even though your last attacker is a higher value.\n\nHaving more attackers is more important than having high value attackers.", TutorialTrigger.PRE_CONQUEST_ANIMATION, true, true);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.CONQUEST_ATTACKS, 1, Direction.NONE, -1, 0);
        _settingUpLocation = TutorialLocationEnum.DISTRICT_1_RIGHT;

        // The "reset" case zeroes VP, sets gold to 20, restarts every district and starts a fresh
        // round before drafting begins.
        AddTutorialStep("Abilities", "Now let's learn about the special abilities that make each card unique.", TutorialTrigger.POST_CONQUESTS, true, true);
        GetLastStep().runtimeStepPostSetupKey = "reset";
        // Eight draft cards are attached to this step; phalanx and weaponsmith are each listed
        // twice, and List.Add keeps both copies.
        AddDraftCardToLastStep("phalanx");
        AddDraftCardToLastStep("raiders");
        AddDraftCardToLastStep("arena");
        AddDraftCardToLastStep("weaponsmith");
        AddDraftCardToLastStep("angrymob");
        AddDraftCardToLastStep("spearmen");
        AddDraftCardToLastStep("phalanx");
        AddDraftCardToLastStep("weaponsmith");
        AddTutorialStep("Abilities", "Most cards have special abilities that can help you win.", TutorialTrigger.READY_TO_DRAFT, true, true);
        // Four focus targets on the index-0 abilities, one from each direction, in the same
        // pattern that the Type step uses next.
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.UP, -1, 0);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.DOWN, -1, 0);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.LEFT, -1, 0);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.RIGHT, -1, 0);
        AddTutorialStep("Type", "Notice that every card also has a Type, such as Infantry  .wI.  or Artistic  .wA.  .\n\nAbilities are often affected by the Types of cards you have.", TutorialTrigger.AFTER_PREVIOUS, true, true);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE, 0, Direction.UP, -1, 0);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE, 0, Direction.DOWN, -1, 0);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE, 0, Direction.LEFT, -1, 0);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE, 0, Direction.RIGHT, -1, 0);
        AddTutorialStep("Abilities", "Here is an example. The Phalanx has  .a2.  bonus attack as long as you have two Infantry  .wI.  cards", TutorialTrigger.AFTER_PREVIOUS, true, true);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.UP, -1, 0);
        AddTutorialStep("Abilities", "Spearmen have  .a2.  bonus attack while the OTHER PLAYER has a Mounted  .wM.  card", TutorialTrigger.AFTER_PREVIOUS, true, true);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 1, Direction.LEFT, -1, 0);
        AddTutorialStep("Abilities", "Both of those are temporary bonuses, but the Weaponsmith gives  .a3.  extra attack permanently to another card. \n\nWhen a card \"has\" a bonus, it is temporary. When it \"gains\" a bonus, it is permanent.", TutorialTrigger.AFTER_PREVIOUS, true, true);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 0, Direction.DOWN, -1, 0);
        // Both booleans are false so input stays live for the purchase, and the ANY_CARD_DRAFTED
        // done trigger keeps the step up until a card is bought.
        AddTutorialStep("Abilities", "Hover the mouse over each ability to read more information about it. \n\nAs you choose your card, think about which abilities you want to activate in the future. \n\nBuy a card.", TutorialTrigger.AFTER_PREVIOUS, false, false);
        GetLastStep().aiCardChoice = "angrymob";
        GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
        ArrowAllDrawCards();
		AddTutorialStep("Abilities", "Try to purchase a card that will activate one of your abilities.\n\nBuy a card.", TutorialTrigger.READY_TO_DRAFT, false, false);
		GetLastStep().aiCardChoice = "arena";
        GetLastStep().aiCardSecondChoice = "phalanx";
        GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
        ArrowAllDrawCards();
        _settingUpLocation = TutorialLocationEnum.DISTRICT_2_RIGHT;
        // The "{ability}" placeholder is filled in by the "ability" case. That case is reached
        // through runtimeStepSetupKey, unlike the post-setup keys used elsewhere in this file.
        AddTutorialStep("Abilities", "Your opponent managed to trigger an ability.{ability}", TutorialTrigger.PRE_AI_ABILITY, true, true);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.TYPE, 1, Direction.NONE, 0, 0);
        GetLastStep().AddFocusTarget(TutorialFocusTargetEnum.ABILITIES, 1, Direction.NONE, 1, 0);
        GetLastStep().runtimeStepSetupKey = "ability";
        // A second set of eight draft cards, attached to the step that explains the opponent's
        // ability.
        AddDraftCardToLastStep("joust");
        AddDraftCardToLastStep("epicofgil");
        AddDraftCardToLastStep("gamblinghall");
        AddDraftCardToLastStep("meditationhall");
        AddDraftCardToLastStep("holyknights");
        AddDraftCardToLastStep("theoracle");
        AddDraftCardToLastStep("moneylender");
        AddDraftCardToLastStep("skirmisher");
        AddTutorialStep("Abilities", "Keep trying to activate abilites and get as much culture and attack as you can.\n\nBuy a card.", TutorialTrigger.READY_TO_DRAFT, false, false);
        GetLastStep().aiCardChoice = "holyknights";
        GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
        ArrowAllDrawCards();
        _settingUpLocation = TutorialLocationEnum.DRAWPOOL_MIDDLE;
        // Both ability-order steps use DRAWPOOL_MIDDLE; the location goes back to DISTRICT_2_RIGHT
        // for the buying steps after them.
        AddTutorialStep("Ability Order", "If 2 cards would trigger abilities at the same time, cards that were purchased earlier (and are placed in spots with a lower number) trigger first.", TutorialTrigger.READY_TO_DRAFT, true, true);
        AddTutorialStep("Ability Order", "BUT if both cards were placed on the same turn, then one is chosen at random to go first.\n\nSo remember that what your opponent buys may affect what you think will happen.", TutorialTrigger.AFTER_PREVIOUS, true, true);
        _settingUpLocation = TutorialLocationEnum.DISTRICT_2_RIGHT;
        // Chained with AFTER_PREVIOUS, so it follows the ability-order text directly instead of
        // waiting for READY_TO_DRAFT like the other buying steps.
        AddTutorialStep("Abilities", "Buy three more cards.", TutorialTrigger.AFTER_PREVIOUS, false, false);
        GetLastStep().aiCardChoice = "joust";
        GetLastStep().aiCardSecondChoice = "meditationhall";
        GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
        ArrowAllDrawCards();
        // Draft cards for the "Buy three more cards" step; meditationhall is listed twice.
        AddDraftCardToLastStep("zealots");
        AddDraftCardToLastStep("counterfeiter");
        AddDraftCardToLastStep("meditationhall");
        AddDraftCardToLastStep("holyknights");
        AddDraftCardToLastStep("gamblinghall");
        AddDraftCardToLastStep("angrymob");
        AddDraftCardToLastStep("arena");
        AddDraftCardToLastStep("meditationhall");
        AddTutorialStep("Abilities", "Buy two more cards.  The Conquests phase is coming up soon.", TutorialTrigger.READY_TO_DRAFT, false, false);
        GetLastStep().aiCardChoice = "gamblinghall";
        GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
        ArrowAllDrawCards();
        AddTutorialStep("Abilities", "Buy one more card.", TutorialTrigger.READY_TO_DRAFT, false, false);
        GetLastStep().aiCardChoice = "counterfeiter";
        GetLastStep().aiCardSecondChoice = "meditationhall";
        GetLastStep().doneTrigger = TutorialTrigger.ANY_CARD_DRAFTED;
        ArrowAllDrawCards();
        _settingUpLocation = TutorialLocationEnum.DRAWPOOL_MIDDLE;
        // The end-of-round steps each wait for a phase trigger, from PRE_RESTORATION to
        // POST_REFILL_DISTRICT, and the last three are chained with AFTER_PREVIOUS.
        AddTutorialStep("End of Round", "That's the end of Round 1, and a full game lasts 4 rounds.\n\nAt this point, temporary bonuses go away.", TutorialTrigger.PRE_RESTORATION, true, true);
        AddTutorialStep("City Cards", "The cards you bought are still part of your city, and you will keep them for the whole game.", TutorialTrigger.POST_DISCARD_DISTRICT, true, true);
        AddTutorialStep("City Cards", "In Rounds 2 and 3, you will start with four of your current city cards chosen at random.", TutorialTrigger.PRE_REFILL_DISTRICT, true, true);
        AddTutorialStep("City Cards", "Don't worry if you don't like the 4 you got.  You're guaranteed to get a different 4 in the next round.", TutorialTrigger.POST_REFILL_DISTRICT, true, true);
        AddTutorialStep("Final Round", "And in the Final Round (round 4), you have more control over which of your city cards to use, so you can try to combine your 8 best cards together.", TutorialTrigger.AFTER_PREVIOUS, true, true);
        AddTutorialStep("Continue", "Play the next tutorial to learn about attacking, defending, and war.", TutorialTrigger.AFTER_PREVIOUS, true, true);
        // Has an empty title and empty content; its "exitGame" key makes RuntimeStepSetup call
        // LeaveGame.
        AddTutorialStep(string.Empty, string.Empty, TutorialTrigger.AFTER_PREVIOUS, true, true);
        GetLastStep().runtimeStepPostSetupKey = "exitGame";
    }

    public override void RuntimeStepSetup(TutorialStep step, string key, TutorialScreen screen)
    {
        // Keys that match no case do nothing.
        switch(key)
        {
            case "setup":
            {
                // Indexing entries 1 and 3 needs at least four entries in
                // GameData.instance.rivals.
                GameEngine.instance.netPlayer0.rivalID = GameData.instance.rivals[1].rivalID;
                GameEngine.instance.netPlayer1.rivalID = GameData.instance.rivals[3].rivalID;
                
                GameEngine.instance.netPlayer0.RefreshUI();
                GameEngine.instance.netPlayer1.RefreshUI();
                // Hides both players' resource pools.
                GameEngine.instance.GetPlayerByLocation(0).resourcePool.gameObject.SetActive(false);
                GameEngine.instance.GetPlayerByLocation(1).resourcePool.gameObject.SetActive(false);

                // Each preset card goes through the same sequence: create it, parent it to the
                // district, mark it placed, record the current round in roundsPlaced, set its
                // player and original owner, and refresh its UI.
                string[] decklist = new string[]{"pikemen", "ballistas", "mountedguard"};
                for(int i = 0; i < decklist.Length; i++)
                {
                    Card card = GameData.instance.CreateCard(decklist[i]);
                    // Passing false to SetParent keeps the card's local transform values instead
                    // of preserving its world position.
                    card.transform.SetParent(GameEngine.instance.netPlayer0.district.transform, false);
                    card.placed = true;
                    card.roundsPlaced.Add(GameEngine.instance.currentRound);
                    card.SetPlayer(GameEngine.instance.netPlayer0);
                    card.originalOwner = GameEngine.instance.netPlayer0;
                    card.RefreshUI();
                }

                decklist = new string[]{"phalanx", "phalanx"};
                for(int i = 0; i < decklist.Length; i++)
                {
                    Card card = GameData.instance.CreateCard(decklist[i]);
                    card.transform.SetParent(GameEngine.instance.netPlayer1.district.transform, false);
                    card.placed = true;
                    card.roundsPlaced.Add(GameEngine.instance.currentRound);
                    card.SetPlayer(GameEngine.instance.netPlayer1);
                    card.originalOwner = GameEngine.instance.netPlayer1;
                    card.RefreshUI();
                }

                // Positions are laid out once, after all cards of both districts have been added.
                GameEngine.instance.netPlayer0.district.UpdateCardPositions();
                GameEngine.instance.netPlayer1.district.UpdateCardPositions();
                // Conquests run at once on a new root animation action, using the cards placed
                // above.
                GameEngine.instance.HandleConquests(AnimationManager2.GetNewRootAction());
            }
            break;

            case "reset":
            {
                // Runs the same reset for every player in orderedPlayers.
                foreach(Player p in GameEngine.instance.orderedPlayers)
                {
                    p.vp.counter.Set(0);
                    p.gold.counter.Set(20);
                    p.district.Restart();
                }
                // HIDE_SKILLS, which Setup turned on, stays on only until this reset.
                flags[TutorialFlag.HIDE_SKILLS] = false;
                GameEngine.instance.currentRound = -1;
                GameEngine.instance.ShowDrawPool();
                GameEngine.instance.StartRound(AnimationManager2.GetNewRootAction(), true);
            }
            break;

            case "ability":
            {
                // END_AFTER_CONQUESTS, which Setup turned on, is cleared once this step sets up.
                flags[TutorialFlag.END_AFTER_CONQUESTS] = false;
                // Reads the remote player's second district card, so that district needs at least
                // two cards. If it is "arena", "{ability}" becomes the Arena and Angry Mob
                // sentence; any other card gives the Angry Mob and Phalanx sentence. Only content
                // changes, and originalContent keeps the placeholder.
                if(GameEngine.instance.GetRemotePlayer().district.GetCards()[1].cardID == "arena")
                {
                    step.content = step.content.Replace("{ability}", "\n\nThe Arena gives the Angry Mob  .c2.  bonus Culture.");
                }
                else
                {
                    step.content = step.content.Replace("{ability}", "\n\nThe Angry Mob allows the Phalanx to have  .a2.  bonus Attack.");
                }
                Debug.Log(step.content);
            }
            break;

            case "showRules":
            {
                // Toggles the reference sheet and then removes the screen passed in.
                DialogManager.instance.ToggleReferenceSheet();
                screen.RemoveScreen();
            }
            break;

            case "exitGame":
            {
                GameEngine.instance.LeaveGame();
            }
            break;
        }
    }
}
