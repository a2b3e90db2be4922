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
    // The debug host in the running scene: the debug display and its keys and the test
    // marks of test-focus.json. The engine's stand-in is one scene per process, so these
    // run in the scene tests' collection, never beside them.
    [Collection("Test collection for UnderworldExporter.Tests.SceneTests")]
    public class DebugTests : IDisposable
    {
        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-debug-" + Guid.NewGuid().ToString("N"));

        public DebugTests()
        {
            Install(msRoot, Levels());
        }

        public void Dispose()
        {
            UWUserSettings.DebugKeys = false;
            Uninstall(msRoot);
        }

        // A new first-game character on the first level; the debug host the game UI added.
        private static UWDebugHost fBeginNewCharacter()
        {
            BeginNewCharacter();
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
            Assert.True(RunUntil(() => UWTestMarks.Current != null && UWTestMarks.Current.Test == "T3", 120));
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
            Assert.True(RunUntil(() => UWTestMarkView.Problem != null, 120));
            Engine.RunFrame(FrameSeconds);
            lOTest = lOHost.Report.Find(UWDebugReport.TestId);
            Assert.Equal("no \"marks\" list", fRow(lOTest, "test-focus.json").Value);
            Assert.Equal("T3", UWTestMarks.Current.Test);

            // The sheet gone, the marks and the problem go too.
            File.Delete(lsPath);
            Assert.True(RunUntil(() => UWTestMarks.Current == null && UWTestMarkView.Problem == null, 120));
        }
    }
}
