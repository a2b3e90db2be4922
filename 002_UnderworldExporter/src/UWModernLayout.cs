/// <summary>
/// Named ordering constants for interface layers and per-frame update steps, kept in one place so
/// every part compares against the same numbers. UWUiSorting ranges from 0 for the classic view up
/// to 2000 for the pointer, and UWUpdateOrder runs from -300 for the pointer to 1000 for the
/// gamepad pointer.
/// </summary>
public static class UWUiSorting
{
    public const int Classic = 0;
    public const int DebugLabels = 37;
    public const int ClassicWideFrame = 38;
    public const int ModernConversation = 39;
    public const int ModernHud = 40;
    public const int ModernParts = 41;
    /// <summary>
    /// The character panel, rune panel, action bar, minimap, inventory page and wide-frame dragons
    /// all share 41 with ModernParts, so these constants give them no order among themselves.
    /// </summary>
    public const int ModernCharacterPanel = 41;
    public const int ModernRunePanel = 41;
    public const int ModernActionBar = 41;
    public const int ModernMinimap = 41;
    public const int ModernInventoryPage = 41;
    public const int ClassicWideDragons = 41;
    /// <summary>
    /// Set to 38, the same as ClassicWideFrame and below the 41 used for the dragons otherwise.
    /// </summary>
    public const int ClassicWideDragonsTalking = 38;
    public const int ModernBags = 42;
    public const int ClassicWideSlideCover = 42;
    public const int ModernSpellTip = 42;
    public const int ModernMinimapInHead = 42;
    public const int ModernRuneGhost = 43;
    public const int ModernQuestion = 44;
    /// <summary>
    /// Shares 45 with PadHints.
    /// </summary>
    public const int ModernViewPicture = 45;
    public const int PadHints = 45;
    public const int ModernConversationPreview = 46;
    public const int LayoutEditor = 47;
    public const int ModernFlash = 60;
    public const int Eyes = 80;
    public const int ConversationScreen = 90;
    public const int MainMenu = 95;
    public const int CharacterCreation = 96;
    public const int Intro = 100;
    public const int NightUw2 = 290;
    public const int HelpWindow = 300;
    public const int LayoutEditorWindow = 350;
    /// <summary>
    /// Shares 350 with LayoutEditorWindow.
    /// </summary>
    public const int ModernGameMenu = 350;
    public const int KitWindows = 400;
    public const int LetterGrid = 450;
    public const int DebugPanel = 900;
    /// <summary>
    /// 899 sits one below DebugPanel at 900.
    /// </summary>
    public const int TestMarks = 899;
    public const int ItemDrag = 1000;
    /// <summary>
    /// Shares 1000 with ItemDrag.
    /// </summary>
    public const int LoadingCover = 1000;
    public const int Pointer = 2000;
}
public static class UWUpdateOrder
{
    /// <summary>
    /// The negative values put the pointer, canvas fitting, character and look steps ahead of
    /// Movement at 0.
    /// </summary>
    public const int Pointer = -300;
    public const int FitCanvas = -200;
    public const int Character = -50;
    public const int Look = -10;
    public const int Movement = 0;
    public const int Terrain = 10;
    public const int Shake = 15;
    public const int Death = 20;
    public const int ModernMinimap = 100;
    public const int GamepadPointer = 1000;
}
