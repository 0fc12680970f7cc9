/*
 * Plays the three tutorials from new accounts and checks completion, coins and the tutorial list
 * shown afterwards. Two further tests check that a waiting popup refuses clicks and that the
 * rulebook's filters work. Play registers, marks earlier tutorials done with the console cheat,
 * then loops up to 400 times on the screen text. It presses Next when offered, clicks a card on
 * every other pass when the text asks for one, and otherwise waits.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
	// A click on a card, in turn: the draft's four, or in war the district's.
	static string Click(int move)
	{
		Player me = GameEngine.instance.GetLocalPlayer();
		List<Card> district = me.district.GetCards();
		// In war it cycles through the district by move. In the draft it goes UP, RIGHT, DOWN,
		// LEFT, so move 5 picks RIGHT.
		Card card = GameEngine.instance.state == StateEnum.STATE_COMBAT ? (district.Count > 0 ? district[move % district.Count] : null)
			: me.currentDrawPool.GetCardByDirection(new[] { Direction.UP, Direction.RIGHT, Direction.DOWN, Direction.LEFT }[move % 4]);
		// Unity's object test treats a missing card as false, so an empty district or slot becomes
		// a wait instead.
		return card ? TestScene.Click(card) : TestScene.Type("wait 2");
	}

	// Opens a tutorial from the welcome dialog after `done` tutorials were completed (the console cheat), and follows its
	// popups as a player does: Next on one waiting for it, a click on a card when a step asks for one, else a wait; until
	// the game is over and its reward is shown, which Okay closes.
	static string Play(string tutorial, int done)
	{
		TestScene.Start();
		TestScene.Register("bobby", "secret1");
		for (int i = 0; i < done; i++)
			TestScene.Type("CompleteNextTutorial", "wait 1");
		string screen = TestScene.Type("press Tutorial", "press " + tutorial);
		for (int i = 0, moves = 0; i < 400 && !screen.Contains("You earned"); i++) {
			// Phrases in the lowercased text mark a step that wants a card; only even passes
			// click, and odd passes wait.
			bool asks = new[] { "click on", "buy ", "choice", "to go" }.Any(screen.ToLower().Contains);
			screen = screen.Contains("[Next]") ? TestScene.Type("press Next") : asks && i % 2 == 0 ? Click(moves++) : TestScene.Type("wait 2");
		}
		Assert.Contains("You earned 50 coins!", screen);
		return TestScene.Type("press Okay");
	}

	static string Completed()
	{
		// The completed tutorials, joined with commas in their stored order.
		return string.Join(",", MainMenuManager.instance.user.tutorialsCompleted);
	}

	[Fact]
	public void BasicsPlaysToItsEndPaysItsCoinsAndOffersWar()
	{
		string screen = Play("Basics", 0);
		Assert.Equal("basicsMerged", Completed());
		Assert.Equal(50, MainMenuManager.instance.user.coins);
		Assert.Contains("\"coins\": 50", TestScene.Account());
		// Basics done leaves War open and Economy listed but not yet offered.
		Assert.Contains("[Basics]\n[War]\nEconomy\n", screen);
	}

	[Fact]
	public void WarPlaysThroughItsDamageStepsAndOffersEconomy()
	{
		string screen = Play("War", 1);
		Assert.Equal("basicsMerged,war", Completed());
		Assert.Equal(50, MainMenuManager.instance.user.coins);
		Assert.Contains("[War]\n[Economy]\n", screen);
	}

	[Fact]
	public void EconomyPlaysToItsEndAndNoTutorialIsLeft()
	{
		List<string> exceptions = new List<string>();
		// Any exception logged while Economy plays fails the test; the handler is removed in
		// finally even if Play throws.
		Application.LogCallback log = (condition, stackTrace, type) => { if (type == LogType.Exception) exceptions.Add(condition); };
		Application.logMessageReceived += log;
		string screen;
		try {
			screen = Play("Economy", 2);
		} finally {
			Application.logMessageReceived -= log;
		}
		Assert.Empty(exceptions);
		Assert.Equal("basicsMerged,war,economy", Completed());
		Assert.Equal(50, MainMenuManager.instance.user.coins);
		// With all three completed, no tutorial is left to offer.
		Assert.Null(MainMenuManager.instance.user.GetNextTutorialToComplete());
		Assert.DoesNotContain("[Video]", screen);
	}

	[Fact]
	public void AClickWhileAPopupWaitsForNextIsRefused()
	{
		TestScene.Start();
		TestScene.Register("bobby", "secret1");
		string screen = TestScene.Type("press Tutorial", "press Basics");
		for (int i = 0; i < 20 && !screen.Contains("Here you have 4 possible choices"); i++)
			screen = TestScene.Type(screen.Contains("[Next]") ? "press Next" : "wait 2");
		// With the choices popup waiting for Next, a click on a card is refused and the popup
		// stays.
		screen = Click(0);
		Assert.Contains("Here you have 4 possible choices", screen);
		Assert.Contains("generate points directly", TestScene.Type("press Next", "wait 2"));
		// After Next, the earlier click has left no card selected.
		Assert.Equal(Direction.NONE, GameEngine.instance.GetLocalPlayer().pendingCardSelection);
	}

	[Fact]
	public void TheRulebookOpensItsFiltersChangeThePageAndItCloses()
	{
		TestScene.Start();
		TestScene.Register("bobby", "secret1");
		string screen = TestScene.Type("press Rulebook");
		Assert.Contains("Each round: Build, Conquer, War, Score, Restore.", screen);
		Assert.Contains("Special ability", screen);
		screen = TestScene.Type("press Rivals");
		Assert.Contains("[Ziana]", screen);
		Assert.DoesNotContain("Special ability", screen);
		// Each filter changes the page: Rivals drops the abilities text and War shows its own
		// rules.
		Assert.Contains("splits off", TestScene.Type("press War"));
		screen = TestScene.Type("press Back");
		Assert.DoesNotContain("Rulebook\n", screen);
		// Back closes the rulebook and returns to the welcome screen.
		Assert.Contains("Welcome to", screen);
	}
}
