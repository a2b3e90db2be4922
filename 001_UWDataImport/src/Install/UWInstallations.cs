using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UWDataImport.UWData;

namespace UWDataImport.Install;

/// <summary>
/// Which installed copies of a game exist: each found by its game image in a candidate folder, told
/// apart by the image's name and the folder it lies in, and de-duplicated by folder so a copy named
/// twice isn't counted twice.
/// </summary>
public static class UWInstallations
{
    /// <summary>Which store an installed copy was bought from.</summary>
    public enum StoreEnum
    {
        /// <summary>GOG: the image is named <c>game.gog</c>.</summary>
        Gog,
        /// <summary>Steam: the image is <c>game.bin</c> outside a <c>DATA</c> folder.</summary>
        Steam,
        /// <summary>The EA app: the image is <c>DATA/game.bin</c>.</summary>
        EaApp,
        /// <summary>None of the above matched.</summary>
        Other
    }

    /// <summary>An installed copy of a game, to import from.</summary>
    public sealed class Installation
    {
        /// <summary>How the copy was bought.</summary>
        public StoreEnum Store;
        /// <summary>The folder the game image lies in.</summary>
        public string Folder;
        /// <summary>The game image found for the copy.</summary>
        public string Image;
    }

    /// <summary>Which store wrote the image at <paramref name="psImage"/>: by its file name, then,
    /// for <c>game.bin</c>, by whether it lies in the EA app's <c>DATA</c> folder.</summary>
    public static StoreEnum StoreOf(string psImage)
    {
        if (string.IsNullOrEmpty(psImage)) { return StoreEnum.Other; }
        string lFile = Path.GetFileName(psImage);
        if (string.Equals(lFile, "game.gog", StringComparison.OrdinalIgnoreCase)) { return StoreEnum.Gog; }
        if (!string.Equals(lFile, "game.bin", StringComparison.OrdinalIgnoreCase)) { return StoreEnum.Other; }
        // For a root path GetDirectoryName gives null. The empty fallback then gives an empty
        // owner, and the copy counts as Steam. "X/DATA/game.bin" gives EaApp, and "X/game.bin"
        // gives Steam.
        string lOwner = Path.GetFileName(Path.GetDirectoryName(psImage) ?? string.Empty);
        return string.Equals(lOwner, UWInstallRegistry.EaDataFolder, StringComparison.OrdinalIgnoreCase)
            ? StoreEnum.EaApp : StoreEnum.Steam;
    }

    /// <summary>The installed copies among <paramref name="pOFolders"/> - one per distinct folder
    /// holding the game's save folder, with the image each is read from.</summary>
    public static List<Installation> Find(IUWGameProfile pOGame, IEnumerable<string> pOFolders)
    {
        var lInstallations = new List<Installation>();
        // A null game or list gives an empty result rather than a throw.
        if (pOGame == null || pOFolders == null) { return lInstallations; }
        foreach (string lFolder in pOFolders)
        {
            string lImage = UWGogInstall.FindImage(lFolder);
            // The image's own folder becomes the installation, not the candidate it was found
            // from. Two candidates leading to one image therefore meet in the duplicate check
            // below.
            string lRoot = lImage == null ? null : Path.GetDirectoryName(lImage);
            // The first candidate to reach a folder wins, so the order of pOFolders is the order
            // of preference. A folder whose image has no save folder beside it is skipped.
            if (lRoot == null || !fHasSaveFolder(lRoot, pOGame) || IndexOf(lInstallations, lRoot) >= 0) { continue; }
            lInstallations.Add(new Installation { Store = StoreOf(lImage), Folder = lRoot, Image = lImage });
        }
        return lInstallations;
    }

    /// <summary>The index of the installation at <paramref name="psFolder"/> in
    /// <paramref name="pOList"/>, where folders compare as the same filesystem object
    /// (<see cref="SameFolder"/>), or -1 where there is no such installation.</summary>
    public static int IndexOf(List<Installation> pOList, string psFolder)
    {
        if (pOList == null || string.IsNullOrEmpty(psFolder)) { return -1; }
        for (int i = 0; i < pOList.Count; i++)
        {
            if (SameFolder(pOList[i].Folder, psFolder)) { return i; }
        }
        return -1;
    }

    /// <summary>Whether the two strings name the same folder: their absolute forms spelled alike,
    /// case-sensitively on Linux and case-insensitively elsewhere, blind to a trailing separator and
    /// to relative spellings of it. False where either is null or empty, and false rather than a
    /// throw where one cannot be resolved.</summary>
    public static bool SameFolder(string psOne, string psOther)
    {
        if (string.IsNullOrEmpty(psOne) || string.IsNullOrEmpty(psOther)) { return false; }
        try
        {
            // GetFullPath resolves a relative spelling against the current directory but follows
            // no links. Two paths through different links to one folder therefore compare unequal.
            string lOne = Path.GetFullPath(psOne).TrimEnd('\\', '/');
            string lOther = Path.GetFullPath(psOther).TrimEnd('\\', '/');
            return string.Equals(lOne, lOther, fIsLinux()
                ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            // A path GetFullPath rejects, for example one with invalid characters, counts as a
            // different folder.
            return false;
        }
    }

    /// <summary>The installation a game's save folder lives in - its parent, skipping a
    /// <c>cloud_saves</c> folder in between (<c>&lt;root&gt;/cloud_saves/&lt;saves&gt;/</c>) - or null
    /// where <paramref name="psSaveFolder"/> is null, empty or has no usable parent.</summary>
    public static string InstallationOfSaves(string psSaveFolder)
    {
        if (string.IsNullOrEmpty(psSaveFolder)) { return null; }
        try
        {
            // Trimming first makes "…/SAVE1/" yield the folder above SAVE1 rather than SAVE1
            // itself. "/g/uw/cloud_saves/SAVE1" gives "/g/uw", and so does "/g/uw/SAVE1".
            DirectoryInfo lOwner = Directory.GetParent(psSaveFolder.TrimEnd('\\', '/'));
            // A cloud_saves folder with no parent is kept as the answer rather than stepping to
            // null.
            if (lOwner != null && lOwner.Parent != null
                && string.Equals(lOwner.Name, "cloud_saves", StringComparison.OrdinalIgnoreCase))
            { lOwner = lOwner.Parent; }
            return lOwner?.FullName;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static bool fHasSaveFolder(string psFolder, IUWGameProfile pOGame)
    {
        // A null SaveFolder or invalid characters throw inside Combine and count as no save
        // folder.
        try { return Directory.Exists(Path.Combine(psFolder, pOGame.SaveFolder)); }
        catch (Exception) { return false; }
    }

    private static bool fIsLinux()
    {
        try { return RuntimeInformation.IsOSPlatform(OSPlatform.Linux); }
        catch (Exception) { return false; }
    }
}
