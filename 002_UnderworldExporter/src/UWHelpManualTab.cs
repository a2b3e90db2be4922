using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport.UWData;
using UWDataImport.Install;

/// <summary>
/// The help window's Manual tab: the game's documents, page by page, with a row of documents above
/// the page when the install carries more than one.
/// </summary>
public sealed class UWHelpManualTab : UWHelpTab
{
    public override UWHelpTabId Id => UWHelpTabId.Manual;
    public override string TitleId => "help.tab.manual";

    /// <summary>
    /// True while reading the manual full window. While reading here a back request restores the
    /// tiled view instead of closing the window.
    /// </summary>
    public override bool CapturesKeys => UWHelpWindow.IsReading;

    public override bool Scrolls => false;

    /// <summary>
    /// The page each document was left on, by path. Kept here rather than as a single number so the
    /// others are not thrown away when the row is used.
    /// </summary>
    private static readonly Dictionary<string, int> msPages = new Dictionary<string, int>();

    private static int msPage;
    private const float DocumentRowHeight = 26f;
    private const float DocumentGap = 4f;
    private const float DocumentPadding = 6f;   
    private const float ArrowWidth = 44f;
    private const float ArrowRowHeight = 28f;

    /// <summary>
    /// The spoiler document the player is being asked to confirm. -1 when there is nothing to
    /// decide.
    /// </summary>
    private static int miAsking = -1;

    /// <summary>
    /// The name shown for a document on its button.
    /// </summary>
    private static string fDocumentName(UWGameDocuments.KindEnum peKind)
    {
        switch (peKind)
        {
            case UWGameDocuments.KindEnum.ReferenceCard:
                return UWText.T("help.manual.doc.reference");
            case UWGameDocuments.KindEnum.Map:
                return UWText.T("help.manual.doc.map");
            case UWGameDocuments.KindEnum.Memoirs:
                return UWText.T("help.manual.doc.memoirs");
            case UWGameDocuments.KindEnum.SafePassage:
                return UWText.T("help.manual.doc.passage");
            case UWGameDocuments.KindEnum.Cluebook:
                return UWText.T("help.manual.doc.cluebook");
            default:
                return UWText.T("help.manual.doc.manual");
        }
    }

    /// <summary>
    /// Switches to another document, keeping the page the current one was left on and returning to
    /// the page the new one was left on.
    /// </summary>
    private static void fShow(int piIndex)
    {
        IReadOnlyList<UWGameDocuments.Document> loDocuments = UWManual.Documents;
        if (piIndex < 0 || piIndex >= loDocuments.Count || piIndex == UWManual.Selected)
        {
            return;
        }
        // The page is only remembered when the current selection names a document in the list.
        if (UWManual.Selected < loDocuments.Count)
        {
            msPages[loDocuments[UWManual.Selected].Path] = msPage;
        }
        UWManual.Select(piIndex);
        // A document not opened before starts at its first page.
        msPage = msPages.TryGetValue(loDocuments[piIndex].Path, out int liPage) 
            ? liPage : 0;
    }

    /// <summary>
    /// The row of documents, above the manual's pages so a book is chosen before it is turned.
    /// </summary>
    /// <returns>True when the player is being asked to confirm a spoiler and the page below should
    /// not be drawn until that question is answered.</returns>
    private bool fDrawDocuments(UWHelpKitFlow pOFlow)
    {
        IReadOnlyList<UWGameDocuments.Document> loDocuments = UWManual.Documents;
        if (loDocuments.Count <= 1)
        {
            return false;
        }
        UWKitRows loKit = pOFlow.Kit;
        UWKitRows.HelpLook loLook = UWHelpKitFlow.ButtonLook(13);
        float lfWidth = pOFlow.Width;
        float[] lfWidths = new float[loDocuments.Count];
        List<int> loRows = new List<int> { 0 };
        float lfUsed = 0f;
        for (int liDocument = 0; liDocument < loDocuments.Count; liDocument++)
        {
            // Capped at the row width so one long name still fits a row. 12 is the padding around
            // the text.
            lfWidths[liDocument] = Mathf.Min(lfWidth, loKit.HelpTextWidth(fDocumentName(loDocuments[liDocument].Kind), loLook) + 12f);
            float lfNext = lfUsed + (lfUsed > 0f ? DocumentGap : 0f) + lfWidths[liDocument];
            // A button only wraps when something is already on the row, so an over-wide first
            // button never leaves an empty row.
            if (lfUsed > 0f && lfNext > lfWidth)
            {
                loRows.Add(liDocument);
                lfUsed = lfWidths[liDocument];
            }
            else
            {
                lfUsed = lfNext;
            }
        }
        Rect[] loCells = new Rect[loDocuments.Count];
        for (int liRow = 0; liRow < loRows.Count; liRow++)
        {
            int liFirst = loRows[liRow];
            int liLast = liRow + 1 < loRows.Count ? loRows[liRow + 1] : loDocuments.Count;
            Rect loRow = pOFlow.Take(DocumentRowHeight);
            // Between rows the same gap that separates buttons within one, so a document that falls
            // on a second row is not set against the row above it.
            if (liRow > 0) loRow.y += liRow * DocumentGap;
            float lfNatural = 0f;
            for (int liDocument = liFirst; liDocument < liLast; liDocument++) lfNatural += lfWidths[liDocument];
            // Leftover width is shared out so the row fills edge to edge. A 300-wide row holding
            // two buttons of 100 with one 4-point gap gives each 48 more.
            float lfEach = Mathf.Max(0f, (loRow.width - lfNatural - (liLast - liFirst - 1) * DocumentGap) / (liLast - liFirst));
            float lfX = loRow.x;
            for (int liDocument = liFirst; liDocument < liLast; liDocument++)
            {
                loCells[liDocument] = new Rect(lfX, loRow.y, lfWidths[liDocument] + lfEach, DocumentRowHeight);
                lfX += loCells[liDocument].width + DocumentGap;
            }
        }
        if (loRows.Count > 1) pOFlow.Space((loRows.Count - 1) * DocumentGap);
        for (int liDocument = 0; liDocument < loDocuments.Count; liDocument++)
        {
            // No document is marked current while a spoiler question is open.
            bool lbCurrent = liDocument == UWManual.Selected && miAsking < 0;
            Rect loDocumentRect = loCells[liDocument];
            if (loKit.HelpButton(loDocumentRect, fDocumentName(loDocuments[liDocument].Kind), loLook,
                lbCurrent ? UWGuiTheme.Hover : UWGuiTheme.Panel, UWGuiTheme.Hover, UWGuiTheme.Text))
            {
                if (loDocuments[liDocument].IsSpoiler && !UWUserSettings.CluebookConfirmed)
                {
                    miAsking = liDocument;
                }
                else
                {
                    miAsking = -1;
                    fShow(liDocument);
                }
            }
        }
        pOFlow.Space(DocumentPadding);
        if (miAsking < 0)
        {
            return false;
        }
        pOFlow.Line(UWText.T("help.manual.spoiler"), UWHelpLookEnum.Text);
        pOFlow.Space(DocumentPadding);
        Rect loAsk = pOFlow.Take(DocumentRowHeight);
        float lfEachButton = (loAsk.width - DocumentGap) / 2f;
        if (loKit.HelpButton(new Rect(loAsk.x, loAsk.y, lfEachButton, DocumentRowHeight),
            UWText.T("help.manual.spoiler_open"), loLook))
        {
            UWUserSettings.CluebookConfirmed = true;
            fShow(miAsking);
            miAsking = -1;
        }
        else if (loKit.HelpButton(new Rect(loAsk.x + lfEachButton + DocumentGap, loAsk.y, lfEachButton, DocumentRowHeight),
            UWText.T("help.manual.spoiler_cancel"), loLook))
        {
            miAsking = -1;
        }
        // Still true only while unanswered, so the page draws in the same frame the question is
        // answered.
        return miAsking >= 0;
    }

    /// <summary>
    /// Turns the pages, kept within the document.
    /// </summary>
    private static void fTurn(int piPages)
    {
        // The upper bound is kept at 0 or more so an empty document stays on page 0.
        msPage = Mathf.Clamp(msPage + piPages, 0, Mathf.Max(0, UWManual.PageCount - 1));
    }

    /// <summary>
    /// The width a page takes at the given height; 0 for no page or a page with no known size.
    /// </summary>
    private static float fPageWidth(int piPage, float pfHeight)
    {
        if (piPage < 0)
        {
            return 0f;
        }
        Vector2 loSize = UWManual.GetPageSize(piPage);
        return loSize.y <= 0f ? 0f : pfHeight * loSize.x / loSize.y;
    }

    /// <summary>
    /// The last page the view shows.
    /// </summary>
    private static int fLastShown(int piLeft, int piRight)
    {
        return Mathf.Max(piLeft, piRight);
    }

    protected override void OnDrawKit(UWHelpKitFlow pOFlow)
    {
        if (fDrawDocuments(pOFlow))
        {
            return;
        }
        if (!UWManual.EnsureOpen())
        {
            pOFlow.Line(UWText.T("help.manual.title"), UWHelpLookEnum.Heading);
            pOFlow.Line(UWManual.Problem ?? UWText.T("help.manual.cannot_show"),
                UWHelpLookEnum.Dim);
            return;
        }
        int liPages = UWManual.PageCount;
        // Re-clamped every draw, because the page count changes when another document is opened.
        // With no pages the page stays 0 rather than going to -1.
        msPage = Mathf.Clamp(msPage, 0, Mathf.Max(0, liPages - 1));
        UWKitRows loKit = pOFlow.Kit;
        UWKitRows.HelpLook loButton = UWHelpKitFlow.ButtonLook(13);
        Rect loArrows = pOFlow.Take(ArrowRowHeight);
        if (loKit.HelpButton(new Rect(loArrows.x, loArrows.y, ArrowWidth, ArrowRowHeight),
            "<", loButton))
        {
            fTurn(-1);
        }
        // 88 is the two 44-wide arrows either side of the page label.
        loKit.HelpText(new Rect(loArrows.x + ArrowWidth, loArrows.y,
            Mathf.Max(0f, loArrows.width - 88f), ArrowRowHeight),
            UWText.F("help.manual.page", msPage + 1, liPages),
            UWHelpKitFlow.OneLine(UWHelpLookEnum.Text, TextAnchor.MiddleCenter));
        if (loKit.HelpButton(new Rect(loArrows.xMax - ArrowWidth, loArrows.y,
            ArrowWidth, ArrowRowHeight), ">", loButton))
        {
            fTurn(1);
        }
        pOFlow.Line(UWText.T("help.manual.click_to_read"), UWHelpLookEnum.Dim);
        pOFlow.Space(6f);
        Rect loPage = pOFlow.Rest();
        if (loPage.width < 4f || loPage.height < 4f)
        {
            return;
        }
        // The picture is built for the pixels it will occupy, so resizing the window redraws it
        // sharp rather than stretching a bitmap built for another height.
        float lfPageScale = mOContext.Scale;
        Vector2 loPageSize = UWManual.GetPageSize(msPage);
        float lfTop = loPage.x * lfPageScale;
        float lfLeft = loPage.y * lfPageScale;
        float lfWidth = loPage.width * lfPageScale;
        float lfHeight = loPage.height * lfPageScale;
        // Fits the page inside the pane at its own aspect. A 640x800 page in a 600x800 pane
        // becomes 600 wide and 750 high.
        int liPageWidth = Mathf.FloorToInt(Mathf.Min(lfWidth, lfHeight * loPageSize.x / loPageSize.y));
        int liPageHeight = Mathf.RoundToInt(liPageWidth * loPageSize.y / loPageSize.x);
        // Below 16 pixels the page is not drawn at all.
        if (liPageWidth < 16 || liPageHeight < 16)
        {
            return;
        }
        Rect loPageDraw = new Rect(
            Mathf.Round(lfTop + (lfWidth - liPageWidth) / 2f),
            Mathf.Round(lfLeft), liPageWidth, liPageHeight);
        // The area the controls have measured is in scaled points; the rest is in output pixels.
        Rect loClick = new Rect(loPageDraw.x / lfPageScale, loPageDraw.y / lfPageScale,
            liPageWidth / lfPageScale, liPageHeight / lfPageScale);
        Texture2D loPicture = UWManual.GetPage(msPage, liPageWidth, liPageHeight);
        if (loPicture != null) loKit.Picture(loClick, loPicture);
        // Returns after opening the reading view so the wheel is not also read on this frame.
        if (loKit.PressedIn(loClick))
        {
            UWHelpWindow.SetReading(true);
            return;
        }
        float lfWheel = loKit.WheelIn(loPage);
        if (lfWheel != 0)
        {
            // Wheel down turns forward.
            fTurn(lfWheel < 0 ? 1 : -1);
        }
    }

    /// <summary>
    /// The full window. One page, or two side by side when the screen is wide enough.
    /// </summary>
    public void DrawReadingKit(UWHelpContext pOContext, UWKitRows pOKit)
    {
        // Kept so the tab uses the context the reading view was drawn with.
        mOContext = pOContext;
        int liPages = UWManual.PageCount;
        if (liPages <= 0)
        {
            UWHelpWindow.SetReading(false);
            return;
        }
        float lfScreenWidth = Screen.width;
        float lfScreenHeight = Screen.height;
        // Sized from the screen height. At 1920x1080 the margin is 32, the bottom band 54 and each
        // arrow 86, leaving pages 962 high and 1684 of width.
        float lfMargin = Mathf.Round(lfScreenHeight * 0.03f);
        float lfBottom = Mathf.Round(lfScreenHeight * 0.05f);
        float lfArrows = Mathf.Round(lfScreenHeight * 0.08f);
        float lfHeight = lfScreenHeight - 2f * lfMargin - lfBottom;
        float lfWidth = lfScreenWidth - 2f * (lfMargin + lfArrows);
        // Spreads put odd page indices on the left, as in a bound book. Page 4 shows 3 and 4, page
        // 5 shows 5 and 6, and page 0 shows alone on the right with the left side left at -1.
        int liLeft = msPage % 2 == 1 ? msPage : msPage - 1;
        int liRight = liLeft + 1 < liPages ? liLeft + 1 : -1;
        bool lbTwoPages = fPageWidth(liLeft, lfHeight)
            + fPageWidth(liRight, lfHeight) <= lfWidth;
        // A single page when two would not fit.
        if (!lbTwoPages)
        {
            // Alone, the page shown is the current one itself, not the left page of its spread.
            liLeft = msPage;
            liRight = -1;
        }
        float lfBookWidth = fPageWidth(liLeft, lfHeight) + fPageWidth(liRight, lfHeight);
        // Shrinks both pages together to fit the width. A 1200-wide spread in 1000 of room keeps
        // 5/6 of its height.
        if (lfBookWidth > lfWidth && lfBookWidth > 0f)
        {
            lfHeight *= lfWidth / lfBookWidth;
            lfBookWidth = lfWidth;
        }
        // The rest of the screen, dimmed, so the manual reads as the focus rather than as one
        // window among several.
        float lfScale = UWGuiTheme.Scale;
        float lfShadeWidth = lfScreenWidth / lfScale;
        pOKit.Fill(new Rect(0f, 0f, lfShadeWidth, 720f), UWGuiTheme.ReadingShade);
        // Rounded in pixels: the page's picture and the kit's area are different resolutions, so
        // the picture is built in output pixels and then placed in scaled points like everything
        // else.
        float lfPageLeft = Mathf.Round((lfScreenWidth - lfBookWidth) / 2f);
        float lfPageTop = Mathf.Round(lfMargin + (lfScreenHeight - 2f * lfMargin - lfBottom - lfHeight) / 2f);
        bool lbClicked = false;
        foreach (int liPage in new[] { liLeft, liRight })
        {
            if (liPage < 0)
            {
                continue;
            }
            int liPageWidth = Mathf.RoundToInt(fPageWidth(liPage, lfHeight));
            int liPageHeight = Mathf.RoundToInt(lfHeight);
            Rect loPageDraw = new Rect(lfPageLeft / lfScale, lfPageTop / lfScale,
                liPageWidth / lfScale, liPageHeight / lfScale);
            Texture2D loPicture = UWManual.GetPage(liPage, liPageWidth, liPageHeight);
            if (loPicture != null) pOKit.Picture(loPageDraw, loPicture);
            if (pOKit.PressedIn(loPageDraw)) lbClicked = true;
            lfPageLeft += liPageWidth;
        }
        // The arrows turn two pages at a time over a spread, and page by one otherwise.
        int liStep = lbTwoPages ? 2 : 1;
        float lfArrow = lfArrows / lfScale;
        float lfArrowTop = 320f;
        UWKitRows.HelpLook loArrow = UWHelpKitFlow.ButtonLook(28);
        // On the first page the back arrow is neither drawn nor clickable.
        if (msPage > 0 && pOKit.HelpButton(new Rect(lfMargin / lfScale, lfArrowTop, lfArrow, 80f),
            "<", loArrow))
        {
            fTurn(-liStep);
        }
        // Hidden once the last page is on screen, whether it is on the left or the right.
        if (fLastShown(liLeft, liRight) < liPages - 1 && pOKit.HelpButton(
            new Rect(lfShadeWidth - lfMargin / lfScale - lfArrow, lfArrowTop, lfArrow, 80f),
            ">", loArrow))
        {
            fTurn(liStep);
        }
        // A spread is labelled with both of its pages, and a single page with its own number.
        string lsPageLabel = liRight >= 0 && liLeft >= 0
            ? UWText.F("help.manual.pages", liLeft + 1, liRight + 1, liPages)
            : UWText.F("help.manual.page", Mathf.Max(liLeft, liRight) + 1, liPages);
        pOKit.HelpText(new Rect(0f, 720f - lfBottom / lfScale - lfMargin / lfScale, lfShadeWidth,
            lfBottom / lfScale), lsPageLabel + "      " + UWText.T("help.manual.reading_keys"),
            UWHelpKitFlow.OneLine(UWHelpLookEnum.Text, TextAnchor.MiddleCenter));
        Keyboard loKeyboard = Keyboard.current;
        if (loKeyboard != null)
        {
            if (pOKit.KeyWithRepeat(Key.LeftArrow) || pOKit.KeyWithRepeat(Key.PageUp))
            {
                fTurn(-liStep);
            }
            if (pOKit.KeyWithRepeat(Key.RightArrow) || pOKit.KeyWithRepeat(Key.PageDown) || pOKit.KeyWithRepeat(Key.Space))
            {
                fTurn(liStep);
            }
            if (loKeyboard.homeKey.wasPressedThisFrame)
            {
                msPage = 0;
            }
            if (loKeyboard.endKey.wasPressedThisFrame)
            {
                // Pages is above 0 here, ensured by the early return.
                msPage = liPages - 1;
            }
            // Tab held with Alt is not taken, so switching windows with Alt+Tab does not also
            // close the view.
            if (UWBack.Takes(UWBackOwner.HelpWindow) || (loKeyboard.tabKey.wasPressedThisFrame && !loKeyboard.altKey.isPressed))
            {
                UWHelpWindow.SetReading(false);
                return;
            }
        }
        // The wheel wins over a click on the same frame. Only a click with no wheel movement
        // closes the view.
        float lfWheel = pOKit.WheelIn(new Rect(0f, 0f, lfShadeWidth, 720f));
        if (lfWheel != 0)
        {
            fTurn(lfWheel < 0 ? liStep : -liStep);
        }
        else if (lbClicked)
        {
            UWHelpWindow.SetReading(false, true);
        }
    }
}
