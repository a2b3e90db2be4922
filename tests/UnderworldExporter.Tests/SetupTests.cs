/*
 * Checks start-up and setup behaviour through the game's shared static settings and a scene that
 * is driven frame by frame. The constructor stops settings from being saved and makes a private
 * temporary folder. The field initializers capture four user settings before the test runs.
 * Dispose unloads the scene, forgets the recorded start, writes those four settings back and
 * deletes the folder. Scene tests write game folders under that root, call BuildScene, then
 * advance with fRunUntil or Frames and drive the mouse and keys through HostInput. Several tests
 * also restore, in their own finally blocks, the other statics they change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameData;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UWDataImport.UWData;
using Xunit;
using static UnderworldExporter.Tests.SceneRun;

namespace UnderworldExporter.Tests
{
    // The parts of the start-up and setup bar that other files leave untested: the first run's folder, the
    // opening, the main menu's saves, the bar, rules.json, motion, graphics and
    // colour help, the frame limit, the interface scheme, the portable paths
    // and the update check.
    public class SetupTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh folder. The "N"
        /// format writes the Guid as 32 hex digits without dashes.
        /// </summary>
        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-setup-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the settings as the
        /// previous test left them. Dispose writes them back after this test has changed the game,
        /// either install path or the opening flag.
        /// </summary>
        private readonly string msGame = UWUserSettings.Game;
        private readonly string msInstall = UWUserSettings.GogInstallPath;
        private readonly string msInstallUw2 = UWUserSettings.GogInstallPathUw2;
        private readonly bool mbOpening = UWUserSettings.ShowOpeningSequence;

        public SetupTests()
        {
            // Nothing here may write the player's own settings.
            UWUserSettings.SaveSuspended = true;
            Directory.CreateDirectory(msRoot);
        }

        /// <summary>
        /// Runs after every test, whether it passed or failed. The scene is unloaded before the
        /// settings are put back, and the folder holding the written game files is removed last.
        /// </summary>
        public void Dispose()
        {
            Engine.UnloadScene();
            UWGameStart.ForgetStart();
            UWUserSettings.Game = msGame;
            UWUserSettings.GogInstallPath = msInstall;
            UWUserSettings.GogInstallPathUw2 = msInstallUw2;
            UWUserSettings.ShowOpeningSequence = mbOpening;
            Directory.Delete(msRoot, true);
        }

        // Runs frames until the condition holds, never reloading the scene.
        private static bool fRunUntil(Func<bool> pFDone, int piFrames)
        {
            // The condition is tested after each frame, not before the first, so at least one
            // frame runs when piFrames is positive. With 600, the method returns true at the first
            // frame where the condition holds, and false after the 600th.
            for (int liFrame = 0; liFrame < piFrames; liFrame++)
            {
                Engine.RunFrame(FrameSeconds);
                if (pFDone()) return true;
            }
            return false;
        }

        [Fact]
        public void TheSecondGamesOpeningWithoutASavePlaysBothPartsOfTheIntroductionBeforeTheMenu()
        {
            // Writes both games' folders under the temporary root and returns their paths.
            StandInData.Folders lOFolders = WriteStandIn(msRoot);
            // Removes every folder in the directory that holds Uw2Save, so the second game has no
            // save slot at all.
            foreach (string lsSlot in Directory.GetDirectories(Path.GetDirectoryName(lOFolders.Uw2Save))) Directory.Delete(lsSlot, true);
            UWUserSettings.Game = "Uw2";
            UWUserSettings.GogInstallPathUw2 = lOFolders.Uw2;
            UWUserSettings.ShowOpeningSequence = true;
            List<string> lOWarnings = new List<string>();
            // Collects anything logged as a warning, error, assert or exception; plain Log
            // messages are ignored.
            Application.LogCallback lFLog = (psText, psStack, peType) => { if (peType != LogType.Log) lOWarnings.Add(psText); };
            Application.logMessageReceived += lFLog;
            // The handler is removed in finally, so a failed wait does not leave it attached to
            // the static event for later tests.
            try
            {
                BuildScene();
                // Allows up to 600 frames for the introduction to start playing, then up to 3000
                // more for the menu to open.
                Assert.True(fRunUntil(() => UWScene.IntroPlayer != null && UWScene.IntroPlayer.IsPlaying, 600));
                Assert.True(fRunUntil(() => UWMainMenu.IsOpen, 3000));
            }
            finally
            {
                Application.logMessageReceived -= lFLog;
            }
            // Checked after the handler is gone, so the list can no longer change.
            Assert.Empty(lOWarnings);
            // The files are gone now; the ones that played are still in hand, the second part's too.
            Directory.Delete(Path.Combine(lOFolders.Uw2, "CUTS"), true);
            Assert.NotNull(UWScene.LevelLoader.UWDataImporter.GameData.GetCutscene(UWCutscene.FileName(1, 1)));
        }

        [Fact]
        public void TheIntroductionChosenAfterTheFirstGamesTitleEndedIsNotCutOffAtTheTitlesLimit()
        {
            WriteStandIn(msRoot);
            UWUserSettings.ShowOpeningSequence = true;
            BuildScene();
            Assert.True(fRunUntil(() => UWMainMenu.IsOpen, 3000));
            // The title ended by itself; the introduction, as the menu's stone plays it, runs again
            // and again past the title's limit, and each time plays its full length.
            UWIntroPlayer lOIntro = UWScene.IntroPlayer;
            // The deadline uses unscaled time, so the introduction is replayed until TitleSeconds
            // of frames have passed.
            float lfUntil = Time.unscaledTime + lOIntro.TitleSeconds;
            List<int> lOLengths = new List<int>();
            while (Time.unscaledTime < lfUntil)
            {
                lOIntro.PlayCutscene(UWMainMenu.IntroductionCutscene);
                Assert.True(lOIntro.IsPlaying);
                int liFrames = 0;
                // Each replay runs frames until playback stops, capped at 600 frames; the count is
                // that replay's length.
                while (lOIntro.IsPlaying && liFrames < 600) { Engine.RunFrame(FrameSeconds); liFrames++; }
                lOLengths.Add(liFrames);
            }
            // Every replay must match the first. If the first ran 240 frames, a later one stopped
            // early at the title's limit would fail here.
            Assert.All(lOLengths, piFrames => Assert.Equal(lOLengths[0], piFrames));
            // The title's music asked for is let go, so no later test plays it.
            UWAudioService.Music.Reset();
        }

        // The visible text that holds the given one, or null.
        private static Text fShownText(string psText)
        {
            // Disabled texts are skipped, and the match is a case-sensitive substring, so a longer
            // line that contains the text is found too.
            return UnityEngine.Object.FindObjectsByType<Text>().FirstOrDefault(pO => pO.enabled && pO.text != null && pO.text.Contains(psText));
        }

        // A left click at the middle of the text's box on the 1280 by 800 screen.
        private static void fClickOn(Text pOText)
        {
            Vector3[] laCorners = new Vector3[4];
            // GetWorldCorners fills the corners bottom-left, top-left, top-right, bottom-right, so
            // corners 0 and 2 are opposite and their mean is the centre: (100,200) and (300,240)
            // give (200,220).
            pOText.rectTransform.GetWorldCorners(laCorners);
            HostInput.SetMousePosition(new Vector2((laCorners[0].x + laCorners[2].x) / 2f, (laCorners[0].y + laCorners[2].y) / 2f));
            // The pointer is moved a frame before the press, and the press and release fall in
            // separate frames, so the interface sees a hover, a down and an up. The three frames
            // after let the click's result show.
            Engine.RunFrame(FrameSeconds);
            HostInput.SetMouseButton(0, true);
            Engine.RunFrame(FrameSeconds);
            HostInput.SetMouseButton(0, false);
            Frames(3);
        }

        [Fact]
        public void TheFirstRunWindowRefusesTheSecondGamesFolderForTheFirstGameAndSaysWhy()
        {
            StandInData.Folders lOFolders = WriteStandIn(msRoot);
            // The window opens on the saved folder: the second game's, with its files as they are and its image.
            UWUserSettings.GogInstallPath = lOFolders.Uw2;
            // A fixed screen size fixes the layout, so the centre that fClickOn computes lands on
            // the button.
            Engine.SetScreenSize(1280, 800);
            BuildScene();
            Frames(3);
            // Finds the button by its translated caption and clicks it.
            fClickOn(fShownText(UWText.T("setup.folder.use")));

            // A refused folder requests no scene load and sets no data path. The message shows the
            // image file's path together with the first game's title.
            Assert.False(Engine.SceneLoadRequested);
            Assert.Null(UnderworldRevisited.UWSettings.Instance.DataPath);
            Assert.NotNull(fShownText(Path.Combine(lOFolders.Uw2, "game.gog") + ": " + UWGameProfiles.Uw1.Title + " is not in this image"));
        }

        [Fact]
        public void AnEmptySlotOfTheSecondGamesMainMenuSaysSoAndStartsNoWorld()
        {
            StandInData.Folders lOFolders = WriteStandIn(msRoot);
            UWUserSettings.Game = "Uw2";
            UWUserSettings.GogInstallPathUw2 = lOFolders.Uw2;
            // The modern font puts the slot's line in a text as well as in its picture.
            bool lbModernFont = UWTextLabel.UseModernFont;
            // Saved above and restored in finally, because the flag is shared by every label in
            // later tests.
            UWTextLabel.UseModernFont = true;
            try
            {
                BuildScene();
                Assert.True(fRunUntil(() => UWMainMenu.IsOpen, 600));
                // Journeying onward is lit while a save is there; its page lists SAVE1 and SAVE4.
                Press(Key.Enter);
                Press(Key.Digit3, 3);

                // The empty slot starts nothing: no load is requested, no start is recorded, and
                // the general string NoSaveMessageUw2 from the loaded game data is on screen.
                Assert.False(Engine.SceneLoadRequested);
                Assert.Equal(UWGameStart.KindEnum.None, UWGameStart.StartedFrom);
                Assert.NotNull(fShownText(UWText.General(UWScene.LevelLoader.UWDataImporter, UWMainMenu.NoSaveMessageUw2)));
            }
            finally
            {
                UWTextLabel.UseModernFont = lbModernFont;
            }
        }

        [Fact]
        public void F10OverTheMainMenuHandsTheBarTheKeysAndASecondPressTakesThemBack()
        {
            WriteStandIn(msRoot);
            BuildScene();
            Assert.True(fRunUntil(() => UWMainMenu.IsOpen, 600));
            // Key navigation is off when the menu first opens.
            Assert.False(UWSetupMenu.KeyNavActive);

            // Each F10 flips KeyNavActive and IsCapturingInput together, so the second press
            // returns both to false.
            Press(Key.F10);
            Assert.True(UWSetupMenu.KeyNavActive);
            Assert.True(UWSetupMenu.IsCapturingInput);
            Press(Key.F10);
            Assert.False(UWSetupMenu.KeyNavActive);
            Assert.False(UWSetupMenu.IsCapturingInput);
        }

        [Fact]
        public void MotionStrengthsShowForSmoothOnlyAndTheWeaponJitterWidensWithTheWalk()
        {
            // A fresh settings record, so only the values written here decide what is visible or
            // enabled.
            UWUserData lOData = new UWUserData();
            // Each strength row depends on its own mode: Original hides the head bob strength, and
            // Smooth shows the weapon jitter strength.
            UWUserSettingsTable.HeadBobMode.Write(lOData, (int)UWHeadBobRules.ModeEnum.Original);
            UWUserSettingsTable.WeaponJitterMode.Write(lOData, (int)UWHeadBobRules.ModeEnum.Smooth);
            Assert.False(UWUserSettingsTable.HeadBobStrength.IsVisible(lOData));
            Assert.True(UWUserSettingsTable.WeaponJitterStrength.IsVisible(lOData));
            // The original's frame ticks count only without smoothing.
            UWUserSettingsTable.MotionSmoothing.Write(lOData, UWUserSettingsTable.MotionOriginal);
            Assert.True(UWUserSettingsTable.OriginalFrameTicks.IsEnabled(lOData));
            UWUserSettingsTable.MotionSmoothing.Write(lOData, UWUserSettingsTable.MotionModern);
            Assert.False(UWUserSettingsTable.OriginalFrameTicks.IsEnabled(lOData));

            // Standing, a slow walk, half and full speed, as the weapon sway reads them: -1 is the whole table.
            Assert.Equal(new[] { 0, 5, 10, -1 }, new[] { 0f, 0.1f, 0.5f, 1f }.Select(pf => UWHeadBobRules.GetWeaponJitterRange(UWHeadBobRules.GetWeaponJitterLevel(pf))));
        }

        [Fact]
        public void GraphicsLevelsReachTheRenderPathAndColourHelpTintsWhatIsDrawn()
        {
            // The settings component lives on an object made here and destroyed in finally.
            GameObject lOLoader = new GameObject("Level Loader");
            UnderworldRevisited.UWSettings lOSettings = lOLoader.AddComponent<UnderworldRevisited.UWSettings>();
            try
            {
                // Medium sets palette colours with subtle effects. These reach the settings
                // component as the Remastered path, with the demaster step on and the shipped
                // bloom intensity.
                UWGraphicsDetail.SetLevel(UWGraphicsDetail.LevelEnum.Medium);
                Assert.Equal((UWGraphicsDetail.ModeEnum.PaletteColours, UWGraphicsDetail.EffectsEnum.Subtle), (UWGraphicsDetail.Mode, UWGraphicsDetail.Effects));
                Assert.Equal((UnderworldRevisited.UWSettings.RenderModeEnum.Remastered, true), (lOSettings.RenderMode, lOSettings.RemasterDemaster));
                Assert.Equal(UWGraphicsDetail.ShippedValues.BloomIntensity, lOSettings.RemasterBloomIntensity);
                // Changing the mode alone moves the render mode to Palette, and the level then
                // reads VeryHigh.
                UWGraphicsDetail.SetMode(UWGraphicsDetail.ModeEnum.Palette);
                Assert.Equal(UnderworldRevisited.UWSettings.RenderModeEnum.Palette, lOSettings.RenderMode);
                Assert.Equal(UWGraphicsDetail.LevelEnum.VeryHigh, UWGraphicsDetail.CurrentLevel);

                Color32 lOColour = new Color32(100, 150, 200, 255);
                // The version is read first so the test can see that Set changes it.
                int liVersion = UWColourVision.Version;
                UWColourVision.Set(UWColourFilter.ModeEnum.Red, 1f, 1f, 1f);
                Assert.NotEqual(liVersion, UWColourVision.Version);
                Color32 lOTinted = UWColourVision.Apply(lOColour);
                // Only red, green and blue are compared; alpha is left out.
                Assert.NotEqual((lOColour.r, lOColour.g, lOColour.b), (lOTinted.r, lOTinted.g, lOTinted.b));
                // Off, with the same strengths, gives back the colour unchanged.
                UWColourVision.Set(UWColourFilter.ModeEnum.Off, 1f, 1f, 1f);
                lOTinted = UWColourVision.Apply(lOColour);
                Assert.Equal((lOColour.r, lOColour.g, lOColour.b), (lOTinted.r, lOTinted.g, lOTinted.b));
            }
            finally
            {
                // The level goes back to High and the object is destroyed even when an assert
                // fails.
                UWGraphicsDetail.SetLevel(UWGraphicsDetail.LevelEnum.High);
                UnityEngine.Object.DestroyImmediate(lOLoader);
            }
        }

        [Fact]
        public void TheChosenSchemeSetsTheInterfaceRulesAndTheNextPlayerWakesWithIt()
        {
            int liSaved = UWUserSettings.ControlScheme;
            GameObject lOPlayer = new GameObject("Player");
            try
            {
                // Choosing on a player's component switches the shared interface policy.
                lOPlayer.AddComponent<UWControlScheme>().Choose(UWControlScheme.SchemeEnum.Modern);
                Assert.Same(UWUiSchemePolicy.Modern, UWControlScheme.Ui.Policy);
                // Destroying the player leaves the saved choice in place, so IsModern stays true.
                UnityEngine.Object.DestroyImmediate(lOPlayer);
                // Without a player the saved choice holds; the next player takes it up.
                Assert.True(UWControlScheme.IsModern);
                lOPlayer = new GameObject("Player");
                // A new component reads the saved choice as its Current. Choosing Original then
                // puts the Classic policy in place.
                UWControlScheme lOScheme = lOPlayer.AddComponent<UWControlScheme>();
                Assert.Equal(UWControlScheme.SchemeEnum.Modern, lOScheme.Current);
                lOScheme.Choose(UWControlScheme.SchemeEnum.Original);
                Assert.Same(UWUiSchemePolicy.Classic, UWControlScheme.Ui.Policy);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(lOPlayer);
                UWUserSettings.ControlScheme = liSaved;
            }
        }

        [Fact]
        public void RulesFileTakesAKnownRuleAndReportsAnUnknownOne()
        {
            UWRules lORules = UWRules.CreateOriginal();
            // Takes the first rule with a bool value, so its flipped value can be written as a
            // JSON literal.
            UWRuleEntry lOEntry = UWRules.Entries.First(pO => pO.ValueType == typeof(bool));
            bool lbWas = (bool)lOEntry.GetValue(lORules);
            string lsPath = Path.Combine(msRoot, "rules.json");
            // bool.ToString gives "True" or "False", lowercased here to JSON's true and false.
            // With the rule at false, the text reads { "<its key>": true, "NoSuchRule": 1 }.
            File.WriteAllText(lsPath, "{ \"" + lOEntry.Key + "\": " + (!lbWas).ToString().ToLowerInvariant() + ", \"NoSuchRule\": 1 }");
            UWRulesReport lOReport = UWRulesJson.ApplyFile(lORules, lsPath);
            Assert.Equal(!lbWas, (bool)lOEntry.GetValue(lORules));
            // Only the known key is applied. The unknown one is the single problem, and the
            // summary begins with the count taken.
            Assert.Equal(new[] { lOEntry.Key }, lOReport.Applied);
            Assert.Single(lOReport.Problems);
            Assert.StartsWith("rules.json: 1 rule taken", lOReport.Summary);
            // No file is no problem: the original's rules.
            Assert.False(UWRulesJson.ApplyFile(lORules, Path.Combine(msRoot, "none.json")).HasProblems);
        }

        [Fact]
        public void FrameLimitIsLeftToVSyncAndAnUnofferedLimitShowsTheDefault()
        {
            // 75 is not among the offered limits, so IndexOf gives the default's place in Limits.
            Assert.Equal(Array.IndexOf(UWFrameRateRules.Limits, UWFrameRateRules.DefaultLimit), UWFrameRateRules.IndexOf(75));
            // With vsync on, sync is 1 and the target is -1, meaning no cap of its own. With vsync
            // off, a limit of 60 gives sync 0 and target 60, and a limit of 0 gives target -1.
            UWFrameRateRules.Target(true, 60, out int liSync, out int liTarget);
            Assert.Equal((1, -1), (liSync, liTarget));
            UWFrameRateRules.Target(false, 60, out liSync, out liTarget);
            Assert.Equal((0, 60), (liSync, liTarget));
            UWFrameRateRules.Target(false, 0, out liSync, out liTarget);
            Assert.Equal(-1, liTarget);
        }

        [Fact]
        public void SavedPathsResolveBesideTheProgramAndStayAsTheyAreWhileNotPortable()
        {
            string lsProgram = UWUserFolder.ProgramFolder;
            // A relative path is joined to the program folder and normalised. From a program
            // folder /games/uw/bin, "../UW1" becomes /games/uw/UW1.
            Assert.Equal(Path.GetFullPath(Path.Combine(lsProgram, "..", "UW1")), UWUserFolder.ResolvePath(Path.Combine("..", "UW1")));
            // An absolute path comes back as it is.
            Assert.Equal(msRoot, UWUserFolder.ResolvePath(msRoot));
            // The store check runs only when not portable; then an absolute path is stored
            // unchanged.
            if (!UWUserFolder.IsPortable) Assert.Equal(msRoot, UWUserFolder.StorePath(msRoot));
        }

        [Fact]
        public void UpdateCheckNamesANewerReleaseOnlyUnderTheReleasePages()
        {
            // A release record whose page address lies under ReleasePagePrefix.
            string lsJson = "{\"tag_name\":\"v1.2.0\",\"name\":\"Next\",\"html_url\":\"" + UWUpdateCheck.ReleasePagePrefix + "tag/v1.2.0\"}";
            Assert.True(UWUpdateCheck.TryParseLatest(lsJson, out string lsTag, out string lsTitle, out string lsUrl));
            // "1.0" is older than v1.2.0, but "1.2" is not, so neither the leading v nor the
            // trailing .0 makes the versions differ.
            Assert.True(UWUpdateCheck.IsNewer("1.0", lsTag));
            Assert.False(UWUpdateCheck.IsNewer("1.2", lsTag));
            // The same record with its page anywhere else is refused.
            Assert.False(UWUpdateCheck.TryParseLatest(lsJson.Replace(UWUpdateCheck.ReleasePagePrefix, "https://example.org/"), out _, out _, out _));

            // The state is kept in update-check.txt and read back; a day later a check is due again.
            DateTime ldChecked = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            // The text from Write is parsed by Read, and every field must survive the round trip.
            UWUpdateCheck.State lOState = UWUpdateCheck.Read(UWUpdateCheck.Write(new UWUpdateCheck.State { CheckedUtc = ldChecked, Tag = lsTag, Title = lsTitle, Url = lsUrl }));
            Assert.Equal((ldChecked, lsTag, lsTitle, lsUrl), (lOState.CheckedUtc, lOState.Tag, lOState.Title, lOState.Url));
            // A check is due once 24 hours have passed: 23 hours after is not due, exactly 24 is.
            Assert.False(UWUpdateCheck.IsDue(ldChecked, ldChecked.AddHours(23)));
            Assert.True(UWUpdateCheck.IsDue(ldChecked, ldChecked.AddHours(24)));
        }
    }
}
