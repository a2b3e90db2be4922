/*
 * Draws the character sheet as a standalone page, either at its own place in the modern layout or
 * inside the classic frame's side panel, and turns the skill list on clicks. Build makes the
 * overlay canvas and one image per label, then hides it all. Update runs each frame: it checks the
 * session and settings, rebuilds the page texture only when the game's geometry changes, sets
 * ScreenRect, and redraws labels only when the sheet's signature moves. UpdateClicks relies on the
 * ScreenRect and geometry that Update left, so it must run after Update to see this frame's page.
 */
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The classic statistics page standing alone in the modern interface: name, class and level, the
/// six values and the skills six at a time in the game's small font, paged by a click on the page's
/// arrows as on the old screen.
/// </summary>
public sealed class UWModernStatsPage
{
    /// <summary>
    /// Gap in unscaled pixels between the page and the screen's right edge and y zero; it is
    /// multiplied by the pixel scale when placed.
    /// </summary>
    private const float Margin = 4f;

    private readonly UWModernClassicPage mOPage = new UWModernClassicPage();
    private readonly UWVersionedTexture mOBack = new UWVersionedTexture();
    private readonly UWCharacterSheet mOSheet = new UWCharacterSheet(UWCharacterSheet.SpellingEnum.Original, UWStatsPageGeometry.SkillRows);
    private Canvas mOCanvas;
    private RawImage mOBackImage;
    private readonly UWStatsSheetLabels mOLabels = new UWStatsSheetLabels();
    private UWStatsPageGeometry mOGeometry;
    /// <summary>
    /// Signature of the sheet last drawn; int.MinValue matches no real signature, so the next
    /// refresh always redraws.
    /// </summary>
    private int miShown = int.MinValue;

    public Rect ScreenRect { get; private set; }

    public void Build(Transform pORoot)
    {
        mOCanvas = UWUiKit.CreateOverlayCanvas(pORoot, "Modern stats page", UWUiSorting.ModernParts);
        RectTransform lORoot = mOPage.Build(mOCanvas.transform, "Stats page");
        mOBackImage = UWModernClassicPage.CreateImage(lORoot, "Page");
        mOLabels.Name = UWModernClassicPage.CreateImage(lORoot, "Name");
        mOLabels.Class = UWModernClassicPage.CreateImage(lORoot, "Class");
        for (int i = 0; i < mOLabels.Values.Length; i++) mOLabels.Values[i] = UWModernClassicPage.CreateImage(lORoot, "Value " + i);
        for (int i = 0; i < mOLabels.SkillNames.Length; i++)
        {
            mOLabels.SkillNames[i] = UWModernClassicPage.CreateImage(lORoot, "Skill " + i);
            mOLabels.SkillValues[i] = UWModernClassicPage.CreateImage(lORoot, "Skill value " + i);
        }
        Hide();
    }

    public void Hide()
    {
        // A zero rect makes UpdateClicks return at once, so a hidden page takes no clicks.
        ScreenRect = Rect.zero;
        // Forces a full redraw when the page shows again.
        miShown = int.MinValue;
        if (mOCanvas != null) mOCanvas.enabled = false;
    }

    public void Update(float pfPixelScale)
    {
        IUWModernSession lOSession = UWModernUi.Session;
        // In the classic frame the page stands in the frame's side panel while it rests on it.
        UWModernClassicFrame lOFrame = UWModernClassicFrame.IsActive ? UWModernClassicFrame.Instance : null;
        if (mOCanvas == null || lOSession == null || UWModernUi.Data == null || !lOSession.Character.IsLoaded
            || (lOFrame == null ? !UWUserSettingsTable.ModernStatsPanel.Read(UWUserSettings.Data)
                : !lOFrame.ShowsPage(UWModernClassicFrame.PageEnum.Stats)))
        {
            Hide();
            return;
        }
        UWTextures lOTextures = UWModernUi.Data.Textures;
        mOGeometry = UWStatsPageGeometry.Of(lOTextures);
        bool lbSecond = mOGeometry == UWStatsPageGeometry.Uw2;
        // The stamp holds only which game's layout is shown, so the panel texture is built once
        // and rebuilt only when that switches between 1 and 2.
        UWArtStamp lOStamp = UWVersionedTexture.Colours(lbSecond ? 2 : 1, 0, 0);
        if (!mOBack.IsCurrent(lOStamp))
        {
            // The first game's stats are PANELS.GR's third page, the second game's its first.
            mOBack.Set(lOStamp, UWScreenUi.BuildTexture(lOTextures, UWTexture.TextureTypes.PANELS, lbSecond ? 0 : 2, UWModernUi.Filter, true));
        }
        Texture2D lOBack = mOBack.Texture;
        if (lOBack == null)
        {
            Hide();
            return;
        }
        mOCanvas.enabled = true;
        float lfScale = pfPixelScale * UWModernLayout.Scale(UWModernLayout.ElementEnum.StatsPanel);
        // Width is narrowed by the same factor the labels use; a 100-pixel texture at scale 2
        // becomes about 166.7 wide and 200 high for that height.
        float lfWidth = lOBack.width * lfScale * 0.8333333f, lfHeight = lOBack.height * lfScale;
        Rect lORect;
        if (lOFrame != null)
        {
            // In the frame the page's rect comes from the frame at the classic panel's place, and
            // the frame's row scale replaces the layout scale so the labels match the frame.
            lOFrame.TryGetPage(new UWRectInt(UWClassicLayout.Panel.Left, UWClassicLayout.Panel.Top, lOBack.width, lOBack.height), out lORect);
            lfScale = UWModernClassicFrame.RowScale;
        }
        else
        {
            lORect = UWModernLayout.Place(UWModernLayout.ElementEnum.StatsPanel,
                new Rect(Screen.width - Margin * pfPixelScale - lfWidth, Margin * pfPixelScale, lfWidth, lfHeight));
            UWModernLayout.Report(UWModernLayout.ElementEnum.StatsPanel, lORect);
        }
        // Kept for hit tests in UpdateClicks and for callers.
        ScreenRect = lORect;
        // The page's texts are placed in its own pixels, from its corner.
        mOPage.Lay(lORect, lfScale, 0, 0);
        UWScreenUi.SetTexture(mOBackImage, lOBack);
        mOPage.Place(mOBackImage, 0, 0);
        fRefresh(lOSession);
    }

    /// <summary>A click on the page's arrows turns its skills a page.</summary>
    public void UpdateClicks(UWControls pOControls)
    {
        // No page drawn, no geometry yet, or the pointer owned by something else or absent: clicks
        // are ignored.
        if (ScreenRect.width <= 0f || pOControls == null || mOGeometry == null || !UWModernPointer.IsFree || !UWPointer.HasMouse)
        {
            return;
        }
        Vector2 lOPointer = UWPointer.Position;
        if (!ScreenRect.Contains(lOPointer) || !pOControls.Player.CursorDrag.WasPressedThisFrame())
        {
            return;
        }
        // Converts the screen point into the page's own pixel column and text row, where the
        // geometry knows the arrows.
        mOPage.ToClassic(lOPointer, out int liX, out int liRow);
        int liStep = mOGeometry.PagingStepAt(liX, liRow);
        // A step of zero means no arrow was hit; PageSkills returning false means the skills did
        // not turn, so nothing needs redrawing.
        if (liStep != 0 && mOSheet.PageSkills(liStep))
        {
            // Forces fRefresh to redraw the turned skills on the next Update.
            miShown = int.MinValue;
        }
    }

    private void fRefresh(IUWModernSession pOSession)
    {
        pOSession.Character.BindSheet(mOSheet);
        int liSignature = mOSheet.Signature;
        // Same signature as last drawn: the labels already show it.
        if (liSignature == miShown)
        {
            return;
        }
        miShown = liSignature;
        // The small font may be null when no fonts are loaded; it is passed to Draw as is.
        UWFont lOFont = UWModernUi.Data.Fonts != null ? UWModernUi.Data.Fonts.Get(UWFonts.FontType.Small) : null;
        mOLabels.Draw(mOSheet, mOGeometry, lOFont, UWModernUi.Data.Palettes, 0, 0, mOPage.Place);
    }
}
