/*
 * Bonus stat kinds, each numbered from zero in declaration order.
 */
using UnityEngine;

public enum BonusStatType
{
    SHIELD,
    DAMAGE_MAGNET,
    ABILITY_BONUS
}
