/*
 * Holds a table of individual objects to move, and looks them up. An object matches only when its
 * game, level, tile, id and current position and heading all equal a table entry; the first match
 * supplies the new position, the new heading and a nudge value.
 */
namespace UWDataImport.UWData
{
    public static class UWPlacementFixes
    {
        public const bool MisplacedObjectsMovedApplied = true;
        /// <summary>
        /// Number of entries in the table.
        /// </summary>
        public static int Count
        {
            get { return maFixes.Length; }
        }

        /// <summary>
        /// The same lookup with the nudge discarded.
        /// </summary>
        public static bool TryGet(UWGame peGame, int piLevel, int piTileX, int piTileY, UWObject pOObject, out int piXPos, out int piYPos, out int piHeading)
        {
            float lfUnused;
            return TryGet(peGame, piLevel, piTileX, piTileY, pOObject, out piXPos, out piYPos, out piHeading, out lfUnused);
        } 

        /// <summary>
        /// All outputs are zero when nothing matches or the object is null.
        /// </summary>
        public static bool TryGet(UWGame peGame, int piLevel, int piTileX, int piTileY, UWObject pOObject, out int piXPos, out int piYPos, out int piHeading, out float pfNudge)
        {
            piXPos = 0;
            piYPos = 0;
            piHeading = 0;
            pfNudge = 0f;
            if (pOObject == null) { return false; }
            foreach (Fix lOFix in maFixes)
            {
                if (lOFix.Game == peGame && lOFix.Level == piLevel && lOFix.TileX == piTileX && lOFix.TileY == piTileY
                    && lOFix.Id == pOObject.ID && lOFix.XPos == pOObject.XPos && lOFix.YPos == pOObject.YPos
                    && lOFix.Heading == pOObject.Heading)
                {
                    piXPos = lOFix.NewXPos;
                    piYPos = lOFix.NewYPos;
                    piHeading = lOFix.NewHeading;
                    pfNudge = lOFix.Nudge;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each entry pairs one object's exact stored values with its replacement values; an object
        /// already holding the new values no longer matches, because its XPos has changed from 7 to
        /// 3.
        /// </summary>
        private static readonly Fix[] maFixes = new Fix[]
        {
			new Fix
			{
				Game = UWGame.Uw2, Level = 12, TileX = 28, TileY = 33, Id = 358,
				XPos = 7, YPos = 4, Heading = 2,
				NewXPos = 3, NewYPos = 4, NewHeading = 2,
				Nudge = 0.5f
			},
		};                                       
        
		/// <summary>
		/// The matching keys come first, followed by the values TryGet hands back.
		/// </summary>
		private struct Fix
        {
            public UWGame Game;
            public int Level;
            public int TileX;
            public int TileY;
            public int Id;
            public int XPos;
            public int YPos;
            public int Heading;
            public int NewXPos;
            public int NewYPos;
            public int NewHeading;
            public float Nudge;
        }
    }
}
