namespace UWDataImport.UWData;

using System;
using System.Collections.Generic;
using UWDataImport;

/// <summary>
/// One creature occurrence: the source object (may be null), the critter
/// record (may be null), the body tile, the dead bit and an index.
/// </summary>
public readonly struct UWCreatureRef
{
    public readonly UWObject Object;
    public readonly UWCritterRecord Record;
    public readonly UWTilePos BodyTile;
    public readonly bool IsDead;
    public readonly int Index;

    public UWCreatureRef(UWObject pOObject, UWCritterRecord pORecord, UWTilePos pOBodyTile, bool pbIsDead, int piIndex = 0)
    {
        Object = pOObject;
        Record = pORecord;
        BodyTile = pOBodyTile;
        IsDead = pbIsDead;
        Index = piIndex;
    }

    public UWTilePos RecordTile => Record == null ? UWSpot.Nowhere.Tile : new UWTilePos(Record.TileX, Record.TileY);

    public int ObjectId => Object?.ID ?? 0;
}

/// <summary>
/// Filters creature collections by status flags and tile area.
/// </summary>
public static class UWCreatureSearch
{
    /// <summary>True when the creature passes the filter flags and lies inside the area.</summary>
    public static bool Matches(in UWCreatureRef pOCreature, UWTileArea pOArea, UWCreatureFilter peFilter)
    {
        if ((peFilter & UWCreatureFilter.Living) != 0)
        {
            // Living needs a record as well as a clear dead bit.
            if (pOCreature.Record == null || pOCreature.IsDead)
            {
                return false;
            }
        }

        // Spawned implies this object check, so the IsSpawned read below never sees a null object.
        if ((peFilter & (UWCreatureFilter.HasObject | UWCreatureFilter.Spawned)) != 0 && pOCreature.Object == null)
        {
            return false;
        }

        if ((peFilter & UWCreatureFilter.Spawned) != 0 && !pOCreature.Object.IsSpawned)
        {
            return false;
        }

        // A whole-level area still applies the flag filters and skips only the tile test.
        if (pOArea.IsWholeLevel)
        {
            return true;
        }

        // Destination areas test the record's tile and reject creatures without a record. Other
        // measures test the body tile.
        return pOArea.Measure == UWTileMeasure.Destination
            ? pOCreature.Record != null && pOArea.Contains(pOCreature.RecordTile)
            : pOArea.Contains(pOCreature.BodyTile);
    }

    public static int Collect(IReadOnlyList<UWCreatureRef> pOAll, UWTileArea pOArea, UWCreatureFilter peFilter, List<UWCreatureRef> pOInto)
    {
        // The output list is cleared first, so a null source leaves it empty and returns zero.
        pOInto.Clear();

        for (int i = 0; pOAll != null && i < pOAll.Count; i++)
        {
            UWCreatureRef lOCreature = pOAll[i];

            if (Matches(lOCreature, pOArea, peFilter))
            {
                pOInto.Add(lOCreature);
            }
        }

        return pOInto.Count;
    }
}
