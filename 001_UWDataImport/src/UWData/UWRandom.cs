namespace UWDataImport.UWData {
    // The session's presentation random source.
    public static class UWPresentationRandom {
        public static int Next(int piMaxExclusive) { return UWGameSession.Current.PresentationRandom.Next(piMaxExclusive); }
        public static int Next(int piMin, int piMaxExclusive) { return UWGameSession.Current.PresentationRandom.Next(piMin, piMaxExclusive); }
    }

    // The game's shared random source, delegating to the active session.
    public static class UWRandom {
        public static IUWRandom Source { get { return UWGameSession.Current.Random.Active; } }
        public static void Use(IUWRandom pISource) { UWGameSession.Current.Random.Use(pISource); }
        public static void UseSeed(int piSeed) { UWGameSession.Current.Random.Reseed(piSeed); }
        public static int Next(int piMaxExclusive) { return UWGameSession.Current.Random.Next(piMaxExclusive); }
        public static int Next(int piMin, int piMaxExclusive) { return UWGameSession.Current.Random.Next(piMin, piMaxExclusive); }
        public static double NextDouble() { return UWGameSession.Current.Random.NextDouble(); }

        // piCount plus one scaled draw per die.
        public static int RollDice(int piCount, int piRange) {
            // Each die adds a draw in 0..piRange-1 on top of the count, so RollDice(2, 6) gives
            // 2..12.
            int liRoll = piCount;
            // A range of zero or below returns just the count.
            if (piRange <= 0) return liRoll;
            for (int liDie = 0; liDie < piCount; liDie++) {
                // The long keeps the product from overflowing int for large ranges.
                liRoll += (int)((long)Next(32768) * piRange / 32768);
            }

            return liRoll;
        }
    }

    // The original generator: a linear congruential sequence returning 15 bits per draw.
    public sealed class UWOriginalRandom {
        public const int Range = 32768;

        private uint muSeed;

        /// <summary>
        /// Only the low 16 bits of the seed are kept, so 65537 seeds the same as 1.
        /// </summary>
        public UWOriginalRandom(int piSeed) { muSeed = (ushort)piSeed; }

        // adopts a saved sequence position verbatim
        public static UWOriginalRandom FromState(uint puState) { return new UWOriginalRandom(0) { muSeed = puState }; }
        public uint State { get { return muSeed; } }

        public int Next() {
            // The uint arithmetic wraps modulo 2^32. The result is bits 16..30 of the new state.
            muSeed = muSeed * 22695477u + 1;
            return (int)(muSeed >> 16) & 0x7FFF;
        }

        // A value varied by a random percent between piLower and piUpper, in 16-bit arithmetic.
        public int Noise(int piValue, int piLower, int piUpper) {
            // With bounds -10 and 10, a draw of 16384 gives -10 + 20 * 16384 / 32768 = 0 percent.
            int liPercent = (short)(piLower + ((long)Next() * (piUpper - piLower)) / Range);
            // For a value of 200 at 10 percent, the result is 220. A product beyond 32767 wraps
            // through the short cast.
            return (short)(piValue + ((short)(piValue * liPercent) / 100));
        }
    }
}
