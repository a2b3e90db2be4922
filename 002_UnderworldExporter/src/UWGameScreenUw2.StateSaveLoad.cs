using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

/// <summary>
/// The game screen of Underworld 2.
/// </summary>
public sealed partial class UWGameScreenUw2 : MonoBehaviour
{
  /// <summary>One command box.</summary>
  public enum CommandEnum
  {
    /// <summary>None held.</summary>
    None = -1,

    /// <summary>Fight.</summary>
    Fight = 0,

    /// <summary>Use.</summary>
    Use = 1,

    /// <summary>Get.</summary>
    Get = 2,

    /// <summary>Talk.</summary>
    Talk = 3,

    /// <summary>Look.</summary>
    Look = 4,

    /// <summary>The options panel.</summary>
    Options = 5,
  }

  /// <summary>The command currently chosen.</summary>
  private static CommandEnum meCommand = CommandEnum.None;

  /// <summary>Horizontal alignment of a text line.</summary>
  private enum AlignEnum
  {
    /// <summary>Left.</summary>
    Left,

    /// <summary>Centre.</summary>
    Centre,

    /// <summary>Right.</summary>
    Right,
  }

  /// <summary>What the weapon on screen is doing.</summary>
  private enum WeaponStateEnum
  {
    /// <summary>Not shown.</summary>
    Hidden,

    /// <summary>Being drawn.</summary>
    Drawing,

    /// <summary>Held ready.</summary>
    Ready,

    /// <summary>Being put away.</summary>
    Sheathing,

    /// <summary>Swinging.</summary>
    Swinging,
  }

  /// <summary>The message log.</summary>
  private readonly UWDataImport.UWData.UWMessageLogModel mOLog = new();

  /// <summary>The frame on which a page was started.</summary>
  private static int msiPageStartFrame = -1;

  /// <summary>The frame the page finished on.</summary>
  private static int msiPageEndedFrame = -1;

  /// <summary>The compass needle, turning towards the facing.</summary>
  private readonly UWDataImport.UWData.UWCompassTurn mOCompassTurn = new();

  /// <summary>The heading asked for, kept between the frames of a spin.</summary>
  private int miCompassGoal = -1;

  /// <summary>The command shown, to spot a change.</summary>
  private CommandEnum meShownCommand = CommandEnum.None;

  /// <summary>The pictures a box shows an object with, by the object's image id.</summary>
  private readonly Dictionary<int, Sprite> mOObjectPictures = [];
  
  /// <summary>The object whose picture is on the cursor.</summary>
  private long mlCursorObjectKey = -1;

  /// <summary>The box shown in each inventory slot, by the held item's object number.</summary>
  private readonly int[] miShelf = [24, 24, 24];

  /// <summary>Every image made for the screen, to destroy with it.</summary>
  private readonly List<Texture2D> mOOwned = [];
  
  /// <summary>The slide the eyes ride.</summary>
  private readonly UWDataImport.UWData.UWPanelTurn mOSlide = new UWDataImport.UWData.UWPanelTurn { Slides = true };

  /// <summary>The sprites the eyes play.</summary>
  private readonly Sprite[] maEyeSprites = new Sprite[UWDataImport.UWData.UWClassicLayoutUw2.Eyes.Blink.Length * 3 + 1];
  
  /// <summary>When a foe was last shown.</summary>
  private float mfFoeShownAt = -100f;

  /// <summary>The pictures a foe watches with.</summary>
  private readonly UWArtCache<int> mOFoeEyeTextures = new();

  /// <summary>The weapon on screen.</summary>
  private int miWeaponKind = -1;

  /// <summary>The sprites a weapon is drawn with, by the object's image id.</summary>
  private readonly Dictionary<int, Sprite> mOWeaponPictures = [];

  /// <summary>The chest's frames, by picture.</summary>
  private readonly Dictionary<int, Texture2D> mOOptionsPictures = [];

  /// <summary>The chest's sprites, by picture.</summary>
  private readonly Dictionary<int, Sprite> mOOptionsSprites = [];

  /// <summary>The options panel.</summary>
  private readonly UWDataImport.UWData.UWOptionsPanelUw2 mOOptions = new();

  /// <summary>What is being named for a slot.</summary>
  private readonly UWDataImport.UWData.UWSaveNameLine mOTypedName = new(30, true);

  /// <summary>The hold of the yes/no question.</summary>
  private readonly UWPromptHold mOYesNoHold = new UWPromptHold("uw2 yes/no");

  /// <summary>The frame the yes/no answer ended on.</summary>
  private int miYesNoEndedFrame = -1;

  /// <summary>The sprites of the power gauge.</summary>
  private readonly Sprite[] maPowerSprites = new Sprite[11];

  /// <summary>The frame the pointer was last on a thing.</summary>
  private int miThingIsPointerFrame = -10;

  /// <summary>The experience the statistics were last shown for.</summary>
  private long mlStatsExperience = -1;

  /// <summary>The vitals the statistics were last shown for.</summary>
  private int miStatsVitals = -1;

  /// <summary>The flasks last shown.</summary>
  private long mlFlasksShown = -1;

  /// <summary>The gauge of the flasks.</summary>
  private UWDataImport.UWData.UWFlaskGauge mOFlaskGauge = new();

  /// <summary>The two bubbles.</summary>
  private readonly UnityEngine.UI.Image[] mOBubbles = new UnityEngine.UI.Image[2];

  /// <summary>The glass over the two bubbles.</summary>
  private readonly UnityEngine.UI.Image[] mOBubbleGlass = new UnityEngine.UI.Image[2];

  /// <summary>The glass sprites, by row.</summary>
  private readonly Dictionary<int, Sprite> mOBubbleGlassRows = [];

  /// <summary>The spell icons, by spell.</summary>
  private readonly Dictionary<int, Sprite> mOSpellIcons = [];

  /// <summary>The hatched slices, by key.</summary>
  private readonly Dictionary<int, Sprite> mOHatchedSlices = [];

  /// <summary>The images that are repainted when the colours change, with what paints them.</summary>
  private readonly List<KeyValuePair<Texture2D, System.Func<byte[]>>> mOColourFollowers = [];

  /// <summary>The colours last shown.</summary>
  private int miColoursShown = -1;

  /// <summary>The path of the save folders, when the settings are there.</summary>
  private static string? SavegameRoot => UnderworldRevisited.UWSettings.Instance != null ? UnderworldRevisited.UWSettings.Instance.SavegameRoot : null;

  /// <summary>Carries out what a button of the options panel stands for.</summary>
  private void fPressOption(int piButton)
  {
    // Press returns what the button stands for, and its Value is read per action: a slot number
    // for save and restore, on or off for music and sound, and a detail level.
    UWDataImport.UWData.UWOptionsPanelUw2.Outcome loOutcome = mOOptions.Press(piButton);
    switch(loOutcome.Action)
    {
      case UWDataImport.UWData.UWOptionsPanelUw2.ActionEnum.Close:
        // The scroll is cleared before the panel closes, so no text from the panel is left showing
        // in the game.
        ClearScroll();
        fCloseOptions();
        return;
      case UWDataImport.UWData.UWOptionsPanelUw2.ActionEnum.ListSaves:
        fListSaves();
        return;
      case UWDataImport.UWData.UWOptionsPanelUw2.ActionEnum.Save:
        // Kept in a static, so the slot is still known after the scene reload that a restore
        // starts.
        msiLastSlot = loOutcome.Value;
        fBeginTyping(loOutcome.Value);
        return;
      case UWDataImport.UWData.UWOptionsPanelUw2.ActionEnum.Restore:
        msiLastSlot = loOutcome.Value;
        fRestore(loOutcome.Value);
        return;
      case UWDataImport.UWData.UWOptionsPanelUw2.ActionEnum.SetMusic:
        // Any nonzero value turns it on.
        UWSoundOptions.MusicEnabled = loOutcome.Value != 0;
        return;
      case UWDataImport.UWData.UWOptionsPanelUw2.ActionEnum.SetSound:
        UWSoundOptions.SoundEnabled = loOutcome.Value != 0;
        return;
      case UWDataImport.UWData.UWOptionsPanelUw2.ActionEnum.SetDetail:
        UWGraphicsDetail.Choose((UWGraphicsDetail.LevelEnum)loOutcome.Value, null, UWSetupMenu.OpenEffectsWindow);
        return;
      case UWDataImport.UWData.UWOptionsPanelUw2.ActionEnum.Quit:
        // The panel is closed before LeaveToMainMenu reloads the scene.
        fCloseOptions();
        UWGameStart.LeaveToMainMenu();
        return;
      default:
        return;
    }
  }

  /// <summary>Shows the names of the save slots.</summary>
  private void fListSaves()
  {
    // Slots are numbered from 1, so slot n takes the text key at n - 1. With four keys, the slots
    // shown are 1 to 4.
    string? lsRoot = SavegameRoot;
    ClearScroll();
    Say(UWText.Block(mOData, 1, 289, string.Empty));
    for(int liSlot = 1; liSlot <= msSlotTexts.Length; liSlot++)
    {
      Say(UWText.F(msSlotTexts[liSlot - 1], new object[] { UWSavegameSlots.GetName(lsRoot, liSlot) }));
    }
  }

  /// <summary>Says how a save or restore went.</summary>
  private void fSayOutcome(int piOutcome)
  {
    ClearScroll();
    // The message number is 174 + outcome + 1. Outcome 1 (no save) gives 176, 4 (not saved) gives
    // 179, 5 (saved) gives 180 and 6 (typing given up) gives 181.
    Say(UWText.Block(mOData, 1, 174 + piOutcome + 1, string.Empty));
  }

  /// <summary>Whether the menu may not open now - an item on the cursor or a sight running - saying so.</summary>
  public bool ModernRefusesMenu()
  {
    // A missing inventory counts as an empty cursor. Any item held or any sight running refuses
    // the menu.
    if((mOInventory == null || mOInventory.CursorItem == null) && !UWRoamingSight.IsAnyRunning)
    {
      return false;
    }

    // The same message 175 as a refused save.
    Say(UWText.Block(mOData, 1, 175, string.Empty));
    return true;
  }

  /// <summary>Whether the game may not be saved now, saying so.</summary>
  public bool ModernRefusesToSave()
  {
    // A save is refused only while another input mode is on.
    if(!IsInAnotherInputMode)
    {
      return false;
    }

    Say(UWText.Block(mOData, 1, 175, string.Empty));
    return true;
  }

  /// <summary>The name of a save slot.</summary>
  public string ModernSaveSlotName(int piSlot)
  {
    return UWSavegameSlots.GetName(SavegameRoot, piSlot);
  }

  /// <summary>Whether a save slot holds a save.</summary>
  public bool ModernHasSave(int piSlot)
  {
    return UWSavegameSlots.Exists(SavegameRoot, piSlot);
  }

  /// <summary>Saves the game into a slot; returns the error, or null.</summary>
  public string ModernWriteSave(int piSlot, string psName)
  {
    // The slot is remembered even when the save goes on to fail.
    msiLastSlot = piSlot;
    // An empty or null name is saved as one space. A longer name is cut to 30 characters, the same
    // length the typed name line allows. A 35-character name keeps its first 30.
    string lsName = string.IsNullOrEmpty(psName) ? " " : psName;
    if(lsName.Length > 30)
    {
      lsName = lsName.Substring(0, 30);
    }

    return UWWorldViewUw2.Save(piSlot, lsName);
  }

  /// <summary>Says how a save went.</summary>
  public void ModernReportSave(string psError)
  {
    if(psError != null)
    {
      Debug.LogWarning("[Session] Not saved: " + psError);
    }

    // A null error means saved (outcome 5). Any error gives outcome 4.
    fSayOutcome(psError == null ? 5 : 4);
  }

  /// <summary>Says that there is no save.</summary>
  public void ModernReportNoSave()
  {
    fSayOutcome(1);
  }

  /// <summary>Restores the game from a slot.</summary>
  public void ModernLoadSave(int piSlot)
  {
    string? lsRoot = SavegameRoot;
    // A missing slot only reports outcome 1. Nothing is loaded and the last slot stays as it was.
    if(!UWSavegameSlots.Exists(lsRoot, piSlot))
    {
      fSayOutcome(1);
      return;
    }

    msiLastSlot = piSlot;
    // Set before LoadSave, because LoadSave reloads the scene.
    msAfterStart = UWText.Block(mOData, 1, 177, string.Empty);
    UWGameStart.LoadSave(UWSavegameSlots.GetSlotPath(lsRoot, piSlot));
  }

  /// <summary>Leaves the game for the main menu.</summary>
  public void ModernQuit()
  {
    UWGameStart.LeaveToMainMenu();
  }

  /// <summary>Reads the keys of the modern game menu; returns whether they were taken.</summary>
  private bool fModernMenuKeys()
  {
    UWModernGameMenu loMenu = UWModernUi.Menu;
    UWControls loControls = UWControlScheme.SharedControls;
    // Returning false leaves the keys to the rest of the screen when there is no modern game menu.
    if(loMenu == null || loControls == null || !UWModernUi.Has(UWModernPartEnum.GameMenu))
    {
      return false;
    }

    // While the menu is open it takes every key, so this returns true on every frame. Back or the
    // menu key closes it, and the pointer still follows the mouse.
    if(loMenu.IsOpen)
    {
      if(UWBack.Takes(UWBackOwner.ModernGameMenu) || loControls[UWAct.GameMenu].WasPressedThisFrame())
      {
        loMenu.ToggleMenu();
      }

      fUpdatePointer();
      return true;
    }

    // The menu is not opened while the setup menu holds input or text is being typed, so a typed
    // key cannot open it.
    if(UWSetupMenu.IsCapturingInput || UWSetupMenu.HasOpenPanel || UWControls.IsTextEntryActive)
    {
      return false;
    }

    // The menu key alone toggles the menu. The shortcuts below also need the modifier.
    if(loControls[UWAct.GameMenu].WasPressedThisFrame())
    {
      loMenu.ToggleMenu();
      return true;
    }

    Keyboard? loKeyboard = Keyboard.current;
    if(!UWControls.IsShortcutModifierHeld || loKeyboard == null)
    {
      return false;
    }

    // Checked in this order, so Save wins if several shortcuts land on one frame.
    if(loControls[UWAct.SaveGame].WasPressedThisFrame())
    {
      loMenu.OpenMenu(UWModernGameMenu.PageEnum.Save);
    }
    else if(loControls[UWAct.RestoreGame].WasPressedThisFrame())
    {
      loMenu.OpenMenu(UWModernGameMenu.PageEnum.Load);
    }
    else if(loControls[UWAct.MusicToggle].WasPressedThisFrame()
            || loControls[UWAct.SoundToggle].WasPressedThisFrame()
            || loControls[UWAct.DetailLevel].WasPressedThisFrame()
            || loControls[UWAct.QuitGame].WasPressedThisFrame()
            || loKeyboard.oKey.wasPressedThisFrame)
    {
      loMenu.OpenMenu(UWModernGameMenu.PageEnum.Main);
    }
    else
    {
      return false;
    }

    return true;
  }

  /// <summary>Restores the game from a slot of the options panel.</summary>
  private void fRestore(int piSlot)
  {
    string? lsRoot = SavegameRoot;
    // Same check as ModernLoadSave, but the panel is closed either way. The caller has already set
    // the last slot.
    if(!UWSavegameSlots.Exists(lsRoot, piSlot))
    {
      fSayOutcome(1);
      fCloseOptions();
      return;
    }

    // The message is set and the panel closed before LoadSave reloads the scene.
    msAfterStart = UWText.Block(mOData, 1, 177, string.Empty);
    fCloseOptions();
    UWGameStart.LoadSave(UWSavegameSlots.GetSlotPath(lsRoot, piSlot));
  }

  /// <summary>Begins typing the name of a save into a slot.</summary>
  private void fBeginTyping(int piSlot)
  {
    // Typing starts from the name the slot already has.
    string lsName = UWSavegameSlots.GetName(SavegameRoot, piSlot);
    miTypingSlot = piSlot;
    mOTypedName.Begin(lsName);
    mfTypingStart = Time.unscaledTime;
    // The entry is made once and kept for later saves.
    if(mOTypedEntry == null)
    {
      mOTypedEntry = new UWTextEntry(fOnTyped);
    }

    // The game controls are off while typing, so letters do not trigger actions. fEndTyping turns
    // them back on.
    if(UWControlScheme.SharedControls != null)
    {
      UWControlScheme.SharedControls.Disable();
    }

    mOTypedEntry.Begin();
    ClearScroll();
    Say(UWText.Block(mOData, 1, 184, string.Empty));
    // An empty last line is added for the typed name, which fShowTyped overwrites. The count of
    // lines said goes up with it.
    msMessages.Add(string.Empty);
    mlScrollSaid++;
    fShowTyped();
  }

  /// <summary>Shows the typed name on the last line of the scroll.</summary>
  private void fShowTyped()
  {
    // Always the last line is written, so nothing may be said between fBeginTyping and the end of
    // typing.
    if(msMessages.Count > 0)
    {
      msMessages[msMessages.Count - 1] = TypedLinePrefix + mOTypedName.Text;
    }
  }

  /// <summary>Takes a typed character into the name.</summary>
  private void fOnTyped(char pcChar)
  {
    // Slot 0 means no typing is going on, so stray characters are dropped. So is any character the
    // name line refuses.
    if(miTypingSlot == 0 || !mOTypedName.Type(pcChar))
    {
      return;
    }

    fShowTyped();
  }

  /// <summary>Reads the keys and clicks while the name of a save is being typed.</summary>
  private void fTypeDescription()
  {
    // Any mouse click saves; it does not cancel. Each check returns, so only one of these acts per
    // frame, in this order.
    if(UWPointer.HasMouse && (UWMouseButtons.LeftPressed || UWMouseButtons.RightPressed))
    {
      fSaveTyped();
      return;
    }

    // Back gives up the save with outcome 6 and closes the panel.
    if(UWBack.Takes(UWBackOwner.SaveDescription))
    {
      fEndTyping();
      fSayOutcome(6);
      fCloseOptions();
      return;
    }

    if(UWTextEntry.BackspacePressed)
    {
      mOTypedName.Backspace();
      fShowTyped();
      return;
    }

    if(UWTextEntry.EnterPressed)
    {
      fSaveTyped();
      return;
    }

    mOTypedEntry.ReadKeys();
  }

  /// <summary>Saves the game under the typed name.</summary>
  private void fSaveTyped()
  {
    // The slot is read before fEndTyping sets it to 0.
    int liSlot = miTypingSlot;
    // An empty name is saved as one space, as in ModernWriteSave.
    string lsName = mOTypedName.Text.Length == 0 ? " " : mOTypedName.Text;
    fEndTyping();
    string lsError = UWWorldViewUw2.Save(liSlot, lsName);
    if(lsError != null)
    {
      Debug.LogWarning("[Session] Not saved: " + lsError);
    }

    fSayOutcome(lsError == null ? 5 : 4);
    fCloseOptions();
  }

  /// <summary>Ends the typing and gives the controls back.</summary>
  private void fEndTyping()
  {
    if(mOTypedEntry != null)
    {
      mOTypedEntry.End();
    }

    if(UWControlScheme.SharedControls != null)
    {
      UWControlScheme.SharedControls.Enable();
    }

    // 0 marks that no name is being typed.
    miTypingSlot = 0;
  }

  /// <summary>The screen's camera - the controls map the pointer right against it.</summary>
  public UnityEngine.Camera ViewCamera => mOCamera;

  /// <summary>
  /// Maps a screen position to the point of the original 320 by 200 screen.
  /// Returns whether the point is on it.
  /// </summary>
  public bool TryGetOriginalPoint(UnityEngine.Vector2 pOScreen, out float pfColumn, out float pfRow)
  {
    float lfPixels = UWClassicScreen.HorizontalPixelFactor;
    float lfScale = UWUiFit.Scale;
    // Divides out the scale and the horizontal pixel factor after removing the left margin. With a
    // scale of 3, a factor of 1.2 and a left edge of 10 units, x = 210 gives (210 - 30) / 3.6 =
    // 50.
    float lfLocalX = (pOScreen.x - (fLeftUnits(lfPixels) * lfScale)) / (lfScale * lfPixels);
    // Screen y grows upward and original rows grow downward. With a scale of 3 and no bottom
    // margin, y = 300 gives row 200 - 100 = 100.
    pfRow = 200f - ((pOScreen.y - UWUiFit.BottomMarginPixels) / lfScale);
    // The wide areas sit either side at the same line, so the point carries on past 320.
    pfColumn = lfLocalX;
    // Out when the screen is hidden, or outside 0 to 320 + Extra columns or 0 to 200 rows.
    if(!mbShown || lfLocalX < 0f || lfLocalX >= 320f + UWClassicWide.Extra || pfRow < 0f || pfRow >= 200f)
    {
      return false;
    }

    int liColumn = Mathf.FloorToInt(lfLocalX);
    int liOriginalColumn = UWClassicWide.OriginalX(liColumn, Mathf.FloorToInt(pfRow));
    // The fraction of the column is carried over onto the mapped column.
    pfColumn = liOriginalColumn + (lfLocalX - liColumn);
    // A negative mapped column means the point hits no original column, though the out values are
    // still set.
    return liOriginalColumn >= 0;
  }

  /// <summary>The vertical view angle of the original game, in degrees.</summary>
  public static float OriginalVerticalAngle => 2f * Mathf.Atan(0.76293945f) * Mathf.Rad2Deg;

  /// <summary>Whether the pointer is in the game screen's own view.</summary>
  public bool IsInView(Vector2 pOScreen)
  {
    // With the screen hidden or no camera, every point counts as in view.
    return !mbShown || mOCamera == null || mOCamera.pixelRect.Contains(pOScreen);
  }

  private void OnDestroy()
  {
    // The shared session is cleared only if it is still this screen's.
    if(mOModernSession != null && UWModernUi.Session == mOModernSession)
    {
      UWModernUi.Session = null;
    }

    fCloseOptions();
    // Only the current screen drops the field - another copy being destroyed late must not
    // take a screen built since with it.
    if(Current == this)
    {
      Current = null;
    }

    fReleaseScaledCursors();
    if(mOCursorObject != null)
    {
      Destroy(mOCursorObject);
    }

    // Each picture is released from the pointer before it is destroyed, so the pointer never keeps
    // a destroyed texture.
    foreach(Texture2D loTexture in mOOwned)
    {
      if(loTexture != null)
      {
        UWPointer.ReleasePicture(loTexture);
        Destroy(loTexture);
      }
    }

    mOOwned.Clear();
  }
  
  /// <summary>The save slot used last.</summary>
  private static int msiLastSlot = 1;

  /// <summary>The pixel scale the cursor image was cut at, for the pointer.</summary>
  private float mfCursorAspectX = 1f;
  
  /// <summary>The text keys of the four save slots.</summary>
  private static readonly string[] msSlotTexts =
  [
    "hud.uw2.save_slot_1",
    "hud.uw2.save_slot_2",
    "hud.uw2.save_slot_3",
    "hud.uw2.save_slot_4",
  ];

  /// <summary>The messages of the scroll, in order.</summary>
  private static readonly List<string> msMessages = [];

  /// <summary>A page being put in, not yet read end to end.</summary>
  private static readonly List<string> msPendingPage = [];

  /// <summary>When something was said last.</summary>
  private static float msfLastSaid = -100f;
}
