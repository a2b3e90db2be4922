using System;
using System.IO;
using System.Linq;
using GameData;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // The stand-in data folders (stubs/GameData), read back through the game's own loading path.
    public class GameDataTests
    {
        [Fact]
        public void BothStandInFoldersLoadThroughTheGameWithTheirLevelsStringsAndSavedPlayer()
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
                        // Level 1 around the start: an open floor, the storekeeper who talks, a stack of coins.
                        (int liX, int liY) = StandInLevels.StartOf(lOGame.Game);
                        UWLevel lOLevel = lOSession.World.Levels[0];
                        Assert.Equal(UWTile.TileTypeEnum.open, lOLevel.GetTile(liX, liY).TileType);
                        UWObject[] lOThings = lOLevel.TileData.SelectMany(t => t.ObjectsInTile).ToArray();
                        Assert.Contains(lOThings, o => o is UWNpc n && n.NPCwhoami == StandInText.ConversationSlot);
                        Assert.Contains(lOThings, o => o.ID == StandInObjects.Coins && o.HasQuantity && o.Quantity == 12);
                        Assert.NotNull(lOSession.World.Levels[1]);
                        Assert.Equal(UWTile.TileTypeEnum.open, lOSession.World.Levels[1].GetTile(32, 32).TileType);

                        // The strings and the conversation behind the storekeeper.
                        Assert.Equal(StandInText.ConversationLines[0], lOData.Strings.Blocks[StandInText.ConversationBlock].Strings[1]);
                        Assert.Equal("a_dagger&daggers", UWText.Block(lOData.Strings, StandInText.NameBlock, StandInObjects.Dagger + 1));
                        Assert.NotNull(lOData.Conversations.GetConversation(StandInText.ConversationSlot));

                        // The saved player: a tile east of the start on level 1, named.
                        UWPlayerFile lOPlayer = UWPlayerFile.Read(File.ReadAllBytes(Path.Combine(lsSave, UWSaveCodec.PlayerFileName)), lOGame.Game);
                        Assert.Equal(StandInData.PlayerName, UWPlayerRecordUw2.Name(lOPlayer));
                        Assert.Equal(1, UWPlayerRecordUw2.Level(lOPlayer));
                        Assert.Equal(liX + 1, UWPlayerRecordUw2.PositionX(lOPlayer) >> 8);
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
    }
}
