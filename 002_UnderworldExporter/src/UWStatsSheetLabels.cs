/*
 * Prints a character sheet into a fixed set of RawImage labels. Draw works out each label's corner
 * from the page geometry, shifted by piLeft and piTop. It hands that corner to the caller's
 * pFPlace and then rasters the text. Hide and Raise walk the same fields and arrays, whose sizes
 * come from the sheet's value count and the page's skill rows.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// The statistics page's labels in the game's small font: the name and class centred, the six
/// values right-aligned, the skills' names and values. The classic panel and the modern page each
/// say how a label is placed.
/// </summary>
internal sealed class UWStatsSheetLabels
{
    public RawImage Name;
    public RawImage Class;
    public readonly RawImage[] Values = new RawImage[UWCharacterSheet.ValueCount];
    public readonly RawImage[] SkillNames = new RawImage[UWStatsPageGeometry.SkillRows];
    public readonly RawImage[] SkillValues = new RawImage[UWStatsPageGeometry.SkillRows];

    /// <summary>Prints the sheet at the page's places moved by piLeft and piTop; pFPlace puts a label's corner.</summary>
    public void Draw(UWCharacterSheet pOSheet, UWStatsPageGeometry pOPage, UWFont pOFont, UWPalettes pOPalettes,
        int piLeft, int piTop, Action<RawImage, int, int> pFPlace)
    {
        // The name, the class and the values share the value colour, and the skill rows take the
        // skill colour.
        Color32 lOValue = UWUiKit.Colour(pOPage.ValueColour(pOPalettes));
        Color32 lOSkill = UWUiKit.Colour(pOPage.SkillColour(pOPalettes));
        // The cast truncates the centre, so a NameCentreX of 80.5 becomes 80.
        fCentred(Name, pOFont, pOSheet.Name, lOValue, piLeft + (int)pOPage.NameCentreX, piTop + pOPage.NameTop, pFPlace);
        fCentred(Class, pOFont, pOSheet.ClassWithLevel, lOValue, piLeft + (int)pOPage.NameCentreX, piTop + pOPage.ClassTop, pFPlace);
        for (int i = 0; i < Values.Length; i++)
        {
            fRight(Values[i], pOFont, pOSheet.Value(i), lOValue, piLeft + pOPage.ValueRight, piTop + pOPage.ValueTop(i), pFPlace);
        }
        for (int i = 0; i < SkillNames.Length; i++)
        {
            // The Boolean result is not used, because a null or empty name or value makes fText
            // hide that label.
            pOSheet.TryGetSkill(pOSheet.EntryAtRow(i), out string lsName, out string lsValue);
            fText(SkillNames[i], pOFont, lsName, lOSkill, piLeft + pOPage.LabelLeft, piTop + pOPage.SkillTop(i), pFPlace);
            fRight(SkillValues[i], pOFont, lsValue, lOSkill, piLeft + pOPage.ValueRight, piTop + pOPage.SkillTop(i), pFPlace);
        }
    }

    public void Hide()
    {
        // Hide returns on a null image, so fields that were never assigned are passed over.
        UWTextLabel.Hide(Name);
        UWTextLabel.Hide(Class);
        foreach (RawImage lOImage in Values) UWTextLabel.Hide(lOImage);
        foreach (RawImage lOImage in SkillNames) UWTextLabel.Hide(lOImage);
        foreach (RawImage lOImage in SkillValues) UWTextLabel.Hide(lOImage);
    }

    /// <summary>Lays the shown labels over whatever was raised before them.</summary>
    public void Raise()
    {
        fRaise(Name);
        fRaise(Class);
        foreach (RawImage lOImage in Values) fRaise(lOImage);
        foreach (RawImage lOImage in SkillNames) fRaise(lOImage);
        foreach (RawImage lOImage in SkillValues) fRaise(lOImage);
    }

    private static void fRaise(RawImage pOImage)
    {
        // Only shown labels move to the end of their parent's children, and those raised later lie
        // on top.
        if (pOImage.enabled) pOImage.transform.SetAsLastSibling();
    }

    private static void fText(RawImage pOImage, UWFont pOFont, string psText, Color32 pOColour, int piLeft, int piTop, Action<RawImage, int, int> pFPlace)
    {
        if (string.IsNullOrEmpty(psText) || pOFont == null)
        {
            UWTextLabel.Hide(pOImage);
            return;
        }
        // The label is placed before its text is set.
        pFPlace(pOImage, piLeft, piTop);
        // The texture is one pixel wider than the measured text.
        UWScreenUi.SetText(pOImage, pOFont, psText, pOColour, pOFont.MeasureText(psText) + 1, false);
    }

    private static void fRight(RawImage pOImage, UWFont pOFont, string psText, Color32 pOColour, int piRight, int piTop, Action<RawImage, int, int> pFPlace)
    {
        int liWidth = pOFont != null && !string.IsNullOrEmpty(psText) ? pOFont.MeasureText(psText) : 0;
        // The left edge is the right edge minus the width, so right 120 and width 15 give left
        // 105.
        fText(pOImage, pOFont, psText, pOColour, piRight - liWidth, piTop, pFPlace);
    }

    private static void fCentred(RawImage pOImage, UWFont pOFont, string psText, Color32 pOColour, int piCentre, int piTop, Action<RawImage, int, int> pFPlace)
    {
        int liWidth = pOFont != null && !string.IsNullOrEmpty(psText) ? pOFont.MeasureText(psText) : 0;
        // Halving is integer division, so centre 80 and width 25 give left 80 - 12 = 68.
        fText(pOImage, pOFont, psText, pOColour, piCentre - liWidth / 2, piTop, pFPlace);
    }
}
