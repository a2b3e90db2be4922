using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// COMOBJ.DAT, the properties every object id has (both games share the form): a 2-byte
    /// header, then 11 bytes per id from 0 up.
    /// </summary>
    public class UWCommonObjectProperties
    {
        public const string FileName = "COMOBJ.DAT";
        public const int HeaderSize = 2;
        public const int RecordSize = 11;

        /// <summary>
        /// One id's record:
        ///  0 height;
        ///  1-2 word: bits 0-2 radius, bit 3 drawn as a 3D model, bits 4-15 mass in tenths of a stone;
        ///  3 flags: bit 0 solid, bit 1 switch, bit 2 used when thrown, bit 3 made with a quantity;
        ///  4-5 value;
        ///  6 bits 2-3 quality class;
        ///  7 bit 7 can have an owner;
        ///  8 damage resistances (0x80 undead);
        ///  9 render type in bits 0-1, kept whole;
        ///  10 bits 0-3 quality type, bit 4 has a look description.
        /// </summary>
        public readonly struct Entry
        {
            private readonly byte[] myRecord;

            public Entry(byte[] pyData, int piAt)
            {
                myRecord = new byte[RecordSize];
                System.Array.Copy(pyData, piAt, myRecord, 0, RecordSize);
            }

            private int fByte(int piIndex) => myRecord == null ? 0 : myRecord[piIndex];

            private int fWord(int piIndex) => UWBinary.Read16OrZero(myRecord, piIndex);

            public int Height => fByte(0);
            public int Radius => fWord(1) & 7;
            public bool Is3DModel => (fWord(1) & 8) != 0;
            public int MassTenthStones => fWord(1) >> 4;
            public bool IsSolid => (fByte(3) & 1) != 0;
            public bool IsSwitch => (fByte(3) & 2) != 0;
            public bool UsedWhenThrown => (fByte(3) & 4) != 0;
            public bool StartsWithQuantity => (fByte(3) & 8) != 0;
            public int Value => fWord(4);
            public int QualityClass => (fByte(6) >> 2) & 3;
            public bool CanHaveOwner => (fByte(7) & 0x80) != 0;
            public int Resistances => fByte(8);
            public int Byte9 => fByte(9);
            public int QualityType => fByte(10) & 0x0F;
            public bool HasLookDescription => (fByte(10) & 0x10) != 0;
        }

        private readonly byte[] myFile;

        /// <summary>Reads COMOBJ.DAT from the data folder; a missing file leaves the table empty.</summary>
        public UWCommonObjectProperties(string psDataPath)
            : this(fRead(psDataPath))
        {
        }

        public UWCommonObjectProperties(byte[] pyFile)
        {
            myFile = pyFile ?? new byte[0];
        }

        /// <summary>How many ids have a whole record.</summary>
        public int Count => myFile.Length < HeaderSize ? 0 : (myFile.Length - HeaderSize) / RecordSize;

        /// <summary>False for an id outside the table; the entry is then the empty one.</summary>
        public bool TryGet(int piObjectId, out Entry pOEntry)
        {
            if (piObjectId < 0 || piObjectId >= Count)
            {
                pOEntry = default;
                return false;
            }
            pOEntry = new Entry(myFile, HeaderSize + piObjectId * RecordSize);
            return true;
        }

        private static byte[] fRead(string psDataPath)
        {
            string lsPath = string.IsNullOrEmpty(psDataPath) ? null : Path.Combine(psDataPath, FileName);
            return lsPath != null && File.Exists(lsPath) ? File.ReadAllBytes(lsPath) : null;
        }
    }

    /// <summary>The common-properties lookup as callers write it with ref rather than out.</summary>
    public static class UWObjectTableLookups
    {
        public static bool TryGet(this UWCommonObjectProperties pOTable, int piObjectId, ref UWCommonObjectProperties.Entry pOEntry)
        {
            return pOTable.TryGet(piObjectId, out pOEntry);
        }
    }
}
