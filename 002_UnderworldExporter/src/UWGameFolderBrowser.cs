using System;
using System.Collections.Generic;
using System.IO;
using UWDataImport.Install;
using UWDataImport.UWData;

/// <summary>
/// The folder window's browsing: the folder shown, its subfolders, the drives, and whether the
/// folder holds a game image it can be used for.
/// </summary>
public sealed class UWGameFolderBrowser
{
    /// <summary>The installations found, offered beside the browsing.</summary>
    public List<string> Found { get; private set; } = new List<string>();

    /// <summary>The folder shown.</summary>
    public string CurrentPath { get; private set; } = string.Empty;

    /// <summary>Its subfolders, full paths, by name.</summary>
    public List<string> Entries { get; } = new List<string>();

    public string Status { get; private set; } = string.Empty;

    public bool StatusIsError { get; private set; }

    /// <summary>Whether the folder shown holds a game image, so Use may take it.</summary>
    public bool CanUseCurrent { get; private set; }

    /// <summary>Starts on the saved folder when it exists, else on the first found, else on the home folder.</summary>
    public void Open(List<string> pOFound, string psSaved)
    {
        Found = pOFound ?? new List<string>();
        string lsStart = !string.IsNullOrEmpty(psSaved) && Directory.Exists(psSaved) ? psSaved
            : Found.Count > 0 ? Found[0] : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        Browse(lsStart);
        if (!CanUseCurrent && !StatusIsError)
        {
            SetStatus(UWText.T(Found.Count == 0 ? "setup.folder.none_found" : "setup.folder.choose"), false);
        }
    }

    /// <summary>Shows a folder; one that cannot be read keeps the folder shown and says why.</summary>
    public void Browse(string psPath)
    {
        if (string.IsNullOrWhiteSpace(psPath)) return;
        string lsPath;
        List<string> lOEntries = new List<string>();
        try
        {
            lsPath = Path.GetFullPath(psPath.Trim());
            foreach (string lsFolder in Directory.GetDirectories(lsPath))
            {
                // Hidden folders are left out, as a file window does.
                if ((File.GetAttributes(lsFolder) & FileAttributes.Hidden) == 0 && !Path.GetFileName(lsFolder).StartsWith(".")) lOEntries.Add(lsFolder);
            }
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException or System.Security.SecurityException)
        {
            SetStatus(UWText.F("setup.folder.unreadable", lOException.Message), true);
            return;
        }
        lOEntries.Sort(StringComparer.OrdinalIgnoreCase);
        CurrentPath = lsPath;
        Entries.Clear();
        Entries.AddRange(lOEntries);
        string lsImage = UWGogInstall.FindImage(CurrentPath);
        CanUseCurrent = lsImage != null;
        SetStatus(CanUseCurrent
            ? UWText.F("setup.folder.usable", Path.GetFileName(lsImage))
            : UWText.F("setup.folder.no_image", "game.gog / game.bin"), false);
    }

    /// <summary>Shows the folder above; nothing at a drive's root.</summary>
    public void Up()
    {
        DirectoryInfo lOParent = string.IsNullOrEmpty(CurrentPath) ? null : Directory.GetParent(CurrentPath.TrimEnd('\\', '/'));
        if (lOParent != null) Browse(lOParent.FullName);
    }

    public void SetStatus(string psStatus, bool pbIsError)
    {
        Status = psStatus ?? string.Empty;
        StatusIsError = pbIsError;
    }

    /// <summary>The ready drives' roots, and the home folder.</summary>
    public List<string> GetDrives()
    {
        List<string> lODrives = new List<string>();
        try
        {
            foreach (DriveInfo lODrive in DriveInfo.GetDrives())
            {
                if (lODrive.IsReady && (lODrive.DriveType == DriveType.Fixed || lODrive.DriveType == DriveType.Removable || lODrive.DriveType == DriveType.Network)) lODrives.Add(lODrive.RootDirectory.FullName);
            }
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
        }
        string lsHome = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (!string.IsNullOrEmpty(lsHome)) lODrives.Add(lsHome);
        return lODrives;
    }

    /// <summary>A list entry's name: the folder's own name.</summary>
    public string GetDisplayName(string psEntry)
    {
        string lsName = Path.GetFileName(psEntry.TrimEnd('\\', '/'));
        return string.IsNullOrEmpty(lsName) ? psEntry : lsName;
    }

    /// <summary>A drive button's text: "C:" for a Windows drive, the word Home for the home folder, else the root as it is.</summary>
    public static string GetDriveLabel(string psDrive)
    {
        if (string.Equals(psDrive, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), StringComparison.Ordinal)) return UWText.T("setup.folder.home");
        string lsLabel = psDrive.TrimEnd('\\');
        return lsLabel.Length == 0 ? psDrive : lsLabel;
    }
}
