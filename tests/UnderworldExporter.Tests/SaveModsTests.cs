/*
 * Tests that the mod catalog reads each mod folder's mod.json, sets aside broken ones, filters by
 * game and follows a written order with switched-off mods. They also check that building a mod
 * copy of a game applies a package's delta only when the game's bytes match the declared base, and
 * that loading an old save with a mod in force logs no save-differs message. Every test works
 * under its own temporary root. The last test also writes into the user's mods folder and changes
 * settings, so it restores both in its finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GameData;
using UnityEngine;
using UnityEngine.Host;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    /// <summary>Managing mods (their list and order), running with an editor package, and a save loaded under one.</summary>
    public sealed class SaveModsTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance, so parallel or repeated runs never share files;
        /// Dispose removes it with everything beneath.
        /// </summary>
        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "save-mods-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(msRoot)) Directory.Delete(msRoot, true);
        }

        /// <summary>
        /// Writes the bytes under the test root and creates any missing folders first, because the
        /// mod layouts nest several levels deep. Returns the full path, which later lines cut back
        /// to find the game root.
        /// </summary>
        private string fPut(string psPath, byte[] pyData)
        {
            string lsFile = Path.Combine(msRoot, psPath);
            Directory.CreateDirectory(Path.GetDirectoryName(lsFile));
            File.WriteAllBytes(lsFile, pyData);
            return lsFile;
        }

        /// <summary>
        /// Lowercase hex SHA-256, the form the mod.json files here carry for base, target and delta
        /// hashes.
        /// </summary>
        private static string fSha(byte[] pyData)
        {
            return Convert.ToHexString(SHA256.HashData(pyData)).ToLowerInvariant();
        }

        [Fact]
        public void ModsAreListedInTheirWrittenOrderAndADisabledOneLeavesTheGamesSet()
        {
            string lsMods = Path.Combine(msRoot, "Mods");
            fPut("Mods/a/mod.json", Encoding.UTF8.GetBytes("{\"id\":\"a\",\"name\":\"A\",\"version\":\"1\",\"games\":[\"uw1\"]}"));
            fPut("Mods/b/mod.json", Encoding.UTF8.GetBytes("{\"id\":\"b\",\"name\":\"B\",\"version\":\"1\"}"));
            // Mod c has no id. It must show up only among the broken mods, never in All, which is
            // why All holds just a and b.
            fPut("Mods/c/mod.json", Encoding.UTF8.GetBytes("{\"name\":\"no id\"}"));

            UWModCatalog lOCatalog = UWModCatalog.Scan(lsMods);
            Assert.Equal(new[] { "a", "b" }, lOCatalog.All.Select(e => e.Id).OrderBy(s => s));
            Assert.Contains(lOCatalog.BrokenMods, b => b.Kind == UWModCatalog.BrokenKind.NoId);
            // Mod a lists only uw1 under games, while b lists no games and is still offered for
            // uw2. So the uw2 set is b alone.
            Assert.Equal(new[] { "b" }, lOCatalog.SetFor("uw2").Mods.Select(e => e.Id));

            // The mods page writes the order with a mod switched off; the next scan follows it.
            UWModOrder lOOrder = new UWModOrder();
            lOOrder.Order.AddRange(new[] { "b", "a" });
            lOOrder.Disabled.Add("b");
            // A null result from Write means it raised no problem. The catalog is then scanned
            // again, because only a new scan reads the written order.
            Assert.Null(lOOrder.Write(lsMods));
            lOCatalog = UWModCatalog.Scan(lsMods);
            Assert.True(lOCatalog.IsDisabled("b"));
            // With b switched off, the uw1 set keeps only a, even though the order names b first.
            Assert.Equal(new[] { "a" }, lOCatalog.SetFor("uw1").Mods.Select(e => e.Id));
        }

        [Fact]
        public void AnEditorPackageChangesACopyOfTheGameAndAWrongBaseIsRefused()
        {
            byte[] lyOriginal = { 1, 2, 3, 4 };
            byte[] lyTarget = { 1, 2, 3, 4, 9 };
            // UWD2, lengths 4 and 5, COPY +0 len 4, ADD 1 byte, end.
            byte[] lyDelta = { (byte)'U', (byte)'W', (byte)'D', (byte)'2', 4, 5, 1, 0, 4, 2, 1, 9, 0 };
            // fPut returns the path of UW1/DATA/CMB.DAT. Taking the directory twice gives the UW1
            // folder, the root that the package's path DATA/CMB.DAT is relative to.
            string lsGame = Path.GetDirectoryName(fPut("UW1/DATA/CMB.DAT", lyOriginal));
            lsGame = Path.GetDirectoryName(lsGame);
            fPut("Mods/p/deltas/cmb.d", lyDelta);
            string lsFiles = "\"files\":[{\"path\":\"DATA/CMB.DAT\",\"base\":{\"sha256\":\"" + fSha(lyOriginal) + "\",\"size\":4},"
                + "\"target\":{\"sha256\":\"" + fSha(lyTarget) + "\",\"size\":5},"
                + "\"delta\":{\"path\":\"deltas/cmb.d\",\"sha256\":\"" + fSha(lyDelta) + "\"}}]";
            fPut("Mods/p/mod.json", Encoding.UTF8.GetBytes("{\"format\":2,\"id\":\"p\",\"name\":\"P\",\"version\":\"1\",\"game\":[\"uw1\"]," + lsFiles + "}"));
            // Package q is p with its base hash swapped for the target's hash. It claims to start
            // from bytes the game does not have, which sets up the refusal below.
            fPut("Mods/q/mod.json", Encoding.UTF8.GetBytes("{\"format\":2,\"id\":\"q\",\"name\":\"Q\",\"version\":\"1\",\"game\":[\"uw1\"],"
                + lsFiles.Replace(fSha(lyOriginal), fSha(lyTarget)) + "}"));

            UWModCatalog lOCatalog = UWModCatalog.Scan(Path.Combine(msRoot, "Mods"));
            var lOPackages = lOCatalog.SetFor("uw1").Mods.Where(e => e.Id == "p").ToList();
            // Only p is passed. The copy goes to a sibling folder ending in -mods, and the game
            // folder itself is the base that is read.
            UWModGameFiles lOFiles = UWModGameFiles.Build(lsGame, lsGame + "-mods", lOPackages, "uw1");
            Assert.Null(lOFiles.Problem);
            Assert.Equal(lsGame + "-mods", lOFiles.Root);
            Assert.Equal(lyTarget, File.ReadAllBytes(Path.Combine(lOFiles.Root, "DATA", "CMB.DAT")));
            // The original file keeps its four bytes, so the delta was applied only to the copy.
            Assert.Equal(lyOriginal, File.ReadAllBytes(Path.Combine(lsGame, "DATA", "CMB.DAT")));
            Assert.True(File.Exists(Path.Combine(lOFiles.Root, UWModGameFiles.MarkerName)));

            // A package made from other bytes than the game's is refused and the game stands alone.
            lOFiles = UWModGameFiles.Build(lsGame, lsGame + "-other", lOCatalog.SetFor("uw1").Mods.Where(e => e.Id == "q").ToList(), "uw1");
            // When the only package is refused, Root falls back to the unchanged game folder and
            // Refused holds that one package.
            Assert.Equal(lsGame, lOFiles.Root);
            Assert.Single(lOFiles.Refused);
        }

        [Fact]
        public void AnOriginalSaveLoadedWithAModInForceSaysNothingOfOtherMods()
        {
            // These three settings are changed by the code below, so their values are kept here
            // and put back in the finally block.
            string lsGame = UWUserSettings.Game;
            string lsInstall = UWUserSettings.GogInstallPath;
            bool lbOpening = UWUserSettings.ShowOpeningSequence;
            StandInData.Folders lOFolders = SceneRun.WriteStandIn(msRoot);
            // A mod in the user's mods folder that adds a sound file: UWD2, lengths 0 and 1, ADD 1 byte, end.
            byte[] lyDelta = { (byte)'U', (byte)'W', (byte)'D', (byte)'2', 0, 1, 2, 1, 9, 0 };
            // This writes into the real mods folder, not the test root. The finally block deletes
            // it and rescans so later tests do not see it.
            string lsMod = Path.Combine(UWMods.Folder, "extra");
            Directory.CreateDirectory(Path.Combine(lsMod, "deltas"));
            File.WriteAllBytes(Path.Combine(lsMod, "deltas", "extra.d"), lyDelta);
            // The file entry has a target but no base. The mod adds a file that the game does not
            // have, instead of changing one.
            File.WriteAllText(Path.Combine(lsMod, "mod.json"), "{\"format\":2,\"id\":\"extra\",\"name\":\"Extra\",\"version\":\"1\",\"game\":[\"uw1\"],"
                + "\"files\":[{\"path\":\"SOUND/EXTRA.VOC\",\"target\":{\"sha256\":\"" + fSha(new byte[] { 9 }) + "\",\"size\":1},"
                + "\"delta\":{\"path\":\"deltas/extra.d\",\"sha256\":\"" + fSha(lyDelta) + "\"}}]}");
            // Rescan makes the catalog pick up the folder just written before the save is loaded.
            UWMods.Rescan();
            List<string> lOLog = new List<string>();
            // Every log line is collected so the test can check afterwards that the save-differs
            // message never appeared.
            Application.LogCallback lFLog = (psText, psStack, peType) => lOLog.Add(psText);
            Application.logMessageReceived += lFLog;
            try
            {
                // The stand-in save is an original one: it holds no record of mods.
                SceneRun.LoadSave(lOFolders.Uw1Save);
                // The save record for the first game holds one entry, the extra mod now in force.
                Assert.Single(UWMods.SaveRecord(UWGameProfiles.Uw1));
                Assert.DoesNotContain(lOLog, psLine => psLine.Contains(UWText.T("msg.mods.save_differs")));
            }
            finally
            {
                // Teardown runs whether or not the asserts pass. It unhooks the log, closes the
                // scene, clears the start and clocks, then removes the mod before rescanning.
                Application.logMessageReceived -= lFLog;
                Engine.UnloadScene();
                UWGameStart.ForgetStart();
                UWGameClock.ReleaseAll();
                Directory.Delete(lsMod, true);
                UWMods.Rescan();
                UWUserSettings.Game = lsGame;
                UWUserSettings.GogInstallPath = lsInstall;
                UWUserSettings.ShowOpeningSequence = lbOpening;
            }
        }
    }
}
