// AbilityTarget.cs
// This file is the AbilityTarget class.

using System;

[Serializable]

public class AbilityTarget
{
	public AbilityTargetType type;
	public string cardType;
	public AbilityTargetSide side;
	public bool maxCountEqualsConditionCount;

	public int offset;

	/// <summary>
	/// Nothing here stops highest and lowest, or mostRecent and leastRecent, from both being true.
	/// </summary>
	public bool highest;
	public bool lowest;

	public bool sameAsSelf;
	public bool includeDiscarded;
	public bool onlyDiscarded;
	public bool mostRecent;
	public bool leastRecent;

	/// <summary>
	/// The only count here that defaults to a positive value.
	/// </summary>
	public int minCount = 1;
	/// <summary>
	/// Starts at -2, a value distinct from both 0 and the -1 that minValue and maxValue start at.
	/// </summary>
	public int maxCount = -2;

	public int maxEachTrigger = -2;

	public int minValue = -1;
	public int maxValue = -1;

	public bool excludeSelf;
	public bool absence;

	public bool enemyPlayer;

	public bool excludeNoAbilities;
    public bool excludeNoMoreAbilitiesThisRound;

    public bool excludeBlocked;

    public bool fromTriggeringCard;

    public bool damaged;

    public bool cultured;

    public bool attacker;

    public bool unshielded;

    public bool fromDrafted;

	public bool excludeUndraftable;

	public bool excludeConditionCards;

	public AbilityTrigger abilityTrigger = AbilityTrigger.NONE;

	public bool whenBought;
}
