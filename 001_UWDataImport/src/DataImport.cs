using System.Collections.Generic;
using UWDataImport.UWData;

namespace UWDataImport
{
    /// <summary>
    /// The scripts' handle on one game's data: the data set's tables (UWGameData) and the levels,
    /// notes and character of the session played on it. A session without data has no tables.
    /// </summary>
    public class DataImport
    {
        public DataImport(UWGameSession pOSession)
        {
            Session = pOSession;
            GameData = pOSession.Data;
        }

        public UWGameSession Session { get; }
        public UWGameData GameData { get; }

        // The data folder the tables were read from.
        public string DataPath => GameData?.DataPath;

        // The session's world: its levels, by index from 0, and where it was loaded from.
        public List<UWLevel> Levels => Session.World.Levels;
        public bool IsSavegame => Session.World.IsSavegame;

        public List<UWLevel.MapNote> GetMapNotes(int piLevelIndex)
        {
            return Session.World.GetMapNotes(piLevelIndex);
        }

        /// <summary>The character the session began with (the first game's PLAYER.DAT or a new one).</summary>
        public UWPlayerData InitialPlayer => Session.Player;

        public UWPalettes Palettes => GameData?.Palettes;
        public UWLightLevels LightLevels => GameData?.LightLevels;
        public UWTextures Textures => GameData?.Textures;
        public UWStrings Strings => GameData?.Strings;
        public UWWeaponAnimations WeaponAnimations => GameData?.WeaponAnimations;
        public UWWearables Wearables => GameData?.Wearables;
        public UWPowerGem PowerGem => GameData?.PowerGem;
        public UWFlasks Flasks => GameData?.Flasks;
        public UWObjectProperties ObjectProperties => GameData?.ObjectProperties;
        public UWCommonObjectProperties CommonObjectProperties => GameData?.CommonObjectProperties;
        public UWObjectClassProperties ObjectClassProperties => GameData?.ObjectClassProperties;
        public UWConversations Conversations => GameData?.Conversations;
        public UWTerrain Terrain => GameData?.Terrain;
        public UWFonts Fonts => GameData?.Fonts;
        public UWTransparencyTables TransparencyTables => GameData?.TransparencyTables;
        public UWShades Shades => GameData?.Shades;
        public UWMiscDataFiles MiscDataFiles => GameData?.MiscDataFiles;
        public UWDataImport.Audio.UWSound Sound => GameData?.Sound;
        public IUWGrammar Grammar => GameData?.Grammar;

        public string GetTextureDescription(int piTextureIndex)
        {
            return GameData?.GetTextureDescription(piTextureIndex);
        }

        public string GetObjectLookAndQualityDescription(int piObjectId)
        {
            return GameData?.GetObjectLookAndQualityDescription(piObjectId);
        }

        public string GetBookText(int piIndex)
        {
            return GameData?.GetBookText(piIndex);
        }

        public string GetGeneralMessage(int piIndex)
        {
            return GameData?.GetGeneralMessage(piIndex);
        }

        public string GetLevelMessage(int piIndex)
        {
            return GameData?.GetLevelMessage(piIndex);
        }
    }
}
