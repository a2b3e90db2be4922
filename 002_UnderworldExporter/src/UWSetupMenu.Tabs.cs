/*
 * Draws the Game, Gameplay and Interface panels the same way. fDialogOnScreen places a panel at
 * least 800 wide, and its page scrolls above a 54-high footer that holds Done. The Game panel also
 * has a Quit button at the footer's left.
 */
using UnityEngine;
using UWDataImport.UWData;

/// <summary>The Game, Gameplay and Interface panels.</summary>
public partial class UWSetupMenu
{
    /// <summary>The Game panel: its page, scrolled, and a Quit button.</summary>
    private void fDrawGameDialog(float pfWidth)
    {
        Rect lORect = fDialogOnScreen(pfWidth, fMaxWidth(800f, mOPassPages.InnerNeeded(mOGamePage) + ScrollBarRoom), 150f, 280f, 54f);
        float lfLeft = lORect.x + TabScrollBar;
        fDrawPageScrolled(lORect, mOGamePage, 54f);
        string lsQuit = UWText.T("setup.game.quit");
        // Quit is at least 180 wide and ends the application at once through fQuit.
        if (mOPassRows.Action(new Rect(lfLeft, lORect.yMax - 46f, mOPassRows.FitWidth(lsQuit, 180f), BarHeight), lsQuit)) fQuit();
        if (mOPassRows.Done(lORect)) meOpenDialog = DialogEnum.None;
    }

    private void fDrawGameplayDialog(float pfWidth)
    {
        Rect lORect = fDialogOnScreen(pfWidth, fMaxWidth(800f, mOPassPages.InnerNeeded(mOGameplayPage) + ScrollBarRoom), 150f, 280f, 54f);
        fDrawPageScrolled(lORect, mOGameplayPage, 54f);
        if (mOPassRows.Done(lORect)) meOpenDialog = DialogEnum.None;
    }

    private void fDrawInterfaceDialog(float pfWidth)
    {
        Rect lORect = fDialogOnScreen(pfWidth, fMaxWidth(800f, mOPassPages.InnerNeeded(mOInterfacePage) + ScrollBarRoom), 150f, 280f, 54f);
        fDrawPageScrolled(lORect, mOInterfacePage, 54f);
        if (mOPassRows.Done(lORect)) meOpenDialog = DialogEnum.None;
    }
}
