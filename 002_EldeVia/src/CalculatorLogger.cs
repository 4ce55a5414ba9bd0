/*
 * Sends the platform's log calls to Unity's console. Debug and Log both go to Debug.Log, so the
 * two look the same there, while warnings, errors and exceptions keep their own levels.
 */
using System;
using UnityEngine;

/// <summary>
/// Hands the platform's log lines to Unity's console.
/// </summary>
public class CalculatorLogger : ChimaeraPlatform.ILogger
{
    public void Debug(object message)
    {
        UnityEngine.Debug.Log(message);
    }

    public void Log(object message)
    {
        UnityEngine.Debug.Log(message);
    }

    public void LogWarning(object message)
    {
        UnityEngine.Debug.LogWarning(message);
    }

    public void LogError(object message)
    {
        UnityEngine.Debug.LogError(message);
    }

    public void LogException(Exception exception)
    {
        UnityEngine.Debug.LogException(exception);
    }
}
