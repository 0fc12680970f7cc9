/*
 * Holds one metrics event's fields as a plain serializable record.
 */
using System;

[Serializable]
public class MetricsEvent
{
    public int timestamp;
    public string userID;
    public string category;
    public int value;
    public string gameID;
    public string version;
}
