/*
 * Holds every user setting as a public mutable field whose initializer sets its default, so a new
 * instance is the all-defaults state with nothing to call first. Strings start empty rather than
 * null and KeyBindings starts as an empty list, so a fresh instance can be read without null
 * checks. Some defaults are named constants from UWUserSettingsTable and UWFrameRateRules rather
 * than literals, so changing one of those constants changes the default here as well.
 */
using System.Collections.Generic;

namespace UWDataImport.UWData
{
  /// <summary>
  /// The player's settings as they are kept in settings.json: plain fields, each read and written
  /// through its definition in <see cref="UWUserSettingsTable"/>. A fresh instance holds the defaults.
  /// </summary>
  public sealed class UWUserData
  {
    //  Game and installation.
    public string GogInstallPath = string.Empty;
    public string GogInstallPathUw2 = string.Empty;
    public string Game = string.Empty;
    public string SaveFolder = string.Empty;
    public string Language = string.Empty;
    public bool ShowOpeningSequence = true;
    public int CutsceneSubtitles;
    public bool RunInBackground = true;
    public bool CheckForUpdates = true;

    //  Gameplay.
    public bool FixOriginalBugs;
    public bool RemoveExploits;
    public bool KnowledgeShowAll;
    public bool AutoKey;
    public int LizardWords;
    public bool ManualAttributes;
    public int SkillRaises;
    public int IceGrip;
    public bool PassPeaceful;
    public bool MarkPoison;

    //  Colour help.
    public int ColourMode;
    public float ColourStrength = 1f;
    public float ColourBrightness = 1f;
    public float ColourContrast = 1f;

    //  Controls.
    public List<string> KeyBindings = new List<string>();
    /// <summary>
    /// Starts at the table's NotChosen marker instead of a literal, as InterfacePreset, TextureLook
    /// and DisplayMode do, so a fresh instance carries that marker in each of these four until a
    /// value is set.
    /// </summary>
    public int ControlScheme = UWUserSettingsTable.NotChosen;
    public float EasyMovementInterval = 0.25f;
    public float MouseLookSpeed = 1f;
    public bool MouseInvertY;
    public float PointerSpeed = 1f;
    public bool WalkSlowToggle;
    public bool DebugKeys;
    public int GamepadButtonStyle;
    public float StickLookSpeed = 1f;
    public bool GamepadSwapSticks;
    public bool StickInvertY;
    public bool GamepadButtonHints = true;
    public float LeftStickDeadzone = 0.15f;
    public float RightStickDeadzone = 0.15f;

    //  Interface.
    public bool ModernFont;
    public string ModernFontLanguage = string.Empty;
    public int InterfaceFont;
    public bool ModernPointerHold;
    public bool FreeOpensCharacter;
    public bool FreeOpensRunes;
    public bool FreeOpensBags;
    public bool ModernPanelPinned;
    public bool ModernRunesPinned;
    public int WindowTheme = 1;
    public int WindowBackground;
    public bool HelpOpen;
    public int HelpTab;
    public bool CluebookConfirmed;
    public int HelpMapSpan = 16;
    public string DebugFolded = string.Empty;

    //  The modern layout (kept per game, see UWSettingStore.Layout).
    public int MinimapZoom = 1;
    public bool MinimapTurns;
    public int ModernUiPercent = 100;
    public int ConversationTextPercent = 100;
    public string ModernLayout = string.Empty;
    public int InterfacePreset = UWUserSettingsTable.NotChosen;
    public int LayoutGame;
    public string OtherGameLayout = string.Empty;
    public bool ClassicWide4By3;
    public bool MinimapHidden;
    public bool ActionBarHidden;
    public bool ModernCompass;
    public bool ModernCompassDisc;
    public bool ModernCompassOutline;
    public bool ModernScroll;
    public string ModernBacks = string.Empty;
    public int ModernScrollLines;
    public int ModernScrollWidth;
    public int ModernMessageLines;
    public int ModernMessageFade;
    public bool ModernGemApart;
    public bool ModernStoneShelf;
    public int ModernStoneShelfWidth;
    public bool ModernFlasksApart;
    public bool ModernRuneHollow;
    public bool ModernRuneHollowOutline;
    public bool ModernSpellHollow;
    public bool ModernRuneTablet;
    public bool ModernStatsPanel;
    public bool ModernCharacterPage;
    public bool ModernConversationOriginal;
    public bool ModernConversationNoOutline;

    //  Graphics. A view angle of 0 is the original's own.
    public bool DisplayAs4By3;
    public bool ClassicWidescreen;
    /// <summary>
    /// Left at 0 here, so a fresh instance uses the original's own view angle.
    /// </summary>
    public float ViewAngle;
    public float ViewGamma = 1f;
    public bool OriginalWorldResolution;
    public int OriginalWorldResolutionFactor = 1;
    public bool XbrTextures;
    public bool XbrSprites;
    public int TextureLook = UWUserSettingsTable.NotChosen;
    public float PaletteAmbientOcclusion;
    public bool PaletteLightSources;
    public bool PaletteGlow;
    public float PaletteGrime;
    public int PaletteGrimeTone;
    public float AmbientLight = 1f;
    public float IceRelief;
    public int LightTone;
    public float PaletteGroundShadows;
    public float PaletteCavity;
    public float PaletteDepth;
    public float PaletteDitherCell;

    //  Display.
    public int DisplayMode = UWUserSettingsTable.NotChosen;
    public int ResolutionWidth;
    public int ResolutionHeight;
    public bool VSync = true;
    /// <summary>
    /// The default comes from UWFrameRateRules.DefaultLimit, so it follows that constant rather
    /// than a value kept here.
    /// </summary>
    public int FrameRateLimit = UWFrameRateRules.DefaultLimit;

    //  Motion: modes 0 off, 1 original, 2 smooth.
    public int HeadBobMode = 1;
    public float HeadBobStrength = 1f;
    public int WeaponJitterMode = 1;
    public float WeaponJitterStrength = 1f;
    public int SwimViewMode = 1;
    public float SwimViewStrength = 1f;
    /// <summary>
    /// Starts at the table's MotionSmooth value, while MotionViewStepped is left at 0.
    /// </summary>
    public int MotionSmoothing = UWUserSettingsTable.MotionSmooth;
    public int MotionViewStepped;
    /// <summary>
    /// The three tick counts share UWUserSettingsTable.TicksFallback as their default, so a fresh
    /// instance has all three equal.
    /// </summary>
    public int OriginalFrameTicks = UWUserSettingsTable.TicksFallback;
    public int SmoothRampTicks = UWUserSettingsTable.TicksFallback;
    public int ModernRampTicks = UWUserSettingsTable.TicksFallback;

    //  Sound.
    public bool MusicEnabled = true;
    public float MusicVolume = 1f;
    public bool SoundEnabled = true;
    public float SoundVolume = 1f;
    public int MusicDevice;
    public string Mt32RomPath = string.Empty;
    public bool MusicRecordings;
  }
}
