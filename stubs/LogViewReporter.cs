// Stands in for the in-game log viewer LogViewReporter: it keeps the log lines received while it is enabled.
using System.Collections.Generic;
using UnityEngine;

public class LogViewReporter : MonoBehaviour
{
    public List<string> logs = new List<string>();

    private void OnEnable()
    {
        Application.logMessageReceived += Receive;
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= Receive;
    }

    private void Receive(string condition, string stackTrace, LogType type)
    {
        logs.Add(type + ": " + condition);
    }
}
