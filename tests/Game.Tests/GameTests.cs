using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

// The core game: an AI-only game through the scene, then the rules it rests on, driven on the scene's
// players and districts with cards from GameData and the engine's own methods.
public class GameTests
{
	static GameEngine Engine => GameEngine.instance;

	// The solo game's AI, making no pick of its own unless told to.
	class PassiveAI : AIPlayer
	{
		public bool passive = true;
		protected override IEnumerator SelectGoodCard(bool doSelect, float delay)
		{
			return passive ? Enumerable.Empty<object>().GetEnumerator() : base.SelectGoodCard(doSelect, delay);
		}
	}

	// A solo game waiting for the first picks.
	static (Player me, Player them) Solo()
	{
		TestScene.Start();
		TestScene.Register("bob", "secret1");
		Engine.GetRemotePlayer().gameObject.AddComponent<PassiveAI>();
		TestScene.Type("MainMenuManager.Solo 1", "wait 5");
		return (Engine.GetLocalPlayer(), Engine.GetRemotePlayer());
	}

	// Each card bought as the engine places one: into the district, then its PLACE abilities.
	static Card[] Place(Player p, params string[] ids)
	{
		Card[] cards = ids.Select(id => GameData.instance.CreateCard(id)).ToArray();
		foreach (Card card in cards) {
			PendingAction2 root = AnimationManager2.GetNewRootAction();
			card.originalOwner = p;
			card.SetPlayer(p);
			p.district.PlaceCard(root, card, true);
			Engine.TriggerAllCardAbilities(root, AbilityTrigger.PLACE, card, p);
			TestScene.Type("wait 3");
		}
		return cards;
	}

	// Puts the card in that slot of the player's draw pool.
	static void Offer(Player p, Direction d, string id)
	{
		Card old = p.currentDrawPool.GetCardByDirection(d);
		Transform slot = old.transform.parent;
		old.Release();
		Card card = GameData.instance.CreateCard(id);
		card.originalOwner = p;
		card.transform.SetParent(slot, false);
	}

	static void Move(Player p, Direction d)
	{
		p.networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, d), false);
	}

	[Fact]
	public void TwoAIsPlayAWholeGameToTheWinnerAndTheSameSeedPlaysTheSameGame()
	{
		string Play() {
			TestScene.Start();
			TestScene.Register("bob", "secret1");
			string screen = TestScene.Type("AIOnly", "wait 600");
			Player me = Engine.GetLocalPlayer(), them = Engine.GetRemotePlayer();
			Assert.True(Engine.gameOver);
			Assert.Equal((3, 24), (Engine.currentRound, Engine.turnsTaken));
			Assert.Contains("Round 4/4", screen);
			Assert.Contains(me.vp.amount > them.vp.amount ? "You Won!" : me.vp.amount < them.vp.amount ? them.playerName + " Won" : "Tie Game!", screen);
			return GameRandom.seed + " " + me.vp.amount + ":" + them.vp.amount + " " + Engine.replayLog.Count;
		}
		Assert.Equal(Play(), Play());
	}

	[Fact]
	public void ABuyPaysGoldAndMissingResourcesTaxGoesToTheOpponentAndAnUnaffordablePickIsWaste()
	{
		var (me, them) = Solo();
		me.resourcePool.AddResource("Wood");
		them.resourcePool.AddResource("Iron");
		Offer(me, Direction.UP, "ballistas");       // 3 gold, Wood (owned) and Iron (the opponent's)
		Offer(them, Direction.UP, "pyramidofages"); // 6 gold, Stone and Learning
		me.gold.counter.Set(10);
		them.gold.counter.Set(2);
		Move(me, Direction.UP);
		Move(them, Direction.UP);
		TestScene.Type("wait 10");
		Assert.Equal("ballistas", me.district.GetCards().Single().cardID);
		Assert.Equal("waste", them.district.GetCards().Single().cardID);
		Assert.Equal(10 - 3 - 1, me.gold.amount);
		Assert.Equal(2 + 1 + Engine.goldPerWaste, them.gold.amount);
		Assert.Equal(1, Engine.turnsTaken);
	}

	[Fact]
	public void CitiesGoToMoreAttackersThenToTheStrongestAndEachCostsTheWinnersStrongestAttacker()
	{
		var (me, them) = Solo();
		Place(me, "crossbows", "mangonels");                  // attack 3, 4
		Place(them, "warelephants", "scouts", "skirmisher");  // attack 6, 1, 2
		int gold = them.gold.amount;
		Engine.HandleConquests(null);
		TestScene.Type("wait 20");
		// City 1 (3 VP, 1 gold): 3 attackers to 2. City 2 (2 VP): 2 to 2, 4 beats 2. City 3 (1 VP): 2 to 1.
		Assert.Equal((2, 3 + 1), (me.vp.amount, them.vp.amount));
		Assert.Equal(gold + 1, them.gold.amount);
		Assert.Equal(StateEnum.STATE_COMBAT, Engine.state);
	}

	[Fact]
	public void HitsSplitKnockOutsAreRuinedOrRestoredWithLessArmorAndSurvivorsScoreCulture()
	{
		var (me, them) = Solo();
		Card[] mine = Place(me, "meditationhall", "herostomb", "epicofgil"); // armor 2, 3, 1; culture 2, 3, 4
		Place(them, "warelephants");                                        // one hit of 6
		Engine.StartCombat(null);
		TestScene.Type("wait 10");
		Move(me, Direction.UP);   // half of 6 is more than armor 2: 3 here, 3 more as the next hit
		Move(me, Direction.DOWN); // 3 on armor 3
		TestScene.Type("wait 30");
		Assert.Equal(2, Engine.stats.GetStat(GameStats.STAT_KNOCK_OUT, them));
		Assert.Equal(4, me.vp.amount);
		Card[] knockedOut = mine.Take(2).ToArray();
		Assert.Single(knockedOut, c => c.type == "Ruins");
		Card restored = knockedOut.Single(c => c.type != "Ruins");
		Assert.Equal(restored.cardID == "herostomb" ? 2 : 1, restored.durability);
		Assert.False(restored.discardedPreResolution);
		Assert.Equal(1, Engine.currentRound);
	}

	[Fact]
	public void TheFinalRoundScoresGoldAndTheGameEndsWithTheWinnerByVP()
	{
		var (me, them) = Solo();
		Engine.currentRound = 3;
		Engine.round.Setup(RoundType.LAST_ROUND);
		Place(me, "greatcouncil"); // culture 4
		me.gold.counter.Set(9);
		them.gold.counter.Set(30);
		Engine.StartCombat(null); // nobody attacks, so the war ends at once
		string screen = TestScene.Type("wait 30");
		Assert.Equal((4 + 4, 15), (me.vp.amount, them.vp.amount));
		Assert.True(Engine.gameOver);
		Assert.Contains(them.playerName + " Won", screen);
	}

	[Fact]
	public void AbilitiesTakeEffect()
	{
		var (me, them) = Solo();
		int gold = me.gold.amount, income = me.resourcePool.GetIncome();
		Card target = Place(them, "cataphracts")[0]; // attack 4, culture 0
		Card[] mine = Place(me, "moneylender", "wood", "pikemen", "arena", "jumblingjester", "hiddenagent");
		Assert.Equal(gold + 4, me.gold.amount);                          // MoveGold
		Assert.Equal(income + 1, me.resourcePool.GetIncome());           // Generator
		Assert.Contains("Wood", me.resourcePool.resources);
		Assert.Equal(2, mine[2].GetCurrentCulture());                    // HasBuff on an Infantry
		Assert.Equal((0, 4), (target.GetCurrentAttack(), target.GetCurrentCulture())); // SwapStat
		Assert.True(me.alwaysPayBank);                                   // SetPlayerProperty
		Place(me, "onagers"); // Discard: with no enemy Fortified, their best culture card is knocked out
		Assert.True(target.discardedPreResolution);
	}

	[Fact]
	public void AnAIsLookAheadLeavesTheGameStreamAlone()
	{
		var (me, them) = Solo();
		them.GetComponent<PassiveAI>().passive = false;
		Place(them, "gamblinghall"); // its chance is rolled the first time it is asked about
		GameRandom.SetSeed(7);
		them.GetComponent<AIPlayer>().SelectGoodCard(false, false);
		TestScene.Type("wait 1");
		int drawn = GameRandom.Range(0, 1 << 30);
		GameRandom.SetSeed(7);
		Assert.Equal(GameRandom.Range(0, 1 << 30), drawn);
	}
}
