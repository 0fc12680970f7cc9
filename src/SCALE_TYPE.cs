/*
 * Scaling modes numbered zero to two in declaration order.
 */
using UnityEngine;

public enum SCALE_TYPE
{
    EXACT,
    CLOSEST_10,
    DESIGNED
}
