/*
 * Keeps a pair of running totals for each named stat: one for the local player and one for anyone
 * else, so the end-of-game dialog can show them side by side. The constructor registers every
 * stat, choosing through orderedLabels which ones appear and in what order, and which ones count
 * lower as better. AddStat routes a value to the right slot and rolls the sub-point categories
 * into overall Points. A per-round card list keeps repeat ability activations from being counted
 * twice.
 */
using System.Collections.Generic;

public class GameStat
{
    public string label;
    public List<int> values;
    public bool negative;

    public GameStat()
    {
        values = new List<int>();
        values.Add(0); // local
        values.Add(0); // other
    }
}

public class GameStats
{
    // constant names for stats
    public static string STAT_VP = "Points";
    public static string STAT_CONQUEST_VP = "   Conquest Points";
    public static string STAT_CULTURE_VP = "   Culture Points";
    public static string STAT_GOLD_VP = "   Gold Points";
    public static string STAT_OTHER_VP = "   Other Points";
    public static string STAT_GOLD = "Gold Spent";
    public static string STAT_DISCOUNTS = "Discounts Used";
    public static string STAT_WASTE = "Waste Generated";
    public static string STAT_DAMAGE = "War Damage Sent";
    public static string STAT_ARMOR = "Total Armor Bought";
    public static string STAT_KNOCK_OUT = "Enemies Knocked Out";
    public static string STAT_ABILITY_USED = "Abilities Activated";

    
    // stat database and control
    public Dictionary<string, GameStat> stats = new Dictionary<string, GameStat>();
    public List<string> orderedLabels = new List<string>();
    

    public GameStats()
    {
        stats = new Dictionary<string, GameStat>();
        orderedLabels = new List<string>();
        _abilityCardsThisRound = new List<Card>();

        InitStat(STAT_VP);
        InitStat(STAT_CONQUEST_VP);
        InitStat(STAT_CULTURE_VP);
        InitStat(STAT_GOLD_VP);
        InitStat(STAT_OTHER_VP);
        InitStat(STAT_GOLD);
        InitStat(STAT_DISCOUNTS);
        InitStat(STAT_WASTE, true, true);
        InitStat(STAT_DAMAGE, false);
        InitStat(STAT_ARMOR, false);
        InitStat(STAT_KNOCK_OUT);
        InitStat(STAT_ABILITY_USED);        
    }

    /// <summary>
    /// Dictionary.Add throws on a repeated label, so each label can be registered only once. Stats
    /// with display false are still tracked and readable through GetStat, but they get no entry in
    /// orderedLabels and so no dialog row.
    /// </summary>
    private void InitStat(string label, bool display = true, bool negative = false)
    {
        stats.Add(label, new GameStat());
        stats[label].label = label;
        stats[label].negative = negative;
        if (display)
        {
            orderedLabels.Add(label);
        }
    }

    public void AddStat(string label, Player player, int value)
    {        
        // The local player's value goes to slot 0, and any other player's value goes to slot 1.
        if (player == GameEngine.instance.GetLocalPlayer())
        {
            stats[label].values[0] += value;
        }
        else
        {
            stats[label].values[1] += value;
        }

        // Sub-point categories also feed the Points total, so adding 3 Gold Points for the local
        // player raises both Gold Points and Points by 3. The recursive call passes STAT_VP, which
        // matches none of these labels, so it stops after one level.
        if(label == STAT_CONQUEST_VP || label == STAT_CULTURE_VP || label == STAT_GOLD_VP || label == STAT_OTHER_VP)
        {
            AddStat(STAT_VP, player, value);
        }
    }

    public int GetStat(string label, Player player)
    {
        if (player == GameEngine.instance.GetLocalPlayer())
        {
            return stats[label].values[0];
        }
        return stats[label].values[1];
    }

    private List<Card> _abilityCardsThisRound;
    public void ClearAbilityActivatedTracking()
    {
        _abilityCardsThisRound = new List<Card>();
    }

    /// <summary>
    /// A card adds to the count at most once, whichever player activates it, until
    /// ClearAbilityActivatedTracking empties the list.
    /// </summary>
    public void AddAbilityActivatedStat(Player player, Card card)
    {
        if(!_abilityCardsThisRound.Contains(card))
        {
            AddStat(STAT_ABILITY_USED, player, 1);
            _abilityCardsThisRound.Add(card);
        }
    }
}
