using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// UW2 fiery explosion: scatters a shower of flames around the blast. Explosion
    /// ticks are quarter seconds.
    /// </summary>
    public static class UWExplosionRules
    {
        public const int ExplosionObjectId = 450;    // Exploss
        public const int FlameCountRange = 3;
        public const int FlameCountBase = 3;
        public const int FlameZDrop = 8;             // flames rise around the record's Z
        public const int FlameZSpread = 16;
        public const int ExplosionLengthTicks = 4;
        public const int FlameStartRange = 3;
        public const int FlameLengthBase = 2;
        public const int FlameLengthRange = 3;
        public const int FineOffsetRange = 5;
        public const int FineOffsetBase = 2;

        /// <summary>Seconds one explosion of the given length occupies.</summary>
        public static float LengthToSeconds(int piLengthTicks) { return (piLengthTicks + 1) / 4f; }

        /// <summary>
        /// Scatters three to five flames around the fine position, each with a random
        /// start frame and length.
        /// </summary>
        public static List<Flame> ScatterFlames(int piExplosionId, int piFineX, int piFineY, int piZPos)
        {
            List<Flame> aoFlames = new List<Flame>();
            // Three to five flames, matching the count in the summary.
            int iFlames = (UWRandom.Next(FlameCountRange) + FlameCountBase);
            for (int i = 0; i < iFlames; i++)
            {
                Flame oFlame;
                // Each flame takes one of the two IDs just above the explosion ID.
                oFlame.ObjectId = piExplosionId + UWRandom.Next(2) + 1;      // Flam_1/Flam_2
                oFlame.FineX = fScatterFine(piFineX);
                oFlame.FineY = fScatterFine(piFineY);
                // Z lands between the record's Z - 8 and Z + 7.
                oFlame.ZPos = piZPos - FlameZDrop + UWRandom.Next(FlameZSpread);
                oFlame.StartFrame = UWRandom.Next(FlameStartRange);
                // A later start shortens the flame. Start 0 gives 2..4 ticks, and start 2 gives
                // 0..2.
                oFlame.LengthTicks = FlameLengthBase - oFlame.StartFrame + UWRandom.Next(FlameLengthRange);
                aoFlames.Add(oFlame);
            }
            return aoFlames;
        }

        private static int fScatterFine(int piFine)
        {
            int iOffset;
            do
            {
                // The offset is -2..2 and is redrawn until the fine position stays within 0..7.
                // For piFine in 0..7, offset 0 always fits, so the loop ends.
                iOffset = UWRandom.Next(FineOffsetRange) - FineOffsetBase;
            } while (piFine + iOffset < 0 || piFine + iOffset > 7);
            return piFine + iOffset;
        }

        public struct Flame { public int FineX; public int FineY; public int ZPos; public int ObjectId; public int StartFrame; public int LengthTicks; }
    }
}
