using System.Collections.Generic;
using UnityEngine;
using UWDataImport.Install;
using UWDataImport.UWData;

/// <summary>The folder window and the fields it and the other panels keep.</summary>
public partial class UWSetupMenu
{
    /// <summary>The folder window: the found folders, the drives and the path, the folder list, the status, Use and Cancel (or Quit on the first run).</summary>
    private void fDrawFolderDialog(float pfWidth)
    {
        Rect lORect = mOPassRows.Dialog(pfWidth, fMaxWidth(760f, mOPassPages.InnerNeeded(mOFolderPage)), 210f, 480f);
        float lfLeft = lORect.x + TabScrollBar;
        float lfInner = lORect.width - 40f;
        float lfHeadY = lORect.y + ScrollBarRoom;
        // The page draws the hint, the found folders, the drives and the path, and the list takes
        // what is left down to the footer.
        lfHeadY = mOPassPages.Draw(mOFolderPage, lfLeft, lfHeadY, lfInner);

        float lfFooterY = lORect.yMax - 90f;
        Rect lOList = new Rect(lfLeft, lfHeadY, lfInner, lfFooterY - lfHeadY);
        // The list's backdrop, under the scrolled rows.
        mOPassRows.Backdrop(lOList);
        // 24 per entry; never shorter than the view.
        Rect lOContent = new Rect(0, 0, lOList.width - TabScrollBar, Mathf.Max(lOList.height, mOBrowser.Entries.Count * 24f));
        mOScroll = mOPassRows.BeginScroll(lOList, mOScroll, lOContent);
        // A pick is browsed only after EndScroll, so the entry list does not change while it is
        // being walked.
        string lsPicked = null;
        for (int lnAt = 0; lnAt < mOBrowser.Entries.Count; lnAt++)
        {
            string lsEntry = mOBrowser.Entries[lnAt];
            if (mOPassRows.Item(new Rect(0, lnAt * 24f, lOContent.width, 24f), mOBrowser.GetDisplayName(lsEntry), false)) lsPicked = lsEntry;
        }
        mOPassRows.EndScroll();
        if (lsPicked != null) fBrowse(lsPicked);

        // An error wins over usable (accent), and usable wins over dim.
        UWRowInfoEnum leStatus = mOBrowser.StatusIsError ? UWRowInfoEnum.Error : mOBrowser.CanUseCurrent ? UWRowInfoEnum.Accent : UWRowInfoEnum.Dim;
        // While an apply is pending, the preparing line replaces the browser's status.
        mOPassRows.Info(new Rect(lfLeft, lORect.yMax - 82f, lfInner, 22f), mbApplyPending ? UWText.T("setup.folder.preparing") : mOBrowser.Status, leStatus);
        float lfUseY = lORect.yMax - 46f;
        string lsUse = UWText.T("setup.folder.use");
        float lfUseShift = mOPassRows.FitWidth(lsUse, 180f) - 180f;
        mOPassRows.Enabled = mOBrowser.CanUseCurrent && !mbApplyPending;
        // The press only raises the flag; the folder is applied in the next Update, outside the
        // drawing.
        if (mOPassRows.Action(new Rect(lORect.xMax - 200f - lfUseShift, lfUseY, 180f + lfUseShift, BarHeight), lsUse)) mbApplyPending = true;
        mOPassRows.Enabled = true;
        // On the first run there is no game to go back to, so the button quits.
        string lsBack = mbFirstRun ? UWText.T("setup.game.quit") : UWText.T("setup.folder.cancel");
        float lfBackShift = mOPassRows.FitWidth(lsBack, 110f) - 110f;
        if (mOPassRows.Action(new Rect(lORect.xMax - 320f - lfUseShift - lfBackShift, lfUseY, 110f + lfBackShift, BarHeight), lsBack))
        {
            if (mbFirstRun) fQuit(); else meOpenDialog = DialogEnum.None;
        }
    }

    /// <summary>The installations found, each a click away.</summary>
    private float fDrawFoundFolders(float pfLeft, float pfTop, float pfInner)
    {
        float lfAt = pfTop;
        foreach (string lsFolder in mOBrowser.Found)
        {
            if (mOPassRows.Item(new Rect(pfLeft, lfAt, pfInner, 26f), UWText.F("setup.folder.found", lsFolder), false)) fBrowse(lsFolder);
            lfAt += 28f;
        }
        return lfAt;
    }

    /// <summary>The drives, one button each, as many as fit on the line; a click opens that drive.</summary>
    private float fDrawDrives(float pfLeft, float pfTop, float pfInner)
    {
        float lfAt = pfTop;
        string lsDrives = UWText.T("setup.folder.drives");
        // The label's column grows with its text, and the drives move right by as much.
        float lfLabelShift = mOPassRows.SizesByText ? UWRowSizing.LabelShift(mOPassRows.TextWidth(lsDrives, UWRowInfoEnum.Dim), 64f) : 0f;
        mOPassRows.Info(new Rect(pfLeft, lfAt, 60f + lfLabelShift, 26f), lsDrives, UWRowInfoEnum.Dim);
        float lfColumn = pfLeft + 64f + lfLabelShift;
        foreach (string lsDrive in mODrives)
        {
            string lsLabel = UWGameFolderBrowser.GetDriveLabel(lsDrive);
            // At least 44 wide, else 16 plus 9 per character: "C:" gets 44, a six-character label
            // 70.
            float lfBookmarkWidth = Mathf.Max(44f, ScrollBarRoom + lsLabel.Length * 9f);
            // Drives that do not fit on the line are left out, not wrapped.
            if (lfColumn + lfBookmarkWidth > pfLeft + pfInner) break;
            if (mOPassRows.Action(new Rect(lfColumn, lfAt, lfBookmarkWidth, 26f), lsLabel)) fBrowse(lsDrive);
            lfColumn += lfBookmarkWidth + 6f;
        }
        lfAt += 32f;
        return lfAt;
    }

    /// <summary>The Up button and the path's text box; Enter in the box browses to what was typed.</summary>
    private float fDrawPathRow(float pfLeft, float pfTop, float pfInner)
    {
        float lfAt = pfTop;
        string lsUp = UWText.T("setup.folder.up");
        float lfUpShift = mOPassRows.FitWidth(lsUp, 50f) - 50f;
        // After Up, the typed path and the scroll follow the new folder.
        if (mOPassRows.Action(new Rect(pfLeft, lfAt, 50f + lfUpShift, 26f), lsUp)) { mOBrowser.Up(); fAfterBrowse(); }
        // A null typed path is shown as empty.
        msTypedPath = mOPassRows.TextField(new Rect(pfLeft + 56f + lfUpShift, lfAt, pfInner - 56f - lfUpShift, 26f), PathField, msTypedPath ?? string.Empty, 0);
        if (mOPassRows.EnterIn(PathField)) fBrowse(msTypedPath);
        lfAt += 32f;
        return lfAt;
    }

    private static void fQuit() => Application.Quit();

    /// <summary>The game installations found, listed again when the Game page is built.</summary>
    private List<UWInstallations.Installation> mOInstallations = new List<UWInstallations.Installation>();
    /// <summary>
    /// Negative infinity, so the first ask happens at once.
    /// </summary>
    private float mfInstallationAskedAt = float.NegativeInfinity;

    /// <summary>The bar's bottom edge, as last drawn.</summary>
    private float mfBarBottom = BarHeight;

    /// <summary>The Remastered effects window.</summary>
    private readonly UWEffectsScreen mOEffects = new UWEffectsScreen();
    private readonly UWGameFolderBrowser mOBrowser = new UWGameFolderBrowser();
    private List<string> mODrives = new List<string>();
    private string msTypedPath = string.Empty;

    /// <summary>The colour version the flask preview was built for.</summary>
    private int miPreviewVersion = -1;

    /// <summary>The notice under the rebind list.</summary>
    private string msBindingNotice = string.Empty;

    /// <summary>The Controls panel's measured inner width, kept for the language and the screen size.</summary>
    private float mfControlsNeeded = -1f;
}
