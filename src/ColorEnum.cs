using UnityEngine;

/// <summary>
/// Implicit values continue from the last explicit one: EnemyResource is 5, Black 10, LightGrey 11,
/// Focus 14 and RivalCard 19.
/// </summary>
public enum ColorEnum
{
    None,
    Durability, Attack, Culture, Gold, EnemyResource,
        White=9, Black, LightGrey, Damage=13,     // the grey should be light enough that black text can be drawn on it, 
        Focus,   // dark blue
        SecondaryFocus,  // lighter blue
        LightBlue, 
        Debuff, 
        Buff,
        RivalCard
}
