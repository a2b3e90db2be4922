/*
 * Computes an integer square root and a table-based angle on 16-bit values. Sqrt chooses one of
 * three Newton-iteration paths by input size, and each path runs five steps. Atan2 turns a sine
 * and cosine pair into an angle in 0..65535. It interpolates in one of two 129-entry tables
 * through fLookUp, picks the table by the sine's size, then mirrors the result for the signs.
 */
namespace UWDataImport.UWData {
    public static class UWVanillaMath {
        /// <summary>
        /// Largest sine magnitude still read from ArcSineTable; above it Atan2 uses ArcCosineTable,
        /// so the sine index never exceeds 23170 &gt;&gt; 8 = 90.
        /// </summary>
        public const int ArcSineLimit = 23170;

        public static readonly short[] ArcSineTable = {
            0, 81, 162, 244, 326, 407, 489, 570, 652, 733, 815, 897, 979, 1061, 1143, 1225, 1307,
            1389, 1471, 1554, 1636, 1719, 1801, 1884, 1967, 2050, 2133, 2216, 2300, 2383, 2467, 2551, 2635,
            2719, 2804, 2888, 2973, 3058, 3143, 3229, 3315, 3400, 3487, 3573, 3660, 3747, 3834, 3921, 4009,
            4097, 4185, 4274, 4363, 4452, 4542, 4632, 4723, 4813, 4905, 4996, 5088, 5181, 5274, 5367, 5461,
            5555, 5650, 5745, 5841, 5938, 6035, 6132, 6231, 6330, 6429, 6529, 6630, 6732, 6834, 6937, 7041,
            7146, 7252, 7358, 7466, 7574, 7684, 7795, 7906, 8019, 8133, 8248, 8365, 8483, 8602, 8723, 8845,
            8969, 9095, 9223, 9352, 9484, 9617, 9753, 9892, 10033, 10177, 10324, 10474, 10628, 10785, 10946, 11112,
            11283, 11460, 11642, 11831, 12028, 12233, 12449, 12676, 12918, 13177, 13459, 13769, 14121, 14537, 15079, 16384
        };
        public static readonly short[] ArcCosineTable = {
            16384, 16302, 16221, 16139, 16057, 15976, 15894, 15813, 15731, 15650, 15568, 15486, 15404, 15322, 15240, 15158,
            15076, 14994, 14912, 14829, 14747, 14664, 14582, 14499, 14416, 14333, 14250, 14167, 14083, 14000, 13916, 13832,
            13748, 13664, 13579, 13495, 13410, 13325, 13240, 13154, 13068, 12983, 12896, 12810, 12723, 12636, 12549, 12462,
            12374, 12286, 12198, 12109, 12020, 11931, 11841, 11751, 11660, 11570, 11478, 11387, 11295, 11202, 11109, 11016,
            10922, 10828, 10733, 10638, 10542, 10445, 10348, 10251, 10152, 10053, 9954, 9854, 9753, 9651, 9549, 9446,
            9342, 9237, 9131, 9025, 8917, 8809, 8699, 8588, 8477, 8364, 8250, 8135, 8018, 7900, 7781, 7660,
            7538, 7414, 7288, 7160, 7031, 6899, 6766, 6630, 6491, 6350, 6206, 6059, 5909, 5755, 5598, 5437,
            5271, 5100, 4923, 4741, 4552, 4355, 4150, 3934, 3707, 3465, 3206, 2924, 2614, 2262, 1846, 1304, 0
        };

        public static int Sqrt(int piValue) {
            if (piValue <= 0) {
                return 0;
            }
            uint uValue = (uint)piValue;
            if (uValue > 65535u) {
                // The seed depends on magnitude so that five Newton steps are enough; for
                // 1,000,000 the seed 1024 gives (1024 + 976) >> 1 = 1000, which then stays fixed.
                uint uGuess = ((uValue <= 16777215u) ? 1024u : ((uValue <= 1073741823u) ? 16384u : 65535u));
                for (int j = 0; j < 5; j++) {
                    uGuess = (uGuess + uValue / uGuess) >> 1;
                }
                return (int)uGuess & 0xFFFF;
            }
            int iLow = piValue & 0xFFFF;
            // Values below 256 start from 4 with 8-bit masking; for 100 the root goes 4, 14, 10
            // and stays at 10.
            if (iLow >> 8 == 0) {
                int iSmallRoot = 4;
                for (int k = 0; k < 5; k++) {
                    int iSmallQuotient = iLow / iSmallRoot & 0xFF;
                    iSmallRoot = ((iSmallRoot + iSmallQuotient) & 0xFF) >> 1;
                    if (iSmallRoot == 0) {
                        return 0;
                    }
                }
                return iSmallRoot;
            }
            // Larger values start from 64; 10000 goes 110, then 100.
            int iRoot = 64;
            for (int l = 0; l < 5; l++) {
                int iQuotient = iLow / iRoot & 0xFFFF;
                iRoot = ((iRoot + iQuotient) & 0xFFFF) >> 1;
                if (iRoot == 0) {
                    return 0;
                }
            }
            return iRoot;
        }

        public static int Atan2(int piSine, int piCosine) {
            // Both inputs are cut to 16 bits first, so only their low halves count.
            short sSine = (short)piSine;
            short sCosine = (short)piCosine;
            int iAngle;
            if (sSine <= ArcSineLimit && sSine >= -ArcSineLimit) {
                iAngle = fLookUp(ArcSineTable, (sSine < 0) ? (-sSine) : sSine);
                if (sSine < 0) {
                    iAngle = 0 - iAngle;
                }
                if (sCosine < 0) {
                    // A negative cosine reflects the angle across 32768, so sine 0 with a negative
                    // cosine gives 32768.
                    iAngle = 32768 - iAngle;
                }
            } else {
                // A cosine of -32768 gives magnitude 32768, which is index 128 with no fraction,
                // the last entry.
                iAngle = fLookUp(ArcCosineTable, (sCosine < 0) ? (-sCosine) : sCosine);
                if (sCosine < 0) {
                    iAngle = 32768 - iAngle;
                }
                if (sSine < 0) {
                    iAngle = 0 - iAngle;
                }
            }
            // Masking folds negated angles into 0..65535, so -100 becomes 65436.
            return iAngle & 0xFFFF;
        }

        private static int fLookUp(short[] psTable, int piMagnitude) {
            // The high byte picks the entry and the low byte interpolates toward the next one; 300
            // gives index 1 and fraction 44, so the result is 81 + (81 * 44 >> 8) = 94.
            int iIndex = piMagnitude >> 8;
            int iFraction = piMagnitude & 0xFF;
            int iBase = psTable[iIndex];
            if (iFraction == 0) {
                return iBase;
            }
            return (short)(((short)(psTable[iIndex + 1] - iBase) * iFraction >> 8) + iBase);
        }
    }
}
