using System.Collections.Generic;

namespace UWDataImport.UWData {
    // PORT OF: uw/src/effect.c (_casting_area), uw/src/gameloop.c (_damage_square).
    // 0x1ad2/0x1b34/0x1b55/0x1b71/0x1afb/0x1b12. gNum_total_objects/gNum_mobile_objects
    // (uwhanded_globals_common.c) are the masterlist count / index cut-offs.
    public static class UWAreaWalk {
        public delegate bool Handler(UWTile pOTile, UWObject pOTarget);

        // UW1's own target types, and the bits UW2's area effects add on top of them:
        public const int Critters = 0;

        // Random squares: each square is picked by a roll instead of walking its objects.
        public const int RandomSquares = 0x40;
        public const int Objects = 0x80;
        public const int All = 0xC0;

        private const int MapSize = 64;
        private const int RandomRollExtra = 3;
        private const int RandomMorePasses = 4;

        // A square of radius r is (2r + 1)^2 tiles.
        public static void Square(UWLevel pOLevel, UWTilePos pOCentre, int piRadius, int piCount, int piSource, int piType, Handler pOHandler,
            bool pbOpenSquares = false)
        {
            // Radius 2 gives a side of 5, from centre - 2 to centre + 2.
            int iSide = piRadius * 2 + 1;

            Process(pOLevel, piCount, piSource, piType,
                pOCentre.X - piRadius, pOCentre.Y - piRadius,
                iSide, iSide, pOHandler, pbOpenSquares);
        }

        public static void Process(UWLevel pOLevel, int piCount, int piSource, int piType, int piX0, int piY0, int piW, int piH, Handler pOHandler,
            bool pbOpenSquares = false)
        {
            if (pOLevel == null || pOLevel.TileData == null || pOHandler == null)
                return;

            int iX = piX0, iY = piY0, iW = piW, iH = piH;

            // The square reaches nothing of the map.
            if (iX >= MapSize || iX + iW < 0 || iY >= MapSize || iY + iH < 0)
                return;

            // Clipped to the map: a start of -2 with width 5 becomes start 0, width 3.
            if (iX < 0) { iW -= -iX; iX = 0; } else if (iX + iW >= MapSize) { iW -= iX + iW - MapSize; }
            if (iY < 0) { iH -= -iY; iY = 0; } else if (iY + iH > MapSize) { iH -= iY + iH - MapSize; }

            if (iW <= 0 || iH <= 0)
                return;

            // One count is shared by every pass.
            int iLeftToPick = piCount;
            int iMorePasses = 0;

            // Random squares run at most five passes in all; every other type makes one.
            do {
                for (int iTileX = iX; iTileX < iX + iW; iTileX++) {
                    for (int iTileY = iY; iTileY < iY + iH; iTileY++) {
                        var OTile = pOLevel.GetTile(iTileX, iTileY);

                        if (OTile == null)
                            continue;

                        // Squares of type 0 are never picked. On a 5 by 5 area a square is picked
                        // when a roll over 28 falls below the count left, and a square may be
                        // picked again on a later pass.
                        if (piType == RandomSquares) {
                            // Each open square is picked by a roll against the count left.
                            if (OTile.TileType != 0 &&
                                UWRandom.Next(iW * iH + RandomRollExtra) < iLeftToPick &&
                                pOHandler(OTile, null) &&
                                --iLeftToPick == 0)
                            {
                                return;
                            }

                            continue;
                        }

                        // Only the player spell strikes open closed doors.
                        if (pbOpenSquares && piType == Objects && OTile.TileType != 0) {
                            // The square itself is handed over before its objects, and a true
                            // result spends the count like an object does.
                            if (pOHandler(OTile, null) && --iLeftToPick == 0) {
                                return;
                            }
                        }

                        if (fWalkList(pOLevel, OTile, piType, piSource, pOHandler, ref iLeftToPick))
                            return;
                    }
                }

                // Random squares roll again, up to four more passes, until the count is used up.
                if (piType != RandomSquares || iLeftToPick <= 0)
                    break;
            } while (iMorePasses++ < RandomMorePasses);
        }

        private static bool fWalkList(UWLevel pOLevel, UWTile pOTile, int piType, int piSource, Handler pOHandler, ref int piCount) {
            List<UWObject> OList = pOTile.ObjectsInTile;

            if (OList == null || OList.Count == 0)
                return false;

            // The handler may change the tile's list, so a copy is walked and each object
            // is checked to be still there.
            foreach (UWObject OObject in OList.ToArray()) {
                if (OObject == null || !OList.Contains(OObject))
                    continue;

                if (!fWanted(pOLevel, OObject, piType, piSource))
                    continue;

                if (pOHandler(pOTile, OObject) && --piCount <= 0)
                    return true;
            }

            return false;
        }

        private static bool fWanted(UWLevel pOLevel, UWObject pOObject, int piType, int piSource) {
            // Objects and All take every object, the caster included.
            if (piType == Objects || piType == All)
                return true;

            // Under Critters only major class 1 counts; any other type takes nothing.
            if (piType != Critters || UWObjectIds.Major(pOObject.ID) != 1)
                return false;

            // The caster never catches themselves in their own area.
            return MobileIndexOf(pOLevel, pOObject) != piSource;
        }

        // The object's index in the level's masterlist.
        public static int MobileIndexOf(UWLevel pOLevel, UWObject pOObject) {
            if (pOLevel == null || pOLevel.Masterlist == null)
                return -1;

            // -1 when the object is not in the masterlist.
            return pOLevel.Masterlist.IndexOf(pOObject);
        }

        // _damage_square: the player first, then each object still on the tile.
        public static void DamageSquare(UWTile pOTile, System.Action pOPlayer, System.Action<UWObject> pOStrike) {
            if (pOTile == null)
                return;

            // A strike may move or destroy an object, so the list is copied first.
            var OList = pOTile.ObjectsInTile != null
                ? pOTile.ObjectsInTile.ToArray()
                : System.Array.Empty<UWObject>();

            // The player is struck even when the tile holds no objects.
            pOPlayer?.Invoke();

            if (pOStrike == null)
                return;

            foreach (var OObject in OList) {
                // An object removed by an earlier strike is skipped.
                if (OObject == null || !pOTile.ObjectsInTile.Contains(OObject))
                    continue;

                pOStrike(OObject);
            }
        }
    }
}
