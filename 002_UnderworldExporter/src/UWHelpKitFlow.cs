/*
 * Stacks help-page rows down a fixed column, from a top edge towards a bottom limit, and hands
 * each row's rectangle to the kit for measuring and drawing. Begin sets the column and resets the
 * cursor, so it must run before the rows of each pass. Each row method first measures its content,
 * then reserves space through fPlace, then draws into the rectangle it got back. Gaps between rows
 * collapse: the gap is the larger of the previous row's bottom margin and the next row's top
 * margin, and the first row after Begin gets no gap. Static helpers build the text styles used by
 * the rows.
 */
using UnityEngine;
using System.Collections.Generic;
public sealed class UWHelpKitFlow : IUWHelpFlow
{
    /// <summary>
    /// Every measurement and draw goes through this kit, which is supplied once at construction.
    /// </summary>
    private readonly UWKitRows mOKit;
    private float mfLeft;
    private float mfWidth;
    private float mfY;
    private float mfBottom;
    /// <summary>
    /// Bottom margin left by the last placed row; fPlace combines it with the next row's top
    /// margin.
    /// </summary>
    private int miLastMargin;
    /// <summary>
    /// True until the first row is placed after Begin, so that row sits exactly at the top with no
    /// margin above it.
    /// </summary>
    private bool mbFirst;
    public UWHelpKitFlow(UWKitRows pOKit)
    {
        mOKit = pOKit;
    }
    public UWKitRows Kit { get { return mOKit; } }
    public float Y { get { return mfY; } }
    public float Left { get { return mfLeft; } }
    public float Width { get { return mfWidth; } }
    /// <summary>
    /// Without this call, Y keeps growing from the previous pass and the margin state carries over
    /// from it.
    /// </summary>
    public void Begin(float pfLeft, float pfTop, float pfWidth, float pfBottom)
    {
        mfLeft = pfLeft;
        mfY = pfTop;
        mfWidth = pfWidth;
        mfBottom = pfBottom;
        miLastMargin = 0;
        mbFirst = true;
    }
    /// <summary>
    /// Maps the look to size, colour and boldness; any value other than the three listed falls
    /// through to size 15 plain text.
    /// </summary>
    public static UWKitRows.HelpLook Look(UWHelpLookEnum peLook)
    {
        switch (peLook)
        {
            case UWHelpLookEnum.Dim: return fLook(13, UWGuiTheme.DimText, false);
            case UWHelpLookEnum.Heading: return fLook(20, UWGuiTheme.Accent, true);
            case UWHelpLookEnum.SubHeading: return fLook(16, UWGuiTheme.Accent, true);
            default: return fLook(15, UWGuiTheme.Text, false);
        }
    }
    private static UWKitRows.HelpLook fLook(int piSize, Color pOColour, bool pbBold)
    {
        return new UWKitRows.HelpLook
        {
            Size = piSize,
            Colour = pOColour,
            Anchor = TextAnchor.UpperLeft,
            Wraps = true,
            Bold = pbBold,
            Rich = true
        };
    }
    /// <summary>
    /// Same style as Look but on one line with a chosen anchor, so StatRow can put the label on the
    /// left and the value on the right.
    /// </summary>
    public static UWKitRows.HelpLook OneLine(UWHelpLookEnum peLook, TextAnchor peAnchor)
    {
        UWKitRows.HelpLook loLook = Look(peLook);
        loLook.Wraps = false;
        loLook.Anchor = peAnchor;
        return loLook;
    }
    public static UWKitRows.HelpLook ButtonLook(int piSize)
    {
        return new UWKitRows.HelpLook
        {
            Size = piSize,
            Colour = UWGuiTheme.Text,
            Anchor = TextAnchor.MiddleCenter,
            Rich = true
        };
    }
    /// <summary>
    /// Collapsing margins: after a SubHeading (bottom 2), a following SubHeading (top 6) starts 6
    /// below it, not 8; plain text after it starts 2 below. Returns the row top and moves Y past
    /// the row's height.
    /// </summary>
    private float fPlace(int piMarginTop, int piMarginBottom, float pfHeight)
    {
        if (mbFirst)
        {
            mbFirst = false;
        }
        else
        {
            mfY += Mathf.Max(miLastMargin, piMarginTop);
        }
        float lfTop = mfY;
        mfY += pfHeight;
        miLastMargin = piMarginBottom;
        return lfTop;
    }
    /// <summary>
    /// Reserves a block with no margins and leaves the drawing to the caller.
    /// </summary>
    public Rect Take(float pfHeight)
    {
        return new Rect(mfLeft, fPlace(0, 0, pfHeight), mfWidth, pfHeight);
    }
    /// <summary>
    /// Places a zero-height row, so any pending margin is used up. The height runs to the bottom
    /// limit and is clamped at zero once the cursor is past it.
    /// </summary>
    public Rect Rest()
    {
        float lfTop = fPlace(0, 0, 0f);
        return new Rect(mfLeft, lfTop, mfWidth, Mathf.Max(0f, mfBottom - lfTop));
    }
    public void Line(string psText, UWHelpLookEnum peLook)
    {
        UWKitRows.HelpLook loLook = Look(peLook);
        // Measured at full column width before placing, so the cursor advances by the wrapped
        // height.
        float lfHeight = mOKit.HelpTextHeight(psText, in loLook, mfWidth);
        // Only SubHeading gets margins (6 above, 2 below); Heading and the other looks get none.
        bool lbHeading = peLook == UWHelpLookEnum.SubHeading;
        float lfTop = fPlace(lbHeading ? 6 : 0, lbHeading ? 2 : 0, lfHeight);
        mOKit.HelpText(new Rect(mfLeft, lfTop, mfWidth, lfHeight), psText, in loLook);
    }
    /// <summary>
    /// Adds straight to Y without clearing the pending margin, so the next row still adds that
    /// margin on top of this space.
    /// </summary>
    public void Space(float pfUnits)
    {
        mfY += pfUnits;
    }
    public void StatRow(string psLabel, string psValue)
    {
        UWKitRows.HelpLook loLabel = OneLine(UWHelpLookEnum.Text, TextAnchor.UpperLeft);
        UWKitRows.HelpLook loValue = OneLine(UWHelpLookEnum.Text, TextAnchor.UpperRight);
        string lsValue = UWHelpFlowText.Accent(psValue);
        float lfHeight = mOKit.HelpTextHeight(psLabel, in loLabel, mfWidth);
        // Side by side only if label, a 10-unit gap and value fit the column. Width 300, label
        // 180, value 100: 290 fits. A value of 120 makes 310, so the value moves to a second line,
        // still right-anchored. Both lines use the label's height.
        bool lbSide = mOKit.HelpTextWidth(psLabel, in loLabel) + 10f + mOKit.HelpTextWidth(lsValue, in loValue) <= mfWidth;
        float lfTop = fPlace(0, 0, lbSide ? lfHeight : lfHeight * 2f);
        mOKit.HelpText(new Rect(mfLeft, lfTop, mfWidth, lfHeight), psLabel, in loLabel);
        mOKit.HelpText(new Rect(mfLeft, lbSide ? lfTop : lfTop + lfHeight, mfWidth, lfHeight), lsValue, in loValue);
    }
    public bool Fold(string psText)
    {
        UWKitRows.HelpLook loLook = ButtonLook(13);
        // The label area is 20 narrower than the column but at least 1. Text wraps only when wider
        // than that area, and 12 is added as padding.
        float lfLabel = Mathf.Max(1f, mfWidth - 20f);
        loLook.Wraps = mOKit.HelpTextWidth(psText, in loLook) > lfLabel;
        float lfHeight = mOKit.HelpTextHeight(psText, in loLook, lfLabel) + 12f;
        float lfTop = fPlace(0, 0, lfHeight);
        Rect loString = new Rect(mfLeft, lfTop, mfWidth, lfHeight);
        return mOKit.HelpButton(loString, psText, in loLook, UWGuiTheme.Panel, UWGuiTheme.Hover, UWGuiTheme.Text);
    }
    public bool RuneRow(
        IReadOnlyList<Texture2D> pOIcons,
        string psText,
        bool pbClickable)
    {
        // Each icon gets a 25-wide cell and is fitted into a 22x22 box; the text starts 8 after
        // the last cell. With 3 icons: 83, so a 400 column leaves 317 for text. The row is at
        // least 22 tall.
        float lfCell = 25f;
        float lfWidth = pOIcons.Count * lfCell + 8f;
        float lfWidthText = Mathf.Max(1f, mfWidth - lfWidth);
        UWKitRows.HelpLook loLook = Look(UWHelpLookEnum.Text);
        float lfTextHeight = mOKit.HelpTextHeight(psText, in loLook, lfWidthText);
        float lfHeight = Mathf.Max(22f, lfTextHeight);
        float lfTop = fPlace(0, 0, lfHeight);

        int liIndex;
        for (liIndex = 0; liIndex < pOIcons.Count; liIndex++)
        {
            Texture2D loIcon = pOIcons[liIndex];
            // A null icon still keeps its cell, so the icons after it stay in their columns.
            if (loIcon == null)
            {
                continue;
            }
            mOKit.Picture(fFit(new Rect(mfLeft + liIndex * lfCell, lfTop, 22f, 22f), loIcon), loIcon);
        }
        mOKit.HelpText(new Rect(mfLeft + lfWidth, lfTop, lfWidthText, lfTextHeight), psText, in loLook);
        // PressedIn is only asked when the row is clickable, and it tests the whole row, not just
        // the icons.
        return pbClickable && mOKit.PressedIn(new Rect(mfLeft, lfTop, mfWidth, lfHeight));
    }
    public void KeyRow(string psKeys, string psText)
    {
        UWKitRows.HelpLook loLook = Look(UWHelpLookEnum.Text);
        // Fixed 130-wide key column. The row takes the taller of the two wrapped texts.
        float lfKey = 130f;
        float lfText = Mathf.Max(1f, mfWidth - lfKey);
        float lfHeightKey = mOKit.HelpTextHeight(psKeys, in loLook, lfKey);
        float lfHeightText = mOKit.HelpTextHeight(psText, in loLook, lfText);
        float lfTop = fPlace(0, 0, Mathf.Max(lfHeightKey, lfHeightText));
        mOKit.HelpText(new Rect(mfLeft, lfTop, lfKey, lfHeightKey), psKeys, in loLook);
        mOKit.HelpText(new Rect(mfLeft + lfKey, lfTop, lfText, lfHeightText), psText, in loLook);
    }
    public void GlyphRow(IReadOnlyList<Texture2D> pOGlyphs, string psText)
    {
        UWKitRows.HelpLook loLook = Look(UWHelpLookEnum.Text);
        // The text column starts at 130 whatever the glyph count; glyphs are 32-unit squares
        // centred vertically in the row.
        float lfKeys = 130f;
        float lfCell = 32f;
        float lfText = Mathf.Max(1f, mfWidth - lfKeys);
        float lfHeight = Mathf.Max(lfCell, mOKit.HelpTextHeight(psText, in loLook, lfText));
        float lfTop = fPlace(0, 0, lfHeight);
        int liIndex;
        for (liIndex = 0; liIndex < pOGlyphs.Count; liIndex++)
        {
            if (pOGlyphs[liIndex] == null)
            {
                continue;
            }
            mOKit.Picture(new Rect(mfLeft + liIndex * lfCell,
                lfTop + (lfHeight - lfCell) / 2f, lfCell, lfCell), pOGlyphs[liIndex]);
        }
        // Middle-left anchor centres the text vertically against the glyphs when a glyph is taller
        // than the text.
        loLook.Anchor = TextAnchor.MiddleLeft;
        mOKit.HelpText(new Rect(mfLeft + lfKeys, lfTop, lfText, lfHeight), psText, in loLook);
    }
    /// <summary>
    /// Scales the texture evenly to fit inside the rect and centres it. A 44x22 texture in a 22x22
    /// box scales by 0.5 to 22x11, offset 5.5 down. A texture with zero size returns the rect
    /// unchanged, which avoids dividing by zero.
    /// </summary>
    private static Rect fFit(Rect pORect, Texture pOTexture)
    {
        if (pOTexture.width <= 0 || pOTexture.height <= 0)
        {
            return pORect;
        }
        float lfScale = Mathf.Min(pORect.width / pOTexture.width, pORect.height / pOTexture.height);
        float lfWidth = pOTexture.width * lfScale;
        float lfHeight = pOTexture.height * lfScale;
        return new Rect(pORect.x + (pORect.width - lfWidth) / 2f,
            pORect.y + (pORect.height - lfHeight) / 2f, lfWidth, lfHeight);
    }
}
