using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The running game's presentation of what the rules do to the world: lines go to the message
/// scroll (the interaction's, or the second game's screen), sounds to the audio service, effects
/// into the level, shakes, flashes and the night's black onto the view, cutscenes to the intro
/// player and themes to the music director.
/// </summary>
public sealed class UWPresentation : IUWPresentation
{
    private readonly UWWorld mOWorld;
    private readonly Interaction mOInteraction;

    /// <summary>The world's own: its lines go to the scene's message scroll.</summary>
    public UWPresentation(UWWorld pOWorld) : this(pOWorld, null)
    {
    }

    private UWPresentation(UWWorld pOWorld, Interaction pOInteraction)
    {
        mOWorld = pOWorld;
        mOInteraction = pOInteraction;
    }

    /// <summary>A presentation whose lines go to the given interaction's scroll; the world's own without one.</summary>
    public static IUWPresentation For(UWWorld pOWorld, Interaction pOInteraction)
    {
        if (pOInteraction == null)
        {
            return pOWorld != null ? pOWorld.Presentation : new UWPresentation(null);
        }
        return new UWPresentation(pOWorld, pOInteraction);
    }

    private Interaction fInteraction => mOInteraction != null ? mOInteraction : UWScene.Interaction;

    private DataImport fData => mOWorld != null ? mOWorld.Data : null;

    public bool ShowsMessages
    {
        get { return true; }
    }

    public void AddMessage(string psMessage)
    {
        if (UWGameRun.IsSecondGameWorld)
        {
            UWGameScreenUw2.Say(psMessage);
            return;
        }
        Interaction lOInteraction = fInteraction;
        if (lOInteraction != null)
        {
            lOInteraction.AddMessage(psMessage);
        }
    }

    public void AddGeneralMessage(int piIndex)
    {
        if (UWGameRun.IsSecondGameWorld)
        {
            UWGameScreenUw2.Say(UWText.General(fData, piIndex, ""));
            return;
        }
        Interaction lOInteraction = fInteraction;
        if (lOInteraction != null)
        {
            lOInteraction.AddGeneralMessage(piIndex);
        }
    }

    public string GetGeneralMessage(int piIndex)
    {
        return UWText.General(fData, piIndex, "");
    }

    public void PlaySoundAtPlayer(int piEffect, int piVolume = 0)
    {
        UWAudioService.PlayEffect(piEffect, piVolume);
    }

    public void ShowEffect(int piEffectObjectId, UWSpot pOAt, float pfSeconds, int piStartFrame = 0)
    {
        UWLevelLoader lOLoader = mOWorld != null ? mOWorld.Loader : null;
        if (lOLoader != null)
        {
            lOLoader.SpawnEffectAt(piEffectObjectId, UWWorld.PointOf(pOAt), pfSeconds, 0f, piStartFrame);
        }
    }

    public void ShakeScreen(int piDuration)
    {
        UWScreenShake lOShake = UWScreenShake.Ensure();
        if (lOShake != null)
        {
            lOShake.Shake(1, piDuration);
        }
    }

    public void FlashWindow(int piPaletteColour, float pfSeconds)
    {
        UWSleepUw2 lONight = UWSleepUw2.Current;
        if (lONight != null)
        {
            lONight.ShowFlash(fData, piPaletteColour, pfSeconds);
            return;
        }
        UWScreenUi.Flash(fData, piPaletteColour, pfSeconds);
    }

    public void ShowNightBlack(float pfSeconds)
    {
        UWScreenUi.ShowNightBlack(pfSeconds);
    }

    public bool PlayCutscene(int piCutscene)
    {
        UWIntroPlayer lOPlayer = UWScene.IntroPlayer;
        if (lOPlayer == null)
        {
            return false;
        }
        lOPlayer.PlayCutscene(piCutscene);
        return lOPlayer.IsPlaying;
    }

    public void ChangeMusicTheme(int piTheme)
    {
        if (UWGameRun.IsSecondGame)
        {
            UWAudioService.MusicUw2?.Request(piTheme);
        }
        else
        {
            UWAudioService.MusicUw1?.Request(piTheme);
        }
    }
}
