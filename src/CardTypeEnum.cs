/*
 * Card type enumeration with a single None member, numbered zero.
 */
using UnityEngine;

public enum CardTypeEnum
{
    None
}
