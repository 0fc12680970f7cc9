/// <summary>
/// Sets up the dark arts level in a normal or hard form. Both forms share the rival, card lists and
/// emotes; the AI prefers to redraw dansemacabre, swiftassasin and sneakytunneler and to avoid
/// ruining dansemacabre. The normal form gives a rival-card reward of value 2 and scripts turns 0,
/// 2, 4, 6 and 10, where turn 4 fixes only two human draft cards. The hard form gives one
/// dansemacabre card, sets gold, income and AI resources, and places four district cards on each
/// side, so SetupGameStartState sets turnsTaken to 4. It scripts only turns 4, 6 and 10.
/// </summary>
public class DanseMacabreCampaignLevel : CampaignLevel
{
	public DanseMacabreCampaignLevel(bool hardVersion)
	{
		partName = "Dark Arts";
		flavorText = "Soraya experiments with a dark new style...";
		this.hardVersion = hardVersion;
		aiRivalID = "soraya";
		
		aiUnlockedCards = new string[] { 
			"commonthief", "masterthief", "horsethief", "ruinerofallthings", "graverobberbaron", 
			"grandcauseway", "royaljoust", "tradecaptial", "colloseum", "arena", "joust", "shadowsociety", "muralofpeace", 
			"training", "stone", "horses", "northernraids", "easterntrade", "jewelmine", "northerntrade", 
			"taxcollectors", "diamondmine", "barons", "westernraids", "goodtradedeal", 
			"gladiators", "myrmidons", "berserkers", "theundying", "shinobi", "theassacani",
			"marauders", "abominablebeast", "skirmishers", "sunssisters", "pyrotechs",
			"caltrops", "infernalfireworks", "wardrums", "legendarymarksmen",
			"unholypractitioner", "patrons", "moneylender", "guildofmasons", "warmonger",
			"stonewall", "ramparts", "cyclopeanwalls", "stronghold", "fortoflastresort", "moat",
			"makeshiftbarricade", "sacrificialoutpost", "citadel",
		};
		
		deckExcludedCards = new string[] { 
			"scouts", "imperialguard", "valkyries", "scorpions", "onagers", "mangonels", "ballistas", "vandal", 
			"plaguebearer", "plunderers", "lordofdecay", "pantheon", "cityguard", "guildofartists",
			"watchtower",
		};
		
		aiTryNotToRuinCards = new string[] { "dansemacabre" };
		aiTryToRedrawCards = new string[] { "dansemacabre", "swiftassasin", "sneakytunneler" };
		
		winEmote = "Perhaps my next play will be a comedy about your disastrous defeat!";
		lossEmote = "Perhaps some things are better left in the shadows.";
		
		if (!hardVersion)
		{
			rewardType = RewardType.RivalCard;
			rewardValue = 2;
			rewardID = aiRivalID;
			
			AddScriptedTurn(0, "training", new string[] { "wood", "angrymob", "meditationhall" }, null, "Only by embracing the darkness will I be able to elevate my art.");
			AddScriptedTurn(2, "swiftassasin", null, null, null);
			AddScriptedTurn(4, null, null, new string[] { "easterntrade", "northernraids" }, null);
			AddScriptedTurn(6, "sneakytunneler", null, null, null);
			AddScriptedTurn(10, "dansemacabre", null, null, "Let us behold the dance and reflect on our mortality.");
		}
		else
		{
			rewardType = RewardType.Card;
			rewardValue = 1;
			rewardID = "dansemacabre";
			ruleText = "Special: Starts on turn 5";
			
			aiStartGold = 13;
			humanStartGold = 13;
			aiStartIncome = 12;
			humanStartIncome = 11;
			aiStartResources = new string[] { "Training", "Crafts" };
			aiStartDistrictCards = new string[] { "swiftassasin", "shinobi", "dansemacabre", "moat" };
			humanStartDistrictCards = new string[] { "fortunehunters", "stronghold", "sanctuary", "wood" };
			
			AddScriptedTurn(4, null, null, null, "And so we begin the second act of our tragedy.");
			AddScriptedTurn(6, null, null, new string[] { "saboteur" }, null);
			AddScriptedTurn(10, "sneakytunneler", null, null, null);
		}
	}

}
