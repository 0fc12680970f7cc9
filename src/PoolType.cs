/*
 * Object pool categories, numbered zero to two in declaration order.
 */
using UnityEngine;

public enum PoolType
{
    STAT,
    CARD,
    FLOATING_TEXT
}
