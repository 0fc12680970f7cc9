/*
 * Game phases; PHASE_NULL and UNDEFINED share PHASE_NONE's value zero.
 */
using UnityEngine;

public enum PhaseEnum
{
    PHASE_NONE=0, PHASE_ANY=1, PHASE_EARLY=2, PHASE_MEDIUM=3, PHASE_LATE=4, PHASE_NULL=PHASE_NONE, UNDEFINED=PHASE_NONE
}
