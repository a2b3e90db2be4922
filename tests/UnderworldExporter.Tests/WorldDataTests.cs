/*
 * Tests for the world data model, built on level bytes assembled in memory rather than read from
 * game files. fLevelData lays out one level's texture table and map block with tile words, object
 * records, free lists and active mobiles. A level is read from that, edited through its tiles'
 * object lists, and rebuilt by UWLevelWriter.BuildBlock over the old block; a fresh read checks
 * the result. Other tests cover the object property tables, container capacity, the inventory
 * model, spell decoding, tile geometry and routes, and culling. The constructor resets the static
 * session and writer warnings, which these tests read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // The game's data model: objects, tiles, levels and object tables, read, changed and written
    // back.
    public class WorldDataTests
    {
        /// <summary>
        /// Every offset into a level buffer adds this, since the map block starts right after the
        /// texture table.
        /// </summary>
        private const int TextureTableSize = 122;
        private const int SackId = 128;
        private const int CoinId = 160;
        private const int SwordId = 4;
        private const int CreatureId = 70;

        // The saves tidy leaked objects as a new session's rules say, whatever session an earlier test left current.
        public WorldDataTests()
        {
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw1, 1));
            // Warnings is static, so lines from an earlier test would otherwise satisfy or spoil
            // the Contains checks below.
            UWLevelWriter.Warnings.Clear();
        }

        // One level as the first game's LEV.ARK holds it: the 122-byte texture table, then the map
        // block. Every tile is open at height 2; tile (10,10) holds a sack with five coins and a
        // sword, tile (11,10) a creature; statics from 259 and mobiles from 3 are free.
        private static byte[] fLevelData(int piFreeStatics = 765)
        {
            // The texture table part stays zero; liBlock is where the map block begins.
            byte[] lyData = new byte[TextureTableSize + UWLevArkLayout.CommonBlockSize];
            int liBlock = TextureTableSize;
            for (int liTile = 0; liTile < UWLevArkLayout.TileCount; liTile++)
            {
                // Tile words are 4 bytes each; tile (x,y) sits at block + (y*64 + x)*4. The type
                // is in the low bits and height 2 goes in bits 4 and up.
                UWBinary.Write32(lyData, liBlock + liTile * 4, (int)UWTile.TileTypeEnum.open | (2 << 4));
            }
            // Chains start here: tile (10,10) at slot 256 and tile (11,10) at slot 2. The records
            // below link 256 to 258, then 0 ends the chain. The sack, without HasQuantity, names
            // its content 257 in its quantity field, while the coin's field is a real count of 5.
            fTileFirst(lyData, 10, 10, 256);
            fTileFirst(lyData, 11, 10, 2);
            fWrite(lyData, 256, new UWObject(SackId) { Quality = 40 }, 258, 257);
            fWrite(lyData, 257, new UWObject(CoinId) { HasQuantity = true, Quality = 40 }, 0, 5);
            fWrite(lyData, 258, new UWObject(SwordId) { Quality = 30, XPos = 5 }, 0, 0);
            fWrite(lyData, 2, new UWObject(CreatureId) { Quality = 1, ZPos = 16 }, 0, 0);
            // Byte 8 of the creature's record is set directly; the first test reads it back as
            // HitPoints 20.
            lyData[liBlock + UWLevArkLayout.ObjectOffset(2) + 8] = 20;
            var lOStatics = new List<int>();
            // Free statics run 259 to 259 + piFreeStatics − 1. The default gives 259..1023. With
            // 0, no static slot is free, so a new static can only take one freed on save.
            for (int i = 0; i < piFreeStatics; i++) lOStatics.Add(259 + i);
            var lOMobiles = new List<int>();
            // Mobiles 3..255 are free; slot 2 holds the creature and is the only active mobile.
            for (int i = 3; i < 256; i++) lOMobiles.Add(i);
            UWLevArkCodec.WriteStaticFreeList(lyData, liBlock, lOStatics);
            UWLevArkCodec.WriteMobileFreeList(lyData, liBlock, lOMobiles);
            UWLevArkCodec.WriteActiveMobiles(lyData, liBlock, new List<int> { 2 });
            return lyData;
        }

        /// <summary>
        /// ORs the first-object index into the tile word at TileFirstObjectShift, keeping type and
        /// height. It assumes that field is still zero.
        /// </summary>
        private static void fTileFirst(byte[] pyData, int piX, int piY, int piFirst)
        {
            int liAt = TextureTableSize + (piY * 64 + piX) * 4;
            UWBinary.Write32(pyData, liAt, (int)(UWBinary.Read32(pyData, liAt) | ((uint)piFirst << UWLevArkLayout.TileFirstObjectShift)));
        }

        /// <summary>
        /// The chain link and the quantity-or-contents value are passed apart from the object, so
        /// each record's links are set here by hand.
        /// </summary>
        private static void fWrite(byte[] pyData, int piSlot, UWObject pOObject, int piLink, int piQuantity)
        {
            UWObjectRecordCodec.Write(pyData, TextureTableSize + UWLevArkLayout.ObjectOffset(piSlot), pOObject, pOObject.ID, piLink, piQuantity);
        }

        private static UWLevel fLoad(byte[] pyData)
        {
            // The block is read from offset TextureTableSize. Rebuilt blocks are wrapped by
            // fWithTable so the same offset holds.
            return new UWLevel(1, pyData, TextureTableSize, 0, null);
        }

        /// <summary>
        /// Copies out only the map block, the shape BuildBlock takes as its base and returns.
        /// Comparing two of them checks the writer byte for byte.
        /// </summary>
        private static byte[] fBlockOf(byte[] pyData)
        {
            byte[] lyBlock = new byte[UWLevArkLayout.CommonBlockSize];
            Array.Copy(pyData, TextureTableSize, lyBlock, 0, lyBlock.Length);
            return lyBlock;
        }

        // A block back in the texture table's company, as a level reads it.
        private static byte[] fWithTable(byte[] pyBlock)
        {
            // Only the block is copied; the table part stays zero, as in fLevelData.
            byte[] lyData = new byte[TextureTableSize + pyBlock.Length];
            Array.Copy(pyBlock, 0, lyData, TextureTableSize, pyBlock.Length);
            return lyData;
        }

        [Fact]
        public void LevelReadsItsTileChainsAndContentsAndWritesItselfBackUnchanged()
        {
            byte[] lyData = fLevelData();
            UWLevel lOLevel = fLoad(lyData);

            List<UWObject> lOHere = lOLevel.GetTile(10, 10).ObjectsInTile;
            // The chain 256 → 258 gives sack then sword. The coin at 257 is reached through the
            // sack, not the tile, so it is not listed here.
            Assert.Equal(new[] { SackId, SwordId }, lOHere.ConvertAll(pO => (int)pO.ID));
            // TileX comes from the tile the chain hangs on, even for an object further down the
            // chain.
            Assert.Equal(10, lOHere[1].TileX);
            UWObject lOSack = lOHere[0];
            // Contents load lazily and need the masterlist to resolve the slot index stored in the
            // sack's record.
            lOSack.EnsureContentsLoaded(lOLevel.Masterlist);
            Assert.Equal(CoinId, lOSack.Contents[0].ID);
            Assert.Equal(5, lOSack.Contents[0].Quantity);
            UWNpc lONpc = Assert.IsType<UWNpc>(lOLevel.GetTile(11, 10).ObjectsInTile[0]);
            Assert.Equal(20, lONpc.HitPoints);

            // With no edits, building over the original block must reproduce it exactly, so
            // records, links, free lists and active mobiles all round trip.
            Assert.Equal(fBlockOf(lyData), UWLevelWriter.BuildBlock(lOLevel, fBlockOf(lyData)));
        }

        [Fact]
        public void MovedAndNewObjectsAndChangedContentsSurviveASaveAndAReload()
        {
            byte[] lyData = fLevelData();
            UWLevel lOLevel = fLoad(lyData);
            UWObject lOSword = lOLevel.GetTile(10, 10).ObjectsInTile[1];
            lOLevel.GetTile(10, 10).ObjectsInTile.Remove(lOSword);
            lOLevel.GetTile(12, 12).ObjectsInTile.Add(lOSword);
            // Made with a null common table and quantity 7; it has no slot until the writer gives
            // it one.
            UWObject lONew = UWObjectFactory.Create(CoinId, (UWCommonObjectProperties)null, 7);
            lOLevel.GetTile(12, 12).ObjectsInTile.Add(lONew);
            UWObject lOSack = lOLevel.GetTile(10, 10).ObjectsInTile[0];
            lOSack.EnsureContentsLoaded(lOLevel.Masterlist);
            // The coin at 257 is now referenced by nothing, which is the leak the writer tidies.
            lOSack.Contents.Clear();
            lOLevel.GetTile(11, 10).ObjectsInTile[0].ZPos = 40;

            // The original block is the base, so parts the level does not model carry over.
            byte[] lyBlock = UWLevelWriter.BuildBlock(lOLevel, fBlockOf(lyData));
            UWLevel lORead = fLoad(fWithTable(lyBlock));

            Assert.Equal(new[] { SackId }, lORead.GetTile(10, 10).ObjectsInTile.ConvertAll(pO => (int)pO.ID));
            List<UWObject> lOMoved = lORead.GetTile(12, 12).ObjectsInTile;
            Assert.Equal(new[] { SwordId, CoinId }, lOMoved.ConvertAll(pO => (int)pO.ID));
            // XPos 5 set in fLevelData survives the move, so moving a record does not rewrite its
            // position within the tile.
            Assert.Equal(5, lOMoved[0].XPos);
            Assert.Equal(7, lOMoved[1].Quantity);
            // With its contents cleared, the sack's quantity field is written as 0 instead of
            // pointing at 257.
            Assert.Equal(0, lORead.GetTile(10, 10).ObjectsInTile[0].Quantity);
            Assert.Equal(40, lORead.GetTile(11, 10).ObjectsInTile[0].ZPos);
            // The coin the sack lost leaked and its slot was freed; the new coin took that slot.
            Assert.Equal(257, UWLevelWriter.LastIndices[lONew]);
            Assert.DoesNotContain(257, lORead.FreeStaticSlots);
            // 1023 is 259 + 765 − 1, the last slot fLevelData freed; it is still listed after the
            // save.
            Assert.Contains(1023, lORead.FreeStaticSlots);
        }

        [Fact]
        public void SavingTidiesALeakedStaticAndReportsAThingWithoutASlot()
        {
            // No free statics, so a slot can only come from tidying the leaked coin.
            byte[] lyData = fLevelData(0);
            UWLevel lOLevel = fLoad(lyData);
            // The coin left its sack in play without going anywhere: a leaked copy.
            UWObject lOSack = lOLevel.GetTile(10, 10).ObjectsInTile[0];
            lOSack.EnsureContentsLoaded(lOLevel.Masterlist);
            UWObject lOCoin = lOSack.Contents[0];
            lOSack.Contents.Clear();
            // Made without a quantity argument, unlike the coins elsewhere.
            UWObject lOStray = UWObjectFactory.Create(SwordId, (UWCommonObjectProperties)null);
            lOLevel.GetTile(5, 5).ObjectsInTile.Add(lOStray);
            // Cleared so the check below sees only this save's lines.
            UWLevelWriter.Warnings.Clear();

            byte[] lyBlock = UWLevelWriter.BuildBlock(lOLevel, fBlockOf(lyData));
            UWLevel lORead = fLoad(fWithTable(lyBlock));

            // The tidied slot is free again, its record emptied, and the new sword took it.
            Assert.Equal(257, UWLevelWriter.LastIndices[lOStray]);
            Assert.Equal(SwordId, lORead.GetTile(5, 5).ObjectsInTile[0].ID);
            // BuildBlock also changes the live level: the leaked coin leaves its masterlist, not
            // just the written block.
            Assert.DoesNotContain(lOCoin, lOLevel.Masterlist);
            Assert.Contains(UWLevelWriter.Warnings, psLine => psLine.Contains("slot freed"));

            // With no slot left at all the next newcomer is not saved, and says so.
            lOLevel.GetTile(6, 6).ObjectsInTile.Add(UWObjectFactory.Create(CoinId, (UWCommonObjectProperties)null, 3));
            UWLevelWriter.Warnings.Clear();
            // The first save's output is the base now. The sword already holds 257 and the free
            // list is empty, so the new coin has nowhere to go.
            UWLevel lOAgain = fLoad(fWithTable(UWLevelWriter.BuildBlock(lOLevel, lyBlock)));
            // The unsaved coin leaves the tile empty when read back; the save itself still goes
            // through.
            Assert.Empty(lOAgain.GetTile(6, 6).ObjectsInTile);
            Assert.Contains(UWLevelWriter.Warnings, psLine => psLine.Contains("no free slot"));
        }

        [Fact]
        public void SaveWorldWritesTheEditedLevelIntoTheSavegameAndTheSessionReadsItBack()
        {
            // A unique temporary tree, deleted in the finally block even when an assertion fails.
            string lsRoot = Path.Combine(Path.GetTempPath(), "worlddata-" + Guid.NewGuid().ToString("N"));
            string lsData = Path.Combine(lsRoot, "DATA");
            string lsSave = Path.Combine(lsRoot, "SAVE1");
            Directory.CreateDirectory(lsData);
            Directory.CreateDirectory(lsSave);
            try
            {
                // A minimal STRINGS.PAK plus identical LEV.ARK files in DATA and SAVE1, so both
                // the game data and the savegame load from this tree.
                File.WriteAllBytes(Path.Combine(lsData, "STRINGS.PAK"), new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 });
                byte[] lyArk = fFirstGameArk(fBlockOf(fLevelData()));
                File.WriteAllBytes(Path.Combine(lsData, "LEV.ARK"), lyArk);
                File.WriteAllBytes(Path.Combine(lsSave, "LEV.ARK"), lyArk);
                var lOData = new UWGameData(lsData, null, UWGameProfiles.Uw1);

                // Loading from the save directory makes the session a savegame, which DataImport
                // reports through IsSavegame.
                UWGameSession lOSession = UWSaveCodec.Load(lOData, lsSave);
                var lOImport = new UWDataImport.DataImport(lOSession);
                Assert.True(lOImport.IsSavegame);
                UWLevel lOLevel = lOImport.Levels[0];
                UWObject lOSword = lOLevel.GetTile(10, 10).ObjectsInTile[1];
                lOLevel.GetTile(10, 10).ObjectsInTile.Remove(lOSword);
                lOLevel.GetTile(3, 4).ObjectsInTile.Add(lOSword);
                // SaveWorld writes the session's edited levels back into the save directory and
                // returns true when it does.
                Assert.True(UWSaveCodec.SaveWorld(lOSession));

                // A new Load reads the written file, not the session already in memory.
                UWLevel lORead = UWSaveCodec.Load(lOData, lsSave).World.Levels[0];
                Assert.Equal(SwordId, lORead.GetTile(3, 4).ObjectsInTile[0].ID);
                Assert.Single(lORead.GetTile(10, 10).ObjectsInTile);
                // SaveWorld keeps the previous file beside the new one as LEV.ARK.bak.
                Assert.True(File.Exists(Path.Combine(lsSave, "LEV.ARK.bak")));
            }
            finally
            {
                Directory.Delete(lsRoot, true);
            }
        }

        // The first game's LEV.ARK: every level's map is the block given, and every texture table,
        // animation and note block an empty one.
        private static byte[] fFirstGameArk(byte[] pyBlock)
        {
            UWLevArkFile lOFile = UWLevArkFile.Uw1;
            // The header indexes every block up to and including the map notes.
            int liBlocks = UWLevArkFile.Uw1MapNoteFirstBlock + lOFile.MapNoteLevelCount;
            // A 16-bit block count, then one 4-byte offset per block.
            int liHeader = 2 + liBlocks * 4;
            // One map block, then one zeroed area the length of an animation block that every
            // texture and animation entry shares. Offsets not set below stay zero.
            byte[] lyArk = new byte[liHeader + pyBlock.Length + UWAnimationOverlay.BlockLength];
            UWBinary.Write16(lyArk, 0, liBlocks);
            int liMap = liHeader;
            int liEmpty = liHeader + pyBlock.Length;
            Array.Copy(pyBlock, 0, lyArk, liMap, pyBlock.Length);
            for (int liLevel = 0; liLevel < lOFile.LevelCount; liLevel++)
            {
                // All levels point at the same single copy of the map block.
                UWBinary.Write32(lyArk, 2 + lOFile.MapBlock(liLevel) * 4, liMap);
                UWBinary.Write32(lyArk, 2 + lOFile.TextureMapBlock(liLevel) * 4, liEmpty);
                UWBinary.Write32(lyArk, 2 + lOFile.AnimationBlock(liLevel) * 4, liEmpty);
            }
            return lyArk;
        }

        [Fact]
        public void ObjectTablesReadTheirRowsAndRefuseIdsOutsideThem()
        {
            // A header plus three records, so ids 0 to 2 exist and 3 and −1 are refused.
            byte[] lyCommon = new byte[UWCommonObjectProperties.HeaderSize + 3 * UWCommonObjectProperties.RecordSize];
            int liAt = UWCommonObjectProperties.HeaderSize + 2 * UWCommonObjectProperties.RecordSize;
            lyCommon[liAt] = 12;
            // Radius 3 sits in the low bits, bit 3 marks the 3D model, and mass 45 sits from bit 4
            // up.
            UWBinary.Write16(lyCommon, liAt + 1, 3 | 8 | (45 << 4));
            // Bits 0 and 3 of byte 3 give the solid and starts-with-quantity flags asserted below;
            // the switch flag stays clear.
            lyCommon[liAt + 3] = 1 | 8;
            UWBinary.Write16(lyCommon, liAt + 4, 150);
            lyCommon[liAt + 7] = 0x80;
            lyCommon[liAt + 8] = 0x80;
            // The low bits of byte 10 give QualityType 5; bytes 7, 8 and bit 4 of byte 10 supply
            // Resistances and the owner and look flags.
            lyCommon[liAt + 10] = 0x10 | 5;
            var lOCommon = new UWCommonObjectProperties(lyCommon);

            Assert.True(lOCommon.TryGet(2, out UWCommonObjectProperties.Entry lOEntry));
            Assert.Equal((12, 3, true, 45, 150), (lOEntry.Height, lOEntry.Radius, lOEntry.Is3DModel, lOEntry.MassTenthStones, lOEntry.Value));
            Assert.True(lOEntry.IsSolid && lOEntry.StartsWithQuantity && !lOEntry.IsSwitch && lOEntry.CanHaveOwner && lOEntry.HasLookDescription);
            Assert.Equal((0x80, 5), (lOEntry.Resistances, lOEntry.QualityType));
            Assert.False(lOCommon.TryGet(3, out _));
            Assert.False(lOCommon.TryGet(-1, out _));

            // Sized to end just after sixteen container records, so every table written below
            // fits.
            byte[] lyObjects = new byte[UWObjectClassProperties.ContainerTableOffset + 16 * UWObjectClassProperties.ContainerRecordSize];
            // Melee rows are 8 bytes, and the sword's row here is its id 4; byte 1 is BashDamage.
            lyObjects[UWObjectClassProperties.MeleeTableOffset + 4 * 8 + 1] = 9;
            // Critter rows are 48 bytes; TryGetCritter reads row 6 for id 70, and byte 4 is
            // Vitality.
            lyObjects[UWObjectClassProperties.CritterTableOffset + 6 * 48 + 4] = 30;
            // Container rows are 3 bytes; row 15 is the rune bag's, since RuneBag − FirstContainer
            // is 15.
            lyObjects[UWObjectClassProperties.ContainerTableOffset + 15 * 3] = 50;
            lyObjects[UWObjectClassProperties.RangedTableOffset + 2 * 3 + 1] = 192;
            var lOClasses = new UWObjectClassProperties(lyObjects);

            Assert.True(lOClasses.TryGetMeleeWeapon(SwordId, out UWObjectClassProperties.MeleeWeapon lOMelee));
            Assert.Equal(9, lOMelee.BashDamage);
            Assert.True(lOClasses.TryGetCritter(CreatureId, out UWObjectClassProperties.Critter lOCritter));
            Assert.Equal(30, lOCritter.Vitality);
            Assert.True(lOClasses.TryGetContainer(UWObjectIds.RuneBag, out UWObjectClassProperties.Container lOBag));
            Assert.Equal(50, lOBag.CapacityTenthStones);
            Assert.False(lOClasses.TryGetCritter(SackId, out _));
            // A 10-byte buffer holds no container table, so the lookup returns false.
            Assert.False(new UWObjectClassProperties(new byte[10]).TryGetContainer(SackId, out _));
            // UWObjectProperties reads the same buffer and returns byte 1 of ranged row 2 for id
            // 18.
            Assert.Equal(192, new UWObjectProperties(lyObjects).GetRangedType(18));
        }

        [Fact]
        public void ContainersRefuseTheWrongKindAndTooMuchWeight()
        {
            byte[] lyObjects = new byte[UWObjectClassProperties.ContainerTableOffset + 16 * UWObjectClassProperties.ContainerRecordSize];
            // Each container row gives a capacity in tenths, then the class it accepts. The rune
            // bag takes 10 tenths of runes only; row 0, used for the sack, takes 20 tenths of
            // anything.
            int liBag = UWObjectClassProperties.ContainerTableOffset + (UWObjectIds.RuneBag - UWObjectIds.FirstContainer) * 3;
            lyObjects[liBag] = 10;
            lyObjects[liBag + 1] = UWContainerCapacity.RunesClass;
            int liSack = UWObjectClassProperties.ContainerTableOffset;
            lyObjects[liSack] = 20;
            lyObjects[liSack + 1] = UWContainerCapacity.AnyClass;
            var lOClasses = new UWObjectClassProperties(lyObjects);
            byte[] lyCommon = new byte[UWCommonObjectProperties.HeaderSize + 512 * UWCommonObjectProperties.RecordSize];
            // The sword's mass of 15 tenths, placed from bit 4 of the 16-bit field at byte 1, as
            // in the earlier test.
            UWBinary.Write16(lyCommon, UWCommonObjectProperties.HeaderSize + SwordId * UWCommonObjectProperties.RecordSize + 1, 15 << 4);
            var lOCommon = new UWCommonObjectProperties(lyCommon);
            IUWInventoryVariant lIFirst = UWGameProfiles.Uw1.Inventory;

            // The class is checked, so a sword is refused by the rune bag as RunesOnly, whatever
            // it weighs.
            Assert.Equal(UWContainerCapacity.ResultEnum.RunesOnly,
                UWContainerCapacity.Check(new UWObject(UWObjectIds.RuneBag), new UWObject(SwordId), lIFirst, lOClasses, lOCommon));
            Assert.Equal(UWContainerCapacity.ResultEnum.Fits,
                UWContainerCapacity.Check(new UWObject(UWObjectIds.RuneBag), new UWObject(UWContainerCapacity.FirstRune), lIFirst, lOClasses, lOCommon));
            var lOSack = new UWObject(SackId);
            lOSack.SetContents(new List<UWObject> { new UWObject(SwordId) });
            // 15 + 15 tenths passes the sack's 20.
            Assert.Equal(UWContainerCapacity.ResultEnum.TooHeavy,
                UWContainerCapacity.Check(lOSack, new UWObject(SwordId), lIFirst, lOClasses, lOCommon));
            // The sack's own record is all zero, so its weight of 15 is its sword alone; adding
            // the new sword gives 30.
            Assert.Equal(30, UWInventoryWeight.GetItemTenthStones(lOSack, lOCommon) + 15);
            // Tenths of a stone shown with one decimal: 20 becomes "2.0".
            Assert.Equal("2.0", UWInventoryWeight.Format(20));
        }

        [Fact]
        public void InventoryMovesSwapsJoinsAndReturnsWhatTheCursorHolds()
        {
            var lOModel = new UWInventoryModel(() => null, () => null);
            var lORing = new UWObject(UWArmorItemMap.FirstRingId);
            var lOCoins = new UWObject(CoinId) { HasQuantity = true, Quantity = 4 };
            // Eleven empty equipment slots and a backpack of ring then coins.
            lOModel.LoadFromSlots(false, new UWObject[11], new UWObject[] { lORing, lOCoins }, 0);
            int liChanges = 0;
            // Subscribed after loading, so only the changes below count.
            lOModel.InventoryChanged += () => liChanges++;

            lOModel.BeginDragFromBackpack(0);
            Assert.Same(lORing, lOModel.CursorItem);
            // A ring is refused at the helmet, and the reason is kept in LastContainerRejection.
            Assert.False(lOModel.DropCursorItemInEquip(UWArmorItemMap.BodySlot.Helmet, true));
            Assert.Equal(UWContainerCapacity.ResultEnum.WrongType, lOModel.LastContainerRejection);
            Assert.True(lOModel.DropCursorItemInEquip(UWArmorItemMap.BodySlot.Ring1, false));
            // Ring1 and LeftRing name the same slot: the ring dropped at one is read back from the
            // other.
            Assert.Same(lORing, lOModel.GetEquipped(UWArmorItemMap.BodySlot.LeftRing));

            // Three split off, then put back onto the stack they came from.
            Assert.True(lOModel.TakeFromStack(lOCoins, 3));
            // 4 split by 3 leaves 1 in the backpack and 3 on the cursor.
            Assert.Equal((1, 3), (lOCoins.Quantity, lOModel.CursorItem.Quantity));
            // Dropped on the stack's own slot, the 3 join back into one stack of 4 and the cursor
            // empties.
            Assert.True(lOModel.DropCursorItemInBackpack(1));
            Assert.Equal(4, lOCoins.Quantity);
            Assert.Null(lOModel.CursorItem);

            // Taken out of slot 1, which is then filled: returning as taken fails, anyway succeeds.
            lOModel.BeginDragFromBackpack(1);
            var lOOther = new UWObject(SwordId);
            lOModel.Backpack[1] = lOOther;
            Assert.False(lOModel.ReturnCursorItem(UWCursorOrigin.Backpack(1), UWInventoryModel.ReturnEnum.AsTaken));
            Assert.True(lOModel.ReturnCursorItem(UWCursorOrigin.Backpack(1), UWInventoryModel.ReturnEnum.ReturnAnyway));
            // Returned anyway, the coins land in slot 0, left empty when the ring was equipped.
            Assert.Same(lOCoins, lOModel.Backpack[0]);
            Assert.True(liChanges > 0);
        }

        [Fact]
        public void AnOpenContainerPagesItsShownContentsAndNeverTakesItself()
        {
            var lOModel = new UWInventoryModel(() => null, () => null);
            var lOSack = new UWObject(SackId);
            // The entry with id 271 comes first; the ten coins with ids CoinId..CoinId+9 follow.
            var lOContents = new List<UWObject> { new UWObject(271) };
            for (int i = 0; i < 10; i++) lOContents.Add(new UWObject((ushort)(CoinId + i)));
            lOSack.SetContents(lOContents);
            lOModel.LoadFromSlots(false, new UWObject[11], new UWObject[] { lOSack }, 0);

            Assert.True(lOModel.TryOpenContainer(lOSack));
            // The lock rides unseen, so the first slot shows the first coin.
            Assert.Equal(CoinId, lOModel.GetContainerItem(0).ID);
            // ShownCount leaves out the unseen first entry, 11 − 1 = 10.
            Assert.Equal(10, UWInventoryModel.ShownCount(lOContents));
            Assert.True(lOModel.CanIncreaseContainerScrollOffset);
            lOModel.ScrollContainer(4);
            Assert.Equal(CoinId + 4, lOModel.GetContainerItem(0).ID);
            // After scrolling by 4, the first shown item is CoinId + 4 and the offset can grow no
            // further.
            Assert.False(lOModel.CanIncreaseContainerScrollOffset);
            lOModel.ScrollContainer(4);
            // A second scroll is clamped, so the offset stays at 4.
            Assert.Equal(4, lOModel.ContainerScrollOffset);
            // Shown index n maps past the hidden entry to content index n + 1; shown index 10
            // gives 11, the content count.
            Assert.Equal(lOContents.Count, UWInventoryModel.ContentIndexOfShown(lOContents, 10));

            lOModel.CloseContainer();
            lOModel.BeginDragFromBackpack(0);
            // A container is refused as a drop target inside itself, and the cursor keeps it.
            Assert.False(lOModel.DropCursorItemInContainerAt(lOSack, 0));
            Assert.Same(lOSack, lOModel.CursorItem);
        }

        [Fact]
        public void SpellsAreDecodedFromAChainedSpellObjectOrTheThingsOwnProperty()
        {
            var lOWand = new UWObject(153);
            var lOSpell = new UWObject(UWObjectIds.SpellObject)
            {
                HasQuantity = true, Quantity = UWObjectMechanics.SpecialLink + UWObjectMechanics.FirstListedSpell + 39,
                Flags = UWObjectMechanics.CastOnUseFlag, Quality = 6
            };
            lOWand.SetContents(new List<UWObject> { lOSpell });
            Assert.True(UWObjectMechanics.TryDecodeSpell(lOWand, null, false, out UWObject lOFound, out int liClass, out int liEffect, out bool lbOnUse));
            Assert.Equal((lOSpell, -1, 39, true), (lOFound, liClass, liEffect, lbOnUse));

            // SpecialLink + (12 << 4) + 3 decodes to major class 12 from the bits above the low
            // four and minor class 3 from the low four.
            var lOSword = new UWObject(SwordId) { HasQuantity = true, Quantity = (ushort)(UWObjectMechanics.SpecialLink + (12 << 4) + 3) };
            Assert.True(UWObjectMechanics.TryGetEnchantmentClass(lOSword, null, out int liMajor, out int liMinor));
            Assert.Equal((12, 3), (liMajor, liMinor));
            // With the third argument true, the same enchanted sword yields no spell.
            Assert.False(UWObjectMechanics.TryDecodeSpell(lOSword, null, true, out _, out _, out _, out _));
            // A quantity of 3 without SpecialLink is a plain count, so there is no spell to
            // decode.
            Assert.False(UWObjectMechanics.TryDecodeSpell(new UWObject(SwordId) { HasQuantity = true, Quantity = 3 }, null, false, out _, out _, out _, out _));
        }

        [Fact]
        public void TilesAnswerForOpenHalvesSlopesSightAndRoutes()
        {
            // For diagonal_se, subtile (6,1) lies in the open half and (1,6) does not; a solid
            // tile has no open half.
            Assert.True(UWTileQueries.IsSubTileInOpenHalf(UWTile.TileTypeEnum.diagonal_se, 6, 1));
            Assert.False(UWTileQueries.IsSubTileInOpenHalf(UWTile.TileTypeEnum.diagonal_se, 1, 6));
            Assert.False(UWTileQueries.IsSubTileInOpenHalf(UWTile.TileTypeEnum.solid, 3, 3));
            // A slope_n tile at height 2, stored from bit 4 up as in fLevelData; it is queried at
            // tile centre (32,32).
            var lOSlope = new UWTile(0, (uint)UWTile.TileTypeEnum.slope_n | (2 << 4), null, false);
            Assert.Equal(UWUnits.ZPosToWorld(16) + 8f, UWTileQueries.FloorHeightAt(lOSlope, 32f, 32f, 0, 0));
            // A world point at subtile 7 of column 2 and the centre of row 5 maps back to tile
            // (2,5).
            Assert.Equal(new UWTilePos(2, 5), UWTileQueries.WorldToTile(UWUnits.SubTileToWorldAxis(2, 7), UWUnits.TileCentreToWorldAxis(5)));

            // A wall across column 20 from row 0 to row 30.
            byte[] lyData = fLevelData();
            for (int liY = 0; liY <= 30; liY++)
            {
                // The whole word is overwritten, so those tiles lose their height and first-object
                // fields as well.
                UWBinary.Write32(lyData, TextureTableSize + (liY * 64 + 20) * 4, (int)UWTile.TileTypeEnum.solid);
            }
            UWLevel lOLevel = fLoad(lyData);
            // Points are tile × 8. Row 10 crosses the wall between columns 19 and 21 and is
            // blocked; row 40 lies past the wall's end and is clear.
            Assert.False(UWTilePath.TestBetweenPoints(lOLevel.TileData, 19 * 8, 10 * 8, 20, 21 * 8, 10 * 8, 20));
            Assert.True(UWTilePath.TestBetweenPoints(lOLevel.TileData, 19 * 8, 40 * 8, 20, 21 * 8, 40 * 8, 20));

            var lOTraverse = new UWTileTraverse(lOLevel, null);
            lOTraverse.SetCreature(UWCreatureMotion.Kind.Land, 8, false);
            var lORoute = new UWTileRoute();
            // The straight line from (19,10) to (21,10) meets the wall, so StraightLine returns
            // Blocked.
            Assert.Equal(UWTileRoute.Blocked, lORoute.StraightLine(19, 10, 21, 10, 2, lOTraverse.Triple));
            Assert.True(lORoute.FindPath(19, 10, 2, 21, 10, 2, 0, lOTraverse.Triple));
            Assert.Equal(new UWTilePos(21, 10), lORoute.Tiles[lORoute.Tiles.Count - 1]);
            // The path reaches (21,10) without entering the wall, so it must go round past row 30.
            Assert.DoesNotContain(lORoute.Tiles, pOTile => pOTile.X == 20 && pOTile.Y <= 30);
            // The same search with 5 in place of 0 finds no route.
            Assert.False(lORoute.FindPath(19, 10, 2, 21, 10, 2, 5, lOTraverse.Triple));
        }

        [Fact]
        public void CullsTakeRemainsFirstAndNeverCreaturesOrWhatHoldsSomething()
        {
            // Bones are culled at 1; a sword only at 3; a creature not even at 10; a sack holding
            // something never.
            Assert.True(UWObjectLimitRules.Culls(new UWObject(UWObjectIds.FirstBones), 1, null, null));
            Assert.False(UWObjectLimitRules.Culls(new UWObject(SwordId), 1, null, null));
            Assert.True(UWObjectLimitRules.Culls(new UWObject(SwordId), 3, null, null));
            Assert.False(UWObjectLimitRules.Culls(new UWNpc(CreatureId), 10, null, null));
            var lOSack = new UWObject(SackId);
            lOSack.SetContents(new List<UWObject> { new UWObject(CoinId) });
            Assert.False(UWObjectLimitRules.Culls(lOSack, 10, null, null));

            UWLevel lOLevel = fLoad(fLevelData());
            lOLevel.GetTile(12, 10).ObjectsInTile.Add(new UWObject(UWObjectIds.FirstBones));
            lOLevel.GetTile(10, 12).ObjectsInTile.Add(new UWObject(UWObjectIds.FirstBones));
            var lOGone = new List<UWObject>();
            // Two extra bones now lie near (10,10), but only one is culled, and the callback fires
            // once, for that one.
            int liCulled = UWObjectLimitRules.Cull(lOLevel, 10, 10, 3, 1,
                pO => UWObjectLimitRules.Culls(pO, 1, null, lOLevel.Masterlist), (pO, piX, piY) => lOGone.Add(pO));
            Assert.Equal(1, liCulled);
            Assert.Single(lOGone);
        }
    }
}
