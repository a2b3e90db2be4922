using System;
using System.IO;
using GameData;
using UnityEngine;
using UnityEngine.Host;
using UWDataImport.UWData;
using Xunit;
using static UnderworldExporter.Tests.SceneRun;

namespace UnderworldExporter.Tests
{
    // Looking at things (job 23) in the first game's classic interface over the stand-in save: a
    // right click in the view names what is under the pointer. One engine scene per process, so
    // this runs in the scene tests' collection.
    [Collection("Test collection for UnderworldExporter.Tests.SceneTests")]
    public class LookTests : IDisposable
    {
        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-look-" + Guid.NewGuid().ToString("N"));
        private readonly StandInData.Folders mOFolders;

        public LookTests()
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

        // The door of the save's first view lies low and left of the view's centre (about 139, 75,
        // where the wall is): about x 94 to 109 and y 95 to 116 of the 320 by 200 frame, which
        // fills the 1280 by 800 screen. A look that ignored the pointer would name the wall.
        [Fact]
        public void ARightClickOnTheDoorAwayFromTheViewsCentreSaysYouSeeAWornDoor()
        {
            Interaction lOInteraction = LoadSave(mOFolders.Uw1Save);
            long liSaid = lOInteraction.ActiveStringsSaid;
            HostInput.SetMousePosition(new Vector2(101 * 4f + 2f, 800f - 105 * 4f - 2f));
            Engine.RunFrame(FrameSeconds);
            HostInput.SetMouseButton(1, true);
            Engine.RunFrame(FrameSeconds);
            HostInput.SetMouseButton(1, false);
            Frames(2);
            Assert.True(lOInteraction.ActiveStringsSaid > liSaid);
            Assert.Contains("You see a worn door.", lOInteraction.ActiveStrings);
        }
    }
}
