using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The full-screen player on the camera: the opening (splash screens and title, UWSplashSequence)
/// and every cutscene, drawn through one UWCutsceneView. The first game's cutscenes show their
/// frames straight from the animation files, their text as the subtitle line, the close-ups (from
/// 256 on) in the view; the second game's run through UWCutsceneRunnerUw2 on its own screen.
/// Cutscenes play on unscaled time, so they go on while the game is paused.
/// </summary>
public sealed class UWIntroPlayer : MonoBehaviour, UWCutsceneRunnerUw2.IHost
{
    /// <summary>The introduction; the second game follows it with its second part.</summary>
    private const int IntroductionCutscene = 0;
    private const int IntroductionSecondCutscene = 1;

    /// <summary>Cutscenes from this number on are close-ups over the game screen.</summary>
    private const int FirstCloseUp = 256;

    /// <summary>Whether the introduction follows the title at startup.</summary>
    public bool PlayOnStart;

    /// <summary>How long each splash picture is held, and the black gap after it.</summary>
    public float SplashSeconds = 3f;
    public float SplashGapSeconds = 0.5f;

    /// <summary>Where the first game's title cutscene is cut off.</summary>
    public float TitleSeconds = 12f;

    /// <summary>Canvas pixels the subtitle line sits above the bottom of the picture.</summary>
    public float SubtitleBottomOffset = 4f;

    private UWCutsceneView mOView;
    private UWSplashSequence mOSplash;
    private bool mbSplashRunning;

    private int miCutscene = -1;
    private Action mFOnDone;
    private Uw1Playback mOUw1;
    private UWCutsceneRunnerUw2 mORunner;
    private readonly byte[] myComposed = new byte[UWCutsceneScreenUw2.ScreenWidth * UWCutsceneScreenUw2.ScreenHeight];

    /// <summary>A click asks the splash to move on; UWSplashSequence takes it back.</summary>
    public bool AdvanceRequested { get; set; }

    /// <summary>The game's data the pictures and words come from; null before the loader has read it.</summary>
    public DataImport Data
    {
        get
        {
            UWLevelLoader lOLoader = UWScene.LevelLoader;
            return lOLoader != null ? lOLoader.UWDataImporter : null;
        }
    }

    /// <summary>The CUTS folder beside the data folder.</summary>
    public string CutsPath
    {
        get
        {
            DataImport lOData = Data;
            if (lOData == null || lOData.GameData == null) return string.Empty;
            string lsGameFolder = Path.GetDirectoryName(lOData.GameData.DataPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            return Path.Combine(lsGameFolder ?? string.Empty, "CUTS");
        }
    }

    /// <summary>A splash picture or a cutscene is on the screen.</summary>
    public bool IsPlaying => mbSplashRunning || miCutscene >= 0;

    /// <summary>While anything plays, the keys are the player's, not the game's.</summary>
    public bool HoldsKeys => IsPlaying;

    /// <summary>The opening is queued until the data is read.</summary>
    public bool IsOpeningPending => mOSplash != null && mOSplash.IsOpeningPending;

    /// <summary>Escape, space or enter: the keys that leave a picture or a cutscene.</summary>
    public static bool WasSkipPressed()
    {
        Keyboard lOKeys = Keyboard.current;
        return lOKeys != null && (lOKeys.escapeKey.wasPressedThisFrame || lOKeys.spaceKey.wasPressedThisFrame || lOKeys.enterKey.wasPressedThisFrame);
    }

    private void Awake()
    {
        mOView = new UWCutsceneView(this);
        mOSplash = new UWSplashSequence(this, mOView);
    }

    private void Start()
    {
        mOSplash.OnStart();
    }

    private void OnDisable()
    {
        mOSplash.OnStop();
    }

    private void Update()
    {
        mOSplash.Update();
        if (mbSplashRunning && UWPointer.AnyPressed) AdvanceRequested = true;

        if (mOUw1 != null && !mOUw1.Tick(Time.unscaledDeltaTime)) fEnd();
        if (mORunner != null) fTickUw2();
        mOView.HideSubtitleWhenDue();
    }

    private void LateUpdate()
    {
        mOView.LateUpdate();
    }

    // ---- the opening ----

    /// <summary>The splash pictures, then the title; IsPlaying holds until ReleasePlayback.</summary>
    public void PlaySplashScreens()
    {
        mbSplashRunning = true;
        AdvanceRequested = false;
        StartCoroutine(mOSplash.Run());
    }

    /// <summary>The splash pictures are done: the title cutscene may take the screen.</summary>
    public void ReleasePlayback()
    {
        mbSplashRunning = false;
        AdvanceRequested = false;
        mOView.HidePicture();
    }

    /// <summary>The introduction; in the second game both its parts in turn.</summary>
    public void Play()
    {
        if (UWGameRun.IsSecondGame)
        {
            PlayCutscene(IntroductionCutscene, () => PlayCutscene(IntroductionSecondCutscene));
        }
        else
        {
            PlayCutscene(IntroductionCutscene);
        }
    }

    // ---- cutscenes ----

    /// <summary>
    /// Plays a cutscene; pFOnDone runs when it has ended, by itself, by Escape or by Finish. One
    /// already playing gives way without its own ending. Without the data or the cutscene's
    /// control file nothing plays, and what was to follow it follows at once.
    /// </summary>
    public void PlayCutscene(int piCutscene, Action pFOnDone = null)
    {
        fStop();
        DataImport lOData = Data;
        string lsScript = Path.Combine(CutsPath, UWCutscene.FileName(piCutscene, 0));
        if (lOData == null || !File.Exists(lsScript))
        {
            Debug.LogWarning("UWIntroPlayer: cutscene " + piCutscene + " has no " + lsScript + ".");
            pFOnDone?.Invoke();
            return;
        }
        UWCutsceneScript lOScript = new UWCutsceneScript(File.ReadAllBytes(lsScript));
        mOView.EnsureCanvas();
        miCutscene = piCutscene;
        mFOnDone = pFOnDone;

        if (UWGameRun.IsSecondGame)
        {
            // No voice files are read, so every line shows as its subtitle.
            UWCutsceneSubtitlesEnum leSubtitles = (UWCutsceneSubtitlesEnum)UWUserSettingsTable.CutsceneSubtitles.Read(UWUserSettings.Data);
            bool lbWithSpeech = UWCutsceneSubtitles.WithSpeech(leSubtitles, piCutscene, lOData.GameData.GameText);
            mORunner = new UWCutsceneRunnerUw2(piCutscene, lOScript, lOData.Strings, this, fSixBitPalette(0), false, lbWithSpeech);
            if (mORunner.IsWindowed)
            {
                mOView.PlaceWindow(mORunner.WindowX, mORunner.WindowTop, mORunner.WindowWidth, mORunner.WindowHeight);
            }
            else
            {
                mOView.PlacePicture(false);
            }
            if (!mORunner.Start())
            {
                fEnd();
                return;
            }
            fShowUw2();
        }
        else
        {
            mOView.PlacePicture(piCutscene >= FirstCloseUp);
            mOUw1 = new Uw1Playback(this, piCutscene, lOScript);
            if (!mOUw1.Tick(0f)) fEnd();
        }
    }

    /// <summary>Ends the cutscene now, as if it had run out.</summary>
    public void Finish()
    {
        if (miCutscene >= 0) fEnd();
    }

    /// <summary>Takes the cutscene off the screen and runs its ending.</summary>
    private void fEnd()
    {
        Action lFOnDone = mFOnDone;
        fStop();
        lFOnDone?.Invoke();
    }

    private void fStop()
    {
        mOUw1 = null;
        mORunner = null;
        mFOnDone = null;
        if (miCutscene < 0) return;
        miCutscene = -1;
        mOView.SetBrightness(1f);
        mOView.ShowSubtitle(null, default(Color32));
        mOView.HidePicture();
        mOView.PlacePicture(false);
    }

    // ---- the second game's cutscenes ----

    private void fTickUw2()
    {
        Keyboard lOKeys = Keyboard.current;
        if (lOKeys != null && lOKeys.escapeKey.wasPressedThisFrame) mORunner.RequestEscape();
        else if (WasSkipPressed() || UWPointer.AnyPressed) mORunner.RequestInput();

        if (!mORunner.Tick(Time.unscaledDeltaTime))
        {
            fEnd();
            return;
        }
        fShowUw2();
    }

    /// <summary>The runner's screen, its text overlay in the colours the text was drawn with.</summary>
    private void fShowUw2()
    {
        UWCutsceneScreenUw2 lOScreen = mORunner.Screen;
        lOScreen.Compose(myComposed);
        mOView.ShowIndexed(myComposed, lOScreen.Shown, lOScreen.Overlay, lOScreen.Unfaded);
    }

    UWCutscene UWCutsceneRunnerUw2.IHost.OpenAnimation(string psFileName)
    {
        DataImport lOData = Data;
        try
        {
            return lOData != null ? lOData.GameData.GetCutscene(psFileName) : null;
        }
        catch (InvalidDataException oEx)
        {
            Debug.LogWarning("UWIntroPlayer: " + psFileName + " not readable - " + oEx.Message);
            return null;
        }
    }

    /// <summary>A back screen is one of the 320 by 200 pictures of BYT.ARK.</summary>
    byte[] UWCutsceneRunnerUw2.IHost.LoadBack(int piNumber)
    {
        DataImport lOData = Data;
        if (lOData == null) return null;
        string lsArk = Path.Combine(lOData.GameData.DataPath, UWScreensUw2.ArchiveName);
        if (!File.Exists(lsArk)) return null;
        return UWArk.Read(lsArk, UWArk.LayoutEnum.Uw2).ReadBlock(piNumber);
    }

    byte[] UWCutsceneRunnerUw2.IHost.LoadQuickPalette(int piNumber)
    {
        return fSixBitPalette(piNumber);
    }

    /// <summary>One of the game's palettes as the 6-bit values the runner works in; null when there is none.</summary>
    private byte[] fSixBitPalette(int piPalette)
    {
        DataImport lOData = Data;
        if (lOData == null || lOData.Palettes == null || piPalette < 0 || piPalette >= lOData.Palettes.Count) return null;
        UWPalette lOPalette = lOData.Palettes.GetPalette(piPalette);
        byte[] lyPalette = new byte[UWCutsceneScreenUw2.PaletteBytes];
        for (int liColour = 0; liColour < UWPalette.Size; liColour++)
        {
            byte[] lyRgb = lOPalette.GetRGB(liColour);
            for (int liGun = 0; liGun < 3; liGun++) lyPalette[liColour * 3 + liGun] = (byte)(lyRgb[liGun] >> 2);
        }
        return lyPalette;
    }

    // No voice file is read: a line never starts speech and shows as its subtitle.
    bool UWCutsceneRunnerUw2.IHost.StartSpeech(int piVoice) { return false; }
    bool UWCutsceneRunnerUw2.IHost.IsSpeechPlaying => false;
    void UWCutsceneRunnerUw2.IHost.StopSpeech() { }

    void UWCutsceneRunnerUw2.IHost.Music(int piTheme)
    {
        UWAudioService.MusicUw2?.Request(piTheme);
    }

    void UWCutsceneRunnerUw2.IHost.DrawText(UWCutsceneScreenUw2 pOScreen, string psText, int piColour)
    {
        DataImport lOData = Data;
        if (lOData == null) return;
        UWCutsceneTextUw2.Draw(pOScreen, lOData.Fonts.Get(UWFonts.FontType.font_bonbsmall), psText, piColour);
    }

    // ---- the first game's cutscenes ----

    /// <summary>
    /// A first-game cutscene: the control file's entries run in order as their frames come up,
    /// each file's frames at its own rate, text shown as the subtitle line until the next. Escape
    /// ends it (unless the script forbids), other input ends a pause.
    /// </summary>
    private sealed class Uw1Playback
    {
        private const int BeforeFileFrame = UWCutsceneRunnerUw2.BeforeFileFrame;
        private const int AfterFileFrame = UWCutsceneRunnerUw2.AfterFileFrame;

        /// <summary>A fade count is this many half seconds.</summary>
        private const float FadeSecondsPerCount = 0.5f;

        private readonly UWIntroPlayer mOOwner;
        private readonly int miCutscene;
        private readonly UWCutsceneScript mOScript;
        private readonly IEnumerator<bool> mOSteps;
        private int miCode;
        private float mfSeconds;
        private bool mbCutscene = true;
        private bool mbFile;
        private bool mbEscapeAllowed = true;
        private int miNameFile;
        private int miNameExt;
        private int miNextExt = 1;
        private int miPauseFrame = -1;
        private float mfPauseSeconds;
        private int miRepeats;
        private int miRepeatFrame;

        public Uw1Playback(UWIntroPlayer pOOwner, int piCutscene, UWCutsceneScript pOScript)
        {
            mOOwner = pOOwner;
            miCutscene = piCutscene;
            mOScript = pOScript;
            mOSteps = fPlay();
        }

        /// <summary>False once the cutscene has ended.</summary>
        public bool Tick(float pfDeltaSeconds)
        {
            mfSeconds += pfDeltaSeconds;
            Keyboard lOKeys = Keyboard.current;
            if (mbEscapeAllowed && lOKeys != null && lOKeys.escapeKey.wasPressedThisFrame) return false;
            return mOSteps.MoveNext();
        }

        private static bool fInput()
        {
            return WasSkipPressed() || UWPointer.AnyPressed;
        }

        private IEnumerator<bool> fPlay()
        {
            UWCutsceneView lOView = mOOwner.mOView;
            while (mbCutscene)
            {
                miNameFile = miCutscene;
                miNameExt = miNextExt++;
                foreach (bool lbStep in fRun(BeforeFileFrame)) yield return lbStep;
                if (!mbCutscene) yield break;

                UWCutscene lOFile = lOView.OpenAnimation(UWCutscene.FileName(miNameFile, miNameExt));
                // A missing file ends the cutscene.
                if (lOFile == null) yield break;
                lOView.ShowPicture();
                mbFile = true;
                miPauseFrame = -1;
                foreach (bool lbStep in fRun(0)) yield return lbStep;

                float lfFrameSeconds = 1f / Math.Max(1, lOFile.FrameRate);
                int liFrames = lOFile.FrameCount;
                for (int liFrame = 0; liFrame < liFrames && mbFile && mbCutscene; liFrame++)
                {
                    float lfShownAt = mfSeconds;
                    lOView.ShowFrame(liFrame);
                    // Entries for frame n run once n frames have been shown; repeats run none.
                    if (miRepeats == 0)
                    {
                        foreach (bool lbStep in fRun(liFrame + 1)) yield return lbStep;
                    }
                    while (mfSeconds - lfShownAt < lfFrameSeconds) yield return true;

                    if (miPauseFrame == liFrame + 1)
                    {
                        float lfUntil = mfSeconds + mfPauseSeconds;
                        miPauseFrame = -1;
                        do { yield return true; } while (mfSeconds < lfUntil && !fInput());
                    }

                    if (miRepeats > 0 && miRepeatFrame == liFrame + 1)
                    {
                        miRepeats--;
                        liFrame = -1;
                    }
                }

                foreach (bool lbStep in fRun(AfterFileFrame)) yield return lbStep;
            }
        }

        /// <summary>The entries of one frame, strictly in file order.</summary>
        private IEnumerable<bool> fRun(int piFrame)
        {
            while (miCode < mOScript.Entries.Count && mOScript.Entries[miCode].Frame == piFrame)
            {
                UWCutsceneScript.Entry lOEntry = mOScript.Entries[miCode++];
                foreach (bool lbStep in fExecute(lOEntry)) yield return lbStep;
            }
        }

        private IEnumerable<bool> fExecute(UWCutsceneScript.Entry pOEntry)
        {
            int[] laArgs = pOEntry.Arguments;
            UWCutsceneView lOView = mOOwner.mOView;
            switch (pOEntry.Command)
            {
                case UWCutsceneScript.Command.ShowText:
                case UWCutsceneScript.Command.TextAndPlay:
                    fShowText(laArgs[0], laArgs[1]);
                    break;

                case UWCutsceneScript.Command.SetFlag:
                    lOView.ShowSubtitle(null, default(Color32));
                    break;

                case UWCutsceneScript.Command.Pause:
                    fPauseAt(pOEntry.Frame, laArgs[0]);
                    break;

                case UWCutsceneScript.Command.ToFrame:
                    // Held on the frame before the target for the given seconds.
                    fPauseAt(laArgs[0] - 1, laArgs[1]);
                    break;

                case UWCutsceneScript.Command.Unknown0E:
                    fPauseAt(pOEntry.Frame, laArgs[0]);
                    break;

                case UWCutsceneScript.Command.SetStaticFrame:
                    mbFile = false;
                    break;

                case UWCutsceneScript.Command.EndCutscene:
                    mbFile = mbCutscene = false;
                    break;

                case UWCutsceneScript.Command.RepeatSegment:
                    miRepeats = laArgs[0];
                    miRepeatFrame = pOEntry.Frame;
                    break;

                case UWCutsceneScript.Command.OpenFile:
                    miNameFile = laArgs[0];
                    miNameExt = laArgs[1];
                    miNextExt = laArgs[1];
                    break;

                case UWCutsceneScript.Command.FadeOut:
                    foreach (bool lbStep in fFade(1f, 0f, laArgs[0])) yield return lbStep;
                    break;

                case UWCutsceneScript.Command.FadeIn:
                    foreach (bool lbStep in fFade(0f, 1f, laArgs[0])) yield return lbStep;
                    break;

                case UWCutsceneScript.Command.Unknown0C:
                    mbEscapeAllowed = laArgs[0] != 0;
                    break;

                // The palette, screen and music commands are the second game's.
            }
        }

        private void fPauseAt(int piFrame, int piSeconds)
        {
            miPauseFrame = piFrame;
            mfPauseSeconds = piSeconds;
        }

        /// <summary>The line from the cutscene's block, shown until the next one.</summary>
        private void fShowText(int piColour, int piString)
        {
            string lsText = UWText.Block(mOOwner.Data, UWCutsceneRunner.GetSpeechBlock(miCutscene), piString + 1);
            mOOwner.mOView.ShowLine(lsText, piColour & 0xff, float.PositiveInfinity);
        }

        private IEnumerable<bool> fFade(float pfFrom, float pfTo, int piCount)
        {
            float lfSeconds = piCount * FadeSecondsPerCount;
            float lfStart = mfSeconds;
            while (lfSeconds > 0f && mfSeconds - lfStart < lfSeconds)
            {
                mOOwner.mOView.SetBrightness(Mathf.Lerp(pfFrom, pfTo, (mfSeconds - lfStart) / lfSeconds));
                yield return true;
            }
            mOOwner.mOView.SetBrightness(pfTo);
        }
    }
}
