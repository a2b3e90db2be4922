namespace UWDataImport.UWData
{
    /// <summary>
    /// The second game's music: each world's walking theme, the combat pieces by the player's
    /// health, the armed piece in fight mode, and the pieces set pieces ask for. Conversations and
    /// sleep hold the walking theme against the fight's changes.
    /// </summary>
    public sealed class UWMusicDirectorUw2 : UWMusicDirector
    {
        private bool mbHeld;

        public UWMusicDirectorUw2(IUWMusicOutput pIOutput, IUWMusicHost pIHost) : base(pIOutput, pIHost) { }

        /// <summary>The walking theme of the world the player is in, unless it plays already.</summary>
        public void Walking()
        {
            Request(UWMusicSelectorUw2.WalkingTheme(mIHost.Frame.Level));
        }

        /// <summary>
        /// Holds (or releases) the walking theme against the fight's changes, and asks for a
        /// theme: 0 the world's walking theme, -1 none (what plays carries on).
        /// </summary>
        public void Walking(int piTheme, bool pbHold)
        {
            mbHeld = pbHold;
            if (piTheme == 0)
                Walking();
            else if (piTheme > 0)
                Request(piTheme);
        }

        /// <summary>Starts the theme now, even the one playing, from its beginning.</summary>
        public void RequestNow(int piTheme)
        {
            piTheme = fResolve(piTheme);
            if (fCanStart)
                fStart(piTheme);
            else
                fAsk(piTheme);
        }

        /// <summary>Starts the theme now and lets it play out: asks wait until it has ended.</summary>
        public void Load(int piTheme)
        {
            if (fCanStart)
                fStartToTheEnd(fResolve(piTheme));
        }

        /// <summary>Fight mode on brings the armed piece unless a fight plays; off, the walking
        /// theme once no fight goes on.</summary>
        public void WeaponDrawn(bool pbDrawn)
        {
            if (mbHeld)
                return;
            if (pbDrawn)
            {
                if (!UWMusicSelectorUw2.IsCombat(CurrentTheme))
                    Request(UWMusicSelectorUw2.Armed);
                return;
            }
            if (!fInCombat(mIHost.Frame))
                Walking();
        }

        /// <summary>A blow the player survived starts the combat piece for the health left, unless
        /// one plays; the player's own blows change nothing.</summary>
        public void PlayerDamaged(int piHitPoints, int piMaxHitPoints, bool pbOwnBlow)
        {
            if (pbOwnBlow || piHitPoints <= 0)
                return;
            MarkCombat();
            if (mbHeld || UWMusicSelectorUw2.IsCombat(CurrentTheme))
                return;
            Request(UWMusicSelectorUw2.CombatFor(piHitPoints, piMaxHitPoints));
        }

        /// <summary>Every walking theme asked for stands for the walking theme of where the
        /// player is.</summary>
        protected override int fResolve(int piTheme)
        {
            return UWMusicSelectorUw2.IsWalking(piTheme) ? UWMusicSelectorUw2.WalkingTheme(mIHost.Frame.Level) : piTheme;
        }

        protected override int fFollowUp(UWMusicFrame pOFrame)
        {
            // Before the game screen is up (the menus, the introduction) a piece plays once.
            if (!pOFrame.HasWorld && !pOFrame.GameScreenUp)
                return 0;
            if (pOFrame.OutsideWorld)
                return 0;
            int liWalking = UWMusicSelectorUw2.WalkingTheme(pOFrame.Level);
            if (mbHeld || pOFrame.ConversationOpen || pOFrame.MapOpen)
                return liWalking;
            if (fInCombat(pOFrame))
                return UWMusicSelectorUw2.IsCombat(CurrentTheme) ? CurrentTheme : UWMusicSelectorUw2.FirstCombat;
            if (pOFrame.WeaponDrawn)
                return UWMusicSelectorUw2.Armed;
            return liWalking;
        }

        protected override void fOnReset()
        {
            mbHeld = false;
        }
    }
}
