/*
 * Looks up recorded music files that replace game tracks, named by a two-character track number,
 * in a folder. Find returns the path for one track, and Count reports how many distinct valid
 * tracks the folder holds. IsChangedByMods reports whether a changed-file list includes the
 * track's XMI file under either SOUND prefix variant. Folder listing goes through fFiles, which
 * turns listing errors into an empty result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UWDataImport.UWData;

namespace UWDataImport.Audio
{
  public static class UWMusicRecordings
  {
    public const string FolderName = "Music";

    public static readonly string[] Extensions = new string[] { ".ogg", ".wav" };

    public static string BaseName(string psNumber)
    { return psNumber; }

    public static bool IsChangedByMods(IEnumerable<string> psChanged,
                                       UWGame peGame, string psNumber)
    {
      if(psChanged == null || string.IsNullOrEmpty(psNumber)) return false;
      // Both prefix variants are built so that a changed path matches either one, compared
      // case-insensitively.
      string lsFullName = "SOUND/" + UWSoundsDat.MusicPrefix(peGame, true)
                          + psNumber + ".XMI";
      string lsOtherName = "SOUND/" + UWSoundsDat.MusicPrefix(peGame, false)
                           + psNumber + ".XMI";
      foreach(string lsPath in psChanged)
        if(string.Equals(lsPath, lsFullName, StringComparison.OrdinalIgnoreCase)
           || string.Equals(lsPath, lsOtherName,
                            StringComparison.OrdinalIgnoreCase))
          return true;
      return false;
    }

    public static string Find(string psFolder, string psNumber)
    {
      if(string.IsNullOrEmpty(psFolder) || string.IsNullOrEmpty(psNumber)
         || !Directory.Exists(psFolder))
        return null;
      string lsBase = BaseName(psNumber);
      string[] lsFiles = fFiles(psFolder);
      // The extension loop is outer, so a .ogg file wins over a .wav for the same track.
      foreach(string lsExtension in Extensions)
        foreach(string lsFile in lsFiles)
          if(string.Equals(Path.GetFileName(lsFile), lsBase + lsExtension,
                           StringComparison.OrdinalIgnoreCase))
            return lsFile;
      return null;
    }

    public static int Count(string psFolder)
    {
      if(string.IsNullOrEmpty(psFolder) || !Directory.Exists(psFolder))
        return 0;
      // One flag per digit pair, 8 × 8, so one track present with both extensions is counted once.
      bool[] lbFound = new bool[64];
      int liCount = 0;
      foreach(string lsFile in fFiles(psFolder))
      {
        string lsName = Path.GetFileNameWithoutExtension(lsFile);
        string lsExtension = Path.GetExtension(lsFile);
        // Only names with exactly two characters and a listed extension, in any case, are
        // considered.
        if(lsName.Length != 2
           || Array.FindIndex(Extensions, psKnown
                => string.Equals(psKnown, lsExtension,
                                 StringComparison.OrdinalIgnoreCase)) < 0)
          continue;
        // Both characters must be digits 0 to 7; for example "35" gives liMain 3 and liSub 5, so
        // flag index 3 << 3 | 5 = 29.
        int liMain = lsName[0] - '0', liSub = lsName[1] - '0';
        if(liMain < 0 || liMain > 7 || liSub < 0 || liSub > 7
           || lbFound[liMain << 3 | liSub])
          continue;
        lbFound[liMain << 3 | liSub] = true;
        liCount++;
      }
      return liCount;
    }

    /// <summary>
    /// Listing errors yield an empty array, so Find returns null and Count returns 0 instead of
    /// throwing.
    /// </summary>
    private static string[] fFiles(string psFolder)
    {
      try
      { return Directory.GetFiles(psFolder); }
      catch(Exception)
      { return new string[0]; }
    }
  }
}
