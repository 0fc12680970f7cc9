/*
 * Tests the meta game around matches: the shop, card packs, quests, crafting, rivals, empire
 * stats, settings and custom chat messages. Each test types into the scene and reads both the
 * screen and the stored account JSON. Account registers a player and closes the first dialog;
 * given an edit, it restarts the game on a changed account file. The NoShowBuyPackTip flag is
 * added before each edit is applied. Stored parses the account text again on every call, so each
 * read sees the latest save.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Quests, the shop, card packs, cards and rivals, the empire, settings, the custom chat message.
public class MetagameTests
{
	// A registered account past the welcome tips; an edit of its file is made before the game starts again on it.
	static string Account(Action<JObject> edit = null)
	{
		TestScene.Menu();
		TestScene.Type("press Close");
		// Without an edit the game keeps running on the new account and the returned screen text
		// is empty. A test that needs the screen must pass an edit, as
		// ACompleteQuestIsClaimedForItsReward does.
		if (edit == null) return "";
		return TestScene.Restart(account => {
			((JArray)account["flags"]).Add("NoShowBuyPackTip");
			edit(account);
		});
	}

	static JObject Stored() { return JObject.Parse(TestScene.Account()); }

	[Fact]
	public void ABoughtPackIsOpenedItsCardsTurnedAndKept()
	{
		Account();
		// From 250 coins, the purchase leaves 150 and one unopened pack, so a pack costs 100 here.
		TestScene.Type("AddCoins 250 test test", "press Shop", "press Okay");
		Assert.Equal(150, (int)Stored()["coins"]);
		Assert.Equal(1, (int)Stored()["cardPacks"]);
		string screen = TestScene.Type("press Open", "press Open Pack");
		// Split gives one more piece than there are occurrences, so Length - 1 counts the "Card
		// back" labels, and three face-down cards are expected.
		Assert.Equal(3, screen.Split("Card back").Length - 1);
		GameObject view = MainMenuManager.instance.openCardPackView;
		// Every face-down card and rival is clicked by its ID to turn it over. The last screen
		// must then show no card back.
		foreach (Card card in view.GetComponentsInChildren<Card>()) screen = TestScene.Type("click " + card.cardID);
		foreach (RivalCard rival in view.GetComponentsInChildren<RivalCard>()) screen = TestScene.Type("click " + rival.GetRivalID());
		Assert.DoesNotContain("Card back", screen);
		JObject account = Stored();
		Assert.Equal(0, (int)account["cardPacks"]);
		// A new account's Ziana at 2 XP, and the pack's three.
		Assert.Equal(2 + 3, account["unlockedCards"].Count() + account["unlockedRivals"].Sum(r => (int)r["xp"]));
		Assert.Contains("[Shop]", TestScene.Type("press Done"));
	}

	[Fact]
	public void TooFewCoinsBuyNothing()
	{
		Account();
		Assert.Contains("Not enough coins", TestScene.Type("AddCoins 50 test test", "press Shop"));
		Assert.Contains("[1 Card Pack]", TestScene.Type("press Okay", "MainMenuManager.OpenCardPackView", "press Store"));
		Assert.Contains("Not enough coins", TestScene.Type("press 1 Card Pack"));
		Assert.Equal(50, (int)Stored()["coins"]);
		Assert.Equal(0, (int)Stored()["cardPacks"]);
		// The coins are spent elsewhere before the purchase reaches the server, which refuses it.
		TestScene.Type("press Okay", "AddCoins 50 test test");
		// The client still holds 50 + 50 = 100 coins, so it sends the purchase. Zeroing the stored
		// coins is what makes the server refuse it.
		TestScene.Edit(a => a["coins"] = 0);
		string screen = TestScene.Type("press 1 Card Pack");
		Assert.Contains("Communications Error", screen);
		Assert.DoesNotContain("You bought", screen);
		Assert.Equal(0, (int)Stored()["cardPacks"]);
	}

	[Fact]
	public void KredItemsStayHiddenAndAKongregatePurchaseGrantsNothing()
	{
		Account();
		string shop = TestScene.Type("MainMenuManager.OpenCardPackView", "press Store");
		Assert.Single(MainMenuManager.instance.shopView.GetComponentsInChildren<ShopCard>());
		Assert.DoesNotContain("Customize", shop);
		// A purchase priced in kreds is started directly, since no such item is shown in the shop.
		// Five seconds later the screen still shows the waiting message and no pack has been
		// added.
		ShopItem item = new ShopItem { cost = new ShopItemCost { kreds = 30 }, payload = new ShopCardPackPayload { numPacks = 2 } };
		MetagameManager.instance.StartShopItemPurchase(item);
		Assert.Contains("Waiting for Kongregate...", TestScene.Type("wait 5"));
		Assert.Equal(0, (int)Stored()["cardPacks"]);
	}

	[Fact]
	public void WithNothingLeftToUnlockAPackSaysSo()
	{
		Account(a => {
			a["cardPacks"] = 1;
			// Every unlockable card owned and every rival at 17 XP leave the pack nothing to give,
			// so the stored pack count stays at 1.
			a["unlockedCards"] = new JArray(GameData.instance.GetUnlockableCards());
			a["unlockedRivals"] = new JArray(GameData.instance.rivals.Select(r => new JObject { ["rivalID"] = r.rivalID, ["xp"] = 17, ["pinnedCards"] = new JArray() }));
		});
		Assert.Contains("You have unlocked everything!", TestScene.Type("press Shop", "press Open Pack"));
		Assert.Equal(1, (int)Stored()["cardPacks"]);
	}

	[Fact]
	public void ACompleteQuestIsClaimedForItsReward()
	{
		// Setting the second current quest's progress to 1 makes its Claim button appear. Claiming
		// it gives 100 coins, and a new quest keeps the list at three.
		Assert.Contains("[Claim]", Account(a => a["currentQuests"][1]["progress"] = 1));
		TestScene.Type("press Claim", "wait 2");
		Assert.Equal(100, (int)Stored()["coins"]);
		Assert.Contains("iWin1Normal", Stored()["completedIntroQuests"].Values<string>());
		Assert.Equal(3, Stored()["currentQuests"].Count());
	}

	[Fact]
	public void ARivalQuestForAPlayerWithNoRivalNamesOne()
	{
		// Even with no rivals unlocked, the quest data must name a rival, taken from the rare
		// rivals. Its title is then built from that rival's name.
		Account(a => a["unlockedRivals"] = new JArray());
		Quest quest = QuestManager.instance.GetQuestByID("win2AsRival");
		User.QuestData data = quest.CreateQuestData();
		Assert.Contains(data.rivalID, GameData.instance.GetRivalsOfRarity(RarityEnum.RARITY_RARE_RIVAL));
		Assert.Equal(GameData.instance.GetRivalByID(data.rivalID).rivalName + " Victory", quest.GetTitle(data));
	}

	[Fact]
	public void AQuestIsDismissedOnceADay()
	{
		Assert.Contains("[Dismiss]", Account(a => {
			a["currentQuests"] = new JArray();
			a["completedIntroQuests"] = new JArray(QuestManager.instance.introQuestLine.Select(q => q.id));
		}));
		// The quest list is compared as JSON text, so any change to any of its quests counts as a
		// change.
		string before = Stored()["currentQuests"].ToString();
		Assert.DoesNotContain("[Dismiss]", TestScene.Type("press Dismiss"));
		Assert.NotEqual(before, Stored()["currentQuests"].ToString());
		Assert.True((int)Stored()["lastQuestDismissTime"] > 0);
	}

	[Fact]
	public void ALockedCardIsCraftedWithScienceAndNotWithout()
	{
		Account(a => a["science"] = 40);
		TestScene.Type("press Cards");
		string common = GameData.instance.GetUnlockableCards().First(id => GameData.instance.GetCardRarity(id) == RarityEnum.RARITY_COMMON_CARD);
		string rare = GameData.instance.GetUnlockableCards().First(id => GameData.instance.GetCardRarity(id) == RarityEnum.RARITY_RARE_CARD);
		// With 40 science the rare card is refused while the common one is crafted, leaving 10.
		// That makes a common craft cost 30.
		Assert.Contains("Not enough science", TestScene.Type("click " + rare));
		TestScene.Type("press Okay", "click " + common, "press Craft");
		Assert.Equal(10, (int)Stored()["science"]);
		Assert.Equal(new[] { common }, Stored()["unlockedCards"].Values<string>());
	}

	[Fact]
	public void ARivalSlotIsUnlockedEarlyWithScienceAndACardPinned()
	{
		Account(a => { a["science"] = 300; a["unlockedRivals"] = new JArray(); });
		TestScene.Type("press Rivals", "press Unlock Early");
		// From 300 science the early unlock leaves 100, a cost of 200. Ziana starts with 2 XP and
		// one pinned card.
		Assert.Contains("Ziana is unlocked!", TestScene.Type("press Buy"));
		JToken ziana = Stored()["unlockedRivals"].First(r => (string)r["rivalID"] == "ziana");
		Assert.Equal(100, (int)Stored()["science"]);
		Assert.Equal(2, (int)ziana["xp"]);
		string pinned = (string)ziana["pinnedCards"][0];
		string other = GameData.instance.GetStarterCards().First(id => id != pinned);
		// Clicking the pinned card and then another starter card must end with only that other
		// card pinned.
		TestScene.Type("press Okay", "click " + pinned, "click " + other);
		Assert.Equal(new[] { other }, Stored()["unlockedRivals"].First(r => (string)r["rivalID"] == "ziana")["pinnedCards"].Values<string>());
	}

	[Fact]
	public void TheEmpireShowsQuestsStatsAndRankAndLastMonthsRewardIsClaimedOnce()
	{
		Account(a => { a["previousMonthStats"] = new JObject { ["wins"] = 2 }; a["wins"] = 3; a["score"] = 40; });
		string screen = TestScene.Type("press Empire");
		Assert.Contains("Learn the Game", screen);
		Assert.Contains("Score: 40\n3 won, 0 lost, 0 tied\nLast month: VIII. Settlement", screen);
		// After one press the stored science reads 100, and the returned screen shows no Claim
		// button, so the reward cannot be taken twice.
		Assert.DoesNotContain("Claim", TestScene.Type("press Claim 100 science"));
		Assert.Equal(100, (int)Stored()["science"]);
	}

	[Fact]
	public void SettingsSwitchMusicSoundAndScale()
	{
		Account();
		// Each toggle is pressed once from On, and the UI scale slider is moved to 1.2, which the
		// canvas scale factor must then match.
		TestScene.Type("press Settings", "press Music: On", "press Sound: On", "slide UIScale 1.2");
		Assert.False(AudioManager.instance.musicEnabled || AudioManager.instance.effectsEnabled);
		Assert.Equal(1.2f, MainMenuManager.instance.phoneCanvas.GetComponent<Canvas>().scaleFactor);
		Assert.Contains("[Music: Off]\n[Sound: Off]", TestScene.Type("screen"));
	}

	[Fact]
	public void ACustomMessageIsFilteredAndShownOnTheEmotePanel()
	{
		Account(a => a["customEmotes"] = new JArray(""));
		TestScene.Type("type Custom gg you damn genius", "press OK", "press Create", "press Okay");
		// The stored message keeps two spaces where the filtered word was removed.
		Assert.Equal(new[] { "gg you  genius" }, Stored()["customEmotes"].Values<string>());
		Assert.Contains("[gg you  genius]", TestScene.Type("EmoticonManager.InitializeEmoticonManager", "EmoticonManager.ToggleEmotePanel"));
	}
}
