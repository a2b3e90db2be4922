namespace UWDataImport.UWData
{
    /// <summary>
    /// The run-length packing of 4-bit pictures and critter frames. The stream is read in units
    /// of 4 or 5 bits, most significant bit first, and alternates repeat records (one value
    /// written count times) with run records (count values copied). A count is one unit; a zero
    /// unit is followed by two more, and a zero from those by three more. A repeat count of 1
    /// means a run record follows at once; a count of 2 brings a number of repeat records in a
    /// row.
    /// </summary>
    public static class UWRleDecoder
    {
        /// <summary>
        /// Unpacks piPixels values from pyData at piOffset. A stream that ends early leaves the
        /// rest of the pixels at 0.
        /// </summary>
        public static byte[] Decode(byte[] pyData, int piOffset, int piBits, int piPixels)
        {
            byte[] lyPixels = new byte[System.Math.Max(0, piPixels)];
            Reader lOReader = new Reader(pyData, piOffset, piBits);
            int liOut = 0;
            bool lbRepeat = true;
            while (liOut < lyPixels.Length && !lOReader.Ended)
            {
                int liCount = lOReader.Count();
                if (lbRepeat)
                {
                    if (liCount == 2)
                    {
                        int liRecords = lOReader.Count();
                        for (int liRecord = 0; liRecord < liRecords && !lOReader.Ended; liRecord++)
                        {
                            int liTimes = lOReader.Count();
                            liOut = fRepeat(lyPixels, liOut, liTimes, (byte)lOReader.Next());
                        }
                    }
                    else if (liCount != 1)
                    {
                        liOut = fRepeat(lyPixels, liOut, liCount, (byte)lOReader.Next());
                    }
                }
                else
                {
                    for (int liAt = 0; liAt < liCount && liOut < lyPixels.Length && !lOReader.Ended; liAt++)
                    {
                        lyPixels[liOut++] = (byte)lOReader.Next();
                    }
                }
                lbRepeat = !lbRepeat;
            }
            return lyPixels;
        }

        private static int fRepeat(byte[] pyPixels, int piOut, int piTimes, byte pyValue)
        {
            for (int liAt = 0; liAt < piTimes && piOut < pyPixels.Length; liAt++)
            {
                pyPixels[piOut++] = pyValue;
            }
            return piOut;
        }

        /// <summary>The stream unit by unit.</summary>
        private sealed class Reader
        {
            private readonly byte[] myData;
            private readonly int miBits;
            private long mlBit;

            public Reader(byte[] pyData, int piOffset, int piBits)
            {
                myData = pyData ?? new byte[0];
                miBits = piBits;
                mlBit = (long)piOffset * 8;
            }

            public bool Ended => mlBit + miBits > (long)myData.Length * 8;

            public int Next()
            {
                if (Ended)
                {
                    mlBit += miBits;
                    return 0;
                }
                int liValue = 0;
                for (int liBit = 0; liBit < miBits; liBit++, mlBit++)
                {
                    int liByte = myData[mlBit >> 3];
                    liValue = (liValue << 1) | ((liByte >> (7 - (int)(mlBit & 7))) & 1);
                }
                return liValue;
            }

            // Counts are built four bits a unit, whatever the unit's size.
            public int Count()
            {
                int liCount = Next();
                if (liCount != 0) return liCount;
                liCount = (Next() << 4) | Next();
                if (liCount != 0) return liCount;
                return (((Next() << 4) | Next()) << 4) | Next();
            }
        }
    }
}
