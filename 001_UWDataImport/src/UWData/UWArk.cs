using System;
using System.Collections.Generic;

namespace UWDataImport.UWData {
    /// <summary>
    /// A run of stored data files with a table of contents. UW1's DATA.ARK and each of UW2's
    /// SAVE*.SAV files, both readable on their own terms.
    ///
    /// The two layouts differ in what the table holds. UW1's is a word giving the count, then one
    /// doubleword per file giving where it starts. UW2's is a word for the count, a doubleword kept as
    /// it was read, then four tables of that count: where a block starts, its flags, the length the
    /// block has on disk, and how long it may grow before it has to move. Flag 1 asks for LZSS and
    /// the shorter of the two is kept, flag 2 says the stored bytes are compressed, and flag 4 gives a
    /// block a few per cent more room than it needs.
    ///
    /// A block is decoded from the stored bytes on demand and kept until a write replaces it, so the
    /// memory held is what is being edited and nothing more
    /// </summary>
    public sealed class UWArk {
        public enum LayoutEnum {
            Uw1 = 1,
            Uw2 = 2
        }

        /// <summary>
        /// Asks for a block to be compressed when it is written.
        /// </summary>
        public const int CompressFlag = 0x01;

        /// <summary>
        /// The stored bytes are a length followed by an LZSS stream.
        /// </summary>
        public const int CompressedFlag = 0x02;

        /// <summary>bit block_has_extra_room (4)</summary>
        public const int RoomFlag = 0x04;

        /// <summary>How much more room a new block is given: 15 per cent.</summary>
        public const int RoomPercent = 15;

        /// <summary>
        /// A compressed block starts with this many bytes holding the uncompressed length, read and
        /// written with BitConverter.
        /// </summary>
        public const int LengthPrefixSize = 4;

        public LayoutEnum Layout { get; }

        /// <summary>The doubleword after the count in UW2's table, kept as it was read.</summary>
        public uint Unused { get; private set; }

        /// <summary>
        /// Blocks keep table order: index i is always the i-th table entry, whatever Order says.
        /// </summary>
        private readonly List<Block> mOBlocks = new List<Block>();
        /// <summary>
        /// Orders read from the file are the block offsets, so each later write takes a number past
        /// all of them and sorts after every block that was read.
        /// </summary>
        private long miNextOrder = 1;

        private UWArk(LayoutEnum peLayout) {
            Layout = peLayout;
        }

        public static UWArk Create(LayoutEnum peLayout, int piCount) {
            UWArk lOArk = new UWArk(peLayout);
            // New blocks are absent, with Order 0, until written, and Unused stays 0.
            for (int i = 0; i < piCount; i++) lOArk.mOBlocks.Add(new Block());
            return lOArk;
        }

        public static UWArk Read(string psPath, LayoutEnum peLayout) => Read(System.IO.File.ReadAllBytes(psPath), peLayout);

        public static UWArk Read(byte[] pyFile, LayoutEnum peLayout) {
            if (pyFile == null) throw new ArgumentNullException(nameof(pyFile));

            UWArk lOArk = new UWArk(peLayout);
            // The count is the file's first word; both layouts start with it.
            int lNCount = BitConverter.ToUInt16(pyFile, 0);

            if (peLayout == LayoutEnum.Uw1) lOArk.fReadUw1(pyFile, lNCount);
            else lOArk.fReadUw2(pyFile, lNCount);

            return lOArk;
        }

        private void fReadUw1(byte[] pyFile, int piCount) {
            long[] lNOffsets = new long[piCount];
            // The offset table starts at byte 2, four bytes per entry.
            for (int i = 0; i < piCount; i++) lNOffsets[i] = BitConverter.ToUInt32(pyFile, 2 + (4 * i));

            for (int i = 0; i < piCount; i++) {
                // An offset of 0 marks an absent block.
                Block lOBlock = new Block { Present = lNOffsets[i] != 0 };
                if (lOBlock.Present) {
                    // A block ends where the next one starts, or at the end of the file.
                    long lNEnd = pyFile.Length;
                    // The nearest larger offset ends the block. Offsets 10, 0 and 50 in an 80-byte
                    // file give blocks of 40 and 30 bytes. Two entries that share one offset each
                    // get the same bytes.
                    foreach (long lN in lNOffsets) if (lN > lNOffsets[i] && lN < lNEnd) lNEnd = lN;

                    lOBlock.Stored = fSlice(pyFile, lNOffsets[i], (int)(lNEnd - lNOffsets[i]));
                    lOBlock.Room = lOBlock.Stored.Length;
                }
                // Keeping the read offset as the order makes ToBytes lay out unchanged blocks in
                // their old order.
                lOBlock.Order = lNOffsets[i];
                miNextOrder = Math.Max(miNextOrder, lOBlock.Order + 1);
                mOBlocks.Add(lOBlock);
            }
        }

        private void fReadUw2(byte[] pyFile, int piCount) {
            Unused = BitConverter.ToUInt32(pyFile, 2);

            for (int i = 0; i < piCount; i++) {
                // The four tables start at 6, 6 + 4n, 6 + 8n and 6 + 12n. With ten blocks that is
                // 6, 46, 86 and 126, and the blocks follow from 166.
                long lNOffset = BitConverter.ToUInt32(pyFile, 6 + (4 * i));
                int lNLength = (int)BitConverter.ToUInt32(pyFile, 6 + (8 * piCount) + (4 * i));
                Block lOBlock = new Block {
                    Present = lNOffset != 0,
                    Flags = (int)BitConverter.ToUInt32(pyFile, 6 + (4 * piCount) + (4 * i)),
                    Room = (int)BitConverter.ToUInt32(pyFile, 6 + (12 * piCount) + (4 * i)),
                }; if (lOBlock.Present) {
                    // A block that would run past the end of the file is read as empty.
                    lOBlock.Stored = lNOffset + lNLength <= pyFile.Length ? fSlice(pyFile, lNOffset, lNLength) : new byte[0];

                    // A block with more room than it uses keeps the unused part in the file; the
                    // header says how long the block really is and the rest is leftover.
                    if (lOBlock.Room > lOBlock.Stored.Length && lNOffset + lOBlock.Room <= pyFile.Length) lOBlock.Leftover = fSlice(pyFile, lNOffset, lOBlock.Room);
                }
                // Absent blocks get order 0 here as well.
                lOBlock.Order = lNOffset;
                miNextOrder = Math.Max(miNextOrder, lNOffset + 1);
                mOBlocks.Add(lOBlock);
            }
        }

        public int BlockCount => mOBlocks.Count;

        public bool IsPresent(int piBlock) => mOBlocks[piBlock].Present;

        public int FlagsOf(int piBlock) => mOBlocks[piBlock].Flags;

        public bool IsCompressed(int piBlock) => (mOBlocks[piBlock].Flags & CompressedFlag) != 0;

        /// <summary>How many bytes the block takes on disk right now, excluding any room.</summary>
        public int StoredLength(int piBlock) => mOBlocks[piBlock].Stored?.Length ?? 0;

        /// <summary>How many bytes the block may take without having to move</summary>
        public int RoomOf(int piBlock) => mOBlocks[piBlock].Room;

        /// <summary>
        /// The length a compressed block declares before its stream, or -1 when the block is not
        /// compressed.
        /// </summary>
        public int DeclaredLength(int piBlock) {
            Block lOBlock = mOBlocks[piBlock];
            // This needs the flag and at least the four prefix bytes.
            if (!IsCompressed(piBlock) || lOBlock.Stored == null || lOBlock.Stored.Length < LengthPrefixSize) return -1;
            return (int)BitConverter.ToUInt32(lOBlock.Stored, 0);
        }

        /// <summary>The LZSS stream of a compressed block as the game would hand it to
        /// <see cref="UWLzss.Decode"/>: what follows the length prefix, room excluded.</summary>
        public byte[] StoredStream(int piBlock) {
            Block lOBlock = mOBlocks[piBlock];
            if (!IsCompressed(piBlock) || lOBlock.Stored == null || lOBlock.Stored.Length < LengthPrefixSize) return null;
            return fSlice(lOBlock.Stored, LengthPrefixSize, lOBlock.Stored.Length - LengthPrefixSize);
        }

        /// <summary>
        /// The uncompressed bytes of a block. The block stays as it is: decoding happens once and is
        /// kept, because most blocks are read more often than they are written.
        /// </summary>
        public byte[] ReadBlock(int piBlock) {
            Block lOBlock = mOBlocks[piBlock];
            // Absent or empty blocks read as empty and nothing is cached for them.
            if (!lOBlock.Present || lOBlock.Stored == null || lOBlock.Stored.Length == 0) return new byte[0];

            if (lOBlock.Data == null) {
                // An uncompressed block caches its stored array itself. A compressed one decodes
                // to its declared length.
                lOBlock.Data = IsCompressed(piBlock) && lOBlock.Stored.Length >= LengthPrefixSize
                    ? UWLzss.Decode(lOBlock.Stored, LengthPrefixSize, lOBlock.Stored.Length - LengthPrefixSize, DeclaredLength(piBlock))
                    : lOBlock.Stored;
            }
            // A copy is handed out so the caller cannot change the cached bytes.
            return (byte[])lOBlock.Data.Clone();
        }

        /// <summary>
        /// Replace the contents of a block. A block already placed stays where it is while it fits its
        /// room; a new one, or one that does not fit, goes at the end, with extra room when its flags
        /// ask for it.
        /// </summary>
        public void WriteBlock(int piBlock, byte[] pyData, int piFlagsForNew = 0) {
            Block lOBlock = mOBlocks[piBlock];
            byte[] lyData = pyData ?? new byte[0];

            // Only an absent UW2 block takes piFlagsForNew; a present one keeps its flags.
            if (!lOBlock.Present && Layout == LayoutEnum.Uw2) lOBlock.Flags = piFlagsForNew;

            bool lBMoves = !lOBlock.Present;
            byte[] lyStored = lyData;

            if (Layout == LayoutEnum.Uw2) {
                // Empty data is never compressed.
                byte[] lyCompressed = (lOBlock.Flags & CompressFlag) != 0 && lyData.Length != 0
                    ? UWLzss.Encode(lyData)
                    : null;

                // The compressed stream is kept only when it is strictly shorter than the data.
                // Otherwise the raw bytes are stored and CompressedFlag is cleared.
                if (lyCompressed != null && lyCompressed.Length < lyData.Length) {
                    lyStored = new byte[LengthPrefixSize + lyCompressed.Length];
                    BitConverter.GetBytes((uint)lyData.Length).CopyTo(lyStored, 0);
                    lyCompressed.CopyTo(lyStored, LengthPrefixSize);
                    lOBlock.Flags |= CompressedFlag;
                }
                else lOBlock.Flags &= ~CompressedFlag;

                bool lBRoom = (lOBlock.Flags & RoomFlag) != 0;
                // The block stays put when it has RoomFlag and fits its room, or, without
                // RoomFlag, exactly fills it. Otherwise it moves to the end with new room: 200
                // stored bytes with RoomFlag get 230, and 10 get 11.
                if (lBMoves || !((lBRoom && lyStored.Length <= lOBlock.Room) || lyStored.Length == lOBlock.Room)) {
                    lOBlock.Room = lyStored.Length + (lBRoom ? RoomPercent * lyStored.Length / 100 : 0);
                    lOBlock.Order = miNextOrder++;
                    // The old leftover belongs to the old place and is dropped along with it.
                    lOBlock.Leftover = null;
                }
            }
            else {
                // UW1 leaves no room: a block whose length changes goes to the end.
                if (lBMoves || lyStored.Length != lOBlock.Room) lOBlock.Order = miNextOrder++;
                lOBlock.Room = lyStored.Length;
            }

            // The leftover read from the file is kept when the new stream is no longer than it, so
            // the block is written out with its whole room.
            if (lOBlock.Leftover != null && lOBlock.Leftover.Length >= lyStored.Length) lyStored.CopyTo(lOBlock.Leftover, 0);

            lOBlock.Present = true;
            // Stored and Data are copies, so later changes to the caller's array do not reach the
            // archive. Data is cached so ReadBlock does not decode again.
            lOBlock.Stored = (byte[])lyStored.Clone();
            lOBlock.Data = (byte[])lyData.Clone();
        }

        /// <summary>
        /// The file: the table followed by the blocks in the order they were put, UW1's each as long
        /// as it is stored, UW2's each as long as its room.
        /// </summary>
        public byte[] ToBytes() {
            int lNCount = mOBlocks.Count;
            // UW1's table is a word plus one doubleword per block. UW2's is a word, a doubleword,
            // and four doublewords per block. Ten blocks give 42 and 166 bytes.
            int lNHeader = Layout == LayoutEnum.Uw1 ? 2 + 4 * lNCount : 6 + 16 * lNCount;

            long lNTotal = lNHeader;
            // UW2 reserves the larger of room and stored length, so a block longer than its room
            // still fits.
            foreach (Block lOBlock in mOBlocks) if (lOBlock.Present) lNTotal += Layout == LayoutEnum.Uw1 ? lOBlock.Stored.Length : Math.Max(lOBlock.Room, lOBlock.Stored.Length);

            byte[] lyFile = new byte[lNTotal];
            int lNAt = lNHeader;
            BitConverter.GetBytes((ushort)lNCount).CopyTo(lyFile, 0);
            if (Layout == LayoutEnum.Uw2) BitConverter.GetBytes(Unused).CopyTo(lyFile, 2);

            List<int> lONext = new List<int>();
            for (int i = 0; i < lNCount; i++) if (mOBlocks[i].Present) lONext.Add(i);

            // Ties in order fall back to table index, which keeps the layout fixed when two blocks
            // share an offset.
            lONext.Sort((piOne, piOther) => mOBlocks[piOne].Order != mOBlocks[piOther].Order ? mOBlocks[piOne].Order.CompareTo(mOBlocks[piOther].Order) : piOne.CompareTo(piOther));

            int[] lNOffsets = new int[lNCount];
            foreach (int lN in lONext) {
                Block lOBlock = mOBlocks[lN];
                // Where a UW2 leftover exists it is written in place of Stored, which keeps the
                // file's bytes past the stored length.
                lNOffsets[lN] = lNAt;
                (Layout == LayoutEnum.Uw2 && lOBlock.Leftover != null ? lOBlock.Leftover : lOBlock.Stored).CopyTo(lyFile, lNAt);
                lNAt += Layout == LayoutEnum.Uw1 ? lOBlock.Stored.Length : Math.Max(lOBlock.Room, lOBlock.Stored.Length);
            }

            for (int i = 0; i < lNCount; i++) {
                Block lOBlock = mOBlocks[i];
                // An absent block is written with offset 0, the mark that reading uses for it.
                int lNOffset = lOBlock.Present ? lNOffsets[i] : 0;
                if (Layout == LayoutEnum.Uw1) BitConverter.GetBytes((uint)lNOffset).CopyTo(lyFile, 2 + 4 * i);
                else {
                    BitConverter.GetBytes((uint)lNOffset).CopyTo(lyFile, 6 + 4 * i);
                    BitConverter.GetBytes((uint)lOBlock.Flags).CopyTo(lyFile, 6 + 4 * lNCount + 4 * i);
                    // The length table holds the stored length; the room goes in its own table.
                    BitConverter.GetBytes((uint)(lOBlock.Stored?.Length ?? 0)).CopyTo(lyFile, 6 + 8 * lNCount + 4 * i);
                    BitConverter.GetBytes((uint)lOBlock.Room).CopyTo(lyFile, 6 + 12 * lNCount + 4 * i);
                }
            }
            return lyFile;
        }

        private static byte[] fSlice(byte[] pyFrom, long piOffset, int piLength) {
            // A negative length gives an empty slice.
            byte[] lyTo = new byte[Math.Max(0, piLength)];
            Array.Copy(pyFrom, piOffset, lyTo, 0, lyTo.Length);
            return lyTo;
        }

        /// <summary>
        /// One entry of the table: the bytes as stored, the room read with them, the contents they
        /// decode to once read, and the order in which it goes into the file.
        /// </summary>
        private sealed class Block {
            public bool Present;
            public int Flags;
            public int Room;
            public byte[] Stored;
            public byte[] Leftover;
            public byte[] Data;
            /// <summary>
            /// This is either the offset read from the file or a number from miNextOrder. ToBytes
            /// writes blocks in rising order.
            /// </summary>
            public long Order;
        }
    }
}
