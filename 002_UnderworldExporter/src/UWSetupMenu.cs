using System;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The setup menu: on first run, the folder window under a bar with the Game item only; on the main menu and in a game,
/// a bar at the top of the window that shows when the mouse reaches the top, or on F10, and opens the panels.
/// </summary>
public partial class UWSetupMenu : MonoBehaviour
{
    /// <summary>The setup bar or one of its panels takes the mouse.</summary>
    public static bool IsCapturingInput { get; private set; }

    /// <summary>The Remastered effects window is open.</summary>
    public static bool IsEffectsScreenOpen => msMainMenuInstance != null && msMainMenuInstance.meOpenDialog == DialogEnum.RemasteredEffects;

    /// <summary>F10 turned the bar's keyboard driver on.</summary>
    public static bool KeyNavActive { get; private set; }

    /// <summary>The bar's keyboard driver is active.</summary>
    public static bool IsKeyNavOn => msMainMenuInstance != null && msMainMenuInstance.mOKitRows != null && msMainMenuInstance.fKeyNavIsActive;

    /// <summary>A panel is open.</summary>
    public static bool HasOpenPanel { get; private set; }

    /// <summary>The game's own options are open right now, inside the game.</summary>
    private static bool fInGameMenuOpen()
    {
        // The modern HUD's menu page counts first, in either game.
        UWModernHud lOModern = UWModernHud.Instance;
        if (lOModern != null && lOModern.Menu.ShowsMenuPage) return true;
        // In the second game's world only its own options count, and the classic UI is not asked.
        if (UWGameRun.IsSecondGameWorld) return UWGameScreenUw2.IsOptionsOpen;
        UWGameUI lOUi = UWScene.GameUi;
        // With no game UI, as on the main menu, the game's menu counts as closed.
        return lOUi != null && lOUi.Classic.IsOptionsOpen;
    }

    /// <summary>Puts the bar up on the main menu, once.</summary>
    public static void EnsureForMainMenu(DataImport pOData)
    {
        // Only one bar: a later call keeps the first instance and the data it was given.
        if (msMainMenuInstance != null) return;
        GameObject lOBar = new GameObject("Menu Bar");
        msMainMenuInstance = lOBar.AddComponent<UWSetupMenu>();
        msMainMenuInstance.mOData = pOData;
    }

    /// <summary>Puts the bar up in a started game.</summary>
    public static void EnsureInGame(DataImport pOData) => EnsureForMainMenu(pOData);

    private static readonly UWChoiceColumns WideChoiceColumns = new UWChoiceColumns(0f, 220, 230, 230);

    /// <summary>Stick dead zone sliders: the percentage and the stick's own reading.</summary>
    private static readonly UWSliderColumns DeadzoneColumns = new UWSliderColumns(0f, 220, 230, 470f, 230f, 165, 165);

    private static readonly UWChoiceColumns ThemeChoiceColumns = new UWChoiceColumns(0f, 140, 150, 150);

    private static readonly UWChoiceColumns FontChoiceColumns = new UWChoiceColumns(0f, 230f, 240, 240);

    /// <summary>The three display modes.</summary>
    private static readonly string[] msModeIds = { "setup.graphics.mode.palette", "setup.graphics.mode.colours", "setup.graphics.mode.remastered" };

    private static readonly UWChoiceColumns WindowChoiceColumns = new UWChoiceColumns(0f, 80, 80, 80);

    /// <summary>
    /// The order must match both enums cast from these indexes: the Palette panel's PresetEnum and
    /// the Graphics page's EffectsEnum.
    /// </summary>
    private static readonly string[] msPresetIds =
    {
        "setup.palette.preset.off", "setup.palette.preset.subtle", "setup.palette.preset.full",
        "setup.palette.preset.own",
    };

    private static readonly UWSliderColumns EffectColumns = new UWSliderColumns(0f, 220f, 230f, 330f, 0f, 90f, 90f);

    private static readonly UWSliderColumns ColourColumns = new UWSliderColumns(0f, 140, 150, 230, 0f, 70, 70);

    /// <summary>
    /// Same order as the preview flasks: fDrawFlaskPreview labels flask n with entry n.
    /// </summary>
    private static readonly string[] msFlaskNameIds = { "setup.colours.flask.health", "setup.colours.flask.poisoned", "setup.colours.flask.mana" };

    private static readonly UWSliderColumns ControlColumns = new UWSliderColumns(0f, 220f, 230f, 400, 160f, 95f, 95f);

    private static readonly UWChoiceColumns MotionChoiceColumns = new UWChoiceColumns(8f, 100f, 108f, 116f);

    private static readonly UWSliderColumns StrengthColumns = new UWSliderColumns(8f, 100f, 108f, 170f, 0f, 56f, 56f);

    private static readonly UWChoiceColumns DisplayModeColumns = new UWChoiceColumns(0f, 110, 110, 110);

    /// <summary>
    /// Values below 1 read as the original cell; others are rounded, so 4.6 shows "5 px".
    /// </summary>
    private static readonly Func<float, string> msDitherCell = pfValue => pfValue < 1f
        ? UWText.T("setting.PaletteDitherCell.original")
        : Mathf.RoundToInt(pfValue) + " px";
}
