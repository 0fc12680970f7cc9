/*
 * Serializable MetricsEvent subclasses: one carries game type, level, round, turn and card
 * attributes, the other two string fields.
 */
using UnityEngine;

[System.Serializable]
public class GameMetricsEvent : MetricsEvent
{
	public int gameType;
	public string gameLevelID;
	public int round;
	public int turn;
	public string cardID;
	public string cardType;
	public string cardPhase;
	public int cardCulture;
	public int cardAttack;
	public int cardDurability;
	public int abilityID;
}

[System.Serializable]
public class UserMetricsEvent : MetricsEvent
{
	public string sc;
	public string ssc;
}
