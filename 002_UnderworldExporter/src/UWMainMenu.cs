using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The title's main menu, on the original's 320 x 200: the menu picture (the first game's
/// OPSCR, the second's BYT.ARK screen) with its four stones - the introduction, a new character,
/// the acknowledgements and journeying onward to a save - chosen by the pointer or by the keys.
/// It shows itself once the game's data is in and no world begins (and the opening is over), and
/// again when asked (UWSaveFlow). Sits on the level loader's object.
/// </summary>
public sealed class UWMainMenu : MonoBehaviour
{
    public enum PageEnum
    {
        Main,
        Saves,
    }

    /// <summary>The stones in their order.</summary>
    public const int Introduction = 0;
    public const int CreateCharacter = 1;
    public const int Acknowledgements = 2;
    public const int ButtonCount = 4;

    /// <summary>The cutscenes the stones play.</summary>
    public const int IntroductionCutscene = 0;
    public const int AcknowledgementsCutscene = 10;

    /// <summary>The save slots offered (SAVE1..SAVE4).</summary>
    public const int SlotCount = 4;

    /// <summary>The general message that says a slot holds no save: the first game's, and the second game's (its save screen's outcome, 174 + outcome + 1).</summary>
    public const int NoSaveMessage = 162;
    public const int NoSaveMessageUw2 = 174 + UWGameScreenUw2.OutcomeNoSave + 1;

    /// <summary>The canvas's place among the others: over the world, under the setup bar.</summary>
    public const int SortingOrder = 90;

    private static UWMainMenu msOCurrent;

    private DataImport mOData;
    private Canvas mOCanvas;
    private RectTransform mOFrame;
    private RawImage mOBackground;
    private readonly RawImage[] maButtons = new RawImage[ButtonCount];
    private readonly Texture2D[] maIdle = new Texture2D[ButtonCount];
    private readonly Texture2D[] maLit = new Texture2D[ButtonCount];
    private readonly RawImage[] maSlots = new RawImage[SlotCount];
    /// <summary>The version at the foot of the main page, with a newer release beside it.</summary>
    private RawImage mOVersion;
    private string msVersionShown;
    private int miSelected;
    private bool mbOpen;
    private PageEnum mePage;

    /// <summary>Whether the main menu is up.</summary>
    public static bool IsOpen => msOCurrent != null && msOCurrent.mbOpen;

    /// <summary>Whether the setup bar may be opened over the menu: on its main page only.</summary>
    public static bool AcceptsMenuBar => IsOpen && msOCurrent.mePage == PageEnum.Main;

    /// <summary>Whether only the menu's own screen is shown (a page of its own), without the setup bar.</summary>
    public static bool IsScreenOnly => IsOpen && msOCurrent.mePage != PageEnum.Main;

    /// <summary>Whether the menu will come up by itself once the opening is over: no world is begun.</summary>
    public static bool WillAutoShow => UWGameStart.StartedFrom == UWGameStart.KindEnum.None && !UWGameRun.IsWorldRunning;

    /// <summary>Whether the second game has a save in any slot.</summary>
    public static bool AnyUw2Save
    {
        get
        {
            string lsRoot = UnderworldRevisited.UWSettings.Instance != null ? UnderworldRevisited.UWSettings.Instance.SavegameRoot : null;
            for (int liSlot = 1; lsRoot != null && liSlot <= SlotCount; liSlot++)
            {
                if (UWSavegameSlots.Exists(lsRoot, liSlot)) return true;
            }
            return false;
        }
    }

    private void Awake()
    {
        msOCurrent = this;
    }

    private void OnDestroy()
    {
        if (msOCurrent == this) msOCurrent = null;
    }

    /// <summary>Brings the menu up on its main page.</summary>
    public void Show()
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        mOData = lOLoader != null ? lOLoader.UWDataImporter : null;
        if (mOData == null)
        {
            return;
        }
        fEnsureCanvas();
        mbOpen = true;
        mePage = PageEnum.Main;
        miSelected = AnyUw2Save ? UWClassicLayoutUw2.MainMenu.LitWithSaves : UWClassicLayoutUw2.MainMenu.LitWithoutSaves;
        mOCanvas.gameObject.SetActive(true);
        fShowPage();
        UWScreenUi.HideLoadingCover();
        UWSetupMenu.EnsureForMainMenu(mOData);
        UWPointer.IsShown = true;
    }

    /// <summary>Takes the menu down.</summary>
    public void Hide()
    {
        mbOpen = false;
        if (mOCanvas != null) mOCanvas.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!mbOpen)
        {
            if (fShouldAutoShow()) Show();
            return;
        }
        if (UWSetupMenu.HasOpenPanel || UWSetupMenu.IsCapturingInput)
        {
            return;
        }
        if (mePage == PageEnum.Main) fUpdateMain();
        else fUpdateSaves();
    }

    /// <summary>Nothing else holds the screen: the data is in, no world, no opening, no creation.</summary>
    private bool fShouldAutoShow()
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        UWIntroPlayer lOIntro = UWScene.IntroPlayer;
        return lOLoader != null && lOLoader.UWDataImporter != null && WillAutoShow
            && (lOIntro == null || (!lOIntro.IsPlaying && !lOIntro.IsOpeningPending))
            && !UWCharacterCreationScreenUw2.IsAnyOpen && !UWCharacterCreationScreen.IsOpen;
    }

    private void fUpdateMain()
    {
        // Asked here, so a check switched on in the setup bar is made once the panel closes.
        UWUpdateChecker.CheckIfDue();
        fShowVersion();
        if (UWPointer.LeftPressed && UWUpdateChecker.Newer != null && UWScreenUi.ScreenRectOf(mOVersion).Contains(UWPointer.Position))
        {
            UWUpdateChecker.OpenReleasePage();
            return;
        }
        Keyboard lOKeys = Keyboard.current;
        if (lOKeys != null && lOKeys.upArrowKey.wasPressedThisFrame) fSelect((miSelected + ButtonCount - 1) % ButtonCount);
        if (lOKeys != null && lOKeys.downArrowKey.wasPressedThisFrame) fSelect((miSelected + 1) % ButtonCount);
        int liPointed = fPointed(maButtons);
        if (liPointed >= 0 && UWPointer.Delta.sqrMagnitude > 0f) fSelect(liPointed);
        if ((lOKeys != null && lOKeys.enterKey.wasPressedThisFrame) || (liPointed >= 0 && UWPointer.LeftPressed))
        {
            fChoose(liPointed >= 0 && UWPointer.LeftPressed ? liPointed : miSelected);
        }
    }

    private void fUpdateSaves()
    {
        Keyboard lOKeys = Keyboard.current;
        if (lOKeys != null && lOKeys.escapeKey.wasPressedThisFrame)
        {
            mePage = PageEnum.Main;
            fShowPage();
            return;
        }
        for (int liSlot = 0; lOKeys != null && liSlot < SlotCount; liSlot++)
        {
            if (((KeyControlAt(lOKeys, liSlot)).wasPressedThisFrame))
            {
                fRestore(liSlot + 1);
                return;
            }
        }
        int liPointed = fPointed(maSlots);
        if (liPointed >= 0 && UWPointer.LeftPressed)
        {
            fRestore(liPointed + 1);
        }
    }

    private static UnityEngine.InputSystem.Controls.KeyControl KeyControlAt(Keyboard pOKeys, int piSlot)
    {
        switch (piSlot)
        {
            case 0: return pOKeys.digit1Key;
            case 1: return pOKeys.digit2Key;
            case 2: return pOKeys.digit3Key;
            default: return pOKeys.digit4Key;
        }
    }

    /// <summary>What a stone does.</summary>
    private void fChoose(int piButton)
    {
        fSelect(piButton);
        UWIntroPlayer lOIntro = UWScene.IntroPlayer;
        switch (piButton)
        {
            case Introduction:
                if (lOIntro != null)
                {
                    Hide();
                    lOIntro.PlayCutscene(IntroductionCutscene);
                }
                break;
            case CreateCharacter:
                fOpenCreation();
                break;
            case Acknowledgements:
                if (lOIntro != null)
                {
                    Hide();
                    lOIntro.PlayCutscene(AcknowledgementsCutscene);
                }
                break;
            default:
                mePage = PageEnum.Saves;
                fShowPage();
                break;
        }
    }

    /// <summary>A new character: the game's creation screen takes the screen.</summary>
    private void fOpenCreation()
    {
        if (mOData.GameData.Profile.Game == UWGame.Uw2)
        {
            UWCharacterCreationScreenUw2 lOScreen = GetComponent<UWCharacterCreationScreenUw2>();
            if (lOScreen == null) lOScreen = gameObject.AddComponent<UWCharacterCreationScreenUw2>();
            lOScreen.Init(mOData);
            lOScreen.Show();
            if (lOScreen.IsOpen) Hide();
            return;
        }
        if (UWCharacterCreationScreen.Show(mOData)) Hide();
    }

    /// <summary>A save slot restored: the scene reloads into it; an empty slot says so.</summary>
    private void fRestore(int piSlot)
    {
        string lsRoot = UnderworldRevisited.UWSettings.Instance != null ? UnderworldRevisited.UWSettings.Instance.SavegameRoot : null;
        // A missing slot is refused here, as LoadSlot refuses it for either game.
        if (lsRoot == null || !UWSavegameSlots.Exists(lsRoot, piSlot) || !UWGameStart.LoadSlot(lsRoot, piSlot))
        {
            // The game's "no save game" on the slot's line.
            int liMessage = mOData.GameData.Profile.Game == UWGame.Uw2 ? NoSaveMessageUw2 : NoSaveMessage;
            UWScreenUi.SetText(maSlots[piSlot - 1], mOData.Fonts.Get(UWFonts.FontType.Normal), UWText.General(mOData, liMessage, ""),
                fColour(UWClassicLayout.MainMenu.UnselectedColourIndex), UWClassicLayoutUw2.MainMenu.ListWidth, true);
        }
    }

    private void fSelect(int piButton)
    {
        miSelected = piButton;
        for (int liButton = 0; liButton < ButtonCount; liButton++)
        {
            UWScreenUi.SetTexture(maButtons[liButton], liButton == miSelected ? maLit[liButton] : maIdle[liButton]);
        }
    }

    /// <summary>The page's images: the stones on the main page, the saves' names on the other.</summary>
    private void fShowPage()
    {
        bool lbMain = mePage == PageEnum.Main;
        for (int liButton = 0; liButton < ButtonCount; liButton++)
        {
            maButtons[liButton].gameObject.SetActive(lbMain);
        }
        for (int liSlot = 0; liSlot < SlotCount; liSlot++)
        {
            maSlots[liSlot].gameObject.SetActive(!lbMain);
        }
        mOVersion.gameObject.SetActive(lbMain);
        if (lbMain)
        {
            fSelect(miSelected);
            return;
        }
        string lsRoot = UnderworldRevisited.UWSettings.Instance != null ? UnderworldRevisited.UWSettings.Instance.SavegameRoot : null;
        UWFont lOFont = mOData.Fonts.Get(UWFonts.FontType.Normal);
        for (int liSlot = 0; liSlot < SlotCount; liSlot++)
        {
            string lsName = lsRoot != null && UWSavegameSlots.Exists(lsRoot, liSlot + 1) ? UWSavegameSlots.GetName(lsRoot, liSlot + 1) : "-";
            UWScreenUi.SetText(maSlots[liSlot], lOFont, (liSlot + 1) + " " + lsName, fColour(UWClassicLayout.MainMenu.SelectedColourIndex),
                UWClassicLayoutUw2.MainMenu.ListWidth, true);
            UWScreenUi.Place(maSlots[liSlot], 0, UWClassicLayout.MainMenu.SaveListTop + liSlot * UWClassicLayout.MainMenu.SaveListPitch);
        }
    }

    /// <summary>The version line, drawn again only when its text changes (the check's answer, the setting).</summary>
    private void fShowVersion()
    {
        UWUpdateCheck.State lONewer = UWUpdateChecker.Newer;
        string lsText = Application.version + (lONewer != null ? "  " + UWText.F("menu.update_available", lONewer.Tag) : string.Empty);
        if (lsText == msVersionShown) return;
        msVersionShown = lsText;
        UWScreenUi.SetText(mOVersion, mOData.Fonts.Get(UWFonts.FontType.Normal), lsText, fColour(UWClassicLayout.MainMenu.UnselectedColourIndex), 316, false);
        UWScreenUi.Place(mOVersion, 2, 190);
    }

    private Color32 fColour(int piIndex)
    {
        return UWScreenUi.GetColour(mOData.Palettes, fPalette(), piIndex);
    }

    private int fPalette()
    {
        return mOData.GameData.Profile.Game == UWGame.Uw2 ? UWClassicLayoutUw2.MainMenu.Palette : UWClassicLayout.MainMenu.Palette;
    }

    /// <summary>The image under the pointer among those given; -1 for none.</summary>
    private static int fPointed(RawImage[] paImages)
    {
        Vector2 lOAt = UWPointer.Position;
        for (int liAt = 0; liAt < paImages.Length; liAt++)
        {
            if (paImages[liAt] != null && UWScreenUi.ScreenRectOf(paImages[liAt]).Contains(lOAt)) return liAt;
        }
        return -1;
    }

    /// <summary>The menu's canvas: the picture, the four stones lit and unlit, the save lines.</summary>
    private void fEnsureCanvas()
    {
        if (mOCanvas != null)
        {
            return;
        }
        mOCanvas = UWScreenUi.CreateCanvas(transform, "Main Menu", SortingOrder, out mOFrame);
        bool lbUw2 = mOData.GameData.Profile.Game == UWGame.Uw2;
        mOBackground = UWUiKit.CreateRawImageAt(mOFrame, "Picture", 0, 0);
        Texture2D lOPicture = lbUw2
            ? fFromPicture(UWScreensUw2.MainMenu(mOData.GameData.DataPath))
            : UWScreenUi.BuildTexture(mOData.Textures, UWTexture.TextureTypes.OPSCR, 0, FilterMode.Point, false);
        UWScreenUi.SetTexture(mOBackground, lOPicture);
        for (int liButton = 0; liButton < ButtonCount; liButton++)
        {
            maIdle[liButton] = UWScreenUi.BuildTexture(mOData.Textures, UWTexture.TextureTypes.OPBTN, liButton * 2, FilterMode.Point, true);
            maLit[liButton] = UWScreenUi.BuildTexture(mOData.Textures, UWTexture.TextureTypes.OPBTN, liButton * 2 + 1, FilterMode.Point, true);
            maButtons[liButton] = UWUiKit.CreateRawImageAt(mOFrame, "Stone " + liButton, 0, 0);
            if (lbUw2)
            {
                // The second game counts its stones' rows up from the bottom.
                UWScreenUi.Place(maButtons[liButton], UWClassicLayoutUw2.MainMenu.ButtonX[liButton], UWScreensUw2.ScreenHeight - UWClassicLayoutUw2.MainMenu.ButtonY[liButton]);
            }
            else
            {
                UWScreenUi.Place(maButtons[liButton], UWClassicLayout.MainMenu.Buttons[liButton].X, UWClassicLayout.MainMenu.Buttons[liButton].Y);
            }
        }
        for (int liSlot = 0; liSlot < SlotCount; liSlot++)
        {
            maSlots[liSlot] = UWUiKit.CreateRawImageAt(mOFrame, "Save " + (liSlot + 1), 0, 0);
        }
        mOVersion = UWUiKit.CreateRawImageAt(mOFrame, "Version", 0, 0);
    }

    private static Texture2D fFromPicture(UWPicture pOPicture)
    {
        return pOPicture != null ? UWTextureFactory.FromPicture(pOPicture, FilterMode.Point, "Main menu") : null;
    }
}
