using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    // Ultima Underworld II: Labyrinth of Worlds, identified by its UW2.EXE (size and SHA-1).
    public sealed class UWGameProfileUw2 : IUWGameProfile
    {
        public const string ImageFolderName = "UW2";
        public const string ExecutableName = "UW2.EXE";
        public const long ExecutableBytes = 675184;
        public const string ExecutableSha1Hex = "41a23de0fa85c375920ae5d0dbd2ec5f4657c758";
        public const string CacheFolderName = "UW2";
        public const string SaveFolderName = "UNDEROM2";
        public const string GameFolderName = "UW2";

        // The new game's start: level, tile and heading.
        public const int NewGameLevel = 1;
        /// <summary>
        /// The tile column and row of the new game's start; TryReadStartSquare reads only UW1's
        /// start.
        /// </summary>
        public const int NewGameTileX = 19;
        public const int NewGameTileY = 48;
        public const int NewGameHeading = 0;

        // UW2's rule values: the skill-raise chance ranges, the experience per skill point, the
        // casting check per circle, the cast delay base and the meal healing.
        public static readonly int[] SkillRaiseRanges = new[] { 25, 30, 15 };
        private const int SkillPointExperience = 1500;
        private const int CastingPerCircle = 3;
        private const int CastDelayBase = 128;
        /// <summary>
        /// Set as the meal's BlocksPerPoint.
        /// </summary>
        private const int MealHealBlocksPerPoint = 6;

        // The fatigue relief of an interrupted sleep.
        private const int InterruptedFatigueRelief = 24;

        private UWTrapTable mOTrapKinds;
        private UWDoActionTable mODoActions;
        private UWConversationFunctionTable mOConversationFunctions;

        public UWGame Game { get; } = UWGame.Uw2;
        public string Title { get; } = "Ultima Underworld II: Labyrinth of Worlds";
        public string ImageFolder => ImageFolderName;
        public string Executable => ExecutableName;
        public long ExecutableSize => ExecutableBytes;
        public string ExecutableSha1 => ExecutableSha1Hex;
        public string CacheFolder => CacheFolderName;
        public string SaveFolder => SaveFolderName;
        public string GameFolder => GameFolderName;
        public string GogProductId => "1207662473";
        public string EaKey => "Ultima Underworld 2 (EA)";
        public string SteamFolderName => "Ultima Underworld II";

        // GOG editions use either name.
        public IReadOnlyList<string> GogFolderNames { get; } = new[] { "Ultima Underworld 2", "Ultima Underworld II" };
        public int DocumentNumber => 2;
        public string ModId => "uw2";
        public string ModPictureFolder => "UW2";
        public string TextPackFolder => "UW2";

        // UW2 adopts no files from the root folder.
        public bool AdoptsLegacyFiles => false;

        /// <summary>
        /// UW1's profile says true here.
        /// </summary>
        public bool IsPlayable => false;

        public UWArk.LayoutEnum ArchiveLayout => UWArk.LayoutEnum.Uw2;
        public UWLevArkFile LevArk => UWLevArkFile.Uw2;
        public UW3DModelLayout Models => UW3DModelLayout.Uw2;

        // The default rules with UW2's values in place.
        public UWRules CreateOriginalRules()
        {
            // Starts from UW1's defaults and overrides only what follows.
            UWRules oRules = new UWRules();
            oRules.Experience.PerSkillPoint = SkillPointExperience;
            oRules.Vitals.Meal.BlocksPerPoint = MealHealBlocksPerPoint;
            oRules.Sleep.Relief.InterruptedFatigue = InterruptedFatigueRelief;

            // No NPC is protected from being pushed.
            oRules.Story.UnpushableNpcs = new int[0];

            oRules.Magic.CastingCheck.Bonus = 0;
            oRules.Magic.CastingCheck.PerCircle = CastingPerCircle;
            oRules.Magic.CastDelay.Base = CastDelayBase;
            // Cloned, so changing these rules cannot alter SkillRaiseRanges or other rule sets.
            oRules.Experience.SkillRaise.ChanceRange = (int[])SkillRaiseRanges.Clone();
            return oRules;
        }

        public IUWClassicLayout ClassicLayout => UWClassicLayoutUw2.Instance;

        // The music director for UW2.
        public IUWMusicDirector CreateMusicDirector(IUWMusicOutput pIOutput, IUWMusicHost pIHost)
        {
            return new UWMusicDirectorUw2(pIOutput, pIHost);
        }

        public UWTrapTable TrapKinds => mOTrapKinds ?? (mOTrapKinds = UWTrapRulesUw2.CreateTrapTable());

        public UWDoActionTable DoActions => mODoActions ?? (mODoActions = UWTrapRulesUw2.CreateDoActionTable());

        // UW2's conversation function table.
        public UWConversationFunctionTable ConversationFunctions
            => mOConversationFunctions ?? (mOConversationFunctions = UWConversationFunctionTable.CreateUw2());

        public IUWMagicVariant Magic { get; } = new UWMagicVariantUw2();
        public IUWCombatVariant Combat { get; } = new UWCombatVariantUw2();
        public IUWPlayerVariant Player { get; } = new UWPlayerVariantUw2();
        public IUWCritterVariant Critter { get; } = new UWCritterVariantUw2();
        public IUWObjectVariant Objects { get; } = new UWObjectVariantUw2();
        public IUWTrapVariant Traps { get; } = new UWTrapVariantUw2();
        public IUWMotionVariant Motion { get; } = new UWMotionVariantUw2();
        public IUWInventoryVariant Inventory { get; } = new UWInventoryVariantUw2();
        public IUWConversationVariant Conversation { get; } = new UWConversationVariantUw2();
        public IUWTextVariant Texts { get; } = new UWTextVariantUw2();
        public IUWSoundVariant Sound { get; } = new UWSoundVariantUw2();
    }

    // The profiles by game.
    public static class UWGameProfiles
    {
        /// <summary>
        /// Of and ByModId return these very instances, so profiles can be compared by reference.
        /// </summary>
        public static readonly IUWGameProfile Uw1 = new UWGameProfileUw1();
        public static readonly IUWGameProfile Uw2 = new UWGameProfileUw2();
        public static readonly IUWGameProfile[] All = new[] { Uw1, Uw2 };

        // The classic layout of the textures' game, UW1's when the game is unknown.
        public static IUWClassicLayout LayoutOf(UWTextures pOTextures)
        {
            // Null textures or an unknown game fall back to UW1.
            IUWGameProfile oGame = pOTextures != null ? Of(pOTextures.Game) : null;
            return (oGame ?? Uw1).ClassicLayout;
        }

        // The profile of a game; null when the game is unknown.
        public static IUWGameProfile Of(UWGame peGame)
        {
            switch (peGame)
            {
                case UWGame.Uw2: return Uw2;
                case UWGame.Uw1: return Uw1;
                default: return null;
            }
        }

        // The profile by its mod id ("uw1"/"uw2"), ignoring case; null when none matches.
        public static IUWGameProfile ByModId(string psId)
        {
            // A null or unknown id matches no profile and gives null.
            foreach (IUWGameProfile oProfile in All)
            {
                if (string.Equals(oProfile.ModId, psId, StringComparison.OrdinalIgnoreCase)) return oProfile;
            }
            return null;
        }
    }
}
