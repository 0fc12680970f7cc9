/*
 * Forwards every error, assert and exception log message to LogError while the component is
 * enabled, hooking Unity's threaded log callback in OnEnable and unhooking it in OnDisable.
 */
using UnityEngine;


public class ExceptionLogger : MonoBehaviour {
    public static string output = string.Empty;

    public void OnEnable() {
        Application.logMessageReceivedThreaded += HandleLog;
    }

    public void OnDisable() {
        Application.logMessageReceivedThreaded -= HandleLog;
    }

    // beware: called on another thread -- Don't yield here
    private static void HandleLog(string condition, string stackTrace, LogType type) {
        if (type == LogType.Exception || type == LogType.Assert || type == LogType.Error) {
            // Type, message and stack trace are joined with no separator between them.
            LogError.Log(type + condition + stackTrace, false);
        }
    }
}
