namespace UWDataImport.UWData
{
    /// <summary>
    /// The ranged rows of OBJECTS.DAT (ids 16-31, 3 bytes each): 0 the damage a missile does,
    /// 1 the ranged type (for a launcher the ammunition's offset from id 16, 192 for a missile
    /// that is fired by nothing), 2 the speed it flies at.
    /// </summary>
    public class UWObjectProperties
    {
        public const int FirstRangedId = 16;
        public const int RangedCount = 16;

        private readonly byte[] myFile;

        public UWObjectProperties(string psDataPath)
            : this(UWObjectClassProperties.fRead(psDataPath, UWObjectClassProperties.FileName))
        {
        }

        public UWObjectProperties(byte[] pyFile)
        {
            myFile = pyFile ?? new byte[0];
        }

        public int GetRangedDamage(int piObjectId)
        {
            return fByte(piObjectId, 0);
        }

        public int GetRangedType(int piObjectId)
        {
            return fByte(piObjectId, 1);
        }

        public int GetRangedSpeed(int piObjectId)
        {
            return fByte(piObjectId, 2);
        }

        // A byte of the id's row; 0 for an id with no ranged row.
        private int fByte(int piObjectId, int piField)
        {
            int liRow = piObjectId - FirstRangedId;
            int liAt = UWObjectClassProperties.RangedTableOffset + liRow * UWObjectClassProperties.RangedRecordSize + piField;
            return liRow < 0 || liRow >= RangedCount || liAt >= myFile.Length ? 0 : myFile[liAt];
        }
    }
}
