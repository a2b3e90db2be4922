/*
 * Drives the player's scene frame by frame over a small first-game installation. Each test builds
 * the installation in its constructor: two open levels, with a sack holding coins and one creature
 * placed on the first. Dispose tears the installation down again. The tests check the main menu
 * and quitting, travel between levels with the first level's objects kept, and the world surface
 * that hides, removes, spawns and finds objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Host;
using UWDataImport.UWData;
using Xunit;
using static UnderworldExporter.Tests.SceneRun;

namespace UnderworldExporter.Tests
{
    // The scene as the player builds it, run frame by frame over a small first-game installation:
    // the main menu and quitting, changing level through the loader, and the
    // world's surface over a loaded level.
    public class SceneTests : IDisposable
    {
        private const int SackId = 128;
        private const int CoinId = 160;
        private const int CreatureId = 70;

        /// <summary>
        /// A unique folder for each test instance, so every test gets its own installation.
        /// </summary>
        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-scene-" + Guid.NewGuid().ToString("N"));

        public SceneTests()
        {
            // Asks for CoinId + 1 object pictures, which is 161, so every id up to the coin's 160
            // has a picture to show.
            Install(msRoot, Levels(fFirstLevel), CoinId + 1);
        }

        public void Dispose()
        {
            Uninstall(msRoot);
        }

        // On the first level tile (10,10) holds a sack with three coins and tile (11,10) a creature.
        private static (int, int) fFirstLevel(byte[] pyBlock)
        {
            // Static slot 256 is the first on tile (10,10), and mobile slot 2 is the first on tile
            // (11,10).
            TileFirst(pyBlock, 10, 10, 256);
            TileFirst(pyBlock, 11, 10, 2);
            // The sack's last argument is 257, the coin stack's slot, which ties the coins to the
            // sack. The coin stack itself carries a quantity of 3.
            WriteObject(pyBlock, 256, new UWObject(SackId) { Quality = 40 }, 0, 257);
            WriteObject(pyBlock, 257, new UWObject(CoinId) { HasQuantity = true, Quality = 40 }, 0, 3);
            WriteObject(pyBlock, 2, new UWObject(CreatureId) { Quality = 1, ZPos = 16 }, 0, 0);
            pyBlock[UWLevArkLayout.ObjectOffset(2) + 8] = 20;
            // Statics 256 and 257 are now used, so the first free static is 258. Mobile 2 is used,
            // so the first free mobile is 3. Levels then makes mobiles 2 up to 3, that is only
            // slot 2, active.
            return (258, 3);
        }

        [Fact]
        public void MainMenuComesUpOverTheDataAndQuittingWithoutItEndsTheProgram()
        {
            BuildScene();
            Assert.True(RunUntil(() => UWMainMenu.IsOpen));
            UWLevelLoader lOLoader = UWScene.LevelLoader;
            Assert.NotNull(lOLoader.UWDataImporter);
            Assert.False(lOLoader.HasWorld);
            Assert.True(UWMainMenu.AcceptsMenuBar);

            // With no world, quitting to the main menu keeps the menu up.
            UWSaveFlow.QuitToMainMenu();
            // With no world loaded, quitting to the main menu leaves the menu open and asks
            // nothing of the engine.
            Assert.True(UWMainMenu.IsOpen);
            Assert.False(Engine.QuitRequested);

            // With no menu either, it ends the program.
            UnityEngine.Object.Destroy(UWScene.MainMenu);
            // Destroy takes effect only after a frame, so a frame is run before the quit call sees
            // no menu.
            Engine.RunFrame(FrameSeconds);
            UWSaveFlow.QuitToMainMenu();
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void TravelThroughTheLoaderTakesThePlayerToTheOtherLevelAndLeavingBringsBackTheMenu()
        {
            UWLevelLoader lOLoader = BeginNewCharacter();
            Assert.Equal(0, lOLoader.CurrentLevelIndex);
            Assert.False(UWMainMenu.IsOpen);

            UWWorld lOWorld = UWWorld.Of(lOLoader);
            lOWorld.TravelTo(1, 20, 21);
            Assert.Equal(1, lOLoader.CurrentLevelIndex);
            Assert.Same(lOLoader.CurrentLevel, lOWorld.Level);
            // The player's transform must land on the requested tile, which confirms the move
            // placed the player as well as switching the level.
            Assert.Equal(new UWTilePos(20, 21), lOLoader.WorldPositionToTile(UWScene.Player.transform.position));

            // Back on the first level, the sack is where it lay.
            lOWorld.TeleportTo(0, 12, 12);
            Assert.Equal(0, lOLoader.CurrentLevelIndex);
            // The sack is still on (10,10) after a round trip, so the first level's state survives
            // leaving it.
            Assert.Contains(lOLoader.CurrentLevel.GetTile(10, 10).ObjectsInTile, pO => pO.ID == SackId);

            UWGameStart.LeaveToMainMenu();
            // Leaving asks for a scene reload. RunUntil answers that by rebuilding the scene,
            // after which the menu comes back with no world.
            Assert.True(RunUntil(() => UWMainMenu.IsOpen));
            Assert.False(HasWorld());
        }

        [Fact]
        public void WorldSurfaceHidesRemovesSpawnsAndFindsOnTheLoadedLevel()
        {
            UWLevelLoader lOLoader = BeginNewCharacter();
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
            // Hiding sets the object's flag and also switches off its entity's game object in the
            // scene.
            Assert.False(lOBody.gameObject.activeSelf);

            Assert.True(lOWorld.Remove(lOSack));
            Assert.DoesNotContain(lOSack, lOLoader.CurrentLevel.GetTile(10, 10).ObjectsInTile);

            // The coin spawns at height 2, the height every tile in these levels is open at.
            Assert.True(lOWorld.SpawnNewObject(CoinId, new UWTilePos(12, 10), 2, UWWorldEdit.Arrival.Created));
            Assert.Contains(lOLoader.CurrentLevel.GetTile(12, 10).ObjectsInTile, pO => pO.ID == CoinId);

            List<UWCreatureRef> lOFound = new List<UWCreatureRef>();
            // The only creature on the level is the one in mobile slot 2, so a search of the whole
            // level with any filter finds one.
            Assert.Equal(1, lOWorld.FindCreatures(UWTileArea.WholeLevel, UWCreatureFilter.Any, lOFound));

            // Nothing is asserted here; the call only has to go through with a presentation
            // attached.
            lOWorld.Presentation.AddMessage("A message for the scroll.");
        }
    }
}
