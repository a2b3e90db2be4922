/*
 * Tests finding game installations and disc images, extracting a game's files once, choosing save
 * folders and listing save slots over an overlay. Further tests cover writing and reading the
 * settings file with its checks on values, the JSON helpers, the game switch, per-game layout
 * settings, and key bindings with their conflicts. Each test works in its own temporary folder.
 * The constructor stops settings from being saved, because several tests set settings that would
 * otherwise reach the player's own file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GameData;
using UWDataImport.Install;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // The installation, the settings file, the game switch, the save slots and the key bindings.
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Unique for each test instance; created in the constructor and deleted with all its
        /// contents in Dispose.
        /// </summary>
        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-settings-" + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            Directory.CreateDirectory(msRoot);
            // Nothing here may write the player's own settings.
            UWUserSettings.SaveSuspended = true;
        }

        public void Dispose()
        {
            Directory.Delete(msRoot, true);
        }

        /// <summary>
        /// Joins the parts under the test root and creates the folder, so a test can build nested
        /// layouts in one call and use the returned path.
        /// </summary>
        private string Folder(params string[] pasParts)
        {
            string lsPath = Path.Combine(msRoot, Path.Combine(pasParts));
            Directory.CreateDirectory(lsPath);
            return lsPath;
        }

        /// <summary>
        /// Creates the parent folder first, because tests write into slot folders that do not exist
        /// yet.
        /// </summary>
        private static void Put(string psFile, byte[] pyBytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(psFile));
            File.WriteAllBytes(psFile, pyBytes);
        }

        // The stand-in's disc image with each 2048-byte sector wrapped as a raw 2352-byte mode 1 sector.
        private static byte[] RawSectors(byte[] pyImage)
        {
            // Each 2048-byte sector becomes 16 + 2048 + 288 = 2352 bytes, so a 4096-byte image
            // grows to 4704. The image length is expected to be a multiple of 2048.
            MemoryStream lOImage = new MemoryStream();
            for (int liAt = 0; liAt < pyImage.Length; liAt += 2048)
            {
                lOImage.Write(new byte[16], 0, 16);
                lOImage.Write(pyImage, liAt, 2048);
                lOImage.Write(new byte[288], 0, 288);
            }
            return lOImage.ToArray();
        }

        /// <summary>
        /// Three files of the first game. The cutscene file is 3000 bytes, more than one 2048-byte
        /// sector, so reading it back must join sectors.
        /// </summary>
        private static Dictionary<string, byte[]> FirstGameFiles()
        {
            return new Dictionary<string, byte[]>
            {
                { "UW/UW.EXE", new byte[] { 0x4D, 0x5A } },
                { "UW/DATA/LEV.ARK", Encoding.ASCII.GetBytes("levels") },
                { "UW/CUTS/CS000.N00", new byte[3000] },
            };
        }

        [Fact]
        public void FirstRunFindsTheImageOfAnInstallationAndExtractsItsDataOnce()
        {
            string lsInstall = Folder("GOG", "Underworld");
            // The installation also gets the first game's save folder, next to the image file.
            Folder("GOG", "Underworld", UWGameProfileUw1.SaveFolderName);
            Put(Path.Combine(lsInstall, "game.gog"), StandInSound.DiscBytes(FirstGameFiles()));
            Folder("Empty");

            string lsImage = UWGogInstall.FindImage(lsInstall);
            Assert.Equal(Path.Combine(lsInstall, "game.gog"), lsImage);
            // A folder with no image gives null instead of a path.
            Assert.Null(UWGogInstall.FindImage(Path.Combine(msRoot, "Empty")));
            Assert.True(UWGogInstall.HasGame(lsImage, UWGameProfiles.Uw1));
            Assert.False(UWGogInstall.HasGame(lsImage, UWGameProfiles.Uw2));
            // The install path is passed twice and the empty folder once. The result is a single
            // installation, so duplicates collapse and a folder without an image is passed over.
            List<UWInstallations.Installation> lOFound = UWInstallations.Find(UWGameProfiles.Uw1, new[] { Path.Combine(msRoot, "Empty"), lsInstall, lsInstall });
            Assert.Single(lOFound);
            Assert.Equal(UWInstallations.StoreEnum.Gog, lOFound[0].Store);

            string lsTarget = Path.Combine(msRoot, "User", "UW1");
            string lsData = UWGogInstall.Extract(lsImage, UWGameProfiles.Uw1, lsTarget, out string lsError);
            Assert.Null(lsError);
            Assert.Equal(Path.Combine(lsTarget, "DATA"), lsData);
            Assert.Equal("levels", File.ReadAllText(Path.Combine(lsData, "LEV.ARK")));
            // The full 3000 bytes come back, which confirms the read crossed the sector boundary.
            Assert.Equal(3000, new FileInfo(Path.Combine(lsTarget, "CUTS", "CS000.N00")).Length);
            Assert.True(File.Exists(Path.Combine(lsData, UWModGameFiles.ExtractionMarker)));
            // A second start keeps the extraction: a file changed in it stays changed.
            File.WriteAllText(Path.Combine(lsData, "LEV.ARK"), "edited");
            // A second extract to the same target must leave files in place when the extraction
            // marker is present, as the edited text shows.
            UWGogInstall.Extract(lsImage, UWGameProfiles.Uw1, lsTarget, out lsError);
            Assert.Equal("edited", File.ReadAllText(Path.Combine(lsData, "LEV.ARK")));
        }

        [Fact]
        public void RawSectorImagesAreReadAndAnImageWithoutTheGameIsRefused()
        {
            string lsSteam = Folder("Steam");
            // The same disc wrapped in raw sectors and named .bin under a Steam folder. Finding it
            // and reading it checks both the raw layout and the store guess made from the path.
            Put(Path.Combine(lsSteam, "game.bin"), RawSectors(StandInSound.DiscBytes(FirstGameFiles())));
            string lsImage = UWGogInstall.FindImage(lsSteam);
            Assert.Equal(UWInstallations.StoreEnum.Steam, UWInstallations.StoreOf(lsImage));
            Assert.True(UWGogInstall.HasGame(lsImage, UWGameProfiles.Uw1));

            string lsOther = Folder("Other");
            Put(Path.Combine(lsOther, "game.gog"), StandInSound.DiscBytes(new Dictionary<string, byte[]> { { "README.TXT", new byte[4] } }));
            // A readable disc without the game's files gives null and an error naming what is
            // missing.
            Assert.Null(UWGogInstall.Extract(Path.Combine(lsOther, "game.gog"), UWGameProfiles.Uw1, Path.Combine(msRoot, "Out"), out string lsError));
            Assert.Contains("does not hold", lsError);
            // Bytes that are no disc at all are not an error here; HasGame simply answers false.
            Put(Path.Combine(lsOther, "game.gog"), Encoding.ASCII.GetBytes("no disc at all"));
            Assert.False(UWGogInstall.HasGame(Path.Combine(lsOther, "game.gog"), UWGameProfiles.Uw1));
        }

        [Fact]
        public void SaveFolderModesPickTheInstallationsOwnOrCloudSaves()
        {
            string lsInstall = Folder("Install");
            string lsOwn = Folder("Install", "UNDEROM1");
            string lsCloud = Folder("Install", "cloud_saves", "UNDEROM1");
            Assert.Equal(UWGogInstall.SaveFolderModeEnum.CloudSaves, UWGogInstall.ParseSaveFolderMode("cloudsaves"));
            // Parsing accepts lowercase text, and any unknown text falls back to Automatic.
            Assert.Equal(UWGogInstall.SaveFolderModeEnum.Automatic, UWGogInstall.ParseSaveFolderMode("nonsense"));
            Assert.Equal(lsOwn, UWGogInstall.SaveRootOf(lsInstall, UWGameProfiles.Uw1, UWGogInstall.SaveFolderModeEnum.Installation));
            // Automatic without a working slot: cloud_saves only when a DOSBox configuration mounts it.
            Assert.Equal(lsOwn, UWGogInstall.SaveRootOf(lsInstall, UWGameProfiles.Uw1, UWGogInstall.SaveFolderModeEnum.Automatic));
            // A DOSBox configuration in the installation that mounts cloud_saves is what makes
            // Automatic choose the cloud folder while no slot exists.
            File.WriteAllText(Path.Combine(lsInstall, "dosbox_uw.conf"), "mount c \"..\\cloud_saves\"");
            Assert.Equal(lsCloud, UWGogInstall.SaveRootOf(lsInstall, UWGameProfiles.Uw1, UWGogInstall.SaveFolderModeEnum.Automatic));
            // Automatic with working slots: the one written last.
            Put(Path.Combine(lsCloud, "SAVE0", "PLAYER.DAT"), new byte[1]);
            Put(Path.Combine(lsOwn, "SAVE0", "PLAYER.DAT"), new byte[1]);
            // The cloud slot's file and folder are both backdated by two hours, so whichever time
            // is read, the installation's own slot is the one written last.
            File.SetLastWriteTimeUtc(Path.Combine(lsCloud, "SAVE0", "PLAYER.DAT"), DateTime.UtcNow.AddHours(-2));
            Directory.SetLastWriteTimeUtc(Path.Combine(lsCloud, "SAVE0"), DateTime.UtcNow.AddHours(-2));
            Assert.Equal(lsOwn, UWGogInstall.SaveRootOf(lsInstall, UWGameProfiles.Uw1, UWGogInstall.SaveFolderModeEnum.Automatic));
            // The cloud folder sits over the installation's own folder, and the own folder has
            // nothing beneath it.
            Assert.Equal(lsOwn, UWGogInstall.OverlayBaseOf(lsCloud));
            Assert.Null(UWGogInstall.OverlayBaseOf(lsOwn));
        }

        [Fact]
        public void SaveSlotsAreListedWithTheirNamesAndAnEmptyCloudSlotShowsTheOneBeneath()
        {
            string lsOwn = Folder("Install", "UNDEROM1");
            string lsCloud = Folder("Install", "cloud_saves", "UNDEROM1");
            Put(Path.Combine(lsOwn, "SAVE1", "LEV.ARK"), new byte[1]);
            Put(Path.Combine(lsOwn, "SAVE1", "DESC"), UWSavegameStore.EncodeDescription("Below the Abyss"));
            Put(Path.Combine(lsCloud, "SAVE2", "LEV.ARK"), new byte[1]);
            Put(Path.Combine(lsCloud, "SAVE2", "DESC"), UWSavegameStore.EncodeDescription("caf\u00e9 \u4e00"));
            // SAVE3 holds a description but no LEV.ARK, so it must not count as a slot.
            Put(Path.Combine(lsCloud, "SAVE3", "DESC"), UWSavegameStore.EncodeDescription("no levels"));

            Assert.True(UWSavegameSlots.Exists(lsCloud, 1));
            // Cloud slot 1 is empty, so reading falls through to the own folder beneath. Writes
            // still go to the cloud folder.
            Assert.Equal(Path.Combine(lsOwn, "SAVE1"), UWSavegameSlots.GetSlotPath(lsCloud, 1));
            Assert.Equal(Path.Combine(lsCloud, "SAVE1"), UWSavegameSlots.GetWriteSlotPath(lsCloud, 1));
            Assert.Equal("Below the Abyss", UWSavegameSlots.GetName(lsCloud, 1));
            // The description encoding keeps the accented letter but turns the CJK character into
            // a question mark.
            Assert.Equal("caf\u00e9 ?", UWSavegameSlots.GetName(lsCloud, 2));
            Assert.False(UWSavegameSlots.Exists(lsCloud, 3));
            Assert.Equal(string.Empty, UWSavegameSlots.GetName(lsCloud, 3));
            // The overlay works only downward: the own folder does not see the cloud folder's slot
            // 2.
            Assert.False(UWSavegameSlots.Exists(lsOwn, 2));
            Assert.Null(UWSavegameSlots.GetSlotPath(null, 1));
        }

        [Fact]
        public void SettingsReadBackAfterTheyAreWritten()
        {
            UWUserData lOData = new UWUserData();
            lOData.GogInstallPath = Path.Combine(msRoot, "GOG");
            lOData.Game = "Uw2";
            lOData.SaveFolder = "CloudSaves";
            lOData.MusicVolume = 0.35f;
            lOData.LizardWords = 2;
            lOData.MarkPoison = true;
            lOData.KeyBindings.Add("Player/Jump/0=<Keyboard>/k");
            string lsFile = Path.Combine(msRoot, UWUserSettings.FileName);
            UWUserSettings.Write(lOData, lsFile);

            UWUserData lORead = UWUserSettings.Read(lsFile, out string lsProblem);
            Assert.Null(lsProblem);
            // Every definition in the table is compared, not only the fields set above, so a new
            // setting that fails to round-trip breaks this test. List values are compared item by
            // item.
            foreach (UWSettingDef lODef in UWUserSettingsTable.All)
            {
                object lOWritten = lODef.RawOf(lOData);
                object lOBack = lODef.RawOf(lORead);
                if (lOWritten is List<string> lOLines) Assert.Equal(lOLines, (List<string>)lOBack);
                else Assert.Equal(lOWritten, lOBack);
            }
            // A file that is not there is no problem: the defaults.
            Assert.True(UWUserSettings.Read(Path.Combine(msRoot, "none.json"), out lsProblem).ShowOpeningSequence);
            Assert.Null(lsProblem);
        }

        [Fact]
        public void ABadSettingsFileIsRefusedAndBadValuesAreNormalisedOrKeptAtTheirDefaults()
        {
            string lsFile = Path.Combine(msRoot, "settings.json");
            File.WriteAllText(lsFile, "{ \"MusicVolume\": 0.5, ");
            UWUserData lOData = UWUserSettings.Read(lsFile, out string lsProblem);
            // A cut-off file is reported as a problem and gives the defaults, not a partial read.
            Assert.NotNull(lsProblem);
            Assert.Equal(new UWUserData().MusicVolume, lOData.MusicVolume);

            File.WriteAllText(lsFile, "[1, 2]");
            UWUserSettings.Read(lsFile, out lsProblem);
            Assert.Contains("no JSON object", lsProblem);

            // Values of the wrong kind keep their defaults and are named; the rest are taken, and
            // out of range ones are normalised by their definitions when read.
            File.WriteAllText(lsFile, "{ \"VSync\": \"yes\", \"Game\": 2, \"LizardWords\": 7, \"MusicVolume\": 3.5,"
                + " \"MotionViewStepped\": true, \"SoundEnabled\": false, // hand-written\n \"Unknown\": 1, }");
            lOData = UWUserSettings.Read(lsFile, out lsProblem);
            Assert.Contains("VSync", lsProblem);
            Assert.Contains("Game", lsProblem);
            // VSync's string value is refused, so VSync keeps its default, which the assert shows
            // is true.
            Assert.True(lOData.VSync);
            Assert.False(lOData.SoundEnabled);
            // The true value given for MotionViewStepped is read back as 1.
            Assert.Equal(1, lOData.MotionViewStepped);
            // LizardWords 7 and MusicVolume 3.5 are stored as given. Each definition's Read
            // normalises them, to 0 and 1 respectively.
            Assert.Equal(0, UWUserSettingsTable.LizardWords.Read(lOData));
            Assert.Equal(1f, UWUserSettingsTable.MusicVolume.Read(lOData));
        }

        [Fact]
        public void JsonListsTakeASingleStringAndPassOverWhatIsNoString()
        {
            Dictionary<string, object> lORoot = UWJsonReader.TryParseObject("{\"a\": \"one\", \"b\": [\"x\", 2, \"y\"], \"n\": \"3\"}", out string lsError);
            Assert.Null(lsError);
            Assert.Equal(new List<string> { "one" }, UWJsonReader.GetStrings(lORoot, "a"));
            // Items in the array that are not strings are skipped, not turned into text.
            Assert.Equal(new List<string> { "x", "y" }, UWJsonReader.GetStrings(lORoot, "b"));
            Assert.Empty(UWJsonReader.GetStrings(lORoot, "missing"));
            // The string "3" is not taken as a number, so the given default of -1 comes back.
            Assert.Equal(-1d, UWJsonReader.GetNumber(lORoot, "n", -1d));
            Assert.Null(UWJsonReader.TryParseObject("", out lsError));
            Assert.NotNull(lsError);
        }

        [Fact]
        public void TheGameChosenIsKeptAndAnUninstalledSecondGameFallsBackToTheFirst()
        {
            // The chosen game is set to the second game. With no installation holding it, Chosen
            // falls back to the first, and only one game is offered.
            UWUserSettings.Game = "uw2";
            // Without an installation holding it, the second game is not started.
            Assert.Same(UWGameProfiles.Uw1, UWGameSwitch.Chosen());
            Assert.Single(UWGameSwitch.Offered());
            UWUserSettings.Game = string.Empty;
            Assert.Same(UWGameProfiles.Uw1, UWGameSwitch.Chosen());
        }

        [Fact]
        public void LayoutSettingsAreKeptPerGame()
        {
            // The layout is switched first so that the values set next are tied to the first game.
            UWUserSettings.UseLayoutOf(UWDataImport.UWData.UWGame.Uw1);
            UWUserSettings.ModernUiPercent = 130;
            UWUserSettings.MarkPoison = true;
            UWUserSettings.UseLayoutOf(UWDataImport.UWData.UWGame.Uw2);
            // The second game starts from the default layout; the player's own settings stay.
            Assert.Equal(new UWUserData().ModernUiPercent, UWUserSettings.ModernUiPercent);
            Assert.True(UWUserSettings.MarkPoison);
            UWUserSettings.ModernUiPercent = 90;
            UWUserSettings.UseLayoutOf(UWDataImport.UWData.UWGame.Uw1);
            Assert.Equal(130, UWUserSettings.ModernUiPercent);
            UWUserSettings.UseLayoutOf(UWDataImport.UWData.UWGame.Uw2);
            Assert.Equal(90, UWUserSettings.ModernUiPercent);
        }

        [Fact]
        public void AChangedKeyIsKeptAndTakesItsKeyFromADebugBinding()
        {
            using UWControls lOControls = new UWControls();
            // Bindings are reset first, so overrides left by earlier tests do not change the
            // defaults checked below.
            UWKeyBindings.ResetAll();
            UWKeyBindings.ResetGamepad();
            UWKeyBindings.Entry lOJump = UWBindingInfo.Find("Jump", 0);
            UWKeyBindings.Entry lONoclip = null;
            foreach (UWKeyBindings.Entry lOEntry in UWKeyBindings.DebugEntries)
                if (lOEntry.Action == "ToggleSpectator") lONoclip = lOEntry;
            Assert.Equal("<Keyboard>/space", UWBindingInfo.Path(lOJump));

            UWKeyBindings.Set(lOJump, "<Keyboard>/n");
            Assert.Equal("<Keyboard>/n", UWKeyBindings.FindOverride(lOJump.Key));
            Assert.Equal("<Keyboard>/n", UWBindingInfo.Path(lOJump));
            Assert.True(UWKeyBindings.HasChanges);
            Assert.False(UWKeyBindings.HasGamepadChanges);
            // The debug key that had N is left empty and named once.
            Assert.Equal(string.Empty, UWKeyBindings.FindOverride(lONoclip.Key));
            Assert.Equal(lONoclip.Label, UWKeyBindings.TakeClearedNotice());
            Assert.Null(UWKeyBindings.TakeClearedNotice());
            // Another action asking for N finds Jump as the binding that already holds it.
            Assert.Same(lOJump, UWKeyBindings.FindConflict(UWBindingInfo.Find("Move", 1), "<Keyboard>/n"));

            // Back to the default path is no change at all.
            UWKeyBindings.Set(lOJump, "<Keyboard>/space");
            // Setting a binding back to its default path removes the override instead of storing
            // the default.
            Assert.Null(UWKeyBindings.FindOverride(lOJump.Key));
            UWKeyBindings.ResetAll();
            Assert.False(UWKeyBindings.HasChanges);
        }
    }
}
