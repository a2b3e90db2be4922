using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The conversation archive (CNV.ARK): one block per conversation slot, a slot being an NPC's
    /// whoami (or a generic creature's 256 + class). UW1 keeps the blocks plain, UW2 in its
    /// compressing archive. Each block is a header, the imported functions and variables, and
    /// the code words the VM runs.
    /// </summary>
    public sealed class UWConversations
    {
        public const string FileName = "CNV.ARK";

        // Block 7 holds the partners' names; slot n's name is its 17th string on (index 1 is the
        // block's first string).
        public const int NameBlock = 7;
        private const int FirstNameIndex = 17;

        // The header: words at 4 (code size), 10 (string block), 12 (variable slots) and 14
        // (imports); the imports start at 16.
        private const int CodeSizeAt = 4;
        private const int StringBlockAt = 10;
        private const int GlobalCountAt = 12;
        private const int ImportCountAt = 14;
        private const int ImportsAt = 16;

        public const int FunctionImport = 0x0111;

        /// <summary>One imported function or variable of a conversation.</summary>
        public sealed class Import
        {
            public string Name;
            // A function's number (CALLI's operand) or a variable's memory address.
            public int IdOrAddress;
            public int ImportType;
            // 0 void, 0x129 int, 0x12B string.
            public int ReturnType;

            public bool IsFunction
            {
                get { return ImportType == FunctionImport; }
            }
        }

        /// <summary>One slot's conversation as the archive holds it.</summary>
        public sealed class Conversation
        {
            public int Slot;
            // The strings block the code's string numbers index.
            public int StringBlock;
            // The memory words the conversation's variables take before its stack.
            public int GlobalCount;
            public readonly List<Import> Imports = new List<Import>();
            public ushort[] Code;

            /// <summary>The import a CALLI operand names; null when none does.</summary>
            public Import FunctionOf(int piId)
            {
                foreach (Import lOImport in Imports)
                {
                    if (lOImport.IsFunction && lOImport.IdOrAddress == piId) return lOImport;
                }
                return null;
            }
        }

        private readonly UWArk mOArk;
        private readonly Dictionary<int, Conversation> mOLoaded = new Dictionary<int, Conversation>();

        /// <summary>
        /// Reads DATA's CNV.ARK; a missing or unreadable file leaves the archive empty and not
        /// loaded, and every creature then has nothing to say.
        /// </summary>
        public UWConversations(string psDataPath, UWGame peGame)
        {
            Game = peGame;
            string lsPath = string.IsNullOrEmpty(psDataPath) ? null : Path.Combine(psDataPath, FileName);
            if (lsPath == null || !File.Exists(lsPath)) return;
            try
            {
                mOArk = UWArk.Read(File.ReadAllBytes(lsPath), peGame == UWGame.Uw2 ? UWArk.LayoutEnum.Uw2 : UWArk.LayoutEnum.Uw1);
            }
            catch (Exception lOEx)
            {
                UWLog.Warning("[Conversations] " + lsPath + " could not be read: " + lOEx.Message);
                mOArk = null;
            }
        }

        public UWGame Game { get; }

        public bool IsLoaded
        {
            get { return mOArk != null; }
        }

        public int SlotCount
        {
            get { return mOArk != null ? mOArk.BlockCount : 0; }
        }

        /// <summary>
        /// The conversation of a slot, parsed once; null for a slot out of range or empty.
        /// A block whose header or code runs past its end throws InvalidDataException.
        /// </summary>
        public Conversation GetConversation(int piSlot)
        {
            if (mOArk == null || piSlot < 0 || piSlot >= mOArk.BlockCount || !mOArk.IsPresent(piSlot)) return null;
            lock (mOLoaded)
            {
                if (mOLoaded.TryGetValue(piSlot, out Conversation lOKnown)) return lOKnown;
                byte[] lyBlock = mOArk.ReadBlock(piSlot);
                Conversation lOConversation = lyBlock == null || lyBlock.Length == 0 ? null : Parse(lyBlock, piSlot);
                if (lOConversation != null) UWConversationPatches.Apply(lOConversation, Game);
                mOLoaded[piSlot] = lOConversation;
                return lOConversation;
            }
        }

        /// <summary>The index in block 7 of the name of the partner a whoami speaks as.</summary>
        public static int GetPartnerNameIndex(int piWhoami)
        {
            return piWhoami + FirstNameIndex;
        }

        /// <summary>One block: the header, the imports, then the code words.</summary>
        public static Conversation Parse(byte[] pyBlock, int piSlot)
        {
            if (pyBlock == null || pyBlock.Length < ImportsAt)
                throw new InvalidDataException("conversation " + piSlot + " is shorter than its header");
            Conversation lOConversation = new Conversation
            {
                Slot = piSlot,
                StringBlock = BitConverter.ToUInt16(pyBlock, StringBlockAt),
                GlobalCount = BitConverter.ToUInt16(pyBlock, GlobalCountAt),
            };
            int liCodeWords = BitConverter.ToUInt16(pyBlock, CodeSizeAt);
            int liImports = BitConverter.ToUInt16(pyBlock, ImportCountAt);
            int liAt = ImportsAt;
            for (int liImport = 0; liImport < liImports; liImport++)
            {
                int liLength = fWord(pyBlock, liAt, piSlot);
                if (liAt + 2 + liLength + 8 > pyBlock.Length)
                    throw new InvalidDataException("conversation " + piSlot + ": import " + liImport + " runs past the block");
                string lsName = Encoding.ASCII.GetString(pyBlock, liAt + 2, liLength).TrimEnd('\0');
                liAt += 2 + liLength;
                lOConversation.Imports.Add(new Import
                {
                    Name = lsName,
                    IdOrAddress = BitConverter.ToUInt16(pyBlock, liAt),
                    // The word after the id is always 1.
                    ImportType = BitConverter.ToUInt16(pyBlock, liAt + 4),
                    ReturnType = BitConverter.ToUInt16(pyBlock, liAt + 6),
                });
                liAt += 8;
            }
            if (liAt + liCodeWords * 2 > pyBlock.Length)
                throw new InvalidDataException("conversation " + piSlot + ": its " + liCodeWords + " code words run past the block");
            lOConversation.Code = new ushort[liCodeWords];
            for (int liWord = 0; liWord < liCodeWords; liWord++)
            {
                lOConversation.Code[liWord] = BitConverter.ToUInt16(pyBlock, liAt + liWord * 2);
            }
            return lOConversation;
        }

        private static int fWord(byte[] pyBlock, int piAt, int piSlot)
        {
            if (piAt + 2 > pyBlock.Length)
                throw new InvalidDataException("conversation " + piSlot + ": the imports run past the block");
            return BitConverter.ToUInt16(pyBlock, piAt);
        }
    }
}
