using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UWDataImport.UWData;

/// <summary>
/// The games on offer and the switch between them. A switch reloads the scene, and the
/// world begins in the chosen game.
/// </summary>
public static class UWGameSwitch
{
  /// <summary>The installation images the offer was made for.</summary>
  private static string? msOfferedFor;

  /// <summary>The games last offered.</summary>
  private static List<IUWGameProfile>? mOOffered;

  /// <summary>The games that can be played - the first always, the others when installed.</summary>
  public static IReadOnlyList<IUWGameProfile> Offered()
  {
    UnderworldRevisited.UWSettings lSettings = UnderworldRevisited.UWSettings.Instance;
    // The cache key joins both games' image paths, so a change to either rebuilds the list. With
    // no settings the key is empty.
    string lsImages = lSettings != null ? $"{lSettings.FindGogImage()}|{lSettings.FindGogImage(UWGameProfiles.Uw2)}" : string.Empty;
    if(msOfferedFor == lsImages && mOOffered != null)
    {
      return mOOffered;
    }

    msOfferedFor = lsImages;
    mOOffered = [];
    foreach(IUWGameProfile loGame in UWGameProfiles.All)
    {
      string lsImage = lSettings != null ? lSettings.FindGogImage(loGame) : null;
      // && binds before ||, so the first game is always offered and any other game only when its
      // image holds it.
      if(loGame == UWGameProfiles.Uw1 || lsImage != null && global::UWDataImport.Install.UWGogInstall.HasGame(lsImage, loGame))
      {
        mOOffered.Add(loGame);
      }
    }

    return mOOffered;
  }

  /// <summary>The game last chosen - the first game when none was.</summary>
  public static IUWGameProfile Chosen()
  {
    IUWGameProfile loChosen = fParse(UWUserSettings.Game);
    // An empty or unreadable setting gives the first game.
    if(loChosen == null || loChosen == UWGameProfiles.Uw1)
    {
      return UWGameProfiles.Uw1;
    }

    foreach(IUWGameProfile loGame in Offered())
    {
      if(loGame == loChosen)
      {
        return loGame;
      }
    }

    // A chosen game the installation no longer holds falls back to the first game.
    UnityEngine.Debug.LogWarning($"[Game] {loChosen.Title} was chosen last, but the installation does not hold it - starting {UWGameProfiles.Uw1.Title}.");
    return UWGameProfiles.Uw1;
  }

  /// <summary>
  /// The game being played - the chosen one, when it is not the one running, remembered and
  /// switched to: the world is reloaded, and begins in that game's own start.
  /// </summary>
  public static void Switch(IUWGameProfile pOGame)
  {
    // Nothing happens for null or for the game already running.
    if(pOGame == null || pOGame == UnderworldRevisited.UWSettings.Game)
    {
      return;
    }

    // The first game is stored as an empty string and the others by enum name, which fParse reads
    // back ignoring case.
    UWUserSettings.Game = pOGame == UWGameProfiles.Uw1 ? string.Empty : pOGame.Game.ToString();
    UWUserSettings.Save();
    UnityEngine.Debug.Log($"[Game] Switching to {pOGame.Title}.");

    // The start is forgotten, so the reloaded scene does not resume a save or character meant for
    // the other game.
    UWGameStart.ForgetStart();
    UWGameClock.ReleaseAll();
    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
  }

  private static IUWGameProfile fParse(string psId)
  {
    return string.IsNullOrEmpty(psId) || !Enum.TryParse(psId, true, out global::UWDataImport.UWData.UWGame loGame)
      ? null
      : UWGameProfiles.Of(loGame);
  }
}
