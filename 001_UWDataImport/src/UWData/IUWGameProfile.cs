/*
 * Gathers one game's fixed values and its rule variants behind a single object. Install names, the
 * level archive, tables and variants are properties, while rules and the music director come from
 * methods. ICritterServices hands creature code this profile through its Game member, so every
 * variant below is reachable from there.
 */
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One game: how its install is recognised and laid out, and the rule variants its play runs
    /// on. UWGameProfiles holds one per game.
    /// </summary>
    public interface IUWGameProfile
    {
        UWGame Game { get; }
        string Title { get; }
        string ImageFolder { get; }
        string Executable { get; }
        string CacheFolder { get; }
        string SaveFolder { get; }
        string GameFolder { get; }
        string GogProductId { get; }
        string EaKey { get; }
        string SteamFolderName { get; }
        /// <summary>
        /// A list, so one game may be looked for under several folder names.
        /// </summary>
        IReadOnlyList<string> GogFolderNames { get; }
        int DocumentNumber { get; }
        string ModId { get; }
        string ModPictureFolder { get; }
        string TextPackFolder { get; }
        bool AdoptsLegacyFiles { get; }
        UWLevArkFile LevArk { get; }

        /// <summary>
        /// A method rather than a property, so a caller can take its own rules object.
        /// </summary>
        UWRules CreateOriginalRules();
        IUWClassicLayout ClassicLayout { get; }
        /// <summary>
        /// The director plays its themes through the output and reads the play situation from the
        /// host on each tick.
        /// </summary>
        IUWMusicDirector CreateMusicDirector(IUWMusicOutput pIOutput, IUWMusicHost pIHost);

        UWTrapTable TrapKinds { get; }
        UWDoActionTable DoActions { get; }

        /// <summary>
        /// Eleven per-game variant interfaces follow; play code asks these instead of branching on
        /// Game.
        /// </summary>
        IUWMagicVariant Magic { get; }
        IUWCombatVariant Combat { get; }
        IUWPlayerVariant Player { get; }
        IUWCritterVariant Critter { get; }
        IUWObjectVariant Objects { get; }
        IUWTrapVariant Traps { get; }
        IUWMotionVariant Motion { get; }
        IUWInventoryVariant Inventory { get; }
        IUWConversationVariant Conversation { get; }
        IUWTextVariant Texts { get; }
        IUWSoundVariant Sound { get; }
    }
}
