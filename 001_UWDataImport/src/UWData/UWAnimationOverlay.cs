using System;
using System.Collections.Generic;

namespace UWDataImport.UWData {
    // PORT OF: uw/include/animationoverlay.h, uw/audio/animationoverlay.c, uw/audio/animate.c
    public sealed class UWAnimationOverlay {
        /// <summary>
        /// The 64 entries of 6 bytes fill the 384-byte block exactly.
        /// </summary>
        public const int BlockLength = 384;
        public const int MaxEntries = 64;
        public const int EntryLength = 6;

        // Length is in game turns; -1 runs the cycle out forever.
        public const int Forever = -1;

        // Set in class_flags: the object is removed when its cycle ends.
        public const int RemoveAtEndFlag = 0x20;

        public enum Fate {
            Forever,        // runs without end
            ExpiresAndGoes, // removed when its length runs out
            ExpiresAndStops,// stops where it stands when its length runs out
            StandsStill     // has no entry
        }
        /// <summary>
        /// The length stays Forever unless an entry with a length of zero or more is found; a
        /// loaded block without the object's entry gives StandsStill.
        /// </summary>
        public Fate GetFate(
            UWObject  pOObject,
            bool      pbFromLevelData,
            int       piClassFlags,
            out int   piLengthTicks)
        {
            piLengthTicks = Forever;

            // Only objects read from the level data have entries here.
            if (!IsLoaded ||
                !pbFromLevelData ||
                pOObject == null)
            {
                return Fate.Forever;
            }

            Entry OEntry = Find(pOObject);

            if (OEntry == null)
                return Fate.StandsStill;

            if (OEntry.Length < 0)
                return Fate.Forever;

            piLengthTicks = OEntry.Length;

            return (piClassFlags & RemoveAtEndFlag) != 0
                ? Fate.ExpiresAndGoes
                : Fate.ExpiresAndStops;
        }
        public bool IsLoaded { get; private set; }

        private readonly byte[] myRaw = new byte[BlockLength];

        public readonly List<Entry> Entries = new List<Entry>();

        // The object is found through its masterlist index; a block from general.dat has
        // no masterlist, so the index is all the entry carries for a later save.
        public static UWAnimationOverlay Load(byte[] pyData, int piOffset, List<UWObject> pOMasterlist) {
            UWAnimationOverlay OOverlay = new UWAnimationOverlay();

            // An offset of zero or less, or a block running past the data, leaves the overlay
            // unloaded and empty, so every fate reads Forever.
            if (pyData == null || piOffset <= 0 || piOffset + BlockLength > pyData.Length) {
                return OOverlay;
            }

            // The raw bytes are kept so a save writes back the bits this code does not read.
            Array.Copy(pyData, piOffset, OOverlay.myRaw, 0, BlockLength);
            OOverlay.IsLoaded = true;

            for (int iEntry = 0; iEntry < MaxEntries; iEntry++) {
                int iSlot = iEntry * EntryLength;

                int iWord        = UWBinary.ReadU16(OOverlay.myRaw, iSlot);
                // The index sits above the low six bits: a word of 0x0A40 gives index 41.
                int iObjectIndex = iWord >> 6;

                // A zero index ends the list; slots after it are not read.
                if (iObjectIndex == 0)
                    break;

                // An index past the masterlist leaves Object null, and ObjectIndex alone carries
                // the entry. The length is read back as signed 16 bits, so 0xFFFF becomes -1,
                // which is Forever.
                OOverlay.Entries.Add(new Entry {
                    Object      = pOMasterlist != null && iObjectIndex < pOMasterlist.Count
                        ? pOMasterlist[iObjectIndex]
                        : null,
                    ObjectIndex = iObjectIndex,
                    Length      = (short)UWBinary.ReadU16(OOverlay.myRaw, iSlot + 2),
                    TileX       = OOverlay.myRaw[iSlot + 4],
                    TileY       = OOverlay.myRaw[iSlot + 5]
                });
            }

            return OOverlay;
        }

        public bool Add(UWObject pOObject, int piLength, int piTileX, int piTileY) {
            if (pOObject == null)
                return false;

            // The object keeps one entry at a time, so a new one replaces the old.
            Remove(pOObject);

            // The old entry goes first, so replacing an object's entry succeeds even when all 64
            // slots are in use.
            if (Entries.Count >= MaxEntries)
                return false;

            // ObjectIndex stays 0 here; Serialize asks pFIndexOf for the index of any entry that
            // holds an object.
            Entries.Add(new Entry {
                Object   = pOObject,
                Length   = piLength,
                TileX    = piTileX,
                TileY    = piTileY
            });

            return true;
        }
        public bool Remove(UWObject pOObject) {
            return pOObject != null && Entries.RemoveAll(pOEntry => pOEntry.Object == pOObject) > 0;
        }
        public Entry Find(UWObject pOObject) {
            if (pOObject == null)
                return null;

            int iIndex = Entries.FindIndex(pOEntry => pOEntry.Object == pOObject);

            if (iIndex < 0)
                return null;

            return Entries[iIndex];
        }

        public byte[] Serialize(Func<UWObject, int> pFIndexOf) {
            byte[] yData = (byte[])myRaw.Clone();

            // The low six bits of each slot's first byte are kept; the index goes above them.
            int iWritten = 0;

            foreach (Entry OEntry in Entries) {
                if (iWritten >= MaxEntries)
                    break;

                // A block from general.dat has no masterlist; the objects are read by
                // index in a level, which is what the level save writes too.
                int iObjectIndex = OEntry.Object != null
                    ? pFIndexOf?.Invoke(OEntry.Object) ?? -1
                    : OEntry.ObjectIndex;

                // With no pFIndexOf, an entry holding an object gets -1 and is left out. The index
                // must fit the ten bits above the low six, and zero would read back as the end of
                // the list.
                if (iObjectIndex <= 0 || iObjectIndex >= 1024) {
                    continue;
                }

                int iSlot = iWritten * EntryLength;

                UWBinary.Write16(yData, iSlot, (iObjectIndex << 6) | (yData[iSlot] & 0x3F));
                // A length of -1 is stored as 0xFFFF.
                UWBinary.Write16(yData, iSlot + 2, OEntry.Length & 0xFFFF);

                // Tile coordinates keep only their low byte.
                yData[iSlot + 4] = (byte)OEntry.TileX;
                yData[iSlot + 5] = (byte)OEntry.TileY;

                iWritten++;
            }

            // A zero index after the last entry ends the list.
            if (iWritten < MaxEntries) {
                // With all 64 slots written there is no room for the end mark; the loader stops
                // after 64 anyway.
                int iSlot = iWritten * EntryLength;
                UWBinary.Write16(yData, iSlot, yData[iSlot] & 0x3F);
            }

            return yData;
        }

        public sealed class Entry {
            public UWObject Object;
            public int      ObjectIndex;
            public int      Length;
            public int      TileX;
            public int      TileY;
        }
    }
}
