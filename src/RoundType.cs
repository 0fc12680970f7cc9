using UnityEngine;

/// <summary>
/// NONE is 0, so an unset round type reads as NONE.
/// </summary>
public enum RoundType
{
    NONE = 0,
    MILITARY_VP_HIGHER=1,
    EXCLUDE_TYPE=2,
    DISCOUNT_TYPE=3,
    NO_DESTROY=4,   // all units are shielded
    LAST_ROUND=5
}
