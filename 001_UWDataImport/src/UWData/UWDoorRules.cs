namespace UWDataImport.UWData;

/// <summary>
/// Records-only decisions for doors. Methods receive primitives and small records; the engine
/// supplies clocks, random rolls, and sector-scan results.
/// </summary>
public static class UWDoorRules
{
    /// <summary>Extra level carried in ZPos while a door is open.</summary>
    public const int OpenRaise = 24;

    /// <summary>Visible ZPos of a resting door, without its open lift.</summary>
    public static int DrawnZPos(UWObject pODoor)
    {
        // Any of the low three flag bits marks the door open and removes the lift. The result
        // never goes below 0: ZPos 30 open gives 6, ZPos 16 open gives 0.
        return System.Math.Max(0, pODoor.ZPos - ((pODoor.Flags & 7) != 0
            ? OpenRaise : 0));
    }

    /// <summary>Player/NPC action on a resting door.</summary>
    public enum UseOutcome
    {
        Toggle,
        Locked,
        Spiked,
        UnlockAndOpen
    }

    public static UseOutcome Use(bool pbClosedAtRest, bool pbSpiked, bool pbLocked,
        bool pbByPlayer, bool pbKeyAtHand)
    {
        // A door that is open or moving toggles whatever its lock or spike.
        if (!pbClosedAtRest) return UseOutcome.Toggle;
        if (pbLocked)
        {
            // Only the player holding the key unlocks; an NPC meets a locked door even with one.
            // The lock is tested before the spike.
            return pbByPlayer && pbKeyAtHand ? UseOutcome.UnlockAndOpen : UseOutcome.Locked;
        }
        // A spike stops NPCs only; the player toggles a spiked, unlocked door.
        return pbSpiked && !pbByPlayer ? UseOutcome.Spiked : UseOutcome.Toggle;
    }

    /// <summary>An open action acts only on a door heading closed.</summary>
    public static bool OpenActs(bool pbHeadingClosed)
    {
        return pbHeadingClosed;
    }

    /// <summary>A close action acts only on a door not heading closed.</summary>
    public static bool CloseActs(bool pbHeadingClosed)
    {
        return !pbHeadingClosed;
    }

    /// <summary>A resting door always toggles; a moving one only while not heading closed.</summary>
    public static bool ToggleActs(bool pbHeadingClosed, bool pbMoving)
    {
        return !pbMoving || !pbHeadingClosed;
    }

    /// <summary>Actuator gronk action: 0 open, 1 close, 2 toggle.</summary>
    public static bool GronkTogglesDoor(int piMode, bool pbHeadingClosed, bool pbMoving)
    {
        // Any mode outside 0 to 2 never toggles.
        switch (piMode)
        {
            case 0: return OpenActs(pbHeadingClosed);
            case 1: return CloseActs(pbHeadingClosed);
            case 2: return ToggleActs(pbHeadingClosed, pbMoving);
            default: return false;
        }
    }

    /// <summary>TrapDoor decision: whether the lock is replaced and whether the door toggles.</summary>
    public struct TrapOutcome
    {
        public bool ReplaceLock;
        public bool Toggle;
    }

    public static TrapOutcome DoorTrap(int piAction, bool pbHeadingClosed, bool pbMoving)
    {
        TrapOutcome aResult = new TrapOutcome();
        if (pbMoving)
        {
            // On a moving door the lock is left alone. Actions 1 and 3 reverse a closing door, and
            // 2 and 3 reverse an opening one.
            aResult.Toggle = pbHeadingClosed
                ? (piAction == 1 || piAction == 3) : (piAction == 2 || piAction == 3);
            return aResult;
        }
        // A resting door always gets its lock replaced, even for an action that then leaves Toggle
        // false.
        aResult.ReplaceLock = true;
        switch (piAction)
        {
            case 1: aResult.Toggle = OpenActs(pbHeadingClosed); break;
            case 2: aResult.Toggle = CloseActs(pbHeadingClosed); break;
            case 3: aResult.Toggle = true; break;
        }
        return aResult;
    }

    /// <summary>Night-closing candidate: open, resting, no door bit on the tile.</summary>
    public static bool IsNightCandidate(bool pbOpen, bool pbMoving, bool pbTileHasDoorBit)
    {
        return pbOpen && !pbMoving && !pbTileHasDoorBit;
    }

    /// <summary>Engine supplies piRoll as a 0-9 RandomValue(10) draw; piChanceInTen is 3, 5, or 7.</summary>
    public static bool NightCloses(bool pbOpen, bool pbMoving, bool pbTileHasDoorBit,
        int piRoll, int piChanceInTen)
    {
        // The door closes on rolls below the chance: chance 3 closes on rolls 0, 1 and 2, three
        // draws in ten.
        return IsNightCandidate(pbOpen, pbMoving, pbTileHasDoorBit) && piRoll < piChanceInTen;
    }

    /// <summary>Only a door closed at rest bursts open.</summary>
    public static bool BurstOpens(bool pbClosedAtRest)
    {
        return pbClosedAtRest;
    }

    /// <summary>Bit 0 of the owner word marks the spike; this clears it.</summary>
    public static void ClearSpike(UWObject pODoor)
    {
        if (pODoor != null)
        {
            // Only bit 0 is cleared; the other owner bits are kept.
            pODoor.Owner = (ushort)(pODoor.Owner & ~1);
        }
    }

    /// <summary>
    /// Wear goes through the shared rule, but the spike goes first: while it holds, the hit
    /// lands on it and the door's quality is untouched.
    /// </summary>
    public static bool WearRecord(UWObject pODoor, int piDamage, int piQualityClass)
    {
        if (pODoor == null || UWObjectDamageRules.ShrugsOff(
            UWObjectDamageRules.IsProtected(pODoor), piQualityClass))
        {
            return false;
        }
        // Each quality class halves the damage: 20 with class 2 gives 5, while 3 with class 2
        // gives 0 and so no wear.
        int aiDamage = piDamage >> piQualityClass;
        if (aiDamage <= 0) return false;

        // A hit the spike takes returns false and leaves the door's quality as it was.
        if (UWItemApplications.TryDamageDoorSpike(pODoor, UWObjectIds.IsClosedDoor(pODoor.ID),
            aiDamage)) return false;

        int aiQuality;
        bool abTracked = UWObjectDamageRules.Wear(pODoor.Quality, aiDamage, 0, false, out aiQuality);
        pODoor.Quality = (ushort)aiQuality;
        return abTracked;
    }

    /// <summary>A closed door that bursts loses its spike and is captured open; mines among its
    /// contents are removed either way. Returns whether the door opened.</summary>
    public static bool BurstOpenRecord(UWLevel pOLevel, UWObject pODoor)
    {
        if (pODoor == null) return false;
        bool abOpened = BurstOpens(UWObjectIds.IsClosedDoor(pODoor.ID));
        if (abOpened)
        {
            ClearSpike(pODoor);
            UWWorldCapture.CaptureDoor(pOLevel, pODoor, true, true, false, 0, 0, null);
        }

        // Items with ID 271 are removed whether or not the door opened. A door with a quantity is
        // skipped, and its contents are loaded from the masterlist before filtering.
        if (pOLevel != null && !pODoor.HasQuantity)
        {
            pODoor.EnsureContentsLoaded(pOLevel.Masterlist);
            pODoor.Contents.RemoveAll(pOItem => pOItem != null && pOItem.ID == 271);
        }
        return abOpened;
    }

    /// <summary>A door's resolved lock.</summary>
    public static UWLockState ResolveLock(UWObject pODoor,
        System.Collections.Generic.List<UWObject> pOMasterlist)
    {
        UWLockState aOState = new UWLockState();
        aOState.EnsureResolved(pODoor, pOMasterlist);
        return aOState;
    }

    /// <summary>
    /// Doors on a level that carry a lock, for tooling that reports per-level lock facts. A lock
    /// rides inside the door's own contents.
    /// </summary>
    public static System.Collections.Generic.List<UWObject> FindDoorsWithLock(UWLevel pOLevel)
    {
        System.Collections.Generic.List<UWObject> aOBases = new System.Collections.Generic.List<UWObject>();
        if (pOLevel == null || pOLevel.Masterlist == null) return aOBases;
        foreach (UWObject aOObject in pOLevel.Masterlist)
        {
            if (aOObject == null || !UWObjectIds.IsDoor(aOObject.ID)) continue;
            // Contents are loaded on every door scanned, with or without a lock.
            aOObject.EnsureContentsLoaded(pOLevel.Masterlist);
            if (UWLockRules.FindLoadedLock(aOObject) != null) aOBases.Add(aOObject);
        }
        return aOBases;
    }
}
