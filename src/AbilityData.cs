using UnityEngine;

/// <summary>
/// Values are explicit with gaps at 3, 8 and 12. Give new triggers unused numbers rather than
/// renumbering.
/// </summary>
public enum AbilityTrigger
{
    PLACE = 0,
    PRE_COMBAT = 1,
    POST_COMBAT = 2,
    END_OF_TURN = 4,
    NONE = 5,
    ALWAYS = 6,
    DISCARD_PRE_RESOLUTION = 7,
    UNDO_ALL = 9,   // don't allow card to be moved after this
    PRE_DESTROYED = 10,   //trigger before a card is destroyed
    EACH_PLACE = 11,  // used for GDC quests
    DAMAGED = 13,
    STAT_CHANGE = 14,
    PRE_DRAFT = 15,  // pay loot has to know that draft is about to happen
    POST_DRAFT = 16, // loot has to happen after draft resolves
    SELECT_DRAFT_CARD=17, // for powers that act on the selected draft card
    PRE_MOVE=18,  // for Bedouin Trader
    POST_MOVE=19, // for Bedouin Trader
    CHECK_UNDO_ONLY=20,   // for special ability that just check undo
    PRE_SACRIFICE=21,  // before a sacrifice happens
    PRE_SCORING=22,    // before score calculations
    CONQUER=23,   // just after a player gains control of a card via combat
    POST_DISCARD_PRE_RESOLUTION=24 // for giving AP immediately after discarding from pile
}

/// <summary>
/// NONE is 0, so an unset target type reads as NONE.
/// </summary>
public enum AbilityTargetType
{
    NONE = 0,
    SELF = 1,
    CARD_TYPE = 2,
    ATTACK = 3,
    CULTURE = 4,
    DURABILITY = 5,
    ANY = 6,
    ORDER = 7,
    GOLD = 8,
    WINNING = 9,    // for use by Limestone ability
    LOSING = 10,     // for use by Limestone ability
    RICHER = 11  // for use by Querhenge ability - richer than opponent
}

/// <summary>
/// ALLIES is 0 and is the value of an unset side.
/// </summary>
public enum AbilityTargetSide
{
    ALLIES,
    FRIENDLY = ALLIES,
    ENEMIES,
    BOTH
}

/// <summary>
/// Pairs the card and the player that set off an ability.
/// </summary>
public struct AbilityTriggerer
{
    public Card triggeringCard;
    public Player triggeringPlayer;
}
