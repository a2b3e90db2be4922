using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // Taking a stack from the world, the count asked, and putting the part down again (job 24), in
    // the scene as the player builds it over a small first-game installation.
    public class TakeCarryTests : IDisposable
    {
        private const float FrameSeconds = 1f / 60f;
        private const int LevelArkBlocks = UWLevArkFile.Uw1MapNoteFirstBlock + UWLevArkFile.Uw1MapNoteLevelCount;
        private const int CoinId = 160;

        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-take-" + Guid.NewGuid().ToString("N"));

        public TakeCarryTests()
        {
            UWUserSettings.SaveSuspended = true;
            UWUserSettings.ShowOpeningSequence = false;
            Directory.CreateDirectory(Path.Combine(msRoot, "DATA"));
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "LEV.ARK"), fLevels());
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "STRINGS.PAK"), new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 });
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "PALS.DAT"), new byte[UWPalettes.MainSize * 8]);
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "MAIN.BYT"), new byte[320 * 200]);
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "BODIES.GR"), fPictures(1));
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "FLASKS.GR"), fPictures(76));
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "OBJECTS.GR"), fPictures(CoinId + 1));
            UWUserSettings.GogInstallPath = msRoot;
            UWGameStart.ForgetStart();
        }

        public void Dispose()
        {
            Engine.UnloadScene();
            UWGameStart.ForgetStart();
            Directory.Delete(msRoot, true);
        }

        // The first game's LEV.ARK with two open levels at height 2; tile (10,10) of the first holds
        // five coins.
        private static byte[] fLevels()
        {
            UWArk lOArk = UWArk.Create(UWArk.LayoutEnum.Uw1, LevelArkBlocks);
            for (int liLevel = 0; liLevel < 2; liLevel++)
            {
                byte[] lyBlock = new byte[UWLevArkLayout.CommonBlockSize];
                for (int liTile = 0; liTile < UWLevArkLayout.TileCount; liTile++)
                {
                    UWBinary.Write32(lyBlock, liTile * 4, (int)UWTile.TileTypeEnum.open | (2 << 4));
                }
                int liFirstStatic = 256;
                if (liLevel == 0)
                {
                    int liAt = (10 * 64 + 10) * 4;
                    UWBinary.Write32(lyBlock, liAt, (int)(UWBinary.Read32(lyBlock, liAt) | (256u << UWLevArkLayout.TileFirstObjectShift)));
                    UWObject lOCoins = new UWObject(CoinId) { HasQuantity = true, Quality = 40 };
                    UWObjectRecordCodec.Write(lyBlock, UWLevArkLayout.ObjectOffset(256), lOCoins, CoinId, 0, 5);
                    liFirstStatic = 257;
                }
                List<int> lOStatics = new List<int>();
                for (int i = liFirstStatic; i < UWLevArkLayout.ObjectCount; i++) lOStatics.Add(i);
                List<int> lOMobiles = new List<int>();
                for (int i = 2; i < UWLevArkLayout.MobileCount; i++) lOMobiles.Add(i);
                UWLevArkCodec.WriteStaticFreeList(lyBlock, 0, lOStatics);
                UWLevArkCodec.WriteMobileFreeList(lyBlock, 0, lOMobiles);
                UWLevArkCodec.WriteActiveMobiles(lyBlock, 0, new List<int>());
                UWBinary.Write16(lyBlock, UWLevArkLayout.MagicOffset, UWLevArkLayout.Magic);
                lOArk.WriteBlock(liLevel, lyBlock);
                lOArk.WriteBlock(UWLevArkFile.Uw1TextureMapFirstBlock + liLevel, new byte[UWLevArkFile.Uw1TextureMapSize]);
            }
            return lOArk.ToBytes();
        }

        // A .GR file of that many entries, each the same 8-bit picture of one pixel.
        private static byte[] fPictures(int piCount)
        {
            byte[] lyFile = new byte[3 + piCount * 4 + 6];
            lyFile[0] = 1;
            UWBinary.Write16(lyFile, 1, piCount);
            for (int i = 0; i < piCount; i++) UWBinary.Write32(lyFile, 3 + i * 4, 3 + piCount * 4);
            new byte[] { 0x04, 1, 1, 1, 0, 5 }.CopyTo(lyFile, 3 + piCount * 4);
            return lyFile;
        }

        // The scene as the player's table makes it, woken together.
        private static void fBuildScene()
        {
            Engine.BeginSceneBuild();
            GameObject lOLoader = new GameObject("Level Loader");
            lOLoader.AddComponent<UnderworldRevisited.UWSettings>();
            lOLoader.AddComponent<UWLevelLoader>();
            lOLoader.AddComponent<UWLighting>();
            lOLoader.AddComponent<UWCritterDriver>();
            lOLoader.AddComponent<UWMainMenu>();
            GameObject lOPlayer = new GameObject("Player");
            lOPlayer.AddComponent<CharacterController>();
            lOPlayer.AddComponent<UWPlayerMovement>();
            lOPlayer.AddComponent<UWControlScheme>();
            lOPlayer.AddComponent<UWPlayerLook>();
            lOPlayer.AddComponent<UWPlayerTerrain>();
            GameObject lOCamera = new GameObject("Main Camera");
            lOCamera.transform.SetParent(lOPlayer.transform, false);
            lOCamera.tag = "MainCamera";
            lOCamera.AddComponent<Camera>();
            lOCamera.AddComponent<UniversalAdditionalCameraData>();
            lOCamera.AddComponent<UWGameUI>();
            lOCamera.AddComponent<Interaction>();
            lOCamera.AddComponent<UWCharacter>();
            lOCamera.AddComponent<UWInventory>();
            lOCamera.AddComponent<UWItemDrag>();
            Engine.EndSceneBuild();
        }

        private static bool fRunUntil(Func<bool> pFDone, int piFrames = 600)
        {
            for (int liFrame = 0; liFrame < piFrames; liFrame++)
            {
                Engine.RunFrame(FrameSeconds);
                if (Engine.SceneLoadRequested)
                {
                    Engine.UnloadScene();
                    fBuildScene();
                }
                if (pFDone()) return true;
            }
            return false;
        }

        private static void fPress(Key peKey)
        {
            HostInput.SetKey(peKey, true);
            Engine.RunFrame(FrameSeconds);
            HostInput.SetKey(peKey, false);
            Engine.RunFrame(FrameSeconds);
        }

        private static int fCoinsOnLevel(UWLevelLoader pOLoader)
        {
            int liCoins = 0;
            foreach (UWEntityInfo lOInfo in pOLoader.GetWorldEntities())
            {
                if (lOInfo != null && lOInfo.ObjectData != null && lOInfo.ObjectData.ID == CoinId)
                {
                    liCoins += UWStackRules.CountAtLeastOne(lOInfo.ObjectData);
                }
            }
            return liCoins;
        }

        [Fact]
        public void AStackTakenFromTheWorldAsksHowManyAndThePartOnThePointerIsPutDownAhead()
        {
            fBuildScene();
            Assert.True(fRunUntil(() => UWScene.LevelLoader != null && UWScene.LevelLoader.UWDataImporter != null));
            UWGameStart.StartNewCharacter(new byte[UWPlayerFile.Uw1RecordSize]);
            Assert.True(fRunUntil(() => UWScene.LevelLoader.HasWorld));
            UWLevelLoader lOLoader = UWScene.LevelLoader;
            UWWorld.Of(lOLoader).TeleportTo(0, 12, 10);
            UWObject lOCoins = lOLoader.CurrentLevel.GetTile(10, 10).ObjectsInTile.Find(pO => pO.ID == CoinId);
            Assert.True(lOLoader.TryGetEntity(lOCoins, out UWEntityInfo lOBody));
            UWItemDrag lODrag = UWScene.ItemDrag;
            UWInventory lOPack = UWScene.Inventory;

            // A stack asks how many before anything leaves the floor; two are typed.
            Assert.Null(lODrag.WorldDragRefusal());
            Assert.True(lODrag.TryBeginWorldDrag(lOBody));
            Assert.True(lODrag.IsAskingCount);
            Assert.Null(lOPack.CursorItem);
            fPress(Key.Digit2);
            fPress(Key.Enter);
            Assert.False(lODrag.IsAskingCount);
            Assert.Equal(2, UWStackRules.Count(lOPack.CursorItem));
            Assert.Equal(3, UWStackRules.Count(lOCoins));
            Assert.Equal(UWItemDrag.DragState.StickyDrag, lODrag.State);
            Assert.Equal("a drag in state StickyDrag", lODrag.WorldDragRefusal());

            // Let go low in the view: set down ahead. The emptied drag ends with its holder, and
            // the next take is free again.
            Assert.True(UWPlayerThrow.TryDropOrThrowAtView(86, 0, Camera.main.transform, lOPack, lOLoader, UWScene.Interaction));
            Assert.Null(lOPack.CursorItem);
            Assert.Equal(5, fCoinsOnLevel(lOLoader));
            lODrag.SmokeEndEmptyDrag();
            Assert.Equal(UWItemDrag.DragState.Idle, lODrag.State);
            Assert.Null(lODrag.WorldDragRefusal());
        }
    }
}
