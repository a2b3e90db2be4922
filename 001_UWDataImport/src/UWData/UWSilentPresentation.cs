/*
 * Wraps an IUWPresentation so that text messages are dropped, while sounds, effects, screen
 * shakes, flashes, night black, cutscenes and music pass to the wrapped one. Of keeps silent
 * wrappers from stacking. The wrapped presentation may be null, in which case every forwarding
 * call does nothing and PlayCutscene returns false.
 */
namespace UWDataImport.UWData
{
    /// <summary>
    /// An IUWPresentation that shows no messages and passes sounds, effects and music on to
    /// another presentation, where there is one.
    /// </summary>
    public sealed class UWSilentPresentation : IUWPresentation, IUWMessageSink
    {
        private readonly IUWPresentation mOInner;

        /// <summary>
        /// A silent presentation over the given one, or the given one itself where it is silent
        /// already.
        /// </summary>
        public static IUWPresentation Of(IUWPresentation pOInner)
        {
            // A silent one is returned as is. Of(null) still builds a wrapper, whose forwarding
            // calls then all do nothing.
            if (pOInner is UWSilentPresentation)
            {
                return pOInner;
            }

            return new UWSilentPresentation(pOInner);
        }

        private UWSilentPresentation(IUWPresentation pOInner)
        {
            mOInner = pOInner;
        }

        public bool ShowsMessages
        {
            get { return false; }
        }

        public void AddMessage(string psMessage)
        {
        }

        public void AddGeneralMessage(int piIndex)
        {
        }

        /// <summary>
        /// Gives an empty string rather than null, so callers always get a string whatever the
        /// index.
        /// </summary>
        public string GetGeneralMessage(int piIndex)
        {
            return string.Empty;
        }

        /// <summary>
        /// Called through IUWPresentation, the interface's default volume applies rather than this
        /// 0.
        /// </summary>
        public void PlaySoundAtPlayer(int piEffect, int piVolume = 0)
        {
            if (mOInner != null)
            {
                mOInner.PlaySoundAtPlayer(piEffect, piVolume);
            }
        }

        public void ShowEffect(int piEffectObjectId, UWSpot pOAt, float pfSeconds, int piStartFrame = 0)
        {
            if (mOInner != null)
            {
                mOInner.ShowEffect(piEffectObjectId, pOAt, pfSeconds, piStartFrame);
            }
        }

        public void ShakeScreen(int piDuration)
        {
            if (mOInner != null)
            {
                mOInner.ShakeScreen(piDuration);
            }
        }

        public void FlashWindow(int piPaletteColour, float pfSeconds)
        {
            if (mOInner != null)
            {
                mOInner.FlashWindow(piPaletteColour, pfSeconds);
            }
        }

        public void ShowNightBlack(float pfSeconds)
        {
            if (mOInner != null)
            {
                mOInner.ShowNightBlack(pfSeconds);
            }
        }

        /// <summary>
        /// False both when there is nothing to forward to and when the inner presentation returns
        /// false.
        /// </summary>
        public bool PlayCutscene(int piCutscene)
        {
            return mOInner != null && mOInner.PlayCutscene(piCutscene);
        }

        public void ChangeMusicTheme(int piTheme)
        {
            if (mOInner != null)
            {
                mOInner.ChangeMusicTheme(piTheme);
            }
        }
    }
}
