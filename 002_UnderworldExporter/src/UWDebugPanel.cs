using System.Collections.Generic;
using UnityEngine;

using UWDataImport.UWData;

/// <summary>
///     Draws the debug overlay each frame: <see cref="UWDebugReport"/> dumps with tabs
///     and the tools when there is no report. Built on <see cref="UWKitRows"/>.
///     The screen rectangle of the panel is published so that a click aimed at the panel
///     is not taken by the game.
/// </summary>
public sealed class UWDebugPanel
{
    // ================================================================ Geometry

    private const float Margin         = 8f;    // gap to the window edges
    private const float Pad            = 8f;    // inside the panel; the solid background is this bigger than the content
    private const float TabHeight      = 24f;
    private const float TabPadding     = 14f;
    private const float TabGap         = 6f;
    private const float HeadingHeight  = 22f;
    private const float SectionGap     = 6f;
    private const float ColumnWidth    = 380f;  // what a column wants; <see cref="MinColumnWidth"/> when space is short
    private const float MinColumnWidth = 240f;
    private const float ColumnGap      = 12f;
    private const float Inset          = 6f;    // indent of the content under a section heading
    private const float LabelGap       = 10f;   // between a row's label and its value
    private const float MaxLabelShare  = 0.45f; // a long label may not starve its value
    private const float CellInnerGap   = 5f;    // between a table cell's label and its value
    private const float CellGap        = 12f;   // between table cells
    private const float MaxWidthShare  = 0.66f; // the dump panel may use this share of the window; the rest is the game's
    private const float MaxHeightShare = 0.85f;

    private const float ToolsWidth  = 600f;
    private const float ToolsHeight = 440f;

    public const int  TextSize     = 13;
    private const int HeadingSize  = 14;
    private const int SubSize      = 12;
    private const int TabSize      = 14;
    private const float FlashAlpha = 0.45f;


    /// <summary>What the user asked for with the panel's tabs.</summary>
    public enum ActionEnum { None, ShowReport, ShowTools }


    // ================================================================ Kit and colours

    private readonly UWKitRows mOKit;

    // The panel's own look, never the resource theme's.
    private static readonly Color Ground        = new Color(0.04f, 0.04f, 0.05f, 0.72f);
    private static readonly Color HeadingGround = new Color(0.14f, 0.14f, 0.16f, 0.85f);
    private static readonly Color HeadingHover  = new Color(0.22f, 0.22f, 0.26f, 0.92f);
    private static readonly Color TabGround     = new Color(0.09f, 0.09f, 0.11f, 0.85f);
    private static readonly Color LabelColour   = new Color(0.70f, 0.70f, 0.72f, 1f);


    /// <summary>Whether the panel was asked to show in the last drawn frame.</summary>
    public bool IsShown { get; private set; }

    /// <summary>The panel's screen rectangle from the last drawn frame, in screen pixels.
    /// Empty when the panel was not drawn: a stale rectangle would trap a click.</summary>
    public Rect ScreenRect { get; private set; }

    private readonly UWDebugFlash mOFlash = new UWDebugFlash();

    private string         msFolded;
    private HashSet<string> mOFolded;
    private Vector2        mOScroll;
    private bool           mbReportShown;


    /// <summary>What one section takes up, measured before it is drawn.</summary>
    private struct SectionLayout
    {
        public float Height;
        public float LabelWidth;
        public float CellWidth;
        public int   CellsPerRow;
    }


    public UWDebugPanel(Transform pOOwner)
    {
        // The panel's kit is forced to the plain palette: the debug window looks the same
        // whatever theme the game is dressed in.
        mOKit = new UWKitRows(pOOwner, 900) { FixedPalette = UWGuiTheme.Plain };
    }


    public void Dispose()
    {
        mOKit.Dispose();
    }

    /// <summary>The house look of this window, dumps and the tools panel alike.</summary>
    private static UWKitRows.HelpLook fLook(int piSize, Color pOColour, TextAnchor peAnchor = TextAnchor.UpperLeft, bool pbWraps = false, bool pbBold = false)
    {
        UWKitRows.HelpLook oReturn = new UWKitRows.HelpLook();
        oReturn.Size    = piSize;
        oReturn.Colour  = pOColour;
        oReturn.Anchor  = peAnchor;
        oReturn.Wraps   = pbWraps;
        oReturn.Bold    = pbBold;
        return oReturn;
    }

    /// <summary>The colour of a row's value for its emphasis.</summary>
    private static Color fEmphasisColour(UWDebugEmphasis peEmphasis)
    {
        switch (peEmphasis)
        {
            case UWDebugEmphasis.Dim:
                return UWGuiTheme.Plain.DimText;
            case UWDebugEmphasis.Error:
                return UWGuiTheme.Plain.Error;
            case UWDebugEmphasis.Accent:
                return UWGuiTheme.Plain.Accent;
            default:
                return UWGuiTheme.Plain.Text;
        }
    }

    // ================================================================ Drawing

    /// <summary>Called every gui frame.</summary>
    public ActionEnum Draw(bool pbShown, UWDebugReport pOReport, UWDebugTools pOTools)
    {
        mOKit.Begin(pbShown, false, false, false);
        this.IsShown = pbShown;

        if (!pbShown)
        {
            // Hiding clears mbReportShown so the next report frame resets the flash again.
            mOFlash.Reset();
            mbReportShown = false;
            ScreenRect    = default;
            return ActionEnum.None;
        }

        // The fold set is re-read only when the saved text changes.
        if (mOFolded == null || msFolded != UWUserSettings.DebugFolded)
        {
            msFolded  = UWUserSettings.DebugFolded;
            mOFolded  = UWDebugFolds.Parse(msFolded);
        }

        // The report path is taken only when tools are absent and a report exists, so fReport
        // never sees a null report.
        bool bShowTools = pOTools != null || pOReport == null;
        // At a 1200-wide window this is 1200 × 0.66 − 8 = 784. The 256 floor applies only on very
        // small windows.
        float fMaxWidth  = Mathf.Max(256f, mOKit.Width  * MaxWidthShare - Margin);
        float fMaxHeight = 604f;
        float fTop       = Margin + Pad + TabHeight + TabGap;

        if (bShowTools)
        {
            float fWidth  = Mathf.Min(ToolsWidth,  mOKit.Width - 2f * Margin - 2f * Pad);
            // The height left below the tab strip is what remains. With fTop 46 that is 604 − 38 −
            // 8 = 558, so the tools page gets its full 440.
            float fHeight = Mathf.Min(ToolsHeight, fMaxHeight - (fTop - Margin) - Margin);

            this.ScreenRect = new Rect(Margin, Margin, fWidth + 2f * Pad, fTop - Margin + fHeight + Margin);

            mOKit.Fill(ScreenRect, Ground);
            ActionEnum eReturn = fTabs(ScreenRect, true, "Shift+F7 jump   Shift+F10 spells   Esc closes");
            if (pOTools != null) pOTools.DrawTab(mOKit, new Rect(Margin + Pad, fTop, fWidth, fHeight));
            // Leaving the report for the tools page has the same effect as hiding it for the
            // flash.
            mOFlash.Reset();
            mbReportShown = false;
            mOKit.End();

            float f0 = UWGuiTheme.Scale;
            // This is the same conversion as the report path. It runs only after End, because
            // ScreenRect is used in GUI units for drawing until then.
            this.ScreenRect = new Rect(ScreenRect.x * f0, Screen.height - ScreenRect.yMax * f0, ScreenRect.width * f0, ScreenRect.height * f0);
            return eReturn;
        }

        // The first report frame after hiding or after the tools page resets the flash before
        // noting values. This way changes are only flashed while the report stays on screen.
        if (!mbReportShown) mOFlash.Reset();
        mbReportShown = true;
        mOFlash.Note(pOReport, Time.unscaledTime);
        ScreenRect = fReport(pOReport, fMaxWidth, fMaxHeight, fTop, out ActionEnum eAction);
        mOKit.End();

        float fS = UWGuiTheme.Scale;
        // GUI rectangles have their origin at the top left in scaled units, while the published
        // rectangle is in screen pixels from the bottom left. For example, at scale 2 a panel at y
        // 8 and 100 high has yMax 108, so its screen y is Screen.height minus 216.
        this.ScreenRect = new Rect(ScreenRect.x * fS, Screen.height - ScreenRect.yMax * fS, ScreenRect.width * fS, ScreenRect.height * fS);

        return eAction;
    }

    /// <summary>The tab bar the report and the tools share, with the key hint at its right, plain.</summary>
    private ActionEnum fTabs(Rect pOPanel, bool pbTools, string psHint)
    {
        UWKitRows.HelpLook oLook = fLook(TabSize, UWGuiTheme.Plain.Text, TextAnchor.MiddleCenter);

        float fX = pOPanel.x + Margin;
        float fY = pOPanel.y + Margin;

        // Each tab is drawn first, then its click is tested against the page shown.
        ActionEnum eAction = ActionEnum.None;
        // A click counts only on the tab of the page not shown, so clicking the open tab returns
        // None.
        if (fTab(ref fX, fY, "Report", !pbTools, oLook) &&  pbTools) eAction = ActionEnum.ShowReport;
        fX += 2f;
        if (fTab(ref fX, fY, "Tools",   pbTools, oLook) && !pbTools) eAction = ActionEnum.ShowTools;

        UWKitRows.HelpLook oHint = fLook(SubSize, UWGuiTheme.Plain.DimText, TextAnchor.MiddleRight);
        float fRight = pOPanel.xMax - Pad;
        // The hint takes what is left up to the panel's right edge. The width is kept at zero or
        // more when the tabs overrun.
        mOKit.HelpText(new Rect(fX + Pad, fY, Mathf.Max(0f, fRight - fX - Pad), TabHeight), psHint, in oHint);

        return eAction;
    }

    /// <summary>One tab, the active one raised so that it reads as the open page.</summary>
    private bool fTab(ref float pfX, float pfY, string psText, bool pbActive, UWKitRows.HelpLook pOLook)
    {
        float fWidth = mOKit.HelpTextWidth(psText, pOLook) + 2f * TabPadding;
        UWKitRows.HelpLook oLook = pOLook;
        oLook.Colour = pbActive ? UWGuiTheme.Plain.Accent : UWGuiTheme.Plain.DimText;

        bool bReturn = mOKit.HelpButton(new Rect(pfX, pfY, fWidth, TabHeight), psText, oLook, pbActive ? HeadingGround : TabGround, HeadingHover, UWGuiTheme.Plain.Text);
        pfX += fWidth;
        return bReturn;
    }

    /// <summary>The height of one line of <see cref="TextSize"/> text, measured as the kit does.</summary>
    private float  LineHeight
    {
        get
        {
            UWKitRows oKit = mOKit;
            string sText = "Ay";
            UWKitRows.HelpLook oLook = fLook(TextSize, UWGuiTheme.Plain.Text);
            // The sample has a tall letter and a descender, and is measured at a width of 1000 so
            // it never wraps.
            return oKit.HelpTextHeight(sText, oLook, 1000f) + 2f;
        }
    }


    /// <summary>The dump panel: the tab bar, then the scrollable body of sections in columns.</summary>
    private Rect fReport(UWDebugReport pOReport, float pfAvailableWidth, float pfAvailableHeight, float pfTop, out ActionEnum peAction)
    {
        int iSections = pOReport.Sections.Count;

        // A critter trace always takes a single column.
        float fColumnWidth = Mathf.Max(MinColumnWidth, Mathf.Min(ColumnWidth, pfAvailableWidth - 2f * Margin - 15f));
        int   iColumns     = pOReport.IsCritterTrace ? 1
                           : UWDebugColumns.Count(pfAvailableWidth - 2f * Margin - 15f, fColumnWidth, ColumnGap);

        SectionLayout[] oLayouts = new SectionLayout[iSections];
        float[]         oHeight  = new float[iSections];
        int[]           oColumn  = new int[iSections];

        for (int iSection = 0; iSection < iSections; iSection++)
        {
            oLayouts[iSection] = fMeasure(pOReport.Sections[iSection], fColumnWidth);
            oHeight [iSection] = oLayouts[iSection].Height;
        }

        // Each measured height carries a trailing SectionGap, and it is taken off once here. The
        // result is at least one line, so an empty report still has a body.
        float fContent = Mathf.Max(LineHeight, UWDebugColumns.Split(oHeight, iColumns, oColumn) - SectionGap);
        float fHeight  = Mathf.Min(fContent, pfAvailableHeight - (pfTop - Margin) - Margin);
        // Half a pixel of slack keeps rounding from switching on scrolling for content that fits.
        bool  bScrolls = fContent > fHeight + 0.5f;
        // The panel is widened only when the body scrolls.
        float fWidth   = iColumns * fColumnWidth + (iColumns - 1) * ColumnGap + (bScrolls ? 19f : 0f);

        Rect oPanel    = new Rect(Margin, Margin, fWidth + 2f * Pad, pfTop - Margin + fHeight + Margin);

        mOKit.Fill(oPanel, Ground);
        // The report's footer is shown as the hint beside the tabs.
        peAction = fTabs(oPanel, false, pOReport.Footer);

        Rect oView    = new Rect(Margin + Pad, pfTop, fWidth, fHeight);

        mOScroll      = mOKit.BeginScroll(oView, mOScroll, new Rect(0f, 0f, fWidth, fContent));

        float[] fNextY = new float[2];       // each column's own running height

        for (int iSection = 0; iSection < iSections; iSection++)
        {
            int   iColumn = oColumn[iSection];
            float fColX   = iColumn * (fColumnWidth + ColumnGap);
            fDrawSection(pOReport.Sections[iSection], oLayouts[iSection], fColX, fNextY[iColumn], fColumnWidth);
            // The section height already includes its gap, so the next section in this column
            // starts after it.
            fNextY[iColumn] += oLayouts[iSection].Height;
        }

        mOKit.EndScroll();

        return oPanel;
    }

    /// <summary>Whether a section is folded out of view, read from the saved fold set.</summary>
    private bool fIsFolded(UWDebugSection pOSection) => mOFolded.Contains(pOSection.Id);

    private SectionLayout fMeasure(UWDebugSection pOSection, float pfWidth)
    {
        // A folded section takes only its heading and gap.
        SectionLayout oLayout = new SectionLayout { Height = HeadingHeight + SectionGap, CellsPerRow = 1 };

        if (fIsFolded(pOSection)) return oLayout;

        UWKitRows.HelpLook oLookText = fLook(TextSize, UWGuiTheme.Plain.Text);
        float fInner = pfWidth - 2f * Inset;
        float fLabel = 0f;
        float fCell  = 0f;

        foreach (UWDebugRow oRow in pOSection.Rows)
        {
            // Sub headings draw their label across the full width, so they do not count toward the
            // label column.
            if (oRow.Is(UWDebugRowFlags.Column))
            {
                // The cell gap is part of the cell width, so the floor division in the next block
                // leaves room between cells.
                fCell = Mathf.Max(fCell, mOKit.HelpTextWidth(oRow.Label, oLookText) + CellInnerGap + mOKit.HelpTextWidth(oRow.Value, oLookText) + CellGap);
            }
            else if (!oRow.Is(UWDebugRowFlags.Sub1))
            {
                fLabel = Mathf.Max(fLabel, mOKit.HelpTextWidth(oRow.Label, oLookText));
            }
        }

        // The label share is capped so a long label cannot starve the value. In a 380 column the
        // inner width is 368, and the cap is 165.6.
        oLayout.LabelWidth  = fLabel > 0f ? Mathf.Min(fLabel + LabelGap, fInner * MaxLabelShare) : 0f;
        // There is at least one cell per row, so a cell wider than the column still gets its own
        // row. For example, an inner width of 368 with 100-wide cells gives 3 per row, each 122.67
        // wide.
        oLayout.CellsPerRow = fCell  > 0f ? Mathf.Max(1, Mathf.FloorToInt(fInner / fCell)) : 1;
        oLayout.CellWidth   = fInner / oLayout.CellsPerRow;

        float fLineHeight = LineHeight;
        // There are 2 pixels above the rows, matching the start at HeadingHeight + 2 in
        // fDrawSection, and 2 more are added below.
        float fContent    = 2f;
        int   iCell       = 0;

        // Table cells share a row of one line each.
        foreach (UWDebugRow oRow in pOSection.Rows)
        {
            if (oRow.Is(UWDebugRowFlags.Column))
            {
                if (iCell == 0) fContent += fLineHeight;
                iCell = (iCell + 1) % oLayout.CellsPerRow;
            }
            else
            {
                iCell     = 0;
                fContent += fRowHeight(oRow, oLayout, fInner);
            }
        }

        oLayout.Height += fContent + 2f;

        return oLayout;
    }

    /// <summary>The width a value is wrapped at in a paired row: what is left of the column after
    /// the label, the whole column when there is no label.</summary>
    private float fValueWidth(UWDebugRow pORow, SectionLayout pOLayout, float pfInner)
    {
        // A row with a null or empty label wraps its value across the whole column.
        if (!string.IsNullOrEmpty(pORow.Label)) return pfInner - pOLayout.LabelWidth;

        return pfInner;
    }

    /// <summary>The height one row takes up in the body: a sub heading is one line, any other row
    /// the wrapped height of its value, at least one line.</summary>
    private float fRowHeight(UWDebugRow pORow, SectionLayout pOLayout, float pfInner)
    {
        if (pORow.Is(UWDebugRowFlags.Sub1))
        {
            return LineHeight + 2f;
        }

        // The value is measured wrapped at the same width fDrawSection gives it. A different width
        // would make measured and drawn heights disagree.
        float fWrapped = mOKit.HelpTextHeight(pORow.Value, fLook(TextSize, UWGuiTheme.Plain.Text, TextAnchor.UpperLeft, true), fValueWidth(pORow, pOLayout, pfInner));
        // A row is at least one line high, so an empty value still takes a line.
        return Mathf.Max(LineHeight, fWrapped + 2f);
    }

    /// <summary>One section, heading then rows, all at x/y inside the scroll.</summary>
    private void fDrawSection(UWDebugSection pOSection, SectionLayout pOLayout, float pfX, float pfY, float pfWidth)
    {
        bool bFolded = fIsFolded(pOSection);
        UWKitRows.HelpLook oHead = fLook(HeadingSize, UWGuiTheme.Plain.Accent, TextAnchor.MiddleLeft, false, true);

        // The heading is a button that folds or unfolds the section.
        if (mOKit.HelpButton(new Rect(pfX, pfY, pfWidth, HeadingHeight), (bFolded ? "  +  " : "  -  ") + pOSection.Title, oHead, HeadingGround, HeadingHover, UWGuiTheme.Plain.Text))
        {
            fToggleFold(pOSection.Id);
        }

        if (bFolded) return;

        UWKitRows.HelpLook oLookLabel = fLook(TextSize, LabelColour);
        UWKitRows.HelpLook oLookValue = fLook(TextSize, UWGuiTheme.Plain.Text, TextAnchor.UpperLeft, true);
        UWKitRows.HelpLook oLookSub1  = fLook(SubSize, UWGuiTheme.Plain.DimText, TextAnchor.LowerLeft, false, true);
        float fInner = pfWidth - 2f * Inset;
        float fRight = pfX + Inset;
        float fRowY  = pfY + HeadingHeight + 2f;
        float fLine  = LineHeight;

        // A recent change is painted over the row it happened in, behind the text (<see cref="mOFlash"/>).
        float fNow = Time.unscaledTime;
        int iCell  = 0;

        foreach (UWDebugRow oRow in pOSection.Rows)
        {
            float fStrength = mOFlash.Strength(pOSection, oRow, fNow);
            // The value look is reused across rows, so its colour is set afresh each time.
            oLookValue.Colour = fEmphasisColour(oRow.Emphasis);

            if (oRow.Is(UWDebugRowFlags.Column))
            {
                float fCellX = fRight + iCell * pOLayout.CellWidth;
                float fLabelWidth = mOKit.HelpTextWidth(oRow.Label, oLookLabel);
                // The value width stays positive when the label is wider than its cell.
                Rect oCellValue = new Rect(fCellX + fLabelWidth + CellInnerGap, fRowY, Mathf.Max(1f, pOLayout.CellWidth - fLabelWidth - CellInnerGap), fLine);

                mOKit.HelpText(new Rect(fCellX, fRowY, fLabelWidth + 1f, fLine), oRow.Label, oLookLabel);
                // The wash is painted before the text so that it sits behind it.
                fFlash(oCellValue, mOKit.HelpTextWidth(oRow.Value, oLookValue), fStrength);
                // Table cells are one line high, so wrapping is switched off only for this text
                // and restored for the paired rows that follow.
                oLookValue.Wraps = false;
                mOKit.HelpText(oCellValue, oRow.Value, oLookValue);
                oLookValue.Wraps = true;
                iCell++;

                if (iCell >= pOLayout.CellsPerRow)
                {
                    iCell  = 0;
                    fRowY += fLine;
                }
                continue;
            }

            // A non-cell row ends any part-filled table row by moving down one line. This keeps
            // the drawn height equal to the count in fMeasure, where the first cell of a row adds
            // a line.
            if (iCell > 0)
            {
                iCell  = 0;
                fRowY += fLine;
            }

            float fHeight = fRowHeight(oRow, pOLayout, fInner);

            if (oRow.Is(UWDebugRowFlags.Sub1))
            {
                Rect oSub = new Rect(fRight, fRowY, fInner, fHeight);

                mOKit.HelpText(oSub, oRow.Label, oLookSub1);
                fRowY += fHeight;
                continue;
            }

            float fWidth = fValueWidth(oRow, pOLayout, fInner);

            // The value is aligned to the column's right edge and starts after LabelWidth when
            // there is a label.
            Rect oRowValue = new Rect(fRight + fInner - fWidth, fRowY, fWidth, fHeight);

            if (!string.IsNullOrEmpty(oRow.Label))
            {
                mOKit.HelpText(new Rect(fRight, fRowY, pOLayout.LabelWidth - 2f, fLine), oRow.Label, oLookLabel);
            }

            // A wrapped value's wash is no wider than the wrap width.
            fFlash(oRowValue, Mathf.Min(fWidth, mOKit.HelpTextWidth(oRow.Value, oLookValue)), fStrength);
            mOKit.HelpText(oRowValue, oRow.Value, oLookValue);
            fRowY += fHeight;
        }
    }

    /// <summary>Paints a faint wash behind a row's value, as wide as the text it covers.</summary>
    private void fFlash(Rect pORect, float pfTextWidth, float pfStrength)
    {
        // Near-zero strengths are skipped instead of filling an invisible wash.
        if (pfStrength <= 0.01f) return;

        Color oColour = UWGuiTheme.Plain.Accent;
        // The wash overhangs by 2 pixels on each side and is at least 6 wide, so a short value
        // still shows it.
        mOKit.Fill(new Rect(pORect.x - 2f, pORect.y, Mathf.Max(6f, pfTextWidth + 4f), pORect.height),
                    new Color(oColour.r, oColour.g, oColour.b, FlashAlpha * pfStrength));
    }

    /// <summary>Folds or unfolds one section and saves the collapsed set.</summary>
    private void fToggleFold(string psId)
    {
        // msFolded is updated along with the setting, so the check in Draw finds them equal and
        // does not parse again next frame.
        msFolded = UWDebugFolds.Toggle(msFolded, psId);
        mOFolded = UWDebugFolds.Parse(msFolded);
        UWUserSettings.DebugFolded = msFolded;
        // The fold set is saved on every click, not only on exit.
        UWUserSettings.Save();
    }
}
