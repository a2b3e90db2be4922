using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>The bar's items and control scheme switch, and the Motion, Display and Sound panels.</summary>
public partial class UWSetupMenu
{
    /// <summary>
    /// The two choices sit at the bar's right, Modern outermost and Original to its left.
    /// </summary>
    private void fDrawSchemeSwitch(IUWRows pORows, float pfWidth, float pfLeft)
    {
        string lsClassic = UWText.T("setting.ControlScheme.choice.original");
        string lsModern = UWText.T("setting.ControlScheme.choice.modern");
        float lfClassicWidth = pORows.BarChoiceWidth(lsClassic);
        float lfModernWidth = pORows.BarChoiceWidth(lsModern);
        // When the two do not fit beside the bar's items, they go to a row of their own.
        float lfSwitchRight = pfWidth - ScreenMargin;
        // When the pair would come within 16 of the last item, it moves to a new row, and the bar
        // grows by a row.
        if (lfSwitchRight - lfClassicWidth - lfModernWidth < pfLeft + ScrollBarRoom) mfBarRowTop += BarHeight;
        int lnScheme = fSchemeIndex();
        Rect lOModernRect = new Rect(lfSwitchRight - lfModernWidth, mfBarRowTop, lfModernWidth, BarHeight);
        Rect lOClassicRect = new Rect(lOModernRect.x - lfClassicWidth, mfBarRowTop, lfClassicWidth, BarHeight);
        // Index 0 is Original and 1 Modern, as fChooseScheme casts them to SchemeEnum.
        if (pORows.BarChoice(lOClassicRect, lsClassic, lnScheme == 0, UWBarPictureEnum.ClassicScreen))
            fChooseScheme(0);
        if (pORows.BarChoice(lOModernRect, lsModern, lnScheme == 1, UWBarPictureEnum.ModernScreen))
            fChooseScheme(1);
    }

    private bool fBarItem(IUWRows pORows, float pfWidth, ref float pfLeft, string psTextId, bool pbOpen)
    {
        string lsText = UWText.T(psTextId);
        float lfWidth = pORows.FitWidth(lsText, 90f);
        // An item wraps to a new row when it would pass the right edge, except at the start of a
        // row, so an item wider than the screen still gets a place.
        if (pfLeft + lfWidth > pfWidth && pfLeft > ScreenMargin)
        {
            pfLeft = ScreenMargin;
            mfBarRowTop += BarHeight;
        }
        Rect lORect = new Rect(pfLeft, mfBarRowTop, lfWidth, BarHeight);
        pfLeft = lORect.xMax;
        return pORows.BarItem(lORect, lsText, pbOpen);
    }

    /// <summary>The Motion panel: its page, scrolled.</summary>
    private void fDrawMotionDialog(float pfWidth)
    {
        Rect lODialog = mOPassRows.Dialog(pfWidth, fMaxWidth(680f, mOPassPages.InnerNeeded(mOMotionPage) + ScrollBarRoom), BarHeight, 680f);
        // The list leaves 56 at the bottom for Done.
        Rect lOList = new Rect(lODialog.x, lODialog.y, lODialog.width, lODialog.height - 56f);
        // The content height is last frame's, plus 10 below the page's end.
        mOMotionScroll = mOPassRows.BeginScroll(lOList, mOMotionScroll, new Rect(0, 0, lOList.width - TabScrollBar, Mathf.Max(lOList.height, mfMotionContentHeight)));
        // Drawn in scroll coordinates, not the dialog's.
        float lfEnd = mOPassPages.Draw(mOMotionPage, TabScrollBar, ScrollBarRoom, lODialog.width - 56f);
        mfMotionContentHeight = lfEnd + 10f;
        mOPassRows.EndScroll();
        if (mOPassRows.Done(lODialog)) meOpenDialog = DialogEnum.None;
    }

    /// <summary>
    /// The Display panel: its page, then the resolutions of the shown mode, the desktop's marked; a click applies one at once.
    /// In the editor the saved mode and resolution are shown instead of the current ones.
    /// </summary>
    private void fDrawDisplayDialog(float pfWidth)
    {
        Rect lODialog = mOPassRows.Dialog(pfWidth, fMaxWidth(560f, mOPassPages.InnerNeeded(mODisplayPage)), 110f, 470f);
        float lfLeft = lODialog.x + TabScrollBar;
        float lfInner = lODialog.width - 40f;
        float lfAt = lODialog.y + ScrollBarRoom;
        // In the editor the saved mode and resolution are shown, not the current ones.
        meShownMode = Application.isEditor ? UWDisplayMode.SavedMode : UWDisplayMode.CurrentMode;
        mOShownSize = Application.isEditor ? UWDisplayMode.SavedResolution : UWDisplayMode.CurrentResolution;
        UWDisplayMode.ModeEnum leMode = meShownMode;
        Vector2Int lOSize = mOShownSize;
        lfAt = mOPassPages.Draw(mODisplayPage, lfLeft, lfAt, lfInner);
        // The list starts past the label column, which grows with the page's labels.
        float lfResolutionShift = mOPassPages.LabelShift(mODisplayPage);
        mOPassRows.Label(new Rect(lfLeft, lfAt, 110f + lfResolutionShift, 28f), UWText.T("setup.display.resolution"));
        List<Vector2Int> lORes = UWDisplayMode.GetResolutions(leMode);
        Vector2Int lODesk = UWDisplayMode.Desktop;
        Rect lOList = new Rect(lfLeft + 110f + lfResolutionShift, lfAt, lfInner - 110f - lfResolutionShift, lODialog.yMax - 62f - lfAt);
        mODisplayScroll = mOPassRows.BeginScroll(lOList, mODisplayScroll, new Rect(0, 0, lOList.width - TabScrollBar, lORes.Count * 28f));
        for (int lnAt = 0; lnAt < lORes.Count; lnAt++)
        {
            Vector2Int lORes2 = lORes[lnAt];
            string lsText = lORes2.x + " x " + lORes2.y + (lORes2 == lODesk ? "   " + UWText.T("setup.display.desktop") : string.Empty);
            // Clicking the resolution already in use applies nothing.
            if (mOPassRows.Item(new Rect(0, lnAt * 28f, lOList.width - TabScrollBar, 28f), lsText, lORes2 == lOSize) && lORes2 != lOSize)
                UWDisplayMode.Apply(leMode, lORes2);
        }
        mOPassRows.EndScroll();
        if (mOPassRows.Done(lODialog)) meOpenDialog = DialogEnum.None;
    }

    /// <summary>The resolution a newly chosen mode starts at: in a window at the desktop's size, the first that fits within 85% of the desktop; otherwise the size as it is.</summary>
    private static Vector2Int fSizeForMode(UWDisplayMode.ModeEnum peMode, Vector2Int pOSize)
    {
        Vector2Int lODesktop = UWDisplayMode.Desktop;
        // Only a window at the desktop's size moves, to the first resolution in the list's order
        // within 85% each way: a 1920 x 1080 desktop allows up to 1632 x 918.
        if (peMode == UWDisplayMode.ModeEnum.Windowed && pOSize == lODesktop)
        {
            foreach (Vector2Int lOAt in UWDisplayMode.GetResolutions(peMode))
                if (lOAt.x <= lODesktop.x * 0.85f && lOAt.y <= lODesktop.y * 0.85f) return lOAt;
        }
        return pOSize;
    }

    /// <summary>The Sound panel: its page, scrolled.</summary>
    private void fDrawSoundDialog(float pfWidth)
    {
        // 54 is kept free below the page for Done.
        Rect lODialog = fDialogOnScreen(pfWidth, fMaxWidth(680f, mOPassPages.InnerNeeded(mOSoundPage) + ScrollBarRoom), 150f, 450f, 54f);
        fDrawPageScrolled(lODialog, mOSoundPage, 54f);
        if (mOPassRows.Done(lODialog)) meOpenDialog = DialogEnum.None;
    }
}
