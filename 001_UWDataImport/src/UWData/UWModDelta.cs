using System;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The delta format of a .uwmod: what turns an original file into the file a mod makes of it.
    /// </summary>
    /// <remarks>
    /// A delta starts with "UWD2", the original's length and the result's length, followed by a
    /// string of ops. Every number is a varint, a zigzag one when it is signed; 0 ends the string.
    /// <para>
    /// <b>COPY off:signed len:varint</b> - the original from <c>off</c> (the end of the last copy,
    /// starting at 0, plus the signed number), for <c>len</c> bytes, to the result.<br/>
    /// <b>ADD len:varint bytes</b> - <c>len</c> bytes of the delta itself, to the result.<br/>
    /// <b>BLOCK block:varint mode:byte ops... end</b> - a block of the original archive (decoded
    /// with UWLzss when its flags say it is packed), and the ops after it, which read that block;
    /// their result is the new block (mode 1 stores it LZSS-coded after its 4-byte size, mode 0 plain).
    /// </para>
    /// Everything is bounds-checked - a broken delta is an exception.
    /// </remarks>
    public static class UWModDelta
    {
        /// <summary>
        /// The original must have exactly the length the header names. The result is allocated at
        /// its promised length up front, and any fault in the delta is an InvalidDataException.
        /// Example: "UWD2", 0x0A, 0x0C means a 10-byte original and a 12-byte result.
        /// </summary>
        public static byte[] Apply(byte[] pyOriginal, byte[] pyDelta)
        {
            if (pyOriginal == null || pyDelta == null)
                throw new InvalidDataException("no original or no delta");
            Reader oReader = new Reader(pyDelta);
            // The magic is checked byte by byte before any number is read.
            foreach (byte lbMagic in msMagic)
                if (oReader.Byte() != lbMagic)
                    throw new InvalidDataException("not a delta (UWD2)");
            long lOriginalLength = oReader.Unsigned();
            long lTargetLength = oReader.Unsigned();
            // The delta holds no fingerprint of the original, so the length is the only check made
            // here.
            if (lOriginalLength != pyOriginal.Length)
                throw new InvalidDataException("made from a file of " + lOriginalLength +
                    " bytes, not " + pyOriginal.Length);
            // Unsigned never returns more than int.MaxValue, so the promised length always fits an
            // array.
            byte[] lyOutput = new byte[lTargetLength];
            int liPosition = 0;
            // The position comes back by ref, so the final check sees how far the ops really
            // wrote.
            fRun(oReader, pyOriginal, lyOutput, ref liPosition);
            // Bytes after the closing 0 are refused, not ignored.
            if (!oReader.AtEnd)
                throw new InvalidDataException("bytes after the delta's end");
            // Ops that stop short would leave zeroes in the tail of the result; this makes that an
            // error.
            if (liPosition != lyOutput.Length)
                throw new InvalidDataException("gives " + liPosition + " bytes, not the " +
                    lTargetLength + " it promises");
            return lyOutput;
        }

        /// <summary>One run of ops, to a 0.</summary>
        private static void fRun(Reader pOReader, byte[] pySource, byte[] pyOutput, ref int piPos)
        {
            // Each run starts its copy cursor at 0. A COPY offset is relative to where the
            // previous COPY ended. Example: COPY +10 len 5 reads 10..14, then COPY -3 len 2 reads
            // 12..13.
            long liCopyFrom = 0;
            while (true)
            {
                byte lbOp = pOReader.Byte();
                if (lbOp == OpEnd)
                    return;
                if (lbOp == OpCopy)
                {
                    long lFrom = liCopyFrom + pOReader.Signed();
                    long lLength = pOReader.Unsigned();
                    // Both bounds are checked before Array.Copy, so a broken delta ends in
                    // InvalidDataException and not in an argument exception.
                    if (lFrom < 0 || lFrom + lLength > pySource.Length)
                        throw new InvalidDataException("copies from outside the original");
                    if (piPos + lLength > pyOutput.Length)
                        throw new InvalidDataException("writes past its promised length");
                    Array.Copy(pySource, lFrom, pyOutput, piPos, lLength);
                    // The cast keeps the value, since the length fits inside an int-sized output.
                    piPos += (int)lLength;
                    // Only COPY moves the cursor; ADD leaves it where it was.
                    liCopyFrom = lFrom + lLength;
                    continue;
                }
                if (lbOp == OpAdd)
                {
                    long lLength = pOReader.Unsigned();
                    if (piPos + lLength > pyOutput.Length)
                        throw new InvalidDataException("writes past its promised length");
                    // Bytes throws when the delta holds fewer than len bytes.
                    pOReader.Bytes(pyOutput, piPos, (int)lLength);
                    piPos += (int)lLength;
                    continue;
                }
                if (lbOp != OpBlock)
                    throw new InvalidDataException("unknown op 0x" + lbOp.ToString("X2"));
                // Unsigned caps the number at int.MaxValue, so the cast keeps it; fReadBlock
                // refuses an index the archive lacks.
                int liBlock = (int)pOReader.Unsigned();
                byte lbMode = pOReader.Byte();
                // The block comes from the whole original archive, not from the output written so
                // far.
                byte[] lyBlock = fReadBlock(pySource, liBlock);
                MemoryStream oInBlock = new MemoryStream();
                // The decoded block may grow to 1 MiB, or to 16 times the output still unwritten
                // if that is larger. Example: 100 bytes left gives 1,048,576; 1,000,000 left gives
                // 16,000,000.
                long liBlockCap = Math.Max(1024 * 1024, (pyOutput.Length - piPos) * 16L);
                // The nested ops read the decoded block and start their own copy cursor at 0.
                fRunNested(pOReader, lyBlock, oInBlock, liBlockCap);
                byte[] lyNew = oInBlock.ToArray();
                byte[] lyStored;
                // Mode 1 writes the plain size as 4 little-endian bytes and then the LZSS bytes.
                // This is the layout fReadBlock decodes for a packed block. Example: a 300-byte
                // block starts 2C 01 00 00.
                if (lbMode == 1)
                {
                    byte[] lyCoded = UWLzss.Encode(lyNew);
                    lyStored = new byte[lyCoded.Length + 4];
                    lyStored[0] = (byte)lyNew.Length;
                    lyStored[1] = (byte)(lyNew.Length >> 8);
                    lyStored[2] = (byte)(lyNew.Length >> 16);
                    lyStored[3] = (byte)(lyNew.Length >> 24);
                    Array.Copy(lyCoded, 0, lyStored, 4, lyCoded.Length);
                }
                else if (lbMode == 0)
                    lyStored = lyNew;
                else
                    throw new InvalidDataException("unknown block mode " + lbMode);
                // The stored length is known only after encoding, so the output bound is checked
                // this late.
                if (piPos + lyStored.Length > pyOutput.Length)
                    throw new InvalidDataException("writes past its promised length");
                Array.Copy(lyStored, 0, pyOutput, piPos, lyStored.Length);
                piPos += lyStored.Length;
            }
        }

        /// <summary>The ops inside a block, to their 0; no new BLOCK nests in it.</summary>
        private static void fRunNested(Reader pOReader, byte[] pySource, MemoryStream pOOut, long piCap)
        {
            long liCopyFrom = 0;
            while (true)
            {
                byte lbOp = pOReader.Byte();
                if (lbOp == OpEnd)
                    return;
                if (lbOp == OpCopy)
                {
                    long lFrom = liCopyFrom + pOReader.Signed();
                    long lLength = pOReader.Unsigned();
                    if (lFrom < 0 || lFrom + lLength > pySource.Length)
                        throw new InvalidDataException("copies from outside the original block");
                    // The size cap is checked before each write, so the MemoryStream never grows
                    // past it.
                    if (pOOut.Length + lLength > piCap)
                        throw new InvalidDataException("a block grows past any sensible size");
                    pOOut.Write(pySource, (int)lFrom, (int)lLength);
                    liCopyFrom = lFrom + lLength;
                    continue;
                }
                // Inside a block only COPY and ADD are accepted; a BLOCK there is refused like an
                // unknown op.
                if (lbOp != OpAdd)
                    throw new InvalidDataException("op 0x" + lbOp.ToString("X2") + " is not allowed inside a block");
                long liLength = pOReader.Unsigned();
                if (pOOut.Length + liLength > piCap)
                    throw new InvalidDataException("a block grows past any sensible size");
                // The buffer is at most the cap. Bytes throws if the delta ends before it is
                // filled.
                byte[] lySmall = new byte[liLength];
                pOReader.Bytes(lySmall, 0, (int)liLength);
                pOOut.Write(lySmall, 0, lySmall.Length);
            }
        }

        /// <summary>The decoded block <paramref name="piBlock"/> of an archive of the second game.</summary>
        private static byte[] fReadBlock(byte[] pyArchive, int piBlock)
        {
            // The archive is read as a 2-byte little-endian count, then from offset 6 three tables
            // of 4-byte entries: offsets, flags, stored sizes. Example: for 3 blocks they start at
            // 6, 18 and 30.
            if (pyArchive.Length < 6)
                throw new InvalidDataException("reads a block, but the original is no archive");
            int liCount = pyArchive[0] | (pyArchive[1] << 8);
            // A count of 0 is no archive. The head must leave 16 bytes a block after its first 6.
            if (liCount == 0 || 6 + 16L * liCount > pyArchive.Length)
                throw new InvalidDataException("reads a block, but the original is no archive of the second game");
            if (piBlock < 0 || piBlock >= liCount)
                throw new InvalidDataException("reads block " + piBlock + ", which the original lacks");
            uint lOffset = fU32(pyArchive, 6 + 4 * piBlock);
            uint lFlags = fU32(pyArchive, 6 + 4 * liCount + 4 * piBlock);
            uint lStored = fU32(pyArchive, 6 + 8 * liCount + 4 * piBlock);
            // An offset of 0 counts as an absent block. The sum is done in ulong, so a large
            // stored size cannot wrap past the bound.
            if (lOffset == 0 || lOffset + (ulong)lStored > (ulong)pyArchive.Length)
                throw new InvalidDataException("reads block " + piBlock + ", which the original lacks");
            // Flag bit 0x02 marks a packed block; without it the stored bytes are the block.
            if ((lFlags & 0x02) == 0)
            {
                byte[] lyPlain = new byte[(int)lStored];
                Array.Copy(pyArchive, (int)lOffset, lyPlain, 0, (int)lStored);
                return lyPlain;
            }
            // A packed block needs at least its 4-byte size in front.
            if (lStored < 4)
                throw new InvalidDataException("block " + piBlock + " of the original cannot be read");
            // The size in front is the decoded length that Decode is asked to produce.
            int liSize = (int)fU32(pyArchive, (int)lOffset);
            return UWLzss.Decode(pyArchive, (int)lOffset + 4, (int)lStored - 4, liSize);
        }

        private static uint fU32(byte[] pyData, int piAt)
        {
            // Little-endian: the byte at piAt is the lowest.
            return (uint)(pyData[piAt] | (pyData[piAt + 1] << 8) |
                         (pyData[piAt + 2] << 16) | (pyData[piAt + 3] << 24));
        }

        /// <summary>Reads numbers and bytes of a delta; running out of it is an exception.</summary>
        private sealed class Reader
        {
            private readonly byte[] myData;
            private int miPos;

            public Reader(byte[] pyData) { myData = pyData; }

            /// <summary>
            /// True only once every byte of the delta has been consumed.
            /// </summary>
            public bool AtEnd { get { return miPos == myData.Length; } }

            public byte Byte()
            {
                if (miPos >= myData.Length)
                    throw new InvalidDataException("the delta ends early");
                return myData[miPos++];
            }

            /// <summary>A varint: 7 bits a byte, its high bit set while more bytes follow.</summary>
            public long Unsigned()
            {
                ulong ulValue = fVarint();
                // Lengths and positions are cast to int, so anything above int.MaxValue is refused
                // here.
                if (ulValue > int.MaxValue)
                    throw new InvalidDataException("a number in the delta is too large");
                return (long)ulValue;
            }

            /// <summary>A zigzag varint, for a copy whose source jumps ahead or back.</summary>
            public long Signed()
            {
                ulong ulValue = fVarint();
                // Zigzag: 0→0, 1→-1, 2→1, 3→-2; so 5 gives -3 and 6 gives 3.
                long lValue = (long)(ulValue >> 1) ^ -((long)ulValue & 1);
                if (lValue > int.MaxValue || lValue < -int.MaxValue)
                    throw new InvalidDataException("a number in the delta is too large");
                return lValue;
            }

            private ulong fVarint()
            {
                ulong ulValue = 0;
                int liShift = 0;
                while (true)
                {
                    // Ten bytes at most are read (shifts 0 to 63), so an endless run of
                    // continuation bits ends in an exception.
                    if (liShift > 63)
                        throw new InvalidDataException("a number in the delta is too long");
                    byte lbByte = Byte();
                    // Example: bytes AC 02 give 0x2C + (2 << 7) = 44 + 256 = 300.
                    ulValue |= (ulong)(lbByte & 0x7F) << liShift;
                    if ((lbByte & 0x80) == 0)
                        return ulValue;
                    liShift += 7;
                }
            }

            public void Bytes(byte[] pyTarget, int piAt, int piLength)
            {
                if (piLength < 0 || miPos + piLength > myData.Length)
                    throw new InvalidDataException("the delta ends early");
                Array.Copy(myData, miPos, pyTarget, piAt, piLength);
                miPos += piLength;
            }
        }

        // The delta's magic, its ops, and the block modes.
        private static readonly byte[] msMagic = { (byte)'U', (byte)'W', (byte)'D', (byte)'2' };
        private const byte OpEnd = 0;
        private const byte OpCopy = 1;
        private const byte OpAdd = 2;
        private const byte OpBlock = 3;
        private const byte BlockPlain = 0;
        private const byte BlockLzss = 1;
    }
}
