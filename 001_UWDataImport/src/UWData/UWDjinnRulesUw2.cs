namespace UWDataImport.UWData;

/// <summary>
/// The Djinn bottle (item 278): oil enchantment in a mud tile readies it, and broken where the
/// sigil sits once bound it swallows the Daemon.
/// </summary>
public static class UWDjinnRulesUw2
{
    /// <summary>The mud floor the oil must land on.</summary>
    public const int MudTexture = 193;

    /// <summary>Decoded spell major of the oil's enchantment.</summary>
    public const int OilMajor = 13;
    /// <summary>Decoded spell minor of the oil's enchantment.</summary>
    public const int OilEffect = 3;

    /// <summary>String 333 of the effect message.</summary>
    public const int OilPermeatesString = 333;
    /// <summary>XClock3 value from which the bottle is oiled.</summary>
    public const int OilInMudStage = 2;

    /// <summary>Object id 278: the bottle of the Djinn.</summary>
    public const int BottleId = 278;

    /// <summary>XClock3 value from which the bottle is bound.</summary>
    public const int BoundStage = 5;
    /// <summary>XClock3 value once the bottle has absorbed the Daemon.</summary>
    public const int AbsorbedStage = 6;

    /// <summary>The level holding the sigil.</summary>
    public const int SigilLevel = 69;
    /// <summary>The sigil's tile range.</summary>
    public const int SigilFromX = 21;
    /// <summary>See <see cref="SigilFromX"/>.</summary>
    public const int SigilToX = 22;
    /// <summary>See <see cref="SigilFromX"/>.</summary>
    public const int SigilFromY = 52;
    /// <summary>See <see cref="SigilFromX"/>.</summary>
    public const int SigilToY = 53;

    /// <summary>String 370: the bottle rends.</summary>
    public const int DaemonRendsString = 370;
    /// <summary>String 337: the bottle holds the Daemon.</summary>
    public const int DaemonAbsorbedString = 337;
    /// <summary>The flash shown on release.</summary>
    public const int ReleaseFlashColour = 2;
    /// <summary>Damage when the glass rends.</summary>
    public const int RendDamage = 255;

    /// <summary>XClock1 stage before the Daemon is absorbed.</summary>
    public const int CastleBeforeAbsorption = 13;
    /// <summary>XClock1 stage after the Daemon is absorbed.</summary>
    public const int CastleAfterAbsorption = 14;
    /// <summary>Quest flag written 1 once the bottle holds the Daemon.</summary>
    public const int DaemonHeldQuest = 105;

    /// <summary>The oil's enchantment on an object over the mud floor raises XClock3 to the
    /// oiled stage. Returns whether the oil applied.</summary>
    public static bool OilInMud(UWObject pOObject, int piFloorTexture,
        System.Collections.Generic.IList<UWObject> pORecords, UWPlayerFile pOFile)
    {
        // Only an object over the mud floor can be oiled; any other texture returns false before
        // the spell is decoded.
        if (pOObject == null || pOFile == null || piFloorTexture != MudTexture) return false;
        int aiMajor, aiMinor;
        bool abDecoded;
        UWObject aORecord;
        // The call must succeed and also report the spell as decoded; if either fails, no oil is
        // applied.
        if (!UWObjectMechanics.TryDecodeSpell(pOObject, pORecords, false,
            out aORecord, out aiMajor, out aiMinor, out abDecoded) || !abDecoded) return false;
        if (aiMajor != OilMajor || aiMinor != OilEffect) return false;
        // XClock3 is only ever raised here: a save already at the bound stage 5 stays at 5 rather
        // than dropping back to 2.
        if (UWPlayerRecordUw2.XClock(pOFile, 3) < OilInMudStage)
            UWPlayerRecordUw2.SetXClock(pOFile, 3, OilInMudStage);
        return true;
    }

    /// <summary>What breaking the bottle does, by quest stage: before it is bound it rends;
    /// bound and broken on the sigil it swallows the Daemon; bound but broken elsewhere it is
    /// wasted.</summary>
    public enum BottleOutcome
    {
        NotTheBottle,
        Rends,
        Absorbed,
        Wasted
    }

    /// <summary>Resolve a broken item: records the outcome on the save.</summary>
    public static BottleOutcome BottleBroken(int piItemId, UWPlayerFile pOFile, int piLevel,
        int piX, int piY)
    {
        if (piItemId != BottleId || pOFile == null) return BottleOutcome.NotTheBottle;
        // Any stage below 5, including the oiled stages 2 to 4, rends. Only the Absorbed outcome
        // writes to the save.
        if (UWPlayerRecordUw2.XClock(pOFile, 3) < BoundStage) return BottleOutcome.Rends;
        // The sigil is the inclusive 2x2 block of tiles x 21 to 22, y 52 to 53 on level 69. A
        // bottle already at stage 6 still passes the stage check above.
        if (piLevel != SigilLevel || piX < SigilFromX || piX > SigilToX
            || piY < SigilFromY || piY > SigilToY) return BottleOutcome.Wasted;
        UWPlayerRecordUw2.SetXClock(pOFile, 3, AbsorbedStage);
        // XClock1 moves only from exactly 13 to 14; any other castle stage is left alone.
        if (UWPlayerRecordUw2.XClock(pOFile, 1) == CastleBeforeAbsorption)
            UWPlayerRecordUw2.SetXClock(pOFile, 1, CastleAfterAbsorption);
        UWPlayerRecordUw2.SetQuest(pOFile, DaemonHeldQuest, 1);
        return BottleOutcome.Absorbed;
    }
}
