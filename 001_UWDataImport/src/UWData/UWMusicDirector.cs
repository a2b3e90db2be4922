namespace UWDataImport.UWData
{
    /// <summary>
    /// What both games' directors share: an asked theme starts on the next tick, a theme plays
    /// once, and when it has played out the game's director names the one that follows.
    /// </summary>
    public abstract class UWMusicDirector : IUWMusicDirector
    {
        /// <summary>How long after the last blow the fight still counts as going on.</summary>
        public const float CombatSeconds = 10f;

        protected readonly IUWMusicOutput mIOutput;
        protected readonly IUWMusicHost mIHost;

        private int miCurrent;
        private int miNew;
        private bool mbPlaysOut;
        private float mfCombatAt = float.NegativeInfinity;

        protected UWMusicDirector(IUWMusicOutput pIOutput, IUWMusicHost pIHost)
        {
            mIOutput = pIOutput;
            mIHost = pIHost;
        }

        public int CurrentTheme => miCurrent;

        public int NewTheme => miNew;

        /// <summary>Asks for a theme; it starts on the next tick. The theme already playing is
        /// not started again.</summary>
        public void Request(int piTheme)
        {
            piTheme = fResolve(piTheme);
            if (piTheme <= 0)
                return;
            // Asking for what plays cancels an earlier ask, so the piece carries on.
            miNew = piTheme == miCurrent && mIOutput.IsPlaying ? 0 : piTheme;
        }

        public void MarkCombat()
        {
            mfCombatAt = mIHost.Frame.Now;
        }

        public void Reset()
        {
            mIOutput.Stop();
            miCurrent = 0;
            miNew = 0;
            mbPlaysOut = false;
            mfCombatAt = float.NegativeInfinity;
            fOnReset();
        }

        public void Tick()
        {
            UWMusicFrame lOFrame = mIHost.Frame;
            if (!lOFrame.MusicEnabled)
            {
                // Asks made while the music is off are dropped; switched on again, the situation's
                // theme follows.
                if (miCurrent != 0)
                    mIOutput.Stop();
                miCurrent = 0;
                miNew = 0;
                mbPlaysOut = false;
                return;
            }
            if (!mIOutput.IsReady)
                return;

            bool lbPlaying = mIOutput.IsPlaying;
            if (mbPlaysOut && lbPlaying)
                return;
            mbPlaysOut = false;
            if (miNew > 0)
            {
                fStart(miNew);
                return;
            }
            if (lbPlaying)
                return;
            int liNext = fFollowUp(lOFrame);
            if (liNext > 0)
                fStart(liNext);
            else
                miCurrent = 0;
        }

        /// <summary>Whether a blow was marked within <see cref="CombatSeconds"/>.</summary>
        protected bool fInCombat(UWMusicFrame pOFrame)
        {
            return pOFrame.Now - mfCombatAt < CombatSeconds;
        }

        /// <summary>Whether a theme may start now: the music is on and can be played.</summary>
        protected bool fCanStart => mIOutput.IsReady && mIHost.Frame.MusicEnabled;

        /// <summary>Starts the theme at once, from its beginning.</summary>
        protected void fStart(int piTheme)
        {
            mIOutput.Play(piTheme);
            miCurrent = piTheme;
            miNew = 0;
        }

        /// <summary>Starts the theme at once; nothing asked for cuts it before it has played out.</summary>
        protected void fStartToTheEnd(int piTheme)
        {
            fStart(piTheme);
            mbPlaysOut = true;
        }

        /// <summary>Keeps the theme for the next tick, in place of any earlier ask.</summary>
        protected void fAsk(int piTheme)
        {
            miNew = piTheme;
        }

        /// <summary>The theme an ask stands for; the theme itself unless the game says otherwise.</summary>
        protected virtual int fResolve(int piTheme)
        {
            return piTheme;
        }

        /// <summary>The theme after one has played out; 0 for silence.</summary>
        protected abstract int fFollowUp(UWMusicFrame pOFrame);

        protected virtual void fOnReset() { }
    }
}
