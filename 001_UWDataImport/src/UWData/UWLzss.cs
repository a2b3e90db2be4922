/*
 * Packs and unpacks byte blocks with LZSS over a 4096-byte ring. Decode reads flag bytes, each
 * governing the next eight items, and for each item either copies one literal byte or replays
 * three to eighteen bytes from the ring. Encode hands its data to a private Encoder. The Encoder's
 * Run fills the ring with spaces and writes new bytes from position 4078, the same start Decode
 * uses, and finds matches through fInsert and fDelete. Those two keep one search tree per leading
 * byte over the ring positions in the current window.
 */
using System;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// LZSS compression: a 4096-byte ring buffer prefilled with spaces, matches of three to
    /// eighteen bytes stored as a twelve-bit position and a four-bit length, and literals and
    /// references gathered in groups of eight behind a flag byte.
    /// </summary>
    public static class UWLzss
    {
        /// <summary>
        /// Must stay a power of two: positions wrap with &amp; (RingSize - 1), and a reference has
        /// only twelve bits for a position.
        /// </summary>
        private const int RingSize = 4096;
        /// <summary>
        /// Longest match, and also the lookahead size, so new bytes start at RingSize - MaxMatch =
        /// 4078 in both Decode and the encoder.
        /// </summary>
        private const int MaxMatch = 18;
        /// <summary>
        /// Matches of this length or shorter are sent as literals, because a reference costs two
        /// bytes. Stored lengths are offset by Threshold + 1, so a nibble of 0..15 means 3..18.
        /// </summary>
        private const int Threshold = 2;

        /// <summary>Decodes piCount bytes of the body; piExpectedLength is the declared original length.</summary>
        public static byte[] Decode(byte[] pySource, int piOffset, int piCount, int piExpectedLength)
        {
            // Only the first 4078 bytes are set to spaces; the last eighteen start as zero.
            byte[] lyRing = new byte[RingSize];
            for (int d = 0; d < RingSize - MaxMatch; d++)
            {
                lyRing[d] = 0x20;
            }

            // The expected length only sizes the stream. Output ends when the input runs out, not
            // at this length. Math.Max keeps a negative length away from the constructor, which
            // rejects negative capacities.
            MemoryStream lOOutput = new MemoryStream(Math.Max(piExpectedLength, 0));
            int liRingHead = RingSize - MaxMatch;
            // Clamped to the array, so an oversized count reads no further than the end of the
            // source.
            int liEnd = Math.Min(pySource.Length, piOffset + piCount);
            int liCursor = piOffset;

            // Starting at zero makes the first pass read a flag byte.
            int liFlags = 0;
            for (; ; )
            {
                liFlags >>= 1;
                // Each flag byte is loaded with 0xff00 above it, and every shift moves one of
                // those ones into bit 8. After eight shifts bit 8 is clear and the next flag byte
                // is read. For flag byte 0x05 the items are literal, reference, literal, then five
                // references.
                if ((liFlags & 0x100) == 0)
                {
                    if (liCursor >= liEnd)
                    {
                        break;
                    }

                    liFlags = pySource[liCursor++] | 0xff00;
                }

                // A set flag bit means one literal byte; a clear bit means a two-byte ring
                // reference.
                if ((liFlags & 1) != 0)
                {
                    if (liCursor >= liEnd)
                    {
                        break;
                    }

                    byte lyLiteral = pySource[liCursor++];
                    // The literal goes to both the output and the ring, so later references can
                    // reach it.
                    lOOutput.WriteByte(lyLiteral);
                    lyRing[liRingHead] = lyLiteral;
                    liRingHead = (liRingHead + 1) & (RingSize - 1);
                }
                else
                {
                    // A reference needs both of its bytes; a lone trailing byte is dropped and
                    // decoding stops.
                    if (liCursor + 1 >= liEnd)
                    {
                        break;
                    }

                    int liLow = pySource[liCursor++];
                    int liHigh = pySource[liCursor++];
                    // The twelve-bit position is the low byte plus the high byte's top nibble. For
                    // bytes 0x34, 0x5A the position is 0x534 = 1332 and the length is 0xA + 3 =
                    // 13.
                    int liOffset = liLow | ((liHigh & 0xf0) << 4);
                    int liLength = (liHigh & 0x0f) + Threshold + 1;
                    // Each copied byte is written at the head at once, so a reference may overlap
                    // the bytes it produces. A position one behind the head repeats a single byte
                    // for the whole length.
                    for (int d = 0; d < liLength; d++)
                    {
                        byte lyLiteral = lyRing[(liOffset + d) & (RingSize - 1)];
                        lOOutput.WriteByte(lyLiteral);
                        lyRing[liRingHead] = lyLiteral;
                        liRingHead = (liRingHead + 1) & (RingSize - 1);
                    }
                }
            }

            return lOOutput.ToArray();
        }

        /// <summary>The body of a compressed block for piData, without the two-byte length in front of it.</summary>
        public static byte[] Encode(byte[] pyData)
        {
            Encoder lOEncoder = new Encoder(pyData);
            return lOEncoder.Run();
        }

        /// <summary>
        /// A binary-search-tree matcher: every ring position is a node in the tree rooted at its
        /// first byte, so the longest match is found by walking down one tree and comparing.
        /// </summary>
        private sealed class Encoder
        {
            /// <summary>
            /// Position 4096 lies outside the ring and serves as the empty link. miParent has a
            /// slot at that index, so parent writes made through an empty child land there.
            /// </summary>
            private const int Nil = RingSize;
            private readonly byte[] myData;
            /// <summary>
            /// The seventeen extra bytes copy the ring's first seventeen, so comparing eighteen
            /// bytes from a position near the end reads on without masking.
            /// </summary>
            private readonly byte[] myRing = new byte[RingSize + MaxMatch - 1];
            private readonly int[] miLeft = new int[RingSize + 1];
            /// <summary>
            /// Indices 4097..4352 are one root per byte value (RingSize + 1 + byte). A root only
            /// gains a right child, because fInsert's first step compares as 1.
            /// </summary>
            private readonly int[] miRight = new int[RingSize + 257];
            /// <summary>
            /// A parent of Nil means the position is in no tree; fDelete returns at once for such a
            /// position.
            /// </summary>
            private readonly int[] miParent = new int[RingSize + 1];
            /// <summary>
            /// Set by fInsert: where the longest match for the just-inserted position starts, and
            /// its length.
            /// </summary>
            private int miMatchPosition;
            private int miMatchLength;

            public Encoder(byte[] pyData)
            {
                myData = pyData ?? new byte[0];
            }

            public byte[] Run()
            {
                MemoryStream lOOutput = new MemoryStream();
                for (int d = RingSize + 1; d <= RingSize + 256; d++)
                {
                    miRight[d] = Nil;
                }

                for (int d = 0; d < RingSize; d++)
                {
                    miParent[d] = Nil;
                }

                // A flag byte plus up to eight items of at most two bytes each: 1 + 8 * 2 = 17.
                byte[] lyGroup = new byte[17];

                // The next free byte in the group, and the flag bit of the current item.
                int liGroupEnd = 1;
                int liFlagMask = 1;
                // The head is the oldest window position, which each new byte replaces. The tail
                // is the position being encoded, with up to eighteen lookahead bytes from it.
                int liRingHead = 0;
                int liRingTail = RingSize - MaxMatch;
                int liSourceAt = 0;
                int liLength = 0;
                for (int d = liRingHead; d < liRingTail; d++)
                {
                    myRing[d] = 0x20;
                }

                while (liLength < MaxMatch && liSourceAt < myData.Length)
                {
                    myRing[liRingTail + liLength++] = myData[liSourceAt++];
                }

                // Empty input gives empty output, with no flag byte.
                if (liLength == 0)
                {
                    return lOOutput.ToArray();
                }

                // Inserting the eighteen all-space positions below the tail lets input that opens
                // with spaces match at once.
                for (int d = 1; d <= MaxMatch; d++)
                {
                    fInsert(liRingTail - d);
                }

                // Inserting the tail sets the match for the first item.
                fInsert(liRingTail);

                do
                {
                    // Near the end a match may run past the bytes that remain in the lookahead, so
                    // it is cut to that count.
                    if (miMatchLength > liLength)
                    {
                        miMatchLength = liLength;
                    }

                    // For a literal, the current flag bit is set, which Decode reads as a literal,
                    // and one byte counts as consumed.
                    if (miMatchLength <= Threshold)
                    {
                        miMatchLength = 1;
                        lyGroup[0] |= (byte)liFlagMask;
                        lyGroup[liGroupEnd++] = myRing[liRingTail];
                    }
                    else
                    {
                        // First the low byte of the position, then position bits 8..11 in the high
                        // nibble and length - 3 in the low nibble. Position 1332 with length 13
                        // gives 0x34, 0x5A.
                        lyGroup[liGroupEnd++] = (byte)miMatchPosition;
                        lyGroup[liGroupEnd++] = (byte)((((miMatchPosition >> 4) & 0xf0) | (miMatchLength - (Threshold + 1))) & 0xff);
                    }

                    // After eight items the mask shifts out to zero and the full group is written.
                    liFlagMask = (liFlagMask << 1) & 0xff;
                    if (liFlagMask == 0)
                    {
                        lOOutput.Write(lyGroup, 0, liGroupEnd);
                        lyGroup[0] = 0;
                        liGroupEnd = 1;
                        liFlagMask = 1;
                    }

                    int liScanned = miMatchLength;
                    int liPass = 0;
                    while (liPass < liScanned && liSourceAt < myData.Length)
                    {
                        byte lyByte = myData[liSourceAt++];
                        // The oldest position leaves its tree before its byte is overwritten,
                        // because tree order depends on the bytes stored at each position.
                        fDelete(liRingHead);
                        myRing[liRingHead] = lyByte;
                        // Mirrors the first seventeen bytes past the end for fInsert's
                        // comparisons.
                        if (liRingHead < MaxMatch - 1)
                        {
                            myRing[liRingHead + RingSize] = lyByte;
                        }

                        liRingHead = (liRingHead + 1) & (RingSize - 1);
                        liRingTail = (liRingTail + 1) & (RingSize - 1);
                        fInsert(liRingTail);
                        liPass++;
                    }

                    // Once the input is spent the window still slides by the consumed count and
                    // the lookahead shrinks. Positions are inserted only while bytes remain, and
                    // the outer loop ends at zero.
                    while (liPass < liScanned)
                    {
                        fDelete(liRingHead);
                        liRingHead = (liRingHead + 1) & (RingSize - 1);
                        liRingTail = (liRingTail + 1) & (RingSize - 1);
                        if (--liLength != 0)
                        {
                            fInsert(liRingTail);
                        }

                        liPass++;
                    }
                }
                while (liLength > 0);

                // Flushes a partly filled last group.
                if (liGroupEnd > 1)
                {
                    lOOutput.Write(lyGroup, 0, liGroupEnd);
                }

                return lOOutput.ToArray();
            }

            /// <summary>
            /// Walks down the tree of piAt's first byte. It goes right when the new string compares
            /// greater or equal and left when it compares smaller, and hangs piAt on the first
            /// empty child. If all eighteen bytes match a node, piAt takes that node's place and
            /// links, and the older position leaves the tree.
            /// </summary>
            private void fInsert(int piAt)
            {
                int liCompare = 1;
                int liNode = RingSize + 1 + myRing[piAt];
                miRight[piAt] = Nil;
                miLeft[piAt] = Nil;
                miMatchLength = 0;

                for (; ; )
                {
                    if (liCompare >= 0)
                    {
                        if (miRight[liNode] != Nil)
                        {
                            liNode = miRight[liNode];
                        }
                        else
                        {
                            miRight[liNode] = piAt;
                            miParent[piAt] = liNode;
                            return;
                        }
                    }
                    else
                    {
                        if (miLeft[liNode] != Nil)
                        {
                            liNode = miLeft[liNode];
                        }
                        else
                        {
                            miLeft[liNode] = piAt;
                            miParent[piAt] = liNode;
                            return;
                        }
                    }

                    // d counts matching bytes. It starts at 1 because every node in this tree
                    // shares byte 0.
                    int d = 1;
                    for (; d < MaxMatch; d++)
                    {
                        liCompare = myRing[piAt + d] - myRing[liNode + d];
                        if (liCompare != 0)
                        {
                            break;
                        }
                    }

                    // Only a strictly longer match replaces the best, so among equal lengths the
                    // first node met keeps the position.
                    if (d > miMatchLength)
                    {
                        miMatchPosition = liNode;
                        miMatchLength = d;
                        if (d >= MaxMatch)
                        {
                            break;
                        }
                    }
                }

                miParent[piAt] = miParent[liNode];
                miLeft[piAt] = miLeft[liNode];
                miRight[piAt] = miRight[liNode];
                // Either child may be Nil, in which case these writes go to miParent's spare slot.
                miParent[miLeft[liNode]] = piAt;
                miParent[miRight[liNode]] = piAt;
                // Under a root the node is always the right child.
                if (miRight[miParent[liNode]] == liNode)
                {
                    miRight[miParent[liNode]] = piAt;
                }
                else
                {
                    miLeft[miParent[liNode]] = piAt;
                }

                miParent[liNode] = Nil;
            }

            /// <summary>
            /// Removes piAt and keeps the order. With one child, that child takes piAt's place.
            /// With two, the largest node of the left subtree does.
            /// </summary>
            private void fDelete(int piAt)
            {
                if (miParent[piAt] == Nil)
                {
                    return;
                }

                int liReplacement;
                if (miRight[piAt] == Nil)
                {
                    liReplacement = miLeft[piAt];
                }
                else if (miLeft[piAt] == Nil)
                {
                    liReplacement = miRight[piAt];
                }
                else
                {
                    liReplacement = miLeft[piAt];
                    if (miRight[liReplacement] != Nil)
                    {
                        // Finds the rightmost node, splices it out by handing its left subtree to
                        // its parent, then gives it piAt's left subtree.
                        do
                        {
                            liReplacement = miRight[liReplacement];
                        }
                        while (miRight[liReplacement] != Nil);

                        miRight[miParent[liReplacement]] = miLeft[liReplacement];
                        miParent[miLeft[liReplacement]] = miParent[liReplacement];
                        miLeft[liReplacement] = miLeft[piAt];
                        miParent[miLeft[piAt]] = liReplacement;
                    }

                    miRight[liReplacement] = miRight[piAt];
                    miParent[miRight[piAt]] = liReplacement;
                }

                // The replacement is Nil when piAt had no children; the parent's link then simply
                // empties.
                miParent[liReplacement] = miParent[piAt];
                if (miRight[miParent[piAt]] == piAt)
                {
                    miRight[miParent[piAt]] = liReplacement;
                }
                else
                {
                    miLeft[miParent[piAt]] = liReplacement;
                }

                miParent[piAt] = Nil;
            }
        }
    }
}
