/// <summary>
/// Sets up the bridge level in a normal or hard form. Both forms share the rival, the unlocked and
/// excluded card lists, 3 VP per knockout, and the AI's preference to redraw collapsiblebridge and
/// not ruin it. Both also use five scripted turns, 0, 2, 4, 6 and 8; on turn 0 the AI gets wood,
/// gems, archers and theatre, and the human gets stone, training and two random slots. Only the
/// turn 0 and turn 8 emote lines change with difficulty. The normal form gives a rival-card reward
/// of value 2 keyed by aiRivalID, while the hard form gives one collapsiblebridge card and starts
/// the AI at 15 VP.
/// </summary>
public class CollapsibleBridgeCampaignLevel : CampaignLevel
{
	public CollapsibleBridgeCampaignLevel(bool hardVersion)
	{
		partName = "Xiong's Bridge";
		flavorText = "Xiong accidentally invents a highly effective deterrent...";
		this.hardVersion = hardVersion;
		ruleText = "Special: Get .v3. when an enemy is knocked out";
		aiRivalID = "xiong";
		
		aiUnlockedCards = new string[] { "blindboltthrowers", "mangonels", "archers", "pyrotechs", "lightcatapults", 
		                                 "crossbows", "firecatapults", "infernalfireworks", "longbows", "valkyries", "heavycatapults",
		                                 "doomsdaymachine", "trebuchets", "legendarymarksmen", "onagers", "poisoner", "hiddenagent", 
		                                 "shadowdancers", "sneakytunneler", "plaguebearer", "ruinerofallthings", "vandal", "derangedartificer",
		                                 "saboteur", "swiftassasin", "zealots", "gleefuldestroyer", "stonewall", "walledoutpost", "bastion",
		                                 "ramparts", "makeshiftbarricade", "stoneguardians", "cyclopeanwalls", "guardtower", "sacrificialoutpost",
		                                 "trench", "stronghold", "emperorswall", "citadel", "demongate", "fortoflastresort", "gems", "horses",
		                                 "iron", "learning", "stone", "training", "wood", "easterntrade", "jewelmine", "northernraids", "northerntrade",
		                                 "southerntrade", "westerntrade", "taxcollectors", "easternraids", "westernraids", "firesofindustry",
		                                 "diamondmine", "goldmine", "batteringram", "theundying", "imperialguard", "shieldwall", "phalanx", "berserkers",
		                                 "thehorde", "leviathans", "shinobi", "raiders", "dragoons", "fearlesslancers", "huntresses", "abominablebeast",
		                                 "theassacani", "lordsprotector", "chariots", "shadowsociety", "arena", "joust", "royaljoust", "colloseum",
		                                 "anointedwalls", "mausoleum", "pantheon", "warchantress", "blesseddefenders", "unholypractitioner", "prescientpriestess",
		                                 "armsdealers", "ballisticsengineer", "warmonger", "moneylender", "masterbuilder", "weaponsmith", "guildofmasons"};

		deckExcludedCards = new string[] { "imperialguard", "scouts", "horsearchers", "raindancers", "cityguard", "watchtower", "siegetower" };
		
		aiTryNotToRuinCards = new string[] { "collapsiblebridge" };
		aiTryToRedrawCards = new string[] { "collapsiblebridge" };
		
		vpPerKnockout = 3;
		
		winEmote = "You never had a chance!";
		lossEmote = "I should have built a higher wall.";
		
		AddScriptedTurn(0, "wood", new string[] { "gems", "archers", "theatre" }, new string[] { "stone", "training" }, hardVersion ? "It is practically unfair how badly I shall defeat you this time!" : "We have repelled stronger invaders than you!");
		AddScriptedTurn(2, "poisoner", null, null, null);
		AddScriptedTurn(4, "valkyries", null, null, null);
		AddScriptedTurn(6, "trench", null, null, null);
		AddScriptedTurn(8, "collapsiblebridge", null, null, hardVersion ? "Trust me, this bridge is much more stable than the last one..." : "I executed the squad that built this shoddy bridge, but perhaps it has some value...");

		
		if (!hardVersion)
		{
			rewardType = RewardType.RivalCard;
			rewardValue = 2;
			rewardID = aiRivalID;
		}
		else
		{
			rewardType = RewardType.Card;
			rewardValue = 1;
			rewardID = "collapsiblebridge";
			aiStartVP = 15;
		}
	}

}
