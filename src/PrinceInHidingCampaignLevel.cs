/// <summary>
/// Configures the Prince-in-Hiding campaign level against the rival "lorenzo": its card pool,
/// excluded cards, AI hints, emotes and scripted turns. The constructor flag picks one of two
/// setups. The normal version rewards the rival and scripts card plays on turns 0, 2, 4 and 6. The
/// hard version rewards the prince card and starts both sides with set gold and district cards,
/// with extra income and resources for the AI.
/// </summary>
public class PrinceInHidingCampaignLevel : CampaignLevel
{
    public PrinceInHidingCampaignLevel(bool hardVersion)
    {
        partName = "The Prince-in-Hiding";
        flavorText = "Lorenzo attempts to find a successor...";

        this.hardVersion = hardVersion;

        aiRivalID = "lorenzo";

        aiUnlockedCards = new string[]{"batteringram", "shieldwall", "angrymob", "warriorpoets", "crusaders", "leviathans", "gladiators", "legion", "phalanx", "thehorde", "imperialguard", "theundying", "mountedguard", "skirmisher", "cataphracts", "holyknights", "theassacani", "warelephants", "horsearchers", "chariots", "conquistadors", "huntresses", "dragoons", "shocktroops", "armsdealers", "gamblinghall", "patrons", "moneylender", "apothecary", "cityguard", "weaponsmith", "greatcouncil", "kingmaker", "merficulmedics", "guildofartists", "guildoftraders", "horses", "iron", "training", "easterntrade", "northerntrade", "southerntrade", "jewelmine", "taxcollectors", "easternraids", "silvermine", "goldmine", "diamondmine", "barons", "southernraids", "westernraids", "scorpions", "lightcatapults", "heavycatapults", "onagers", "ballistas", "grandcauseway", "theatre", "epicofgil", "royaljoust", "colloseum", "inconceivablewonder", "arena", "joust", "herostomb", "hallowedground", "silencers", "warchantress", "stonewall", "ramparts", "cyclopeanwalls", "stronghold", "emperorswall", "siegetower", "moat", "citadel"};

        deckExcludedCards = new string[]{"pikemen", "guerillas", "spearmen", "scouts", "fearlesslancers", "abominablebeast", "valkyries", "blindboltthrowers", "fireworks", "caltrops", "infernalfireworks", "poisoner", "horsethief", "gleefuldestroyer", "plaguebearer", "mangonels", "influentialtexts", "fortunetellers", "prescientpriestess", "trench"};

        // The prince card appears in both AI hint lists and is also the hard version's reward.
        aiTryNotToRuinCards = new string[]{"princeinhiding"};

        aiTryToRedrawCards = new string[] { "princeinhiding" };
        
        winEmote = "The Prince has proved his worth! Now I can retire in peace!";
        lossEmote = "Ah well, the search begins anew. What was I looking for again?";
        
        if (!hardVersion)
        {
            rewardType = RewardType.RivalCard;
            rewardValue = 2;
            // The reward ID is the rival's ID, so beating the normal version unlocks this rival.
            rewardID = aiRivalID;
            
            AddScriptedTurn(0, "gems", null, null, "It is past time I retire. It is a good thing I have been training a successor in secret.");
            // Brings in the prince card on turn 2, after the opening play on turn 0.
            AddScriptedTurn(2, "princeinhiding", null, null, "I now introduce my chosen heir, the Prince!");
            // The fourth argument is the human's draft for the turn, here the two eastern cards.
            AddScriptedTurn(4, "navalblockade", null, new string[]{"easterntrade", "easternraids"}, null);
            // This scripted turn plays a card with no accompanying line of speech.
            AddScriptedTurn(6, "weaponsmith", null, null, null);
            
        }
        else
        {
            // Since the campaign view takes each part's reward card from its second level, this
            // card is what the part card shows for this part.
            rewardType = RewardType.Card;
            rewardValue = 1;
            rewardID = "princeinhiding";
            ruleText = "Special: Starts on turn 5";

            // Both sides get equal starting gold; only the AI also gets starting income and
            // resources.
            aiStartGold = 13;
            humanStartGold = 13;
            aiStartIncome = 10;

            aiStartResources = new string[] { "Gems", "Horses" };

            aiStartDistrictCards = new string[] {
                "weaponsmith", 
                "navalblockade", 
                "princeinhiding", 
                "guildofartists"
            };

            humanStartDistrictCards = new string[] {
                "gems", 
                "training",
                "phalanx",
                "meditationhall"
            };

            // In this version, the only scripted turn is a line of speech with no card.
            AddScriptedTurn(4, null, null, null, "The Prince lives to fight again! This time I have trained him even better!");
        }
        
    }
}
