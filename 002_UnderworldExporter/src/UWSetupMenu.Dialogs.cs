/*
 * Draws the keyboard side of the Controls panel, and opens, browses and applies folders in the
 * folder browser. The Controls panel draws its tab strip first. If the pad tab is chosen it hands
 * the rest of the panel to that tab. Otherwise it draws the keyboard page, one rebind row per
 * entry, and then the debug keys' page and rows, all inside one scroll whose content height is the
 * one reached on the previous frame. The folder steps share the browser, the typed path and the
 * second-game flag: opening and browsing both end in fAfterBrowse, and applying checks the folder
 * before saving it and reloading the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnderworldRevisited;
using UWDataImport.Install;
using UWDataImport.UWData;

public partial class UWSetupMenu
{
    /// <summary>The Controls panel: the tab strip, then the keyboard's page, its rebinds and the debug keys, or the pad's tab.</summary>
    private void fDrawControlsDialog(float pfWidth)
    {
        // The panel is at least 680 wide, or wider when the measured rebind rows need more. It
        // reaches from just under the bar down to the bottom of the logical screen.
        Rect lORect = mOPassRows.Dialog(pfWidth, fMaxWidth(680f, fControlsInnerNeeded() + TabScrollBar), fControlsTop, fControlsHeight);
        float lfLeft = lORect.x + TabScrollBar;
        float lfInner = lORect.width - 40f;
        float lfAt = lORect.y + ScrollBarRoom;
        lfAt = mOPassPages.Draw(mOControlsTabsPage, lfLeft, lfAt, lfInner);
        // The pad tab draws its own list, notice and footer, so none of the keyboard drawing below
        // runs for it.
        if (mbControlsGamepadTab) { fDrawGamepadTab(lORect, lfLeft, lfInner, lfAt); return; }
        // The list stops 90 above the panel's bottom, which leaves room for the notice at -82 and
        // the footer button at -46.
        Rect lOList = new Rect(lfLeft, lfAt, lfInner, lORect.yMax - 90f - lfAt);
        float lfWidth = lOList.width - TabScrollBar;
        // mfKeyboardContent is the height the rows reached on the last frame; taking the max with
        // the list height keeps the scroll area at least as tall as the visible area.
        mOControlsScroll = mOPassRows.BeginScroll(lOList, mOControlsScroll, new Rect(0, 0, lfWidth, Mathf.Max(lOList.height, mfKeyboardContent)));
        float lfContentAt = mOPassPages.Draw(mOKeyboardPage, 0, 0, lfWidth);
        foreach (UWKeyBindings.Entry lOEntry in UWKeyBindings.Entries)
        {
            string lsName = fKeyName(lOEntry);
            float lfHeight = mOPassRows.RebindHeight(lfWidth, lOEntry.Label, lsName, false, 28f);
            // A click starts listening only when no row is already waiting for a key.
            if (mOPassRows.Rebind(new Rect(0, lfContentAt, lfWidth, lfHeight), lOEntry.Label, lsName, null, false) && mOListeningFor == null)
                fListenFor(lOEntry);
            lfContentAt += lfHeight;
        }
        // The debug keys, which can only be changed while their switch is on.
        lfContentAt = mOPassPages.Draw(mODebugKeysPage, 0, lfContentAt, lfWidth);
        bool lbDebugOn = UWUserSettings.DebugKeys;
        // While the debug switch is off, these rows are drawn disabled, and the click test below
        // also checks lbDebugOn before it listens.
        mOPassRows.Enabled = lbDebugOn;
        foreach (UWKeyBindings.Entry lOEntry in UWKeyBindings.DebugEntries)
        {
            string lsName = fKeyName(lOEntry);
            float lfHeight = mOPassRows.RebindHeight(lfWidth, lOEntry.Label, lsName, false, 28f);
            if (mOPassRows.Rebind(new Rect(0, lfContentAt, lfWidth, lfHeight), lOEntry.Label, lsName, null, false)
                && lbDebugOn && mOListeningFor == null) fListenFor(lOEntry);
            lfContentAt += lfHeight;
        }
        mOPassRows.Enabled = true;
        // TakeClearedNotice returns null when nothing is pending; when it returns a name, that
        // name replaces whatever binding notice was shown.
        string lsCleared = UWKeyBindings.TakeClearedNotice();
        if (lsCleared != null) msBindingNotice = UWText.F("setup.controls.debug_cleared", lsCleared);
        mfKeyboardContent = lfContentAt;
        mOPassRows.EndScroll();
        mOPassRows.Info(new Rect(lfLeft, lORect.yMax - 82f, lfInner, 22f), msBindingNotice, UWRowInfoEnum.Dim);
        float lfFooterY = lORect.yMax - 46f;
        // Back to default is enabled only while some keyboard binding differs from its default;
        // Enabled is set back to true straight after.
        mOPassRows.Enabled = UWKeyBindings.HasChanges;
        string lsReset = UWText.T("setup.controls.back_to_default");
        if (mOPassRows.Action(new Rect(lfLeft, lfFooterY, mOPassRows.FitWidth(lsReset, 180f), BarHeight), lsReset))
        {
            UWKeyBindings.ResetAll();
            msBindingNotice = string.Empty;
        }
        mOPassRows.Enabled = true;
        // Closing the panel also clears the row marked as waiting, so the panel opens next time
        // with no wait shown.
        if (mOPassRows.Done(lORect))
        {
            meOpenDialog = DialogEnum.None;
            mOListeningFor = null;
        }
    }

    private string fKeyName(UWKeyBindings.Entry pOEntry)
    {
        return mOListeningFor == pOEntry ? UWText.T("setup.controls.press_key") : UWBindingInfo.Name(pOEntry);
    }

    /// <summary>Opens the folder browser on the saved folder, with up to five installations found offered beside it.</summary>
    private void fOpenFolderDialog(bool pbSecondGame)
    {
        // The second-game flag set here chooses the profile searched, the saved folder the browser
        // starts on, and how fApplyFolder checks the result.
        fOpenDialog(DialogEnum.Folder);
        mbFolderOfSecondGame = pbSecondGame;
        mODrives = mOBrowser.GetDrives();
        List<string> lOFound = UWInstallations.Find(pbSecondGame ? UWGameProfiles.Uw2 : UWGameProfiles.Uw1, fInstallationFolders(pbSecondGame))
            .ConvertAll(pOAt => pOAt.Folder);
        // Only the first MaxFoundFolders are kept: with 7 found, RemoveRange(5, 2) drops the last
        // two.
        if (lOFound.Count > MaxFoundFolders) lOFound.RemoveRange(MaxFoundFolders, lOFound.Count - MaxFoundFolders);
        mOBrowser.Open(lOFound, pbSecondGame ? UWUserSettings.GogInstallPathUw2 : UWUserSettings.GogInstallPath);
        fAfterBrowse();
    }

    private void fBrowse(string psPath)
    {
        mOBrowser.Browse(psPath);
        fAfterBrowse();
    }

    private void fAfterBrowse()
    {
        // Every move of the browser copies its path into the text box and scrolls the list back to
        // the top.
        msTypedPath = mOBrowser.CurrentPath;
        mOScroll = Vector2.zero;
    }

    private void fApplyFolder()
    {
        if (mbFolderOfSecondGame)
        {
            // For the second game, the folder must hold an image that contains that game's data;
            // otherwise an error is shown and nothing is saved.
            string lsInstall = UWGogInstall.FindImage(mOBrowser.CurrentPath);
            if (lsInstall == null || !UWGogInstall.HasGame(lsInstall, UWGameProfiles.Uw2))
            {
                mOBrowser.SetStatus(UWText.T("setup.folder.no_data"), true);
                return;
            }
            UWUserSettings.GogInstallPathUw2 = mOBrowser.CurrentPath;
            fRestartWithNewFolder();
            return;
        }
        // The first game's path is saved before the check. When AutoDetectDataPath returns null,
        // the browser shows LastGogError, or the no-data text if that is null, and the scene is
        // not reloaded.
        UWUserSettings.GogInstallPath = mOBrowser.CurrentPath;
        if (UWSettings.AutoDetectDataPath() == null)
        {
            mOBrowser.SetStatus(UWSettings.LastGogError ?? UWText.T("setup.folder.no_data"), true);
            return;
        }
        fRestartWithNewFolder();
    }
}
