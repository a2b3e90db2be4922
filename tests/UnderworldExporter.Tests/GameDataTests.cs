using System;
using System.IO;
using GameData;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using UWDataImport.UWData;
using Xunit;
using static UnderworldExporter.Tests.SceneRun;

namespace UnderworldExporter.Tests
{
    // The game's own loading path over each game's data and save folders, and the first game's
    // start square read from its executable; the stand-in save played as the scene runs it.
    [Collection("Test collection for UnderworldExporter.Tests.SceneTests")]
    public class GameDataTests
    {
        [Fact]
        public void BothGamesDataAndSaveLoadWithTheirLevelsAndTheFirstGamesStartSquareIsRead()
        {
            string lsRoot = Path.Combine(Path.GetTempPath(), "gamedata-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The writer saves its levels under a new session's rules, not an earlier test's.
                UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw1, 1));
                StandInData.Folders lOFolders = StandInData.Write(lsRoot);
                foreach ((IUWGameProfile lOGame, string lsFolder, string lsSave) in new[]
                         {
                             (UWGameProfiles.Uw1, lOFolders.Uw1, lOFolders.Uw1Save),
                             (UWGameProfiles.Uw2, lOFolders.Uw2, lOFolders.Uw2Save),
                         })
                {
                    string lsData = Path.Combine(lsFolder, "DATA");
                    UWGameData lOData = new UWGameData(lsData, null, lOGame);
                    UWGameSession lOSession = UWSaveCodec.Load(lOData, lsSave);
                    UWGameSession.MakeCurrent(lOSession);
                    try
                    {
                        // Both levels read, the start tile decoded from its tile word.
                        (int liX, int liY) = StandInLevels.StartOf(lOGame.Game);
                        Assert.Equal(UWTile.TileTypeEnum.open, lOSession.World.Levels[0].GetTile(liX, liY).TileType);
                        Assert.NotNull(lOSession.World.Levels[1]);
                    }
                    finally
                    {
                        UWGameSession.MakeCurrent(null);
                    }
                }
                // The first game's start square is read from its executable one folder up.
                Assert.True(UWGameData.TryReadStartSquare(Path.Combine(lOFolders.Uw1, "DATA"), UWGameProfiles.Uw1, out int liStartX, out int liStartY));
                Assert.Equal((StandInLevels.StartX, StandInLevels.StartY), (liStartX, liStartY));
            }
            finally
            {
                if (Directory.Exists(lsRoot)) Directory.Delete(lsRoot, true);
            }
        }

        // The pause after a cast is measured on the world's clock: the runes on the saved shelf
        // cast a spell, and again once the pause has passed.
        [Fact]
        public void TheShelfCastsAgainOnceThePauseAfterACastHasPassed()
        {
            string lsRoot = Path.Combine(Path.GetTempPath(), "gamedata-" + Guid.NewGuid().ToString("N"));
            try
            {
                StandInData.Folders lOFolders = WriteStandIn(lsRoot);
                // In Mani Ylem, a spell of the first circle, on the save's shelf.
                string lsPlayer = Path.Combine(lOFolders.Uw1Save, UWSaveCodec.PlayerFileName);
                UWPlayerFile lOFile = UWPlayerFile.Read(File.ReadAllBytes(lsPlayer), UWGame.Uw1);
                UWPlayerRecordUw2.WriteShelf(lOFile, new[] { (int)UWPlayerData.Rune.In, (int)UWPlayerData.Rune.Mani, (int)UWPlayerData.Rune.Ylem }, 3);
                File.WriteAllBytes(lsPlayer, lOFile.ToBytes());

                LoadSave(lOFolders.Uw1Save);
                int liMana = UWPlayerAvatar.CurrentVitals.CurrentMana;
                Press(Key.F8, 30);
                Press(Key.F8, 2);
                Assert.Equal(liMana - 2 * 3, UWPlayerAvatar.CurrentVitals.CurrentMana);
            }
            finally
            {
                Engine.UnloadScene();
                UWGameStart.ForgetStart();
                UWGameClock.ReleaseAll();
                if (Directory.Exists(lsRoot)) Directory.Delete(lsRoot, true);
            }
        }
    }
}
