/*
 * Tests reading the game's STRINGS.PAK, language packs laid over its strings, the translators'
 * template, caption line breaks, grammar cases, the languages folder and saved setting numbers.
 * StringsPak builds a strings file in memory for UWStrings to parse, so the string tests need no
 * game files. Tests that do need files write them under the temporary folder and delete them in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UWDataImport.Localization;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // The game's strings, the languages over them and the grammar that shapes names.
    public class TextTests
    {
        // A STRINGS.PAK the way the game writes one: a Huffman tree shared by all blocks (root last,
        // leaves with both children 0xFF, a 1 bit going right), the block directory, then each
        // block's count, offsets and bits, every string ending in '|'.
        internal static byte[] StringsPak(params (int Block, string[] Strings)[] paBlocks)
        {
            // The '|' is added so the terminator always has a code. Each distinct character
            // becomes one leaf, in the order it first appears: strings "ab" and "b" give leaves a,
            // b and |.
            string lsAll = string.Concat(paBlocks.SelectMany(b => b.Strings)) + "|";
            List<(int Symbol, int Left, int Right)> loNodes = lsAll.Distinct().Select(c => ((int)c, 0xFF, 0xFF)).ToList();
            List<int> loOpen = Enumerable.Range(0, loNodes.Count).ToList();
            // When every string is empty, "|" is the only symbol. A '?' leaf is added so the tree
            // has two leaves and '|' gets a one-bit code.
            if (loOpen.Count == 1) { loNodes.Add(('?', 0xFF, 0xFF)); loOpen.Add(1); }
            // Nodes are not ordered by frequency. The two oldest open nodes are joined under a new
            // node, which goes to the end of the queue, so the last node added is the root. With
            // leaves 0, 1 and 2, node 3 joins 0 and 1, node 4 joins 2 and 3, and the codes are 0
            // for leaf 2, 10 for leaf 0 and 11 for leaf 1.
            while (loOpen.Count > 1)
            {
                loNodes.Add((0, loOpen[0], loOpen[1]));
                loOpen.RemoveRange(0, 2);
                loOpen.Add(loNodes.Count - 1);
            }
            // The root is never anyone's child, so its parent entry stays 0.
            int[] lyParent = new int[loNodes.Count];
            for (int i = 0; i < loNodes.Count; i++)
                if (loNodes[i].Left != 0xFF) { lyParent[loNodes[i].Left] = i; lyParent[loNodes[i].Right] = i; }
            Dictionary<char, string> loCodes = new Dictionary<char, string>();
            for (int i = 0; i < loNodes.Count; i++)
            {
                if (loNodes[i].Left != 0xFF) continue;
                string lsCode = string.Empty;
                // Climbs from the leaf to the root, which is the last node, putting a 1 in front
                // for a right child and a 0 for a left one.
                for (int n = i; n != loNodes.Count - 1; n = lyParent[n]) lsCode = (loNodes[lyParent[n]].Right == n ? "1" : "0") + lsCode;
                loCodes[(char)loNodes[i].Symbol] = lsCode;
            }

            List<byte> loFile = new List<byte>();
            loFile.AddRange(BitConverter.GetBytes((ushort)loNodes.Count));
            // Each node takes four bytes: symbol, parent, left and right. The indices are cast to
            // single bytes, and 0xFF marks a leaf, so node indices must stay below 255.
            for (int i = 0; i < loNodes.Count; i++)
                loFile.AddRange(new[] { (byte)loNodes[i].Symbol, (byte)lyParent[i], (byte)loNodes[i].Left, (byte)loNodes[i].Right });
            loFile.AddRange(BitConverter.GetBytes((ushort)paBlocks.Length));
            // Six bytes per block are reserved, then filled in as each block's start becomes
            // known: a 16-bit block number and a 32-bit offset.
            int liDirectory = loFile.Count;
            loFile.AddRange(new byte[paBlocks.Length * 6]);
            for (int b = 0; b < paBlocks.Length; b++)
            {
                // The offset is the file length at this moment, which is where this block's string
                // count will be written.
                byte[] lyEntry = BitConverter.GetBytes((ushort)paBlocks[b].Block).Concat(BitConverter.GetBytes(loFile.Count)).ToArray();
                for (int i = 0; i < 6; i++) loFile[liDirectory + b * 6 + i] = lyEntry[i];
                List<byte> loData = new List<byte>();
                List<ushort> loOffsets = new List<ushort>();
                foreach (string lsString in paBlocks[b].Strings)
                {
                    // Offsets count from the start of this block's encoded data, and every string
                    // starts on a byte boundary.
                    loOffsets.Add((ushort)loData.Count);
                    string lsBits = string.Concat((lsString + "|").Select(c => loCodes[c]));
                    // The bits are packed eight at a time, with the last chunk padded with zeros
                    // on the right: "1011" becomes 10110000, which is 176.
                    for (int i = 0; i < lsBits.Length; i += 8)
                        loData.Add(Convert.ToByte(lsBits.Substring(i, Math.Min(8, lsBits.Length - i)).PadRight(8, '0'), 2));
                }
                // The string count is written as a signed 16-bit value, ahead of the offsets.
                loFile.AddRange(BitConverter.GetBytes((short)loOffsets.Count));
                foreach (ushort lnOffset in loOffsets) loFile.AddRange(BitConverter.GetBytes(lnOffset));
                loFile.AddRange(loData);
            }
            return loFile.ToArray();
        }

        [Fact]
        public void StringsFileReadsBackEachBlockAfterItsEmptyFirstEntry()
        {
            byte[] lyPak = StringsPak((1, new[] { "You see nothing.", "" }), (3584, new[] { "Hello, @GS8!", "Bye" }));

            UWStrings lOStrings = new UWStrings(lyPak);

            Assert.Equal(new[] { 1, 3584 }, lOStrings.Blocks.Keys.OrderBy(k => k));
            // The reader puts an empty entry at index 0, so block 1 reads "", "You see nothing.",
            // "", and "Bye" of block 3584 sits at index 2.
            Assert.Equal(new[] { "", "You see nothing.", "" }, lOStrings.Blocks[1].Strings);
            Assert.Equal("Bye", UWText.Block(lOStrings, 3584, 2));
            // A missing string or block gives the fallback.
            Assert.Equal("none", UWText.Block(lOStrings, 1, 2, "none"));
            Assert.Equal("none", UWText.Block(lOStrings, 2, 1, "none"));
        }

        [Fact]
        public void StringsFileCutShortIsRefused()
        {
            byte[] lyPak = StringsPak((1, new[] { "A longer string to cut" }));

            // Four bytes short cuts into the string's data, six bytes hold only the node count and
            // part of one node, and a single byte cannot hold the count; each is refused with
            // InvalidDataException.
            Assert.Throws<InvalidDataException>(() => new UWStrings(lyPak.Take(lyPak.Length - 4).ToArray()));
            Assert.Throws<InvalidDataException>(() => new UWStrings(lyPak.Take(6).ToArray()));
            Assert.Throws<InvalidDataException>(() => new UWStrings(new byte[] { 1 }));
        }

        [Fact]
        public void LanguagePackPutsItsRowsOverTheGamesStrings()
        {
            UWStrings lOStrings = new UWStrings(StringsPak((1, new[] { "Hello", "Bye" })));
            string lsPack = Path.Combine(Path.GetTempPath(), "uwtext-" + Guid.NewGuid().ToString("N") + ".strings.tsv");
            File.WriteAllText(lsPack, "# de\n" + UWGameTextPack.ChecksumMark + " " + UWGameTextPack.ChecksumOf("Bye") + "\n1\t2\tTschüss\n1\t9\tnirgends\n");
            try
            {
                UWGameTextPack lOPack = UWGameTextPack.Load(lsPack, lOStrings);

                // Only the third line finds a place, so one row is applied and the other string
                // stays as it was.
                Assert.Equal(1, lOPack.Applied);
                Assert.Equal("Tschüss", UWText.Block(lOStrings, 1, 2));
                Assert.Equal("Hello", UWText.Block(lOStrings, 1, 1));
                // The row for a string the game has no place for is reported, not applied.
                Assert.Contains(lOPack.Problems, p => p.Contains("line 4"));
            }
            finally
            {
                File.Delete(lsPack);
            }
        }

        [Fact]
        public void TranslatorsFileUpdatedTwiceKeepsOneEnglishLineForEachMissingText()
        {
            // The header alone is updated once. Updating that result again must give the same
            // text, so a second run adds no second English line.
            string lsOnce = UWTextTemplate.Update(UWTextTemplate.Header).Text;

            Assert.Equal(lsOnce, UWTextTemplate.Update(lsOnce).Text);
        }

        [Fact]
        public void TranslatedCaptionBreaksItsLineAtTheWrittenEscapeInCapitals()
        {
            UWPictureWords lOWords = new UWPictureWords(null, UWGame.Uw1);

            // The "\\n" in source is a backslash followed by n, not a newline. The caption breaks
            // there and comes back in capitals.
            Assert.Equal(new[] { "TURN", "MUSIC" }, lOWords.Lines("Turn\\nmusic", 31));
        }

        [Fact]
        public void GrammarCasesStandOnTheRowsTheirTablesRead()
        {
            IUWGrammar lOGerman = UWGrammar.German;
            // One key is used for every call, so only the case differs between the names compared.
            const string Key = "m:Schlüssel&Schlüssel";

            // "With" is the dative a German "mit" asks for, "Root" the bare nominative.
            Assert.Equal(lOGerman.TheName(Key, UWGrammarCase.Dative), lOGerman.TheName(Key, UWGrammarCase.With));
            Assert.NotEqual(lOGerman.TheName(Key, UWGrammarCase.Nominative), lOGerman.TheName(Key, UWGrammarCase.With));
            Assert.Equal(lOGerman.Name(Key, false, false, UWGrammarCase.Nominative), lOGerman.Name(Key, false, false, UWGrammarCase.Root));
            // English maps the With case to the dative row and Root to the nominative row.
            Assert.Equal("dat", UWGrammar.English.CaseKey(UWGrammarCase.With));
            Assert.Equal("nom", UWGrammar.English.CaseKey(UWGrammarCase.Root));
        }

        [Fact]
        public void LanguagesFolderOffersEachCodeOnceAndNamesItInItsOwnWords()
        {
            string lsFolder = Path.Combine(Path.GetTempPath(), "uwlang-" + Guid.NewGuid().ToString("N"));
            // The second game's pack folder is made so its French pack can be written into it.
            Directory.CreateDirectory(Path.Combine(lsFolder, UWGameTextPack.FolderOf(UWGame.Uw2)));
            File.WriteAllText(Path.Combine(lsFolder, "de.tsv"), "setting.Language.name\tDeutsch\n");
            File.WriteAllText(Path.Combine(lsFolder, "DE.strings.tsv"), "");
            File.WriteAllText(Path.Combine(lsFolder, "bad name.tsv"), "");
            File.WriteAllText(UWGameTextPack.PathOf(lsFolder, UWGame.Uw2, "fr"), "");
            try
            {
                // de.tsv and DE.strings.tsv give one code, compared ignoring case, and "bad name"
                // is dropped. The second game also gets French from its own folder.
                Assert.Equal(new[] { "de" }, UWLanguageFiles.Codes(lsFolder, UWGame.Uw1), StringComparer.OrdinalIgnoreCase);
                Assert.Equal(new[] { "de", "fr" }, UWLanguageFiles.Codes(lsFolder, UWGame.Uw2));
                Assert.Equal("Deutsch", UWLanguageFiles.DisplayName(lsFolder, UWGame.Uw1, "de"));
                Assert.Null(UWLanguageFiles.GameTextOf(lsFolder, UWGame.Uw1, "fr"));
                Assert.NotNull(UWLanguageFiles.GameTextOf(lsFolder, UWGame.Uw2, "fr"));
                // A code never reaches a path unless it is one.
                Assert.False(UWLanguageFiles.IsCode("../de"));
                // "../de" and a single letter are refused, while "pt-BR" is taken.
                Assert.False(UWLanguageFiles.IsCode("d"));
                Assert.True(UWLanguageFiles.IsCode("pt-BR"));
            }
            finally
            {
                Directory.Delete(lsFolder, true);
            }
        }

        [Fact]
        public void SavedSettingNumbersReadAsTheirChoices()
        {
            // The settings keep the choice's place in its list: auto/off/on and off/learned/all.
            Assert.False(UWCutsceneSubtitles.WithSpeech((UWCutsceneSubtitlesEnum)1, 0, null));
            Assert.True(UWCutsceneSubtitles.WithSpeech((UWCutsceneSubtitlesEnum)2, 0, null));
            // Place 5 reads as the manual tab. Count, one past the last place, falls back to the
            // default tab.
            Assert.Equal(UWHelpTabId.Manual, UWHelpTabIds.FromSaved(5));
            Assert.Equal(UWHelpTabIds.Default, UWHelpTabIds.FromSaved(UWHelpTabIds.Count));
        }
    }
}
