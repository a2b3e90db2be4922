using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What happens when a book is read.
    ///
    /// A book whose id runs from 304 to 314 can be read. Its text number is the quantity & 511.
    /// A book flagged for a cutscene plays the cutscene at 256 plus that number. A number of 256 or
    /// more is shown alone under Look and gives nothing under Use. Any lower number shows its
    /// header and text, and text 6 also sets a quest. An enchanted book casts its spell instead.
    /// </summary>
    public static class UWReadRulesUw2
    {
        public enum ReadEnum
        {
            Nothing,
            Cutscene,
            HeaderAndText,
            TextAlone,  // read under Look
            Spell,      // reading an enchanted book casts its spell instead
        }

        public struct Reading
        {
            public ReadEnum Kind;
            public int Text;     // the book's text number
            public int Cutscene; // when Kind is Cutscene
            public bool SetsQuest;
        }

        public const int FirstReadable = 304;
        public const int LastReadable = 314;

        public const int BitOfAMap = 313;
        public const int Map = 314;

        // The one text that also sets a quest.
        public const int QuestText = 6;
        public const int QuestOfText = 106;

        public const int HeaderlessText = 256;
        public const int FirstBookCutscene = 256;

        public const int WatchString = 39;
        public const int FullStopString = 96;

        public const int CrystalString = 352;
        public const int Pocketwatch = 175;
        public const int StorageCrystal = 161;

        public const int TicksPerMinute = 15360;
        /// <summary>
        /// Sixty minutes of ticks: 60 × 15360 = 921600.
        /// </summary>
        public const int TicksPerHour = 921600;

        public static bool IsReadable(int piId)
        {
            return piId >= FirstReadable && piId <= LastReadable;
        }

        public static int TextNumber(UWObject pOBook)
        {
            // Keeps the low nine bits, 0 to 511, so a quantity of 600 gives text 88.
            return pOBook != null ? pOBook.Quantity & 511 : 0;
        }

        public static bool PlaysCutscene(UWObject pOBook)
        {
            // Bit value 2 of the flags marks a book that plays a cutscene.
            return pOBook != null && (pOBook.Flags & 2) != 0;
        }

        public static Reading Use(UWObject pOBook, bool pbCarried)
        {
            // Use reads only a carried book with id 304 to 314, so both maps are included.
            if (pOBook == null || !pbCarried || !IsReadable(pOBook.ID))
            {
                return new Reading { Kind = ReadEnum.Nothing };
            }

            // An enchanted book casts its spell, and returns.
            if (pOBook.IsEnchanted)
            {
                return new Reading { Kind = ReadEnum.Spell };
            }

            return fRead(pOBook, false);
        }

        public static Reading Look(UWObject pOBook)
        {
            // Look covers ids 304 to 312 only, so the map shows nothing here.
            if (pOBook == null || pOBook.ID < FirstReadable || pOBook.ID >= 314)
            {
                return new Reading { Kind = ReadEnum.Nothing };
            }

            // The bit of a map and an enchanted book both show nothing under Look.
            if (pOBook.ID == BitOfAMap || pOBook.IsEnchanted)
            {
                return new Reading { Kind = ReadEnum.Nothing };
            }

            return fRead(pOBook, true);
        }

        private static Reading fRead(UWObject pOBook, bool pbLook)
        {
            int number = TextNumber(pOBook);

            // The cutscene flag is tested first, so it wins over any text number; text 3 plays
            // cutscene 259.
            if (PlaysCutscene(pOBook))
            {
                return new Reading { Kind = ReadEnum.Cutscene, Text = number, Cutscene = FirstBookCutscene + number };
            }

            // Texts 256 to 511 have no header.
            if (number >= HeaderlessText)
            {
                return new Reading { Kind = pbLook ? ReadEnum.TextAlone : ReadEnum.Nothing, Text = number };
            }

            return new Reading { Kind = ReadEnum.HeaderAndText, Text = number, SetsQuest = number == QuestText };
        }

        // The watch's time as hour and minute, on a twelve-hour face.
        public static string WatchTime(int piGameClock)
        {
            // The uint cast keeps a negative clock from giving a negative hour or minute. A clock
            // of 1,000,000 gives hour 1 and minute 65 % 60 = 5, shown as "1:05".
            int hour = (int)((uint)piGameClock / TicksPerHour % 12);
            int minute = (int)((uint)piGameClock / TicksPerMinute % 60);

            // Midnight and noon both show as 12.
            if (hour == 0)
            {
                hour = 12;
            }

            // the minute is padded to two places
            return hour + ":" + (minute / 10) + (minute % 10);
        }

        // A crystal's signature, made out as a letter, a digit, a letter and a digit.
        public static string CrystalSignature(int piQuality)
        {
            char[] chars = new char[4];
            // Quality 3 starts at 140 and steps by 33, so 140, 173, 206 and 239 give "K3Y9".
            int value = (73 - piQuality) * 2;

            for (int index = 0; index < 4; index++)
            {
                // Even places take a letter from A to Z, odd places a digit.
                chars[index] = (index & 1) == 0
                    ? (char)(65 + fMod(value, 26))
                    : (char)(48 + fMod(value, 10));
                value += piQuality + 30;
            }

            return new string(chars);
        }

        // A remainder that is never negative.
        private static int fMod(int piValue, int piBy)
        {
            // C# % keeps the dividend's sign, and a quality above 73 makes the value negative; -14
            // % 26 is -14, lifted to 12.
            int remainder = piValue % piBy;
            return remainder < 0 ? remainder + piBy : remainder;
        }
    }
}
