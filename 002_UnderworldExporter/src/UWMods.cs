using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The installed mods, as the game meets them: the folder they live in, the catalog
/// read at startup (and on demand), the picture extensions, and the game files pinned
/// and built per game.
/// 
/// The folder is <see cref="UWUserFolder"/>'s Mods folder, or wherever the -mods
/// argument points.
/// 
/// Pins and built files are kept apart per game, so switching between games reads
/// only the mods that game was asked for.
/// </summary>
public static class UWMods
{
    /// <summary>The mods' folder's name, inside UWUserFolder.</summary>
    public const string FolderName="Mods";

    private static bool mbArgumentRead;
    private static string msArgumentFolder;
    private static UWModCatalog msCatalog;

    /// <summary>The folder the mods are read from: the -mods argument's folder when the
    /// launch named one, else UWUserFolder's own Mods folder.</summary>
    public static string Folder
    {
        get
        {
            // The argument is read once per run, and a missing one is remembered as null instead
            // of being searched for again.
            if(!mbArgumentRead)
            {
                mbArgumentRead=true;
                msArgumentFolder=UWModFolderArgument.Find(Environment.GetCommandLineArgs(),Environment.CurrentDirectory);
                if(msArgumentFolder!=null)
                    Debug.Log("[Mods] this start reads the mods of "+msArgumentFolder+" (-mods)");
            }
            // Without the argument, the path is built from UWUserFolder on every read.
            return msArgumentFolder ?? UWUserFolder.Combine(FolderName);
        }
    }

    /// <summary>True when the launch named the folder with the -mods argument.</summary>
    public static bool FolderFromArgument
    {
        // Folder is read first so the argument has been looked at before msArgumentFolder is
        // tested.
        get { return Folder!=null && msArgumentFolder!=null; }
    }

    /// <summary>The catalog last scanned, scanning once if none was.</summary>
    public static UWModCatalog Catalog
    {
        // Once scanned, this never rescans by itself; Fresh and Rescan do.
        get { return msCatalog ?? Rescan(); }
    }

    /// <summary>Scans the mods folder again.</summary>
    public static UWModCatalog Rescan()
    {
        msCatalog=UWModCatalog.Scan(Folder);
        msfScanned=Time.unscaledTime;
        return msCatalog;
    }

    /// <summary>Scans again only when the last scan is more than two seconds old, so
    /// a mod changed beside a running game is seen when the player looks at the mods.</summary>
    public static UWModCatalog Fresh()
    {
        // A catalog counts as fresh for two seconds. Example: scanned at 10.0s, it is reused when
        // asked at 11.5s and rescanned at 12.1s.
        if(msCatalog!=null && Time.unscaledTime-msfScanned<=2f)
            return msCatalog;
        return Rescan();
    }

    /// <summary>Rescan, and log the loaded mods, the refused ones and the warnings.</summary>
    public static UWModCatalog ScanAndLog()
    {
        UWModCatalog lOCatalog=Rescan();
        Debug.Log("[Mods] "+(lOCatalog.Loaded.Count!=0 ? lOCatalog.Loaded.Count+" loaded" : "none")+" in "+Folder);
        foreach(UWModCatalog.Entry lOLoaded in lOCatalog.Loaded)
            Debug.Log("[Mods] "+lOLoaded);
        foreach(string lsRefused in lOCatalog.Refused)
            Debug.LogWarning("[Mods] not loaded: "+lsRefused);
        foreach(string lsWarning in lOCatalog.Warnings)
            Debug.LogWarning("[Mods] "+lsWarning);
        return lOCatalog;
    }

    /// <summary>The picture extensions the current textures use - null while no mod
    /// touches pictures.</summary>
    public static UWPictureExtensions Pictures { get; private set; }

    /// <summary>Builds the picture extensions for the game's loaded textures - anything
    /// already made for the wanted set is kept. Rebuilds when the wanted set no longer
    /// matches the loaded one, or the loaded one came from a folder.</summary>
    public static void ApplyPictures(UWTextures pOTextures)
    {
        if(pOTextures==null)
            return;
        // Pictures is set before the early return so that it matches the textures' extensions when
        // nothing is rebuilt.
        Pictures=pOTextures.Extensions;
        UWModSet lOSet=Catalog.SetFor(UWGameProfiles.Of(pOTextures.Game).ModId);
        UWPictureExtensions lOMade=pOTextures.Extensions;
        // Made extensions are kept only when built for the same set key and not loaded from a
        // folder.
        if(lOMade!=null && lOMade.Key==lOSet.Key && !lOMade.FromFolder)
            return;
        // only a set with mods builds extensions at all
        UWPictureExtensions lOMade2=lOSet.Mods.Count>0 ? pOTextures.MakeExtensions(lOSet) : null;
        // extensions with nothing in them are no extensions
        if(lOMade2!=null && lOMade2.Count==0)
            lOMade2=null;
        pOTextures.Extensions=lOMade2;
        Pictures=lOMade2;
        if(lOMade2==null)
            return;
        int lOMade3=lOMade2.ComposeAll();
        Debug.Log("[Mods] pictures: "+lOMade3+" made from "+lOMade2.Count+" ("+string.Join(", ",lOMade2.Credits)+")");
        foreach(string lsProblem in lOMade2.Problems)
            Debug.LogWarning("[Mods] picture not used: "+lsProblem);
    }

    #region the game's files

    /// <summary>Pins the game's mod set: the editor packages in the catalog's set for
    /// that game, with a key of each one's id, version and manifest digest. Call before
    /// BuildGameFiles - it is what that builds from. Safe to call again.</summary>
    public static void PinGameFiles(IUWGameProfile pOGame)
    {
        string lsId=GameId(pOGame);
        List<UWModCatalog.Entry> lOPackages=new List<UWModCatalog.Entry>();
        StringBuilder lOKey=new StringBuilder();
        foreach(UWModCatalog.Entry lOEntry in Catalog.SetFor(lsId).Mods)
        {
            if(!lOEntry.Manifest.IsEditorPackage)
                continue;
            lOPackages.Add(lOEntry);
            // id and a content digest, beside the version: a mod changed on disk under
            // an unchanged version is new content
            byte[] lODefinition=lOEntry.Source.ReadAllBytes("mod.json");
            lOKey.Append(lOEntry.Id).Append('@').Append(lOEntry.Manifest.Version ?? "?").Append(':')
                 .Append(lODefinition!=null ? UWModGameFiles.Sha256(lODefinition) : "?").Append(';');
        }
        // This replaces the game's earlier pin instead of adding to it, which is why pinning again
        // is harmless.
        msPinned[lsId]=lOPackages;
        msPinnedKey[lsId]=lOKey.ToString();
    }

    /// <summary>The key the game's pin answers to, "" while nothing is pinned.</summary>
    public static string PinnedKey(IUWGameProfile pOGame)
    {
        string lsKey;
        return msPinnedKey.TryGetValue(GameId(pOGame),out lsKey) ? lsKey : string.Empty;
    }

    /// <summary>The folder the game's files are read from: the extraction itself while
    /// no package is pinned for that game, else a folder beside it ("-mods") built from
    /// the extraction and the pinned packages.</summary>
    public static string BuildGameFiles(string psExtraction,IUWGameProfile pOGame)
    {
        string lsId=GameId(pOGame);
        List<UWModCatalog.Entry> lOPackages;
        // An empty pin also drops the game's earlier built folder, so GameFiles and SaveRecord
        // then report none.
        if(!msPinned.TryGetValue(lsId,out lOPackages) || lOPackages.Count == 0)
        {
            msGameFiles.Remove(lsId);   // no mod package wants game files: the extraction stands alone
            return psExtraction;
        }
        // Both slash kinds are trimmed first. Example: "C:/UW1/" builds into "C:/UW1-mods".
        UWModGameFiles lOFolder=UWModGameFiles.Build(psExtraction,psExtraction.TrimEnd('/','\\')+"-mods",
            lOPackages,lsId);
        msGameFiles[lsId]=lOFolder;
        if(lOFolder.Applied.Count>0)
            Debug.Log("[Mods] game files: "+string.Join(", ",lOFolder.Applied)
                      +" applied - "+string.Join(", ",lOFolder.Changed)+" in "+lOFolder.Root);
        foreach(string lsSkipped in lOFolder.Refused)
            Debug.LogWarning("[Mods] not applied: "+lsSkipped);
        if(lOFolder.Problem!=null)
            Debug.LogWarning("[Mods] "+lOFolder.Problem);
        return lOFolder.Root;
    }

    /// <summary>What a save carries: one record line for each pinned package whose
    /// id and version were applied to the game's built files; empty while none were
    /// built.</summary>
    public static string[] SaveRecord(IUWGameProfile pOGame)
    {
        List<string> lOPackages=new List<string>();
        UWModGameFiles lOFolder=GameFiles(pOGame);
        List<UWModCatalog.Entry> lOPinned;
        if(lOFolder==null || !msPinned.TryGetValue(GameId(pOGame),out lOPinned))
            return lOPackages.ToArray();
        foreach(UWModCatalog.Entry lOEntry in lOPinned)
        {
            // A package is recorded only if its "id version" entry, with "?" for a missing
            // version, is among the applied ones.
            if(lOFolder.Applied.Contains(lOEntry.Id+" "+(lOEntry.Manifest.Version ?? "?")))
                lOPackages.Add(UWModSaveRecord.Line(lOEntry.Id,lOEntry.Manifest.Version ?? "?",
                                                    lOEntry.Manifest.Name));
        }
        return lOPackages.ToArray();
    }

    /// <summary>Compares a saved record against the current one. Returns null when they
    /// are the same (or nothing was saved), else the lines worth showing the player.</summary>
    public static List<string> SaveDifference(string[] psSaved,IUWGameProfile pOGame)
    {
        // Only null skips the comparison. An empty saved record is still compared against the
        // installed one.
        if(psSaved==null)
            return null; // nothing to compare: an old save, or no mods involved
        List<UWModSaveRecord.Package> lOSaved=UWModSaveRecord.Parse(psSaved);
        List<UWModSaveRecord.Package> lOInstalled=UWModSaveRecord.Parse(SaveRecord(pOGame));
        List<UWModSaveRecord.Package> lOMissing,lONew;
        // Compare returns false when the two records match, and then nothing is shown.
        if(!UWModSaveRecord.Compare(lOSaved,lOInstalled,out lOMissing,out lONew))
            return null;
        List<string> lOShown=new List<string>();
        lOShown.Add(UWText.T("msg.mods.save_differs"));
        if(lOMissing.Count>0)
            lOShown.Add(UWText.F("msg.mods.save_missing",string.Join(", ",lOMissing.ConvertAll(
                (UWModSaveRecord.Package pOPackage) => pOPackage.Shown))));
        if(lONew.Count>0)
            lOShown.Add(UWText.F("msg.mods.save_new",string.Join(", ",lONew.ConvertAll(
                (UWModSaveRecord.Package pOPackage) => pOPackage.Shown))));
        foreach(string lsLine in lOShown)
            Debug.Log("[Mods] "+lsLine);
        return lOShown;
    }

    /// <summary>The built folder of the game's mod files, or null while none was built.</summary>
    public static UWModGameFiles GameFiles(IUWGameProfile pOGame)
    {
        UWModGameFiles lOFiles;
        return msGameFiles.TryGetValue(GameId(pOGame),out lOFiles) ? lOFiles : null;
    }

    /// <summary>The name a game's record is kept under: its ModId - one lookup
    /// everywhere.</summary>
    public static string GameId(IUWGameProfile pOGame)
    {
        // A null game throws instead of reading or writing a record under a null key.
        return (pOGame ?? throw new ArgumentNullException(nameof(pOGame),"name the game")).ModId;
    }

    #endregion

    private static float msfScanned=-100f;

    // packages pinned, keys and built files per game: switching between games keeps
    // each game's own
    private static readonly Dictionary<string,List<UWModCatalog.Entry>> msPinned=
        new Dictionary<string,List<UWModCatalog.Entry>>();
    private static readonly Dictionary<string,string> msPinnedKey=
        new Dictionary<string,string>();
    private static readonly Dictionary<string,UWModGameFiles> msGameFiles=
        new Dictionary<string,UWModGameFiles>();
}
