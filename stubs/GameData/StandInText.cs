// A stand-in for the game's data: the strings file, with short plain texts of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UWDataImport.UWData;

namespace GameData
{
    /// <summary>
    /// STRINGS.PAK: the blocks the game reads, each string at the number the game reads it by (the
    /// reader puts an empty string before a block's first, so text n is the block's n-th string).
    /// </summary>
    public static class StandInText
    {
        // The blocks: general messages, character words, books, object names, looks, spells,
        // partners, scrolls, level messages, wall and floor words.
        public const int GeneralBlock = 1, CharacterBlock = 2, BookBlock = 3, NameBlock = 4, LookBlock = 5,
            SpellBlock = 6, PartnerBlock = 7, ScrollBlock = 8, LevelBlock = 9, TextureBlock = 10;

        /// <summary>The first conversation's strings: its block and the lines its code says by number (from 0).</summary>
        public const int ConversationSlot = 1;
        public const int ConversationBlock = 0x0E00 + ConversationSlot;
        public static readonly string[] ConversationLines =
        {
            "Well met, traveller. I keep the stores of this hall.",
            "What dost thou seek?",
            "Let us trade.",
            "Farewell.",
            "Show me what thou wouldst give, and take what thou wouldst have.",
            "Offer this trade.",
            "A fair bargain.",
            "That is not enough.",
            "Safe paths to thee.",
        };

        /// <summary>The book and scroll texts, by the number the book's link names.</summary>
        public const string BookText = "A stand-in book. These halls were made to try the game's own rules.";

        /// <summary>Writes STRINGS.PAK for the game.</summary>
        public static void Write(string psData, UWGame peGame)
        {
            File.WriteAllBytes(Path.Combine(psData, "STRINGS.PAK"), PakBytes(Blocks(peGame)));
        }

        /// <summary>Every block by number; entry 0 of each list stands for the reader's empty first string.</summary>
        public static SortedDictionary<int, List<string>> Blocks(UWGame peGame)
        {
            SortedDictionary<int, List<string>> lOBlocks = new SortedDictionary<int, List<string>>();
            lOBlocks[GeneralBlock] = fNumbered(400, i => "Message " + i + ".");
            lOBlocks[CharacterBlock] = fCharacterWords();
            lOBlocks[BookBlock] = fNumbered(64, i => BookText);
            // Object n's name and look are text n + 1 (UWText.RawObjectName).
            lOBlocks[NameBlock] = fNumbered(513, i => StandInObjects.NameOf(i - 1));
            lOBlocks[LookBlock] = fNumbered(513, i => i < 16 ? fCondition(i) : "plain");
            lOBlocks[SpellBlock] = fNumbered(256, i => "Spell " + i);
            lOBlocks[PartnerBlock] = fNumbered(320, i => i == 2 ? "There is no answer."
                : i == UWConversations.GetPartnerNameIndex(ConversationSlot) ? "Bram the storekeeper" : "a stranger");
            lOBlocks[ScrollBlock] = fNumbered(64, i => "A stand-in scroll, number " + i + ".");
            lOBlocks[LevelBlock] = fNumbered(64, i => i == 1 ? "A dart flies from the wall!" : "Something stirs on this level.");
            lOBlocks[TextureBlock] = fNumbered(512, i => i < 256 ? "a stone wall" : "a stone floor");
            List<string> lOConversation = new List<string> { string.Empty };
            lOConversation.AddRange(ConversationLines);
            lOBlocks[ConversationBlock] = lOConversation;
            // The cutscenes' lines, block 3072 plus the cutscene's number.
            foreach (int liCutscene in StandInSound.Cutscenes)
            {
                lOBlocks[3072 + liCutscene] = fNumbered(8, i => "A stand-in picture, line " + i + ".");
            }
            return lOBlocks;
        }

        private static List<string> fNumbered(int piCount, Func<int, string> pFText)
        {
            List<string> lOBlock = new List<string> { string.Empty };
            for (int liIndex = 1; liIndex < piCount; liIndex++)
            {
                lOBlock.Add(pFText(liIndex));
            }
            return lOBlock;
        }

        private static string fCondition(int piIndex)
        {
            string[] lsWords = { "battered", "worn", "sturdy", "fine" };
            return lsWords[piIndex % lsWords.Length];
        }

        // The words character creation and the sheet print (UWCharacterGeneration, UWCharacterText).
        private static List<string> fCharacterWords()
        {
            string[] lsWords = new string[60];
            lsWords[1] = "Art thou man or woman?";
            lsWords[2] = "Which hand dost thou favour?";
            lsWords[3] = "Choose thy calling.";
            lsWords[4] = "Choose a skill.";
            lsWords[5] = "Choose thy likeness.";
            lsWords[6] = "How hard shall thy way be?";
            lsWords[7] = "What is thy name?";
            lsWords[8] = "Art thou ready?";
            lsWords[10] = "Male";
            lsWords[11] = "Female";
            lsWords[12] = "Left";
            lsWords[13] = "Right";
            lsWords[14] = "Standard";
            lsWords[15] = "Easy";
            lsWords[16] = "Yes";
            lsWords[17] = "No";
            lsWords[18] = "Strength:";
            lsWords[19] = "Dexterity:";
            lsWords[20] = "Intelligence:";
            lsWords[21] = "Vitality:";
            lsWords[22] = "Mana:";
            lsWords[23] = "Level";
            string[] lsClasses = { "Fighter", "Mage", "Bard", "Tinker", "Druid", "Paladin", "Ranger", "Shepherd" };
            Array.Copy(lsClasses, 0, lsWords, 24, lsClasses.Length);
            string[] lsSkills =
            {
                "Attack", "Defense", "Unarmed", "Sword", "Axe", "Mace", "Missile", "Mana", "Lore", "Casting",
                "Traps", "Search", "Track", "Sneak", "Repair", "Charm", "Picklock", "Acrobat", "Appraise", "Swimming",
            };
            Array.Copy(lsSkills, 0, lsWords, 32, lsSkills.Length);
            lsWords[52] = "Experience";
            lsWords[53] = "Vitality";
            lsWords[54] = "Mana";
            return lsWords.Select(s => s ?? string.Empty).ToList();
        }

        /// <summary>
        /// The strings file: a Huffman tree over every character used (leaves with both children
        /// 0xFF, the root last, a 1 bit going right), the block directory, then each block's count,
        /// offsets and bits, every string ending in '|'.
        /// </summary>
        public static byte[] PakBytes(SortedDictionary<int, List<string>> pOBlocks)
        {
            Dictionary<char, int> lOCounts = new Dictionary<char, int> { { '|', 1 } };
            foreach (List<string> lOBlock in pOBlocks.Values)
            {
                foreach (string lsString in lOBlock.Skip(1))
                {
                    foreach (char lcChar in lsString + "|")
                    {
                        lOCounts[lcChar] = lOCounts.TryGetValue(lcChar, out int liCount) ? liCount + 1 : 1;
                    }
                }
            }
            // Leaves first, then each join of the two rarest open nodes.
            List<(int Symbol, int Left, int Right, int Weight)> lONodes = lOCounts.OrderBy(p => p.Key)
                .Select(p => ((int)p.Key, 0xFF, 0xFF, p.Value)).ToList();
            List<int> lOOpen = Enumerable.Range(0, lONodes.Count).ToList();
            while (lOOpen.Count > 1)
            {
                lOOpen.Sort((a, b) => lONodes[a].Weight != lONodes[b].Weight ? lONodes[a].Weight.CompareTo(lONodes[b].Weight) : a.CompareTo(b));
                lONodes.Add((0, lOOpen[0], lOOpen[1], lONodes[lOOpen[0]].Weight + lONodes[lOOpen[1]].Weight));
                lOOpen.RemoveRange(0, 2);
                lOOpen.Add(lONodes.Count - 1);
            }
            if (lONodes.Count > 255) throw new InvalidOperationException("too many characters for one strings tree");
            int[] liParent = new int[lONodes.Count];
            for (int liNode = 0; liNode < lONodes.Count; liNode++)
            {
                if (lONodes[liNode].Left == 0xFF) continue;
                liParent[lONodes[liNode].Left] = liNode;
                liParent[lONodes[liNode].Right] = liNode;
            }
            Dictionary<char, string> lOCodes = new Dictionary<char, string>();
            for (int liNode = 0; liNode < lONodes.Count; liNode++)
            {
                if (lONodes[liNode].Left != 0xFF) continue;
                StringBuilder lOCode = new StringBuilder();
                for (int liAt = liNode; liAt != lONodes.Count - 1; liAt = liParent[liAt])
                {
                    lOCode.Insert(0, lONodes[liParent[liAt]].Right == liAt ? '1' : '0');
                }
                lOCodes[(char)lONodes[liNode].Symbol] = lOCode.ToString();
            }

            List<byte> lOFile = new List<byte>();
            lOFile.AddRange(BitConverter.GetBytes((ushort)lONodes.Count));
            for (int liNode = 0; liNode < lONodes.Count; liNode++)
            {
                lOFile.AddRange(new[] { (byte)lONodes[liNode].Symbol, (byte)liParent[liNode], (byte)lONodes[liNode].Left, (byte)lONodes[liNode].Right });
            }
            lOFile.AddRange(BitConverter.GetBytes((ushort)pOBlocks.Count));
            int liDirectory = lOFile.Count;
            lOFile.AddRange(new byte[pOBlocks.Count * 6]);
            int liEntry = 0;
            foreach (KeyValuePair<int, List<string>> lOBlock in pOBlocks)
            {
                byte[] lyEntry = BitConverter.GetBytes((ushort)lOBlock.Key).Concat(BitConverter.GetBytes(lOFile.Count)).ToArray();
                for (int liByte = 0; liByte < 6; liByte++) lOFile[liDirectory + liEntry * 6 + liByte] = lyEntry[liByte];
                liEntry++;
                List<byte> lOData = new List<byte>();
                List<ushort> lOOffsets = new List<ushort>();
                foreach (string lsString in lOBlock.Value.Skip(1))
                {
                    lOOffsets.Add((ushort)lOData.Count);
                    string lsBits = string.Concat((lsString + "|").Select(c => lOCodes[c]));
                    for (int liBit = 0; liBit < lsBits.Length; liBit += 8)
                    {
                        lOData.Add(Convert.ToByte(lsBits.Substring(liBit, Math.Min(8, lsBits.Length - liBit)).PadRight(8, '0'), 2));
                    }
                }
                lOFile.AddRange(BitConverter.GetBytes((short)lOOffsets.Count));
                foreach (ushort lnOffset in lOOffsets) lOFile.AddRange(BitConverter.GetBytes(lnOffset));
                lOFile.AddRange(lOData);
            }
            return lOFile.ToArray();
        }
    }
}
