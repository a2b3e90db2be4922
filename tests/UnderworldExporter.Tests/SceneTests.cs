using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.Rendering.Universal;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // The scene as the player builds it, run frame by frame over a small first-game installation:
    // the main menu and quitting (job 5), changing level through the loader (job 36), and the
    // world's surface over a loaded level (job 45).
    public class SceneTests : IDisposable
    {
        private const float FrameSeconds = 1f / 60f;
        private const int TextureTableSize = UWLevArkFile.Uw1TextureMapSize;
        private const int LevelArkBlocks = UWLevArkFile.Uw1MapNoteFirstBlock + UWLevArkFile.Uw1MapNoteLevelCount;
        private const int SackId = 128;
        private const int CoinId = 160;
        private const int CreatureId = 70;

        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-scene-" + Guid.NewGuid().ToString("N"));

        public SceneTests()
        {
            // Nothing here may write the player's own settings.
            UWUserSettings.SaveSuspended = true;
            UWUserSettings.ShowOpeningSequence = false;
            Directory.CreateDirectory(Path.Combine(msRoot, "DATA"));
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "LEV.ARK"), fLevels());
            // What else the data and a new character's world read: a strings file of one tree node
            // and no blocks, the palettes, the screen's frame, the body, the flasks (the empty one
            // is picture 75) and the objects' pictures up to the coin.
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

        // The first game's LEV.ARK with two levels: every tile open at height 2; on the first, tile
        // (10,10) holds a sack with three coins and tile (11,10) a creature.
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
                    fTileFirst(lyBlock, 10, 10, 256);
                    fTileFirst(lyBlock, 11, 10, 2);
                    fWrite(lyBlock, 256, new UWObject(SackId) { Quality = 40 }, 0, 257);
                    fWrite(lyBlock, 257, new UWObject(CoinId) { HasQuantity = true, Quality = 40 }, 0, 3);
                    fWrite(lyBlock, 2, new UWObject(CreatureId) { Quality = 1, ZPos = 16 }, 0, 0);
                    lyBlock[UWLevArkLayout.ObjectOffset(2) + 8] = 20;
                    liFirstStatic = 258;
                }
                List<int> lOStatics = new List<int>();
                for (int i = liFirstStatic; i < UWLevArkLayout.ObjectCount; i++) lOStatics.Add(i);
                List<int> lOMobiles = new List<int>();
                for (int i = liLevel == 0 ? 3 : 2; i < UWLevArkLayout.MobileCount; i++) lOMobiles.Add(i);
                UWLevArkCodec.WriteStaticFreeList(lyBlock, 0, lOStatics);
                UWLevArkCodec.WriteMobileFreeList(lyBlock, 0, lOMobiles);
                UWLevArkCodec.WriteActiveMobiles(lyBlock, 0, liLevel == 0 ? new List<int> { 2 } : new List<int>());
                UWBinary.Write16(lyBlock, UWLevArkLayout.MagicOffset, UWLevArkLayout.Magic);
                lOArk.WriteBlock(liLevel, lyBlock);
                lOArk.WriteBlock(UWLevArkFile.Uw1TextureMapFirstBlock + liLevel, new byte[TextureTableSize]);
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

        private static void fTileFirst(byte[] pyBlock, int piX, int piY, int piFirst)
        {
            int liAt = (piY * 64 + piX) * 4;
            UWBinary.Write32(pyBlock, liAt, (int)(UWBinary.Read32(pyBlock, liAt) | ((uint)piFirst << UWLevArkLayout.TileFirstObjectShift)));
        }

        private static void fWrite(byte[] pyBlock, int piSlot, UWObject pOObject, int piNext, int piQuantity)
        {
            UWObjectRecordCodec.Write(pyBlock, UWLevArkLayout.ObjectOffset(piSlot), pOObject, pOObject.ID, piNext, piQuantity);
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

        // Runs frames, reloading the scene when asked as the player does, until the condition holds.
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

        private static bool fHasWorld()
        {
            return UWScene.LevelLoader != null && UWScene.LevelLoader.HasWorld;
        }

        // A new first-game character: its world begins on the first level.
        private static UWLevelLoader fBeginNewCharacter()
        {
            fBuildScene();
            Assert.True(fRunUntil(() => UWScene.LevelLoader != null && UWScene.LevelLoader.UWDataImporter != null));
            UWGameStart.StartNewCharacter(new byte[UWPlayerFile.Uw1RecordSize]);
            Assert.True(fRunUntil(fHasWorld));
            return UWScene.LevelLoader;
        }

        [Fact]
        public void MainMenuComesUpOverTheDataAndQuittingWithoutItEndsTheProgram()
        {
            fBuildScene();
            Assert.True(fRunUntil(() => UWMainMenu.IsOpen));
            UWLevelLoader lOLoader = UWScene.LevelLoader;
            Assert.NotNull(lOLoader.UWDataImporter);
            Assert.False(lOLoader.HasWorld);
            Assert.True(UWMainMenu.AcceptsMenuBar);

            // With no world, quitting to the main menu keeps the menu up.
            UWSaveFlow.QuitToMainMenu();
            Assert.True(UWMainMenu.IsOpen);
            Assert.False(Engine.QuitRequested);

            // With no menu either, it ends the program.
            UnityEngine.Object.Destroy(UWScene.MainMenu);
            Engine.RunFrame(FrameSeconds);
            UWSaveFlow.QuitToMainMenu();
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void TravelThroughTheLoaderTakesThePlayerToTheOtherLevelAndLeavingBringsBackTheMenu()
        {
            UWLevelLoader lOLoader = fBeginNewCharacter();
            Assert.Equal(0, lOLoader.CurrentLevelIndex);
            Assert.False(UWMainMenu.IsOpen);

            UWWorld lOWorld = UWWorld.Of(lOLoader);
            lOWorld.TravelTo(1, 20, 21);
            Assert.Equal(1, lOLoader.CurrentLevelIndex);
            Assert.Same(lOLoader.CurrentLevel, lOWorld.Level);
            Assert.Equal(new UWTilePos(20, 21), lOLoader.WorldPositionToTile(UWScene.Player.transform.position));

            // Back on the first level, the sack is where it lay.
            lOWorld.TeleportTo(0, 12, 12);
            Assert.Equal(0, lOLoader.CurrentLevelIndex);
            Assert.Contains(lOLoader.CurrentLevel.GetTile(10, 10).ObjectsInTile, pO => pO.ID == SackId);

            UWGameStart.LeaveToMainMenu();
            Assert.True(fRunUntil(() => UWMainMenu.IsOpen));
            Assert.False(fHasWorld());
        }

        [Fact]
        public void WorldSurfaceHidesRemovesSpawnsAndFindsOnTheLoadedLevel()
        {
            UWLevelLoader lOLoader = fBeginNewCharacter();
            UWWorld lOWorld = UWWorld.Of(lOLoader);
            Assert.Same(lOWorld, UWScene.World);
            Assert.Equal(0, lOWorld.LevelIndex);
            Assert.Same(lOLoader.CurrentLevel, lOWorld.Level);
            Assert.NotNull(lOWorld.Presentation);

            UWObject lOSack = lOLoader.CurrentLevel.GetTile(10, 10).ObjectsInTile.Find(pO => pO.ID == SackId);
            Assert.NotNull(lOSack);
            Assert.True(lOLoader.TryGetEntity(lOSack, out UWEntityInfo lOBody));
            lOWorld.SetObjectHidden(lOSack, true);
            Assert.True(lOSack.IsHidden);
            Assert.False(lOBody.gameObject.activeSelf);

            Assert.True(lOWorld.Remove(lOSack));
            Assert.DoesNotContain(lOSack, lOLoader.CurrentLevel.GetTile(10, 10).ObjectsInTile);

            Assert.True(lOWorld.SpawnNewObject(CoinId, new UWTilePos(12, 10), 2, UWWorldEdit.Arrival.Created));
            Assert.Contains(lOLoader.CurrentLevel.GetTile(12, 10).ObjectsInTile, pO => pO.ID == CoinId);

            List<UWCreatureRef> lOFound = new List<UWCreatureRef>();
            Assert.Equal(1, lOWorld.FindCreatures(UWTileArea.WholeLevel, UWCreatureFilter.Any, lOFound));

            lOWorld.Presentation.AddMessage("A message for the scroll.");
        }
    }
}
