/*
 * UWLevel holds one level: a 64 by 64 tile grid, a 1024-slot object master list, a texture
 * translation table, free-slot and active-mobile lists, and optional automap, map notes, timers
 * and animation overlays. Two loading constructors fill it, one from a block at an offset inside
 * raw level data with a 122-byte texture record, the other from a standalone block plus a texture
 * map, which sets IsUw2. Both need the same order: texture table, then tiles (each tile receives
 * the table), then objects (which are hung on tiles), then slot lists, then lifting airborne
 * projectiles out of tile chains. Automap and notes are loaded afterwards by separate calls, and
 * MarkTileSeen and MarkTileVisited update the automap. UWLevelBlock gives read-only, on-demand
 * decoding of a raw block's fields.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    public class UWLevel
    {
        public int LevelNumber;

        public UWTile[] TileData;

        /// <summary>
        /// Set only by the constructors; the standalone-block constructor uses 0 because its block
        /// already starts at the level data.
        /// </summary>
        readonly uint miBlockOffset = 0; // base offset of this level in the ark
        /// <summary>
        /// Has 64 entries when built from a texture record and 70 (Uw2TextureInfoCount) when built
        /// from a texture map.
        /// </summary>
        ushort[] miTextureInfos = null; //contains the translation from texture-index in the tile data to actual texture number
        readonly UWTextures mOTextures;
        /// <summary>
        /// After loading, a list index equals the object's slot number, so indices in the free and
        /// active lists refer directly into it.
        /// </summary>
        List<UWObject> mOMasterlist;

        // Underworld II texture-info block: 64 wall numbers, then 6 door textures.
        public const int Uw2TextureInfoCount = 70;

        /// <summary>
        /// Display values keep terrain in the low two bits (0 clear, 1 water, 2 lava) and a marker
        /// in bits 2 and 3 (4 door, 8 bridge, 12 stair).
        /// </summary>
        public const int MapDisplayClear = 0;
        public const int MapDisplayWater = 1;
        public const int MapDisplayLava = 2;
        public const int MapDisplayDoor = 4;
        /// <summary>
        /// Bridge is the bridge marker 8 combined with water terrain 1.
        /// </summary>
        public const int MapDisplayBridge = 9;
        public const int MapDisplayStair = 12;
        public const int MapDisplayTerrainMask = 3;
        public const int MapDisplayMarkerMask = 12;
        public const int MapDisplayBridgeMarker = 8;
        /// <summary>
        /// A stored automap key whose low four bits are 10 or more counts as seen but not yet
        /// revealed; myUndiscoveredMarkers only holds 10 to 15.
        /// </summary>
        public const int FirstUndiscoveredType = 10;

        /// <summary>
        /// Order matters: GetActiveMobileOrder reports a mobile's position in this list.
        /// </summary>
        List<int> mOActiveMobiles;
        /// <summary>
        /// Both free lists are used as stacks, so slots are taken from the end.
        /// </summary>
        List<int> mOFreeMobileSlots;
        List<int> mOFreeStaticSlots;

        public UWTile GetTile(int piTileX, int piTileY)
        {
            // Out-of-range coordinates or an unloaded grid give null rather than an exception;
            // otherwise the index is row-major, e.g. (3, 2) gives 2 * 64 + 3 = 131.
            return TileData is null || piTileX < 0 || piTileY < 0 || piTileX >= 64 || piTileY >= 64
                ? (UWTile)null
                : TileData[(piTileY * 64) + piTileX];
        }

        public List<UWObject> Masterlist => mOMasterlist;

        public ushort[] TextureInfos => miTextureInfos;

        /// <summary>Animation timer ids for this level.</summary>
        public List<int> Timers { get; private set; } = new List<int>();

        /// <summary>Per-square animation overlay keys.</summary>
        public UWAnimationOverlay Animations { get; private set; } = new UWAnimationOverlay();

        /// <summary>Projectiles airborne at the moment this level was left.</summary>
        public List<UWMobileRecord> InFlight { get; } = new List<UWMobileRecord>();

        /// <summary>
        /// Leaves TileData, the master list and the slot lists null, so GetTile returns null and
        /// the slot and automap methods return early.
        /// </summary>
        public UWLevel(int piLevelNumber)
        {
            LevelNumber = piLevelNumber;
        }

        public UWTextureMapUw2 TextureMapUw2 { get; private set; }

        public bool IsUw2 { get; private set; }

        /// <summary>
        /// The block begins with the level data at offset 0, so the slot-list readers below are
        /// given 0 as the base.
        /// </summary>
        public UWLevel(int piLevelNumber, byte[] pyBlock, byte[] pyTextureMap, UWTextures pOTextures,
            UWLevArkFile pOFile)
            : this(piLevelNumber)
        {
            IsUw2 = true;
            mOTextures = pOTextures;
            miBlockOffset = 0;
            TextureMapUw2 = UWTextureMapUw2.Read(pyTextureMap);
            // Entries 0 to 63 translate tile texture indices and entries 64 to 69 the six door
            // textures.
            miTextureInfos = new ushort[Uw2TextureInfoCount];
            for (int j = 0; j < 64; j++)
            {
                // Without a texture map the identity table is used.
                miTextureInfos[j] = (ushort)(TextureMapUw2 is null ? j : TextureMapUw2.Textures[j]);
            }

            for (int j = 0; j < 6; j++)
            {
                // With no map, the door entries become 0 to 5.
                miTextureInfos[64 + j] = (ushort)(TextureMapUw2 is null ? j : TextureMapUw2.Doors[j]);
            }
            // The first 0x4000 bytes are 4096 tiles of four bytes each; this must run after the
            // texture table is built because each UWTile receives it.
            var lyTileData = new byte[0x4000];
            System.Array.Copy(pyBlock, 0, lyTileData, 0, 0x4000);
            fLoadTileMap(lyTileData);
            // The next 0x3300 bytes (13056) hold the object records, enough for 256 records of 27
            // bytes and 768 of 8.
            lyTileData = new byte[0x3300];
            System.Array.Copy(pyBlock, 0x4000, lyTileData, 0, 0x3300);
            fLoadObjectLists(lyTileData);
            mOFreeMobileSlots = UWLevArkCodec.ReadMobileFreeList(pyBlock, 0);
            mOFreeStaticSlots = UWLevArkCodec.ReadStaticFreeList(pyBlock, 0);
            mOActiveMobiles = UWLevArkCodec.ReadActiveMobiles(pyBlock, 0);
            // Needs the master list, the tile chains and the active list all loaded, so it follows
            // them.
            fTakeFlightsOutOfTiles();
            // Animation overlay and timers.
            Animations = UWAnimationOverlay.Load(pyBlock, pOFile.OverlayOffset, mOMasterlist);
            // Read returns null when the block is shorter than the file's block size; Timers then
            // stays the empty list.
            UWLevelBlock lOBlock = UWLevelBlock.Read(pyBlock, pOFile);
            if (lOBlock is not null)
            {
                Timers = lOBlock.Timers;
            }
        }

        /// Loads the automap record, 4096 tile-code bytes.
        public void LoadAutomap(byte[] pyBlock)
        {
            // Only exactly 4096 bytes are accepted; any other input leaves the current automap
            // untouched.
            if (pyBlock is null || pyBlock.Length != 0x1000)
            {
                return;
            }
            // Cloned so later marking never writes into the caller's array.
            AutomapTiles = (byte[])pyBlock.Clone();
        }

        /// 4096-byte tile-code array, parallel to TileData. Null until loaded.
        public byte[] AutomapTiles { get; private set; }

        /// <summary>
        /// Stays null until one of the map-note loaders runs.
        /// </summary>
        public List<MapNote> MapNotes { get; private set; }

        public void LoadMapNotes(byte[] pyRawLevelData, uint piOffset)
        {
            // The end of the whole data array is the only bound, so notes are read until a record
            // fails the first-byte check.
            MapNotes = ParseMapNotes(pyRawLevelData, piOffset, pyRawLevelData.Length);
        }

        /// <summary>True for a Latin-1 letter byte (0xC0 to 0xFF, without the multiplication and division signs).</summary>
        public static bool IsLatin1Letter(int piByte)
        {
            // For example 0xD7 and 0xF7 return false, while 0xC0 and 0xFF return true.
            return piByte >= 0xC0 && piByte <= 0xFF && piByte != 0xD7 && piByte != 0xF7;
        }

        public static List<MapNote> ParseMapNotes(byte[] pyRawLevelData, uint piOffset, int piBlockEnd)
        {
            // Offset 0 means the level has no note record, giving an empty list.
            if (piOffset == 0)
            {
                return new List<MapNote>();
            }
            return fParseMapNotes(pyRawLevelData, (int)piOffset, piBlockEnd);
        }

        public static List<MapNote> ParseMapNoteBlock(byte[] pyBlock)
        {
            return fParseMapNotes(pyBlock, 0, pyBlock.Length);
        }

        /// <summary>Reads 54-byte note records (50 text bytes, then X and Y words) until one does not start with a letter.</summary>
        private static List<MapNote> fParseMapNotes(byte[] pyRawLevelData, int piOffset, int piBlockEnd)
        {
            var lONotes = new List<MapNote>();
            // Whole records only: 120 bytes from offset 0 give 2 notes and the 12 remaining bytes
            // are ignored.
            int liCount = (piBlockEnd - piOffset) / 54;
            for (int liNote = 0; liNote < liCount; liNote++)
            {
                int liStart = piOffset + (liNote * 54);
                // Stops at a record that would run past the array or past the stated end.
                if (liStart + 54 > pyRawLevelData.Length || liStart + 54 > piBlockEnd)
                {
                    break;
                }
                byte lyFirst = pyRawLevelData[liStart];
                // A first byte outside printable ASCII 0x20 to 0x7E that is also not a Latin-1
                // letter ends the list; later records are not examined.
                if ((lyFirst < 0x20 || lyFirst > 0x7E) && !IsLatin1Letter(lyFirst))
                {
                    break;
                }
                var lOText = new System.Text.StringBuilder();
                // The text ends at the first zero byte or after 50 bytes; each byte becomes the
                // character with the same code point.
                for (int liChar = 0; liChar < 50 && pyRawLevelData[liStart + liChar] != 0; liChar++)
                {
                    lOText.Append((char)pyRawLevelData[liStart + liChar]);
                }
                // The raw 50 bytes are kept as well, including any bytes after the terminator.
                var lyTextField = new byte[50];
                Array.Copy(pyRawLevelData, liStart, lyTextField, 0, lyTextField.Length);
                lONotes.Add(new MapNote
                {
                    Text = lOText.ToString(),
                    X = pyRawLevelData[liStart + 50] | (pyRawLevelData[liStart + 51] << 8),
                    Y = pyRawLevelData[liStart + 52] | (pyRawLevelData[liStart + 53] << 8),
                    TextField = lyTextField
                });
            }
            return lONotes;
        }

        public void LoadAnimations(byte[] pyRawLevelData, uint piOffset)
        {
            // Replaces the current overlay; the master list passed is null if no objects were
            // loaded.
            Animations = UWAnimationOverlay.Load(pyRawLevelData, (int)piOffset, mOMasterlist);
        }

        public void LoadAutomap(byte[] pyRawLevelData, uint piOffset)
        {
            // Offset 0, or a record that would end past the data, leaves the current automap in
            // place.
            if (piOffset == 0 || (piOffset + 0x1000) > pyRawLevelData.Length)
            {
                return; // no automap record for this level
            }
            AutomapTiles = new byte[0x1000];
            Array.Copy(pyRawLevelData, piOffset, AutomapTiles, 0, 0x1000);
        }

        /// <summary>Ensures the automap array exists.</summary>
        public void EnsureAutomap()
        {
            if (AutomapTiles is null)
            {
                // A new array is all zero, and MarkTileSeen treats zero entries as blank.
                AutomapTiles = new byte[0x1000];
            }
        }

        /// <summary>Marks a square as known. Only a blank key is filled; never disturbs the rest.</summary>
        /// <param name="piTileX">Tile X, 0 to 63.</param>
        /// <param name="piTileY">Tile Y, 0 to 63.</param>
        /// <returns>True if the key changed.</returns>
        public bool MarkTileSeen(int piTileX, int piTileY)
        {
            // Needs both the automap and the tile grid; off-map squares change nothing.
            if (AutomapTiles is null || TileData is null || !new UWTilePos(piTileX, piTileY).IsOnMap)
            {
                return false;
            }
            int lIndex = new UWTilePos(piTileX, piTileY).Index;
            // Any nonzero key, seen or revealed, is left as it is.
            if (AutomapTiles[lIndex] != 0 || TileData[lIndex] is null)
            {
                return false;
            }
            // The low four bits of the tile type pick the marker, e.g. type 5 writes 15 and type 0
            // writes 10.
            AutomapTiles[lIndex] = myUndiscoveredMarkers[(int)TileData[lIndex].TileType & 0x0F];
            return true;
        }

        /// <summary>Sets a piece of revealed geometry's display, never downgrading what is shown.</summary>
        /// <param name="piTileX">Tile X, 0 to 63.</param>
        /// <param name="piTileY">Tile Y, 0 to 63.</param>
        /// <param name="piDisplayType">A MapDisplay* value.</param>
        /// <returns>True if the key changed.</returns>
        public bool MarkTileVisited(int piTileX, int piTileY, int piDisplayType)
        {
            if (AutomapTiles is null || TileData is null)
            {
                return false;
            }
            if (!new UWTilePos(piTileX, piTileY).IsOnMap)
            {
                return false;
            }
            int lIndex = new UWTilePos(piTileX, piTileY).Index;
            UWTile lTile = TileData[lIndex];
            if (lTile is null)
            {
                return false;
            }
            byte lStored = AutomapTiles[lIndex];
            // Revealed means the key is nonzero and its low four bits are below
            // FirstUndiscoveredType.
            bool lRevealed = lStored != 0 && ((lStored & 0x0F) < FirstUndiscoveredType);
            int lDisplay = piDisplayType & 0x0F;
            UWGame lGame = IsUw2 ? UWGame.Uw2 : UWGame.Uw1;
            // The stored key's marker kind is shifted back into bits 2 and 3 so it can be compared
            // with display values.
            int lStoredBits = UWAutomapCode.Kind(lStored, lGame) << 2;
            // A revealed door or bridge survives a later display with no marker: stored door (4)
            // visited as water (1) becomes 5; a stored stair is not carried over this way.
            if (lRevealed && (lDisplay & 0x0C) == 0 && lStoredBits != MapDisplayMarkerMask)
            {
                lDisplay |= lStoredBits;
            }
            // The key is rebuilt from the tile's own type plus the marker kind and terrain split
            // out of the display value.
            byte lReveal = UWAutomapCode.Compose((int)lTile.TileType, (lDisplay & 0x0C) >> 2, lDisplay & 0x03, lGame);
            // Reports no change when the rebuilt key equals the stored one.
            if (AutomapTiles[lIndex] == lReveal)
            {
                return false;
            }
            AutomapTiles[lIndex] = lReveal;
            return true;
        }

        /// <summary>
        /// Tile and object data start at piBlockOffset and the 122-byte texture record at
        /// piTextureUsageOffset, both inside the same array.
        /// </summary>
        public UWLevel(int piLevelNumber, byte[] pyRawLevelData, uint piBlockOffset, uint piTextureUsageOffset, UWTextures pOTextures) : this(piLevelNumber)
        {
            mOTextures = pOTextures;
            miBlockOffset = piBlockOffset;
            var lyTextureData = new byte[122]; //8000:EE88
            Array.Copy(pyRawLevelData, piTextureUsageOffset, lyTextureData, 0, 122);
            // Must precede fLoadTileMap and object loading, which both use the table.
            fLoadTextureInfo(lyTextureData);
            var lyTileData = new byte[0x4000]; //8000:EF2C
            Array.Copy(pyRawLevelData, miBlockOffset, lyTileData, 0, 0x4000);
            fLoadTileMap(lyTileData);
            lyTileData = new byte[0x3300]; //8000:EF4C
            Array.Copy(pyRawLevelData, miBlockOffset + 0x4000, lyTileData, 0, 0x3300);
            fLoadObjectLists(lyTileData);
            mOFreeMobileSlots = UWLevArkCodec.ReadMobileFreeList(pyRawLevelData, (int)miBlockOffset);
            mOFreeStaticSlots = UWLevArkCodec.ReadStaticFreeList(pyRawLevelData, (int)miBlockOffset);
            mOActiveMobiles = UWLevArkCodec.ReadActiveMobiles(pyRawLevelData, (int)miBlockOffset);
            fTakeFlightsOutOfTiles();
            // Runs only in this constructor, after objects and slot lists are in place.
            UWTrapRules.RepairOldWardRunes(this);
        }

        /// <summary>
        /// Projectiles still airborne when a level is saved are stored as chain entries rather
        /// than map tiles. They are lifted back out so they keep moving on arrival.
        /// </summary>
        private void fTakeFlightsOutOfTiles()
        {
            // Any missing part makes this a no-op.
            if (mOActiveMobiles is null || mOMasterlist is null || TileData is null)
            {
                return;
            }
            var lOInFlight = new System.Collections.Generic.List<UWMobileRecord>();
            foreach (int liIndex in mOActiveMobiles)
            {
                // Index 0 and indices beyond the master list are skipped.
                UWObject lOObject = liIndex > 0 && liIndex < mOMasterlist.Count
                    ? mOMasterlist[liIndex]
                    : null;
                UWTile lOTile = lOObject is not null ? GetTile(lOObject.TileX, lOObject.TileY) : null;
                // The chain position is -1 when the object is not in its tile's chain.
                int liPosition = lOTile?.ObjectsInTile is not null ? lOTile.ObjectsInTile.IndexOf(lOObject) : -1;
                if (!UWMobileRecordCodec.IsInFlight(lOObject, true, liPosition >= 0))
                {
                    continue;
                }
                // The record is built from the mobile's extra bytes read by load_object_list.
                var lORecord = UWMobileRecordCodec.Read(lOObject, ((UWNpc)lOObject).RawNpcBytes, lOObject.TileX, lOObject.TileY);
                // The chain position is saved so the projectile's place in its tile can be
                // restored later.
                lORecord.ChainPosition = liPosition;
                lORecord.Slot = liIndex;
                lOInFlight.Add(lORecord);
            }
            // Removal happens in a second pass so every chain position above was measured on
            // unchanged chains.
            foreach (UWMobileRecord lORecord in lOInFlight)
            {
                GetTile(lORecord.TileX, lORecord.TileY).ObjectsInTile.Remove(lORecord.Object);
                InFlight.Add(lORecord);
            }
        }

        /// <summary>Position of a mobile in the active list, or int.MaxValue if it is not active.</summary>
        public int GetActiveMobileOrder(int piMobileIndex)
        {
            // Inactive mobiles map to int.MaxValue so they sort after every active one.
            int liOrder = mOActiveMobiles is not null ? mOActiveMobiles.IndexOf(piMobileIndex) : -1;
            return liOrder >= 0 ? liOrder : int.MaxValue;
        }

        public void ReleaseMobileSlot(UWObject pOObject)
        {
            if (pOObject is null || mOFreeMobileSlots is null || mOMasterlist is null)
            {
                return;
            }
            // An object not in the master list gives -1, which ReleaseMobileSlotAt rejects.
            ReleaseMobileSlotAt(mOMasterlist.IndexOf(pOObject));
        }

        public void ReleaseMobileSlotAt(int piIndex)
        {
            if (mOFreeMobileSlots is null)
            {
                return;
            }
            // Slots 0 and 1 are never freed, and a slot already free is not added twice.
            if (piIndex < 2 || !UWLevArkLayout.IsMobileSlot(piIndex) || mOFreeMobileSlots.Contains(piIndex))
            {
                return;
            }
            mOFreeMobileSlots.Add(piIndex);
            if (mOActiveMobiles is not null)
            {
                // A freed slot also stops being active.
                UWLevArkCodec.RemoveActiveMobile(mOActiveMobiles, piIndex);
            }
        }

        /// <summary>Takes the last free static slot, or 0 when none is left.</summary>
        public int TakeStaticSlot()
        {
            if (mOFreeStaticSlots is null || mOFreeStaticSlots.Count == 0)
            {
                return 0;
            }
            // Last in, first out: the most recently returned slot is handed out next.
            int liSlot = mOFreeStaticSlots[mOFreeStaticSlots.Count - 1];
            mOFreeStaticSlots.RemoveAt(mOFreeStaticSlots.Count - 1);
            return liSlot;
        }

        /// <summary>
        /// These expose the live lists, so they reflect later takes and returns; they are null on a
        /// level made with only a number.
        /// </summary>
        public IReadOnlyList<int> FreeMobileSlots => mOFreeMobileSlots;

        public IReadOnlyList<int> FreeStaticSlots => mOFreeStaticSlots;

        public IReadOnlyList<int> ActiveMobiles => mOActiveMobiles;

        public bool IsStaticSlotFree(int piIndex)
        {
            return mOFreeStaticSlots is not null && mOFreeStaticSlots.Contains(piIndex);
        }

        public void ReturnStaticSlot(int piIndex)
        {
            // Only static-range slots not already free are accepted.
            if (mOFreeStaticSlots is null || !UWLevArkLayout.IsStaticSlot(piIndex) || mOFreeStaticSlots.Contains(piIndex))
            {
                return;
            }
            mOFreeStaticSlots.Add(piIndex);
        }

        /// <summary>Frees every mobile and static slot and drops active mobiles, flights and animations.</summary>
        public void ResetObjectStore()
        {
            if (mOFreeMobileSlots is not null)
            {
                mOFreeMobileSlots.Clear();
                // Rebuilds the mobile free list from slot 2 up to the first index that is not a
                // mobile slot.
                for (int j = 2; UWLevArkLayout.IsMobileSlot(j); j++)
                {
                    mOFreeMobileSlots.Add(j);
                }
            }
            if (mOFreeStaticSlots is not null)
            {
                mOFreeStaticSlots.Clear();
                // Statics are slots 256 to 1023, giving 768 free entries.
                for (int j = 256; j < 1024; j++)
                {
                    mOFreeStaticSlots.Add(j);
                }
            }
            if (mOActiveMobiles is not null)
            {
                mOActiveMobiles.Clear();
            }
            InFlight.Clear();
            // Animations is never null here, since it starts as an empty overlay and is only
            // replaced by loaded ones.
            Animations.Entries.Clear();
        }

        /// <summary>Places the object in the last free mobile slot and marks it active.</summary>
        public bool TryPlaceInFreeMobileSlot(UWObject pOObject, out int piIndex)
        {
            // piIndex stays 0 on failure.
            piIndex = 0;
            if (pOObject is null || mOFreeMobileSlots is null || mOMasterlist is null)
            {
                return false;
            }
            // Popped slots that fail the checks are dropped from the free list, and the loop tries
            // the next one.
            while (mOFreeMobileSlots.Count > 0)
            {
                int liSlot = mOFreeMobileSlots[mOFreeMobileSlots.Count - 1];
                mOFreeMobileSlots.RemoveAt(mOFreeMobileSlots.Count - 1);
                // Slots 0 and 1 and slots outside the master list are never used.
                if (liSlot >= 2 && UWLevArkLayout.IsMobileSlot(liSlot) && liSlot < mOMasterlist.Count)
                {
                    mOMasterlist[liSlot] = pOObject;
                    piIndex = liSlot;
                    if (mOActiveMobiles is not null)
                    {
                        UWLevArkCodec.AddActiveMobile(mOActiveMobiles, liSlot);
                    }
                    return true;
                }
            }
            return false;
        }

        private void fLoadTextureInfo(byte[] pyRawTextureInfoData)
        {
            // 64 entries: 48 from the first table, 10 from the second and 6 door sizes.
            miTextureInfos = new ushort[0x40];
            //Offset 0x00FE30 contains a translation table for cell textures
            for (int liOffset = 0x00; liOffset < 048 * 2; liOffset += 2)
            {
                miTextureInfos[liOffset / 2] = UWBinary.ReadU16(pyRawTextureInfoData, liOffset);
            }

            //Offset 0x00FE60 contains a translation table for actual textures (builds on the Cell texture somehow)
            for (int liOffset = 0x60; liOffset < 0x74; liOffset += 2)
            {
                miTextureInfos[48 + ((liOffset - 0x60) / 2)] = UWBinary.ReadU16(pyRawTextureInfoData, liOffset);
            }

            //Offset 0x00FE74 contains the used door sizes
            Array.Copy(pyRawTextureInfoData, 0x74, miTextureInfos, 0x3A, 0x06);
        }

        private void fLoadTileMap(byte[] pyTileMapData)
        {
            TileData = new UWTile[64 * 64];

            for (int tileIndex = 0; tileIndex < 64 * 64; tileIndex++)
            {
                // Tile n takes the four bytes at n * 4 together with the texture table and the
                // game flag.
                TileData[tileIndex] = new UWTile(tileIndex,
                        UWBinary.Read32(pyTileMapData, tileIndex * 4),
                        miTextureInfos, IsUw2);
            }
        }

        private void fLoadObjectLists(byte[] pyObjectListData)
        {
            load_object_list(pyObjectListData);
        }

        /// Tile types, one per square in tile order.
        public uint[] GetDebugTileData()
        {
            // Requires a loaded level, since every tile is read.
            uint[] data = new uint[64 * 64];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (uint)TileData[i].TileType;
            }
            return data;
        }

        private void load_object_list(byte[] pyObjectListData)
        {
            mOMasterlist = new List<UWObject>();

            int liByteOffset = 0;
            // Records are packed back to back with no padding, so the offset advances by 8 or 27
            // depending on the slot kind.
            for (int liSlotIndex = 0; liSlotIndex < 1024; liSlotIndex++)
            {
                // Mobiles and statics share the first eight bytes; the slot decides whether
                // 19 more bytes follow.
                bool lbIsMobile = UWLevArkLayout.IsMobileSlot(liSlotIndex);
                ushort lsObjectId = (ushort)UWObjectRecordCodec.ReadId(pyObjectListData, liByteOffset);
                // Mobile slots get UWNpc so the extra record and RawNpcBytes have somewhere to
                // live.
                UWObject lO = lbIsMobile ? new UWNpc(lsObjectId) : new UWObject(lsObjectId);
                UWObjectRecordCodec.Read(pyObjectListData, liByteOffset, lO);
                liByteOffset += 8;
                // Uses the texture table, which the constructors build before objects load.
                UWObjectAppearance.Apply(lO, mOTextures, miTextureInfos);
                if (lbIsMobile)
                {
                    // Payload at offsets 8-26 is the mobile's extra data.
                    UWNpcRecordCodec.Read(pyObjectListData, liByteOffset, (UWNpc)lO);
                    liByteOffset += 19;
                }
                //add the object to the masterlist
                mOMasterlist.Add(lO);
            }

            for (int liY = 0; liY < 64; liY++)
            {
                for (int liX = 0; liX < 64; liX++)
                {
                    // A first-object index of 0 means the tile has no chain.
                    if (System.Convert.ToBoolean(TileData[liY * 64 + liX].FirstObjectIndex))
                    {
                        // Runs only after all 1024 slots are in the list, because a chain can
                        // refer to any slot.
                        TileData[liY * 64 + liX].LoadObjects(mOMasterlist, mOTextures);
                    }
                }
            }
        }


        /// <summary>Automap key written for a newly seen square, one per tile type.</summary>
        static readonly byte[] myUndiscoveredMarkers = new byte[]
        {
            10, 11, 12, 13,
            14, 15, 11, 11,
            11, 11, 10, 11,
            12, 13, 14, 15
        };

        /// <summary>
        /// One note: Text is the decoded string, X and Y are the stored coordinates and TextField
        /// the raw 50 text bytes.
        /// </summary>
        public struct MapNote
        {
            public string Text;
            public int X;
            public int Y;
            public byte[] TextField;
        }
    }

    /// <summary>
    /// Read-only view over a raw level block: tile words, slot lists, overlays and timers.
    /// </summary>
    public sealed class UWLevelBlock
    {
        /// <summary>
        /// Kept without copying, so changes to the caller's array show up in later reads.
        /// </summary>
        readonly byte[] myBlock;

        UWLevelBlock(byte[] pyBlock, UWLevArkFile pOFile)
        {
            myBlock = pyBlock;
            File = pOFile;
        }

        /// <summary>
        /// Returns null for a missing block or one shorter than the file's block size.
        /// </summary>
        public static UWLevelBlock Read(byte[] pyBlock, UWLevArkFile pOFile) => pyBlock is not null && pyBlock.Length >= pOFile.BlockSize ? new UWLevelBlock(pyBlock, pOFile) : null;

        public UWLevArkFile File { get; }

        /// <summary>
        /// Compares the 16-bit word at offset 0x7C06 with a fixed value.
        /// </summary>
        public bool HasMagic => UWBinary.ReadU16(myBlock, 0x7C06) == 0x7577;

        /// <summary>
        /// Tile words are four bytes at piTile * 4; bits 0-3 are the type, 4-7 the floor height,
        /// 10-13 the floor texture, 14 no-magic, 15 door, 16-21 the wall texture and 22-31 the
        /// first object.
        /// </summary>
        public uint TileWord(int piTile) => UWBinary.Read32(myBlock, piTile * 4);

        public int TileType(int piTile) => (int)(TileWord(piTile) & 0x0F);

        public int FloorHeight(int piTile) => (int)(TileWord(piTile) >> 4) & 0x0F;

        public int FloorTexture(int piTile) => (int)(TileWord(piTile) >> 10) & 0x0F;

        public bool IsNoMagic(int piTile) => ((TileWord(piTile) >> 14) & 1) != 0;

        public bool HasDoor(int piTile) => ((TileWord(piTile) >> 15) & 1) != 0;

        public int WallTexture(int piTile) => (int)((TileWord(piTile) >> 16) & 0x3F);

        /// <summary>
        /// Example: word 0x00400023 gives type 3, height 2, wall texture 0 and first object 1.
        /// </summary>
        public int FirstObject(int piTile) => (int)(TileWord(piTile) >> 22);

        /// <summary>
        /// Each access decodes the block again and returns a new list.
        /// </summary>
        public System.Collections.Generic.List<int> MobileFreeList => UWLevArkCodec.ReadMobileFreeList(myBlock, 0);

        public System.Collections.Generic.List<int> StaticFreeList => UWLevArkCodec.ReadStaticFreeList(myBlock, 0);

        public System.Collections.Generic.List<int> ActiveMobiles => UWLevArkCodec.ReadActiveMobiles(myBlock, 0);

        /// <summary>
        /// A negative overlay offset means the format has none; the overlay is loaded without a
        /// master list.
        /// </summary>
        public UWAnimationOverlay Overlays => File.OverlayOffset >= 0 ? UWAnimationOverlay.Load(myBlock, File.OverlayOffset, null) : null;

        /// <summary>Animation timer ids in file order, with the terminating zero removed.</summary>
        public System.Collections.Generic.List<int> Timers
        {
            get
            {
                var lSResult = new System.Collections.Generic.List<int>();
                // A negative timer offset gives an empty list; otherwise at most TimerCount words
                // are read.
                for (int liIndex = 0; File.TimerOffset >= 0 && liIndex < File.TimerCount; liIndex++)
                {
                    int liValue = UWBinary.ReadU16(myBlock, File.TimerOffset + (2 * liIndex));
                    // A zero word ends the list early and is not included.
                    if (liValue == 0)
                    {
                        break;
                    }
                    lSResult.Add(liValue);
                }
                return lSResult;
            }
        }
    }
}
