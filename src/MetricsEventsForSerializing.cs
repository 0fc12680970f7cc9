/*
 * Serializable container grouping game metrics events and user metrics events into two lists.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MetricsEventsForSerializing
{
	public List<GameMetricsEvent> gameEvents;
	public List<UserMetricsEvent> userEvents;
}
