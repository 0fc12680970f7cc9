using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// The campaigns view: browse the parts, unlock them, play a level to its end, claim its reward.
public class CampaignTests
{
	// A new player with a rival to bring (a pack of Lorenzo cards, through the console's cheat), on the campaigns view.
	static string Campaigns()
	{
		TestScene.Menu();
		TestScene.Type("press Close", "AddCoins 100 Cheat Cheat", "GameSparksManager.BuyCardPack 100 1", "CheatRivalPack", "press Back");
		return TestScene.Type("press Campaigns");
	}

	static string Unlocked()
	{
		Campaigns();
		return TestScene.Type("press Play Campaign", "press Yes!", "press Okay");
	}

	// The last playable level's Play, then the loadout's with Lorenzo as the player's rival.
	static string Play()
	{
		return TestScene.Type("press Play", "press Lorenzo", "press Play");
	}

	static CampaignLevel Level(int index)
	{
		return CampaignManager.instance.campaigns[0].levels[index];
	}

	// Clicks to the end: in the draft the card with the most attack, culture and armor the player can afford,
	// in war the first card that can still take a hit.
	static string PlayToEnd()
	{
		for (int i = 0; i < 600 && !GameEngine.instance.gameOver; i++) {
			Player me = GameEngine.instance.GetLocalPlayer();
			Card hit = me.district.GetCards().FirstOrDefault(c => !c.discardedPreResolution && c.GetCurrentDurability() - c.pendingDamage > 0);
			Card pick = me.currentDrawPool.GetCards().OrderByDescending(c => c.CanAfford() ? 1 + c.attack + c.culture + c.durability : 0).FirstOrDefault();
			Card card = GameEngine.instance.state == StateEnum.STATE_COMBAT ? hit : pick;
			if (card) TestScene.Click(card);
			else TestScene.Type("wait 1");
		}
		return TestScene.Type("screen");
	}

	[Fact]
	public void TheViewListsThePartsAndTheirLevelsAndANotOwnedOneCannotBePlayed()
	{
		string screen = Campaigns();
		Assert.Contains("I. The Prince-in-Hiding\nII. Xiong's Bridge\nIII. Dark Arts\n", screen);
		Assert.Contains("Normal Level\nPlay\nHard Level\nSpecial: Starts on turn 5\nPlay\n", screen);
		Assert.DoesNotContain("Unlock Part", screen);
		Assert.Contains("Part III. Dark Arts\nSoraya experiments", TestScene.Type("click Danse Macabre"));
		TestScene.Type("press Okay", "press Back");
		Assert.True(MainMenuManager.instance.mainMenuView.activeSelf);
		Assert.False(MainMenuManager.instance.campaignsView.activeSelf);
	}

	[Fact]
	public void PlayCampaignUnlocksEveryPartForNothing()
	{
		Campaigns();
		Assert.Contains("Campaign levels are very challenging", TestScene.Type("press Play Campaign"));
		Assert.Contains("You unlocked campaign levels!", TestScene.Type("press Yes!"));
		Assert.Contains("\"numParts\": 3", TestScene.Account());
		Assert.Contains("\"coins\": 0", TestScene.Account());
		Assert.Contains("Normal Level\n[Play]\nHard Level\nSpecial: Starts on turn 5\nPlay\n", TestScene.Type("press Okay"));
		Assert.Contains("Complete Part I to play Part II of the Campaign.", TestScene.Type("click Collapsible Bridge"));
	}

	[Fact]
	public void AnUnlockTheServerRefusesIsNotShownAsDone()
	{
		Campaigns();
		TestScene.Edit(a => a["authToken"] = "expired");
		string screen = TestScene.Type("press Play Campaign", "press Yes!");
		Assert.Contains("Communications Error", screen);
		Assert.DoesNotContain("You unlocked campaign levels!", screen);
	}

	[Fact]
	public void AWonLevelIsStoredAsCompletedAndItsRewardWaits()
	{
		Unlocked();
		// Gold left at the end scores, so the level's own start gold makes this game a win.
		Level(0).humanStartGold = 200;
		Assert.Contains("Round 1/4   Build   Turn 1", Play());
		Assert.Contains("You Won!", PlayToEnd());
		Assert.Contains("\"levelCompleted\": 0", TestScene.Account());
		Assert.Contains("Normal Level\n[Play]\n[Claim]\n", TestScene.Type("press Okay"));
	}

	[Fact]
	public void ALostLevelIsLeftUnclaimedAndTheNextStaysShut()
	{
		Unlocked();
		Level(0).aiStartVP = 200;
		Play();
		Assert.Contains("Lorenzo Won", PlayToEnd());
		Assert.Contains("\"levelCompleted\": -1", TestScene.Account());
		string screen = TestScene.Type("press Okay");
		Assert.DoesNotContain("[Claim]", screen);
		Assert.Contains("Hard Level\nSpecial: Starts on turn 5\nPlay\n", screen);
	}

	[Fact]
	public void ClaimingARivalRewardGrantsItsXPAndOpensTheNextLevel()
	{
		Unlocked();
		TestScene.Type("GameSparksManager.SetCompletedCampaignLevel newtricks 0", "MainMenuManager.CampaignsView");
		Assert.Contains("Hard Level\nSpecial: Starts on turn 5\n[Play]\n", TestScene.Type("press Claim"));
		Assert.Contains("\"levelClaimed\": 0", TestScene.Account());
		// Lorenzo had 3 XP from the pack; the level gives 2 more.
		Assert.Matches("\"rivalID\": \"lorenzo\",\\s*\"xp\": 5,", TestScene.Account());
	}

	[Fact]
	public void AClaimTheServerDoesNotRecordGrantsNothing()
	{
		Unlocked();
		TestScene.Type("GameSparksManager.SetCompletedCampaignLevel newtricks 0", "MainMenuManager.CampaignsView");
		TestScene.Edit(a => a["ownedCampaigns"] = new JArray());
		string screen = TestScene.Type("press Claim");
		Assert.Contains("Communications Error", screen);
		Assert.DoesNotContain("Saving", screen);
		Assert.Matches("\"rivalID\": \"lorenzo\",\\s*\"xp\": 3,", TestScene.Account());
	}

	[Fact]
	public void ClaimingAHardLevelGrantsItsCardAndCompletesThePart()
	{
		Unlocked();
		TestScene.Type("GameSparksManager.SetCompletedCampaignLevel newtricks 1", "GameSparksManager.ClaimCampaignReward newtricks 0", "MainMenuManager.CampaignsView");
		Assert.Contains("[Prince-in-Hiding]\nCompleted\n", TestScene.Type("press Claim"));
		Assert.Contains("\"princeinhiding\"", TestScene.Account());
	}

	// The hard levels of parts I and III start on turn 5 with four cards a side already placed.
	[Theory]
	[InlineData(1, "Prince-in-Hiding", "Gems")]
	public void AHardLevelStartsOnTurnFiveWithItsBoard(int level, string rivalCard, string playerCard)
	{
		Unlocked();
		TestScene.Type("GameSparksManager.SetCompletedCampaignLevel newtricks " + (level - 1), "GameSparksManager.ClaimCampaignReward newtricks " + (level - 1), "MainMenuManager.CampaignsView", "click " + rivalCard);
		Assert.Contains("Turn 5\n", Play());
		Assert.Contains(rivalCard, GameEngine.instance.GetRemotePlayer().district.GetCards().Select(c => c.cardName));
		Assert.Contains(playerCard, GameEngine.instance.GetLocalPlayer().district.GetCards().Select(c => c.cardName));
	}

	[Fact]
	public void XiongsBridgeScoresThreePointsAKnockOut()
	{
		Unlocked();
		TestScene.Type("GameSparksManager.SetCompletedCampaignLevel newtricks 1", "GameSparksManager.ClaimCampaignReward newtricks 1", "MainMenuManager.CampaignsView", "click Collapsible Bridge");
		Play();
		string screen = PlayToEnd();
		GameStats stats = GameEngine.instance.stats;
		Assert.Contains("Other Points", screen);
		Player rival = GameEngine.instance.GetRemotePlayer();
		Assert.True(stats.GetStat(GameStats.STAT_KNOCK_OUT, rival) > 0);
		Assert.Equal(3 * stats.GetStat(GameStats.STAT_KNOCK_OUT, rival), stats.GetStat(GameStats.STAT_OTHER_VP, rival));
	}
}
