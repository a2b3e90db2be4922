using System.Collections;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The time at the title screen of the Ultima Underworld games: the splash screens and then the
/// title cutscene, before Start cuts straight to the game and Continue skips the whole
/// sequence.
///
/// Underworld One's title cutscene is cut short after a set time; Underworld Two's plays its full
/// file.
/// </summary>
public sealed class UWSplashSequence
{
    /// <summary>The title cutscene.</summary>
    private const int TitleCutscene = 9;

    /// <summary>The first part of the Underworld Two introduction.</summary>
    private const int IntroductionCutscene = 0;

    /// <summary>The second part of the Underworld Two introduction.</summary>
    private const int IntroductionSecondCutscene = 1;

    /// <summary>
    /// Static, so the once-per-run rule for Underworld Two survives new instances of this sequence.
    /// </summary>
    private static bool msUw2OpeningShown;

    /// <summary>Set when Character Create's Done has already played the opening, so the menu
    /// that follows does not run the sequence a second time. One-shot, consumed by the next
    /// OnStart.</summary>
    private static bool msSkipOpeningOnce;

    public static void SkipOpeningOnce() { msSkipOpeningOnce = true; }

    private readonly UWIntroPlayer mOPlayer;
    private readonly UWCutsceneView mOView;
    private bool mbPlayWhenDataReady;
    private bool mbSplashWhenDataReady;
    private bool mbTitleRunning;
    private float mfTitleEndsAt;

    /// <summary>
    /// True while the splash screens started from OnStart are running; AfterSplashScreens reads
    /// and clears it.
    /// </summary>
    private bool mbOpeningAtStartup;

    private static bool fIsUw2 { get { return UWGameRun.IsSecondGame; } }


    public UWSplashSequence(UWIntroPlayer pOPlayer, UWCutsceneView pOView)
    {
        mOPlayer = pOPlayer;
        mOView = pOView;
    }


    /// <summary>
    /// True while a queued opening or its pictures are due but the level data is not loaded yet.
    /// </summary>
    public bool IsOpeningPending { get { return mbSplashWhenDataReady || mbPlayWhenDataReady; } }


    public void OnStart()
    {
        // Character Create's Done asks for the introduction: it plays once the data is ready.
        if (UWCharacterCreationScreen.TakeIntroRequest())
        {
            // This return comes before every other check, so an introduction request plays even
            // when the opening is switched off.
            mbPlayWhenDataReady = true;
            return;
        }

        // A game continued from a save opens with no title sequence.
        if (UWGameStart.StartedFrom == UWGameStart.KindEnum.Save)
            return;

        // Nor does a freshly made character.
        if (UWGameStart.StartedFrom == UWGameStart.KindEnum.NewCharacter)
            return;

        // The opening was already played for this start; skip it once.
        if (msSkipOpeningOnce)
        {
            // Only reached when no earlier return fires; after a save or new-character start the
            // flag stays set for a later OnStart.
            msSkipOpeningOnce = false;
            return;
        }

        // The player may switch the opening off.
        if (!UWUserSettings.ShowOpeningSequence)
            return;

        mbSplashWhenDataReady = true;
    }


    public void Update()
    {
        // The cutoff acts only while playback is still running; a title that ended by itself is
        // not finished again.
        if (mbTitleRunning && mOPlayer.IsPlaying
            && Time.unscaledTime >= mfTitleEndsAt)
        {
            mbTitleRunning = false;
            mOPlayer.Finish();
        }

        if (mbSplashWhenDataReady && !mOPlayer.IsPlaying && fIsDataReady())
        {
            mbSplashWhenDataReady = false;

            // Underworld Two shows its splash screens only once per run.
            if (fIsUw2)
            {
                // The queued flag is already cleared, so a repeated Underworld Two start drops its
                // splash for good instead of retrying.
                if (msUw2OpeningShown)
                    return;
                msUw2OpeningShown = true;
            }

            // Set before playing so AfterSplashScreens can tell a startup opening from other title
            // plays.
            mbOpeningAtStartup = true;
            mOPlayer.PlaySplashScreens();
        }

        if (mbPlayWhenDataReady && !mOPlayer.IsPlaying && fIsDataReady())
        {
            mbPlayWhenDataReady = false;
            mOPlayer.Play();

            // The loading cover that may have been raised steps away once the introduction plays.
            UWScreenUi.HideLoadingCover();
        }
    }


    public void OnStop()
    {
        mbTitleRunning = false;
    }


    /// <summary>Everything the cutscenes play over is in hand once the screen's level load is done.</summary>
    private bool fIsDataReady()
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        return lOLoader != null && lOLoader.UWDataImporter != null;
    }


    /// <summary>
    /// The opening itself: the two splash screens one after the other, then the title cutscene,
    /// whose end hands over to AfterSplashScreens.
    /// </summary>
    public IEnumerator Run()
    {
        if (!fIsUw2)
        {
            // Underworld One starts its opening music before the splash screens.
            UWAudioService.MusicUw1?.Request(1);
        }


        yield return fShowSplash(UWTexture.TextureTypes.Skytile);
        yield return fShowSplash(UWTexture.TextureTypes.SkyTitle);

        mOPlayer.ReleasePlayback();
        UWScreenUi.HideLoadingCover();

        mOPlayer.PlayCutscene(TitleCutscene, AfterSplashScreens);

        // PlayCutscene may not start playback; then no cutoff is armed. With TitleSeconds 12 at
        // time 3.5 the title ends at 15.5; a negative value cuts it on the next Update.
        if (mOPlayer.IsPlaying && !fIsUw2)
        {
            // Underworld One's title cutscene is cut off after TitleSeconds; Underworld Two
            // plays its full file.
            mbTitleRunning = true;
            mfTitleEndsAt = Time.unscaledTime + Mathf.Max(0f, mOPlayer.TitleSeconds);
        }
    }


    /// <summary>
    /// Runs when the title cutscene ends: plays the introduction when the player asked for it on
    /// start, gives an Underworld Two player without any save the two-part introduction, and
    /// otherwise raises the loading cover again before the main menu's first show in Underworld
    /// One.
    /// </summary>
    public void AfterSplashScreens()
    {
        // Read and cleared first so every path below consumes it exactly once.
        bool lbOpeningAtStartup = mbOpeningAtStartup;
        mbOpeningAtStartup = false;

        // The title has ended, so its cutoff must not act on whatever plays next.
        mbTitleRunning = false;

        if (mOPlayer.PlayOnStart)
        {
            mOPlayer.Play();
            return;
        }

        // An Underworld Two start with no save at all gets the introduction, both parts in turn.
        if (lbOpeningAtStartup && fIsUw2 && !UWMainMenu.AnyUw2Save)
        {
            // The second part runs from the first part's completion callback, so the two never
            // overlap.
            mOPlayer.PlayCutscene(IntroductionCutscene, () => mOPlayer.PlayCutscene(IntroductionSecondCutscene));
            return;
        }

        // Only Underworld One raises the cover again, and only for the startup opening.
        if (lbOpeningAtStartup && UWMainMenu.WillAutoShow && !fIsUw2)
            UWScreenUi.ShowLoadingCover();
    }


    /// <summary>
    /// One splash screen to completion: its picture drawn full screen at full brightness, held
    /// for SplashSeconds, then filled black and followed by a gap of SplashGapSeconds. Either wait
    /// ends early on the skip key or an advance request; a skip during the hold also drops the
    /// gap.
    /// </summary>
    private IEnumerator fShowSplash(UWTexture.TextureTypes peType)
    {
        // One frame before drawing the picture.
        yield return null;

        // A picture that cannot be drawn skips this splash entirely: no hold, no gap, and the
        // loading cover stays up.
        if (!mOView.DrawFullScreenBitmap(peType))
            yield break;

        mOView.SetBrightness(1f);
        mOView.ShowPicture();

        // The picture is up, so the loading cover can go.
        UWScreenUi.HideLoadingCover();

        // Unscaled time keeps the hold running while the game's timescale is zero. A negative
        // SplashSeconds clamps to 0, so the loop never runs and the picture goes straight to
        // black.
        float lfUntil = Time.unscaledTime + Mathf.Max(0f, mOPlayer.SplashSeconds);
        bool lbSkipped = false;
        while (Time.unscaledTime < lfUntil)
        {
            if (UWIntroPlayer.WasSkipPressed() || mOPlayer.AdvanceRequested)
            {
                // Clearing the request makes one advance skip only the current wait.
                mOPlayer.AdvanceRequested = false;
                lbSkipped = true;
                break;
            }
            yield return null;
        }

        mOView.FillBlack();

        if (lbSkipped)
            yield break;

        // The gap before the next splash, escapable the same way.
        lfUntil = Time.unscaledTime + Mathf.Max(0f, mOPlayer.SplashGapSeconds);
        while (Time.unscaledTime < lfUntil)
        {
            if (UWIntroPlayer.WasSkipPressed() || mOPlayer.AdvanceRequested)
            {
                mOPlayer.AdvanceRequested = false;
                // Leaving the gap early still lets the next splash play.
                break;
            }
            yield return null;
        }
    }
}
