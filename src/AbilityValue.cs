// AbilityValue.cs
// This file is the AbilityValue class.

using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AbilityValue
{
    public int gold;
    public int income;
    /// <summary>
    /// Defaults to 1, while divideValueBy defaults to 0.
    /// </summary>
    public int multiplyValueBy = 1;

    public int durability;
    public int damage;

    public int attack;
    public int culture;

    public bool useAttack;
    public bool useDurability;
    public bool useCulture;
    public bool useDamage;

    public bool copyAttackFromCondition;
    public bool copyDurabilityFromCondition;
    public bool copyCultureFromCondition;
    public bool copyDamageFromConditionAttack;
    
    public bool copyAttackFromTarget;
    public bool copyDurabilityFromTarget;
    public bool copyCultureFromTarget;
    public bool copyAttackFromTargetCulture;

    public bool copyGoldFromSavedValue;
    public bool copyGoldFromConditionCount;
    public bool copyAttackFromNumTargets;

    /// <summary>
    /// Starts as an empty list, so AIPlayer2.GeneratesIncomeAndResources can pass it to AddRange
    /// and loop over it without a null check.
    /// </summary>
    public List<string> resources = new List<string>();

    public int divideValueBy;

    public bool negateValue;

    public StatChangeType changeType;

    public int duration;

    public bool animateZero;

    /// <summary>
    /// Starts as String.Empty instead of null.
    /// </summary>
    public string custom = String.Empty;

    public int randomAdd;
    /// <summary>
    /// Defaults to 0, while AbilitySequence.randomChance defaults to 1.
    /// </summary>
    public double randomAddChance;

    public bool isSteal;
}
