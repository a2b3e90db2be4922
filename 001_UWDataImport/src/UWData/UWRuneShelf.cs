namespace UWDataImport.UWData
{
    using System;
    using System.Collections.Generic;

    // .SSI runic magic keeps the most recent runes the player brings to the shelf.  Selected
    // storage keeps the chosen rune in shelf slot zero.
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once IdentifierTypo
    public sealed class UWRuneShelfModel
    {
        public const int Capacity = 3;

        public IReadOnlyList<int> Selected => this.mOSelected;

        public int Sequence => SequenceOf(this.mOSelected);

        public int RuneInSlot(int piSlot)
        {
            if (piSlot < 0 || piSlot >= this.mOSelected.Count)
            {
                // 24 is the empty-place value, the same one SequenceOf pads with and RunesOf
                // drops.
                return 24;
            }

            return this.mOSelected[piSlot];
        }

        public void Add(int piRune)
        {
            // The cast flag is static, so a cast noted on any shelf makes the next Add on every
            // shelf start from empty.
            if (UWRuneShelfModel.msbCastSinceLastRune)
            {
                this.mOSelected.Clear();
            }

            UWRuneShelfModel.msbCastSinceLastRune = false;
            this.mOSelected.Add(piRune);
            // Keeps only the newest three, oldest at index 0, so [1,2,3] plus 4 gives [2,3,4].
            while (this.mOSelected.Count > Capacity)
            {
                // list now has 4 runes, get rid of the first one
                this.mOSelected.RemoveAt(0);
            }
        }

        public void Put(IReadOnlyList<int> pORunes)
        {
            this.mOSelected.Clear();

            // pending prior casts are flushed
            UWRuneShelfModel.msbCastSinceLastRune = true;
            // A null list gives an empty shelf, and only the first three runes are taken. The flag
            // set above makes the next Add clear the shelf again.
            for (int liRune = 0; pORunes != null && liRune < pORunes.Count && this.mOSelected.Count < Capacity; liRune++)
            {
                this.mOSelected.Add(pORunes[liRune]);
            }
        }

        public void Clear()
        {
            this.mOSelected.Clear();
        }

        // In RES 4, the table clears because a casting attempt happened after the
        // previous rune was loaded onto the shelf.
        public void NoteCast()
        {
            UWRuneShelfModel.msbCastSinceLastRune = true;
        }

        public void Load(UWPlayerData pOPlayer)
        {
            this.mOSelected.Clear();
            if (pOPlayer == null)
            {
                return;
            }

            for (int liSlot = 0; liSlot < Capacity; liSlot++)
            {
                int liRune = pOPlayer.GetSelectedRune(liSlot);
                // Negative slots are skipped, so a rune from a later slot moves down to a lower
                // index.
                if (liRune >= 0)
                {
                    this.mOSelected.Add(liRune);
                }
            }
        }

        public static List<int> RunesOf(int piSequence)
        {
            List<int> lORunes = new List<int>(Capacity);
            // Reads three 5-bit fields with the oldest at bit 10. For example, 1091 =
            // (1<<10)|(2<<5)|3 gives 1, 2, 3. Bits above 14 are ignored.
            for (int liShift = 10; liShift >= 0; liShift -= 5)
            {
                int liRune = (piSequence >> liShift) & 31;
                // ReSharper disable once InconsistentNaming
                if (liRune < 24)
                {
                    // Field values 24..31 mark an empty place and are dropped, so the list can be
                    // shorter than three and later runes move up.
                    lORunes.Add(liRune);
                }
            }

            return lORunes;
        }

        public static int SequenceOf(IReadOnlyList<int> pORunes)
        {
            // ReSharper disable once InconsistentNaming
            int liOldest = pORunes != null && pORunes.Count > 0 ? pORunes[0] : 24;
            // ReSharper disable once InconsistentNaming
            int liMiddle = pORunes != null && pORunes.Count > 1 ? pORunes[1] : 24;
            // ReSharper disable once InconsistentNaming
            int liNewest = pORunes != null && pORunes.Count > 2 ? pORunes[2] : 24;
            // Missing places are padded with 24, and runes past the third are ignored.
            return UWRunicMagic.GetSequence(liOldest, liMiddle, liNewest);
        }

        public static bool HasRunes(int piSequence, UWPlayerData pOBag)
        {
            if (pOBag == null)
            {
                return false;
            }

            // A null bag fails, but a sequence with no runes passes because the loop has nothing
            // to check.
            foreach (int liRune in UWRuneShelfModel.RunesOf(piSequence))
            {
                if (!pOBag.HasRune((UWPlayerData.Rune)liRune))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool msbCastSinceLastRune;
        private readonly List<int> mOSelected = new List<int>(Capacity);
    }

    // Both rune-tablet pages contain four columns and six rows.  The pictured page is
    // centered on the screen; paging uses the weapon / tome buttons after its open animation.
    public sealed class UWRuneTabletGeometry
    {
        public const int Columns = 4;
        public const int PitchX = 18;
        public const int PitchY = 15;
        public const int CellOriginY = 18;
        // The page content is padded from x=3 to x=20 on each row.  UW2 content plus
        // padding is wider than the page, so uwdos clamps its first origin to zero.
        private const int Uw1CellOriginX = 3;
        private const int Uw2PageTop = 7;

        public static readonly UWRuneTabletGeometry Uw1 = new UWRuneTabletGeometry
        {
            TabletOpaque = false,
            PageWidth = 83,
            PageHeight = 114,
            FirstSlotLeft = 8,
            FirstSlotTop = 5,
            HitLeft = 4,
            HitRight = 79,
            HitTop = 3,
            HitBottom = 110,
            CellOriginX = 3,
            // uwdos t_clear 0x12f//:0x155 is screen 171/227 with Y=2;
            // data_size short 0x4e//0x4d is 8x78 and pict_origin 0x4//0x0 is 4/2.
            ClearTop = 93,
            ClearBottom = 110
        };

        public static readonly UWRuneTabletGeometry Uw2 = new UWRuneTabletGeometry
        {
            TabletOpaque = true,
            PageWidth = 79,
            PageHeight = 112,
            FirstSlotLeft = 6,
            FirstSlotTop = 4,
            HitLeft = 5,
            HitRight = 80,
            HitTop = 2,
            HitBottom = 111,
            CellOriginX = 0,
            // uwdos t_clear 0x15b//:0x18d is screen 182/239 with Y=7, i.e. inclusive rows 94..111.
            ClearTop = 94,
            ClearBottom = 111
        };

        public bool TabletOpaque { get; private set; }

        public int PageWidth { get; private set; }

        public int PageHeight { get; private set; }

        public int FirstSlotLeft { get; private set; }

        public int FirstSlotTop { get; private set; }

        public int HitLeft { get; private set; }

        public int HitRight { get; private set; }

        public int HitTop { get; private set; }

        public int HitBottom { get; private set; }

        public int CellOriginX { get; private set; }

        public int ClearTop { get; private set; }

        public int ClearBottom { get; private set; }

        public int SlotLeft(int piRune)
        {
            // Runes run row-major in four columns. On Uw1, rune 5 sits at left 8 + 18 = 26 and top
            // 5 + 15 = 20.
            return this.FirstSlotLeft + ((piRune % Columns) * PitchX);
        }

        public int SlotTop(int piRune)
        {
            return this.FirstSlotTop + ((piRune / Columns) * PitchY);
        }

        /// <summary>
        /// Returns a rune 0..23, or -1 for a point outside the inclusive hit box, in the clear
        /// strip, or on a rune the predicate hides. A null predicate hides every rune.
        /// </summary>
        public int RuneCellAt(float pfX, float pfRow, Func<int, bool> pfShown)
        {
            int liX = (int)Math.Floor(pfX);
            int liRow = (int)Math.Floor(pfRow);
            if (liX < this.HitLeft || liX > this.HitRight || liRow < this.HitTop || liRow > this.HitBottom)
            {
                return -1;
            }

            int liOffset = liX - this.HitLeft;
            int liRowOffset = this.HitBottom - liRow;
            // The lowest 18 rows of the hit box belong to the clear strip, not to rune cells. On
            // Uw1 these are rows 93..110, the same as ClearTop..ClearBottom.
            if (liRowOffset < 18)
            {
                return -1;
            }

            int liColumn = (liOffset - this.CellOriginX) / PitchX;
            int liScreenRow = (liRowOffset - 18) / PitchY;
            // Rows count upward from the bottom, so screen row 0 holds runes 20..23 and row 5
            // holds 0..3. On Uw1, x=30 and row=80 give column (27-3)/18... offset 26 minus 3 is
            // 23, so column 1; row offset 30 minus 18 is 12, so row 0; rune 21.
            int liRune = 20 - liScreenRow * Columns + liColumn;
            if (liColumn >= Columns || liRune < 0 || liRune >= 24)
            {
                return -1;
            }

            if (pfShown == null || !pfShown(liRune))
            {
                return -1;
            }

            return liRune;
        }

        public bool IsClearStrip(float pfRow)
        {
            // The row is compared without flooring, and both edges are inclusive.
            return pfRow >= this.ClearTop && pfRow <= this.ClearBottom;
        }

        public static UWRuneTabletGeometry Of(UWTextures pOTextures)
        {
            return UWGameProfiles.LayoutOf(pOTextures).RuneTablet;
        }
    }

    // Rule values from uwdos' satellite executable image:
    // item 30 at 0x70882..0x708d6 and sub_70322.
    public static class UWSatelliteRulesUw2
    {
        public const int ItemId = 30;

        public const int SpeedBase = 15;
        public const int SpeedRange = 15;
        public const int Rise = 18;

        private const int OrbitDistance = 4;

        // uwdos sub_70322 at 0x71068..0x710e9 and helpers at 0x711fa.  The heading first
        // turns toward the tangent by 32, then toward the owner by the distance error, which
        // is shifted by one inside the orbit and by three outside and clamps at 64.
        // Loner satellites have Hp 0.
        public static void Steer(UWMobileRecord pORecord, IUWMotionWorld pIWorld, IUWMobileObjectHost pIHost)
        {
            if (pORecord == null || pIWorld == null || pIHost == null)
            {
                return;
            }

            if (!pIHost.TryGetSourceSpot(pORecord.Owner, out int liOwnerX, out int liOwnerY, out int liOwnerZ))
            {
                // If the owner cannot be located, Hp is zeroed and nothing is steered.
                pORecord.Hp = 0;
                return;
            }

            // Positions are in eighths of a tile: the tile index times 8 plus the low three bits
            // of the fine position.
            int liX = (pORecord.TileX << 3) + (pORecord.XPos & 7);
            int liY = (pORecord.TileY << 3) + (pORecord.YPos & 7);
            // The angle code uses y-with-the-x-sign plus 180 degrees.
            int liTargetAngle = UWHomingDartRules.GetTheta(liX, liY, liOwnerX, liOwnerY) & 0xffff;
            // With 16-bit angles, 0x10000 is a full turn, so 0x4000 is a quarter turn from the
            // owner direction to the tangent.
            int liTangentAngle = (liTargetAngle + 0x4000) & 0xffff;
            int liTangentDifference = Math.Abs((liTangentAngle >> 8) - (pORecord.HeadingByte & 0xff));
            if (liTangentDifference > 0x80)
            {
                liTangentDifference = 0xff - liTangentDifference;
            }

            // If the tangent lies more than a quarter turn from the current heading, the opposite
            // tangent is used, so the object keeps circling the way it already goes.
            if (liTangentDifference > 0x40)
            {
                liTangentAngle = (liTangentAngle + 0x8000) & 0xffff;
            }

            // This is the Manhattan distance in eighths of a tile.
            int liDistance = Math.Abs(liX - liOwnerX) + Math.Abs(liY - liOwnerY);
            int liDistanceDivisor = 2;
            // Inside the orbit, the target turns half round so the object steers away from the
            // owner.
            if (liDistance < OrbitDistance)
            {
                liTargetAngle = (liTargetAngle + 0x8000) & 0xffff;
            }
            else
            {
                liDistanceDivisor = 8;
            }

            // At distance 12, (8<<3)/8 gives 8. At distance 1, (3<<3)/2 gives 12.
            int liEffort = (Math.Abs(liDistance - OrbitDistance) << 3) / liDistanceDivisor;
            if (liEffort > 0x40)
            {
                liEffort = 0x40;
            }

            int liMergedHeading = UWHomingDartRules.MergeAngles(pORecord.HeadingByte & 0xff, liTangentAngle >> 8, 32);
            pORecord.HeadingByte = UWHomingDartRules.MergeAngles(liMergedHeading, liTargetAngle >> 8, liEffort);

            int liCurrentHeight = pORecord.VzField & 0x1f;
            // Height uses the low five bits of VzField. The requested level is the height
            // difference to the owner in eighths, offset by 16, and it is averaged with the
            // current level.
            int liRequestedHeight = ((liOwnerZ - pORecord.ZPos) + 15) / 8 + 16;
            int liMergedHeight = (liCurrentHeight + liRequestedHeight) / 2;
            // On one tick in four, the height is nudged toward the 15..17 band. Inside that band
            // the nudge is -1..+2.
            if ((pIWorld.Random() & 3) == 0)
            {
                if (liMergedHeight < 15)
                {
                    liMergedHeight++;
                }
                else if (liMergedHeight > 17)
                {
                    liMergedHeight--;
                }
                else
                {
                    liMergedHeight += (pIWorld.Random() & 3) - 1;
                }
            }

            pORecord.VzField = liMergedHeight & 0x1f;
            // Speed is raised to SpeedBase if it is lower; faster objects keep their speed.
            if (pORecord.SpeedByte < SpeedBase)
            {
                pORecord.SpeedByte = SpeedBase;
            }

            if (pORecord.Loner)
            {
                pORecord.Hp = 0;
            }
            else if ((pIWorld.Random() & 31) == 1 && pORecord.Hp > 0)
            {
                pORecord.Hp--;
            }
        }

        // Get_random_mobile_heading negates and adds 180 degrees only under the random
        // bit.  The +64 matches start_misc_object's rounding-to-64 heading bucket.
        public static int StartHeading(int piSwervedHeading, int piRandom)
        {
            // An odd random adds 0x7f before the 0x40 offset, and the sum wraps to a byte. For
            // example, 0x10 with an odd random gives 0xCF.
            return (piSwervedHeading + ((piRandom & 1) * 0x7f) + 0x40) & 0xff;
        }

        // If the floor is already 120, the sheet's POST increment leaves 121 and the
        // action code clamps the new object to 127.
        public static int StartZ(int piFloorZ)
        {
            // A floor of 102 gives 120 unchanged, 103 gives 121 and then 122, and any floor from
            // 108 up ends at 127.
            int liZ = piFloorZ + Rise;
            if (liZ > 120)
            {
                liZ++;
            }

            return Math.Min(liZ, 127);
        }
    }
}
