// AbilitySequence.cs
// This file is the AbilitySequence class.

using System;

/// <summary>
/// Serializable so that Unity can store its public fields.
/// </summary>
[Serializable]
public class AbilitySequence
{
    public int repeat;
	public bool exclusive;
	public string exclusiveKey;
    public bool randomOrder;
    public int after;
	public bool hasSavedValue;
	public bool evenWhenDiscarded;

	public bool switchTargetAndSelf;

	public bool oncePerBuy;
	public bool onceEver;
	public bool oncePerRound;
	public bool whenBought;

	public bool doNotTrackTargets;
	public bool clearInvalidTargets;

	public bool isToggle;
	public bool toggleValue;

	public bool onlyDraftingTurns;
	public bool onlyNonDraftingTurns;

	public bool canTriggerFromDraft;

	public bool animateFromCondition;
	public bool animateFromTarget;
	public bool animateFromType;
	public StatType animateFromStat = StatType.NONE;

	public bool skipAnimation;

	/// <summary>
	/// Defaults to 1, while the other numeric fields here default to 0.
	/// </summary>
	public double randomChance = 1;

	/// <summary>
	/// Nothing in this class keeps paired flags such as notWhenCityFull and onlyWhenCityFull, or
	/// onlyDraftingTurns and onlyNonDraftingTurns, from both being set.
	/// </summary>
	public bool notWhenCityFull;
	public bool onlyWhenCityFull;

	public bool skipTargetUndoCheck;

	public bool pauseBetween;

	public bool conditionIsTarget;

	public bool unblockable;
}
