// A stand-in for the game's data: sounds, music, the opening's and the final death's cutscenes and the second game's disc image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UWDataImport.Audio;
using UWDataImport.UWData;

namespace GameData
{
    /// <summary>
    /// SOUND/ (the effect table, one timbre for the music device, a four-note tune for every
    /// theme, and for the second game a short sampled sound), CUTS/ (the opening and the final
    /// death: each a control file and a four-frame animation) and the second game's disc image
    /// holding its executable, by which the game knows the second game is installed.
    /// </summary>
    public static class StandInSound
    {
        // The title (played at each start), the introduction's two parts (before a new game) and
        // the final death, alike.
        public const int CutsceneNumber = 9;
        public const int IntroductionNumber = 0;
        public const int IntroductionSecondNumber = 1;
        public const int FinalDeathNumber = UWCharacter.FinalDeathCutscene;
        public static readonly int[] Cutscenes = { CutsceneNumber, IntroductionNumber, IntroductionSecondNumber, FinalDeathNumber };
        public const int EffectCount = 8;
        private const int DiscSector = 2048;

        public static void WriteSound(string psGame, UWGame peGame)
        {
            string lsSound = Path.Combine(psGame, UWSound.FolderName);
            Directory.CreateDirectory(lsSound);

            // Eight effects, each a short note on the one timbre; the second game's first plays a sample.
            int liSize = UWSoundsDat.EntrySize(peGame);
            byte[] lyEffects = new byte[1 + EffectCount * liSize];
            lyEffects[0] = EffectCount;
            for (int liEffect = 0; liEffect < EffectCount; liEffect++)
            {
                int liAt = 1 + liEffect * liSize;
                lyEffects[liAt + 1] = (byte)(48 + liEffect * 3);
                lyEffects[liAt + 2] = 100;
                lyEffects[liAt + 4] = 20;
                if (peGame == UWGame.Uw2) lyEffects[liAt + 5] = (byte)(liEffect == 0 ? 1 : 0);
            }
            File.WriteAllBytes(Path.Combine(lsSound, UWSound.EffectTableName), lyEffects);

            // The timbre library: one entry (patch 0, bank 0), its 14 bytes, the end mark.
            File.WriteAllBytes(Path.Combine(lsSound, UWSound.AdlibBankName), new byte[] { 0, 0, 8, 0, 0, 0, 0xFF, 0xFF, 14, 0, 0, 0x01, 0x10, 0xF2, 0x74, 0, 0x06, 0x01, 0x00, 0xF2, 0x74, 0 });

            byte[] lyTune = TuneBytes();
            for (int liTheme = 0; liTheme < 16; liTheme++)
            {
                foreach (bool lbRoland in new[] { false, true })
                {
                    File.WriteAllBytes(Path.Combine(lsSound, UWSoundsDat.MusicName(peGame, liTheme, lbRoland) + ".XMI"), lyTune);
                }
            }
            if (peGame == UWGame.Uw2)
            {
                File.WriteAllBytes(Path.Combine(lsSound, UWSoundsDat.Uw2VocName(0) + ".VOC"), fVoc());
            }
        }

        /// <summary>An XMI file: FORM XMID holding EVNT with a program change and four notes, then the end.</summary>
        public static byte[] TuneBytes()
        {
            List<byte> lOEvents = new List<byte> { 0xC0, 0 };
            foreach (int liKey in new[] { 60, 64, 67, 72 })
            {
                lOEvents.AddRange(new byte[] { 0x90, (byte)liKey, 100, 60, 60 });
            }
            lOEvents.AddRange(new byte[] { 0xFF, 0x2F, 0 });
            List<byte> lOFile = new List<byte>();
            void lFChunk(string psId, int piSize)
            {
                lOFile.AddRange(Encoding.ASCII.GetBytes(psId));
                lOFile.AddRange(new[] { (byte)(piSize >> 24), (byte)(piSize >> 16), (byte)(piSize >> 8), (byte)piSize });
            }
            int liEvents = lOEvents.Count + (lOEvents.Count & 1);
            lFChunk("FORM", 4 + 8 + liEvents);
            lOFile.AddRange(Encoding.ASCII.GetBytes("XMID"));
            lFChunk("EVNT", lOEvents.Count);
            lOFile.AddRange(lOEvents);
            if ((lOEvents.Count & 1) != 0) lOFile.Add(0);
            return lOFile.ToArray();
        }

        // A Creative voice file of a tenth of a second of a falling tone at 8000 samples a second.
        private static byte[] fVoc()
        {
            const int liSamples = 800;
            List<byte> lOFile = new List<byte>(Encoding.ASCII.GetBytes("Creative Voice File\x1A"));
            lOFile.AddRange(BitConverter.GetBytes((ushort)26));
            lOFile.AddRange(BitConverter.GetBytes((ushort)0x010A));
            lOFile.AddRange(BitConverter.GetBytes((ushort)(~0x010A + 0x1234)));
            int liLength = liSamples + 2;
            lOFile.AddRange(new[] { (byte)1, (byte)liLength, (byte)(liLength >> 8), (byte)(liLength >> 16), (byte)(256 - 125), (byte)0 });
            for (int liSample = 0; liSample < liSamples; liSample++)
            {
                lOFile.Add((byte)(128 + 60 * Math.Sin(liSample * (0.3 - liSample * 0.0002))));
            }
            lOFile.Add(0);
            return lOFile.ToArray();
        }

        /// <summary>CUTS/: the title's, the introduction's and the final death's control files (open the animation, fade it in, a line of text, end) and the animation.</summary>
        public static void WriteCutscene(string psGame)
        {
            string lsCuts = Path.Combine(psGame, "CUTS");
            Directory.CreateDirectory(lsCuts);
            byte[] lyAnimation = AnimationBytes(4);
            foreach (int liCutscene in Cutscenes)
            {
                ushort[] lnControl =
                {
                    0, (ushort)UWDataImport.Presentation.UWCutsceneScript.Command.OpenFile, (ushort)liCutscene, 1,
                    0, (ushort)UWDataImport.Presentation.UWCutsceneScript.Command.FadeIn, 1,
                    0, (ushort)UWDataImport.Presentation.UWCutsceneScript.Command.ShowText, StandInArt.White, 0,
                    3, (ushort)UWDataImport.Presentation.UWCutsceneScript.Command.EndCutscene,
                };
                byte[] lyControl = new byte[lnControl.Length * 2];
                for (int liWord = 0; liWord < lnControl.Length; liWord++) UWBinary.Write16(lyControl, liWord * 2, lnControl[liWord]);
                File.WriteAllBytes(Path.Combine(lsCuts, UWCutscene.FileName(liCutscene, 0)), lyControl);
                File.WriteAllBytes(Path.Combine(lsCuts, UWCutscene.FileName(liCutscene, 1)), lyAnimation);
            }
        }

        /// <summary>
        /// A large-page animation of 320 by 200: the header, no colour cycles, palette 0, one page
        /// holding every record. The first record fills the screen, each later one moves a bright
        /// band down the picture.
        /// </summary>
        public static byte[] AnimationBytes(int piFrames)
        {
            const int liWidth = 320, liHeight = 200;
            List<byte[]> lORecords = new List<byte[]>();
            for (int liFrame = 0; liFrame < piFrames; liFrame++)
            {
                List<byte> lORecord = new List<byte> { 0x42, 0, 0, 0 };
                if (liFrame == 0)
                {
                    fRepeat(lORecord, liWidth * liHeight, StandInArt.Colour(StandInArt.Blue, 4));
                }
                else
                {
                    fSkip(lORecord, liWidth * 40 * liFrame);
                    fRepeat(lORecord, liWidth * 20, StandInArt.Colour(StandInArt.Yellow, 16));
                }
                lORecord.AddRange(new byte[] { 0x80, 0, 0 });
                lORecords.Add(lORecord.ToArray());
            }
            int liPage = UWCutscene.PagesOffset;
            int liTotal = liPage + 8 + piFrames * 2;
            foreach (byte[] lyRecord in lORecords) liTotal += lyRecord.Length;
            byte[] lyFile = new byte[liTotal];
            Encoding.ASCII.GetBytes("LPF ").CopyTo(lyFile, 0);
            UWBinary.Write16(lyFile, 6, 1);
            UWBinary.Write32(lyFile, 8, piFrames);
            Encoding.ASCII.GetBytes("ANIM").CopyTo(lyFile, 16);
            UWBinary.Write16(lyFile, 20, liWidth);
            UWBinary.Write16(lyFile, 22, liHeight);
            UWBinary.Write32(lyFile, 64, piFrames);
            UWBinary.Write16(lyFile, 68, 4);
            byte[] lyPalette = StandInArt.Palette(0);
            for (int liIndex = 0; liIndex < 256; liIndex++)
            {
                lyFile[UWCutscene.PaletteOffset + liIndex * 4] = (byte)(lyPalette[liIndex * 3 + 2] << 2);
                lyFile[UWCutscene.PaletteOffset + liIndex * 4 + 1] = (byte)(lyPalette[liIndex * 3 + 1] << 2);
                lyFile[UWCutscene.PaletteOffset + liIndex * 4 + 2] = (byte)(lyPalette[liIndex * 3] << 2);
            }
            int liBytes = liTotal - liPage;
            UWBinary.Write16(lyFile, UWCutscene.PageTableOffset + 2, piFrames);
            UWBinary.Write16(lyFile, UWCutscene.PageTableOffset + 4, liBytes);
            UWBinary.Write16(lyFile, liPage + 2, piFrames);
            UWBinary.Write16(lyFile, liPage + 4, liBytes);
            int liAt = liPage + 8 + piFrames * 2;
            for (int liRecord = 0; liRecord < piFrames; liRecord++)
            {
                UWBinary.Write16(lyFile, liPage + 8 + liRecord * 2, lORecords[liRecord].Length);
                lORecords[liRecord].CopyTo(lyFile, liAt);
                liAt += lORecords[liRecord].Length;
            }
            return lyFile;
        }

        private static void fRepeat(List<byte> pORecord, int piCount, byte pyValue)
        {
            for (int liLeft = piCount; liLeft > 0; liLeft -= 0x3FFF)
            {
                int liRun = Math.Min(liLeft, 0x3FFF);
                pORecord.Add(0x80);
                pORecord.AddRange(BitConverter.GetBytes((ushort)(0xC000 + liRun)));
                pORecord.Add(pyValue);
            }
        }

        private static void fSkip(List<byte> pORecord, int piCount)
        {
            for (int liLeft = piCount; liLeft > 0; liLeft -= 0x7FFF)
            {
                pORecord.Add(0x80);
                pORecord.AddRange(BitConverter.GetBytes((ushort)Math.Min(liLeft, 0x7FFF)));
            }
        }

        /// <summary>
        /// game.gog: an ISO 9660 image (2048-byte sectors) holding FOLDER/EXECUTABLE, the way the
        /// game finds out that an installation holds the second game.
        /// </summary>
        public static byte[] DiscBytes(string psFolder, string psFile, byte[] pyFile)
        {
            return DiscBytes(new Dictionary<string, byte[]> { { psFolder + "/" + psFile, pyFile } });
        }

        /// <summary>An ISO 9660 image (2048-byte sectors) holding the files, each named by its '/'-joined path.</summary>
        public static byte[] DiscBytes(Dictionary<string, byte[]> pOFiles)
        {
            List<byte[]> lOSectors = new List<byte[]>();
            for (int i = 0; i < 18; i++) lOSectors.Add(new byte[DiscSector]);
            int liRoot = fFolder(lOSectors, string.Empty, -1, pOFiles);
            byte[] lyPrimary = lOSectors[16];
            lyPrimary[0] = 1;
            Encoding.ASCII.GetBytes("CD001").CopyTo(lyPrimary, 1);
            lyPrimary[6] = 1;
            Encoding.ASCII.GetBytes("STANDIN".PadRight(32)).CopyTo(lyPrimary, 40);
            fBoth32(lyPrimary, 80, lOSectors.Count);
            fBoth16(lyPrimary, 120, 1);
            fBoth16(lyPrimary, 124, 1);
            fBoth16(lyPrimary, 128, DiscSector);
            fRecord(lyPrimary, 156, liRoot, DiscSector, true, new byte[] { 0 });
            lOSectors[17][0] = 255;
            Encoding.ASCII.GetBytes("CD001").CopyTo(lOSectors[17], 1);
            lOSectors[17][6] = 1;
            byte[] lyImage = new byte[lOSectors.Count * DiscSector];
            for (int i = 0; i < lOSectors.Count; i++) lOSectors[i].CopyTo(lyImage, i * DiscSector);
            return lyImage;
        }

        // A folder's records in a sector of their own, then its files and subfolders after it; gives its sector.
        private static int fFolder(List<byte[]> pOSectors, string psPrefix, int piParent, Dictionary<string, byte[]> pOFiles)
        {
            int liAt = pOSectors.Count;
            byte[] lyRecords = new byte[DiscSector];
            pOSectors.Add(lyRecords);
            int liOffset = fRecord(lyRecords, 0, liAt, DiscSector, true, new byte[] { 0 });
            liOffset += fRecord(lyRecords, liOffset, piParent < 0 ? liAt : piParent, DiscSector, true, new byte[] { 1 });
            HashSet<string> lOSeen = new HashSet<string>();
            foreach (KeyValuePair<string, byte[]> lOFile in pOFiles)
            {
                if (!lOFile.Key.StartsWith(psPrefix)) continue;
                string lsRest = lOFile.Key.Substring(psPrefix.Length);
                int liSlash = lsRest.IndexOf('/');
                string lsName = liSlash < 0 ? lsRest : lsRest.Substring(0, liSlash);
                if (!lOSeen.Add(lsName)) continue;
                if (liSlash >= 0)
                {
                    int liSub = fFolder(pOSectors, psPrefix + lsName + "/", liAt, pOFiles);
                    liOffset += fRecord(lyRecords, liOffset, liSub, DiscSector, true, Encoding.ASCII.GetBytes(lsName));
                    continue;
                }
                int liData = pOSectors.Count;
                for (int i = 0; i < Math.Max(1, (lOFile.Value.Length + DiscSector - 1) / DiscSector); i++)
                {
                    byte[] lySector = new byte[DiscSector];
                    Array.Copy(lOFile.Value, i * DiscSector, lySector, 0, Math.Min(DiscSector, lOFile.Value.Length - i * DiscSector));
                    pOSectors.Add(lySector);
                }
                liOffset += fRecord(lyRecords, liOffset, liData, lOFile.Value.Length, false, Encoding.ASCII.GetBytes(lsName + ";1"));
            }
            return liAt;
        }

        // A directory record: its length, extent and size (both byte orders), flags, name; padded to even.
        private static int fRecord(byte[] pyImage, int piAt, int piExtent, int piSize, bool pbFolder, byte[] pyName)
        {
            int liLength = 33 + pyName.Length + (pyName.Length % 2 == 0 ? 1 : 0);
            pyImage[piAt] = (byte)liLength;
            fBoth32(pyImage, piAt + 2, piExtent);
            fBoth32(pyImage, piAt + 10, piSize);
            pyImage[piAt + 25] = (byte)(pbFolder ? 2 : 0);
            fBoth16(pyImage, piAt + 28, 1);
            pyImage[piAt + 32] = (byte)pyName.Length;
            pyName.CopyTo(pyImage, piAt + 33);
            return liLength;
        }

        private static void fBoth16(byte[] pyImage, int piAt, int piValue)
        {
            UWBinary.Write16(pyImage, piAt, piValue);
            pyImage[piAt + 2] = (byte)(piValue >> 8);
            pyImage[piAt + 3] = (byte)piValue;
        }

        private static void fBoth32(byte[] pyImage, int piAt, int piValue)
        {
            UWBinary.Write32(pyImage, piAt, piValue);
            pyImage[piAt + 4] = (byte)(piValue >> 24);
            pyImage[piAt + 5] = (byte)(piValue >> 16);
            pyImage[piAt + 6] = (byte)(piValue >> 8);
            pyImage[piAt + 7] = (byte)piValue;
        }
    }
}
