using UnityEngine;
using UWDataImport.UWData;

////
/// @file UWLogBridge.cs
/// @brief Wires the library-side UWLog sinks to Unity's Debug log and the
/// library trap log clock to the frame clock. Runs at subsystem registration.
///

public static class UWLogBridge
{
    /// <summary>
    /// Routes library info, warning and error messages to Unity's log, and
    /// connects <see cref="UWTrapLog.Clock"/> to <see cref="Time.time"/>,
    /// which the library cannot supply on its own.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void fConnect()
    {
        // Registration runs before the first scene loads, so library messages logged during early
        // loading reach Unity's console.
        UWLog.InfoSink = Debug.Log;
        UWLog.WarningSink = Debug.LogWarning;
        UWLog.ErrorSink = Debug.LogError;
        // The lambda reads Time.time on each call.
        UWTrapLog.Clock = () => Time.time;
    }
}
