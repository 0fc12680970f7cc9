/*
 * Rarity tiers for cards and rivals, from starter to epic.
 */
using UnityEngine;

public enum RarityEnum
{
    RARITY_STARTER_CARD,
    RARITY_COMMON_CARD,
    RARITY_RARE_CARD,
    RARITY_EPIC_CARD,
    RARITY_RARE_RIVAL,
    RARITY_EPIC_RIVAL
}
