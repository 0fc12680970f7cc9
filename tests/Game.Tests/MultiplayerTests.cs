/*
 * Drives the multiplayer menu through typed lines and checks the resulting game, network room and
 * account file. Each test reaches the main menu through Begin. It then either searches with
 * Search, or uses Friend to place a second client's network player in a password room, with RPCs
 * sent as if from that client. Assertions read the MainMenuManager, GameEngine and PhotonNetwork
 * singletons and the account JSON, where Logged finds metric entries by category and sc. Time is
 * advanced by typed wait lines or by PlayerLoop.RunFor.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class MultiplayerTests
{
	/// <summary>
	/// Read on each access rather than cached, so it follows the instance of whichever game
	/// TestScene started last.
	/// </summary>
	static MainMenuManager Menu { get { return MainMenuManager.instance; } }

	// A registered account at the main menu.
	static void Begin(bool admin = false)
	{
		TestScene.Menu();
		// Restart rewrites the account file with admin set to true and starts the game again on
		// that file, so the flag is in place before any search.
		if (admin) TestScene.Restart(account => account["admin"] = true);
	}

	/// <summary>
	/// Opens the mode dialog from Play, picks the mode named by vs and presses Play to start the
	/// search. The extra lines are typed afterwards, and only the screen after the last of them is
	/// returned, which is empty when none are given.
	/// </summary>
	static string Search(string vs, params string[] more)
	{
		TestScene.Type("press Play", "press " + vs, "press Play");
		return TestScene.Type(more);
	}

	static bool Logged(string category, string sc)
	{
		// The pattern allows no closing brace between the two fields, so both must sit in one
		// metric object. For example, Logged("FinishedGame", "3") needs "category": "FinishedGame"
		// followed by "sc": "3" inside the same object.
		return Regex.IsMatch(TestScene.Account(), "\"category\": \"" + category + "\",[^}]*\"sc\": \"" + sc + "\"");
	}

	[Fact]
	public void VsAnyoneFindsNobodyAndAFakeOpponentPlaysTheGameToItsEnd()
	{
		Begin();
		// Taken before the search so that the elapsed time can be checked: the fake opponent must
		// not arrive before PhotonNetworkManager.secondsBeforeFake has passed.
		float searched = Time.time;
		Search("vs Anyone");
		Assert.True(Menu.isFakeMP);
		Assert.True(Time.time - searched >= PhotonNetworkManager.secondsBeforeFake);
		Assert.Equal(0.5f, GameEngine.instance.GetRemotePlayer().GetComponent<AIPlayer>().difficulty);
		// The AI's debugging profile emotes on every round's scoring and at the end, so the game's events are seen to reach it.
		((AIEmoteProfile)typeof(EmoticonManager).GetField("aiEmoteProfile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(EmoticonManager.instance)).SetDebugProfile();
		// Up to 40 passes of the four draft keys and a 50-unit wait, stopping as soon as the game
		// ends; if 40 passes are not enough, the assertion below fails.
		for (int i = 0; i < 40 && !GameEngine.instance.gameOver; i++)
			TestScene.Type("key Q", "key W", "key S", "key A", "wait 50");
		Assert.True(GameEngine.instance.gameOver);
		// The fallback game is rewarded as a matched one: a chest whether won or lost, and the result in the stats.
		string screen = TestScene.Type("press Okay");
		Assert.Contains("Choose Reward!", screen);
		Assert.DoesNotContain("Earn higher rewards", screen);
		TestScene.Type("press Open", "press Okay", "press Close");
		JObject account = JObject.Parse(TestScene.Account());
		// Exactly one of the three result counters went up, whichever result the game had.
		Assert.Equal(1, (int)account["wins"] + (int)account["losses"] + (int)account["ties"]);
		Assert.True(Logged("FinishedGame", "3"));
		Assert.Equal(1, Menu.user.completedMPGames);
		// The AI emoted on the game's events, the player never having emoted.
		Assert.Contains("\"AIEmote\"", TestScene.Account());
	}

	[Fact]
	public void CancellingTheSearchLeavesTheRoomAndNoFakeGameFollows()
	{
		Begin();
		Menu.PlayVsAnyone();
		// Five seconds of the loop bring up the search dialog, whose average-wait text is built
		// from PhotonNetworkManager.secondsBeforeFake.
		PlayerLoop.RunFor(5);
		Assert.Contains("Waiting for an opponent...\n\nAverage wait time: " + PhotonNetworkManager.secondsBeforeFake + " seconds\n[Cancel]", TestScene.Type("screen"));
		// After Cancel and a 30-unit wait, the multiplayer screen is gone and the room has been
		// left, so no fake game can start from it.
		Assert.DoesNotContain("Multiplayer", TestScene.Type("press Cancel", "wait 30"));
		Assert.False(PhotonNetwork.inRoom);
		Assert.False(Menu.isFakeMP);
		Assert.True(Logged("CancelNewGameSearch", "2"));
	}

	[Fact]
	public void AnAdminIsNeverGivenAFakeOpponent()
	{
		Begin(true);
		// The same search as an ordinary account makes, but after the wait this client is still in
		// the room waiting.
		Assert.Contains("Waiting for an opponent", Search("vs Anyone", "wait 30"));
		Assert.True(PhotonNetwork.inRoom);
		Assert.False(Menu.isFakeMP);
	}

	[Fact]
	public void APasswordMakesAHiddenRoomOfThatNameThatWaitsForTheFriend()
	{
		Begin();
		// Play with the password empty is refused with a message, which OK closes before the
		// password is typed.
		Assert.Contains("Please fill in all fields", Search("vs Friend", "press Play"));
		TestScene.Type("press OK", "type Password lucky7");
		Assert.Contains("Waiting for friend...\n[Cancel]", TestScene.Type("press Play", "wait 30"));
		// The password becomes the room's name and the room is not listed, so only a client given
		// that name can join it.
		Assert.Equal("lucky7", PhotonNetwork.room.name);
		Assert.False(PhotonNetwork.room.visible);
		Assert.False(Menu.isFakeMP);
		Assert.True(Logged("StartNewGameSearch", "4"));
	}

	[Fact]
	public void AFakeGameReconnectsWhenMetricsSaveAgainAndEndsWhenTheCountdownRunsOut()
	{
		Begin();
		Search("vs Anyone");
		// What GameSparksManager.SaveGameMetrics does when a save fails in a fake game.
		Menu.OnNetworkPlayerDestroyed(null);
		// One tick is enough for both the Disconnected and the Reconnected metric to be logged
		// with sc 3.
		TestScene.Type("wait 1");
		Assert.True(Logged("Disconnected", "3") && Logged("Reconnected", "3"));
		Assert.False(Menu.localPlayerDisconnected || GameEngine.instance.gameOver);
		Assert.True(Menu.gameView.activeSelf);
		string file = TestScene.accountFile;
		// With the account file moved aside, the second drop is not followed by a reconnect. The
		// finally block moves the file back even when an assertion fails.
		File.Move(file, file + ".off");
		try {
			Menu.OnNetworkPlayerDestroyed(null);
			PlayerLoop.RunFor(5);
			// The second drop of a game gets 10 seconds less.
			Assert.Contains("Connection lost, reconnecting... 45", TestScene.Type("screen"));
			// Fifty more units run out the countdown, after which the game view is hidden and the
			// engine is back in its pregame state.
			TestScene.Type("wait 50");
			Assert.False(Menu.gameView.activeSelf);
			Assert.Equal(StateEnum.STATE_PREGAME, GameEngine.instance.state);
		} finally {
			File.Move(file + ".off", file);
		}
	}

	// vs Friend: this client made the room; the friend's network player arrives as another client's object, with who they are.
	static PhotonView Friend(bool master)
	{
		Begin();
		Search("vs Friend", "type Password lucky7", "press Play");
		// master sets whether the arriving object belongs to the master client. Callers pass true
		// when that side must send the seed and start, or later leave as master.
		PhotonView friend = PhotonNetwork.InstantiateAsOtherClient("NetworkPlayer", master).GetComponent<PhotonView>();
		// The last argument is 0 for a first join; the rejoin below passes the replay log length
		// recorded before the drop.
		friend.RPCFromOtherClient("SetPlayerInfo", "Kim", "kim-id", "lorenzo", new string[0], GameData.instance.GetStarterCards().ToArray(), 0);
		return friend;
	}

	static void Move(PhotonView view, Direction d, bool pending = false)
	{
		// A swipe sent as if by view's owner, stamped with the local replay log's current length;
		// pending is passed through as ReceiveRPC's final argument.
		view.RPCFromOtherClient("ReceiveRPC", (int)RemoteCallType.TYPE_SWIPE, (int)d, 0, GameEngine.instance.replayLog.Count, pending);
	}

	[Fact]
	public void AFriendsNetworkPlayerBringsTheirNameRivalMovesAndEmotes()
	{
		PhotonView friend = Friend(false);
		// One tick lets SetPlayerInfo reach the screen: the friend's name, their rival in
		// brackets, and the first round's build turn.
		string screen = TestScene.Type("wait 1");
		Player them = GameEngine.instance.GetRemotePlayer();
		Assert.Contains("Round 1/4   Build   Turn 1", screen);
		Assert.Contains("Kim\n", screen);
		Assert.Contains("[Lorenzo]", screen);
		Assert.Equal("kim-id", them.userID);
		// Taken from the friend's UP slot before their swipe, so it can be looked for in their
		// district once this side has also picked.
		Card card = them.currentDrawPool.GetCardByDirection(Direction.UP);
		Move(friend, Direction.UP);
		TestScene.Click(GameEngine.instance.GetLocalPlayer().currentDrawPool.GetCardByDirection(Direction.UP));
		Assert.Contains(card, them.district.GetCards());
		friend.RPCFromOtherClient("EmoteRPC", "Good Game!");
		Assert.Contains("Kim says: Good Game!", TestScene.Type("wait 1"));
	}

	[Fact]
	public void ARejoiningSideCatchesUpOnTheMovesTheServerResends()
	{
		PhotonView server = Friend(true), mine = GameEngine.instance.GetLocalPlayer().networkPlayer.GetComponent<PhotonView>();
		// What ReplayFromServerToClient resends from the server's log: the seed and the start, then two turns of moves.
		server.RPCFromOtherClient("ReceiveRPC", (int)RemoteCallType.TYPE_SEED, (int)Direction.NONE, 12345, 0, true);
		// The fourth argument is a log position, as Move sends it: 0 for the seed and 1 for the
		// start.
		server.RPCFromOtherClient("ReceiveRPC", (int)RemoteCallType.TYPE_START_GAME, (int)Direction.NONE, 0, 1, true);
		TestScene.Type("wait 1");
		Player me = GameEngine.instance.GetLocalPlayer(), them = GameEngine.instance.GetRemotePlayer();
		int[] before = { me.district.GetCards().Count, them.district.GetCards().Count };
		// Picks the slot of a player's first draftable card, so every resent swipe names a card
		// that really is in that pool.
		Direction Pick(Player p) => p.currentDrawPool.GetDirectionOfCard(p.currentDrawPool.GetDraftableDrawnCards().First());
		// Each turn resends both sides' swipes with pending true, the local one through this
		// client's own view, then waits for the turn to resolve.
		for (int turn = 0; turn < 2; turn++) {
			Move(server, Pick(them), true);
			Move(mine, Pick(me), true);
			TestScene.Type("wait 2");
		}
		Assert.Equal(12345, GameRandom.seed);
		Assert.Contains("Round 1/4   Build   Turn 3", TestScene.Type("screen"));
		// Two turns add exactly two cards to each district.
		Assert.Equal(new[] { before[0] + 2, before[1] + 2 }, new[] { me.district.GetCards().Count, them.district.GetCards().Count });
	}

	[Fact]
	public void TheMasterClientLeavingAndComingBackEndsTheWaitAndTheGameGoesOn()
	{
		PhotonView friend = Friend(true);
		friend.RPCFromOtherClient("ReceiveRPC", (int)RemoteCallType.TYPE_SEED, (int)Direction.NONE, 12345, 0, false);
		friend.RPCFromOtherClient("ReceiveRPC", (int)RemoteCallType.TYPE_START_GAME, (int)Direction.NONE, 0, 1, false);
		TestScene.Type("wait 1");
		Player them = GameEngine.instance.GetRemotePlayer();
		// Recorded before the drop, to show that the rejoin neither replays moves nor resets
		// income.
		int income = them.resourcePool.GetIncomeStat().amount, logged = GameEngine.instance.replayLog.Count;
		// This side stays, and is the master client from now on.
		PhotonNetwork.OtherClientLeaves(friend.gameObject);
		PlayerLoop.RunFor(5);
		Assert.Contains("Opponent disconnected, waiting...", TestScene.Type("screen"));
		// The friend returns as a non-master object.
		friend = PhotonNetwork.InstantiateAsOtherClient("NetworkPlayer", false).GetComponent<PhotonView>();
		friend.RPCFromOtherClient("SetPlayerInfo", "Kim", "kim-id", "lorenzo", new string[0], GameData.instance.GetStarterCards().ToArray(), logged);
		TestScene.Type("wait 1");
		Assert.False(GameEngine.instance.gameOver);
		Assert.True(Logged("OpponentReconnected", "4"));
		Assert.Equal(income, them.resourcePool.GetIncomeStat().amount);
		// Neither the replay log length nor the seed changed.
		Assert.Equal(new[] { logged, 12345 }, new[] { GameEngine.instance.replayLog.Count, GameRandom.seed });
	}
}
