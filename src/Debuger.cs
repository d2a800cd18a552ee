using System;
using UnityEngine;

public enum DebugLogEnum
{
    GAMESERVICE,
    RECORD,
}

/// <summary>
/// 日志: every line carries its category. Until LogOutput sets the output it goes to the console.
/// </summary>
public static class Debuger
{
    public static Action<string> LogOutput = Console.WriteLine;
    public static Action<string> ErrorOutput = Console.Error.WriteLine;

    public static void Log(DebugLogEnum type, string msg)
    {
        LogOutput(string.Format("[{0}] {1}", type, msg));
    }

    /// <summary>
    /// (type, part, part...) or (type, string[] parts): the parts joined by spaces.
    /// </summary>
    public static void Log(DebugLogEnum type, params object[] parts)
    {
        Log(type, string.Join(" ", parts));
    }

    public static void LogFormat(DebugLogEnum type, string format, params object[] args)
    {
        Log(type, string.Format(format, args));
    }

    public static void Warning(DebugLogEnum type, string msg)
    {
        LogOutput(string.Format("[{0}] WARNING {1}", type, msg));
    }

    public static void LogError(DebugLogEnum type, string msg)
    {
        ErrorOutput(string.Format("[{0}] ERROR {1}", type, msg));
    }

    public static void Error(DebugLogEnum type, string msg)
    {
        LogError(type, msg);
    }
}

/// <summary>
/// Points the log at the engine's console.
/// </summary>
public class LogOutput : MonoBehaviour
{
    void Awake()
    {
        Debuger.LogOutput = Debug.Log;
        Debuger.ErrorOutput = Debug.LogError;
    }
}
