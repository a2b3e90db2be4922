using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The Classic preset of the modern interface: the game's own screen frame, widened to the window
/// ("Wide") or kept at its own shape ("4:3"), standing the full height of the window with the view
/// in its hole. Its side panel shows the inventory or the statistics page and turns between them;
/// the weapon draws in its own layer behind the frame, the eyes in the gargoyle's head.
/// </summary>
public sealed class UWModernClassicFrame : MonoBehaviour
{
    public enum PageEnum
    {
        Inventory,
        Stats,
    }

    private const float Squeeze = 0.8333333f;
    private const float HelpUnits = 120f;
    // The chain's pull under the side panel (CHAINS.GR's first picture, about).
    private const int ChainWidth = 16, ChainHeight = 10;

    public static UWModernClassicFrame Instance { get; private set; }

    /// <summary>The frame is up: the Classic preset in the modern interface, with a game.</summary>
    public static bool IsActive { get; private set; }

    /// <summary>Screen pixels per row of the old screen.</summary>
    public static float RowScale { get; private set; } = 1f;

    /// <summary>The frame's top edge, in screen pixels from the bottom.</summary>
    public static float TopY { get; private set; }

    /// <summary>The frame's right edge, in screen pixels.</summary>
    public static float RightEdge { get; private set; }

    /// <summary>The view hole, in screen pixels; empty while the frame is down.</summary>
    public static Rect Hole { get; private set; }

    /// <summary>Where the camera draws: the hole while the frame is up.</summary>
    public static Rect CameraRect => Hole;

    /// <summary>The row of the old screen the weapon's view starts at.</summary>
    public static int WeaponRow { get; private set; }

    /// <summary>The help window stands beside the frame, in the room the 4:3 frame leaves.</summary>
    public static bool HelpBeside { get; private set; }

    /// <summary>The middle of the view: the hole's while the frame is up, else the screen's.</summary>
    public static Vector2 ViewCentre => IsActive ? Hole.center : new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

    /// <summary>The page the side panel shows (or turns to).</summary>
    public static PageEnum Page { get; private set; } = PageEnum.Inventory;

    public static bool IsTurning => Instance != null && Instance.mOTurn.IsTurning;

    /// <summary>The layer the weapon is drawn into, behind the frame.</summary>
    public RectTransform WeaponLayer { get; private set; }

    private readonly UWPanelTurn mOTurn = new UWPanelTurn();
    private Canvas mOCanvas;
    private RawImage mOFrame;
    private Texture2D mOFrameTexture;
    private UWClassicWideGeometry mOGeometry;
    private UWDataImport.DataImport mOBuiltFor;
    private int miExtra = -1;
    private float mfLeft;
    private float mfNextStep;

    /// <summary>Turns the side panel to a page; the inventory or statistics page shows once it lands.</summary>
    public static void TurnTo(PageEnum pePage)
    {
        if (Instance == null || pePage == Page && !Instance.mOTurn.IsTurning)
        {
            return;
        }
        UWPanelTurn.SideEnum leSide = pePage == PageEnum.Stats ? UWPanelTurn.SideEnum.Stats : UWPanelTurn.SideEnum.Inventory;
        if (Instance.mOTurn.Begin(leSide))
        {
            Instance.mfNextStep = 0f;
        }
        Page = pePage;
    }

    /// <summary>Where an active spell's icon stands on the frame, as the old screen sets them out.</summary>
    public static bool TryGetSpellIcon(int piSlot, int piWidth, int piHeight, out Rect pORect)
    {
        pORect = Rect.zero;
        if (!IsActive || Instance == null)
        {
            return false;
        }
        pORect = Instance.fToScreen(UWClassicLayout.ActiveSpells.Right - piSlot * UWClassicLayout.ActiveSpells.Pitch,
            UWClassicLayout.ActiveSpells.Top, piWidth, piHeight);
        return true;
    }

    /// <summary>The foe's eyes in the gargoyle's head: centred in it, in screen pixels.</summary>
    public static Rect EyesRect(int piWidth, int piHeight)
    {
        if (!IsActive || Instance == null)
        {
            return Rect.zero;
        }
        UWRectInt lOHead = UWClassicLayout.Frame.GargoyleHead;
        return Instance.fToScreen(lOHead.X + (lOHead.Width - piWidth) / 2, lOHead.Y + (lOHead.Height - piHeight) / 2, piWidth, piHeight);
    }

    /// <summary>Where a page of the old screen stands on the frame, and its pixel scale.</summary>
    public bool TryGetPage(UWRectInt pOClassic, out Rect pORect)
    {
        pORect = IsActive ? fToScreen(pOClassic.X, pOClassic.Y, pOClassic.Width, pOClassic.Height) : Rect.zero;
        return IsActive;
    }

    /// <summary>Whether the side panel rests on the page, not turning.</summary>
    public bool ShowsPage(PageEnum pePage)
    {
        return IsActive && !mOTurn.IsTurning && Page == pePage;
    }

    /// <summary>The point lies on the frame's art (not in the view's hole).</summary>
    public bool IsOverFrame(Vector2 pOPointer)
    {
        if (!IsActive)
        {
            return false;
        }
        Rect lOFrame = new Rect(mfLeft, 0f, RightEdge - mfLeft, TopY);
        return lOFrame.Contains(pOPointer) && !Hole.Contains(pOPointer);
    }

    public void Init()
    {
        Instance = this;
        mOCanvas = UWUiKit.CreateOverlayCanvas(transform, "Classic wide frame", UWUiSorting.ClassicWideFrame);
        // The weapon layer first, so the frame draws over it.
        WeaponLayer = UWUiKit.CreateStretchedGroup(mOCanvas.transform, "Weapon layer");
        mOFrame = UWUiKit.CreateRawImage(mOCanvas.transform, "Frame", false);
        UWPixelArtUI.Apply(mOFrame);
        mOCanvas.enabled = false;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
            IsActive = false;
        }
        if (mOFrameTexture != null) Destroy(mOFrameTexture);
    }

    /// <summary>Lays the frame out for this frame of play; pbHas is whether the session offers it.</summary>
    public void Tick(bool pbHas)
    {
        UWDataImport.DataImport lOData = UWModernUi.Data;
        IsActive = pbHas && mOCanvas != null && UWModernUi.IsActive && UWModernUi.Session != null && lOData != null
            && UWModernLayout.Preset == UWModernLayout.PresetEnum.Classic;
        if (!IsActive)
        {
            Hole = Rect.zero;
            HelpBeside = false;
            if (mOCanvas != null) mOCanvas.enabled = false;
            return;
        }
        mOCanvas.enabled = true;
        RowScale = Screen.height / 200f;
        float lfColumn = RowScale * Squeeze;
        // Wide fills the window; 4:3 keeps the old screen's shape.
        int liExtra = UWUserSettings.ClassicWide4By3 ? 0 : Mathf.Max(0, Mathf.FloorToInt(Screen.width / lfColumn) - 320);
        if (liExtra != miExtra || lOData != mOBuiltFor || mOFrameTexture == null)
        {
            fBuild(lOData, liExtra);
        }
        float lfWidth = mOFrameTexture != null ? mOFrameTexture.width * lfColumn : 320f * lfColumn;
        float lfSpare = Screen.width - lfWidth;
        // Open help takes the room beside a narrow frame, which then stands at the left.
        HelpBeside = UWHelpLayout.IsOpen && lfSpare >= HelpUnits * UWGuiTheme.Scale;
        mfLeft = HelpBeside ? 0f : Mathf.Round(lfSpare * 0.5f);
        RightEdge = mfLeft + lfWidth;
        TopY = Screen.height;
        UWUiKit.SetRect(mOFrame.rectTransform, mfLeft, 0f, lfWidth, Screen.height);
        mOFrame.texture = mOFrameTexture;
        mOFrame.enabled = mOFrameTexture != null;
        UWRectInt lOHole = UWClassicLayout.ClassicWide.Hole;
        Hole = new Rect(mfLeft + (lOHole.X + liExtra / 2) * lfColumn, (200 - lOHole.Y - lOHole.Height) * RowScale,
            (lOHole.Width + liExtra) * lfColumn, lOHole.Height * RowScale);
        WeaponRow = mOGeometry != null ? mOGeometry.WeaponRow : lOHole.Y;
        fApplyCamera();
        fTurn();
        // A click on the chain under the side panel turns it, as on the old screen.
        if (UWModernPointer.IsFree && UWPointer.HasMouse && UWMouseButtons.LeftPressed && !UWModernUi.IsHelpUnderPointer
            && fToScreen(UWClassicLayout.Panel.ChainLeft, UWClassicLayout.Panel.ChainTop, ChainWidth, ChainHeight).Contains(UWPointer.Position))
        {
            TurnTo(Page == PageEnum.Stats ? PageEnum.Inventory : PageEnum.Stats);
        }
    }

    // The first game's camera is sized here; the second game's screen reads CameraRect itself.
    private void fApplyCamera()
    {
        if (UWGameScreenUw2.Current != null || Camera.main == null || Screen.width <= 0 || Screen.height <= 0)
        {
            return;
        }
        Rect lORect = new Rect(Hole.x / Screen.width, Hole.y / Screen.height, Hole.width / Screen.width, Hole.height / Screen.height);
        if (Camera.main.rect != lORect)
        {
            Camera.main.rect = lORect;
        }
    }

    private void fTurn()
    {
        if (!mOTurn.IsTurning || Time.unscaledTime < mfNextStep)
        {
            return;
        }
        mOTurn.Advance();
        mfNextStep = Time.unscaledTime + UWClassicLayout.Panel.TurnStepSeconds;
    }

    private void fBuild(UWDataImport.DataImport pOData, int piExtra)
    {
        miExtra = piExtra;
        mOBuiltFor = pOData;
        mOGeometry = UWClassicWideGeometry.Of(pOData.Textures);
        mOTurn.Slides = mOGeometry.PanelSlides;
        UWClassicWideBuilder.ClassicWideFrame lOFrame = UWHudArt.BuildClassicWideFrame(pOData.Textures, piExtra);
        if (mOFrameTexture != null) Destroy(mOFrameTexture);
        mOFrameTexture = lOFrame != null && lOFrame.Picture != null
            ? UWTextureFactory.FromPicture(lOFrame.Picture, UWModernUi.Filter, "Classic wide frame")
            : null;
    }

    // A rect of the old screen (corner and size, rows from the top) on the widened frame.
    private Rect fToScreen(int piX, int piY, int piWidth, int piHeight)
    {
        float lfColumn = RowScale * Squeeze;
        int liShift = mOGeometry != null ? mOGeometry.ShiftX(piX, piY, miExtra) : miExtra / 2;
        return new Rect(mfLeft + (piX + liShift) * lfColumn, (200 - piY - piHeight) * RowScale, piWidth * lfColumn, piHeight * RowScale);
    }
}
