/*
 * Describes the first game to the rest of the program. It gives the names and folders the game's
 * files live under, and the expected size and SHA-1 of its executable, so the right game can be
 * recognised. It also gives the archive, level and model layouts its data files use. The trap,
 * do-action and conversation-function tables are built on first read and then kept in fields. The
 * rule set and the music director are made new on each call, while the per-area variant objects
 * are made once with the profile.
 */
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    // Ultima Underworld: The Stygian Abyss, identified by its UW.EXE (size and SHA-1).
    public sealed class UWGameProfileUw1 : IUWGameProfile
    {
        public const string ImageFolderName = "UW";
        public const string ExecutableName = "UW.EXE";
        public const long ExecutableBytes = 547248;
        public const string ExecutableSha1Hex = "226fed4dba9718a7c972de5451b520fcd16546c0";
        public const string CacheFolderName = "UW1";
        public const string SaveFolderName = "UNDEROM1";
        public const string GameFolderName = "UW1";

        /// <summary>
        /// These three start null; each is filled by its property below on first read and then
        /// reused.
        /// </summary>
        private UWTrapTable mOTrapKinds;
        private UWDoActionTable mODoActions;
        private UWConversationFunctionTable mOConversationFunctions;

        public UWGame Game { get; } = UWGame.Uw1;
        public string Title { get; } = "Ultima Underworld: The Stygian Abyss";
        public string ImageFolder => ImageFolderName;
        public string Executable => ExecutableName;
        public long ExecutableSize => ExecutableBytes;
        public string ExecutableSha1 => ExecutableSha1Hex;
        public string CacheFolder => CacheFolderName;
        public string SaveFolder => SaveFolderName;
        public string GameFolder => GameFolderName;
        public string GogProductId => "1207662463";
        public string EaKey => "Ultima Underworld 1 (EA)";
        public string SteamFolderName => "Ultima Underworld I";

        public IReadOnlyList<string> GogFolderNames { get; } = new[] { "Ultima Underworld" };
        public int DocumentNumber => 1;
        public string ModId => "uw1";
        public string ModPictureFolder => "UW1";
        /// <summary>
        /// Empty here, where the UW2 profile names its own folder.
        /// </summary>
        public string TextPackFolder => string.Empty;

        // UW1's files may still sit in the root folder; they are moved into its own folder.
        public bool AdoptsLegacyFiles => true;

        public bool IsPlayable => true;

        public UWArk.LayoutEnum ArchiveLayout => UWArk.LayoutEnum.Uw1;
        public UWLevArkFile LevArk => UWLevArkFile.Uw1;
        public UW3DModelLayout Models => UW3DModelLayout.Uw1;

        // The original's rules, and nothing else: UW1 is the default.
        public UWRules CreateOriginalRules()
        {
            // A new default set on each call, so a caller can change it without touching other
            // users. UW2's profile instead overwrites several values on its new set.
            return new UWRules();
        }

        public IUWClassicLayout ClassicLayout => UWClassicLayout.Instance;

        // The music director for UW1.
        public IUWMusicDirector CreateMusicDirector(IUWMusicOutput pIOutput, IUWMusicHost pIHost)
        {
            return new UWMusicDirectorUw1(pIOutput, pIHost);
        }

        /// <summary>
        /// The ?? assignment builds the table only when the field is still null; later reads return
        /// that same instance.
        /// </summary>
        public UWTrapTable TrapKinds => mOTrapKinds ?? (mOTrapKinds = UWTrapRules.CreateTrapTable());

        public UWDoActionTable DoActions => mODoActions ?? (mODoActions = UWTrapRules.CreateDoActionTable());

        // The default conversation function table.
        public UWConversationFunctionTable ConversationFunctions
            => mOConversationFunctions ?? (mOConversationFunctions = UWConversationFunctionTable.CreateDefault());

        /// <summary>
        /// Made once per profile object; the single profile held in UWGameProfiles.Uw1 shares these
        /// with all its callers.
        /// </summary>
        public IUWMagicVariant Magic { get; } = new UWMagicVariantUw1();
        public IUWCombatVariant Combat { get; } = new UWCombatVariantUw1();
        public IUWPlayerVariant Player { get; } = new UWPlayerVariantUw1();
        public IUWCritterVariant Critter { get; } = new UWCritterVariantUw1();
        public IUWObjectVariant Objects { get; } = new UWObjectVariantUw1();
        public IUWTrapVariant Traps { get; } = new UWTrapVariantUw1();
        public IUWMotionVariant Motion { get; } = new UWMotionVariantUw1();
        public IUWInventoryVariant Inventory { get; } = new UWInventoryVariantUw1();
        public IUWConversationVariant Conversation { get; } = new UWConversationVariantUw1();
        public IUWTextVariant Texts { get; } = new UWTextVariantUw1();
        public IUWSoundVariant Sound { get; } = new UWSoundVariantUw1();
    }
}
