using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The first game's music: the introduction, a level theme while exploring, the combat pieces
    /// while a fight goes on, the armed piece while the weapon is out, and the pieces the map,
    /// conversations and set pieces ask for.
    /// </summary>
    public sealed class UWMusicDirectorUw1 : UWMusicDirector
    {
        public const int Introduction = 1;
        public const int FirstLevelTheme = 2;
        public const int LastLevelTheme = 4;
        public const int FirstCombat = 5;
        public const int LastCombat = 7;
        public const int Armed = 10;
        public const int Victory = 11;
        public const int Death = 12;

        /// <summary>The piece the map and conversations ask for.</summary>
        public const int Interruption = 13;

        // Its own generator, so the music never draws from the game's random stream.
        private readonly Random mORandom = new Random();
        private int miLevelTheme;

        public UWMusicDirectorUw1(IUWMusicOutput pIOutput, IUWMusicHost pIHost) : base(pIOutput, pIHost) { }

        public static bool IsLevelTheme(int piTheme) => piTheme >= FirstLevelTheme && piTheme <= LastLevelTheme;

        public static bool IsCombat(int piTheme) => piTheme >= FirstCombat && piTheme <= LastCombat;

        /// <summary>Back to exploring: the level theme playing carries on, else one of the three
        /// is picked afresh.</summary>
        public void PickLevelTheme()
        {
            if (IsLevelTheme(CurrentTheme) && NewTheme == 0 && mIOutput.IsPlaying)
                return;
            miLevelTheme = fPickOther(FirstLevelTheme, LastLevelTheme, miLevelTheme);
            Request(miLevelTheme);
        }

        /// <summary>After the map: the armed piece while combat mode is on, else the level theme
        /// that played before.</summary>
        public void ResumeAfterInterruption(bool pbCombatMode)
        {
            if (pbCombatMode)
            {
                Request(Armed);
                return;
            }
            if (miLevelTheme == 0)
                miLevelTheme = fPickOther(FirstLevelTheme, LastLevelTheme, 0);
            Request(miLevelTheme);
        }

        /// <summary>Drawing the weapon brings the armed piece unless a fight plays; putting it
        /// away returns to the level theme once no fight goes on.</summary>
        public void WeaponDrawn(bool pbDrawn)
        {
            if (pbDrawn)
            {
                if (!IsCombat(CurrentTheme))
                    Request(Armed);
                return;
            }
            if (!fInCombat(mIHost.Frame))
                PickLevelTheme();
        }

        protected override int fFollowUp(UWMusicFrame pOFrame)
        {
            // Outside the world (the title, the menus) a piece plays once.
            if (!pOFrame.HasWorld || pOFrame.OutsideWorld)
                return 0;
            if (pOFrame.MapOpen || pOFrame.ConversationOpen)
                return Interruption;
            if (fInCombat(pOFrame))
                return IsCombat(CurrentTheme) && CurrentTheme < LastCombat ? CurrentTheme + 1 : FirstCombat;
            if (pOFrame.WeaponDrawn)
                return Armed;
            if (miLevelTheme == 0)
                miLevelTheme = fPickOther(FirstLevelTheme, LastLevelTheme, 0);
            return miLevelTheme;
        }

        protected override void fOnReset()
        {
            miLevelTheme = 0;
        }

        /// <summary>A theme from the range other than the one given, where the range has another.</summary>
        private int fPickOther(int piFirst, int piLast, int piNot)
        {
            int liPick = mORandom.Next(piFirst, piLast + 1);
            return liPick == piNot ? (liPick == piLast ? piFirst : liPick + 1) : liPick;
        }
    }
}
