/*
 * Shared enums and a serializable sprite-key record used across the game, with some enums pinning
 * explicit integer values.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Marked serializable so Unity can store this struct in serialized fields and assets.
/// </summary>
[System.Serializable]
public struct SpriteReference{
	public string key;
	public List<SpriteReferenceSize> sizes;
}

public enum StatType{
	ATTACK,
	CULTURE,
	DURABILITY,
	DAMAGE,
	NONE,
}

public enum TutorialFocusTargetEnum{
	VP,
	CARD,
	DURABILITY,
	ATTACK,
	CULTURE,
	TYPE,
	ABILITIES,
	GENERATOR_STATS,
	RESOURCE,
	CARD_DISCOUNTS,
	GOLD,
	COMBAT_DAMAGE,
	CARD_GOLD_COST,
	DRAWPOOL,
	INCOME,
	REFERENCE_CHILD,
	MENU_BUTTON,
	CHEST,
	/// <summary>
	/// TAB is fixed at 19, which leaves 18 unused, so PLAY_BUTTON is 20, LEARN_BUTTON is 21 and
	/// CONQUEST_ATTACKS is 22.
	/// </summary>
	TAB = 19,
	PLAY_BUTTON,
	LEARN_BUTTON,
	CONQUEST_ATTACKS,
}

public enum TutorialLocationEnum{
	DISTRICT_1_LEFT,
	DISTRICT_1_RIGHT,
	DRAWPOOL_2,
	DISTRICT_2_RIGHT,
	NONE,
	MENU_LOWER_LEFT,
	MIDDLE_CENTER,
	DRAWPOOL_MIDDLE,
	MIDDLE_RIGHT,
}
public enum StateEnum{
	STATE_PREGAME,
	STATE_RUNNING_REMOTELY,
	STATE_PLACING,
	STATE_COMBAT,
	STATE_POSTGAME
}
public enum StatSize{
	SIZE_CARD_STAT,
	/// <summary>
	/// The explicit values skip 1 and 3, so SIZE_SKILL_TEXT_ICON follows SIZE_SCORING_VP as 5 and
	/// SIZE_LARGEPLUS ends at 12.
	/// </summary>
	SIZE_FLYING = 2,
	SIZE_SCORING_VP = 4,
	SIZE_SKILL_TEXT_ICON,
	SIZE_LARGE,
	SIZE_CARD_COST,
	SIZE_LEVEL,
	SIZE_LEVEL_MEDIUM,
	SIZE_CARD_SCIENCE,
	SIZE_EXTRALARGE,
	SIZE_LARGEPLUS,
}
public enum SlotRuleType{
	CARD_TYPE,
	ATTACK,
	CULTURE,
	DURABILITY,
	GOLD,
	RESOURCE,
	PHASE
}

//========================
//     Modifier enums
//========================

public enum StatChangeType{
	ADD,
	MULTIPLY,
	SET,
	INIT,
	DIVIDE,
}
