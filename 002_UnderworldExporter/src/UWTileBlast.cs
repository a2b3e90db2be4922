using UWDataImport.UWData;

/// <summary>
/// A blast on one floor tile (a flame, a bolt): one roll of the dice, dealt to every living
/// creature on the tile and to the player standing there.
/// </summary>
public static class UWTileBlast
{
    public static void Strike(UWLevelLoader pOLoader, UWTilePos pOTile, int piDiceCount, int piDiceRange, int piDamageType, int piAttacker)
    {
        UWWorld lOWorld = UWWorld.Of(pOLoader);
        if (lOWorld == null)
        {
            return;
        }
        int liDamage = UWRandom.RollDice(piDiceCount, piDiceRange);
        UWBlow lOBlow = UWBlow.Blast(liDamage, piDamageType, piAttacker);
        // The creatures are gathered first: a blow may kill one and change the active list.
        System.Collections.Generic.List<UWCritter> lOStruck = new System.Collections.Generic.List<UWCritter>();
        foreach (UWCritter lOCritter in UWCritter.Active)
        {
            UWCritterRecord lORecord = lOCritter != null ? lOCritter.Record : null;
            if (lORecord != null && !lOCritter.IsDead && lORecord.TileX == pOTile.X && lORecord.TileY == pOTile.Y)
            {
                lOStruck.Add(lOCritter);
            }
        }
        foreach (UWCritter lOCritter in lOStruck)
        {
            lOWorld.Damage(UWWorld.TargetOf(lOCritter, lOCritter.Damageable), lOBlow);
        }
        IUWPlayerAvatar lOPlayer = lOWorld.Player;
        if (lOPlayer != null && lOPlayer.FeetSpot.Tile == pOTile)
        {
            lOWorld.Damage(UWDamageTarget.ThePlayer, lOBlow);
        }
    }
}
