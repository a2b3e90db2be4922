using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Lecteur d&#39;une <see cref="UWMusicRecording"/> : charge le fichier Ogg (ou WAV) d&#39;un chemin
/// local et le lit, une piste a la fois.
/// </summary>
public class UWMusicRecordingPlayer : MonoBehaviour
{
    AudioSource mOSource;
    Coroutine mOLoading;
    AudioClip mOClip;
    string msLoadingPath;

    public bool IsBusy => mOLoading != null || (mOSource != null && mOSource.isPlaying);

    void Awake()
    {
        mOSource = gameObject.AddComponent<AudioSource>();
        mOSource.playOnAwake = false;
        // Without looping, a finished track stops playing and IsBusy turns false.
        mOSource.loop = false;
        mOSource.spatialBlend = 0f;   // son 2D.
    }

    /// <summary>
    /// Volume du lecteur, 0 a 1.
    /// </summary>
    public float Volume
    {
        // Before Awake there is no source, so the value is dropped.
        set { if (mOSource != null) mOSource.volume = Mathf.Clamp01(value); }
    }

    /// <summary>
    /// Lit la piste d&#39;un chemin local. Une seule a la fois : la piste precedente est arretee.
    /// <paramref name="pFFailed"/> est appelee si le fichier ne se charge pas.
    /// </summary>
    public void Play(string psPath, Action pFFailed)
    {
        Stop();
        msLoadingPath = psPath;
        mOLoading = StartCoroutine(fLoadAndPlay(psPath, pFFailed));
    }

    public void Stop()
    {
        if (mOLoading != null)
        {
            StopCoroutine(mOLoading);
            mOLoading = null;
        }
        msLoadingPath = null;
        if (mOSource != null)
        {
            mOSource.Stop();
            mOSource.clip = null;
        }
        if (mOClip != null)
        {
            // The clip comes from the request and is owned here, so it is destroyed to free its
            // memory.
            UnityEngine.Object.Destroy(mOClip);
            mOClip = null;
        }
    }

    IEnumerator fLoadAndPlay(string psPath, Action pFFailed)
    {
        // Any extension other than .wav is read as Ogg Vorbis.
        AudioType lType = psPath.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)
            ? AudioType.WAV : AudioType.OGGVORBIS;
        // UnityWebRequest needs a file URI. The path must be absolute, or the Uri constructor
        // throws.
        string lsUri = new Uri(psPath).AbsoluteUri;

        using (UnityWebRequest lORequest = UnityWebRequestMultimedia.GetAudioClip(lsUri, lType))
        {
            ((DownloadHandlerAudioClip)lORequest.downloadHandler).compressed = true;
            yield return lORequest.SendWebRequest();

            // Stop clears this path and Play replaces it, so a mismatch means this load was
            // cancelled or superseded. Its result is dropped without invoking the failure
            // callback.
            if (msLoadingPath != psPath)
                yield break;   // un Stop, ou une nouvelle piste: abandonne.

            // Cleared before the result checks so IsBusy is false when the failure callback runs,
            // and that callback can start another track.
            mOLoading = null;
            msLoadingPath = null;

            if (lORequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"UWMusicRecordingPlayer: {psPath} not read: {lORequest.error}");
                pFFailed?.Invoke();
                yield break;
            }

            AudioClip lOClip = DownloadHandlerAudioClip.GetContent(lORequest);
            if (lOClip == null || lOClip.length <= 0f)
            {
                Debug.LogWarning($"UWMusicRecordingPlayer: {psPath} holds no sound Unity can play.");
                if (lOClip != null)
                    UnityEngine.Object.Destroy(lOClip);
                pFFailed?.Invoke();
                yield break;
            }

            mOClip = lOClip;
            mOSource.clip = lOClip;
            mOSource.Play();
        }
    }

    void OnDestroy()
    {
        Stop();
    }
}
