using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What the conversations remember between talks (BGLOBALS.DAT): for each slot, the words
    /// its variables hold when the conversation ends, read back when it starts again. The file
    /// is a run of entries: slot word, count word, then that many value words.
    /// </summary>
    public sealed class UWConversationGlobals
    {
        public const string FileName = "BGLOBALS.DAT";
        // The fresh game's memory, in the data folder.
        public const string InitialFileName = "BABGLOBS.DAT";

        // In file order, so a save writes its slots back in the order they came.
        private readonly List<int> mOOrder = new List<int>();
        private readonly Dictionary<int, ushort[]> mOSlots = new Dictionary<int, ushort[]>();

        /// <summary>
        /// The save's memory when a save folder is given and has one, else the data folder's
        /// (its BGLOBALS.DAT, then its fresh-game file). Nothing readable leaves it not loaded.
        /// </summary>
        public UWConversationGlobals(string psDataPath, string psSavegamePath)
        {
            foreach (string lsPath in new[]
                     {
                         string.IsNullOrEmpty(psSavegamePath) ? null : Path.Combine(psSavegamePath, FileName),
                         string.IsNullOrEmpty(psDataPath) ? null : Path.Combine(psDataPath, FileName),
                         string.IsNullOrEmpty(psDataPath) ? null : Path.Combine(psDataPath, InitialFileName),
                     })
            {
                if (lsPath == null || !File.Exists(lsPath)) continue;
                try
                {
                    fParse(File.ReadAllBytes(lsPath));
                    FilePath = lsPath;
                    IsLoaded = true;
                    return;
                }
                catch (Exception lOEx)
                {
                    mOOrder.Clear();
                    mOSlots.Clear();
                    UWLog.Warning("[Conversations] " + lsPath + " could not be read: " + lOEx.Message);
                }
            }
        }

        public bool IsLoaded { get; private set; }

        /// <summary>The file the memory was read from; null when none was.</summary>
        public string FilePath { get; private set; }

        private void fParse(byte[] pyData)
        {
            int liAt = 0;
            while (liAt + 4 <= pyData.Length)
            {
                int liSlot = BitConverter.ToUInt16(pyData, liAt);
                int liCount = BitConverter.ToUInt16(pyData, liAt + 2);
                liAt += 4;
                if (liAt + liCount * 2 > pyData.Length)
                    throw new InvalidDataException("slot " + liSlot + "'s " + liCount + " words run past the file");
                ushort[] lyValues = new ushort[liCount];
                for (int liWord = 0; liWord < liCount; liWord++) lyValues[liWord] = BitConverter.ToUInt16(pyData, liAt + liWord * 2);
                liAt += liCount * 2;
                if (!mOSlots.ContainsKey(liSlot)) mOOrder.Add(liSlot);
                mOSlots[liSlot] = lyValues;
            }
            if (liAt != pyData.Length) throw new InvalidDataException("the file ends inside an entry");
        }

        /// <summary>A copy of a slot's words; null for a slot the file has no entry for.</summary>
        public ushort[] Get(int piSlot)
        {
            return mOSlots.TryGetValue(piSlot, out ushort[] lyValues) ? (ushort[])lyValues.Clone() : null;
        }

        /// <summary>
        /// Keeps a slot's words. The count stays as the file gave it: extra words are dropped and
        /// missing ones stay as they were. A slot new to the file takes all the words.
        /// </summary>
        public void Set(int piSlot, IReadOnlyList<int> pOValues)
        {
            if (pOValues == null) return;
            if (!mOSlots.TryGetValue(piSlot, out ushort[] lyValues))
            {
                lyValues = new ushort[pOValues.Count];
                mOSlots[piSlot] = lyValues;
                mOOrder.Add(piSlot);
            }
            for (int liWord = 0; liWord < lyValues.Length && liWord < pOValues.Count; liWord++) lyValues[liWord] = (ushort)pOValues[liWord];
            IsLoaded = true;
        }

        public byte[] Serialize()
        {
            using (MemoryStream lOStream = new MemoryStream())
            using (BinaryWriter lOWriter = new BinaryWriter(lOStream))
            {
                foreach (int liSlot in mOOrder)
                {
                    ushort[] lyValues = mOSlots[liSlot];
                    lOWriter.Write((ushort)liSlot);
                    lOWriter.Write((ushort)lyValues.Length);
                    foreach (ushort lnValue in lyValues) lOWriter.Write(lnValue);
                }
                lOWriter.Flush();
                return lOStream.ToArray();
            }
        }
    }
}
