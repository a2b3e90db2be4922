using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One cutscene animation file (CUTS/CSnnn.Nnn, both numbers in octal): a large-page file of
    /// frame records. The 128-byte header ("LPF ", the page count, the record count, "ANIM",
    /// the size, whether the last record is a delta back to the first frame, the frame count and
    /// rate) is followed by 16 colour cycles of 8 bytes, 256 palette entries of blue, green, red
    /// and a pad byte, and a table of 256 page descriptors (first record, record count, bytes);
    /// the pages follow, 64 KiB each, every page starting with its descriptor, a word, and the
    /// sizes of its records. A record is a 4-byte header (a second byte other than 0 brings a
    /// word of extra bytes to pass over) and run-skip-dump delta data over the frame before.
    /// </summary>
    public sealed class UWCutscene
    {
        public const int HeaderSize = 128;
        public const int CycleCount = 16;
        public const int CycleSize = 8;
        public const int PaletteOffset = 256;
        public const int PageTableOffset = 1280;
        public const int PageTableEntries = 256;
        public const int PageDescriptorSize = 6;
        public const int PagesOffset = PageTableOffset + PageTableEntries * PageDescriptorSize;
        public const int PageSize = 0x10000;

        /// <summary>A palette range that turns while the cutscene plays, Rate times every 910 ticks.</summary>
        public struct ColourCycle
        {
            public int Rate;
            public int First;
            public int Last;
        }

        private readonly byte[] myData;
        private readonly Page[] maPages;
        private byte[] myFrame;
        private int miFrame = -1;

        private struct Page
        {
            public int FirstRecord;
            public int Records;
            public int Bytes;
        }

        public UWCutscene(string psPath) : this(File.ReadAllBytes(psPath))
        {
        }

        /// <summary>The file's bytes; a file that is no large-page animation throws InvalidDataException.</summary>
        public UWCutscene(byte[] pyData)
        {
            myData = pyData;
            if (pyData == null || pyData.Length < PagesOffset || pyData[0] != 'L' || pyData[1] != 'P' || pyData[2] != 'F')
            {
                throw new InvalidDataException("no large-page animation");
            }
            PageCount = Math.Min(UWBinary.Read16(pyData, 6), PageTableEntries);
            RecordCount = (int)UWBinary.Read32(pyData, 8);
            Width = UWBinary.Read16(pyData, 20);
            Height = UWBinary.Read16(pyData, 22);
            HasLastDelta = pyData[26] != 0;
            FrameCount = (int)UWBinary.Read32(pyData, 64);
            FrameRate = UWBinary.Read16(pyData, 68);

            List<ColourCycle> lOCycles = new List<ColourCycle>();
            for (int liCycle = 0; liCycle < CycleCount; liCycle++)
            {
                int liAt = HeaderSize + liCycle * CycleSize;
                int liRate = UWBinary.Read16(pyData, liAt + 2);
                int liFirst = pyData[liAt + 6];
                int liLast = pyData[liAt + 7];
                // A cycle with no rate or an empty range never turns.
                if (liRate != 0 && liLast > liFirst) lOCycles.Add(new ColourCycle { Rate = liRate, First = liFirst, Last = liLast });
            }
            Cycles = lOCycles.ToArray();

            PaletteRgb = new byte[768];
            for (int liIndex = 0; liIndex < 256; liIndex++)
            {
                int liAt = PaletteOffset + liIndex * 4;
                PaletteRgb[liIndex * 3] = pyData[liAt + 2];
                PaletteRgb[liIndex * 3 + 1] = pyData[liAt + 1];
                PaletteRgb[liIndex * 3 + 2] = pyData[liAt];
            }

            maPages = new Page[PageCount];
            for (int liPage = 0; liPage < PageCount; liPage++)
            {
                int liAt = PageTableOffset + liPage * PageDescriptorSize;
                maPages[liPage] = new Page
                {
                    FirstRecord = UWBinary.Read16(pyData, liAt),
                    Records = UWBinary.Read16(pyData, liAt + 2),
                    Bytes = UWBinary.Read16(pyData, liAt + 4),
                };
            }
        }

        /// <summary>The file name of a cutscene's file: 259, file 1 is CS403.N01.</summary>
        public static string FileName(int piCutscene, int piFile)
        {
            return "CS" + Convert.ToString(piCutscene, 8).PadLeft(3, '0') + ".N" + Convert.ToString(piFile, 8).PadLeft(2, '0');
        }

        public int Width { get; }
        public int Height { get; }
        public int PageCount { get; }
        public int RecordCount { get; }
        public int FrameCount { get; }
        /// <summary>Frames a second.</summary>
        public int FrameRate { get; }
        /// <summary>Whether the last record takes the last frame back to the first.</summary>
        public bool HasLastDelta { get; }
        /// <summary>The palette as 8-bit red, green and blue.</summary>
        public byte[] PaletteRgb { get; }
        public ColourCycle[] Cycles { get; }

        public int PageFirstRecord(int piPage) => maPages[piPage].FirstRecord;

        public int PageRecords(int piPage) => maPages[piPage].Records;

        /// <summary>A record's bytes, header included; 0 for a record no page holds.</summary>
        public int RecordSize(int piRecord)
        {
            return fFind(piRecord, out int liPage, out int liSlot) ? fSizeOf(liPage, liSlot) : 0;
        }

        /// <summary>
        /// Lays a record's changes over whatever was drawn before, each through pPut(x, y, index);
        /// rows from piRows on are left out. False for a record no page holds, or one too short
        /// to carry a picture.
        /// </summary>
        public bool DrawRecord(int piRecord, int piRows, Action<int, int, byte> pPut)
        {
            if (!fFind(piRecord, out int liPage, out int liSlot)) return false;
            int liSize = fSizeOf(liPage, liSlot);
            if (liSize <= 4) return false;
            int liAt = fRecordStart(liPage, liSlot);
            if (liAt + 4 > myData.Length) return false;
            int liEnd = Math.Min(myData.Length, liAt + liSize);
            // The header's second byte announces extra bytes, counted by the word after it, padded to even.
            if (myData[liAt + 1] != 0)
            {
                int liExtra = UWBinary.Read16(myData, liAt + 2);
                liAt += liExtra + (liExtra & 1);
            }
            liAt += 4;
            int liLimit = Width * Math.Min(Height, Math.Max(0, piRows));
            RunSkipDump(myData, liAt, liEnd, (piPixel, pyIndex) =>
            {
                if (piPixel < liLimit) pPut(piPixel % Width, piPixel / Width, pyIndex);
            });
            return true;
        }

        /// <summary>
        /// The frame as palette indices, top row first. Frames are built from the first on, so
        /// going back starts again from the first.
        /// </summary>
        public byte[] GetFrame(int piFrame)
        {
            if (myFrame == null || piFrame < miFrame)
            {
                myFrame = new byte[Width * Height];
                miFrame = -1;
            }
            while (miFrame < piFrame)
            {
                miFrame++;
                DrawRecord(miFrame, Height, (piX, piY, pyIndex) => myFrame[piY * Width + piX] = pyIndex);
            }
            return (byte[])myFrame.Clone();
        }

        /// <summary>
        /// The rectangle a file's first frame paints (its pixels other than index 0); all zero for
        /// a frame that paints nothing.
        /// </summary>
        public static void MeasurePaintedBlock(string psPath, out int piX, out int piY, out int piWidth, out int piHeight)
        {
            UWCutscene lOFile = new UWCutscene(psPath);
            byte[] lyFrame = lOFile.GetFrame(0);
            int liLeft = int.MaxValue, liTop = int.MaxValue, liRight = -1, liBottom = -1;
            for (int liY = 0; liY < lOFile.Height; liY++)
            {
                for (int liX = 0; liX < lOFile.Width; liX++)
                {
                    if (lyFrame[liY * lOFile.Width + liX] == 0) continue;
                    liLeft = Math.Min(liLeft, liX);
                    liTop = Math.Min(liTop, liY);
                    liRight = Math.Max(liRight, liX);
                    liBottom = Math.Max(liBottom, liY);
                }
            }
            bool lbPainted = liRight >= 0;
            piX = lbPainted ? liLeft : 0;
            piY = lbPainted ? liTop : 0;
            piWidth = lbPainted ? liRight - liLeft + 1 : 0;
            piHeight = lbPainted ? liBottom - liTop + 1 : 0;
        }

        /// <summary>
        /// Run-skip-dump: a byte n above 0 copies n bytes; 0 then a count and a byte repeats the
        /// byte; 0x80 + n (n above 0) skips n pixels; 0x80 then a word w ends the record at 0,
        /// skips w below 0x8000, and past it copies (w - 0x8000) bytes or, from 0xC000, repeats
        /// the next byte (w - 0xC000) times. pPut takes the pixel's place in the frame.
        /// </summary>
        public static void RunSkipDump(byte[] pyData, int piAt, int piEnd, Action<int, byte> pPut)
        {
            int liAt = piAt;
            int liPixel = 0;
            while (liAt < piEnd)
            {
                int liOp = pyData[liAt++];
                if (liOp > 0 && liOp < 0x80)
                {
                    for (int liN = 0; liN < liOp && liAt < piEnd; liN++) pPut(liPixel++, pyData[liAt++]);
                }
                else if (liOp == 0)
                {
                    if (liAt + 2 > piEnd) return;
                    int liCount = pyData[liAt];
                    byte lyValue = pyData[liAt + 1];
                    liAt += 2;
                    for (int liN = 0; liN < liCount; liN++) pPut(liPixel++, lyValue);
                }
                else if (liOp > 0x80)
                {
                    liPixel += liOp - 0x80;
                }
                else
                {
                    if (liAt + 2 > piEnd) return;
                    int liWord = UWBinary.Read16(pyData, liAt);
                    liAt += 2;
                    if (liWord == 0) return;
                    if (liWord < 0x8000) liPixel += liWord;
                    else if (liWord >= 0xC000)
                    {
                        if (liAt >= piEnd) return;
                        byte lyValue = pyData[liAt++];
                        for (int liN = 0; liN < liWord - 0xC000; liN++) pPut(liPixel++, lyValue);
                    }
                    else
                    {
                        for (int liN = 0; liN < liWord - 0x8000 && liAt < piEnd; liN++) pPut(liPixel++, pyData[liAt++]);
                    }
                }
            }
        }

        private bool fFind(int piRecord, out int piPage, out int piSlot)
        {
            for (piPage = 0; piPage < maPages.Length; piPage++)
            {
                piSlot = piRecord - maPages[piPage].FirstRecord;
                if (piSlot >= 0 && piSlot < maPages[piPage].Records) return true;
            }
            piSlot = -1;
            return false;
        }

        // A page: its descriptor (6 bytes), a word, then a word per record's size.
        private int fPageStart(int piPage) => PagesOffset + piPage * PageSize;

        private int fSizeOf(int piPage, int piSlot)
        {
            int liAt = fPageStart(piPage) + 8 + piSlot * 2;
            return liAt + 2 <= myData.Length ? UWBinary.Read16(myData, liAt) : 0;
        }

        private int fRecordStart(int piPage, int piSlot)
        {
            int liAt = fPageStart(piPage) + 8 + maPages[piPage].Records * 2;
            for (int liSlot = 0; liSlot < piSlot; liSlot++) liAt += fSizeOf(piPage, liSlot);
            return liAt;
        }
    }
}
