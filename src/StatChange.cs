/*
 * Plain data record for one stat change: its kind, amount, permanence and source ability.
 */
using UnityEngine;

public class StatChange {
    public StatChangeType type;
    public bool permanent;
    public int value;
    public Ability source;
}
