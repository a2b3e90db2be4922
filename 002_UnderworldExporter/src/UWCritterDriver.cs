using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Runs the creatures of the level: the critters' clock ticks sixteen times a game second, and at
/// each tick every critter takes the updates that have come due. It runs on game time, so a held
/// game clock stops it, as does the player's frozen time; while the player is hastened the
/// creatures run at half their pace.
/// </summary>
public sealed class UWCritterDriver : MonoBehaviour
{
    private readonly List<UWCritter> mOCritters = new List<UWCritter>();
    private float mfSinceTick;

    /// <summary>The player has the speed spell on.</summary>
    public static bool PlayerHasSpeed
    {
        get
        {
            UWPlayerVitals lOVitals = UWPlayerAvatar.CurrentVitals;
            return lOVitals != null && lOVitals.HasSpeed;
        }
    }

    private void Update()
    {
        if (UWCharacter.TimeIsFrozen || UWCritter.Active.Count == 0)
        {
            return;
        }
        float lfTickSeconds = 1f / UWCritterClock.TicksPerSecond;
        if (PlayerHasSpeed) lfTickSeconds *= 2f;

        mfSinceTick += Time.deltaTime;
        // A long frame runs a few ticks at once; more than a second's worth is let go.
        mfSinceTick = Mathf.Min(mfSinceTick, lfTickSeconds * UWCritterClock.TicksPerSecond);
        while (mfSinceTick >= lfTickSeconds)
        {
            mfSinceTick -= lfTickSeconds;
            fTick();
        }
    }

    private void fTick()
    {
        UWCritterClock lOClock = UWScene.CritterClock;
        lOClock.Tick();
        // A copy, as a critter's update may take it (or another) out of the level.
        mOCritters.Clear();
        mOCritters.AddRange(UWCritter.Active);
        foreach (UWCritter lOCritter in mOCritters)
        {
            if (lOCritter != null && lOCritter.isActiveAndEnabled) lOCritter.RunDueUpdates(lOClock);
        }
    }
}
