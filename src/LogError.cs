/*
 * Logs a message in red to the Unity console with a running count, reports only the first five
 * errors as metrics, and throws UnityException when the error is fatal.
 */
using UnityEngine;

public static class LogError
{
    public static int loggedErrors = 0;

    public static void Log(string message, bool fatal = false)
    {
        Debug.Log("<color=red>" + message + " #" + loggedErrors + "</color>");
        if (loggedErrors < 5)
        {
            MetricsManager.instance.LogUserMetric("Error", 1, message, null);
            loggedErrors++;
        }

        if (fatal)
        {
            throw new UnityException(message);
        }
    }
}
