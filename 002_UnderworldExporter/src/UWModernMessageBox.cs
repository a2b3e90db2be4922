using System;
using System.Collections.Generic;
using System.Text;
using UWDataImport;
using UWDataImport.UWData;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bottom message column of the modern HUD: the most recent message lines of the live model on a semi-transparent backing, colour codes as Unity rich-text colours, and the prompt cursor blinking after the last line.
///
/// game behaviour /ref UW1 $MESSYS:CC60:394F "WriteMessageToLog"
/// game behaviour /ref UW1 $MESSYS:CC60:3BA9 "ShowMessageLogLine"
/// </summary>
public class UWModernMessageBox : UWModernPart
{
    /// <summary>Default semi-transparent backing alpha (black).</summary>
    private const float BackAlpha = 0.55f;
    private Image mOMessageBack;
    private Text mOMessages;
    private readonly UWModernScroll mOScroll;
    private static UWModernMessageBox msCurrent;

    /// <summary>
    /// Luminance the text is lifted up to, so a colour code that points at a dark palette entry stays readable on the darkened backing. Brighter colours are left exactly as they are.
    /// </summary>
    private const float MessageColourLuma = 140f;

    private float mfLeftColumnBottom;

    /// <summary>
    /// The bottom-left message column's bottom edge in screen points from the screen bottom, valid after the first OnPixelScale (0 before).
    /// </summary>
    public float LeftColumnBottom { get { return mfLeftColumnBottom; } }

    public bool IsBoxShown { get { return mOMessageBack.enabled; } }

    public void HideBox()
    {
        mOMessageBack.enabled = false;
    }

    public UWModernMessageBox(UWModernHud pOHud, UWModernScroll pOScroll) : base(pOHud)
    {
        mOScroll = pOScroll;
        // WrapForBox measures with the most recently constructed box.
        msCurrent = this;
    }

    /// <summary>
    /// The given text wrapped like the rendered message column: each line is word-wrapped to the column's current text width with its font settings. Null when no column has been built, its font is missing, its width is not yet laid out, or the text is empty. A wrapped row is returned without its trailing spaces.
    /// </summary>
    public static List<string> WrapForBox(string psText)
    {
        Text lOMessages = msCurrent != null ? msCurrent.mOMessages : null;
        if (lOMessages == null || lOMessages.font == null || string.IsNullOrEmpty(psText))
        {
            return null;
        }
        float lfWidth = lOMessages.GetComponent<RectTransform>().rect.width;
        if (lfWidth <= 1f)
        {
            return null;
        }
        List<string> lOWrapped = new List<string>();
        // Zero height with vertical overflow leaves only the width constraining the wrap.
        TextGenerationSettings lOSettings = lOMessages.GetGenerationSettings(new Vector2(lfWidth, 0f));
        TextGenerator lOWrapper = new TextGenerator();
        lOSettings.horizontalOverflow = HorizontalWrapMode.Wrap;
        lOSettings.verticalOverflow = VerticalWrapMode.Overflow;
        // Measured as plain characters, so markup-like text wraps by its literal width.
        lOSettings.richText = false;
        // Removing carriage returns makes CRLF and LF text split into the same rows.
        foreach (string lsOriginal in psText.Replace("\r", string.Empty).Split('\n'))
        {
            // A blank source line is kept as an empty row rather than dropped.
            if (lsOriginal.Length == 0)
            {
                lOWrapped.Add(string.Empty);
                continue;
            }
            lOWrapper.Populate(lsOriginal, lOSettings);
            IList<UILineInfo> lOLines = lOWrapper.lines;
            for (int lIIndex = 0; lIIndex < lOLines.Count; lIIndex++)
            {
                // Each row runs from its start index to the next row's start, clamped so Substring
                // stays inside the line; the last row runs to the end.
                int liStart = Mathf.Clamp(lOLines[lIIndex].startCharIdx, 0, lsOriginal.Length);
                int liEnd = lIIndex + 1 < lOLines.Count
                    ? Mathf.Clamp(lOLines[lIIndex + 1].startCharIdx, liStart, lsOriginal.Length)
                    : lsOriginal.Length;
                lOWrapped.Add(lsOriginal.Substring(liStart, liEnd - liStart).TrimEnd());
            }
        }
        return lOWrapped;
    }

    public override void Build(Transform pORoot)
    {
        // Backing shows only while there is text (fUpdateMessages) and is sized in fPlaceMessages.
        mOMessageBack = UWUiKit.CreateImage(pORoot, "Message back", Vector2.zero, Vector2.zero, new Color(0.05f, 0.05f, 0.06f, BackAlpha));
        mOMessages = UWUiKit.CreateText(pORoot, "Messages", Vector2.zero, Vector2.zero, TextAnchor.LowerLeft, UWModernPalette.HudText, UWModernPart.mOSession.TextUi, UWUiKit.HudText);
    }

    public override void OnPixelScale(float pfPixelScale)
    {
        base.OnPixelScale(pfPixelScale);
        float lfPad = 6f * pfPixelScale;
        int liFontSize = UWModernPart.FontSize;
        mOMessages.fontSize = liFontSize;

        // Capped at 45% of the screen or 36 font sizes. Font 16 on a 1280-wide screen gives
        // min(576, 576) = 576.
        float lfWidth = Mathf.Min(Screen.width * 0.45f, liFontSize * 36f);
        // Height covers the shown message lines and padding; fPlaceMessages grows the backing with its text.
        float lfHeight = liFontSize * 1.35f * UWMessageLog.ModernShownCount + 2f * lfPad;
        // The column sits above a 46-point band plus one and a half text lines, so it clears
        // whatever occupies the bottom strip.
        float lfY = 46f * pfPixelScale + liFontSize * 1.5f + lfPad;
        mfLeftColumnBottom = lfY;
        RectTransform lOBack = mOMessageBack.GetComponent<RectTransform>();
        lOBack.anchoredPosition = new Vector2(lfPad, lfY);
        lOBack.sizeDelta = new Vector2(lfWidth, lfHeight);
        RectTransform lOMessages = mOMessages.GetComponent<RectTransform>();
        lOMessages.anchoredPosition = new Vector2(2f * lfPad, lfY + lfPad);
        lOMessages.sizeDelta = new Vector2(lfWidth - 2f * lfPad, lfHeight - 2f * lfPad);
    }

    protected override void fUpdate()
    {
        fUpdateMessages();
        fPlaceMessages();
    }

    /// <summary>
    /// Applies the layout (UWModernLayout): the message column scaled and placed through UWModernPart.fPlaceAndReport, with the backing grown to fit its text. Nothing is placed while the scroll is shown. Unless the column has been placed explicitly, it moves right of the rune panel when that panel overlaps its default spot.
    /// </summary>
    private void fPlaceMessages()
    {
        if (UWModernLayout.IsScrollShown)
        {
            return;
        }
        float lfScale = UWModernLayout.Scale(UWModernLayout.ElementEnum.Messages);
        float lfPad = 6f * miPixelScale * lfScale;
        // Never below 9 points, however small the layout scale.
        int liFontSize = Mathf.Max(9, Mathf.RoundToInt(UWModernPart.FontSize * lfScale));
        float lfWidth = Mathf.Min(Screen.width * 0.45f, liFontSize * 36f);
        float lfHeight = liFontSize * 1.35f * UWMessageLog.ModernShownCount + 2f * lfPad;
        mOMessages.fontSize = liFontSize;
        // The font size must already be set here too, since preferredHeight depends on both.
        mOMessages.GetComponent<RectTransform>().sizeDelta = new Vector2(lfWidth - 2f * lfPad, 10f); // width sets the wrap for preferredHeight
        // The backing is never shorter than the nominal shown-line height and grows when wrapped
        // text needs more.
        lfHeight = Mathf.Max(lfHeight, Mathf.Ceil(mOMessages.preferredHeight) + 2f * lfPad);
        float lfX = 6f * miPixelScale;
        float lfYUp = mfLeftColumnBottom;
        RectTransform lORect = mOMessageBack.GetComponent<RectTransform>();
        RectTransform lOTextRect = mOMessages.GetComponent<RectTransform>();

        UWModernRunePanel lORunePanel = UWModernRunePanel.Instance;
        if (lORunePanel != null && lORunePanel.ScreenRect.width > 0f && !UWModernLayout.IsPlaced(UWModernLayout.ElementEnum.Messages))
        {
            // Right of the panel when it overlaps this spot.
            Rect lORunePanelRect = lORunePanel.ScreenRect;
            // Overlap means the vertical ranges intersect and the panel reaches past the left
            // margin.
            if (lORunePanelRect.yMin < lfYUp + lfHeight && lORunePanelRect.yMax > lfYUp && lORunePanelRect.xMax > lfX)
            {
                // The gap to the panel equals the left margin, rounded to a whole point.
                lfX = Mathf.Round(lORunePanelRect.xMax + lfX);
            }
        }

        Rect lORect2 = UWModernPart.fPlaceAndReport(UWModernLayout.ElementEnum.Messages, new Rect(lfX, lfYUp, lfWidth, lfHeight));
        mOMessages.fontSize = liFontSize;
        lORect.anchoredPosition = lORect2.position;
        lORect.sizeDelta = lORect2.size;
        lOTextRect.anchoredPosition = lORect2.position + new Vector2(lfPad, lfPad);
        lOTextRect.sizeDelta = lORect2.size - new Vector2(2f * lfPad, 2f * lfPad);
        if (UWModernLayout.IsEditing)
        {
            // The backing shows while editing so the column can be placed even without text.
            mOMessageBack.enabled = true;
        }
    }

    private void fUpdateMessages()
    {
        // The scroll replaces the column entirely, so both the text and the backing are hidden.
        if (mOScroll != null && UWModernLayout.IsScrollShown)
        {
            mOMessages.enabled = false;
            mOMessageBack.enabled = false;
            mOScroll.Update(UWModernPart.mOSession.Messages, miPixelScale, new Vector2(6f * miPixelScale, mfLeftColumnBottom));
            return;
        }
        if (mOScroll != null)
        {
            mOScroll.Hide();
        }
        mOMessages.enabled = true;
        IUWModernMessages lOMessages = UWModernPart.mOSession.Messages;
        IReadOnlyList<string> lOLines = lOMessages.Lines;
        IReadOnlyList<float> lOLineTimes = lOMessages.LineTimes;
        // No fading while waiting for the next page or while editing; the prompt line itself never fades.
        int liFade = lOMessages.IsWaitingForPage || UWModernLayout.IsEditing ? 0 : UWUserSettings.ModernMessageFade;
        int liPromptLine = lOMessages.PromptLine;
        float lfNow = Time.unscaledTime;
        StringBuilder lOText = new StringBuilder();
        int liColour = 0;
        float lfLastAlpha = 0f;
        bool lbAnyShown = false;
        // Only the newest ModernShownCount lines are considered. With 12 lines and 5 shown, the
        // first index is 7.
        int liColumnOrigin = lOLines != null ? Mathf.Max(0, lOLines.Count - UWMessageLog.ModernShownCount) : 0;
        for (int lIIndex = liColumnOrigin; lOLines != null && lIIndex < lOLines.Count; lIIndex++)
        {
            // Lines without a recorded time draw fully opaque, like the prompt line.
            float lfAlpha = lIIndex != liPromptLine && lOLineTimes != null && lIIndex < lOLineTimes.Count
                ? UWMessageLogModel.LineAlpha(lfNow - lOLineTimes[lIIndex], liFade)
                : 1f;
            if (lfAlpha <= 0f)
            {
                // The colour state moves past the hidden line without drawing it, so a visible line after it opens with the right colour.
                liColour = UWMessageLogModel.ColourCodeAfter(lOLines[lIIndex], liColour);
                continue;
            }
            if (lbAnyShown)
            {
                // Separators go only between shown lines, so the cursor lands on the last line's
                // row.
                lOText.Append('\n');
            }
            lbAnyShown = true;
            lfLastAlpha = lfAlpha;
            fAppendColoured(lOText, UWFontRenderer.CleanText(lOLines[lIIndex]), ref liColour, lfAlpha);
        }
        if (lOMessages.ShowsPromptCursor && UWMessageLogModel.IsCursorOn(Time.unscaledTime))
        {
            lOText.Append('_');
        }
        if (lOMessages.IsWaitingForPage)
        {
            // The "more" marker while waiting for the next page, in the default text colour.
            lOText.Append("  ").Append(UWMessageLogModel.MoreMarkerText);
        }
        mOMessages.text = lOText.ToString();
        // No backing while empty; its alpha follows the last shown line's fade.
        mOMessageBack.enabled = lOText.Length > 0;
        Color lOBackColour = mOMessageBack.color;
        // With a last-line alpha of 0.5 the backing alpha becomes 0.275. When only the cursor or
        // marker shows, the backing is at full BackAlpha.
        lOBackColour.a = BackAlpha * (lbAnyShown ? lfLastAlpha : 1f);
        mOMessageBack.color = lOBackColour;
    }

    /// <summary>Appends one line with its colour codes turned into Unity rich-text colours read from the palette; codes out of range or equal to the current colour are skipped. piColour carries the colour state from line to line. A line inside its fade window is wrapped in an alpha colour tag and its colour tags carry the alpha too.
    /// </summary>
    private void fAppendColoured(StringBuilder pOText, string psLine, ref int piColour, float pfAlpha)
    {
        // The outer tag fades text that has no colour tag of its own (colour 0), which would
        // otherwise stay opaque.
        bool lbFade = pfAlpha < 1f;
        if (lbFade)
        {
            Color lOFaded = UWModernPalette.HudText;
            lOFaded.a *= pfAlpha;
            pOText.Append("<color=#").Append(ColorUtility.ToHtmlStringRGBA(lOFaded)).Append('>');
        }
        bool lbOpen = fOpenColour(pOText, piColour, pfAlpha);
        for (int liChar = 0; liChar < psLine.Length; liChar++)
        {
            if (!UWFont.IsColourCode(psLine, liChar))
            {
                pOText.Append(psLine[liChar]);
                continue;
            }
            // The digit after the marker picks the code. With the loop's own increment, both
            // characters are consumed and neither is drawn.
            int liNewCode = psLine[liChar + 1] - '0';
            liChar++;
            // Skipping a repeat of the current code avoids closing and reopening an identical tag.
            if (liNewCode >= UWMessageLogModel.ColourCodeCount || liNewCode == piColour)
            {
                continue;
            }
            if (lbOpen)
            {
                pOText.Append("</color>");
            }
            piColour = liNewCode;
            lbOpen = fOpenColour(pOText, piColour, pfAlpha);
        }
        if (lbOpen)
        {
            pOText.Append("</color>");
        }
        if (lbFade)
        {
            pOText.Append("</color>");
        }
    }

    /// <summary>
    /// Opens the rich-text colour tag for a colour code (nothing for colour 0, which draws as the default text colour). Returns whether a tag was opened for fAppendColoured to close.
    /// </summary>
    private bool fOpenColour(StringBuilder pOText, int piColour, float pfAlpha)
    {
        DataImport lOData = UWModernPart.mOSession != null ? UWModernPart.mOSession.Data : null;
        // Colour 0 or no palette opens no tag, so the text falls back to the surrounding colour.
        if (piColour <= 0 || lOData == null || lOData.Palettes == null)
        {
            return false;
        }
        // The palette indices for the codes depend on the game; UW1's table is used when no
        // texture data says which game.
        int[] laIndices = UWMessageLogModel.ColourIndicesOf(lOData.Textures != null ? lOData.Textures.Game : UWGame.Uw1);
        if (piColour >= laIndices.Length)
        {
            return false;
        }
        Color32 lOColour = fReadable(UWScreenUi.GetColour(lOData.Palettes, 0, laIndices[piColour]));
        if (pfAlpha < 1f)
        {
            // Alpha is scaled so a coloured run fades with its line. For example, 255 at alpha 0.4
            // becomes 102.
            lOColour.a = (byte)Mathf.RoundToInt(lOColour.a * pfAlpha);
            pOText.Append("<color=#").Append(ColorUtility.ToHtmlStringRGBA(lOColour)).Append('>');
        }
        else
        {
            // At full opacity the tag carries RGB only, so the text keeps its own opacity.
            pOText.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(lOColour)).Append('>');
        }
        return true;
    }

    /// <summary>
    /// Lifts a colour towards white up to the readability floor and keeps its alpha; colours at or above MessageColourLuma pass through untouched.
    /// </summary>
    private static Color32 fReadable(Color32 pOColour)
    {
        // Rec. 601 luma weights on 0–255 channels, so pure red scores about 76 and is lifted,
        // while pure green scores about 150 and passes.
        float lfLuma = 0.299f * pOColour.r + 0.587f * pOColour.g + 0.114f * pOColour.b;
        if (lfLuma >= MessageColourLuma)
        {
            return pOColour;
        }
        // The blend lifts luma exactly to MessageColourLuma. For black, luma 0 gives 140/255 ≈
        // 0.55, so the colour becomes about (140,140,140). The divisor never reaches zero because
        // this line only runs below 140.
        float lfBlend = (MessageColourLuma - lfLuma) / (255f - lfLuma);
        return Color32.Lerp(pOColour, new Color32(255, 255, 255, 255), lfBlend);
    }
}
