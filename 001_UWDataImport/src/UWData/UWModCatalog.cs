using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UWDataImport.UWData
{
  // A folder of mods, as the catalog the launcher shows.
  //
  // Each entry is scanned and validated here, off the disk. The folder is walked
  // at its top, and one level further down, so a collection of mods in one folder
  // and a folder per mod both work - a folder holding a mod.json is the mod; a
  // folder holding mod folders is a collection of them. Zip and .uwmod files are
  // taken as mods too.
  public sealed class UWModCatalog
  {
    public const int ReadmeLimit = 10000;
    public string Folder { get; private set; }

    public sealed class Entry
    {
      public UWModSource Source;
      public UWModManifest Manifest;
      public string Id { get { return Manifest.Id; } }
      public override string ToString()
      {
        return Manifest.Id + " " + (Manifest.Version ?? "?") + " (" + Path.GetFileName(
          Source.Location.TrimEnd('/', '\\')) + ")";
      }
      // The mod's readme, with line ends made plain and cut to ReadmeLimit characters.
      public string Readme() { bool b; return Readme(out b); }
      public string Readme(out bool pbMarkdown)
      {
        pbMarkdown = false;
        foreach (string n in Source.ListFiles())
        {
          // Only names with no '/' count as being at the root.
          if (n.Contains("/")) continue;   // only the readme at the root
          string sName = n.ToLowerInvariant();
          if (sName != "readme.md" && sName != "readme.txt" && sName != "readme") continue;
          string sText = Source.ReadAllText(n);
          // A blank readme is passed over, so a later candidate or the description can still be
          // used. When several readmes exist, the order ListFiles gives decides which one wins.
          if (string.IsNullOrWhiteSpace(sText)) continue;
          pbMarkdown = sName == "readme.md";
          return _Cut(sText);
        }
        // No file: the manifest's own description stands in.
        return string.IsNullOrWhiteSpace(Manifest.Description) ? null : _Cut(Manifest.Description);
      }
      private static string _Cut(string psText)
      {
        psText = psText.Replace("\r\n", "\n");
        // Line ends are made plain before the cut, so the limit counts "\n" once. A
        // 12000-character text keeps its first 10000 characters and then gets "\n...".
        return psText.Length <= ReadmeLimit ? psText : psText.Substring(0, ReadmeLimit) + "\n...";
      }
    }

    // A folder the launcher could not take as a mod, and why - so a mod that
    // is broken looks broken, rather than the catalog quietly having one fewer.
    public sealed class Broken
    {
      public string Name;
      public string Location;
      public BrokenKind Kind;
      public string Why;
    }
    public enum BrokenKind { NoManifest, BadManifest, NoId, BadZip }
    public List<Entry> Loaded { get; } = new List<Entry>();
    public List<string> Refused { get; } = new List<string>();
    public List<string> Warnings { get; } = new List<string>();
    public UWModOrder Order { get; private set; } = new UWModOrder();
    // What was found and accounted for - both kinds together, for listing.
    public List<Entry> All { get; } = new List<Entry>();
    public List<Entry> Disabled { get; } = new List<Entry>();
    public List<Broken> BrokenMods { get; } = new List<Broken>();
    /// <summary>
    /// These are the Refused lines written by _Refuse. _Broken never adds to it, which is how
    /// Unreadable tells the two kinds apart.
    /// </summary>
    readonly HashSet<string> mOModLines = new HashSet<string>(StringComparer.Ordinal);
    // Why each mod is not loaded, by id.
    readonly Dictionary<string, string> mOReasons = new Dictionary<string, string>(StringComparer.Ordinal);
    // The conflicts found for each game, by mod id.
    readonly Dictionary<string, Dictionary<string, Conflict>> mOConflicts =
      new Dictionary<string, Dictionary<string, Conflict>>(StringComparer.Ordinal);
    private void _Broken(string psName, string psLocation, BrokenKind peKind, string psWhy)
    {
      Refused.Add(psName + ": " + psWhy);
      BrokenMods.Add(new Broken { Name = psName, Location = psLocation, Kind = peKind, Why = psWhy });
    }
    // The refusals that are not about a mod that was read - the ones for what
    // could not be read as a mod at all.
    public List<string> Unreadable
    {
      get { return Refused.FindAll(psLine => !mOModLines.Contains(psLine)); }
    }
    public string ReasonOf(string psId)
    {
      string sWhy;
      return mOReasons.TryGetValue(psId, out sWhy) ? sWhy : null;
    }
    // A location as a path inside the catalog's folder, with forward slashes;
    // one outside it is returned as it is.
    public string WhereInFolder(string psLocation)
    {
      if (string.IsNullOrEmpty(psLocation) || string.IsNullOrEmpty(Folder)) return psLocation;
      string sRoot = Folder.TrimEnd('/', '\\');
      // The prefix test ignores case. With Folder "C:\Mods\" and a location of "C:\Mods\pack\a",
      // the result is "pack/a".
      if (!psLocation.StartsWith(sRoot, StringComparison.OrdinalIgnoreCase)) return psLocation;
      return psLocation.Substring(sRoot.Length).TrimStart('/', '\\').Replace('\\', '/');
    }
    public bool IsDisabled(string psId)
    {
      return Order.Disabled.Contains(psId);
    }
    public static UWModCatalog Scan(string psFolder)
    {
      UWModCatalog oCatalog = new UWModCatalog { Folder = psFolder };
      // A missing folder gives an empty catalog with no warning, and the default order.
      if (string.IsNullOrEmpty(psFolder) || !Directory.Exists(psFolder)) return oCatalog;
      // Found first, ordered, and only then loaded - so the order a screen lists
      // in and the order effects stack in are the same thing, settled once.
      List<Entry> oFound = new List<Entry>();
      string sFail;
      // The order is read before scanning because _Resolve sorts and switches mods off by it.
      oCatalog.Order = UWModOrder.Read(psFolder, out sFail);
      // A problem reading the order is kept as a warning.
      if (sFail != null) oCatalog.Warnings.Add(sFail);
      oCatalog._ScanLevel(psFolder, oFound, true);
      oCatalog._Resolve(oFound);
      return oCatalog;
    }
    private void _ScanLevel(string psFolder, List<Entry> pOFound, bool pbDescend)
    {
      string[] oDirs, oFiles;
      try
      {
        oDirs = Directory.GetDirectories(psFolder);
        oFiles = Directory.GetFiles(psFolder);
      }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
      {
        // An unreadable folder becomes a warning, and its sibling folders are still walked.
        Warnings.Add(psFolder + ": " + e.Message);
        return;
      }
      // Sorting keeps the found order the same on every file system. _Resolve depends on this when
      // it keeps the first of two duplicates.
      Array.Sort(oDirs, StringComparer.OrdinalIgnoreCase);
      Array.Sort(oFiles, StringComparer.OrdinalIgnoreCase);
      foreach (string sDir in oDirs)
      {
        // A folder holding a mod.json is never searched further down. Second-level calls pass
        // false, so the walk stops two levels deep.
        if (File.Exists(Path.Combine(sDir, "mod.json"))) _Add(UWModSource.Folder(sDir), pOFound);
        else if (pbDescend) _ScanLevel(sDir, pOFound, false);
      }
      foreach (string sFile in oFiles)
      {
        string sExt = Path.GetExtension(sFile);
        if (!string.Equals(sExt, ".zip", StringComparison.OrdinalIgnoreCase)
          && !string.Equals(sExt, ".uwmod", StringComparison.OrdinalIgnoreCase)) continue;
        UWModSource oZip = UWModSource.Zip(sFile);
        // Zip returns null for an archive it cannot open, and that is recorded as broken instead
        // of being dropped.
        if (oZip == null)
          _Broken(Path.GetFileName(sFile), sFile, BrokenKind.BadZip, "the zip cannot be read");
        else
          _Add(oZip, pOFound);
      }
    }
    private void _Add(UWModSource pOSource, List<Entry> pOFound)
    {
      string sName = Path.GetFileName(pOSource.Location.TrimEnd('/', '\\'));
      string sJson = pOSource.ReadAllText("mod.json");
      if (sJson == null)
      {
        _Broken(sName, pOSource.Location, BrokenKind.NoManifest, "no mod.json");
        return;
      }
      string sError;
      UWModManifest oManifest = UWModManifest.Parse(sJson, out sError);
      if (oManifest == null)
      {
        _Broken(sName, pOSource.Location, BrokenKind.BadManifest, "mod.json " + sError);
        return;
      }
      // Editor packages follow the looser id rule, so the refusal text has to match whichever rule
      // was applied.
      bool bValid = oManifest.IsEditorPackage
        ? UWModManifest.IsValidEditorId(oManifest.Id)
        : UWModManifest.IsValidId(oManifest.Id);
      if (!bValid)
      {
        _Broken(sName, pOSource.Location, BrokenKind.NoId, oManifest.IsEditorPackage
          ? "no id (any text, no control characters, at most 200 characters)"
          : "no valid id (lower case letters, digits, '-' and '.')");
        return;
      }
      pOFound.Add(new Entry { Source = pOSource, Manifest = oManifest });
    }
    private void _Resolve(List<Entry> oFound)
    {
      Dictionary<string, Entry> oSeen = new Dictionary<string, Entry>(StringComparer.Ordinal);
      foreach (Entry b in oFound)
      {
        Entry oHave;
        if (!oSeen.TryGetValue(b.Id, out oHave))
        {
          oSeen[b.Id] = b;
          continue;
        }
        // A folder is how a mod is developed; its zip is the same mod as it
        // shipped. Where both turn up, the folder is the one that is used -
        // it is the one a person can see, open and change - and the zip is
        // left out rather than offered as if it were a second mod.
        Entry oKeep = oHave.Source.IsZip && !b.Source.IsZip ? b : oHave;
        // oSet is the entry that is left out.
        Entry oSet = oKeep == oHave ? b : oHave;
        oSeen[b.Id] = oKeep;
        Warnings.Add(b.Id + ": found twice - " + oKeep + " used, " + oSet + " left out");
      }
      All.AddRange(oSeen.Values);
      // Sorted by the chosen order, so listings are the same every run.
      All.Sort((pOA, pOB) => Order.Compare(pOA.Id, pOB.Id));
      // Who is off is decided first, because a mod that is off is simply not
      // there - it is neither loaded nor "refused", and everything that asks
      // which mods are here then agrees without having to know why a mod is
      // not part of the set.
      Dictionary<string, Entry> oAlive = new Dictionary<string, Entry>(oSeen, StringComparer.Ordinal);
      foreach (Entry b in All)
      {
        // A switched-off mod gets a reason but is never added to Refused.
        if (Order.Disabled.Contains(b.Id))
        {
          oAlive.Remove(b.Id);
          Disabled.Add(b);
          mOReasons[b.Id] = "switched off";
        }
      }
      // A mod is kept only if everything it requires is loaded and new enough.
      // Repeated, because a mod gone because of what it required can be what
      // another mod needed in turn - each pass removes the ones whose
      // requirements were not covered, so it runs out when nothing more falls.
      bool bGone = true;
      while (bGone)
      {
        bGone = false;
        // The values are copied because entries are removed while looping.
        foreach (Entry b in new List<Entry>(oAlive.Values))
        {
          string sWhy = _MissingFrom(b, oAlive);
          if (sWhy != null)
          {
            oAlive.Remove(b.Id);
            _Refuse(b, sWhy);
            bGone = true;
          }
        }
      }
      // Each mod left is put after everything it requires, visiting the ids
      // in the chosen order, which makes the loaded list.
      List<string> oIds = new List<string>(oAlive.Keys);
      oIds.Sort(Order.Compare);
      HashSet<string> oDone = new HashSet<string>(StringComparer.Ordinal);
      HashSet<string> oVisiting = new HashSet<string>(StringComparer.Ordinal);
      HashSet<string> oInRing = new HashSet<string>(StringComparer.Ordinal);
      foreach (string sId in oIds) _Visit(sId, oAlive, oDone, oVisiting, oInRing);
      // A ring is refused outright rather than loaded unordered: a dependency
      // cannot be satisfied after the mod doing the satisfying, and two mods
      // each requiring the other are not a rare mistake.
      foreach (string sId in oIds)
      {
        if (oInRing.Contains(sId))
        {
          // Each member of a ring, and each mod that led into one, is refused once, in the chosen
          // order.
          _Refuse(oAlive[sId], "its requirements form a ring");
        }
      }
      Loaded.RemoveAll(pOEntry => oInRing.Contains(pOEntry.Id));
      // A mod whose requirement fell out with the ring. Going through the
      // ring first means a requirement that was satisfied only by what is being
      // refused is not considered here - that mod is refused for the ring, which
      // is the true reason, and is not also said to have a missing requirement.
      bool bGoneLater = true;
      while (bGoneLater)
      {
        bGoneLater = false;
        HashSet<string> oLeft = new HashSet<string>(StringComparer.Ordinal);
        foreach (Entry b in Loaded) oLeft.Add(b.Id);
        // The loop walks backwards so RemoveAt does not skip the next entry. oLeft is taken at the
        // start of each pass, so a removal is noticed on the next pass.
        for (int i = Loaded.Count - 1; i >= 0; i--)
        {
          foreach (UWModManifest.Requirement b2 in Loaded[i].Manifest.Requires)
          {
            if (!oLeft.Contains(b2.Id))
            {
              _Refuse(Loaded[i], "needs " + b2 + ", which is not loaded");
              Loaded.RemoveAt(i);
              bGoneLater = true;
              // Only the first unmet requirement is reported, so each mod is refused once.
              break;
            }
          }
        }
      }
    }
    // Both lists of a refusal, kept in step: the structured reason a screen
    // lays out, and the line the catalog has always put in Refused.
    private void _Refuse(Entry pOEntry, string psWhy)
    {
      Refused.Add(pOEntry + ": " + psWhy);
      mOModLines.Add(pOEntry + ": " + psWhy);
      mOReasons[pOEntry.Id] = psWhy;
    }
    // The reason a mod is not loaded, when one can be given: it requires
    // itself, something not there, or something too old. null when every
    // requirement is met.
    private string _MissingFrom(Entry pOEntry, Dictionary<string, Entry> pOAlive)
    {
      foreach (UWModManifest.Requirement b in pOEntry.Manifest.Requires)
      {
        if (b.Id == pOEntry.Id) return "it requires itself";
        Entry oFound;
        if (!pOAlive.TryGetValue(b.Id, out oFound))
        {
          // Off is not missing: a person switching something off should be
          // told it was them, not be shown a mod as broken.
          string sFail = Order.Disabled.Contains(b.Id)
            ? ", which is switched off" : ", which is not loaded";
          return "needs " + b + sFail;
        }
        // A requirement with no LowestVersion accepts any version, including none.
        if (b.LowestVersion != null
          && UWModManifest.CompareVersions(oFound.Manifest.Version, b.LowestVersion) < 0)
        {
          return "needs " + b + ", found " + (oFound.Manifest.Version ?? "no version");
        }
      }
      return null;
    }
    // Put a mod after everything it requires, appending to Loaded as it
    // unwinds - so Loaded is in apply order and nothing nests a second way.
    // A mod already finished is left alone; one reached again while
    // unfinished is a ring, and every mod on the way back round is marked.
    private void _Visit(string psId, Dictionary<string, Entry> pOAlive,
      HashSet<string> pODone, HashSet<string> pOVisiting, HashSet<string> pOInRing)
    {
      // Checking Done first means a mod reached by two paths is added to Loaded only once.
      if (pODone.Contains(psId)) return;
      if (pOVisiting.Contains(psId))
      {
        // Everything from where this was first entered back to here is the
        // loop - it, and each mod that led into it.
        foreach (string s in pOVisiting) pOInRing.Add(s);
        return;
      }
      pOVisiting.Add(psId);
      // Requirements are visited in the chosen order.
      List<string> oNeeds = new List<string>();
      foreach (UWModManifest.Requirement b in pOAlive[psId].Manifest.Requires) oNeeds.Add(b.Id);
      oNeeds.Sort(Order.Compare);
      foreach (string s in oNeeds) _Visit(s, pOAlive, pODone, pOVisiting, pOInRing);
      pOVisiting.Remove(psId);
      pODone.Add(psId);
      // A mod is appended only after all of its requirements have been visited, so they come
      // before it in Loaded.
      if (!pOInRing.Contains(psId)) Loaded.Add(pOAlive[psId]);
    }
    // A mod that ships the same files as an earlier mod, as described at each entry.
    public sealed class Conflict
    {
      public Entry With;                               // the earlier mod it clashes with
      public List<string> Files = new List<string>();           // files this mod shares with it
    }
    // Cached per game: the catalog does not change once built.
    public Conflict ConflictOf(string psGame, string psId)
    {
      Dictionary<string, Conflict> oMap;
      if (!mOConflicts.TryGetValue(psGame, out oMap))
      {
        oMap = new Dictionary<string, Conflict>(StringComparer.Ordinal);
        // Each editor package for this game is checked, in load order, against
        // the files of the clean packages before it.
        Dictionary<string, Entry> oByDest = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        foreach (Entry oEntry in Loaded)
        {
          if (!oEntry.Manifest.IsEditorPackage || !oEntry.Manifest.IsFor(psGame)) continue;
          string sJson = oEntry.Source.ReadAllText("mod.json");
          // A manifest that cannot be read or parsed skips that package. The parse error is thrown
          // away.
          List<UWModFileChange> oChanges = sJson == null ? null : UWModFileChange.ParseAll(sJson, psGame, out _);
          if (oChanges == null) continue;
          Conflict oFound = null;
          foreach (UWModFileChange b in oChanges)
          {
            Entry oOther;
            if (!oByDest.TryGetValue(b.Path, out oOther)) continue;
            // Only the first earlier mod it clashes with is recorded. Files shared with any other
            // mod are not listed.
            if (oFound == null) oFound = new Conflict { With = oOther };
            if (oOther == oFound.With) oFound.Files.Add(b.Path);
          }
          if (oFound != null)
          {
            oFound.Files.Sort(StringComparer.OrdinalIgnoreCase);
            oMap[oEntry.Id] = oFound;
          }
          else
          {
            // A clean package's files are what any LATER mod is compared
            // against; one already in a conflict is held out of it, so
            // two mods that both clash with the first cannot print each
            // other as well.
            foreach (UWModFileChange b in oChanges) oByDest[b.Path] = oEntry;
          }
        }
        mOConflicts[psGame] = oMap;
      }
      Conflict oOut;
      return oMap.TryGetValue(psId, out oOut) ? oOut : null;
    }
    // The mods in this game's set, in apply order - the one a conversion is
    // about to be run under. A mod not for this game is not in the set.
    public UWModSet SetFor(string psGame)
    {
      List<Entry> oMods = new List<Entry>();
      // Loaded is already in apply order, and filtering does not change that order.
      foreach (Entry b in Loaded) if (b.Manifest.IsFor(psGame)) oMods.Add(b);
      return new UWModSet(oMods);
    }
    // What was found and what was not, as lines - for output that wants to
    // show it rather than just act on it.
    public List<string> Describe()
    {
      List<string> oLines = new List<string>();
      oLines.Add(Loaded.Count == 0 ? "Mods: none" : "Mods: " + Loaded.Count + " loaded");
      foreach (Entry b in Loaded) oLines.Add("  " + b);
      foreach (string sLine in Refused) oLines.Add("  not loaded: " + sLine);
      foreach (string sLine in Warnings) oLines.Add("  " + sLine);
      return oLines;
    }
  }
}
