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
    // Taking a stack from the world, the count asked, and putting the part down again, one
    // item taken by a click and put in the pack, food eaten, and the fight key, in the scene as the
    // player builds it over a small first-game installation on a 1280 by 800 screen.
    public class TakeCarryTests : IDisposable
    {
        private const int CoinId = 160;
        private const int AppleId = UWObjectIds.FirstFood;

        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-take-" + Guid.NewGuid().ToString("N"));

        public TakeCarryTests()
        {
            Install(msRoot, Levels(fFirstLevel), AppleId + 1);
            // The class table's food rows: an apple feeds 24.
            byte[] lyClasses = new byte[UWObjectClassProperties.FoodTableOffset + 16];
            lyClasses[UWObjectClassProperties.FoodTableOffset] = 24;
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", UWObjectClassProperties.FileName), lyClasses);
            Engine.SetScreenSize(1280, 800);
        }

        public void Dispose()
        {
            Uninstall(msRoot);
        }

        // Tile (10,10) of the first level holds five coins on its floor, tile (11,10) two apples.
        private static (int, int) fFirstLevel(byte[] pyBlock)
        {
            TileFirst(pyBlock, 10, 10, 256);
            WriteObject(pyBlock, 256, new UWObject(CoinId) { HasQuantity = true, Quality = 40, XPos = 1, YPos = 4, ZPos = 16 }, 0, 5);
            TileFirst(pyBlock, 11, 10, 257);
            WriteObject(pyBlock, 257, new UWObject(AppleId) { Quality = 40 }, 258, 0);
            WriteObject(pyBlock, 258, new UWObject(AppleId) { Quality = 40 }, 0, 0);
            return (259, 2);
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
            UWWorld.Of(BeginNewCharacter()).TeleportTo(0, 12, 10);
            return fBody(piX, piId);
        }

        // The body of the first object of that id on tile (piX,10).
        private static UWEntityInfo fBody(int piX, int piId)
        {
            UWLevelLoader lOLoader = UWScene.LevelLoader;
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

            // Straight into the pack, two of the three take two and leave the one.
            Assert.True(UWWorldPickup.Take(UWScene.Interaction, lOBody, 2, UWWorldPickup.Destination.Pack, true));
            Assert.Equal(1, UWStackRules.Count(lOCoins));
            Assert.Equal(3, fCoinsOnLevel(lOLoader));
            Assert.Contains(lOPack.Model.Backpack, pO => pO != null && pO.ID == CoinId && UWStackRules.Count(pO) == 2);
        }

        // The right button goes down on the thing in the view, which takes it as the world's
        // gesture does, and comes up where it went down.
        private static void fTakeByClick(UWEntityInfo pOBody)
        {
            HostInput.SetMousePosition(new Vector2(552, 800 - 405));
            Frames(1);
            HostInput.SetMouseButton(1, true);
            Assert.True(UWScene.ItemDrag.TryBeginWorldDrag(pOBody));
            Frames(1);
            HostInput.SetMouseButton(1, false);
            Frames(2);
        }

        // A right click at a screen point from the top left.
        private static void fRightClick(float pfX, float pfY)
        {
            fClick(1, pfX, pfY);
        }

        // A click of that button (0 left, 1 right) at a screen point from the top left, the mouse
        // moved there in the frame the button goes down.
        private static void fClick(int piButton, float pfX, float pfY)
        {
            HostInput.SetMousePosition(new Vector2(pfX, 800f - pfY));
            HostInput.SetMouseButton(piButton, true);
            Frames(1);
            HostInput.SetMouseButton(piButton, false);
            Frames(2);
        }

        // From tile (11,10), turned west, the coins lie in reach in the view. With the pick-up key,
        // the right press on their picture takes them by the game's own gesture: the question it
        // asks is not answered by that press, and a later right click takes all five.
        [Fact]
        public void ThePressThatTakesAStackFromTheViewLeavesItsCountQuestionWaiting()
        {
            UWEntityInfo lOBody = fNewCharacterBeside(10, CoinId);
            UWWorld.Of(UWScene.LevelLoader).TeleportTo(0, 11, 10);
            HostInput.SetKey(Key.LeftShift, true);
            Press(Key.LeftArrow, 2);
            Press(Key.LeftArrow, 2);
            HostInput.SetKey(Key.LeftShift, false);
            Press(Key.F3);
            Vector3 lOCoins = Camera.main.WorldToScreenPoint(lOBody.transform.position + Vector3.up * 0.5f);
            fRightClick(lOCoins.x, 800 - lOCoins.y);
            Assert.True(UWScene.ItemDrag.IsAskingCount);
            Assert.Null(UWScene.Inventory.CursorItem);
            fRightClick(lOCoins.x, 800 - lOCoins.y);
            Assert.Equal(5, UWStackRules.Count(UWScene.Inventory.CursorItem));
        }

        [Fact]
        public void AnItemTakenByAClickStaysOnThePointerAndALeftClickOnAPackSlotPutsItThere()
        {
            UWEntityInfo lOBody = fNewCharacterBeside(11, AppleId);
            UWItemDrag lODrag = UWScene.ItemDrag;
            UWInventory lOPack = UWScene.Inventory;

            fTakeByClick(lOBody);
            Assert.Same(lOBody.ObjectData, lOPack.CursorItem);
            Assert.Equal(UWItemDrag.DragState.StickyDrag, lODrag.State);

            // A left click on the pack's third slot puts it there. The press reads where the pointer
            // is this frame, not the view where the take was: no walk begins, and the captured
            // pointer is not held at the view's edge.
            fClick(0, 1145, 363);
            Assert.Null(lOPack.CursorItem);
            Assert.Same(lOBody.ObjectData, lOPack.Model.Backpack[2]);
            Assert.Equal(UWItemDrag.DragState.Idle, lODrag.State);
            Assert.Equal(new Vector2(1145, 800 - 363), UWPointer.Position);
        }

        [Fact]
        public void AnAppleIsEatenOnTheHeadAndFromThePackAndLeavesNeither()
        {
            UWEntityInfo lOBody = fNewCharacterBeside(11, AppleId);
            UWInventory lOPack = UWScene.Inventory;
            UWPlayerVitals lOVitals = UWScene.Character.Vitals;
            // One apple into the pack's first slot, the other held on the pointer.
            fTakeByClick(lOBody);
            fRightClick(996, 360);
            fTakeByClick(fBody(11, AppleId));

            // Put on the head, the held apple is eaten and leaves the pointer.
            int liHunger = lOVitals.Hunger;
            fRightClick(1110, 64);
            Assert.Null(lOPack.CursorItem);
            Assert.Equal(liHunger + 24, lOVitals.Hunger);

            // A right click on the pack's apple uses it: it is eaten and leaves the pack.
            fRightClick(996, 360);
            Assert.Null(lOPack.Model.Backpack[0]);
            Assert.Equal(liHunger + 48, lOVitals.Hunger);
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
