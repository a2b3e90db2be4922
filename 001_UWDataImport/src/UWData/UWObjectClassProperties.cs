using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// OBJECTS.DAT, the tables of single object classes, each a run of fixed rows after a 2-byte
    /// header: melee weapons (ids 0-15, 8 bytes), ranged weapons (16-31, 3), armour and wearables
    /// (32-63, 4), creatures (64-127, 48), containers (128-143, 3), lights (144-159, 2) and food
    /// (176-191, 1). Both games lay them out alike; only a container's object mask is read
    /// differently by each game's inventory rules.
    /// </summary>
    public partial class UWObjectClassProperties
    {
        public const string FileName = "OBJECTS.DAT";

        public const int MeleeTableOffset = 0x02;
        public const int RangedTableOffset = MeleeTableOffset + 16 * MeleeWeapon.RecordSize;
        public const int RangedRecordSize = 3;
        public const int ArmourTableOffset = RangedTableOffset + 16 * RangedRecordSize;
        public const int ArmourRecordSize = 4;
        public const int FirstArmourId = 32;
        public const int CritterTableOffset = ArmourTableOffset + 32 * ArmourRecordSize;
        public const int ContainerTableOffset = CritterTableOffset + 64 * Critter.RecordSize;
        public const int ContainerRecordSize = 3;
        public const int LightTableOffset = ContainerTableOffset + 16 * ContainerRecordSize;
        public const int LightRecordSize = 2;
        public const int FoodTableOffset = LightTableOffset + 16 * LightRecordSize;

        /// <summary>The nutrition of what is no food: 255 in the food row.</summary>
        public const int NoNutrition = 255;

        /// <summary>A container's row: 0 capacity in tenths of a stone, 1-2 the mask of what it takes.</summary>
        public readonly struct Container
        {
            public readonly int CapacityTenthStones;

            /// <summary>
            /// The word the game's inventory rules test an object against; the first game reads
            /// its low byte as a class (0 runes, 1 ammunition, 2 scrolls, 3 food, 255 anything).
            /// </summary>
            public readonly int ObjectMask;

            public Container(byte[] pyData, int piAt)
            {
                CapacityTenthStones = pyData[piAt];
                ObjectMask = UWBinary.Read16(pyData, piAt + 1);
            }
        }

        /// <summary>An armour or wearable row: 0 protection, 1 durability, 3 the body part it is worn on.</summary>
        public readonly struct Wearable
        {
            public readonly int Protection;
            public readonly int Durability;
            public readonly int PaperdollSlot;

            public Wearable(byte[] pyData, int piAt)
            {
                Protection = pyData[piAt];
                Durability = pyData[piAt + 1];
                PaperdollSlot = pyData[piAt + 3];
            }
        }

        private readonly byte[] myFile;

        /// <summary>Reads OBJECTS.DAT from the data folder; a missing file leaves every table empty.</summary>
        public UWObjectClassProperties(string psDataPath)
            : this(fRead(psDataPath, FileName))
        {
        }

        public UWObjectClassProperties(byte[] pyFile)
        {
            myFile = pyFile ?? new byte[0];
        }

        public bool TryGetMeleeWeapon(int piObjectId, out MeleeWeapon pOWeapon)
        {
            int liAt = fRow(piObjectId, 0, 16, MeleeTableOffset, MeleeWeapon.RecordSize);
            pOWeapon = liAt < 0 ? default : new MeleeWeapon(myFile, liAt);
            return liAt >= 0;
        }

        public bool TryGetWearable(int piObjectId, out Wearable pOWearable)
        {
            int liAt = fRow(piObjectId, FirstArmourId, 32, ArmourTableOffset, ArmourRecordSize);
            pOWearable = liAt < 0 ? default : new Wearable(myFile, liAt);
            return liAt >= 0;
        }

        public bool TryGetCritter(int piObjectId, out Critter pOCritter)
        {
            int liAt = fRow(piObjectId, UWObjectIds.FirstCreature, 64, CritterTableOffset, Critter.RecordSize);
            pOCritter = liAt < 0 ? default : new Critter(myFile, liAt);
            return liAt >= 0;
        }

        public bool TryGetContainer(int piObjectId, out Container pOContainer)
        {
            int liAt = fRow(piObjectId, UWObjectIds.FirstContainer, 16, ContainerTableOffset, ContainerRecordSize);
            pOContainer = liAt < 0 ? default : new Container(myFile, liAt);
            return liAt >= 0;
        }

        /// <summary>
        /// A food's nutrition from its byte: 255 for none, a byte from 128 up a drink of negative
        /// strength; NoNutrition for an id without a row.
        /// </summary>
        public int GetFoodNutrition(int piObjectId)
        {
            int liAt = fRow(piObjectId, UWObjectIds.FirstFood, 16, FoodTableOffset, 1);
            int liByte = liAt < 0 ? NoNutrition : myFile[liAt];
            return liByte == NoNutrition || liByte < 128 ? liByte : liByte - 256;
        }

        // Where the id's row starts, or -1 when the id is not in the table or the file is too short for it.
        private int fRow(int piObjectId, int piFirstId, int piCount, int piTableOffset, int piRecordSize)
        {
            int liRow = piObjectId - piFirstId;
            int liAt = piTableOffset + liRow * piRecordSize;
            return liRow < 0 || liRow >= piCount || liAt + piRecordSize > myFile.Length ? -1 : liAt;
        }

        internal static byte[] fRead(string psDataPath, string psFileName)
        {
            string lsPath = string.IsNullOrEmpty(psDataPath) ? null : Path.Combine(psDataPath, psFileName);
            return lsPath != null && File.Exists(lsPath) ? File.ReadAllBytes(lsPath) : null;
        }
    }
}
