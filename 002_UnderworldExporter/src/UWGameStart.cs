using UnityEngine.SceneManagement;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// What the game screen begins with - a saved game or a new character.
/// <para>A start reloads the scene, and the world takes what it was given once.</para>
/// </summary>
public static class UWGameStart
{
  /// <summary>How the game came to begin.</summary>
  public enum KindEnum
  {
    /// <summary>Nothing was asked for.</summary>
    None,

    /// <summary>A saved game.</summary>
    Save,

    /// <summary>A new character.</summary>
    NewCharacter,
  }

  /// <summary>How the game came to begin.</summary>
  public static KindEnum StartedFrom { get; private set; } = KindEnum.None;

  /// <summary>The folder the save was made in, when the game began with one.</summary>
  public static string? SavePath { get; private set; }

  /// <summary>The new character's player data for the first game.</summary>
  private static byte[]? myNewCharacterUw1;

  /// <summary>The new character for the second game.</summary>
  private static global::UWDataImport.UWData.UWPlayerData.NewCharacter? mONewCharacterUw2;

  /// <summary>Whether the second game's session is owed to the world being started.</summary>
  private static bool mbSecondGameSessionOwed;

  /// <summary>True when the game being started is the 2 game.</summary>
  private static bool fSecondGame => UnderworldRevisited.UWSettings.Game is { Game: global::UWDataImport.UWData.UWGame.Uw2 };

  /// <summary>
  /// Begins the game on a saved game. For the first game the folder must hold its world file.
  /// </summary>
  public static bool LoadSave(string psFolder)
  {
    // Only the first game's folder is checked here, and it must hold LEV.ARK. A second-game folder
    // is not checked.
    if(!fSecondGame)
    {
      if(string.IsNullOrEmpty(psFolder) || !System.IO.File.Exists(System.IO.Path.Combine(psFolder, "LEV.ARK")))
      {
        return false;
      }
    }

    // Clears any earlier start first, so a leftover new character cannot come along into the save.
    fForget();
    StartedFrom = KindEnum.Save;
    SavePath = psFolder;
    mbSecondGameSessionOwed = fSecondGame;

    Debug.Log($"[Session] Loading {psFolder} - rebuilding scene.");
    // Returns true once the reload is asked for, before the world has read anything.
    fRestart();
    return true;
  }

  /// <summary>
  /// Loads a saved game from a numbered slot under the root. A slot with no save is refused.
  /// </summary>
  public static bool LoadSlot(string psRoot, int piSlot)
  {
    // A missing slot is refused for either game, so it never starts a reload.
    if(!UWSavegameSlots.Exists(psRoot, piSlot))
    {
      return false;
    }

    return LoadSave(UWSavegameSlots.GetSlotPath(psRoot, piSlot));
  }

  /// <summary>
  /// Begins the game on a new character of the first game.
  /// </summary>
  public static void StartNewCharacter(byte[] pyPlayerData)
  {
    // A first-game new character does not owe the second game's session.
    fForget();
    StartedFrom = KindEnum.NewCharacter;
    myNewCharacterUw1 = pyPlayerData;
    fRestart();
  }

  /// <summary>
  /// Begins the game on a new character of the second game.
  /// </summary>
  public static void StartNewCharacter(global::UWDataImport.UWData.UWPlayerData.NewCharacter pOCharacter)
  {
    fForget();
    StartedFrom = KindEnum.NewCharacter;
    mONewCharacterUw2 = pOCharacter;
    mbSecondGameSessionOwed = true;
    Debug.Log($"[Session] Starting a game of {UWDataImport.UWData.UWGameProfiles.Uw2.Title}.");
    fRestart();
  }

  /// <summary>
  /// Leaves the game for the main menu, skipping the opening movies once.
  /// </summary>
  public static void LeaveToMainMenu()
  {
    Debug.Log("[Session] Leaving the game for the main menu.");
    // The water loop is stopped before the reload.
    UWAudioService.StopWaterLoop();
    ForgetStart();
    UWSplashSequence.SkipOpeningOnce();
    fRestart();
  }

  /// <summary>
  /// Forgets what the game is beginning with.
  /// </summary>
  public static void ForgetStart()
  {
    fForget();
    StartedFrom = KindEnum.None;
  }

  /// <summary>
  /// The creation screen has opened - a new character start is read once.
  /// </summary>
  public static void CreationOpened()
  {
    // Only a new-character start is cleared. A save start is left in place.
    if(StartedFrom == KindEnum.NewCharacter)
    {
      StartedFrom = KindEnum.None;
    }
  }

  private static void fForget()
  {
    SavePath = null;
    myNewCharacterUw1 = null;
    mONewCharacterUw2 = null;
    mbSecondGameSessionOwed = false;
  }

  private static void fRestart()
  {
    // The cover goes up and the clocks are released before the same scene is loaded again by its
    // build index.
    UWScreenUi.ShowLoadingCover();
    UWGameClock.ReleaseAll();
    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
  }

  /// <summary>
  /// The new character's player data for the first game, taking it - the world reads it once.
  /// </summary>
  public static byte[]? TakeNewCharacterUw1()
  {
    byte[]? lyPlayerData = myNewCharacterUw1;
    // Cleared when taken, so a second read returns null.
    myNewCharacterUw1 = null;
    return lyPlayerData;
  }

  /// <summary>
  /// The new character, taking it - the world reads it once.
  /// </summary>
  public static global::UWDataImport.UWData.UWPlayerData.NewCharacter? TakeNewCharacterUw2()
  {
    global::UWDataImport.UWData.UWPlayerData.NewCharacter? loPlayerData = mONewCharacterUw2;
    mONewCharacterUw2 = null;
    return loPlayerData;
  }

  /// <summary>
  /// Whether the 2 game's session is owed to the world, taking the debt - the world
  /// reads it once.
  /// </summary>
  public static bool TakeSecondGameSession()
  {
    bool lbOwed = mbSecondGameSessionOwed;
    // The debt is cleared when read, so it is taken only once per start.
    mbSecondGameSessionOwed = false;
    return lbOwed;
  }
}
