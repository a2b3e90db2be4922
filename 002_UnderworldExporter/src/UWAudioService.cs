using System.Collections.Generic;
using UWDataImport;
using UWDataImport.UWData;
using UnityEngine;

/// <summary>
/// Central audio fassade between scripts and playback (UWAudioMixer).
/// 
///   <b>Effects</b> (PlayEffect, PlayEffectAt) - short UWV voices of the selected UW game.
///   <b>Music</b> - the selected game's IUWMusicDirector (ModKit) drives the mixer through this service's output.
/// 
/// <para><b>UW1/UW2 separation:</b> the selected game is always UW1 or UW2.</para>
/// </summary>
public static class UWAudioService
{
    /// <summary>Music output of the directors: plays and stops pieces on the mixer.</summary>
    private sealed class UWMusicOutput : IUWMusicOutput
    {
        /// <summary>
        /// While null, IsReady is false and ReplayMusic plays nothing.
        /// </summary>
        public DataImport Data; //null = no data yet / playback not possible

        public bool IsReady { get { return UWAudioMixer.Instance != null && UWAudioMixer.Instance.IsReady && Data != null; } }
        public bool IsPlaying { get { return UWAudioMixer.Instance != null && UWAudioMixer.Instance.IsMusicPlaying; } }

        public void Play(int piTheme)
        {
            var lMixer = UWAudioMixer.Instance;

            if (lMixer == null)
            {
                return;
            }

            if (Data != null && Data.Sound != null && Data.Sound.Game == UWGame.UW2)
            {
                Debug.Log("[Music] Theme " + piTheme + " (" + UWSoundsDat.MusicName(UWGame.UW2, UWMusicSelector.GetFileNumber(piTheme), false) + ").");
            }

            // The theme number is mapped to a file number here. Without data, a null sound set is
            // passed to the mixer.
            lMixer.PlayPiece(Data != null ? Data.Sound : null, UWMusicSelector.GetFileNumber(piTheme));
        }

        public void Stop()
        {
            if (UWAudioMixer.Instance != null)
            {
                UWAudioMixer.Instance.StopMusic();
            }
        }
    }

    private static DataImport mOData;

    public static bool IsUw2 { get { return mOData != null && mOData.Sound != null && mOData.Sound.Game == UWGame.UW2; } }

    public static void Init(DataImport pOData)
    {
        UWAudioMixer.Ensure(pOData);
        // mOData must be set before Music.Reset, because Music picks its director from mOData's
        // profile. Otherwise the previous game's director would be reset.
        msOOutput.Data = pOData;
        mOData = pOData;
        Music.Reset();
    }

    /// <param name="piVelocityOffset">Velocity offset added to the effect's base velocity.</param>
    public static void PlayEffect(int piEffect, int piVelocityOffset = 0)
    {
        // All range checks below apply to the remapped number, not the caller's number.
        piEffect = fRemapUw2(piEffect);

        var lMixer = UWAudioMixer.Instance;

        if (lMixer == null || mOData == null || mOData.Sound == null)
        {
            return;
        }

        //Uw2 catalogue entries (>= 100) play their own UWV directly (see fPlayUwVoc).
        if (piEffect >= 100 && fPlayUwVoc(lMixer, piEffect))
        {
            return;
        }

        if (piEffect < 0 || piEffect >= mOData.Sound.Effects.Count)
        {
            return;
        }

        // A digital voice is preferred. Only if none starts does the mixer play the effect with
        // the velocity offset.
        if (!fPlayDigital(lMixer, piEffect, piVelocityOffset))
        {
            lMixer.PlayEffect(mOData.Sound.Effects[piEffect], piVelocityOffset);
        }
    }

    /// <summary>Maps the effect number through the selected game's sound profile.</summary>
    private static int fRemapUw2(int piEffect)
    {
        if (mOData == null || mOData.GameData == null)
        {
            return piEffect;
        }

        return mOData.GameData.Profile.Sound.PlayedEffect(piEffect);
    }

    /// <summary>
    /// Plays a Uw2 catalogue voice from its own UWV file at full volume with the catalogue priority.
    /// Returns false if no loaded UWV exists.
    /// </summary>
    private static bool fPlayUwVoc(UWAudioMixer pOMixer, int piEffect)
    {
        var lVoc = mOData.Sound.GetEffectVoc(piEffect);

        if (lVoc == null || !lVoc.IsLoaded)
        {
            return false;
        }

        pOMixer.PlayDigitalEffect(lVoc.Samples, lVoc.SampleRate, 1f, UwVocPriority);
        return true;
    }

    private static bool fPlayDigital(UWAudioMixer pOMixer, int piEffect, int piVelocityOffset)
    {
        var lSoundsDat = mOData.Sound.SoundsDat;

        // SoundsDat is range-checked on its own because its effect count can differ from
        // Sound.Effects.
        if (lSoundsDat == null || piEffect >= lSoundsDat.Effects.Count || lSoundsDat.Effects[piEffect].Digital == 0)
        {
            return false;
        }

        var lVoc = mOData.Sound.GetEffectVoc(piEffect);

        if (lVoc == null || !lVoc.IsLoaded)
        {
            return false;
        }

        // Example: Volume 100 + offset 40 = 140, clamped to 127, giving level 1.0. Volume 60 - 10
        // = 50 gives about 0.39.
        var liVoice = Mathf.Clamp(lSoundsDat.Effects[piEffect].Volume + piVelocityOffset, 0, FullVolume);
        // Louder voices get a higher priority: Priority plus the clamped level.
        return pOMixer.PlayDigitalEffect(lVoc.Samples, lVoc.SampleRate, liVoice / (float)FullVolume, lSoundsDat.Effects[piEffect].Priority + liVoice);
    }

    /// <summary>
    /// Point sound source: the world distance to the listener is divided by 64 units and scaled by
    /// 8, whole steps -> attenuation. Inaudible (&lt; 0) -> no playback.
    /// <paramref name="piVolumeDelta"/> shifts the attenuation. In Uw2 a started digital voice is
    /// remembered so that FollowDigitalSource can adjust its volume.
    /// </summary>
    public static void PlayEffectAt(int piEffect, Vector3 pOWorldPosition, int piVolumeDelta = 0, Transform pOFollow = null)
    {
        piEffect = fRemapUw2(piEffect);

        if (mOData == null || mOData.Sound == null || piEffect < 0 || piEffect >= mOData.Sound.Effects.Count)
        {
            return;
        }

        Vector3 lOListener;

        // Without a camera there is no distance, so the effect plays unattenuated with the delta
        // as its offset.
        if (!fListenerPosition(out lOListener))
        {
            PlayEffect(piEffect, piVolumeDelta);
            return;
        }

        // Example: dx 96 and dz 64 world units give 12 and 8 steps. The square root of 208 is
        // about 14.4, floored to distance 14.
        var lfX = (pOWorldPosition.x - lOListener.x) / 64f * UnitsPerTile;
        var lfZ = (pOWorldPosition.z - lOListener.z) / 64f * UnitsPerTile;
        var lfDistance = Mathf.FloorToInt(Mathf.Sqrt(lfX * lfX + lfZ * lfZ));
        var liVelocity = mOData.Sound.Effects[piEffect].Velocity;
        var liVolume = UWSoundAttenuation.GetVolume(lfDistance, liVelocity, piVolumeDelta);

        if (liVolume < 0)
        {
            return; //Too far away - inaudible
        }

        var lOMixer = UWAudioMixer.Instance;
        // The token is taken before playing. A changed token afterwards is the only sign that a
        // digital voice started.
        var liTokenBefore = lOMixer != null ? lOMixer.DigitalToken : 0;

        // The offset makes base velocity plus offset equal the attenuated volume.
        PlayEffect(piEffect, liVolume - liVelocity);

        //Only when a digital voice was actually started, it is followed
        if (IsUw2 && lOMixer != null && lOMixer.DigitalToken != liTokenBefore)
        {
            // Only one voice is followed, so a new start replaces the previous follow state.
            msiFollowToken = lOMixer.DigitalToken;
            msiFollowEffect = piEffect;
            msiFollowDelta = piVolumeDelta;
            msOFollowPoint = pOWorldPosition;
            msOFollowTransform = pOFollow;
        }
    }

    private static bool fListenerPosition(out Vector3 pOPosition)
    {
        var lOCamera = Camera.main;
        pOPosition = lOCamera != null ? lOCamera.transform.position : Vector3.zero;
        return lOCamera != null;
    }

    /// <summary>
    /// Continuous sounds (Uw2): adjusts the volume of the followed digital voice to the current
    /// distance. Does nothing if that voice is no longer the current digital voice.
    /// </summary>
    public static void FollowDigitalSource()
    {
        var lMixer = UWAudioMixer.Instance;

        if (lMixer == null || msiFollowToken < 0 || mOData == null || mOData.Sound == null || !IsUw2)
        {
            return;
        }

        // Another digital voice took the slot, so the follow ends for good.
        if (msiFollowToken != lMixer.DigitalToken)
        {
            msiFollowToken = -1;
            msOFollowTransform = null;
            return; //Voice displaced
        }

        // A transform that was not given or has been destroyed compares equal to null, so the last
        // stored point is kept.
        if (msOFollowTransform != null)
        {
            msOFollowPoint = msOFollowTransform.position; //Actual position instead of the stored source point
        }

        var lSoundsDat = mOData.Sound.SoundsDat;
        Vector3 lOListener;

        if (lSoundsDat == null || msiFollowEffect >= lSoundsDat.Effects.Count || msiFollowEffect >= mOData.Sound.Effects.Count || !fListenerPosition(out lOListener))
        {
            return;
        }

        var lfX = (msOFollowPoint.x - lOListener.x) / 64f * UnitsPerTile;
        var lfZ = (msOFollowPoint.z - lOListener.z) / 64f * UnitsPerTile;
        var lfDistance = Mathf.FloorToInt(Mathf.Sqrt(lfX * lfX + lfZ * lfZ));
        var liVelocity = mOData.Sound.Effects[msiFollowEffect].Velocity;
        var liVolume = UWSoundAttenuation.GetVolume(lfDistance, liVelocity, msiFollowDelta);
        // An inaudible source is set to level 0 rather than stopped, so it becomes audible again
        // when the listener approaches. The formula matches fPlayDigital with offset liVolume -
        // liVelocity.
        var liVoice = liVolume < 0 ? 0 : Mathf.Clamp(lSoundsDat.Effects[msiFollowEffect].Volume + (liVolume - liVelocity), 0, FullVolume);

        // If the mixer rejects the token, the follow ends.
        if (!lMixer.SetDigitalVolume(msiFollowToken, liVoice / (float)FullVolume))
        {
            msiFollowToken = -1;
        }
    }

    private const int UwVocPriority = 32000; //priority of Uw2 catalogue voices
    private const int FullVolume = 127;      //1:1 playback level of a digital UWV voice

    //Continuous sound follow-up (single voice).
    private static int msiFollowToken = -1;
    private static int msiFollowEffect;
    private static int msiFollowDelta;
    private static Vector3 msOFollowPoint;
    private static Transform msOFollowTransform; //follows the object alive
    private static bool msbCombatMode;
    /// <summary>
    /// 64 world units make 8 distance steps.
    /// </summary>
    private const float UnitsPerTile = 8f;        //UW algorithm mapping factor (64 world units / 8 = tile base)

    /// <summary>
    /// Water loop: effect 0 is started as a held effect while in water and stopped when leaving
    /// the water or when outside the world.
    /// </summary>
    public static void UpdateWaterLoop(bool pbInWater)
    {
        var lMixer = UWAudioMixer.Instance;

        if (lMixer == null)
        {
            return;
        }

        // Stopping is checked before the data checks, so the loop stops even without loaded data.
        if (!pbInWater || UWGameClock.IsOutsideTheWorld)
        {
            StopWaterLoop();
            return;
        }

        if (mOData == null || mOData.Sound == null || 0 >= mOData.Sound.Effects.Count)
        {
            return;
        }

        // A held voice that is still running is not restarted each call. A value of -1 means no
        // voice.
        if (miWaterVoice >= 0 && lMixer.IsHeldEffectPlaying(miWaterVoice))
        {
            return;
        }

        miWaterVoice = lMixer.StartHeldEffect(mOData.Sound.Effects[0], 0);
    }

    public static void StopWaterLoop()
    {
        var lMixer = UWAudioMixer.Instance;

        if (miWaterVoice >= 0 && lMixer != null)
        {
            lMixer.StopHeldEffect(miWaterVoice);
        }

        // The field is reset even without a mixer, so the next call in water starts a fresh voice.
        miWaterVoice = -1;
    }

    // ------------------------------------------------------------------
    // Music (ModKit music selection for the currently selected UW game)
    // ------------------------------------------------------------------

    private static int miWaterVoice = -1;

    /// <summary>Relays UW1/UW2 host frames to ModKit without taking over controller packages.</summary>
    private sealed class MusicHost : IUWMusicHost
    {
        public UWMusicFrame Frame
        {
            get
            {
                var lLevelLoader = UWScene.LevelLoader;
                var lGameUi = UWScene.GameUi;
                // The presence of a UW2 world view marks the game screen as up and lets the Fight
                // command count as a drawn weapon.
                var lbUw2World = UWWorldViewUw2.Current != null;

                return new UWMusicFrame
                {
                    Now = Time.time,
                    MusicEnabled = UWSoundOptions.MusicEnabled,
                    HasLoader = lLevelLoader != null,
                    HasWorld = lLevelLoader != null && lLevelLoader.HasWorld,
                    WeaponDrawn = msbCombatMode || (lbUw2World && UWGameScreenUw2.Command == UWGameScreenUw2.CommandEnum.Fight),
                    MenuOpen = UWMainMenu.IsOpen,
                    ConversationOpen = UWConversationController.IsAnyOpen || UWConversationScreenUw2.IsOpen,
                    MapOpen = (lGameUi != null && lGameUi.Map != null && lGameUi.Map.IsMapVisible) || UWMapScreenUw2.IsOpen,
                    OutsideWorld = UWGameClock.IsOutsideTheWorld,
                    CutscenePlaying = UWScene.IntroPlayer != null && UWScene.IntroPlayer.IsPlaying,
                    GameScreenUp = lbUw2World,
                    Level = lLevelLoader != null && UWGameRun.IsSecondGameWorld ? lLevelLoader.CurrentLevelIndex + 1 : 1
                };
            }
        }
    }

    //The Uw2 difference is in the DIRECTOR (UWMusicDirectorUw2), not in the service.
    private static readonly UWMusicOutput msOOutput = new UWMusicOutput();

    /// <summary>One director per game; switchable independently of the output -> both tracks comparable.</summary>
    private static readonly Dictionary<UWGame, IUWMusicDirector> msODirectors = new Dictionary<UWGame, IUWMusicDirector>();

    /// <summary>Game music selection for the selected game (UW1 or UW2).</summary>
    public static IUWMusicDirector Music
    {
        get
        {
            // Before Init there is no game data, so the session's game decides.
            IUWGameProfile lProfile = mOData != null && mOData.GameData != null ? mOData.GameData.Profile : UWGameSession.Current.Game;
            IUWMusicDirector lDirector;

            // Directors are created lazily and cached per game. Switching games keeps each
            // director's state.
            if (!msODirectors.TryGetValue(lProfile.Game, out lDirector))
            {
                // msOHost is initialised further down, so this getter must not be reached from a
                // static field initializer above it.
                lDirector = lProfile.CreateMusicDirector(msOOutput, msOHost);
                msODirectors[lProfile.Game] = lDirector;
            }

            return lDirector;
        }
    }

    /// <summary>
    /// This is null while the UW2 director is the selected one.
    /// </summary>
    public static UWMusicDirectorUw1 MusicUw1 { get { return Music as UWMusicDirectorUw1; } }

    public static UWMusicDirectorUw2 MusicUw2 { get { return Music as UWMusicDirectorUw2; } }

    public static int CurrentTheme { get { return Music.CurrentTheme; } }

    public static int NewTheme { get { return Music.NewTheme; } }

    public static bool IsMusicPlaying { get { return msOOutput.IsPlaying; } }

    public static void RefreshMusic(bool pbWeaponDrawn)
    {
        // The flag is stored before Tick because Tick reads it through the host frame.
        msbCombatMode = pbWeaponDrawn;
        Music.Tick();
    }

    public static void ReplayMusic()
    {
        var liTheme = CurrentTheme;

        // Themes of 0 or below are never replayed.
        if (msOOutput.IsReady && liTheme > 0)
        {
            msOOutput.Play(liTheme);
        }
    }

    public static void StopMusic()
    {
        msOOutput.Stop();
    }

    public static void BeginInstrument(int piProgram)
    {
        if (UWAudioMixer.Instance != null)
        {
            UWAudioMixer.Instance.BeginInstrument(piProgram);
        }
    }

    public static void PlayInstrumentNote(int piNote)
    {
        if (UWAudioMixer.Instance != null)
        {
            UWAudioMixer.Instance.PlayInstrumentNote(piNote);
        }
    }

    public static void StopInstrumentNote(int piNote)
    {
        if (UWAudioMixer.Instance != null)
        {
            UWAudioMixer.Instance.StopInstrumentNote(piNote);
        }
    }

    public static void EndInstrument()
    {
        if (UWAudioMixer.Instance != null)
        {
            UWAudioMixer.Instance.EndInstrument();
        }
    }

    private static readonly MusicHost msOHost = new MusicHost();
}
