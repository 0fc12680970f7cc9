/*
 * Drives the alliance panel of the empire view through the scene's text interface, checking both
 * the screen text and the stored account JSON. Each test starts a fresh scene, registers an
 * account and types presses and console commands. The ALLIANCES_ENABLED variable is set just for
 * the call to TestScene.Start and cleared again. Create builds on Empire to make the player the
 * owner of one alliance, and most tests start from there. The last test leaves the variable unset
 * and expects the panel to stay closed.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

public class AllianceTests
{
	// Registers and opens the empire view, with alliances switched on as ALLIANCES_ENABLED=1 does.
	static string Empire(bool enabled = true)
	{
		Environment.SetEnvironmentVariable("ALLIANCES_ENABLED", enabled ? "1" : null);
		TestScene.Start();
		// Cleared right after Start so the setting does not linger in the process environment for
		// later tests. A later Restart therefore has to set it again, as
		// TheOwnerAcceptsARequesterAsAMember does.
		Environment.SetEnvironmentVariable("ALLIANCES_ENABLED", null);
		TestScene.Register("al", "secret1");
		return TestScene.Type("press Close", "press Okay", "press Empire");
	}

	static string Create()
	{
		Empire();
		// The middle word of the name is one the game filters out, so the tests expect the name
		// back as "Big  Club" with two spaces.
		return TestScene.Type("press Join Alliance", "press Create Alliance", "type Name Big shit Club", "type Description We win", "press OK");
	}

	[Fact]
	public void ACreatedAllianceShowsInThePanelWithoutFilteredWordsAndCanBeEdited()
	{
		Assert.Contains("You are now the owner of Big  Club", Create());
		Assert.Contains("Big  Club\nWe win\n", TestScene.Type("press OK"));
		TestScene.Type("press Edit", "type Description Only winners");
		Assert.Contains("Alliance Description Edited", TestScene.Type("press OK"));
		Assert.Contains("Big  Club\nOnly winners\n", TestScene.Type("press OK"));
		Assert.Contains("Only winners", TestScene.Account());
	}

	[Fact]
	public void TheRewardIsCollectedOnceADay()
	{
		Create();
		Assert.DoesNotContain("[Collect Reward]", TestScene.Type("press OK", "AllianceCheat", "press OK"));
		TestScene.Type("press Back", "press Empire", "press Collect Reward");
		Assert.Contains("You have received 5 coins.", TestScene.Type("press Collect"));
		Assert.DoesNotContain("[Collect Reward]", TestScene.Type("press OK"));
		// The second collection is called straight on AllianceManager because the button is
		// already gone. The coin total staying at 5 shows that this second call added nothing.
		Assert.Contains("Come back tomorrow to collect your reward.", TestScene.Type("AllianceManager.AllianceCollectReward"));
		Assert.Equal(5, MainMenuManager.instance.user.coins);
	}

	[Fact]
	public void AlliancesAreListedAndTheOwnerLeaves()
	{
		Create();
		// The list is opened through console commands rather than buttons, and the expected entry
		// reads name, description, a line with 1, then the Request button.
		string screen = TestScene.Type("press OK", "AllianceListAlliances", "AllianceManager.AllianceJoin");
		Assert.Contains("Available Alliances", screen);
		Assert.Contains("Big  Club\nWe win\n1\n[Request]", screen);
		screen = TestScene.Type("press Close", "press Leave Alliance", "press Yes");
		Assert.Contains("You are not in an alliance.\n[Join Alliance]", screen);
		Assert.Contains("Successfully quit current alliance.", screen);
		// Once the owner has left, the stored account no longer mentions the alliance's name at
		// all.
		Assert.DoesNotContain("Big", TestScene.Account());
	}

	[Fact]
	public void InvitingAnEmptyOrUnknownNameIsRefused()
	{
		Create();
		// The first OK is pressed with the player field empty and the second after typing an
		// unknown name. Player1234 must be a name the server already has in an alliance.
		Assert.Contains("Please fill in all fields to continue.", TestScene.Type("press OK", "press Invite", "press OK"));
		Assert.Contains("Could not invite player\nNo such player", TestScene.Type("press OK", "type Player Nobody", "press OK"));
		TestScene.Type("press OK", "press Invite", "type Player Player1234");
		Assert.Contains("Player1234 is already a member of an alliance.", TestScene.Type("press OK"));
	}

	[Fact]
	public void TheOwnerAcceptsARequesterAsAMember()
	{
		Create();
		Environment.SetEnvironmentVariable("ALLIANCES_ENABLED", "1");
		// Restart edits the stored account before starting again and adds a member with
		// memberStatus 4. The test expects that member to be listed as a request, and accepting to
		// change the status to 1.
		TestScene.Restart(account => ((JArray)account["alliance"]["members"]).Add(new JObject { ["playerId"] = "p2", ["playerName"] = "Kim", ["memberStatus"] = 4 }));
		Environment.SetEnvironmentVariable("ALLIANCES_ENABLED", null);
		Assert.Contains("Kim\n[Accept]\n[Dismiss]", TestScene.Type("press Close", "press Empire", "press Requests"));
		Assert.Contains("Successfully accepted Kim", TestScene.Type("press Accept"));
		Assert.Equal(1, (int)JObject.Parse(TestScene.Account())["alliance"]["members"].Single(m => (string)m["playerId"] == "p2")["memberStatus"]);
	}

	[Fact]
	public void SwitchedOffThePanelIsComingSoon()
	{
		string screen = Empire(false);
		Assert.Contains("Alliances: coming soon", screen);
		Assert.DoesNotContain("Join Alliance", screen);
	}
}
