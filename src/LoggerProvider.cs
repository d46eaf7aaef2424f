/*
 * Temp is null until Initialize or another caller sets it; each Write appends one line to its
 * file, prefixed with the local time as HH:mm:ss.fff and a space.
 */
using System;
using System.IO;
using UnityEngine;

public static class LogConstant
{
    public static string LogRoot;

    // Opens the temp log, Log/Temp.log under the persistent data path.
    public static void Initialize()
    {
        LogRoot = Path.Combine(Application.persistentDataPath, "Log");
        Directory.CreateDirectory(LogRoot);
        LoggerProvider.Temp = new LoggerProvider(Path.Combine(LogRoot, "Temp.log"));
    }
}

public class LoggerProvider
{
    private readonly string path;

    public static LoggerProvider Temp { get; set; }

    public LoggerProvider(string path)
    {
        this.path = path;
    }

    public void Write(string text)
    {
        // Serializes appends made through this one provider only.
        lock (this)
            File.AppendAllText(path, DateTime.Now.ToString("HH:mm:ss.fff ") + text + "\n");
    }
}
