using System;
using System.IO;
using System.Linq;
using GameData;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using UWDataImport.UWData;
using Xunit;
using static UnderworldExporter.Tests.SceneRun;

namespace UnderworldExporter.Tests
{
    // The first game's classic interface over the stand-in save, driven by keys and the mouse as
    // the player does: a look under the pointer, the compass's report, the map's notes, the options panel,
    // the track key and the final death. One engine scene per process,
    // so these run in the scene tests' collection.
    [Collection("Test collection for UnderworldExporter.Tests.SceneTests")]
    public class InterfaceTests : IDisposable
    {
        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-interface-" + Guid.NewGuid().ToString("N"));
        private readonly StandInData.Folders mOFolders;

        public InterfaceTests()
        {
            mOFolders = WriteStandIn(msRoot);
        }

        public void Dispose()
        {
            Engine.UnloadScene();
            UWGameStart.ForgetStart();
            UWGameClock.ReleaseAll();
            Directory.Delete(msRoot, true);
        }

        // A click (left unless told) at a point of the 320 by 200 frame, which fills the 1280 by 800 screen.
        private static void fClick(float pfX, float pfY, int piButton = 0)
        {
            HostInput.SetMousePosition(new Vector2(pfX * 4f + 2f, 800f - pfY * 4f - 2f));
            Engine.RunFrame(FrameSeconds);
            HostInput.SetMouseButton(piButton, true);
            Engine.RunFrame(FrameSeconds);
            HostInput.SetMouseButton(piButton, false);
            Frames(2);
        }

        // The save faces east; two easy turns left face north, where the locked door lies low and
        // left of the view's centre (about 139, 75, where the wall is): about x 94 to 109 and y 95
        // to 116. A look that ignored the pointer would name the wall.
        [Fact]
        public void ARightClickOnTheDoorAwayFromTheViewsCentreSaysYouSeeAWornDoor()
        {
            Interaction lOInteraction = LoadSave(mOFolders.Uw1Save);
            HostInput.SetKey(Key.LeftShift, true);
            Press(Key.LeftArrow, 2);
            Press(Key.LeftArrow, 2);
            HostInput.SetKey(Key.LeftShift, false);
            Frames(2);
            long liSaid = lOInteraction.ActiveStringsSaid;
            fClick(101, 105, 1);
            Assert.True(lOInteraction.ActiveStringsSaid > liSaid);
            Assert.Contains("You see a worn door.", lOInteraction.ActiveStrings);
        }

        [Fact]
        public void AClickOnTheCompassReportsTheStatusIntoTheScroll()
        {
            Interaction lOInteraction = LoadSave(mOFolders.Uw1Save);
            long liSaid = lOInteraction.ActiveStringsSaid;
            fClick(150, 143);
            Assert.True(lOInteraction.ActiveStringsSaid > liSaid);
        }

        [Fact]
        public void TheTrackKeyNamesTheRatNearbyWithItsArticle()
        {
            Interaction lOInteraction = LoadSave(mOFolders.Uw1Save);
            // The track skill is checked each time; the key is pressed until it succeeds.
            for (int i = 0; i < 40 && lOInteraction.ActiveStringsSaid == 0; i++) Press(Key.F9, 2);
            string lsLine = lOInteraction.ActiveStrings.LastOrDefault(ps => ps.Contains("rat"));
            Assert.NotNull(lsLine);
            Assert.StartsWith("a giant rat", lsLine);
        }

        [Fact]
        public void AClickOnTheOpenMapBeginsANoteThatTypingKeepsAndTheMapKeyClosesIt()
        {
            LoadSave(mOFolders.Uw1Save);
            var lONotes = UWScene.Interaction.GameData.GetMapNotes(UWScene.LevelLoader.CurrentLevelIndex);
            int liNotes = lONotes.Count;
            Assert.True(UWScene.GameUi.OpenBigMap());
            Assert.True(UWScene.ControlScheme.IsUIModalOpen);

            fClick(100, 150);
            HostInput.TypeText("Hi");
            Frames(2);
            Press(Key.Enter, 2);
            Assert.Equal(liNotes + 1, lONotes.Count);
            Assert.Equal("HI", lONotes.Last().Text.ToUpperInvariant());

            Press(Key.M, 2);
            Assert.False(UWScene.ControlScheme.IsUIModalOpen);
        }

        [Fact]
        public void F1OpensTheOptionsThatHoldTheClockUntilEscapeClosesThem()
        {
            LoadSave(mOFolders.Uw1Save);
            Assert.False(UWGameClock.IsHeldBy("options"));
            Press(Key.F1, 2);
            Assert.True(UWGameClock.IsHeldBy("options"));
            Press(Key.Escape, 2);
            Assert.False(UWGameClock.IsHeldBy("options"));
        }

        [Fact]
        public void AtNoHitPointsWithNeitherTalismanNorTreeTheGameEndsAtTheMainMenu()
        {
            LoadSave(mOFolders.Uw1Save);
            UWPlayerVitals lOVitals = UWScene.Character.Vitals;
            lOVitals.ApplyConversationValues(lOVitals.Hunger, 0, lOVitals.CurrentMana, 0);
            Assert.True(RunUntil(() => UWMainMenu.IsOpen, 1200));
            Assert.False(UWScene.LevelLoader.HasWorld);
        }

        // The second game's barter with the storekeeper: talk, "Let us trade.", a good of
        // the pack taken up and put on the player's first slot by a click, "Farewell.": the good
        // comes back to the second game's own pack, not the first game's on the camera.
        [Fact]
        public void TheGoodsOfferedComeBackToTheSecondGamesPackWhenTheBarterEnds()
        {
            UWUserSettings.Game = "Uw2";
            UWUserSettings.GogInstallPathUw2 = mOFolders.Uw2;
            try
            {
                LoadSave(mOFolders.Uw2Save);
                UWEntityInfo lOKeeper = UnityEngine.Object.FindObjectsByType<UWEntityInfo>()
                    .First(e => e.ObjectData is UWNpc n && n.NPCwhoami == StandInText.ConversationSlot);
                UWGameScreenUw2.Current.TalkTo(lOKeeper);
                UWConversationView lOView = UWConversationScreenUw2.Current.View;
                Assert.True(RunUntil(() => { Press(Key.Digit1, 10); return lOView.Trade != null; }, 20));
                Assert.True(RunUntil(() => !UWConversationScreenUw2.IsTextWaiting));

                UWInventoryModel lOPack = UWGameScreenUw2.Current.Inventory;
                UWObject lOTorch = lOPack.Backpack[0];
                lOPack.BeginDragFromBackpack(0);
                fClick(130, 20);
                Assert.Same(lOTorch, lOView.TradeSlotOf(false, 0).Item);
                Assert.DoesNotContain(lOTorch, lOPack.Backpack);

                Assert.True(RunUntil(() => { Press(Key.Digit2, 10); return lOView.Trade == null; }, 20));
                Assert.Contains(lOTorch, lOPack.Backpack);
            }
            finally
            {
                UWUserSettings.Game = string.Empty;
            }
        }
    }
}
