/*
 * Round-trips data through the archive container in both game layouts, the LZSS coder and the
 * mod-delta patcher. Each test builds its input in memory and reads it back through the same type.
 * The archive tests write blocks, serialise them with ToBytes and parse the bytes with Read, so a
 * fault on either side shows up as a mismatch. The LZSS and delta tests also feed small hand-built
 * byte sequences, and each of these pins down a single decoding rule.
 */
using System;
using System.IO;
using System.Text;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // The archive, compression and mod-delta formats that reading and writing game data rest on.
    public class FormatsTests
    {
        /// <summary>
        /// Cycles through the nine characters of "tile map ", so 300 bytes hold 33 full copies and
        /// three more bytes; the repetition gives the LZSS coder matches to find.
        /// </summary>
        private static byte[] Repeating(int piLength)
        {
            byte[] lyData = new byte[piLength];
            for (int i = 0; i < piLength; i++) lyData[i] = (byte)("tile map "[i % 9]);
            return lyData;
        }

        [Fact]
        public void SecondGameArchiveKeepsCompressedAndPlainBlocksThroughAWriteAndARead()
        {
            // Three block slots. Slot 1 is never written, and the read-back checks that it comes
            // back as absent rather than empty.
            UWArk lOArk = UWArk.Create(UWArk.LayoutEnum.Uw2, 3);
            byte[] lyPacked = Repeating(300);
            // With the compress flag, ReadBlock must return the unpacked bytes. The room flag asks
            // for spare space after the stored block, which the last assertion measures.
            lOArk.WriteBlock(0, lyPacked, UWArk.CompressFlag | UWArk.RoomFlag);
            lOArk.WriteBlock(2, new byte[] { 1, 2, 3 });

            UWArk lORead = UWArk.Read(lOArk.ToBytes(), UWArk.LayoutEnum.Uw2);

            Assert.True(lORead.IsCompressed(0));
            Assert.Equal(lyPacked, lORead.ReadBlock(0));
            Assert.False(lORead.IsPresent(1));
            Assert.Equal(new byte[] { 1, 2, 3 }, lORead.ReadBlock(2));
            // Room flag: 15 per cent more than the stored bytes.
            Assert.Equal(lORead.StoredLength(0) + lORead.StoredLength(0) * 15 / 100, lORead.RoomOf(0));
        }

        [Fact]
        public void FirstGameArchiveMovesAGrownBlockToTheEnd()
        {
            UWArk lOArk = UWArk.Create(UWArk.LayoutEnum.Uw1, 2);
            lOArk.WriteBlock(0, new byte[] { 10, 11 });
            lOArk.WriteBlock(1, new byte[] { 20 });
            UWArk lORead = UWArk.Read(lOArk.ToBytes(), UWArk.LayoutEnum.Uw1);
            // The rewrite is one byte longer than the two bytes block 0 held, so the block can't
            // stay where it was.
            lORead.WriteBlock(0, new byte[] { 10, 11, 12 });

            byte[] lyFile = lORead.ToBytes();

            // Header 2 + 4*2 = 10: block 1 keeps its place, block 0 follows it.
            Assert.Equal(10u, BitConverter.ToUInt32(lyFile, 6));
            // Offset 2 is block 0's entry and offset 6 is block 1's. Block 1 sits at 10 and holds
            // one byte, so block 0 starts at 10 + 1 = 11.
            Assert.Equal(11u, BitConverter.ToUInt32(lyFile, 2));
            Assert.Equal(new byte[] { 10, 11, 12 }, UWArk.Read(lyFile, UWArk.LayoutEnum.Uw1).ReadBlock(0));
        }

        [Fact]
        public void LzssRoundTripsAndDecodesAReferenceIntoTheSpacePrefill()
        {
            byte[] lyData = Repeating(1000);
            // The coded form of 1000 repeating bytes must be shorter, which shows that
            // back-references were emitted. Decode takes a source offset, a source length and the
            // expected output size.
            byte[] lyCoded = UWLzss.Encode(lyData);
            Assert.True(lyCoded.Length < lyData.Length);
            Assert.Equal(lyData, UWLzss.Decode(lyCoded, 0, lyCoded.Length, lyData.Length));

            // Flag byte 0 (a reference), offset 0, length 3: three prefill spaces.
            Assert.Equal(Encoding.ASCII.GetBytes("   "), UWLzss.Decode(new byte[] { 0x00, 0x00, 0x00 }, 0, 3, 3));
        }

        [Fact]
        public void ModDeltaCopiesAndAddsAndRefusesAWrongOriginal()
        {
            byte[] lyOriginal = Encoding.ASCII.GetBytes("ABCDEFGHIJ");
            // UWD2, 10 -> 6: COPY +2 len 3, ADD 3 "xyz", end.
            byte[] lyDelta = { (byte)'U', (byte)'W', (byte)'D', (byte)'2', 10, 6, 1, 4, 3, 2, 3, (byte)'x', (byte)'y', (byte)'z', 0 };

            // Copying three bytes from offset 2 of the original gives "CDE", and the add appends
            // "xyz". A nine-byte original doesn't match the declared length of 10, so it is
            // refused.
            Assert.Equal("CDExyz", Encoding.ASCII.GetString(UWModDelta.Apply(lyOriginal, lyDelta)));
            Assert.Throws<InvalidDataException>(() => UWModDelta.Apply(new byte[9], lyDelta));
            // A single extra byte after the end marker must also fail, so Apply rejects anything
            // left over after the delta ends.
            byte[] lyTrailing = new byte[lyDelta.Length + 1];
            lyDelta.CopyTo(lyTrailing, 0);
            Assert.Throws<InvalidDataException>(() => UWModDelta.Apply(lyOriginal, lyTrailing));
        }
    }
}
