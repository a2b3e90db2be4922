using UnityEngine;
using UWDataImport.UWData;

/// <summary>The bar: its items, the control scheme switch, and the first run's backdrop.</summary>
public partial class UWSetupMenu
{
    /// <summary>A game folder can be chosen on the main menu or on the first run.</summary>
    private bool fFolderReachable() => UWMainMenu.AcceptsMenuBar || mbFirstRun;

    /// <summary>Opens the palette effects panel.</summary>
    private void fOpenPaletteEffectsDialog()
    {
        fOpenDialog(DialogEnum.PaletteEffects);
    }

    /// <summary>
    /// Keeps the content's bottom edge as the open panel's content height, for its height next frame.
    /// </summary>
    private void fContentEnds(Rect pODialog, float pfBottom)
    {
        // Kept relative to the dialog's top: a dialog at 110 whose content ends at 480 stores 370,
        // and fHeight(400, 54) then gives 424.
        meContentOf = meOpenDialog;
        mfContentHeight = pfBottom - pODialog.y;
    }

    /// <summary>The first run's backdrop and title.</summary>
    private static void fDrawFirstRunGround(IUWRows pORows, float pfWidth)
    {
        // The backdrop covers the whole 720-high logical screen.
        pORows.ScreenGround(new Rect(0f, 0f, pfWidth, 720f));
        pORows.BigTitle(new Rect(0f, 150f, pfWidth, 50f), "Underworld Revisited");
    }

    /// <summary>The bar and its items; it grows by a row for each row of items.</summary>
    private void fDrawBar(IUWRows pORows, float pfWidth)
    {
        // The backdrop uses last frame's bottom, so a new row of items shows a full bar one frame
        // later.
        pORows.Bar(new Rect(0f, 0f, pfWidth, mfBarBottom));
        // Reset before the items, which push it down a row each time they wrap.
        mfBarRowTop = 0f;
        fDrawBarItems(pORows, pfWidth);
        // Kept for the panels' tops, the reveal zone and the mouse capture.
        mfBarBottom = mfBarRowTop + BarHeight;
    }

    /// <summary>The Game item always; the other items and the scheme switch not on the first run or a screen-only menu.</summary>
    private void fDrawBarItems(IUWRows pORows, float pfWidth)
    {
        string lsGame = UWText.T("setup.bar.game");
        Rect lOGameRect = new Rect(ScreenMargin, 0f, pORows.FitWidth(lsGame, 70f), BarHeight);
        if (pORows.BarItem(lOGameRect, lsGame, meOpenDialog == DialogEnum.Game)) fToggleDialog(DialogEnum.Game);
        // The first run and a screen-only menu show only the Game item.
        if (mbFirstRun || UWMainMenu.IsScreenOnly) return;
        float lfLeft = lOGameRect.xMax;
        if (fBarItem(pORows, pfWidth, ref lfLeft, "setup.bar.gameplay", meOpenDialog == DialogEnum.Gameplay)) fToggleDialog(DialogEnum.Gameplay);
        if (fBarItem(pORows, pfWidth, ref lfLeft, "setup.bar.motion", meOpenDialog == DialogEnum.Motion)) fToggleDialog(DialogEnum.Motion);
        if (fBarItem(pORows, pfWidth, ref lfLeft, "setup.bar.graphics", meOpenDialog == DialogEnum.Graphics)) fToggleDialog(DialogEnum.Graphics);
        if (fBarItem(pORows, pfWidth, ref lfLeft, "setup.bar.display", meOpenDialog == DialogEnum.Display)) fToggleDialog(DialogEnum.Display);
        if (fBarItem(pORows, pfWidth, ref lfLeft, "setup.bar.controls", meOpenDialog == DialogEnum.Controls))
        {
            // The Controls panel opens through fOpenControlsDialog, which clears any leftover wait
            // and notice.
            if (meOpenDialog == DialogEnum.Controls) meOpenDialog = DialogEnum.None; else fOpenControlsDialog();
        }
        if (fBarItem(pORows, pfWidth, ref lfLeft, "setup.bar.interface", meOpenDialog == DialogEnum.Interface)) fToggleDialog(DialogEnum.Interface);
        if (fBarItem(pORows, pfWidth, ref lfLeft, "setup.bar.sound", meOpenDialog == DialogEnum.Sound)) fToggleDialog(DialogEnum.Sound);
        if (fBarItem(pORows, pfWidth, ref lfLeft, "setup.bar.colours", meOpenDialog == DialogEnum.Colours)) fToggleDialog(DialogEnum.Colours);
        if (fBarItem(pORows, pfWidth, ref lfLeft, "setup.bar.mods", meOpenDialog == DialogEnum.Mods)) fToggleDialog(DialogEnum.Mods);
        // Drawn last, so it knows where the items end.
        fDrawSchemeSwitch(pORows, pfWidth, lfLeft);
    }

    /// <summary>The world's control scheme, or the saved one before a world has started.</summary>
    private static int fSchemeIndex()
    {
        UWControlScheme lOScheme = UWScene.ControlScheme;
        // Before a world has started, the saved scheme is shown.
        return lOScheme != null ? (int)lOScheme.Current : UWUserSettings.ControlScheme;
    }

    /// <summary>Sets the world's control scheme, or saves the choice before a world has started.</summary>
    private static void fChooseScheme(int piScheme)
    {
        UWControlScheme lOScheme = UWScene.ControlScheme;
        if (lOScheme != null) lOScheme.Choose((UWControlScheme.SchemeEnum)piScheme);
        else { UWUserSettings.ControlScheme = piScheme; UWUserSettings.Save(); }
    }

    /// <summary>The name of the folder path's text box.</summary>
    private const string PathField = "PathField";
}
