/*
 * Checks registration and login through the scene's text interface. Each test starts a new scene,
 * registers an account, then reads the screen text and the stored account that TestScene.Account
 * returns.
 */
using Xunit;

public class LoginTests
{
	[Fact]
	public void RegisteringShowsTheAccountOnTheMainMenu()
	{
		Assert.Contains("Register or Login", TestScene.Start());
		string screen = TestScene.Register("bobby", "secret1");
		Assert.Contains("bobby\n0\n", screen);
		Assert.Contains("Welcome to", screen);
		Assert.Contains("\"bobby\"", TestScene.Account());
	}

	[Fact]
	public void ATakenNameIsRefusedAndTheFirstAccountStays()
	{
		TestScene.Start();
		TestScene.Register("bobby", "secret1");
		TestScene.Type("Logout");
		// A second registration under the same name with another password must fail, and the first
		// password must still log in afterwards.
		Assert.Contains("That username is already taken", TestScene.Register("bobby", "other"));
		TestScene.Type("press Okay");
		Assert.Contains("bobby\n", TestScene.Type("LoginConsole bobby secret1"));
	}

	[Fact]
	public void TheStoredAccountLogsInAgainAndAWrongPasswordIsRefused()
	{
		TestScene.Start();
		TestScene.Register("bobby", "secret1");
		// Starting again from TestScene.accountFile shows the account's name and 0 with no new
		// registration.
		Assert.Contains("bobby\n0\n", TestScene.Start(TestScene.accountFile));
		TestScene.Type("Logout", "press Login", "type Username bobby", "type Password wrong");
		Assert.Contains("That username or password is incorrect", TestScene.Type("press Submit"));
		TestScene.Type("press Okay", "press Login", "type Username bobby", "type Password secret1", "press Submit");
		Assert.True(GameSparks.Core.GS.Authenticated);
		Assert.Equal("bobby", MainMenuManager.instance.user.displayName);
	}

	[Fact]
	public void TheWelcomeDialogIsShownOnceAndItsFlagStored()
	{
		TestScene.Start();
		TestScene.Register("bobby", "secret1");
		Assert.Contains("You can always access the tutorials", TestScene.Type("press Close"));
		Assert.Contains("NoShowNewUserScreen", TestScene.Account());
		// Once the NoShowNewUserScreen flag is stored, a restart on the same file no longer shows
		// the welcome text.
		Assert.DoesNotContain("Welcome to", TestScene.Start(TestScene.accountFile));
	}
}
