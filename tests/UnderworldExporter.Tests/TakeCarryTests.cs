using System;
using System.IO;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using UWDataImport.UWData;
using Xunit;
using static UnderworldExporter.Tests.SceneRun;

namespace UnderworldExporter.Tests
{
    // Taking a stack from the world, the count asked, and putting the part down again (job 24), one
    // item taken by a click and put in the pack, and the fight key, in the scene as the player
    // builds it over a small first-game installation.
    public class TakeCarryTests : IDisposable
    {
        private const int CoinId = 160;
        private const int AxeId = 0;

        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-take-" + Guid.NewGuid().ToString("N"));

        public TakeCarryTests()
        {
            Install(msRoot, Levels(fFirstLevel), CoinId + 1);
        }

        public void Dispose()
        {
            Uninstall(msRoot);
        }

        // Tile (10,10) of the first level holds five coins, tile (11,10) one axe.
        private static (int, int) fFirstLevel(byte[] pyBlock)
        {
            TileFirst(pyBlock, 10, 10, 256);
            WriteObject(pyBlock, 256, new UWObject(CoinId) { HasQuantity = true, Quality = 40 }, 0, 5);
            TileFirst(pyBlock, 11, 10, 257);
            WriteObject(pyBlock, 257, new UWObject(AxeId) { Quality = 40 }, 0, 0);
            return (258, 2);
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

        // A new character at (12,10) of the first level, and the body of the object of that id on
        // tile (piX,10).
        private static UWEntityInfo fNewCharacterBeside(int piX, int piId)
        {
            UWLevelLoader lOLoader = BeginNewCharacter();
            UWWorld.Of(lOLoader).TeleportTo(0, 12, 10);
            UWObject lOObject = lOLoader.CurrentLevel.GetTile(piX, 10).ObjectsInTile.Find(pO => pO.ID == piId);
            Assert.True(lOLoader.TryGetEntity(lOObject, out UWEntityInfo lOBody));
            return lOBody;
        }

        [Fact]
        public void AStackTakenFromTheWorldAsksHowManyAndThePartOnThePointerIsPutDownAhead()
        {
            UWEntityInfo lOBody = fNewCharacterBeside(10, CoinId);
            UWLevelLoader lOLoader = UWScene.LevelLoader;
            UWObject lOCoins = lOBody.ObjectData;
            UWItemDrag lODrag = UWScene.ItemDrag;
            UWInventory lOPack = UWScene.Inventory;

            // A stack asks how many before anything leaves the floor; two are typed.
            Assert.Null(lODrag.WorldDragRefusal());
            Assert.True(lODrag.TryBeginWorldDrag(lOBody));
            Assert.True(lODrag.IsAskingCount);
            Assert.Null(lOPack.CursorItem);
            Press(Key.Digit2);
            Press(Key.Enter);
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

        // A right click at a screen point from the top left of the 1280 by 800 screen.
        private static void fRightClick(float pfX, float pfY)
        {
            HostInput.SetMousePosition(new Vector2(pfX, 800f - pfY));
            HostInput.SetMouseButton(1, true);
            Frames(1);
            HostInput.SetMouseButton(1, false);
            Frames(2);
        }

        [Fact]
        public void OneItemTakenByAClickStaysOnThePointerAndTheNextClickPutsItInThePack()
        {
            Engine.SetScreenSize(1280, 800);
            UWEntityInfo lOBody = fNewCharacterBeside(11, AxeId);
            UWObject lOAxe = lOBody.ObjectData;
            UWItemDrag lODrag = UWScene.ItemDrag;
            UWInventory lOPack = UWScene.Inventory;

            // The right button goes down on the axe in the view, which takes it as the world's
            // gesture does, and comes up where it went down: the axe stays on the pointer.
            HostInput.SetMousePosition(new Vector2(552, 800 - 405));
            Frames(1);
            HostInput.SetMouseButton(1, true);
            Assert.True(lODrag.TryBeginWorldDrag(lOBody));
            Frames(1);
            HostInput.SetMouseButton(1, false);
            Frames(2);
            Assert.Same(lOAxe, lOPack.CursorItem);
            Assert.Equal(UWItemDrag.DragState.StickyDrag, lODrag.State);

            // The next right click, on the pack's third slot, puts it there.
            fRightClick(1145, 363);
            Assert.Null(lOPack.CursorItem);
            Assert.Contains(lOAxe, lOPack.Model.Backpack);
            Assert.Equal(UWItemDrag.DragState.Idle, lODrag.State);
        }

        [Fact]
        public void TheFightKeyEntersCombatAndLeavesIt()
        {
            BeginNewCharacter();
            Interaction lOInteraction = UWScene.Interaction;
            Assert.False(lOInteraction.IsCombatModeActive);
            Press(Key.F5, 2);
            Assert.True(lOInteraction.IsCombatModeActive);
            Press(Key.F5, 2);
            Assert.False(lOInteraction.IsCombatModeActive);
        }
    }
}
