namespace UWDataImport.UWData
{
    /// <summary>
    /// Where the end of the first game changes the rules: the Ethereal Void holds no magic, and
    /// the bones are the ones laid to rest.
    /// </summary>
    public static class UWEndgameRules
    {
        /// <summary>Whether magic fails on the tile: every tile of the Void level of the first game.</summary>
        public static bool IsAntiMagicTile(UWLevel pOLevel, UWTilePos pOTile)
        {
            if (pOLevel == null || !pOTile.IsOnMap || pOLevel.IsUw2)
            {
                return false;
            }

            return pOLevel.LevelNumber - 1 == fVoidLevel();
        }

        /// <summary>Whether a caster on the level's index and tile casts nothing.</summary>
        public static bool IsMagicBlocked(UWLevel pOLevel, int piLevelIndex, UWTilePos pOTile)
        {
            return pOLevel != null && !pOLevel.IsUw2 && piLevelIndex == fVoidLevel() || IsAntiMagicTile(pOLevel, pOTile);
        }

        /// <summary>Bones of any kind, the ones the bones action acts on.</summary>
        public static bool IsBones(int piObjectId)
        {
            return UWObjectIds.IsBones(piObjectId);
        }

        private static int fVoidLevel()
        {
            return UWGameSession.Current != null && UWGameSession.Current.Rules != null ? UWGameSession.Current.Rules.Levels.Void : UWLevelIds.Void;
        }
    }
}
