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
    // The debug host in the running scene: the debug display and its keys (job 41) and the test
    // marks of test-focus.json (job 42). The engine's stand-in is one scene per process, so these
    // run in the scene tests' collection, never beside them.
    [Collection("Test collection for UnderworldExporter.Tests.SceneTests")]
    public class DebugTests : IDisposable
    {
        private const float FrameSeconds = 1f / 60f;

        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-debug-" + Guid.NewGuid().ToString("N"));

        public DebugTests()
        {
            UWUserSettings.SaveSuspended = true;
            UWUserSettings.ShowOpeningSequence = false;
            Directory.CreateDirectory(Path.Combine(msRoot, "DATA"));
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "LEV.ARK"), fLevels());
            // A strings file of one tree node and no blocks.
            File.WriteAllBytes(Path.Combine(msRoot, "DATA", "STRINGS.PAK"), new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 });
            UWUserSettings.GogInstallPath = msRoot;
            UWGameStart.ForgetStart();
        }

        public void Dispose()
        {
            UWUserSettings.DebugKeys = false;
            Engine.UnloadScene();
            UWGameStart.ForgetStart();
            Directory.Delete(msRoot, true);
        }

        // The first game's LEV.ARK with two empty levels, every tile open at height 2.
        private static byte[] fLevels()
        {
            UWArk lOArk = UWArk.Create(UWArk.LayoutEnum.Uw1, UWLevArkFile.Uw1MapNoteFirstBlock + UWLevArkFile.Uw1MapNoteLevelCount);
            for (int liLevel = 0; liLevel < 2; liLevel++)
            {
                byte[] lyBlock = new byte[UWLevArkLayout.CommonBlockSize];
                for (int liTile = 0; liTile < UWLevArkLayout.TileCount; liTile++)
                {
                    UWBinary.Write32(lyBlock, liTile * 4, (int)UWTile.TileTypeEnum.open | (2 << 4));
                }
                List<int> lOStatics = new List<int>();
                for (int i = 256; i < UWLevArkLayout.ObjectCount; i++) lOStatics.Add(i);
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

        // A new first-game character on the first level; the debug host the game UI added.
        private static UWDebugHost fBeginNewCharacter()
        {
            fBuildScene();
            Assert.True(fRunUntil(() => UWScene.LevelLoader != null && UWScene.LevelLoader.UWDataImporter != null));
            UWGameStart.StartNewCharacter(new byte[UWPlayerFile.Uw1RecordSize]);
            Assert.True(fRunUntil(() => UWScene.LevelLoader != null && UWScene.LevelLoader.HasWorld));
            UWDebugHost lOHost = UWScene.GameUi.GetComponent<UWDebugHost>();
            Assert.NotNull(lOHost);
            return lOHost;
        }

        // The key, with Shift unless asked not to, for one frame, then let go.
        private static void fPress(Key peKey, bool pbShift = true)
        {
            HostInput.SetKey(Key.LeftShift, pbShift);
            HostInput.SetKey(peKey, true);
            Engine.RunFrame(FrameSeconds);
            HostInput.SetKey(peKey, false);
            HostInput.SetKey(Key.LeftShift, false);
            Engine.RunFrame(FrameSeconds);
        }

        private static UWDebugRow fRow(UWDebugSection pOSection, string psLabel)
        {
            return pOSection.Rows.Find(pORow => pORow.Label == psLabel);
        }

        [Fact]
        public void WithDebugKeysOnShiftF1TogglesTheReportWhichListsThePlayersPlace()
        {
            UWDebugHost lOHost = fBeginNewCharacter();

            // Debug keys off: the key does nothing.
            UWUserSettings.DebugKeys = false;
            fPress(Key.F1);
            Assert.False(lOHost.IsShown);
            Assert.Null(lOHost.Report);

            // Debug keys on: F1 alone does not show it, Shift+F1 does.
            UWUserSettings.DebugKeys = true;
            UWScene.LevelLoader.TeleportTo(0, 20, 21);
            fPress(Key.F1, false);
            Assert.False(lOHost.IsShown);
            fPress(Key.F1);
            Assert.True(lOHost.IsShown);
            UWDebugSection lOPlace = lOHost.Report.Find(UWDebugReport.PlaceId);
            Assert.NotNull(lOPlace);
            Assert.Equal("1", fRow(lOPlace, "Level").Value);
            Assert.Equal("20, 21", fRow(lOPlace, "Tile").Value);
            Assert.Equal("open", fRow(lOPlace, "Tile type").Value);
            Assert.Equal("Shift+F1 hides", lOHost.Report.Footer);

            fPress(Key.F1);
            Assert.False(lOHost.IsShown);
            Assert.Null(lOHost.Report);
        }

        [Fact]
        public void ATestSheetInTheUserFolderIsPolledIntoMarksAndABadSheetIsReported()
        {
            // The user folder is the tests' own temp folder (AssemblyInfo.cs).
            string lsPath = UWUserFolder.Combine(UWTestMarks.FileName);
            File.WriteAllText(lsPath, "{\"test\": \"T3\", \"title\": \"Doors\", \"marks\": ["
                + "{\"game\": \"UW1\", \"level\": 1, \"x\": 40, \"y\": 30, \"label\": \"door\", \"expect\": \"opens\"}]}");
            UWDebugHost lOHost = fBeginNewCharacter();
            Assert.True(fRunUntil(() => UWTestMarks.Current != null && UWTestMarks.Current.Test == "T3", 120));
            UWUserSettings.DebugKeys = true;
            fPress(Key.F1);

            // The test section heads the report, the mark on this level with its way from here.
            UWDebugSection lOTest = lOHost.Report.Sections[0];
            Assert.Equal(UWDebugReport.TestId, lOTest.Id);
            Assert.Equal("Test T3: Doors", lOTest.Title);
            UWDebugRow lOMark = fRow(lOTest, "[1]");
            Assert.StartsWith("door - ", lOMark.Value);
            Assert.Contains(lOTest.Rows, pORow => pORow.Value == "expect: opens");

            // A sheet without its marks is reported, and the marks read before stay.
            File.WriteAllText(lsPath, "{\"test\": \"T4\"}");
            File.SetLastWriteTimeUtc(lsPath, DateTime.UtcNow.AddMinutes(1));
            Assert.True(fRunUntil(() => UWTestMarkView.Problem != null, 120));
            Engine.RunFrame(FrameSeconds);
            lOTest = lOHost.Report.Find(UWDebugReport.TestId);
            Assert.Equal("no \"marks\" list", fRow(lOTest, "test-focus.json").Value);
            Assert.Equal("T3", UWTestMarks.Current.Test);

            // The sheet gone, the marks and the problem go too.
            File.Delete(lsPath);
            Assert.True(fRunUntil(() => UWTestMarks.Current == null && UWTestMarkView.Problem == null, 120));
        }
    }
}
