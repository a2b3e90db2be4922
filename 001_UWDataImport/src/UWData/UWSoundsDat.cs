using System.Collections.Generic;
using System.Text;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Reader for Underworld's sound-effect table: the ordered list of patch / note / volume / length entries
    /// (UW2 adds a digital-flag byte and a two-byte priority).
    /// </summary>
    /// <remarks>
    /// <para>The first byte is the entry count; entry i starts at offset 1 + i*size.</para>
    /// </remarks>
    public sealed class UWSoundsDat
    {
        public readonly List<Effect> Effects = new List<Effect>();

        public UWSoundsDat(byte[] pyFile, UWGame peGame)
        {
            if(pyFile == null || pyFile.Length < 1)
                return;

            int liSize = EntrySize(peGame);
            int liCount = pyFile[0];
            // The loop stops at the stated count or at the first entry that would run past the
            // end. A short file gives fewer effects and throws nothing. For example, a UW1 file of
            // 11 bytes holds entries at 1..5 and 6..10, because a third entry would need 16 bytes.
            for(int i = 0; i < liCount && 1 + (i + 1) * liSize <= pyFile.Length; ++i)
            {
                int liOffset = 1 + i * liSize;
                Effect lOEffect = new Effect();
                lOEffect.Patch = pyFile[liOffset];
                lOEffect.Note = pyFile[liOffset + 1];
                lOEffect.Volume = pyFile[liOffset + 2];
                // Length is stored high byte first. For example, bytes 0x01 and 0x2C give 300.
                lOEffect.Length = (pyFile[liOffset + 3] << 8) | pyFile[liOffset + 4];
                lOEffect.Digital = peGame == UWGame.Uw1 ? 0 : pyFile[liOffset + 5];
                // The high byte is scaled by 200, not 256, which matches PriorityHighFactor. For
                // example, bytes 10 and 2 give 410.
                lOEffect.Priority = peGame == UWGame.Uw1 ? 0 : pyFile[liOffset + 6] + pyFile[liOffset + 7] * 200;
                Effects.Add(lOEffect);
            }
        }

        /// <summary> VOC resource named for a UW2 effect: below <see cref="FirstUwVocEffect"/> "SP" plus two digits,
        /// from it on "UW" plus the two-digit distance from it. </summary>
        public static string Uw2VocName(int piEffect)
        {
            // For example, effect 7 gives "SP07" and effect 105 gives "UW05".
            return piEffect < FirstUwVocEffect ? "SP" + piEffect.ToString("00") : "UW" + (piEffect - FirstUwVocEffect).ToString("00");
        }

        /// <summary> Theme track resource: <see cref="MusicPrefix"/> plus two digits, the theme divided by eight and the
        /// theme modulo eight. </summary>
        public static string MusicName(UWGame peGame, int piTheme, bool pbRoland)
        {
            // Each digit is '0' plus its value, so theme 11 gives "13". Themes from 80 up make the
            // first character land past '9'.
            string lsDigits = new StringBuilder().Append((char) (48 + (piTheme >> 3))).Append((char) (48 + (piTheme & 7))).ToString();
            return MusicPrefix(peGame, pbRoland) + lsDigits;
        }

        public static string MusicPrefix(UWGame peGame, bool pbRoland)
        {
            if(peGame == UWGame.Uw1)
                return pbRoland ? "UW" : "AW";
            return pbRoland ? "UWR" : "UWA";
        }

        public struct Effect
        {
            public int Patch;
            public int Note;
            public int Volume;
            public int Length;
            public int Digital;
            public int Priority;
        }

        public const int Uw1EntrySize = 5;
        public const int Uw2EntrySize = 8;

        public static int EntrySize(UWGame peGame) { return peGame == UWGame.Uw1 ? Uw1EntrySize : Uw2EntrySize; }

        /// <summary> A UW2 priority is its low byte plus its high byte times this factor; UW1 entries carry none. </summary>
        public const int PriorityHighFactor = 200;

        /// <summary> UW2 effects at or above this number are named "UW.." instead of "SP..". </summary>
        public const int FirstUwVocEffect = 100;

        public const int AliasOfFirst = 90;
        public const int AliasOfSecond = 91;
    }
}
