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
    // Taking a stack from the world, the count asked, and putting the part down again (job 24), in
    // the scene as the player builds it over a small first-game installation.
    public class TakeCarryTests : IDisposable
    {
        private const int CoinId = 160;

        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-take-" + Guid.NewGuid().ToString("N"));

        public TakeCarryTests()
        {
            Install(msRoot, Levels(fFirstLevel), CoinId + 1);
        }

        public void Dispose()
        {
            Uninstall(msRoot);
        }

        // Tile (10,10) of the first level holds five coins.
        private static (int, int) fFirstLevel(byte[] pyBlock)
        {
            TileFirst(pyBlock, 10, 10, 256);
            WriteObject(pyBlock, 256, new UWObject(CoinId) { HasQuantity = true, Quality = 40 }, 0, 5);
            return (257, 2);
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
            UWLevelLoader lOLoader = BeginNewCharacter();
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
    }
}
