using System;
using System.IO;
using System.Linq;
using GameData;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // The first game's classic interface over the stand-in save, driven by keys and the mouse as
    // the player does: the compass's report (job 31), the map's notes (job 33), the options panel
    // (job 34), the track key (job 35) and the final death (job 37). One engine scene per process,
    // so these run in the scene tests' collection.
    [Collection("Test collection for UnderworldExporter.Tests.SceneTests")]
    public class InterfaceJobsTests : IDisposable
    {
        private const float FrameSeconds = 1f / 60f;

        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-interface-" + Guid.NewGuid().ToString("N"));
        private readonly StandInData.Folders mOFolders;

        public InterfaceJobsTests()
        {
            UWUserSettings.SaveSuspended = true;
            UWUserSettings.ShowOpeningSequence = false;
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw1, 1));
            mOFolders = StandInData.Write(msRoot);
            UWGameSession.MakeCurrent(null);
            UWUserSettings.Game = string.Empty;
            UWUserSettings.GogInstallPath = mOFolders.Uw1;
            UWGameStart.ForgetStart();
        }

        public void Dispose()
        {
            Engine.UnloadScene();
            UWGameStart.ForgetStart();
            UWGameClock.ReleaseAll();
            Directory.Delete(msRoot, true);
        }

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

        private static void fFrames(int piFrames)
        {
            for (int i = 0; i < piFrames; i++) Engine.RunFrame(FrameSeconds);
        }

        // The stand-in save restored from the main menu, the world up and settled.
        private Interaction fLoadSave()
        {
            Engine.SetScreenSize(1280, 800);
            fBuildScene();
            Assert.True(fRunUntil(() => UWMainMenu.IsOpen));
            Assert.True(UWGameStart.LoadSave(mOFolders.Uw1Save));
            Assert.True(fRunUntil(() => UWScene.LevelLoader != null && UWScene.LevelLoader.HasWorld && UWScene.Interaction != null));
            fFrames(60);
            return UWScene.Interaction;
        }

        private static void fPress(Key peKey)
        {
            HostInput.SetKey(peKey, true);
            Engine.RunFrame(FrameSeconds);
            HostInput.SetKey(peKey, false);
            fFrames(2);
        }

        // A left click at a point of the 320 by 200 frame, which fills the 1280 by 800 screen.
        private static void fClick(float pfX, float pfY)
        {
            HostInput.SetMousePosition(new Vector2(pfX * 4f + 2f, 800f - pfY * 4f - 2f));
            Engine.RunFrame(FrameSeconds);
            HostInput.SetMouseButton(0, true);
            Engine.RunFrame(FrameSeconds);
            HostInput.SetMouseButton(0, false);
            fFrames(2);
        }

        [Fact]
        public void AClickOnTheCompassReportsTheStatusIntoTheScroll()
        {
            Interaction lOInteraction = fLoadSave();
            long liSaid = lOInteraction.ActiveStringsSaid;
            fClick(150, 143);
            Assert.True(lOInteraction.ActiveStringsSaid > liSaid);
        }

        [Fact]
        public void TheTrackKeyNamesTheRatNearbyWithItsArticle()
        {
            Interaction lOInteraction = fLoadSave();
            // The track skill is checked each time; the key is pressed until it succeeds.
            for (int i = 0; i < 40 && lOInteraction.ActiveStringsSaid == 0; i++) fPress(Key.F9);
            string lsLine = lOInteraction.ActiveStrings.LastOrDefault(ps => ps.Contains("rat"));
            Assert.NotNull(lsLine);
            Assert.StartsWith("a giant rat", lsLine);
        }

        [Fact]
        public void AClickOnTheOpenMapBeginsANoteThatTypingKeepsAndTheMapKeyClosesIt()
        {
            fLoadSave();
            var lONotes = UWScene.Interaction.GameData.GetMapNotes(UWScene.LevelLoader.CurrentLevelIndex);
            int liNotes = lONotes.Count;
            Assert.True(UWScene.GameUi.OpenBigMap());
            Assert.True(UWScene.ControlScheme.IsUIModalOpen);

            fClick(100, 150);
            HostInput.TypeText("Hi");
            fFrames(2);
            fPress(Key.Enter);
            Assert.Equal(liNotes + 1, lONotes.Count);
            Assert.Equal("HI", lONotes.Last().Text.ToUpperInvariant());

            fPress(Key.M);
            Assert.False(UWScene.ControlScheme.IsUIModalOpen);
        }

        [Fact]
        public void F1OpensTheOptionsThatHoldTheClockUntilEscapeClosesThem()
        {
            fLoadSave();
            Assert.False(UWGameClock.IsHeldBy("options"));
            fPress(Key.F1);
            Assert.True(UWGameClock.IsHeldBy("options"));
            fPress(Key.Escape);
            Assert.False(UWGameClock.IsHeldBy("options"));
        }

        [Fact]
        public void AtNoHitPointsWithNeitherTalismanNorTreeTheGameEndsAtTheMainMenu()
        {
            fLoadSave();
            UWPlayerVitals lOVitals = UWScene.Character.Vitals;
            lOVitals.ApplyConversationValues(lOVitals.Hunger, 0, lOVitals.CurrentMana, 0);
            Assert.True(fRunUntil(() => UWMainMenu.IsOpen, 1200));
            Assert.False(UWScene.LevelLoader.HasWorld);
        }
    }
}
