using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
  /// <summary>
  /// Puts the pixels a mod's pictures folder has onto the pictures of the game
  /// (UWPictureExtension does the composing).
  /// </summary>
  public sealed class UWPictureExtensions
  {
    /// <summary>The folder a mod has its pictures in.</summary>
    public const string PicturesFolder = "pictures";

    /// <summary>Where in UW1's weapon pictures the left-hand ones begin.</summary>
    public const int Uw1LeftHand = 112;

    /// <summary>One past UW1's last weapon picture.</summary>
    public const int Uw1WeaponPictures = 224;

    private readonly UWGame meGame;
    private readonly Func<UWTexture.TextureTypes, int, UWTexture> mOriginal;

    private readonly Dictionary<(UWTexture.TextureTypes, int), Source> mOSources = new Dictionary<(UWTexture.TextureTypes, int), Source>();
    /// <summary>
    /// Failed pictures are kept as null too, so each is tried once and its problem reported once.
    /// </summary>
    private readonly Dictionary<(UWTexture.TextureTypes, int), UWExtendedPicture> mOMade = new Dictionary<(UWTexture.TextureTypes, int), UWExtendedPicture>();
    private readonly Dictionary<(string, string), UWPictureExtension.Shifts> mOShifts = new Dictionary<(string, string), UWPictureExtension.Shifts>();
    private readonly List<string> mOProblems = new List<string>();
    private readonly List<string> mOCredits = new List<string>();
    /// <summary>
    /// Guards mOProblems and mOMade. The shift cache is only reached from Get, inside this lock.
    /// </summary>
    private readonly object mOLock = new object();

    /// <param name="pOSet">The set of mods - null, when there are none.</param>
    /// <param name="peGame">The game the pictures are of.</param>
    /// <param name="pOriginal">Fetches the game's picture.</param>
    public UWPictureExtensions(UWModSet pOSet, UWGame peGame, Func<UWTexture.TextureTypes, int, UWTexture> pOriginal)
    {
      meGame = peGame;
      mOriginal = pOriginal;
      // Without a set the key is empty and no picture is extended.
      Key = pOSet?.Key ?? string.Empty;

      if (pOSet == null) return;

      string lsPrefix = PicturesFolder + "/" + GameFolder(peGame) + "/";

      foreach (UWModCatalog.Entry lOEntry in pOSet.Mods)
      {
        bool lbFound = false;

        foreach (string lsPath in lOEntry.Source.ListFiles())
        {
          if (!lsPath.StartsWith(lsPrefix, StringComparison.OrdinalIgnoreCase)) continue;

          string[] lsParts = lsPath.Substring(lsPrefix.Length).Split('/');

          // Deeper or shallower paths are passed over without a problem.
          if (lsParts.Length != 2) continue;
          if (string.Equals(lsParts[1], "extend.json", StringComparison.OrdinalIgnoreCase)) continue;
          if (!lsParts[1].EndsWith(".png", StringComparison.OrdinalIgnoreCase)) continue;

          // This is the name without ".png", so 1A.png is picture 0x1A.
          string lsName = lsParts[1].Substring(0, lsParts[1].Length - 4);

          // A .png in a folder that is no picture file, or one whose name is no hex index, is
          // reported but does not stop the scan.
          if (!TryParseFile(lsParts[0], out UWTexture.TextureTypes leType) ||
              !UWPictureExtension.TryParseIndex(lsName, out int liIndex))
          {
            fProblem(string.Format("{0}: {1} is no picture of the game's .GR files", lOEntry.Id, lsPath));
            continue;
          }

          // A later mod overwrites an earlier one's file for the same picture, though both stay in
          // the credits.
          mOSources[(leType, liIndex)] = new Source()
                                         {
                                           Mod = lOEntry,
                                           Path = lsPath,
                                           Folder = lsPath.Substring(0, lsPath.LastIndexOf('/'))
                                         };

          lbFound = true;
        }

        if (lbFound)
        {
          // One unzipped mod with pictures is enough to set FromFolder.
          if (!lOEntry.Source.IsZip) FromFolder = true;

          string lsCredit = lOEntry.Manifest.Credit ?? lOEntry.Manifest.Name ?? lOEntry.Id;

          if (!mOCredits.Contains(lsCredit)) mOCredits.Add(lsCredit);
        }
      }
    }

    /// <summary>The set's key.</summary>
    public string Key { get; }

    /// <summary>How many pictures the mods' folders extend.</summary>
    public int Count => mOSources.Count;

    /// <summary>The credits of the mods that extend pictures.</summary>
    public IReadOnlyList<string> Credits => mOCredits;

    /// <summary>The problems found so far.</summary>
    public List<string> Problems
    {
      get
      {
        lock (mOLock)
        {
          // A copy, so callers can read it while other threads add problems.
          return new List<string>(mOProblems);
        }
      }
    }

    /// <summary>The subfolder of a mod's pictures folder that has a game's pictures.</summary>
    public static string GameFolder(UWGame peGame)
    {
      return UWGameProfiles.Of(peGame).ModPictureFolder;
    }

    /// <summary>
    /// Whether a folder name is the name of one of the game's .GR files (3DWIN.GR for THRREDWIN) that
    /// is no screen.
    /// </summary>
    public static bool TryParseFile(string psFolder, out UWTexture.TextureTypes peType)
    {
      peType = UWTexture.TextureTypes.THRREDWIN;

      if (string.IsNullOrEmpty(psFolder) ||
          !psFolder.EndsWith(".GR", StringComparison.OrdinalIgnoreCase)) return false;

      string lsStem = psFolder.Substring(0, psFolder.Length - 3).ToUpperInvariant();

      if (lsStem == "3DWIN") lsStem = UWTexture.TextureTypes.THRREDWIN.ToString();

      // The name must match the enum's spelling exactly. Enum.TryParse also takes numbers and
      // comma lists, which the comparison turns away. Screens are never a folder for extension.
      return Enum.TryParse(lsStem, false, out peType) && lsStem == peType.ToString() &&
             !UWPicturePack.IsScreen(peType);
    }

    /// <summary>Whether any of the pictures came from a folder rather than from a zip file.</summary>
    public bool FromFolder { get; private set; }

    /// <summary>Makes every picture the mods extend, UW1's mirrored left-hand weapons included.</summary>
    /// <returns>How many pictures were made.</returns>
    public int ComposeAll()
    {
      List<(UWTexture.TextureTypes, int)> lyPictures = new List<(UWTexture.TextureTypes, int)>(mOSources.Keys);

      if (meGame == UWGame.Uw1)
      {
        // Left-hand index 112 + n mirrors right-hand n. Only those whose right-hand picture has a
        // file, and which have no file of their own, are added.
        for (int liIndex = Uw1LeftHand; liIndex < Uw1WeaponPictures; liIndex++)
        {
          if (fTwin(UWTexture.TextureTypes.WEAPONS, liIndex, out _)) lyPictures.Add((UWTexture.TextureTypes.WEAPONS, liIndex));
        }
      }

      int liMade = 0;

      foreach ((UWTexture.TextureTypes peType, int piIndex) in lyPictures)
      {
        if (Get(peType, piIndex) != null) liMade++;
      }

      return liMade;
    }

    /// <summary>Whether the mods extend the picture.</summary>
    public bool Has(UWTexture.TextureTypes peType, int piIndex)
    {
      return mOSources.ContainsKey((peType, piIndex)) || fTwin(peType, piIndex, out _);
    }

    /// <summary>
    /// The picture with the mods' pixels over it - or null when they have nothing for it or it
    /// cannot be made.  Made once and kept.
    /// </summary>
    public UWExtendedPicture Get(UWTexture.TextureTypes peType, int piIndex)
    {
      // Checked outside the lock; it only reads sources fixed by the constructor.
      if (!Has(peType, piIndex)) return null;

      lock (mOLock)
      {
        // A cached null is returned as well, so a failed picture is not made again.
        if (mOMade.TryGetValue((peType, piIndex), out UWExtendedPicture lOMade)) return lOMade;

        lOMade = fMake(peType, piIndex);
        mOMade[(peType, piIndex)] = lOMade;

        return lOMade;
      }
    }

    private UWExtendedPicture fMake(UWTexture.TextureTypes peType, int piIndex)
    {
      UWTexture lOOriginal = fOriginal(peType, piIndex);
      if (lOOriginal == null) return null;

      //  A left-hand weapon without a picture of its own: the right-hand one's pixels, mirrored.
      bool lbMirrored = !mOSources.TryGetValue((peType, piIndex), out Source lOSource);
      int liOriginalIndex = piIndex;

      if (lbMirrored)
      {
        // liOriginalIndex becomes the right-hand index, and Has already made sure that picture has
        // a file.
        fTwin(peType, piIndex, out liOriginalIndex);
        lOSource = mOSources[(peType, liOriginalIndex)];
      }

      string lsWhat = lOSource.Mod.Id + ": " + lOSource.Path;

      UWPngReader.Image lOImage = UWPngReader.Read(lOSource.Mod.Source.ReadAllBytes(lOSource.Path), out string lsError);

      if (lOImage == null)
      {
        fProblem(lsWhat + " - " + (lsError ?? "cannot be read"));
        return null;
      }

      // The shifts are those of the right-hand file's folder, and they are looked up by its index.
      UWPictureExtension.Shifts lOShifts = fShifts(lOSource);

      // A broken extend.json has already been reported by fShifts.
      if (lOShifts == null) return null;

      (int liLeft, int liTop) = lOShifts.For(liOriginalIndex, lOImage);

      UWColor32[] lyPixels = lOImage.Pixels;
      int liShiftedLeft = liLeft;

      if (lbMirrored)
      {
        // The shift describes the right-hand picture. Its width, not the left-hand one's, decides
        // where the original lands after mirroring.
        UWTexture lORight = fOriginal(peType, liOriginalIndex);

        if (lORight == null) return null;

        lyPixels = UWPictureExtension.Mirror(lyPixels, lOImage.Width, lOImage.Height, liLeft, lORight.Width, out liShiftedLeft);
      }

      UWExtendedPicture lOExtended = UWPictureExtension.Compose(lOOriginal, lyPixels, lOImage.Width, lOImage.Height,
                                                                liShiftedLeft, liTop, out string lsProblem);

      if (lOExtended == null) fProblem(lsWhat + " - " + lsProblem);

      if (lOExtended != null)
      {
        lOExtended.ModId = lOSource.Mod.Id;
        lOExtended.Mirrored = lbMirrored;
      }

      return lOExtended;
    }

    /// <summary>Whether the picture is a UW1 left-hand weapon picture the mods do not have, whose right-hand one they have.</summary>
    private bool fTwin(UWTexture.TextureTypes peType, int piIndex, out int piRight)
    {
      // piRight is set even when this returns false.
      piRight = piIndex - Uw1LeftHand;

      // A left-hand picture with a file of its own is taken from that file, not mirrored.
      return meGame == UWGame.Uw1 &&
             peType == UWTexture.TextureTypes.WEAPONS &&
             piIndex >= Uw1LeftHand && piIndex < Uw1WeaponPictures &&
             !mOSources.ContainsKey((peType, piIndex)) &&
             mOSources.ContainsKey((peType, piRight));
    }

    private UWTexture fOriginal(UWTexture.TextureTypes peType, int piIndex)
    {
      try
      {
        // Only a missing picture becomes a problem and null; other exceptions pass through.
        return mOriginal?.Invoke(peType, piIndex);
      }
      catch (Exception lEX) when (lEX is ArgumentOutOfRangeException || lEX is KeyNotFoundException || lEX is IndexOutOfRangeException)
      {
        fProblem(string.Format("{0} {1:X3}: the game has no such picture", peType, piIndex));
        return null;
      }
    }

    private UWPictureExtension.Shifts fShifts(Source pOSource)
    {
      (string, string) liKey = (pOSource.Mod.Id, pOSource.Folder);

      // There is one lookup per mod and folder. A null after a parse error is cached too, so the
      // file is parsed only once.
      if (mOShifts.TryGetValue(liKey, out UWPictureExtension.Shifts lOShifts)) return lOShifts;

      string lsJson = pOSource.Mod.Source.ReadAllText(pOSource.Folder + "/extend.json");

      if (lsJson == null)
      {
        // This instance is shared by every folder without extend.json, so a change to it reaches
        // all of them.
        lOShifts = UWPictureExtension.NoShifts;
      }
      else
      {
        lOShifts = UWPictureExtension.ParseShifts(lsJson, out string lsError);

        if (lOShifts == null) fProblem(pOSource.Mod.Id + ": " + pOSource.Folder + "/extend.json - " + lsError);
      }

      mOShifts[liKey] = lOShifts;

      return lOShifts;
    }

    private void fProblem(string psProblem)
    {
      lock (mOLock)
      {
        // The same message is recorded only once.
        if (!mOProblems.Contains(psProblem)) mOProblems.Add(psProblem);
      }
    }

    #region Nested

    private sealed class Source
    {
      public UWModCatalog.Entry Mod;
      public string Path;
      public string Folder;
    }

    #endregion
  }
}
