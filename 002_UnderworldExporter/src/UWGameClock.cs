using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds on the game's time: while anything holds it (an open conversation, a menu, a prompt...),
/// time stands still (Time.timeScale 0). Each hold is named, and the same name holds once.
/// </summary>
public static class UWGameClock
{
    /// <summary>The holds that keep the player in the world; any other takes the player out of it.</summary>
    private static readonly string[] msInWorld = { "conversation", "prompt", "paging" };

    private static readonly List<string> msOHolds = new List<string>();

    public static bool IsHeld
    {
        get { return msOHolds.Count > 0; }
    }

    /// <summary>The holds, for a report.</summary>
    public static string HoldsText
    {
        get { return string.Join(", ", msOHolds); }
    }

    /// <summary>A screen outside the world holds the clock (a menu, character creation, death), not only a pause within it.</summary>
    public static bool IsOutsideTheWorld
    {
        get
        {
            foreach (string lsHold in msOHolds)
            {
                if (System.Array.IndexOf(msInWorld, lsHold) < 0) return true;
            }
            return false;
        }
    }

    public static bool IsHeldBy(string psReason)
    {
        return msOHolds.Contains(psReason);
    }

    public static void Hold(string psReason)
    {
        if (!msOHolds.Contains(psReason)) msOHolds.Add(psReason);
        fApply();
    }

    public static void Release(string psReason)
    {
        msOHolds.Remove(psReason);
        fApply();
    }

    /// <summary>Every hold goes; a scene reload must not leave time standing still.</summary>
    public static void ReleaseAll()
    {
        msOHolds.Clear();
        fApply();
    }

    private static void fApply()
    {
        Time.timeScale = msOHolds.Count > 0 ? 0f : 1f;
    }
}
