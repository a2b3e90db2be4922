using System;
using System.IO;
using UWDataImport.UWData;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>Asks the releases page for the latest release now and then, and keeps what it learnt
/// in `update-check.txt`. The release page is opened only when the player wants to.</summary>
public static class UWUpdateChecker
{
    /// <summary>
    /// Seconds until UnityWebRequest gives up; 0 there would mean no limit.
    /// </summary>
    private const int TimeoutSeconds = 10;

    /// <summary>
    /// Null until the first fState call reads the file; from then on fState returns this object and
    /// fSave replaces it.
    /// </summary>
    private static UWUpdateCheck.State msState;
    /// <summary>
    /// Keeps a second request from starting while one is under way.
    /// </summary>
    private static bool mbRunning;

    /// <summary>How many times the answer has changed - the title screen watches it.</summary>
    public static int Version { get; private set; }

    /// <summary>The newer release, or nothing: the player turned the check off, or the newest
    /// release is not newer than the game that is running.</summary>
    public static UWUpdateCheck.State Newer
    {
        get
        {
            if (!UWUserSettings.CheckForUpdates)
            {
                return null;
            }

            UWUpdateCheck.State lOState = fState();

            // Both tests must pass. A stored URL that fails IsReleasePage hides the release even
            // when its tag is newer.
            return UWUpdateCheck.IsNewer(Application.version, lOState.Tag) && UWUpdateCheck.IsReleasePage(lOState.Url)
                ? lOState
                : null;
        }
    }

    /// <summary>Asks, but only when a check is due.</summary>
    public static void CheckIfDue()
    {
        if (!UWUserSettings.CheckForUpdates || mbRunning || !UWUpdateCheck.IsDue(fState().CheckedUtc, DateTime.UtcNow))
        {
            return;
        }

        mbRunning = true;

        UnityWebRequest lORequest = UnityWebRequest.Get(UWUpdateCheck.LatestReleaseUrl);
        lORequest.timeout = TimeoutSeconds;
        lORequest.SetRequestHeader("Accept", "application/vnd.github+json");
        lORequest.SetRequestHeader("User-Agent", "UnderworldRevisited/" + Application.version);
        lORequest.SendWebRequest().completed += _ => fDone(lORequest);
    }

    private static void fDone(UnityWebRequest pORequest)
    {
        // Cleared before the try, so an exception while parsing or saving still lets a later check
        // start.
        mbRunning = false;

        try
        {
            UWUpdateCheck.State lOState = fState();

            // The time of the attempt is kept whether or not an answer came, so that a failed
            // attempt also waits until the next check is due.
            lOState.CheckedUtc = DateTime.UtcNow;

            if (pORequest.result == UnityWebRequest.Result.Success &&
                UWUpdateCheck.TryParseLatest(pORequest.downloadHandler.text, out string lsTag, out string lsTitle, out string lsUrl))
            {
                lOState.Tag = lsTag;
                lOState.Title = lsTitle;
                lOState.Url = lsUrl;
                Debug.Log("[Update] latest release " + lsTag + (UWUpdateCheck.IsNewer(Application.version, lsTag) ? ", newer than " : ", not newer than ") + Application.version);
            }
            else
            {
                Debug.Log("[Update] no answer (" + pORequest.result + " " + pORequest.responseCode + " " + pORequest.error + ")");
            }

            fSave(lOState);

            // Rises after every finished attempt, failed ones too, so watchers redraw each time.
            Version++;
        }
        finally
        {
            // The request is freed even when parsing or saving throws.
            pORequest.Dispose();
        }
    }

    public static void OpenReleasePage()
    {
        UWUpdateCheck.State lONewer = Newer;

        if (lONewer != null)
        {
            Application.OpenURL(lONewer.Url);
        }
    }

    private static string fPath()
    {
        return UWUserFolder.Combine("update-check.txt");
    }

    private static UWUpdateCheck.State fState()
    {
        if (msState != null)
        {
            return msState;
        }

        try
        {
            string lsPath = fPath();

            // A missing file, or one that cannot be read, gives an empty State. Exceptions other
            // than these two escape.
            msState = File.Exists(lsPath) ? UWUpdateCheck.Read(File.ReadAllText(lsPath)) : new UWUpdateCheck.State();
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
            msState = new UWUpdateCheck.State();
        }

        return msState;
    }

    private static void fSave(UWUpdateCheck.State pOState)
    {
        // The cache is set before the write, so the answer holds for this run even when the file
        // cannot be written.
        msState = pOState;

        try
        {
            File.WriteAllText(fPath(), UWUpdateCheck.Write(pOState));
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
            Debug.LogWarning("[Update] could not keep the check (" + lOException.Message + ")");
        }
    }
}
