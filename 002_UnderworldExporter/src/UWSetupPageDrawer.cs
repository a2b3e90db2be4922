using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Turns a <see cref="UWSetupPage"/> into a screen - one row after another, through the rows backend.
///
/// Where the backend sizes by text, labels that ask more room than their columns offer widen
/// the page's columns by one shift (<see cref="LabelShift"/>), and sliders' value columns widen to
/// their widest value (<see cref="fValueSized"/>).
/// </summary>
public sealed class UWSetupPageDrawer {
    private readonly IUWRows mORows;
    /// <summary>
    /// Widest value text a slider showed, per row. Cleared on a language change
    /// (<see cref="miValueLanguage"/>).
    /// </summary>
    private readonly Dictionary<UWSetupRow, float> mOValueWidths = new Dictionary<UWSetupRow, float>();
    /// <summary>
    /// Compared with UWText.LanguageVersion on every sized slider draw. Any difference clears the
    /// stored widths, so a new language's value texts are measured afresh.
    /// </summary>
    private int miValueLanguage = -1;

    public UWSetupPageDrawer(IUWRows pORows) {
        mORows = pORows;
    }

    /// <summary>
    /// Draws - from the top, one row below the next.
    /// </summary>
    public float Draw(UWSetupPage pOPage, float pfLeft, float pfTop, float pfInner) {
        UWUserData oData = UWUserSettings.Data;
        float fNext = pfTop;
        // Worked out once per draw, before any row, so every row on the page moves by the same
        // amount, rows above the longest label too.
        float fShift = fLabelShift(pOPage, oData);

        foreach (UWSetupRow oRow in pOPage.Rows) {
            if (!fIsVisible(oRow, oData)) {
                continue;
            }
            // A disabled row is still drawn and keeps its height.
            bool isEnabledOwned = oRow.EnabledWhen != null || oRow.Def != null && oRow.Def.EnabledWhen != null;
            // Only rows with a condition set Enabled, and each puts it back to true. A row without
            // one draws with whatever state the caller left.
            if (isEnabledOwned) {
                mORows.Enabled = oRow.EnabledWhen != null ? oRow.EnabledWhen() : oRow.Def.IsEnabled(oData);
            }
            fNext = fDrawRow(oRow, oData, pfLeft, fNext, pfInner, fShift);
            if (isEnabledOwned) {
                mORows.Enabled = true;
            }
        }

        return fNext;
    }

    /// <summary>
    /// The most room any visible row's or column label's text asks beyond its column - one
    /// number for the whole page.
    /// </summary>
    private float fLabelShift(UWSetupPage pOPage, UWUserData pOData) {
        if (!mORows.SizesByText) {
            return 0f;
        }

        float fShift = 0f;

        foreach (UWSetupRow oRow in pOPage.Rows) {
            if (!fIsVisible(oRow, pOData)) {
                continue;
            }
            float fAsks, fTape;
            switch (oRow.Kind) {
            case UWSetupRow.KindEnum.ChoiceRow:
                fAsks = mORows.LabelWidth(fLabel(oRow));
                fTape = oRow.ChoiceColumns.LabelWidth;
                break;
            case UWSetupRow.KindEnum.Slider:
                // Written as !(> 0) so a NaN label width is skipped as well as zero or less. A
                // slider without a label column never widens the page.
                if (!(oRow.SliderColumns.LabelWidth > 0f)) {
                    continue;
                }
                fAsks = mORows.LabelWidth(fLabel(oRow));
                fTape = oRow.SliderColumns.LabelWidth;
                break;
            case UWSetupRow.KindEnum.Toggle:
                if (!fBesideNext(oRow)) {
                    continue;
                }
                fAsks = mORows.ToggleWidth(fToggleText(oRow));
                fTape = oRow.Width;
                break;
            case UWSetupRow.KindEnum.Info:
                if (!fBesideNext(oRow)) {
                    continue;
                }
                fAsks = mORows.TextWidth(fLabel(oRow), fLook(oRow.Look));
                fTape = oRow.Width;
                break;
            case UWSetupRow.KindEnum.Action:
                if (!fBesideNext(oRow)) {
                    continue;
                }
                // Action and item rows count whatever FitWidth returns beyond their own width as
                // shift: 130 for a 100-pixel row gives 30.
                fShift = Math.Max(fShift, mORows.FitWidth(fLabel(oRow), oRow.Width) - oRow.Width);
                continue;
            case UWSetupRow.KindEnum.Item:
                if (!fBesideNext(oRow)) {
                    continue;
                }
                fShift = Math.Max(fShift, mORows.FitWidth(fLabel(oRow), oRow.Width) - oRow.Width);
                continue;
            default:
                continue;
            }
            fShift = Math.Max(fShift, UWRowSizing.LabelShift(fAsks, fTape));
        }

        foreach (var oLabel in pOPage.ColumnLabels) {
            fShift = Math.Max(fShift, UWRowSizing.LabelShift(mORows.LabelWidth(oLabel.Key),
                oLabel.Value));
        }

        return fShift;
    }

    /// <summary>
    /// Whether the row has its own width, stands at the left edge and does not advance the line.
    /// </summary>
    private static bool fBesideNext(UWSetupRow pORow) {
        // Advance 0 means the next row starts at the same top, so this row shares its line with
        // the rows after it. The label shift widens it, and InnerNeeded leaves it out.
        return pORow.Width > 0f && pORow.X <= 0f && pORow.Advance == 0f;
    }

    /// <summary>
    /// The row's X, width and width-less moved by the page's label shift.
    /// </summary>
    private static void fShifted(UWSetupRow pORow, float pfShift, ref float pfX,
            ref float pfWidth, ref float pfWidthLess) {
        // X and WidthLess both grow by the shift, so a row that takes the column's width keeps its
        // right edge. X 200, WidthLess 200 and shift 30 give X 230 and width pfInner - 230, with
        // the right edge still at pfLeft + pfInner.
        if (pORow.X > 0f) {
            pfX += pfShift;

            if (pfWidth <= 0f) {
                pfWidthLess += pfShift;
            }
        } else if (pORow.Kind == UWSetupRow.KindEnum.Toggle ||
                pORow.Kind == UWSetupRow.KindEnum.Info ||
                pORow.Kind == UWSetupRow.KindEnum.Action ||
                pORow.Kind == UWSetupRow.KindEnum.Item) {
            // A row with its own width at the left edge grows by the shift.
            if (fBesideNext(pORow)) {
                pfWidth += pfShift;
            }
        }
    }

    /// <summary>
    /// A choice row's columns widened by the page's label shift.
    /// </summary>
    private static UWChoiceColumns fShifted(in UWChoiceColumns pOColumns, float pfShift) {
        // ChoicesLeft and ChoicesLess grow with the label, so the choices start later and keep
        // their right edge.
        return new UWChoiceColumns(pOColumns.LabelLeft, pOColumns.LabelWidth + pfShift,
            pOColumns.ChoicesLeft + pfShift, pOColumns.ChoicesLess + pfShift);
    }

    /// <summary>
    /// A slider row's columns widened by the page's label shift - a slider without a label column
    /// stays as it is.
    /// </summary>
    private static UWSliderColumns fShifted(in UWSliderColumns pOColumns, float pfShift) {
        if (pOColumns.LabelWidth <= 0f) {
            return pOColumns;
        }

        return new UWSliderColumns(pOColumns.LabelLeft, pOColumns.LabelWidth + pfShift,
            pOColumns.SliderLeft + pfShift, pOColumns.SliderLess + pfShift,
            pOColumns.ArrowsAt, pOColumns.ValueAt, pOColumns.ValueWidth);
    }

    /// <summary>
    /// Whether the row stands on the page on this draw - its own condition, else its setting's
    /// (<see cref="UWSetupRow.VisibleWhen"/>).
    /// </summary>
    private static bool fIsVisible(UWSetupRow pORow, UWUserData pOData) {
        if (pORow.VisibleWhen != null) {
            return pORow.VisibleWhen();
        }

        return pORow.Def == null || pORow.Def.IsVisible(pOData);
    }

    /// <summary>
    /// Draws one row, returns the offset of the line after it.
    /// </summary>
    private float fDrawRow(UWSetupRow pORow, UWUserData pOData, float pfLeft, float pfTop,
            float pfInner, float pfShift) {
        float fX = pORow.X;
        float fWidth = pORow.Width;
        float fWidthLess = pORow.WidthLess;

        if (pfShift > 0f) {
            fShifted(pORow, pfShift, ref fX, ref fWidth, ref fWidthLess);
        }

        float fRectLeft = pfLeft + fX;
        float fRectWidth = fWidth > 0f ? fWidth : pfInner - fWidthLess;

        Rect oRowRect = new Rect(fRectLeft, pfTop, fRectWidth, pORow.Height);

        switch (pORow.Kind) {
            case UWSetupRow.KindEnum.Title:
                mORows.Title(oRowRect, fLabel(pORow));
                break;
            case UWSetupRow.KindEnum.Hint:
                // A hint is as tall as its text needs, never under MinHeight; Height is not used
                // for it.
                float fHintHeight = Mathf.Max(pORow.MinHeight, mORows.Hint(fRectLeft, pfTop,
                    fRectWidth, pORow.TextOf == null ? pORow.Text ?? pORow.Def.Hint : pORow.TextOf()));
                return pfTop + fHintHeight + pORow.Advance;
            case UWSetupRow.KindEnum.Separator:
                mORows.Separator(oRowRect);
                break;
            case UWSetupRow.KindEnum.Space:
                break;
            case UWSetupRow.KindEnum.Toggle:
                // The box stands as tall as its words need; the rows after it move down by the
                // extra height.
                float fToggleHeight = mORows.ToggleHeight(oRowRect.width, fToggleText(pORow),
                    oRowRect.height);
                oRowRect.height = fToggleHeight;
                fToggle(pORow, pOData, oRowRect);
                // Example: Height 26, Advance 30 and words needing 44 give the next row pfTop +
                // 48.
                return pfTop + pORow.Advance + (fToggleHeight - pORow.Height);
            case UWSetupRow.KindEnum.Choices:
            case UWSetupRow.KindEnum.ChoiceRow:
                // Each extra line of choices moves the rows after it down by one row height.
                UWChoiceColumns oColumns = pfShift > 0f ? fShifted(in pORow.ChoiceColumns, pfShift) :
                    pORow.ChoiceColumns;
                bool isNested = pORow.Kind == UWSetupRow.KindEnum.ChoiceRow;
                // A ChoiceRow wraps in the width left after ChoicesLess and ignores Gap; plain
                // choices use the whole row and Gap. One line adds nothing; three lines at Height
                // 26 add 52.
                int fLines = mORows.ChoiceLines(isNested ? oRowRect.width - oColumns.ChoicesLess :
                    oRowRect.width, pORow.Choices ?? pORow.Def.ChoiceLabels, isNested ? 0f : pORow.Gap);
                fChoices(pORow, pOData, oRowRect, in oColumns);
                return pfTop + pORow.Advance + (fLines - 1) * pORow.Height;
            case UWSetupRow.KindEnum.Slider:
                fSlider(pORow, pOData, oRowRect, pfShift > 0f ? fShifted(in pORow.SliderColumns, pfShift) :
                    pORow.SliderColumns);
                break;
            case UWSetupRow.KindEnum.Action:
                if (mORows.Action(fFitted(pORow, oRowRect), fLabel(pORow))) {
                    pORow.Press();
                }
                break;
            case UWSetupRow.KindEnum.Item:
                if (mORows.Item(fFitted(pORow, oRowRect), fLabel(pORow), pORow.IsCurrent != null && pORow.IsCurrent())) {
                    pORow.Press();
                }
                break;
            case UWSetupRow.KindEnum.Info:
                mORows.Info(oRowRect, fLabel(pORow), fLook(pORow.Look));
                break;
            case UWSetupRow.KindEnum.Custom:
                // A custom row returns its own next top. The label shift, X, Width, Height and
                // Advance are not applied, and pfLeft is the page's left edge.
                return pORow.Draw(pfLeft, pfTop, pfInner);
        }

        return pfTop + pORow.Advance;
    }

    /// <summary>
    /// The row's rect fitted to its label where the row has its own width.
    /// </summary>
    private Rect fFitted(UWSetupRow pORow, Rect pORect) {
        if (pORow.Width <= 0f) {
            return pORect;
        }

        return new Rect(pORect.x, pORect.y, mORows.FitWidth(fLabel(pORow), pORect.width),
            pORect.height);
    }

    /// <summary>
    /// What the row says now.
    /// </summary>
    private static string fLabel(UWSetupRow pORow) {
        string sLabel = pORow.TextOf == null ? pORow.Text ?? (pORow.Def != null ? pORow.Def.Label : null) : pORow.TextOf();

        // Indent adds two spaces to the text, so an indented toggle, which gets two more in
        // fToggleText, shows four.
        return pORow.Indent ? "  " + sLabel : sLabel;
    }

    /// <summary>
    /// What the toggle's box says - its label after two spaces.
    /// </summary>
    private static string fToggleText(UWSetupRow pORow) {
        return "  " + fLabel(pORow);
    }

    /// <summary>
    /// Draws one toggle row and writes its setting when the player presses it.
    /// </summary>
    private void fToggle(UWSetupRow pORow, UWUserData pOData, Rect pORect) {
        bool fbOn = pORow.GetOn != null ? pORow.GetOn() : UWUserSettingsTable.ReadSwitch(pORow.Def, pOData);
        bool fbNew = mORows.Toggle(pORect, fbOn, fToggleText(pORow));

        // Nothing changed: no write, no save and no hooks.
        if (fbNew == fbOn) {
            return;
        }

        // With its own setter the row stores the value itself; the drawer saves only when it
        // writes the setting.
        if (pORow.SetOn != null) {
            pORow.SetOn(fbNew);
        } else {
            UWUserSettingsTable.WriteSwitch(pORow.Def, pOData, fbNew);
            UWUserSettings.Save();
        }

        fChanged(pORow, pOData);
    }

    /// <summary>
    /// Draws one choices row and writes the picked choice's setting when the player picks one.
    /// </summary>
    private void fChoices(UWSetupRow pORow, UWUserData pOData, Rect pORect, in UWChoiceColumns pOColumns) {
        string[] oChoices = pORow.Choices ?? pORow.Def.ChoiceLabels;
        int fiIndex = pORow.GetIndex != null ? pORow.GetIndex() : fIndexOf(pORow.Def, pOData);
        int fiNew = pORow.Kind == UWSetupRow.KindEnum.ChoiceRow
            ? mORows.ChoiceRow(pORect, in pOColumns, fLabel(pORow), oChoices, fiIndex, pORow.TextOnlyChoices)
            : mORows.Choices(pORect, oChoices, fiIndex, pORow.Gap, pORow.Faced,
                pORow.EnabledChoices == null ? -1 : pORow.EnabledChoices(), pORow.TextOnlyChoices);

        // A negative index means no pick on this draw. Picking the current choice passes only with
        // PressCurrent, which runs Choose and the hooks again.
        if (fiNew < 0 || fiNew == fiIndex && !pORow.PressCurrent) {
            return;
        }

        if (pORow.Choose != null) {
            pORow.Choose(fiNew);
        } else {
            // A switch offered as choices, or any setting other than UWIntSettingDef, is stored as
            // on or off. Index 1 is on, flipped by Invert, so with Invert set, index 1 turns it
            // off.
            if (pORow.Def is UWIntSettingDef oChoice && oChoice.Kind != UWSettingKind.Switch) {
                oChoice.Write(pOData, oChoice.ValueAt(fiNew));
            } else {
                UWUserSettingsTable.WriteSwitch(pORow.Def, pOData,
                    (fiNew == 1) != pORow.Def.Invert);
            }

            UWUserSettings.Save();
        }

        fChanged(pORow, pOData);
    }

    /// <summary>
    /// The setting's current choice index - a switch's, else the value's index.
    /// </summary>
    private static int fIndexOf(UWSettingDef pODef, UWUserData pOData) {
        // A setting that is not a switch must be a UWIntSettingDef here; the cast throws
        // otherwise.
        return pODef.Kind == UWSettingKind.Switch
            ? UWUserSettingsTable.SwitchIndex(pODef, pOData)
            : ((UWIntSettingDef)pODef).IndexOf(pOData);
    }

    /// <summary>
    /// Draws one slider row and writes the setting when the player changes it.
    /// </summary>
    private void fSlider(UWSetupRow pORow, UWUserData pOData, Rect pORect, in UWSliderColumns pOColumns) {
        UWFloatSettingDef oSliderSetting = pORow.Def as UWFloatSettingDef;
        // fMin holds the row's current value and fMax its step; the limits are fiCurMin and
        // fiCurMax.
        float fMin = pORow.Get == null ? oSliderSetting.Read(pOData) : pORow.Get();
        float fiCurMin = !float.IsNaN(pORow.Min) ? pORow.Min : oSliderSetting.Min;
        float fiCurMax = pORow.MaxOf != null ? pORow.MaxOf() :
            !float.IsNaN(pORow.Max) ? pORow.Max : oSliderSetting.Max;
        float fMax = !float.IsNaN(pORow.Step) ? pORow.Step : oSliderSetting.Step;
        // A row whose Format is None falls back to the setting's format; it cannot hide a format
        // the setting has.
        UWSettingFormat eFormat = pORow.Format != UWSettingFormat.None ? pORow.Format :
            pORow.Def == null ? UWSettingFormat.None : pORow.Def.Format;
        string sLabel = pOColumns.LabelWidth > 0f ? fLabel(pORow) : null;
        Func<float, string> pFFormat = pORow.FormatWith ?? FormatOf(eFormat);
        UWSliderColumns oColumns = mORows.SizesByText
            ? fValueSized(pORow, in pOColumns, pFFormat, fiCurMin, fiCurMax, fMin) : pOColumns;
        float fValue = mORows.Slider(pORect, in oColumns, sLabel, fMin, fiCurMin, fiCurMax, fMax,
            pORow.Clamp, pFFormat);

        // A move is compared as the format shows it. With Percent, 0.501 to 0.504 shows 50 % both
        // times, so nothing is stored and no hook runs.
        if (!IsChanged(eFormat, fMin, fValue)) {
            return;
        }

        if (pORow.Set != null) {
            pORow.Set(fValue);
        } else {
            oSliderSetting.Write(pOData, fValue);
            UWUserSettings.Save();
        }

        fChanged(pORow, pOData);
    }

    /// <summary>
    /// The row's setting changed - the setting's own hook, then the row's own.
    /// </summary>
    private static void fChanged(UWSetupRow pORow, UWUserData pOData) {
        if (pORow.Def != null && pORow.Def.OnChange != null) {
            pORow.Def.OnChange(pOData);
        }

        if (pORow.OnChange != null) {
            pORow.OnChange();
        }
    }

    /// <summary>
    /// Which look the backend draws for a row look.
    /// </summary>
    private static UWRowInfoEnum fLook(UWSetupRow.LookEnum peLook) {
        switch (peLook) {
            case UWSetupRow.LookEnum.Heading: return UWRowInfoEnum.Heading;
            case UWSetupRow.LookEnum.Dim: return UWRowInfoEnum.Dim;
            case UWSetupRow.LookEnum.Accent: return UWRowInfoEnum.Accent;
            case UWSetupRow.LookEnum.Error: return UWRowInfoEnum.Error;
            default: return UWRowInfoEnum.Row;
        }
    }

    /// <summary>
    /// How a number is shown. Decimals use the invariant culture.
    /// </summary>
    public static Func<float, string> FormatOf(UWSettingFormat peFormat) {
        switch (peFormat) {
            case UWSettingFormat.Percent: return msPercent;
            case UWSettingFormat.TwoDecimals: return msTwoDecimals;
            case UWSettingFormat.Milliseconds: return msMilliseconds;
            case UWSettingFormat.Degrees: return msDegrees;
            case UWSettingFormat.Factor: return msFactor;
            case UWSettingFormat.ShadeSteps: return msShadeSteps;
            case UWSettingFormat.WholePercent: return msWholePercent;
            case UWSettingFormat.Number: return msNumber;
            // No format shows nothing, so a slider without one measures an empty value text.
            default: return pfValue => string.Empty;
        }
    }

    private static readonly Func<float, string> msPercent = pfValue =>
        Mathf.RoundToInt(pfValue * 100f) + " %";
    private static readonly Func<float, string> msTwoDecimals = pfValue =>
        pfValue.ToString("0.00", CultureInfo.InvariantCulture);
    private static readonly Func<float, string> msMilliseconds = pfValue =>
        Mathf.RoundToInt(pfValue * 1000f) + " ms";
    private static readonly Func<float, string> msDegrees = pfValue =>
        Mathf.RoundToInt(pfValue) + "°";
    private static readonly Func<float, string> msFactor = pfValue =>
        Mathf.RoundToInt(pfValue) + "x";
    private static readonly Func<float, string> msShadeSteps = pfValue =>
        pfValue <= 0f ? UWText.T("setup.format.steps_off")
            : UWText.F("setup.format.steps", pfValue.ToString("0.#"));
    private static readonly Func<float, string> msWholePercent = pfValue =>
        Mathf.RoundToInt(pfValue) + " %";
    private static readonly Func<float, string> msNumber = pfValue =>
        Mathf.RoundToInt(pfValue).ToString();

    /// <summary>
    /// Whether a slider's value changed as far as its format shows it - rounded formats compare
    /// rounded values, the others approximately.
    /// </summary>
    public static bool IsChanged(UWSettingFormat peFormat, float pfBefore, float pfAfter) {
        switch (peFormat) {
            case UWSettingFormat.Percent:
                return Mathf.RoundToInt(pfAfter * 100f) != Mathf.RoundToInt(pfBefore * 100f);
            case UWSettingFormat.Milliseconds:
                return Mathf.RoundToInt(pfAfter * 1000f) != Mathf.RoundToInt(pfBefore * 1000f);
            case UWSettingFormat.Degrees:
            case UWSettingFormat.Factor:
            case UWSettingFormat.WholePercent:
            case UWSettingFormat.Number:
                return Mathf.RoundToInt(pfAfter) != Mathf.RoundToInt(pfBefore);
            default:
                return !Mathf.Approximately(pfAfter, pfBefore);
        }
    }

    /// <summary>
    /// The slider's columns with the value column as wide as the widest value text the row has
    /// shown - its minimum, its maximum and its current value included.
    /// </summary>
    private UWSliderColumns fValueSized(UWSetupRow pORow, in UWSliderColumns pOColumns,
            Func<float, string> pFFormat, float pfMin, float pfMax, float pfValue) {
        if (miValueLanguage != UWText.LanguageVersion) {
            miValueLanguage = UWText.LanguageVersion;
            mOValueWidths.Clear();
        }

        // A row not yet seen reads 0. The width only grows within one language, so the value
        // column does not jump back as the value text shortens.
        mOValueWidths.TryGetValue(pORow, out float fWidth);
        fWidth = Math.Max(fWidth, Math.Max(mORows.LabelWidth(pFFormat(pfMin)),
            Math.Max(mORows.LabelWidth(pFFormat(pfMax)), mORows.LabelWidth(pFFormat(pfValue)))));
        mOValueWidths[pORow] = fWidth;

        return WithValueWidth(in pOColumns, fWidth);
    }

    /// <summary>
    /// The row the shift gives for the page (<see cref="fLabelShift"/>).
    /// </summary>
    public float LabelShift(UWSetupPage pOPage) {
        return fLabelShift(pOPage, UWUserSettings.Data);
    }

    /// <summary>
    /// The slider's columns with the value column widened to the given width - the slider
    /// shortened and the value and arrows moved right by the growth.
    /// </summary>
    public static UWSliderColumns WithValueWidth(in UWSliderColumns pOColumns,
            float pfWidth) {
        // Example: ValueWidth 40 and a 55-pixel text grow by 15. SliderLess, ValueAt and
        // ValueWidth gain 15, and ArrowsAt does too unless it is 0, which stays 0. A narrower text
        // leaves the columns as they are.
        float fiGrow = pfWidth - pOColumns.ValueWidth;

        if (fiGrow <= 0f) {
            return pOColumns;
        }

        return new UWSliderColumns(pOColumns.LabelLeft, pOColumns.LabelWidth,
            pOColumns.SliderLeft, pOColumns.SliderLess + fiGrow,
            pOColumns.ArrowsAt > 0f ? pOColumns.ArrowsAt + fiGrow : 0f,
            pOColumns.ValueAt + fiGrow, pOColumns.ValueWidth + fiGrow);
    }

    /// <summary>
    /// The slider's columns widened by the room its label asks beyond its label column.
    /// </summary>
    public static UWSliderColumns WithLabel(IUWRows pORows, in UWSliderColumns pOColumns, string psLabel) {
        if (!pORows.SizesByText || pOColumns.LabelWidth <= 0f) {
            return pOColumns;
        }

        float fShift = UWRowSizing.LabelShift(pORows.LabelWidth(psLabel), pOColumns.LabelWidth);

        if (!(fShift > 0f)) {
            return pOColumns;
        }

        return fShifted(in pOColumns, fShift);
    }

    /// <summary>
    /// The inner width the page's rows need at the current language's words, the page's label
    /// shift included.
    /// </summary>
    public float InnerNeeded(UWSetupPage pOPage) {
        if (!mORows.SizesByText) {
            return 0f;
        }

        UWUserData oData = UWUserSettings.Data;
        float fShift = fLabelShift(pOPage, oData);
        float fInner = 0f;

        foreach (UWSetupRow oRow in pOPage.Rows) {
            // Rows sharing a line with the next are left out; their room counts through the label
            // shift instead.
            if (!fIsVisible(oRow, oData) || fBesideNext(oRow)) {
                continue;
            }

            // X and WidthLess move with the shift, as in fShifted, for rows right of the edge.
            float fRowX = oRow.X > 0f ? oRow.X + fShift : oRow.X;
            float fRowInner = oRow.WidthLess + (oRow.X > 0f ? fShift : 0f);
            float fAsks;

            switch (oRow.Kind) {
                case UWSetupRow.KindEnum.Toggle:
                    fAsks = mORows.ToggleWidth(fToggleText(oRow));
                    break;
                case UWSetupRow.KindEnum.Info:
                    if (oRow.Look != UWSetupRow.LookEnum.Row &&
                            oRow.Look != UWSetupRow.LookEnum.Heading) {
                        continue;
                    }

                    fAsks = mORows.TextWidth(fLabel(oRow), fLook(oRow.Look));
                    break;
                case UWSetupRow.KindEnum.Choices:
                    fAsks = fChoicesWidth(oRow.Choices ?? oRow.Def.ChoiceLabels, oRow.Gap);
                    break;
                case UWSetupRow.KindEnum.ChoiceRow:
                    fAsks = fChoicesWidth(oRow.Choices ?? oRow.Def.ChoiceLabels, 0f) +
                        oRow.ChoiceColumns.ChoicesLess + fShift;
                    break;
                default:
                    continue;
            }

            // A row with its own width needs X plus the larger of its width and its text;
            // otherwise it needs its text plus WidthLess. A toggle asking 180 with WidthLess 20
            // needs 200.
            fInner = Math.Max(fInner, oRow.Width > 0f
                ? fRowX + Math.Max(oRow.Width, fAsks)
                : fAsks + fRowInner);
        }

        return fInner;
    }

    /// <summary>
    /// The choice group's width at the language's words - each choice its own width plus the gap
    /// and a fixed 20 pixels.
    /// </summary>
    private float fChoicesWidth(string[] psChoices, float pfGap) {
        float fWidth = 0f;

        foreach (string sChoice in psChoices) {
            // Choices of 40, 50 and 60 pixels with Gap 8 give 68 + 78 + 88 = 234.
            fWidth += mORows.LabelWidth(sChoice) + pfGap + 20f;
        }

        return fWidth;
    }

}
