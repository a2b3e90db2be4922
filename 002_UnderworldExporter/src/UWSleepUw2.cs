using System;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>Sleeping in the second game: the night on screen (a black fade over the view, with input
/// held while it runs), window flashes in palette colours, the night's dream cutscene, and the trip
/// into and back out of the Void.</summary>
public sealed class UWSleepUw2 : MonoBehaviour
{
    public static UWSleepUw2 Current
    {
        get; private set;
    }

    /// <summary>The bed's object id.</summary>
    public const int BedObjectId = 359;

    /// <summary>The night's hold on input.</summary>
    private const string NightHold = "sleep";

    /// <summary>The length of the fade on each side of the night.</summary>
    public const float FadeSeconds = 0.3f;

    /// <summary>The longest frame step the night is advanced by.</summary>
    private const float MaxBlackStep = 1f/30f;

    /// <summary>Whether the fully black frame at the halfway point has been shown.</summary>
    private bool mbFullBlackShown;

    /// <summary>The time left of the whole fade. Zero is day.</summary>
    private float mfBlackLeft;

    /// <summary>The whole fade's length, to work out the alpha.</summary>
    private float mfBlackTotal;

    /// <summary>What runs once the night is fully black.</summary>
    private Action mOAtBlack;

    /// <summary>The cover over the view, hidden between uses.</summary>
    private GameObject mOBlack;

    private RawImage mOBlackImage;

    private GameObject mOFlash;

    private RawImage mOFlashImage;

    private float mfFlashLeft;

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        // Ending the night here also releases the input hold, so input is not left held if this is
        // destroyed mid-fade.
        fEndBlack();
        // Cleared only if still this instance, so a newer behaviour that has already woken keeps
        // its place.
        if (Current == this) { Current = null; }
    }

    public bool IsNight
    {
        get { return mfBlackLeft > 0f; }
    }

    /// <summary>Whether a blink's swap is still waiting to run.</summary>
    public bool IsBlinking
    {
        get { return mOAtBlack != null; }
    }

    /// <summary>A blink: the whole fade runs, with the given action called when the view is black.</summary>
    public bool Blink(Action pOAtBlack)
    {
        // Refused while any fade runs, so a pending swap is never overwritten and a running fade
        // never restarts.
        if (pOAtBlack == null || IsNight)
        {
            return false;
        }
        mOAtBlack = pOAtBlack;
        // Zero extra seconds gives a 0.6 s fade: 0.3 s darkening and 0.3 s lightening, with the
        // action at the midpoint.
        fShowBlack(0f);
        return true;
    }

    /// <summary>Sleeps on the ground, in the Bedroll if one is carried.</summary>
    public void Camp(UWInventoryModel pOInventory)
    {
        // 289 matches the first game's Bedroll id. A null inventory means sleeping on the bare
        // ground.
        fSleep(false, pOInventory != null && pOInventory.FindCarried(delegate(UWObject pOItem) { return pOItem.ID == 289; }) != null, false);
    }

    public void OnTheGround()
    {
        fSleep(false, false, false);
    }

    public void InBedroll()
    {
        fSleep(false, true, false);
    }

    public void InBed()
    {
        // A bed also counts as a bedroll for the sleep rules.
        fSleep(false, true, true);
    }

    public void PassOut()
    {
        fSleep(true, false, false);
    }

    /// <summary>A night: wakes from the Void where the rules say so, otherwise runs the sleep rules,
    /// crashes the keep where it falls during the sleep, updates music, record and schedules, and
    /// follows a rested sleep with the Void or a dream.</summary>
    private void fSleep(bool pbPassedOut, bool pbBedroll, bool pbBed)
    {
        UWVitalsUw2 oVitals = UWVitalsUw2.Current;
        UWWorld woWorld = UWWorld.Of(UWScene.LevelLoader);
        // No second night starts while one is still on screen.
        if (oVitals == null || oVitals.Vitals == null || woWorld == null || IsNight)
        {
            return;
        }
        UWPlayerFile scFile = UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null;
        int siLevel = UWWorldLevels.NumberOr(woWorld, 1);
        // Passing out never wakes the sleeper from the Void. Waking skips the sleep rules and the
        // vitals write entirely.
        if (!pbPassedOut && scFile != null && UWVoidRulesUw2.SleepWakes(scFile, siLevel))
        {
            WakeFromVoid();
            return;
        }
        bool sbVoidKeep = UWVoidRulesUw2.KeepCrashesInSleep(scFile);
        NightPresentation oPresentation = new NightPresentation(this, woWorld.Presentation, woWorld.Data)
          { SkipsRestedLine = sbVoidKeep || !pbPassedOut && scFile != null && UWVoidRulesUw2.DreamIsVoid(scFile) };
        IUWWorld oWorld = UWScopedWorld.With(woWorld, oPresentation);
        bool sbRested = UWSleepRules.Sleep(oVitals.Vitals, siLevel, oWorld, pbPassedOut, pbBedroll, pbBed);
        // The crash applies to a rested sleep or to any pass-out, after the schedules have run.
        if (sbVoidKeep && (sbRested || pbPassedOut))
        {
            UWLevelHacksUw2.KeepCrashed(scFile);
            UWScheduleHostUw2.RunAll(null);
            Debug.Log("[Session] Asleep while Killorn Keep falls: it crashes.");
            woWorld.Damage(UWDamageTarget.ThePlayer, UWBlow.ToPlayer(UWDamageRequest.Plain(255, 0)));
        }
        if (sbRested || pbPassedOut)
        {
            UWAudioService.MusicUw2?.Walking(0, true);
            UWAudioService.MusicUw2?.Walking(-1, false);
        }
        // Vitals reach the record even when the sleep was refused.
        oVitals.WriteToRecord();
        if (UWGameSession.Current != null && UWGameSession.Current.PlayerFileUw2 != null)
        {
            UWPlayerRecordUw2.SetDayClockFromClock(UWGameSession.Current.PlayerFileUw2);
            UWScheduleHostUw2.RunAll(null);
        }
        // Checked after the crash damage, so a fatal crash shows no black.
        if (pbPassedOut && oVitals.Vitals.CurrentHP > 0)
        {
            fShowBlack(0f);
        }
        // The Void or a dream comes only after a rested, deliberate, survived sleep with a player
        // file.
        if (sbRested && !pbPassedOut && scFile != null && oVitals.Vitals.CurrentHP > 0)
        {
            if (UWVoidRulesUw2.DreamIsVoid(scFile))
            {
                fGoVoid(woWorld, scFile, siLevel);
            }
            else
            {
                fDream(scFile);
            }
        }
    }

    /// <summary>Picks the night's dream, marks it shown and plays its cutscene.</summary>
    private static void fDream(UWPlayerFile pOFile)
    {
        int siDream = UWStoryRulesUw2.PickDream(pOFile, UWSleepRules.LastComfort, UWRandom.Next);
        UWIntroPlayer oIntroPlayer = UWScene.IntroPlayer;
        // A negative pick means no dream tonight, and it is then not marked shown.
        if (siDream < 0 || oIntroPlayer == null)
        {
            return;
        }
        // The cutscene number is 24 plus the dream, e.g. dream 3 plays cutscene 27.
        Debug.Log("[Session] The night's dream " + siDream + " (cutscene " + (24 + siDream) + ").");
        UWStoryRulesUw2.MarkDreamShown(pOFile, siDream);
        // Any night cover and its input hold are removed before the cutscene plays.
        if (Current != null)
        {
            Current.fEndBlack();
        }
        oIntroPlayer.PlayCutscene(24 + siDream);
    }

    /// <summary>The night that leads into the Void: shows its line, records where the sleeper lay
    /// and moves them to a place in the Void.</summary>
    private static void fGoVoid(UWWorld pOWorld, UWPlayerFile pOFile, int piLevel)
    {
        UWLevelLoader oLevelLoader = UWScene.LevelLoader;
        UWSpot oSpot = pOWorld.Player.FeetSpot;
        // Off the map nothing happens: no line, no record and no move.
        if (oLevelLoader == null || !oSpot.IsOnMap)
        {
            return;
        }
        UWGameScreenUw2.Say(UWText.Block(oLevelLoader.UWDataImporter, 1, 25, string.Empty));
        int siX;
        int siY;
        // The heading byte comes from the view yaw and is stored with the level and tile for the
        // wake.
        UWVoidRulesUw2.GoVoid(pOFile, piLevel, oSpot.Tile.X, oSpot.Tile.Y, UWHeadings.DegreesToHeadingByte(pOWorld.Player.ViewYawDegrees),
                              UWRandom.Next(0x8000), UWRandom.Next(0x8000), UWRandom.Next(0x8000), UWRandom.Next(0x8000), out siX, out siY);
        Debug.Log("[Session] The dream plant's night: into the Ethereal Void at " + siX + "/" + siY + ".");
        oLevelLoader.Uw2Teleport(new UWTeleportUw2.Target { Level = 69, TileX = siX, TileY = siY }, false);
    }

    /// <summary>Waking from the Void: the level, place and heading recorded when the dream began
    /// come back, the music is requested and the waking line shown.</summary>
    public static void WakeFromVoid()
    {
        UWLevelLoader oLevelLoader = UWScene.LevelLoader;
        UWPlayerFile scFile = UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null;
        if (oLevelLoader == null || scFile == null)
        {
            return;
        }
        // All four values are read before Wake runs on the file.
        int siLevel = UWVoidRulesUw2.DreamLevel(scFile);
        int siX = UWVoidRulesUw2.DreamX(scFile);
        int siY = UWVoidRulesUw2.DreamY(scFile);
        int siHeadingByte = UWVoidRulesUw2.DreamHeadingByte(scFile);
        UWVoidRulesUw2.Wake(scFile);
        if (UWWorldViewUw2.Current != null)
        {
            // The cursor item is dropped before the teleport.
            UWWorldViewUw2.Current.DropCursorItem();
        }
        Debug.Log("[Session] Awake from the Void: back to level " + siLevel + ", " + siX + "/" + siY + ".");
        oLevelLoader.Uw2Teleport(new UWTeleportUw2.Target {
            Level = siLevel, TileX = siX, TileY = siY, HasHeading = true, Heading = siHeadingByte * 256 }, false);
        UWAudioService.MusicUw2?.Request(10);
        UWGameScreenUw2.Say(UWText.Block(oLevelLoader.UWDataImporter, 1, 26, string.Empty));
    }

    private void Update()
    {
        if (mfFlashLeft > 0f)
        {
            // Unscaled time keeps flashes and nights running when the time scale is zero.
            mfFlashLeft -= Time.unscaledDeltaTime;
            if (mfFlashLeft <= 0f && mOFlash != null)
            {
                mOFlash.SetActive(false);
            }
        }
        if (mfBlackLeft <= 0f)
        {
            return;
        }
        // Each step is capped at 1/30 s, so a long frame cannot skip the fade. A 0.6 s night lasts
        // at least 18 frames.
        mfBlackLeft -= Mathf.Min(Time.unscaledDeltaTime, MaxBlackStep);
        // Only a blink stops at the midpoint. A plain night fades straight through.
        if (mOAtBlack != null && mfBlackLeft <= mfBlackTotal * 0.5f)
        {
            if (!mbFullBlackShown)
            {
                mbFullBlackShown = true;
                // The first frame past halfway is held at full black. The swap runs on a later
                // frame, after black has been drawn.
                mfBlackLeft = mfBlackTotal * 0.5f;
                mOBlackImage.color = Color.black;
                return;
            }
            Action oAtBlack = mOAtBlack;
            // Cleared before the call, so the action runs only once even if it throws.
            mOAtBlack = null;
            mbFullBlackShown = false;
            oAtBlack();
        }
        if (mfBlackLeft <= 0f)
        {
            fEndBlack();
            return;
        }
        fSetBlackAlpha();
    }

    private void fSetBlackAlpha()
    {
        // The alpha rises and falls linearly, e.g. total 0.6 s with 0.45 s left gives min(0.45,
        // 0.15) / 0.3 = 0.5.
        mOBlackImage.color = new Color(0f, 0f, 0f,
          Mathf.Clamp01(Mathf.Min(mfBlackLeft, mfBlackTotal - mfBlackLeft) / FadeSeconds));
    }

    private void fEndBlack()
    {
        mfBlackLeft = 0f;
        mOAtBlack = null;
        mbFullBlackShown = false;
        if (mOBlack != null)
        {
            mOBlack.SetActive(false);
        }
        if (UWControlScheme.Shared != null)
        {
            UWControlScheme.Shared.ReleaseInput(NightHold);
        }
    }

    private void fShowBlack(float pfSeconds)
    {
        Camera oCamera = UWGameScreenUw2.Current != null ? UWGameScreenUw2.Current.ViewCamera : null;
        // Without a view camera the cover spans the whole screen.
        Rect rcView = oCamera != null ? oCamera.pixelRect : new Rect(0f, 0f, Screen.width, Screen.height);
        if (mOBlack == null)
        {
            fBuildBlack();
        }
        // This relies on fBuildBlack adding the image as the cover's only child.
        RectTransform rtInner = (RectTransform)mOBlack.transform.GetChild(0);
        // With bottom-left anchor and pivot, position and size map onto the camera's pixel rect.
        rtInner.anchorMin = Vector2.zero;
        rtInner.anchorMax = Vector2.zero;
        rtInner.pivot = Vector2.zero;
        rtInner.anchoredPosition = rcView.position;
        rtInner.sizeDelta = rcView.size;
        mOBlack.SetActive(true);
        // The fades add 0.6 s, e.g. 1 s asked for gives 1.6 s, fully black from 0.3 s to 1.3 s.
        mfBlackTotal = pfSeconds + 0.6f;
        mfBlackLeft = mfBlackTotal;
        fSetBlackAlpha();
        if (UWControlScheme.Shared != null)
        {
            UWControlScheme.Shared.HoldInput(NightHold);
        }
    }

    /// <summary>Flashes the whole view a palette colour for the given time.</summary>
    public void ShowFlash(DataImport pOData, int piPaletteIndex, float pfSeconds)
    {
        // A non-positive time or no palettes shows no flash.
        if (pfSeconds <= 0f || pOData == null || pOData.Palettes == null)
        {
            return;
        }
        Camera oCamera = UWGameScreenUw2.Current != null ? UWGameScreenUw2.Current.ViewCamera : null;
        Rect rcView = oCamera != null ? oCamera.pixelRect : new Rect(0f, 0f, Screen.width, Screen.height);
        if (mOFlash == null)
        {
            mOFlash = new GameObject("Flash", typeof(Canvas));
            Canvas oCanvas = mOFlash.GetComponent<Canvas>();
            oCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            oCanvas.sortingOrder = 290;
            mOFlash.transform.SetParent(transform, false);
            GameObject oInner = new GameObject("Colour", typeof(RawImage));
            oInner.transform.SetParent(mOFlash.transform, false);
            mOFlashImage = oInner.GetComponent<RawImage>();
            // The overlay takes no raycasts, so UI clicks pass through it.
            mOFlashImage.raycastTarget = false;
        }
        RectTransform rt = (RectTransform)mOFlashImage.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.zero;
        rt.pivot = Vector2.zero;
        rt.anchoredPosition = rcView.position;
        rt.sizeDelta = rcView.size;
        UWColor32 scColor = pOData.Palettes.GetPalette(0).GetUWColor(piPaletteIndex);
        // The palette colour is shown fully opaque.
        mOFlashImage.color = new Color32(scColor.R, scColor.G, scColor.B, 255);
        mOFlash.SetActive(true);
        // A new flash replaces the remaining time rather than adding to it.
        mfFlashLeft = pfSeconds;
    }

    private void fBuildBlack()
    {
        mOBlack = new GameObject("Night", typeof(Canvas));
        Canvas oCanvas = mOBlack.GetComponent<Canvas>();
        oCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        oCanvas.sortingOrder = UWUiSorting.NightUw2;
        mOBlack.transform.SetParent(transform, false);
        GameObject oInner = new GameObject("Black", typeof(RawImage));
        oInner.transform.SetParent(mOBlack.transform, false);
        mOBlackImage = oInner.GetComponent<RawImage>();
        mOBlackImage.raycastTarget = false;
    }

    /// <summary>A presentation for the world's use that shows messages on the game screen and puts
    /// flashes and the night's black on screen through this behaviour.</summary>
    public IUWPresentation ScrollPresentation(UWWorld pOWorld)
    {
        return new NightPresentation(this, pOWorld.Presentation, pOWorld.Data);
    }

    /// <summary>The night's presentation where this behaviour exists, otherwise the world's own.</summary>
    public static IUWPresentation ScrollOf(UWWorld pOWorld)
    {
        return Current != null ? Current.ScrollPresentation(pOWorld) : pOWorld.Presentation;
    }

    /// <summary>The night's presentation: forwards to the inner one, and can drop the rested line.</summary>
    private sealed class NightPresentation : IUWPresentation, IUWMessageSink
    {
        private readonly UWSleepUw2 mOOwner;

        private readonly IUWPresentation mOInner;

        private readonly DataImport mOData;

        public bool SkipsRestedLine;

        public NightPresentation(UWSleepUw2 pOOwner, IUWPresentation pOInner, DataImport pOData)
        {
            mOOwner = pOOwner;
            mOInner = pOInner;
            mOData = pOData;
        }

        public bool ShowsMessages
        {
            // Messages always go to the game screen, whatever the inner presentation does.
            get { return true; }
        }

        public void AddMessage(string psMessage)
        {
            UWGameScreenUw2.Say(psMessage);
        }

        public void AddGeneralMessage(int piIndex)
        {
            if (SkipsRestedLine && UWSleepRules.IsRestedLine(piIndex))
            {
                return;
            }
            UWGameScreenUw2.Say(UWText.General(mOData, piIndex, ""));
        }

        public string GetGeneralMessage(int piIndex)
        {
            return UWText.General(mOData, piIndex, "");
        }

        public void PlaySoundAtPlayer(int piEffect, int piVolume = 0)
        {
            mOInner.PlaySoundAtPlayer(piEffect, piVolume);
        }

        public void ShowEffect(int piEffectObjectId, UWSpot pOAt, float pfSeconds, int piStartFrame = 0)
        {
            mOInner.ShowEffect(piEffectObjectId, pOAt, pfSeconds, piStartFrame);
        }

        public void ShakeScreen(int piDuration)
        {
            mOInner.ShakeScreen(piDuration);
        }

        public void FlashWindow(int piPaletteColour, float pfSeconds)
        {
            mOOwner.ShowFlash(mOData, piPaletteColour, pfSeconds);
        }

        public void ShowNightBlack(float pfSeconds)
        {
            mOOwner.fShowBlack(pfSeconds);
        }

        public bool PlayCutscene(int piCutscene)
        {
            return mOInner.PlayCutscene(piCutscene);
        }

        public void ChangeMusicTheme(int piTheme)
        {
        }
    }
}
