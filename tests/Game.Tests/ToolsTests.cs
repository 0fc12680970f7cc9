/*
 * Each test reaches the state it needs through TestScene or Program.Start, then checks the account
 * file, the screen or the collected log. The constructor hooks Application.logMessageReceived and
 * Dispose unhooks it. xUnit makes a new instance for each test, so log holds only that test's
 * messages.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

// Replays, metrics, the simulator, the status monitor, the debug console, the page hooks and the keyboard.
public class ToolsTests : IDisposable
{
	string log = "";

	public ToolsTests() { Application.logMessageReceived += Hook; }
	public void Dispose() { Application.logMessageReceived -= Hook; }
	/// <summary>
	/// Keeps only each message's condition, one per line; stack traces and log types are dropped.
	/// </summary>
	void Hook(string condition, string stackTrace, LogType type) { log += condition + "\n"; }

	[Fact]
	public void FromReplayPlaysTheSampleLogToItsEndAndIsLeftForTheMenu()
	{
		TestScene.Menu();
		// FromReplay plays the sample log, and 600 units give it time to reach its end.
		TestScene.Type("FromReplay", "wait 600");
		Assert.Equal(227833732, GameRandom.seed);
		Assert.Equal(75, GameEngine.instance.replayLog.Count);
		Assert.False(GameEngine.instance.replayLog.CatchUp());
		string account = TestScene.Account();
		Assert.Contains("[Shop]", TestScene.Type("press Menu", "press Leave Game"));
		// Leaving the replayed game leaves the account file exactly as it was, so a replay records
		// nothing to it.
		Assert.Equal(account, TestScene.Account());
	}

	[Fact]
	public void AFinishedGameStoresItsLogAndItsMetricsToTheLastEventAndALoggedExceptionAsError()
	{
		TestScene.Menu();
		Assert.Contains("\"category\": \"NewUserButton\"", TestScene.Account());
		LogError.loggedErrors = 0;
		// After one tick, an exception logged this way appears among the account's metrics as an
		// Error event carrying its message.
		Debug.LogException(new InvalidOperationException("boom"));
		TestScene.Type("wait 1");
		Assert.Matches("\"category\": \"Error\"[^}]*boom", TestScene.Account());
		// AIOnly with 600 units of waiting plays a whole game to its end.
		TestScene.Type("AIOnly", "wait 600");
		Assert.True(GameEngine.instance.gameOver);
		string gameID = GameEngine.instance.gameID;
		// Won: the result, the chest and the quests, back to the menu.
		Assert.Contains("[Shop]", TestScene.Type("press Okay", "press Open", "press Okay", "press Close"));
		string account = TestScene.Account();
		Assert.Contains("\"id\": \"" + gameID + "\"", account);
		Assert.Contains("\"pnid\": 1", account);
		// The game's events, in batches and then the rest once the last turn's result is logged.
		Assert.True(account.Split("\"round\"").Length > 41);
		Assert.Matches("\"category\": \"(Won|Lost|Tied)\"[^}]*\"round\": 3,", account);
		// The metrics queue is empty once the game's last event has been sent.
		Assert.Empty(MetricsManager.instance.gameEvents);
	}

	[Fact]
	public void TheFrameRateDisplaySwitchedOnSendsFPSMetrics()
	{
		TestScene.Menu();
		// The FPSDisplay object is switched on directly, and 11 units give it time to send an AVG
		// metric.
		PlayerLoop.AllGameObjects.First(go => go.name == "FPSDisplay").SetActive(true);
		TestScene.Type("wait 11");
		Assert.Matches("\"category\": \"FPS\"[^}]*\"sc\": \"AVG\"", TestScene.Account());
	}

	[Fact]
	public void TheSimulatorWritesACumulativeRowPerSession()
	{
		string dir = Path.Combine(Path.GetTempPath(), "sim-" + Guid.NewGuid().ToString("N"));
		// The data path is set only for the simulator's run and cleared afterwards, so a fresh
		// temp directory receives the Database folder.
		Environment.SetEnvironmentVariable("APPLICATION_DATA_PATH", dir);
		Program.Start("simulator");
		Environment.SetEnvironmentVariable("APPLICATION_DATA_PATH", null);
		string[] rows = File.ReadAllLines(Path.Combine(dir, "Database", "Simulation301.csv"));
		// One header row plus one row for each of 365 sessions.
		Assert.Equal(366, rows.Length);
		Assert.StartsWith("session,totalStarter,", rows[0]);
		Assert.EndsWith(",301.00", rows[1]);
		Assert.EndsWith(",109865.00", rows[365]);
	}

	[Fact]
	public void TheStatusMonitorShowsCountsItsLoginIsRefusedAndRecentEventsFill()
	{
		TestScene.Menu();
		// Status mode returns its screen at once; its own login attempt is refused, which shows in
		// the log.
		Assert.Contains("Total Online Players: 1\n", Program.Start("status"));
		Assert.Contains("Error Authenticating Player...", log);
		string screen = TestScene.Type("GameStatus.RefreshRecentEvents");
		Assert.Contains("User\nbobby\n", screen);
		Assert.Contains("NewUserButton", screen);
	}

	[Fact]
	public void ConsoleCommandsRunAsTypedLinesAndAMissingArgumentIsReported()
	{
		TestScene.Menu();
		// With no arguments, AddCoins prints its usage on the screen as an error.
		Assert.Contains("Error: Usage: AddCoins(Int32 coins, String metricSC", TestScene.Type("AddCoins"));
		TestScene.Type("CompleteNextTutorial", "AddCoins 50 Console Cheat", "AddScience 30 Console Cheat");
		string account = TestScene.Account();
		Assert.Contains("\"coins\": 50,", account);
		Assert.Contains("\"science\": 30,", account);
		Assert.Contains("\"basicsMerged\"", account);
		TestScene.Type("ResetUserCheat");
		// ResetUserCheat puts the coins back to 0.
		Assert.Contains("\"coins\": 0,", TestScene.Account());
		Assert.Contains("Register or Login", TestScene.Type("Logout"));
	}

	[Fact]
	public void TheMarketingDialogOpensItsPageOnPointerDown()
	{
		TestScene.Menu();
		Assert.Contains("Steam Greenlight?", TestScene.Type("ShowMarketingDialog"));
		// Sure closes the dialog, and the page is opened through Application.OpenURL, which the
		// log records.
		Assert.DoesNotContain("Steam Greenlight?", TestScene.Type("press Sure"));
		Assert.Contains("Application.OpenURL: http://steamcommunity.com/sharedfiles/filedetails/?id=839641752", log);
	}

	[Fact]
	public void AHiddenBrowserTabCancelsASearch()
	{
		TestScene.Menu();
		MainMenuManager.instance.PlayVsAnyone();
		PlayerLoop.RunFor(1);
		// After one second of searching, the tab going hidden cancels the search with this
		// message.
		Assert.Contains("Cannot connect while browser tab is inactive", TestScene.Type("MainMenuManager.HandleTabVisibility false"));
		TestScene.Type("MainMenuManager.OpenLinkJSPlugin http://example.com");
		Assert.Contains("OpenLinkJSPlugin called with URL: http://example.com", log);
	}

	[Fact]
	public void TabMovesBetweenFieldsReturnSubmitsAndModifiersStepACounter()
	{
		TestScene.Start();
		TestScene.Type("press Register", "type Email bobby@example.com", "type Username bobby", "type Password secret1", "key Tab");
		// Tab moves the selection forward one input, Shift+Tab moves it back, and Return submits
		// the registration.
		Assert.Equal("Input2", EventSystem.current.currentSelectedGameObject.name);
		TestScene.Type("key LeftShift+Tab");
		Assert.Equal("Input1", EventSystem.current.currentSelectedGameObject.name);
		Assert.Contains("Welcome to", TestScene.Type("key Return"));
		TestScene.Type("press Close", "press Okay");
		Counter counter = UnityEngine.Object.FindObjectsOfType<Counter>().Last();
		int start = counter.counter;
		TestScene.Type("Counter.HandleClick", "key LeftControl Counter.HandleClick", "key RightShift Counter.HandleClick");
		// A plain click, a Control click and a right-Shift click together add 5.
		Assert.Equal(start + 5, counter.counter);
	}
}
