using UnityEngine;

/// <summary>
/// The frame-by-frame side of the player's sound, on the interaction's object: the music
/// follows the play, the water loop follows swimming, and a followed effect its distance.
/// </summary>
public sealed class UWSoundPlayer : MonoBehaviour
{
    private Interaction mOInteraction;

    private void Start()
    {
        mOInteraction = GetComponent<Interaction>();
        // Without an active listener nothing would be heard at all.
        UWAudioListenerGuard.Ensure(gameObject);
    }

    private void Update()
    {
        UWAudioService.RefreshMusic(mOInteraction != null && mOInteraction.IsCombatModeActive);
        UWPlayerTerrain lOTerrain = UWScene.PlayerTerrain;
        UWAudioService.UpdateWaterLoop(lOTerrain != null && lOTerrain.IsSwimming);
        UWAudioService.FollowDigitalSource();
    }
}
