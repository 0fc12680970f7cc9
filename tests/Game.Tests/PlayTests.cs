/*
 * Helpers turn typed lines into a solo game. Account reaches the menu, optionally with no unlocked
 * rival. Solo opens the solo dialog and waits with Until for the first pick. Play then calls Move
 * whenever MyMove says the player's input is awaited, and waits otherwise. Until gives up after
 * 600 one-unit waits, and both Until and Play stop on game over.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// A person plays solo from the main menu: the loadout, card clicks and keys, war, leaving, the end and its rewards, emotes.
public class PlayTests
{
	/// <summary>
	/// Read on each access, so they follow the engine of the game started last.
	/// </summary>
	static GameEngine Engine { get { return GameEngine.instance; } }
	static Player Me { get { return Engine.GetLocalPlayer(); } }

	// A registered account at the main menu: a new account's Ziana has her first slot unlocked; without a rival, none.
	static void Account(bool rival = true)
	{
		TestScene.Menu();
		// The empty unlockedRivals array is written before the game starts again, so the account
		// begins with no rival at all.
		if (!rival) TestScene.Restart(account => account["unlockedRivals"] = new JArray());
	}

	// Solo from the menu's dialogs and the loadout, until the first pick is awaited.
	static string Solo(string line = "press Normal")
	{
		Account();
		TestScene.Type("MainMenuManager.ShowSoloDialog", line, "press Play");
		// Returns once a pick is awaited, the game ends, or the wait limit runs out.
		return Until(MyMove);
	}

	static string Until(Func<bool> done)
	{
		string screen = TestScene.Type("screen");
		// done is checked before each wait, so a condition that already holds returns the current
		// screen without any waiting.
		for (int i = 0; i < 600 && !done() && !Engine.gameOver; i++) screen = TestScene.Type("wait 1");
		return screen;
	}

	static bool MyMove()
	{
		// Blocked input means no move, whatever the state. In war a move is awaited until the
		// player is done with combat; while placing, only when no pick is pending and a draftable
		// card remains.
		if (Engine.inputBlocked) return false;
		if (Engine.state == StateEnum.STATE_COMBAT) return !Me.DoneWithCombat();
		return Engine.state == StateEnum.STATE_PLACING && Me.pendingCardSelection == Direction.NONE && Me.currentDrawPool.GetDraftableDrawnCards().Any();
	}

	// The draft key of a pool slot (Player 0's PlayerKeyboardMapping).
	static string Key(Direction d) { return TestScene.Type("key " + "QWSA"[new[] { Direction.UP, Direction.RIGHT, Direction.DOWN, Direction.LEFT }.ToList().IndexOf(d)]); }

	// The person's move: a click on the affordable card with the most culture, or the hit on the sturdiest card.
	static string Move()
	{
		if (Engine.state == StateEnum.STATE_COMBAT)
			return TestScene.Click(Me.district.GetCards().Where(c => !c.discardedPreResolution).OrderByDescending(c => c.GetCurrentDurability() - c.pendingDamage).First());
		// Affordable cards sort first. Among them, culture counts double: culture 2 and attack 1
		// scores 5, which beats culture 1 and attack 2 at 4.
		return TestScene.Click(Me.currentDrawPool.GetDraftableDrawnCards().OrderByDescending(c => c.CanAfford()).ThenByDescending(c => 2 * c.GetCurrentCulture() + c.GetCurrentAttack()).First());
	}

	static string Play(Func<bool> until)
	{
		string screen = "";
		while (!until() && !Engine.gameOver) screen = MyMove() ? Move() : Until(() => MyMove() || until());
		return screen;
	}

	[Fact]
	public void TheLoadoutPinsACardForAnUnlockedRivalAndRefusesPlayWithoutOne()
	{
		Account(false);
		Assert.Contains("Please select an unlocked Rival", TestScene.Type("MainMenuManager.ShowSoloDialog", "press Normal", "press Play"));
		Account();
		string screen = TestScene.Type("MainMenuManager.ShowSoloDialog", "press Hard");
		// The first pinned card of the account's first unlocked rival, whose name the Hard loadout
		// shows.
		string pinned = (string)JObject.Parse(TestScene.Account())["unlockedRivals"][0]["pinnedCards"][0];
		Assert.Contains("[Ziana]\n", screen);
		Assert.Contains("[" + GameData.instance.GetCardName(pinned) + "]", screen);
		TestScene.Type("press Play");
		Assert.Equal(pinned, Me.pinnedRivalCards.Single());
		// Hard gives the AI a difficulty of 1.
		Assert.Equal(1f, Engine.GetRemotePlayer().GetComponent<AIPlayer>().difficulty);
	}

	[Fact]
	public void AKeyOnAnEmptySlotOrAClickIntoAFullDistrictBuysNothing()
	{
		Solo();
		Move();
		Until(MyMove);
		// After one pick, the first slot with no card; First throws if all four are filled.
		Direction empty = new[] { Direction.UP, Direction.RIGHT, Direction.DOWN, Direction.LEFT }.First(d => Me.currentDrawPool.GetCardByDirection(d) == null);
		int gold = Me.gold.amount;
		Key(empty);
		Assert.Equal(Direction.NONE, Me.pendingCardSelection);
		// With one card allowed per district and one already bought, a click on a pool card starts
		// no selection, spends no gold and adds no card.
		Engine.cardsPerDistrict = 1;
		TestScene.Click(Me.currentDrawPool.GetCards()[0]);
		Assert.Equal(Direction.NONE, Me.pendingCardSelection);
		Assert.Equal(gold, Me.gold.amount);
		Assert.Single(Me.district.GetCards());
	}

	[Fact]
	public void InWarClicksAssignTheHitsAndTheResetKeyTakesThemBack()
	{
		Solo();
		// Plays until a hit is awaited in war; one Move assigns pending damage, and R clears all
		// of it.
		Play(() => Engine.state == StateEnum.STATE_COMBAT && MyMove());
		Move();
		Assert.Contains(Me.district.GetCards(), c => c.pendingDamage > 0);
		TestScene.Type("key R");
		Assert.All(Me.district.GetCards(), c => Assert.Equal(0, c.pendingDamage));
		// Playing on into the second round shows that the game went on after the hits were taken
		// back.
		Play(() => Engine.currentRound == 1);
		Assert.False(Engine.gameOver);
	}

	[Fact]
	public void TheKeysPickTheDraftCards()
	{
		Solo();
		Card card = Me.currentDrawPool.GetCardByDirection(Direction.UP);
		Key(Direction.UP);
		Until(MyMove);
		Assert.Contains(card, Me.district.GetCards());
	}

	[Fact]
	public void AGameGoesFourRoundsToItsResultAndStatsThenBackToTheMenu()
	{
		Solo();
		// A condition that is never true runs the game to its end. Rounds count from 0, so 3 is
		// the fourth round.
		string screen = Play(() => false);
		int me = Me.vp.amount, them = Engine.GetRemotePlayer().vp.amount;
		Assert.Equal(3, Engine.currentRound);
		Assert.Contains(me > them ? "You Won!" : me < them ? Engine.GetRemotePlayer().playerName + " Won" : "Tie Game!", screen);
		Assert.Contains("Points\n" + me + "\n" + them + "\n", screen);
		screen = TestScene.Type("press Okay");
		// Only a win brings the chest screens before the menu.
		if (me > them) screen = TestScene.Type("press Open", "press Okay", "press Close");
		Assert.Contains("[Shop]", screen);
		Assert.Contains("FullLoadout", TestScene.Account());
	}

	[Fact]
	public void AnOpponentLeavingAfterRoundOneIsAWinWhoseOpenedChestPaysItsCoins()
	{
		Solo();
		Play(() => Engine.currentRound == 1);
		// A TYPE_LEFT_GAME call from the remote player's network player, as when the opponent
		// leaves.
		Engine.GetRemotePlayer().networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_LEFT_GAME, Direction.NONE), false);
		Assert.Contains("You Won! (Forfeit)", TestScene.Type("wait 1"));
		Assert.DoesNotContain("[Okay]", TestScene.Type("press Okay"));
		string screen = TestScene.Type("press Open");
		int coins = (int)JObject.Parse(TestScene.Account())["coins"];
		// The coins credited must be one of MetagameManager.gameWonRewards, and the chest screen
		// must show the same amount.
		Assert.Contains(coins, MetagameManager.gameWonRewards);
		Assert.Contains(coins + " coins", screen);
		Assert.Contains("[Claim]\nStraw Victory", TestScene.Type("press Okay"));
		Assert.Contains("[Shop]", TestScene.Type("press Close"));
	}

	[Fact]
	public void LeavingMidGameForfeits()
	{
		Solo();
		Assert.Contains("You Forfeit", TestScene.Type("press Menu", "press Leave Game"));
		Assert.True(Me.leftGame);
		Assert.Contains("[Shop]", TestScene.Type("press Okay"));
	}

	[Fact]
	public void AnEmoteShowsAndTheAIAnswersWithItsOwn()
	{
		Account();
		TestScene.Type("MainMenuManager.ShowMPDialog", "press vs Anyone", "press Play");
		Until(MyMove);
		string them = Engine.GetRemotePlayer().playerName + " says: Good Game!", screen = "";
		// Up to 8 rounds of emoting, 16 units apart, stopping once the AI's answer is on the
		// screen.
		for (int i = 0; i < 8 && !screen.Contains(them); i++) {
			screen = TestScene.Type("press Emote", "press Good Game!");
			Assert.Contains(Me.playerName + " says: Good Game!", screen);
			TestScene.Type("wait 16");
		}
		Assert.Contains(them, screen);
	}
}
