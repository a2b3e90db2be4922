using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// CMB.DAT, the pairs of objects that combine into a third: records of three words (first,
    /// second, result), each id in bits 0-8 and bit 15 set when that object is used up; a zero
    /// record ends the list.
    /// </summary>
    public class UWObjectCombining
    {
        public const string FileName = "CMB.DAT";
        public const int RecordSize = 6;
        public const int UsedUpBit = 0x8000;

        public readonly struct Combination
        {
            public readonly int First;
            public readonly int Second;
            public readonly int Result;
            public readonly bool FirstUsedUp;
            public readonly bool SecondUsedUp;

            public Combination(int piFirstWord, int piSecondWord, int piResultWord)
            {
                First = piFirstWord & UWObjectRecordCodec.IdMask;
                Second = piSecondWord & UWObjectRecordCodec.IdMask;
                Result = piResultWord & UWObjectRecordCodec.IdMask;
                FirstUsedUp = (piFirstWord & UsedUpBit) != 0;
                SecondUsedUp = (piSecondWord & UsedUpBit) != 0;
            }
        }

        public UWObjectCombining(string psDataPath)
        {
            byte[] lyFile = UWObjectClassProperties.fRead(psDataPath, FileName) ?? new byte[0];
            for (int liAt = 0; liAt + RecordSize <= lyFile.Length; liAt += RecordSize)
            {
                int liFirst = UWBinary.Read16(lyFile, liAt);
                int liSecond = UWBinary.Read16(lyFile, liAt + 2);
                int liResult = UWBinary.Read16(lyFile, liAt + 4);
                if (liFirst == 0 && liSecond == 0 && liResult == 0)
                {
                    break;
                }
                Combinations.Add(new Combination(liFirst, liSecond, liResult));
            }
        }

        public List<Combination> Combinations { get; } = new List<Combination>();
    }
}
