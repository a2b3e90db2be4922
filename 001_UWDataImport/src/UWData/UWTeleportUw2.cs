/*
 * Turns a UW2 teleport trap, or a bare destination word, into a Target of level, tile, falls flag,
 * optional heading and automap flag. Decode first rebuilds a raw word from the trap's XPos and
 * Heading, then extracts fields with the same masks that FromWord applies to a word given
 * directly.
 */
namespace UWDataImport.UWData
{
    /// <summary>
    /// Decoding of the words of a teleport trap, fill.tpt read at util.as[370].
    /// </summary>
    public static class UWTeleportUw2
    {
        /// <summary>
        /// th_fluxcage.gr of res_art, the usual teleport trap.
        /// </summary>
        public const int TrapId = 385;
        public const int FallsBit = 1;
        public const int HeadingBit = 2;
        public const int AutomapOffBit = 4;
        public const int HeadingWordFlag = 32;

        private const int HeadingWordBase = 8;
        private const int HeadingWordShift = 2;
        private const int HeadingFieldMask = 35;
        private const int HeadingAngleShift = 11;
        private const int AngleMask = 65535;

        public static Target Decode(UWObject pOTrap)
        {
            int lnWord = pOTrap.XPos;
            int lnRawWord = lnWord & FallsBit;
            if ((lnWord & HeadingBit) != 0)
            {
                // Only the falls bit is kept from XPos; when the heading bit is set, Heading + 8
                // is shifted into bits 2 to 5. For Heading 3 this adds 11 << 2 = 44, which sets
                // bit 5 (HasHeading).
                lnRawWord |= (pOTrap.Heading + HeadingWordBase) << HeadingWordShift;
            }
            Target lOTarget = new Target();
            lOTarget.Level = pOTrap.ZPos;
            lOTarget.TileX = pOTrap.Quality;
            lOTarget.TileY = pOTrap.Owner;
            lOTarget.Falls = (lnRawWord & FallsBit) != 0;
            lOTarget.HasHeading = (lnRawWord & HeadingWordFlag) != 0;
            // Clearing bits 0, 1 and 5 leaves the heading in bits 2 to 4, and the shift scales it
            // to steps of 8192 angle units: 44 & ~35 = 12, and 12 << 11 = 24576.
            lOTarget.Heading = ((lnRawWord & ~HeadingFieldMask) << HeadingAngleShift) & AngleMask;
            // Automap off is read from the trap's XPos, not from the rebuilt word.
            lOTarget.AutomapOff = (lnWord & AutomapOffBit) != 0;
            return lOTarget;
        }

        /// <summary>
        /// The same decode on a loose word, as the tile transit rows carry theirs.
        /// </summary>
        public static Target FromWord(int piLevel, int piTileX, int piTileY, int piWord)
        {
            Target lOTarget = new Target();
            lOTarget.Level = piLevel;
            lOTarget.TileX = piTileX;
            lOTarget.TileY = piTileY;
            lOTarget.Falls = (piWord & FallsBit) != 0;
            lOTarget.HasHeading = (piWord & HeadingWordFlag) != 0;
            lOTarget.Heading = ((piWord & ~HeadingFieldMask) << HeadingAngleShift) & AngleMask;
            // A loose word carries no automap bit, so this is always false here.
            lOTarget.AutomapOff = false;
            return lOTarget;
        }

        /// <summary>
        /// Level 0 is "go to the same level" (levels.as[500]).
        /// </summary>
        public static int LevelOf(Target pOTarget, int piCurrentLevel)
        {
            return pOTarget.Level != 0 ? pOTarget.Level : piCurrentLevel;
        }

        public struct Target
        {
            public int Level;
            public int TileX;
            public int TileY;
            public bool Falls;
            public bool HasHeading;
            public int Heading;
            public bool AutomapOff;
        }
    }
}
