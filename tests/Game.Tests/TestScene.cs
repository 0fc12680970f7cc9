using System;
using System.IO;
using GameSparks.Core;
using Newtonsoft.Json.Linq;

// Starts the game as the README's start does, on an account file of the test's own, and types lines into it.
public static class TestScene
{
	public static string accountFile;

	public static string Start(string file = null)
	{
		accountFile = file ?? Path.Combine(Path.GetTempPath(), "account-" + Guid.NewGuid().ToString("N") + ".json");
		GS.AccountFile = accountFile;
		return Program.Start();
	}

	// Each line as the host takes it; returns the last screen, with any error the host printed.
	public static string Type(params string[] lines)
	{
		string screen = "";
		foreach (string line in lines)
			screen = Program.Execute(line);
		return screen;
	}

	// The person's click on a card, on its button as the host's `click` makes it (a name may stand for cards on both sides).
	public static string Click(Card card)
	{
		card.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		return Type("wait 0");
	}

	public static string Register(string user, string password)
	{
		return Type("press Register", "type Email " + user + "@example.com", "type Username " + user, "type Password " + password, "press Submit");
	}

	// A registered account past the welcome dialogs, at the main menu.
	public static string Menu()
	{
		Start();
		Register("bobby", "secret1");
		return Type("press Close", "press Okay");
	}

	// Edits the account's file, as the server's store changes under the running game.
	public static void Edit(Action<JObject> edit)
	{
		JObject account = JObject.Parse(Account());
		edit(account);
		File.WriteAllText(accountFile, account.ToString());
	}

	// Edits the account's file and starts the game again on it.
	public static string Restart(Action<JObject> edit)
	{
		Edit(edit);
		return Start(accountFile);
	}

	public static string Account()
	{
		return File.ReadAllText(accountFile);
	}
}
