// A stand-in for the game's data: two small levels, made through the project's level writer.
using System;
using System.Collections.Generic;
using System.IO;
using UWDataImport.UWData;

namespace GameData
{
    /// <summary>
    /// LEV.ARK: each level begins as a blank block (solid rock, every object slot free), is read
    /// into a UWLevel, given its rooms and things, and written back with UWLevelWriter. Level 1:
    /// the start room (the start square, a stack of coins, a dagger, an apple, a sack with food in
    /// it, a book, the rune bag, a loose rune, the key, a lever with its trap, the
    /// storekeeper who talks and trades), a plain door east to a room with a hostile rat, another
    /// west to a closet, a locked door south, stairs north down to level 2, two map notes. Level 2: a room to arrive
    /// in with stairs back up.
    /// </summary>
    public static class StandInLevels
    {
        public const int StartX = 32, StartY = 32;

        /// <summary>Where a new game begins on level 1: the first game reads it from its executable, the second has its own.</summary>
        public static (int X, int Y) StartOf(UWGame peGame)
        {
            return peGame == UWGame.Uw2 ? (UWGameProfileUw2.NewGameTileX, UWGameProfileUw2.NewGameTileY) : (StartX, StartY);
        }

        // The first level is laid out around the game's start: its tiles are this far from the ones named here.
        private static int miDx, miDy;
        public const int FloorHeight = 2;
        public const int KeyNumber = 1;

        // A trigger's flags: the player sets it off (the second game reads bit 4), again and again.
        private const int TriggerFlags = 4 | UWTrapRulesUw2.RepeatableFlag;

        // Where each level's stairs stand and where they lead.
        public const int StairsDownX = 32, StairsDownY = 28, ArriveDownX = 32, ArriveDownY = 31;
        public const int StairsUpX = 32, StairsUpY = 29, ArriveUpX = 32, ArriveUpY = 30;

        public const int PlainDoorX = 35, PlainDoorY = 32;
        public const int ClosetDoorX = 27, ClosetDoorY = 32;
        public const int LockedDoorX = 32, LockedDoorY = 35;

        /// <summary>LEV.ARK for the game, its levels read through the given pictures (for their looks).</summary>
        public static byte[] LevArk(UWGame peGame, UWTextures pOTextures)
        {
            UWLevArkFile lOFile = peGame == UWGame.Uw2 ? UWLevArkFile.Uw2 : UWLevArkFile.Uw1;
            UWArk lOArk = UWArk.Create(peGame == UWGame.Uw2 ? UWArk.LayoutEnum.Uw2 : UWArk.LayoutEnum.Uw1, lOFile.DeclaredBlockCount);
            byte[] lyTextures = fTextureMap(lOFile);
            // The first game reads every one of its levels; the second leaves out those it has no block for.
            int liLevels = peGame == UWGame.Uw2 ? 2 : lOFile.LevelCount;
            for (int liLevel = 0; liLevel < liLevels; liLevel++)
            {
                UWLevel lOLevel = fRead(liLevel, fBlankBlock(lOFile), lyTextures, pOTextures, lOFile);
                (int liStartX, int liStartY) = StartOf(peGame);
                miDx = liLevel == 0 ? liStartX - StartX : 0;
                miDy = liLevel == 0 ? liStartY - StartY : 0;
                if (liLevel == 0) fFirstLevel(lOLevel);
                else if (liLevel == 1) fSecondLevel(lOLevel, liStartX - StartX, liStartY - StartY);
                UWLevelWriter.Warnings.Clear();
                byte[] lyBlock = UWLevelWriter.BuildBlock(lOLevel, fBlankBlock(lOFile));
                if (UWLevelWriter.Warnings.Count > 0) throw new InvalidOperationException(string.Join("; ", UWLevelWriter.Warnings));
                lOArk.WriteBlock(lOFile.MapBlock(liLevel), lyBlock, UWArk.CompressFlag);
                lOArk.WriteBlock(lOFile.TextureMapBlock(liLevel), lyTextures, 0);
            }
            List<UWLevel.MapNote> lONotes = new List<UWLevel.MapNote>
            {
                new UWLevel.MapNote { Text = "Start here", X = 150, Y = 80 },
                new UWLevel.MapNote { Text = "Stairs down", X = 150, Y = 40 },
            };
            lOArk.WriteBlock(lOFile.MapNoteBlock(0), UWSaveCodec.BuildMapNoteBlock(lONotes), UWArk.CompressFlag);
            return lOArk.ToBytes();
        }

        // The texture map: wall slots and floor slots onto the few textures there are.
        private static byte[] fTextureMap(UWLevArkFile pOFile)
        {
            byte[] lyMap = new byte[pOFile.TextureMapSize];
            if (pOFile == UWLevArkFile.Uw2)
            {
                for (int liSlot = 0; liSlot < 64; liSlot++) UWBinary.Write16(lyMap, liSlot * 2, liSlot % 8);
                return lyMap;
            }
            for (int liSlot = 0; liSlot < 48; liSlot++) UWBinary.Write16(lyMap, liSlot * 2, liSlot % 4);
            for (int liSlot = 0; liSlot < 10; liSlot++) UWBinary.Write16(lyMap, 0x60 + liSlot * 2, liSlot % 4);
            return lyMap;
        }

        // Solid rock, every slot free, the active list empty.
        private static byte[] fBlankBlock(UWLevArkFile pOFile)
        {
            byte[] lyBlock = new byte[pOFile.BlockSize];
            List<int> lOMobiles = new List<int>();
            for (int liSlot = UWLevArkLayout.FirstFreeMobileSlot; liSlot < UWLevArkLayout.MobileCount; liSlot++) lOMobiles.Add(liSlot);
            List<int> lOStatics = new List<int>();
            for (int liSlot = UWLevArkLayout.MobileCount; liSlot < UWLevArkLayout.ObjectCount; liSlot++) lOStatics.Add(liSlot);
            UWLevArkCodec.WriteMobileFreeList(lyBlock, 0, lOMobiles);
            UWLevArkCodec.WriteStaticFreeList(lyBlock, 0, lOStatics);
            UWLevArkCodec.WriteActiveMobiles(lyBlock, 0, new List<int>());
            UWBinary.Write16(lyBlock, UWLevArkLayout.MagicOffset, UWLevArkLayout.Magic);
            return lyBlock;
        }

        private static UWLevel fRead(int piLevel, byte[] pyBlock, byte[] pyTextures, UWTextures pOTextures, UWLevArkFile pOFile)
        {
            if (pOFile == UWLevArkFile.Uw2) return new UWLevel(piLevel + 1, pyBlock, pyTextures, pOTextures, pOFile);
            byte[] lyRaw = new byte[pyBlock.Length + pyTextures.Length];
            pyBlock.CopyTo(lyRaw, 0);
            pyTextures.CopyTo(lyRaw, pyBlock.Length);
            return new UWLevel(piLevel + 1, lyRaw, 0u, (uint)pyBlock.Length, pOTextures);
        }

        // ---- the rooms ----

        private static void fOpen(UWLevel pOLevel, int piLeft, int piTop, int piRight, int piBottom, int piWall)
        {
            for (int liY = piTop + miDy; liY <= piBottom + miDy; liY++)
            {
                for (int liX = piLeft + miDx; liX <= piRight + miDx; liX++)
                {
                    UWTile lOTile = pOLevel.GetTile(liX, liY);
                    lOTile.RawTileData = (uint)UWTile.TileTypeEnum.open | (uint)(FloorHeight << 4) | (uint)((liX + liY) % 2) << 10 | (uint)piWall << 16;
                }
            }
        }

        private static void fFirstLevel(UWLevel pOLevel)
        {
            fOpen(pOLevel, 28, 30, 34, 34, 0);
            fOpen(pOLevel, StairsDownX, StairsDownY, StairsDownX, 29, 1);
            fOpen(pOLevel, PlainDoorX, PlainDoorY, PlainDoorX, PlainDoorY, 1);
            fOpen(pOLevel, 36, 30, 40, 34, 2);
            fOpen(pOLevel, LockedDoorX, LockedDoorY, LockedDoorX, LockedDoorY, 1);
            fOpen(pOLevel, 30, 36, 34, 39, 3);
            fOpen(pOLevel, ClosetDoorX, ClosetDoorY, ClosetDoorX, ClosetDoorY, 1);
            fOpen(pOLevel, 25, 31, 26, 33, 2);

            fPut(pOLevel, 33, 31, fThing(StandInObjects.Dagger, 0, 40));
            fPut(pOLevel, 31, 31, fStack(StandInObjects.Coins, 12));
            fPut(pOLevel, 33, 33, fThing(StandInObjects.Apple, 0, 40));
            UWObject lOSack = fThing(StandInObjects.Sack, 0, 40);
            lOSack.SetContents(new List<UWObject> { fThing(StandInObjects.Bread, 0, 40), fThing(StandInObjects.Apple, 0, 40) });
            fPut(pOLevel, 31, 33, lOSack);
            UWObject lOBook = fThing(StandInObjects.Book, 0, 40);
            lOBook.HasQuantity = true;
            lOBook.Quantity = UWObjectRecordCodec.SpecialLinkBit + 1;
            fPut(pOLevel, 30, 32, lOBook);
            // The rune bag holds no stones: both games keep the runes in the player's record (StandInData.Runes).
            fPut(pOLevel, 30, 31, fThing(StandInObjects.RuneBag, 0, 40));
            fPut(pOLevel, 34, 31, fThing(StandInObjects.FirstRune + (int)UWPlayerData.Rune.Ort, 0, 40));
            UWObject lOKey = fThing(StandInObjects.Key, 0, 40);
            lOKey.Owner = KeyNumber;
            fPut(pOLevel, 33, 30, lOKey);

            // The lever on the west wall: its use trigger sets off a text trap and a small damage trap.
            UWObject lODamage = fThing(UWTrapRules.DamageTrapId, 0, 0);
            lODamage.Quality = 1;
            // The text trap's quality and owner (both 0) name the level's first string; its link is the damage trap.
            UWObject lOText = fThing(UWTrapRules.TextTrapId, 0, 0);
            lOText.Quantity = (ushort)fSlot(pOLevel, lODamage);
            UWObject lOTrigger = fThing(UWTrapRules.UseTriggerId, 0, 0);
            lOTrigger.Quality = (ushort)(28 + miDx);
            lOTrigger.Owner = (ushort)(31 + miDy);
            lOTrigger.Quantity = (ushort)fSlot(pOLevel, lOText);
            lOTrigger.Flags = TriggerFlags;
            UWObject lOLever = fThing(StandInObjects.Lever, 2, 48);
            lOLever.XPos = 0;
            lOLever.Quantity = (ushort)fSlot(pOLevel, lOTrigger);
            fPut(pOLevel, 28, 31, lOLever);

            // The plain doors east (the rat's) and west (a closet's), the locked one south.
            fPut(pOLevel, PlainDoorX, PlainDoorY, fThing(StandInObjects.Door, 2, 16));
            fPut(pOLevel, ClosetDoorX, ClosetDoorY, fThing(StandInObjects.Door, 2, 16));
            UWObject lOLock = fThing(StandInObjects.Lock, 0, 0);
            lOLock.Quality = KeyNumber;
            UWLockRules.SetLocked(lOLock, true);
            UWObject lOLocked = fThing(StandInObjects.Door, 0, 16);
            lOLocked.Quantity = (ushort)fSlot(pOLevel, lOLock);
            fPut(pOLevel, LockedDoorX, LockedDoorY, lOLocked);

            fStairs(pOLevel, StairsDownX, StairsDownY, 2, ArriveDownX, ArriveDownY);

            // The storekeeper who talks and trades, with goods of his own; the hostile rat beyond
            // the plain door; a torch behind the locked one.
            UWNpc lOKeeper = fCreature(pOLevel, StandInObjects.Storekeeper, 29, 33, 2, 40);
            lOKeeper.NPCwhoami = StandInText.ConversationSlot;
            lOKeeper.SetContents(new List<UWObject> { fThing(StandInObjects.Torch, 0, 40), fThing(StandInObjects.Bread, 0, 40) });
            fPut(pOLevel, 29, 33, lOKeeper);
            UWNpc lORat = fCreature(pOLevel, StandInObjects.Rat, 39, 32, 0, 12);
            fPut(pOLevel, 39, 32, lORat);
            fPut(pOLevel, 32, 38, fThing(StandInObjects.Torch, 0, 40));
        }

        // The second level lies as named; its stairs lead back beside the first level's, wherever that lies.
        private static void fSecondLevel(UWLevel pOLevel, int piFirstDx, int piFirstDy)
        {
            fOpen(pOLevel, 30, 30, 34, 34, 0);
            fOpen(pOLevel, StairsUpX, StairsUpY, StairsUpX, StairsUpY, 1);
            fStairs(pOLevel, StairsUpX, StairsUpY, 1, ArriveUpX + piFirstDx, ArriveUpY + piFirstDy);
            fPut(pOLevel, 33, 33, fThing(StandInObjects.Apple, 0, 40));
        }

        // Stairs: a move trigger on the tile and the teleport trap it sets off, to a level (from 1) and tile.
        private static void fStairs(UWLevel pOLevel, int piX, int piY, int piLevel, int piToX, int piToY)
        {
            UWObject lOTeleport = fThing(UWTrapRules.TeleportTrapId, 0, 0);
            // The second game reads the teleport's flags from its X: none, so the map stays on.
            lOTeleport.XPos = 0;
            lOTeleport.Quality = (ushort)piToX;
            lOTeleport.Owner = (ushort)piToY;
            lOTeleport.ZPos = piLevel;
            UWObject lOTrigger = fThing(UWTrapRules.MoveTriggerId, 0, FloorHeight * 8);
            lOTrigger.Quality = (ushort)(piX + miDx);
            lOTrigger.Owner = (ushort)(piY + miDy);
            lOTrigger.Quantity = (ushort)fSlot(pOLevel, lOTeleport);
            lOTrigger.Flags = TriggerFlags;
            fPut(pOLevel, piX, piY, lOTrigger);
        }

        private static UWObject fThing(int piId, int piHeading, int piQualityOrHeight)
        {
            UWObject lOThing = new UWObject((ushort)piId)
            {
                Heading = (ushort)piHeading,
                XPos = 4,
                YPos = 4,
                ZPos = FloorHeight * 8,
                Quality = (ushort)Math.Min(piQualityOrHeight, UWObjectIds.MaxQuality),
            };
            return lOThing;
        }

        private static UWObject fStack(int piId, int piCount)
        {
            UWObject lOStack = fThing(piId, 0, 40);
            lOStack.HasQuantity = true;
            lOStack.Quantity = (ushort)piCount;
            return lOStack;
        }

        // A creature in a mobile slot of its own, at home where it stands; attitude 0 is hostile.
        private static UWNpc fCreature(UWLevel pOLevel, int piId, int piX, int piY, int piAttitude, int piHitPoints)
        {
            UWNpc lONpc = new UWNpc((ushort)piId)
            {
                XPos = 4,
                YPos = 4,
                ZPos = FloorHeight * 8,
                Quality = 40,
                HitPoints = (byte)piHitPoints,
                NPCAttitude = (byte)piAttitude,
                NPCGoal = (byte)(piAttitude == 0 ? UWCritterBrain.GoalAttack : 0),
                NPCGTarg = (byte)(piAttitude == 0 ? 1 : 0),
                NPCLevel = 1,
                NPCXHome = (byte)piX,
                NPCYHome = (byte)piY,
                NPCUsed = true,
                TileX = piX,
                TileY = piY,
            };
            if (!pOLevel.TryPlaceInFreeMobileSlot(lONpc, out _)) throw new InvalidOperationException("no mobile slot left");
            return lONpc;
        }

        // An object held by no tile, in a static slot of its own, for a link to name.
        private static int fSlot(UWLevel pOLevel, UWObject pOThing)
        {
            int liSlot = pOLevel.TakeStaticSlot();
            pOLevel.Masterlist[liSlot] = pOThing;
            return liSlot;
        }

        private static void fPut(UWLevel pOLevel, int piX, int piY, UWObject pOThing)
        {
            pOThing.TileX = piX + miDx;
            pOThing.TileY = piY + miDy;
            if (pOThing is UWNpc lONpc)
            {
                lONpc.NPCXHome = (byte)pOThing.TileX;
                lONpc.NPCYHome = (byte)pOThing.TileY;
            }
            pOLevel.GetTile(pOThing.TileX, pOThing.TileY).ObjectsInTile.Add(pOThing);
        }
    }
}
