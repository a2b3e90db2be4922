/*
 * Draws the mods panel and builds every setup page the menu uses, along with the hand-drawn rows
 * those pages call. The mods panel fetches the catalog on each frame it is drawn and keeps the
 * chosen mod between frames as a key: the mod's id, or BrokenKey plus the location for a broken
 * mod. Each reorder or on/off change is written straight to order.json by fWriteModOrder, which
 * then rescans. fBuildPages builds all the pages at once and runs again when the language version
 * changes, so text looked up while a page is built is fixed until then, unless a row reads it
 * through a delegate such as TextOf. The Graphics and Palette panels are windows that can be
 * dragged; their position is clamped and shifted to reveal the keyboard focus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnderworldRevisited;
using UWDataImport.Audio;
using UWDataImport.UWData;

/// <summary>The mods panel, the pages of the panels, and the rows drawn by hand.</summary>
public partial class UWSetupMenu
{
    /// <summary>The mods panel: the list on the left, the chosen mod's details on the right, the state line and the folder and log buttons.</summary>
    private void fDrawModsDialog(float pfWidth)
    {
        IUWRows lORows = mOPassRows;
        // The catalog is fetched on every frame the panel is drawn, so a rescan after a write
        // shows in the next frames without reopening the panel.
        UWModCatalog lOCatalog = UWMods.Fresh();
        // The panel runs from 10 below the bar's margin down to 712 on the 720-high logical
        // screen. With a 30-high bar, the top is 30 + 8 + 10 = 48 and the height 664.
        float lfTop = mfBarBottom + ScreenMargin + 10f;
        float lfHeight = 712f - lfTop;
        Rect lORect = lORows.Dialog(pfWidth, pfWidth, lfTop, lfHeight);
        float lfLeft = lORect.x + TabScrollBar;
        float lfInner = lORect.width - 40f;
        float lfRowY = lORect.y + 14f;
        // A mods folder given as an argument changes the title, and that folder is shown on a line
        // of its own under it.
        lORows.Title(new Rect(lfLeft, lfRowY, lfInner, 28f), UWText.T(UWMods.FolderFromArgument ? "setup.mods.title_overridden" : "setup.mods.title"));
        lfRowY += 38f;
        if (UWMods.FolderFromArgument)
            lfRowY += lORows.Hint(lfLeft, lfRowY, lfInner, fFolderLine(lORows, UWMods.Folder, lfInner)) + 8f;

        // The list and details stop 96 above the bottom, which leaves room for the state line at
        // -88 and the buttons at -46.
        float lfFooterY = lORect.yMax - 96f;
        // The list gets the left half of the inner width, rounded down; the details get the rest
        // less a 20 gap. With lfInner 600, the list is 300 wide and the details 280 wide, starting
        // at lfLeft + 320.
        float lfListWidth = Mathf.Floor(lfInner * 0.5f);
        float lfDetailsLeft = lfLeft + lfListWidth + TabScrollBar;
        float lfDetailsWidth = lfInner - lfListWidth - TabScrollBar;
        List<UWModCatalog.Entry> lOMods = lOCatalog.All;
        List<UWModCatalog.Broken> lOBroken = lOCatalog.BrokenMods;
        // With no readable and no broken mods, only the hint is shown, and nothing is chosen or
        // drawn in the details area.
        if (lOMods.Count == 0 && lOBroken.Count == 0)
            lORows.Hint(lfLeft, lfRowY, lfInner, UWText.T("setup.mods.none"));
        else
        {
            // The chosen one by its key, or the first in the list.
            UWModCatalog.Entry lOChosen = lOMods.Find(pOEntry => pOEntry.Id == msModsChosen);
            // Broken mods are matched by BrokenKey plus their location, and are searched only when
            // no readable mod has the kept id.
            UWModCatalog.Broken lOChosenBroken = lOChosen == null ? lOBroken.Find(pOBroken => BrokenKey + pOBroken.Location == msModsChosen) : null;
            if (lOChosen == null && lOChosenBroken == null)
            {
                // When the kept key matches nothing (none chosen yet, or that mod has gone), the
                // first readable mod is shown as chosen, or the first broken one when none is
                // readable. msModsChosen itself stays unchanged until a row is clicked.
                if (lOMods.Count > 0) lOChosen = lOMods[0]; else lOChosenBroken = lOBroken[0];
            }
            // The list gets both choices so it can highlight the right row, whether readable or
            // broken.
            fDrawModsList(lORows, lOCatalog, lOChosen, lOChosenBroken, new Rect(lfLeft, lfRowY, lfListWidth, lfFooterY - lfRowY));
            Rect lODetailsArea = new Rect(lfDetailsLeft, lfRowY, lfDetailsWidth, lfFooterY - lfRowY);
            // Exactly one of the two choices is non-null here, and it picks which details side is
            // drawn.
            if (lOChosen != null) fDrawModDetails(lORows, lOCatalog, lOChosen, lODetailsArea);
            else fDrawBrokenDetails(lORows, lOCatalog, lOChosenBroken, lODetailsArea);
        }

        // An error from writing order.json replaces the next-start note and is shown in the error
        // look until the panel closes.
        lORows.Info(new Rect(lfLeft, lORect.yMax - 88f, lfInner, 24f),
            msModsAnswer ?? UWText.T("setup.mods.next_start"), msModsAnswer != null ? UWRowInfoEnum.Error : UWRowInfoEnum.Dim);
        // The mods folder and the log's folder, opened in the system's own way.
        string lsOpenMods = UWText.T("setup.game.open_mods");
        // The mods folder button is at least 120 wide and grows with its text; the log button, if
        // any, follows 10 to its right.
        float lfButtonWidth = lORows.FitWidth(lsOpenMods, 120f);
        float lfButtonY = lORect.yMax - 46f;
        if (lORows.Action(new Rect(lfLeft, lfButtonY, lfButtonWidth, BarHeight), lsOpenMods))
            fOpenFolder(UWMods.Folder);
        // The log button appears only when Unity reports a console log path; it opens the folder
        // that holds the log, not the log file.
        if (!string.IsNullOrEmpty(Application.consoleLogPath))
        {
            string lsOpenLog = UWText.T("setup.game.open_log");
            if (lORows.Action(new Rect(lfLeft + lfButtonWidth + 10f, lfButtonY, lORows.FitWidth(lsOpenLog, 120f), BarHeight), lsOpenLog))
                fOpenFolder(Path.GetDirectoryName(Application.consoleLogPath));
        }

        // Closing the panel clears the write error so it does not show again when the panel
        // reopens.
        if (lORows.Done(lORect))
        {
            meOpenDialog = DialogEnum.None;
            msModsAnswer = null;
        }
    }

    private static string fGamesMark(UWModManifest pOManifest)
    {
        // Each flag asks the manifest whether it lists that game's mod id.
        bool lbUw1 = pOManifest.IsFor(UWGameProfiles.Uw1.ModId), lbUw2 = pOManifest.IsFor(UWGameProfiles.Uw2.ModId);
        // Both games give "I / II", the second only "II", the first only "I", and neither "-".
        return lbUw1 && lbUw2 ? "I / II" : lbUw2 ? "II" : lbUw1 ? "I" : "-";
    }

    /// <summary>
    /// A mod's state now: turned off, in conflict with another, refused (and why), for another game, or loaded.
    /// </summary>
    private static string fModState(UWModCatalog pOCatalog, UWModCatalog.Entry pOEntry, out UWRowInfoEnum peLook)
    {
        // The checks run in a fixed order (off, conflict, refused, other game, loaded), and the
        // first that applies sets both the text and the look.
        if (pOCatalog.IsDisabled(pOEntry.Id)) { peLook = UWRowInfoEnum.Dim; return UWText.T("setup.mods.state_off"); }
        // A reason from the catalog itself comes first; a conflict is looked up only when there is
        // none.
        string lsWhy = pOCatalog.ReasonOf(pOEntry.Id);
        // The conflict is looked up for the current game's id, and its text names the other mod,
        // or that mod's id when it has no name, along with the files they share.
        UWModCatalog.Conflict lOConflict = lsWhy == null ? pOCatalog.ConflictOf(UWMods.GameId(UWSettings.Game), pOEntry.Id) : null;
        if (lOConflict != null)
        {
            peLook = UWRowInfoEnum.Error;
            return UWText.F("setup.mods.conflict", lOConflict.With.Manifest.Name ?? lOConflict.With.Id, string.Join(", ", lOConflict.Files));
        }
        // A reason the game's files gave when loading, other than a conflict.
        UWModGameFiles lOModGame = UWMods.GameFiles(UWSettings.Game);
        // Refusal lines from the game's loaded files read "id: reason". Lines ending with the
        // conflict wording are skipped, because conflicts were reported above.
        if (lsWhy == null && lOModGame != null)
        {
            // The id and ": " are matched exactly, so for id "abc" a line for "abcd" does not
            // match.
            string lsLine = lOModGame.Refused.Find(psLine =>
                psLine.StartsWith(pOEntry.Id + ": ", StringComparison.Ordinal) && !psLine.EndsWith("the two mods conflict", StringComparison.Ordinal));
            // For id "abc" and the line "abc: missing file", Substring(3 + 2) leaves "missing
            // file".
            if (lsLine != null) lsWhy = lsLine.Substring(pOEntry.Id.Length + 2);
        }
        if (lsWhy != null)
        {
            peLook = UWRowInfoEnum.Error; return UWText.F("setup.mods.state_refused", lsWhy);
        }
        // A mod that does not list the current game gets a dim line naming the games it is for.
        if (!pOEntry.Manifest.IsFor(UWMods.GameId(UWSettings.Game)))
        {
            List<string> lOGames = new List<string>();
            // Each game id is shown as its profile's title, or as the raw id when no profile is
            // known.
            foreach (string lsMod in pOEntry.Manifest.Games) { lOGames.Add(UWGameProfiles.ByModId(lsMod)?.Title ?? lsMod); }
            peLook = UWRowInfoEnum.Dim; return UWText.F("setup.mods.other_game", string.Join(", ", lOGames));
        }
        // Accent marks a loaded mod; the list turns that back into the plain row look.
        peLook = UWRowInfoEnum.Accent;
        return UWText.T("setup.mods.state_loaded");
    }

    private void fDrawModsList(IUWRows pORows, UWModCatalog pOCatalog, UWModCatalog.Entry pOChosen, UWModCatalog.Broken pOChosenBroken, Rect pOView)
    {
        List<UWModCatalog.Entry> lOMods = pOCatalog.All;
        List<UWModCatalog.Broken> lOBrokenMods = pOCatalog.BrokenMods;
        // The content height is one ModsRow (32) per readable and broken mod, plus 4: five
        // readable and two broken give 228.
        float lfContent = (lOMods.Count + lOBrokenMods.Count) * ModsRow + 4f;
        bool lbScrolls = lfContent > pOView.height;
        // Room for the scroll bar is taken from the width only when the content is taller than the
        // view.
        float lfWidth = pOView.width - (lbScrolls ? ScrollBarRoom : 0f);
        // Each line: the on switch, the name, the games it is for, and the up and down buttons.
        string lsUp = UWText.T("setup.mods.up");
        string lsDown = UWText.T("setup.mods.down");
        // The up and down buttons are each at least 54 wide and grow with their own text.
        float lfMoveButtonWidth = pORows.FitWidth(lsUp, 54f);
        float lfArrowsWidth = pORows.FitWidth(lsDown, 54f);
        float lfBar = BarHeight;
        // The games column is sized for the longest mark, "I / II", and is at least 44 wide.
        float lfMark = pORows.FitWidth("I / II", 44f);
        // The name gets the width left after the switch, the games mark, both buttons and the
        // indent.
        float lfNameWidth = lfWidth - lfBar - lfMark - lfMoveButtonWidth - lfArrowsWidth - ToggleIndent;
        // The content is at least as tall as the view, so a short list still fills it.
        mOModsListScroll = pORows.BeginScroll(pOView, mOModsListScroll, new Rect(0, 0, lfWidth, Mathf.Max(pOView.height, lfContent)));
        for (int lnAt = 0; lnAt < lOMods.Count; lnAt++)
        {
            UWModCatalog.Entry lOEntry = lOMods[lnAt];
            // Readable mods are drawn first, ModsRow apart, in the catalog's order; their index is
            // also their position for a swap.
            float lfRowY = lnAt * ModsRow;
            if (pOChosen != null && lOEntry.Id == pOChosen.Id) pORows.RowHighlight(new Rect(0, lfRowY, lfWidth, ModsRow));
            bool lbWasOn = !pOCatalog.IsDisabled(lOEntry.Id);
            // The switch shows a mod as on when the catalog does not have it as disabled.
            bool lbIsOn = pORows.Toggle(new Rect(0f, lfRowY + 2f, lfBar - 4f, 26f), lbWasOn, string.Empty);
            // A flipped switch writes order.json at once, with no swap (-1, -1) and this mod added
            // to or taken off the off list.
            if (lbIsOn != lbWasOn) fWriteModOrder(pOCatalog, -1, -1, lOEntry.Id, !lbIsOn);
            // A mod that is not loaded is tinted with its state's look.
            UWRowInfoEnum leState;
            // Only the look is used here; the state text is not used.
            fModState(pOCatalog, lOEntry, out leState);
            // Loaded mods are drawn in the plain row look; off, refused and other-game mods keep
            // their own tint. Clicking the name makes it the chosen mod.
            if (pORows.ItemTinted(new Rect(lfBar, lfRowY + 2f, lfNameWidth, 26f), lOEntry.Manifest.Name ?? lOEntry.Id,
                    pOChosen != null && lOEntry.Id == pOChosen.Id,
                    leState == UWRowInfoEnum.Accent ? UWRowInfoEnum.Row : leState))
                msModsChosen = lOEntry.Id;
            // Enabled is saved and restored around the move buttons, so the first row's disabled
            // Up does not carry over to later drawing.
            bool lbEnabled = pORows.Enabled; pORows.Enabled = lbEnabled && lnAt > 0;
            pORows.Info(new Rect(lfBar + lfNameWidth + 8f, lfRowY + 2f, lfMark, 26f), fGamesMark(lOEntry.Manifest), UWRowInfoEnum.Dim);
            // Up swaps this mod with the one above it; moving row 2 up swaps places 2 and 1.
            if (pORows.Action(new Rect(lfBar + lfNameWidth + lfMark + ScrollBarRoom, lfRowY + 2f, lfMoveButtonWidth, 26f), lsUp))
                fWriteModOrder(pOCatalog, lnAt, lnAt - 1, null, false);
            // Down is disabled on the last readable row; Enabled goes back to its saved value
            // straight after.
            pORows.Enabled = lbEnabled && lnAt < lOMods.Count - 1;
            if (pORows.Action(new Rect(lfBar + lfNameWidth + lfMark + TabScrollBar + lfMoveButtonWidth, lfRowY + 2f, lfArrowsWidth, 26f), lsDown))
                fWriteModOrder(pOCatalog, lnAt, lnAt + 1, null, false);
            pORows.Enabled = lbEnabled;
        }
        // The broken ones after the readable ones.
        for (int lnBroken = 0; lnBroken < lOBrokenMods.Count; lnBroken++)
        {
            // Broken mods come after the readable ones, offset by their count. They have no switch
            // or move buttons and are always tinted as errors.
            UWModCatalog.Broken lOBroken = lOBrokenMods[lnBroken];
            // Broken entries are compared by reference with the one chosen in this frame's
            // catalog.
            if (lOBroken == pOChosenBroken)
                pORows.RowHighlight(new Rect(0, (lOMods.Count + lnBroken) * ModsRow, lfWidth, ModsRow));
            if (pORows.ItemTinted(new Rect(lfBar, (lOMods.Count + lnBroken) * ModsRow + 2f, lfNameWidth, 26f), lOBroken.Name,
                    lOBroken == pOChosenBroken, UWRowInfoEnum.Error))
                msModsChosen = BrokenKey + lOBroken.Location;
        }
        pORows.EndScroll();
    }

    /// <summary>The right side of the mods panel for a mod: its name, id, version, authors, credit, licence, where it is, its state, and its README.</summary>
    private void fDrawModDetails(IUWRows pORows, UWModCatalog pOCatalog, UWModCatalog.Entry pOEntry, Rect pOArea)
    {
        UWModManifest lOManifest = pOEntry.Manifest;
        float lfAt = pOArea.y;
        // The heading is the manifest's name, or the id when the name is missing.
        pORows.Info(new Rect(pOArea.x, lfAt, pOArea.width, 26f), lOManifest.Name ?? pOEntry.Id, UWRowInfoEnum.Heading);
        lfAt += 28f;
        // An editor package shows the package kind text; otherwise the manifest's kind, or nothing
        // when it is empty.
        string lsKind = lOManifest.IsEditorPackage ? UWText.T("setup.mods.kind_uwmod") : string.IsNullOrEmpty(lOManifest.Kind) ? string.Empty : lOManifest.Kind;
        // The id, the version text and the kind, two spaces apart; a missing version is shown as
        // "?" and an empty kind is left out.
        string lsFacts = pOEntry.Id + "  " + UWText.F("setup.mods.version", lOManifest.Version ?? "?") + (lsKind.Length > 0 ? "  " + lsKind : string.Empty);
        pORows.Info(new Rect(pOArea.x, lfAt, pOArea.width, 24f), lsFacts, UWRowInfoEnum.Dim);
        lfAt += 24f;
        // The authors, credit and licence rows each take 24 of height only when present, so the
        // rows below move up when any is missing.
        if (lOManifest.Authors.Count > 0)
        {
            pORows.Info(new Rect(pOArea.x, lfAt, pOArea.width, 24f), UWText.F("setup.mods.by", string.Join(", ", lOManifest.Authors)), UWRowInfoEnum.Row);
            lfAt += 24f;
        }
        if (!string.IsNullOrEmpty(lOManifest.Credit)) { pORows.Info(new Rect(pOArea.x, lfAt, pOArea.width, 24f), lOManifest.Credit, UWRowInfoEnum.Row); lfAt += 24f; }
        if (!string.IsNullOrEmpty(lOManifest.Licence)) { pORows.Info(new Rect(pOArea.x, lfAt, pOArea.width, 24f), UWText.F("setup.mods.licence", lOManifest.Licence), UWRowInfoEnum.Dim); lfAt += 24f; }
        // The location is shown relative to the mods folder, as WhereInFolder gives it.
        pORows.Info(new Rect(pOArea.x, lfAt, pOArea.width, 24f), UWText.F("setup.mods.where", pOCatalog.WhereInFolder(pOEntry.Source.Location)), UWRowInfoEnum.Dim);
        lfAt += 24f;
        UWRowInfoEnum leState;
        // The same state check the list uses gives the text and the look.
        string lsState = fModState(pOCatalog, pOEntry, out leState);
        // The state can wrap, so its box is its measured height, but at least 24.
        float lfStateHeight = Mathf.Max(24f, pORows.TextHeight(lsState, leState, pOArea.width));
        pORows.Info(new Rect(pOArea.x, lfAt, pOArea.width, lfStateHeight), lsState, leState);
        lfAt += lfStateHeight + 6f;
        pORows.Separator(new Rect(pOArea.x, lfAt, pOArea.width, 2f));
        lfAt += 8f;
        // The README gets what is left, with a scroll of its own.
        if (msModsReadmeOf != pOEntry.Id)
        {
            msModsReadmeOf = pOEntry.Id;
            bool lbRich;
            string lsReadme = pOEntry.Readme(out lbRich);
            mbModsReadmeRich = lbRich;
            // A missing README shows the no-README text. A rich README is turned from markdown
            // into rich text with the accent colour; a plain one is shown as read.
            msModsReadme = lsReadme == null ? UWText.T("setup.mods.no_readme")
                : lbRich ? UWMarkdownLite.ToRichText(lsReadme, UWGuiTheme.AccentHex)
                : lsReadme;
            // Moving to another mod resets the README's scroll to the top.
            mOModsTextScroll = Vector2.zero;
        }
        // The README takes everything left down to the bottom of the area.
        Rect lOReadmeArea = new Rect(pOArea.x, lfAt, pOArea.width, pOArea.yMax - lfAt);
        float lfContentWidth = pOArea.width - ScrollBarRoom;
        // The content height is the paragraph's measured height plus 8, and is never less than the
        // area's height.
        float lfContent = pORows.ParagraphHeight(msModsReadme, lfContentWidth, mbModsReadmeRich) + 8f;
        mOModsTextScroll = pORows.BeginScroll(lOReadmeArea, mOModsTextScroll, new Rect(0, 0, lfContentWidth, Mathf.Max(lOReadmeArea.height, lfContent)));
        pORows.Paragraph(0f, 0f, lfContentWidth, msModsReadme, mbModsReadmeRich);
        pORows.EndScroll();
    }

    /// <summary>The right side of the mods panel for a broken mod: its name, where it is, why it was refused, and what to do about it.</summary>
    private void fDrawBrokenDetails(IUWRows pORows, UWModCatalog pOCatalog, UWModCatalog.Broken pOBroken, Rect pOArea)
    {
        float lfAt = pOArea.y;
        // A broken mod has no manifest data to show, only the name the catalog gives it.
        pORows.Info(new Rect(pOArea.x, lfAt, pOArea.width, 26f), pOBroken.Name, UWRowInfoEnum.Heading);
        lfAt += 28f;
        pORows.Info(new Rect(pOArea.x, lfAt, pOArea.width, 24f), UWText.F("setup.mods.where", pOCatalog.WhereInFolder(pOBroken.Location)), UWRowInfoEnum.Dim);
        lfAt += 24f;
        // The refusal reason is always drawn in the error look and can wrap, just like a readable
        // mod's state.
        string lsState = UWText.F("setup.mods.state_refused", pOBroken.Why);
        float lfStateHeight = Mathf.Max(24f, pORows.TextHeight(lsState, UWRowInfoEnum.Error, pOArea.width));
        pORows.Info(new Rect(pOArea.x, lfAt, pOArea.width, lfStateHeight), lsState, UWRowInfoEnum.Error);
        lfAt += lfStateHeight + 6f;
        pORows.Separator(new Rect(pOArea.x, lfAt, pOArea.width, 2f));
        lfAt += 8f;
        string lsFix;
        // The advice follows the kind of breakage; any kind not listed gets the bad-zip text.
        switch (pOBroken.Kind)
        {
            case UWModCatalog.BrokenKind.NoManifest: lsFix = UWText.T("setup.mods.fix_no_manifest"); break;
            case UWModCatalog.BrokenKind.BadManifest: lsFix = UWText.T("setup.mods.fix_bad_manifest"); break;
            case UWModCatalog.BrokenKind.NoId: lsFix = UWText.T("setup.mods.fix_no_id"); break;
            default: lsFix = UWText.T("setup.mods.fix_bad_zip"); break;
        }
        // The advice is placed directly, with no scroll, under the separator.
        pORows.Paragraph(pOArea.x, lfAt, pOArea.width, lsFix, false);
    }

    /// <summary>The folder line, trimmed from the left until it fits its one line.</summary>
    private static string fFolderLine(IUWRows pIRows, string psFolder, float pfWidth)
    {
        // A null folder is treated as empty, so the line still shows.
        string lsFolder = psFolder ?? string.Empty;
        string lsText = UWText.F("setup.mods.folder", lsFolder);
        // Each pass cuts about a tenth of the path from the left, at least one character, until
        // the line fits or 12 or fewer characters remain. A 100-character path loses 10, then 9,
        // and each try is shown with "..." in front.
        while (lsFolder.Length > 12 && pIRows.TextWidth(lsText, UWRowInfoEnum.Dim) > pfWidth)
        {
            lsFolder = lsFolder.Substring(Mathf.Max(1, lsFolder.Length / 10));
            lsText = UWText.F("setup.mods.folder", "..." + lsFolder);
        }
        return lsText;
    }

    /// <summary>Takes the listed order and the off names, swaps two places and turns one mod on or off, then writes order.json for the next start.</summary>
    private void fWriteModOrder(UWModCatalog pOCatalog, int pnFrom, int pnTo, string psSwitched, bool pbOff)
    {
        // A new order is built rather than editing the catalog's. Listed mods come first, in their
        // current order; then ids the saved order names that are not listed; then the saved off
        // list.
        UWModOrder lOOrder = new UWModOrder();
        foreach (UWModCatalog.Entry lOEntry in pOCatalog.All) lOOrder.Order.Add(lOEntry.Id);
        foreach (string lsId in pOCatalog.Order.Order) if (!lOOrder.Order.Contains(lsId)) lOOrder.Order.Add(lsId);
        foreach (string lsOff in pOCatalog.Order.Disabled) lOOrder.Disabled.Add(lsOff);
        // A swap happens only when both indexes fall inside the listed mods; -1 for either means
        // no move.
        if (pnFrom >= 0 && pnTo >= 0 && pnFrom < pOCatalog.All.Count && pnTo < pOCatalog.All.Count)
        {
            string lsHere = lOOrder.Order[pnFrom];
            lOOrder.Order[pnFrom] = lOOrder.Order[pnTo];
            lOOrder.Order[pnTo] = lsHere;
        }
        // A null id means the on/off state is left as it is.
        if (psSwitched != null)
        {
            if (pbOff) lOOrder.Disabled.Add(psSwitched);
            else lOOrder.Disabled.Remove(psSwitched);
        }
        // Write returns null on success, or the error text, which becomes the panel's answer line.
        string lsError = lOOrder.Write(UWMods.Folder);
        msModsAnswer = lsError == null ? null : UWText.F("setup.mods.write_failed", lsError);
        // The log line gives the written order and any mods turned off, or the error.
        Debug.Log("[Mods] " + (lsError == null
            ? "order.json written: " + string.Join(", ", lOOrder.Order) + (lOOrder.Disabled.Count > 0 ? "; off: " + string.Join(", ", lOOrder.Disabled) : string.Empty)
            : "order.json not written: " + lsError));
        // The rescan runs whether or not the write succeeded.
        UWMods.Rescan();
    }

    /// <summary>
    /// Every page is built again here; this runs at Awake and whenever the language version
    /// changes, since the pages hold translated text.
    /// </summary>
    private void fBuildPages()
    {
        mOColoursPage = fBuildColoursPage();
        mOControlsTabsPage = fBuildControlsTabsPage();
        mOKeyboardPage = fBuildKeyboardPage();
        mOGamepadPage = fBuildGamepadPage();
        mODebugKeysPage = fBuildDebugKeysPage();
        mOMotionPage = fBuildMotionPage();
        mODisplayPage = fBuildDisplayPage();
        mOSoundPage = fBuildSoundPage();
        mOPaletteEffectsPage = fBuildPaletteEffectsPage();
        mOFolderPage = fBuildFolderPage();
        mOGraphicsPage = fBuildGraphicsPage();
        mOGamePage = fBuildGamePage();
        mOGameplayPage = fBuildGameplayPage();
        mOInterfacePage = fBuildInterfacePage();
    }

    /// <summary>
    /// A title row with fixed text and a 28 advance.
    /// </summary>
    private static UWSetupRow fTitle(string psId, string psText) => new UWSetupRow { Kind = UWSetupRow.KindEnum.Title, Id = psId, Text = psText, Advance = 28f };

    /// <summary>
    /// A hint row with fixed text; pfGap becomes its Advance.
    /// </summary>
    private static UWSetupRow fHint(string psId, string psText, float pfGap) => new UWSetupRow { Kind = UWSetupRow.KindEnum.Hint, Id = psId, Text = psText, Advance = pfGap };

    /// <summary>A setting's own hint.</summary>
    private static UWSetupRow fHint(UWSettingDef pODef, float pfGap) => new UWSetupRow { Kind = UWSetupRow.KindEnum.Hint, Id = pODef.HintId, Def = pODef, Advance = pfGap };

    /// <summary>
    /// A plain switch bound to the setting's own definition.
    /// </summary>
    private static UWSetupRow fToggle(UWSettingDef pODef, float pfAdvance) => new UWSetupRow { Kind = UWSetupRow.KindEnum.Toggle, Id = pODef.LabelId, Def = pODef, Advance = pfAdvance };

    /// <summary>A switch indented past the left margin.</summary>
    private static UWSetupRow fIndentedToggle(UWSettingDef pODef) =>
        new UWSetupRow { Kind = UWSetupRow.KindEnum.Toggle, Id = pODef.LabelId, Def = pODef, X = ToggleIndent, WidthLess = ToggleIndent, Advance = BarHeight };

    /// <summary>The Colours panel: the colour mode, the three sliders, and the poison mark.</summary>
    private UWSetupPage fBuildColoursPage()
    {
        // Each colour control calls fSetColours with its own new value and reads the other three
        // back from UWColourVision, so one change keeps the others as they are.
        UWSetupPage lOPage = new UWSetupPage("colours")
            .Add(fTitle("colours.title", UWText.T("setup.colours.title")))
            .Add(fHint("colours.hint", UWText.T("setup.colours.hint"), 8f))
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Choices, Id = UWUserSettingsTable.ColourMode.LabelId, Def = UWUserSettingsTable.ColourMode,
                Width = 640f, Height = 28f, Gap = 5f, Faced = true, PressCurrent = true, Advance = 40f,
                GetIndex = () => (int)UWColourVision.Mode,
                Choose = pnMode => fSetColours(pnMode, UWColourVision.Strength, UWColourVision.Brightness, UWColourVision.Contrast),
            })
            .Add(fColourSlider(UWUserSettingsTable.ColourStrength, 0f, 1f, 34f, pfValue => fSetColours((int)UWColourVision.Mode, pfValue, UWColourVision.Brightness, UWColourVision.Contrast), () => UWColourVision.Strength))
            .Add(fColourSlider(UWUserSettingsTable.ColourBrightness, 0.5f, 2f, 34f, pfValue => fSetColours((int)UWColourVision.Mode, UWColourVision.Strength, pfValue, UWColourVision.Contrast), () => UWColourVision.Brightness));
        // Contrast, like brightness, runs from 0.5 to 2; strength runs from 0 to 1. The poison
        // mark switch follows, with its hint.
        return lOPage
            .Add(fColourSlider(UWUserSettingsTable.ColourContrast, 0.5f, 2f, 40f, pfValue => fSetColours((int)UWColourVision.Mode, UWColourVision.Strength, UWColourVision.Brightness, pfValue), () => UWColourVision.Contrast))
            .Add(fToggle(UWUserSettingsTable.MarkPoison, BarHeight))
            .Add(fHint(UWUserSettingsTable.MarkPoison, 0f));
    }

    /// <summary>The Interface panel: the texts, the modern interface's pointer and free openings, and the windows' theme.</summary>
    private UWSetupPage fBuildInterfacePage()
    {
        // The page is built in named steps, and each step adds to what the previous Add returned.
        UWSetupPage lOPage = new UWSetupPage("interface")
            .Add(fTitle("interface.title", UWText.T("setup.interface.title")))
            .Add(fHint("interface.intro", UWText.T("setup.interface.intro"), 14f));
        UWSetupPage lOTextsPage = lOPage.Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Info, Id = "interface.texts", Text = UWText.T("setup.interface.texts"), Look = UWSetupRow.LookEnum.Heading, Advance = 26f });
        // The modern font switch reads and writes UWTextLabel.UseModernFont directly, rather than
        // going through the setting's stored value.
        UWSetupPage lOModernFontPage = lOTextsPage.Add(new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.Toggle, Id = UWUserSettingsTable.ModernFont.LabelId, Def = UWUserSettingsTable.ModernFont, Advance = BarHeight,
            GetOn = () => UWTextLabel.UseModernFont, SetOn = pbOn => UWTextLabel.UseModernFont = pbOn,
        })
            .Add(fHint(UWUserSettingsTable.ModernFont, 10f));
        UWSetupPage lOCastPage = lOModernFontPage.Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.InterfaceFont.LabelId, Def = UWUserSettingsTable.InterfaceFont, ChoiceColumns = FontChoiceColumns, Advance = BarHeight,
            })
            .Add(fHint(UWUserSettingsTable.InterfaceFont, 14f));
        // The three free-opening switches are indented under a plain line, and share the first
        // switch's hint.
        UWSetupPage lOWindowsPage = lOCastPage
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Info, Id = "interface.modern", Text = UWText.T("setup.interface.modern"), Look = UWSetupRow.LookEnum.Heading, Advance = 26f })
            .Add(fToggle(UWUserSettingsTable.ModernPointerHold, BarHeight))
            .Add(fHint(UWUserSettingsTable.ModernPointerHold, 10f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Info, Id = "interface.freeopens", Text = UWText.T("setup.interface.freeopens"), Advance = 28f })
            .Add(fIndentedToggle(UWUserSettingsTable.FreeOpensCharacter))
            .Add(fIndentedToggle(UWUserSettingsTable.FreeOpensRunes))
            .Add(fIndentedToggle(UWUserSettingsTable.FreeOpensBags))
            .Add(fHint(UWUserSettingsTable.FreeOpensCharacter, 14f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Info, Id = "interface.windows", Text = UWText.T("setup.interface.windows"), Look = UWSetupRow.LookEnum.Heading, Advance = 26f });
        // Theme and background share ThemeChoiceColumns, so their choices line up, and are
        // followed by one shared hint.
        UWSetupPage lOPage2 = lOWindowsPage.Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.WindowTheme.LabelId, Def = UWUserSettingsTable.WindowTheme, ChoiceColumns = ThemeChoiceColumns, Advance = BarHeight,
            })
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.WindowBackground.LabelId, Def = UWUserSettingsTable.WindowBackground, ChoiceColumns = ThemeChoiceColumns, Advance = BarHeight,
            })
            .Add(fHint(UWUserSettingsTable.WindowTheme, 0f));
        return lOPage2;
    }

    private static UWSetupRow fColourSlider(UWFloatSettingDef pODef, float pfMin, float pfMax, float pfAdvance, Action<float> pOSet, Func<float> pOGet)
    {
        // Get and Set route the value through the caller's delegates, between pfMin and pfMax.
        return new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.Slider, Id = pODef.LabelId, Def = pODef, SliderColumns = ColourColumns, Min = pfMin, Max = pfMax, Step = 0f,
            Advance = pfAdvance, Get = pOGet, Set = pOSet,
        };
    }

    private UWSetupPage fBuildControlsTabsPage()
    {
        // Both tabs are disabled while a rebind waits for input. The second tab starts at x 210,
        // just past the first tab's 200 width.
        return new UWSetupPage("controls.tabs")
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Item, Id = "controls.tab.keyboard", Text = UWText.T("setup.controls.tab.keyboard"),
                Width = 200f, Height = 28f, EnabledWhen = () => mOListeningFor == null,
                IsCurrent = () => !mbControlsGamepadTab, Press = () => mbControlsGamepadTab = false,
            })
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Item, Id = "controls.tab.gamepad", Text = UWText.T("setup.controls.tab.gamepad"),
                X = 210f, Width = 140f, Height = 28f, Advance = FolderLineAdvance,
                EnabledWhen = () => mOListeningFor == null, IsCurrent = () => mbControlsGamepadTab, Press = () => mbControlsGamepadTab = true,
            });
    }

    private UWSetupPage fBuildKeyboardPage()
    {
        // Keyboard settings that sit above the rebind rows, which the Controls panel draws itself.
        return new UWSetupPage("controls.keyboard")
            .Add(fHint("controls.keyboard.hint", UWText.T("setup.controls.keyboard.hint"), 12f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Slider, Id = UWUserSettingsTable.EasyMovementInterval.LabelId, Def = UWUserSettingsTable.EasyMovementInterval, SliderColumns = ControlColumns, Advance = BarHeight })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Slider, Id = UWUserSettingsTable.MouseLookSpeed.LabelId, Def = UWUserSettingsTable.MouseLookSpeed, SliderColumns = ControlColumns, Advance = BarHeight })
            .Add(fToggle(UWUserSettingsTable.MouseInvertY, BarHeight))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Slider, Id = UWUserSettingsTable.PointerSpeed.LabelId, Def = UWUserSettingsTable.PointerSpeed, SliderColumns = ControlColumns, Advance = BarHeight })
            .Add(fHint(UWUserSettingsTable.PointerSpeed, 8f))
            .Add(fToggle(UWUserSettingsTable.WalkSlowToggle, BarHeight));
    }

    /// <summary>The debug keys' switch, under a separator after the keyboard's bindings.</summary>
    private UWSetupPage fBuildDebugKeysPage()
    {
        return new UWSetupPage("controls.debug")
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Space, Id = "controls.debug.space", Advance = 10f })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Separator, Id = "controls.debug.separator", Height = 1f, Advance = 8f })
            .Add(fToggle(UWUserSettingsTable.DebugKeys, BarHeight))
            .Add(fHint(UWUserSettingsTable.DebugKeys, 8f));
    }

    /// <summary>The pad's own page: the button style, the stick settings and the dead zones.</summary>
    private UWSetupPage fBuildGamepadPage()
    {
        // The pad's settings that sit above the button rows, which the pad tab draws itself.
        return new UWSetupPage("controls.gamepad")
            .Add(fHint("controls.gamepad.hint", UWText.T("setup.controls.gamepad.hint"), 12f))
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.GamepadButtonStyle.LabelId, Def = UWUserSettingsTable.GamepadButtonStyle,
                ChoiceColumns = WideChoiceColumns, Advance = 32f,
                GetIndex = () => (int)UWGamepad.ButtonStyle,
            })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Slider, Id = UWUserSettingsTable.StickLookSpeed.LabelId, Def = UWUserSettingsTable.StickLookSpeed, SliderColumns = ControlColumns, Advance = 32f })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Toggle, Id = UWUserSettingsTable.GamepadSwapSticks.LabelId, Def = UWUserSettingsTable.GamepadSwapSticks, Width = 300f })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Toggle, Id = UWUserSettingsTable.StickInvertY.LabelId, Def = UWUserSettingsTable.StickInvertY, X = 310f, WidthLess = 310f, Advance = 32f })
            .Add(fToggle(UWUserSettingsTable.GamepadButtonHints, 32f))
            .Add(fDeadzoneRow(UWUserSettingsTable.LeftStickDeadzone, true))
            .Add(fDeadzoneRow(UWUserSettingsTable.RightStickDeadzone, false))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Space, Advance = 4f });
    }

    /// <summary>The Motion panel: the smoothing settings, each with its hint, then the bob and jitter choices with their strengths.</summary>
    private UWSetupPage fBuildMotionPage()
    {
        // Each smoothing choice has its own hint; each of the bob, jitter and swim view modes is
        // followed by its strength, with one shared hint at the end.
        return new UWSetupPage("motion")
            .Add(fTitle("motion.title", UWText.T("setup.motion.title")))
            .Add(fHint("motion.hint", UWText.T("setup.motion.hint"), 10f))
            .Add(fMotionChoice(UWUserSettingsTable.MotionSmoothing))
            .Add(fHint(UWUserSettingsTable.MotionSmoothing, 10f))
            .Add(fMotionChoice(UWUserSettingsTable.SmoothRampTicks))
            .Add(fHint(UWUserSettingsTable.SmoothRampTicks, 10f))
            .Add(fMotionChoice(UWUserSettingsTable.ModernRampTicks))
            .Add(fHint(UWUserSettingsTable.ModernRampTicks, 10f))
            .Add(fMotionChoice(UWUserSettingsTable.MotionViewStepped))
            .Add(fHint(UWUserSettingsTable.MotionViewStepped, 10f))
            .Add(fMotionChoice(UWUserSettingsTable.OriginalFrameTicks))
            .Add(fHint(UWUserSettingsTable.OriginalFrameTicks, 12f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Separator, Id = "motion.separator", Height = 1f, Advance = 8f })
            .Add(fMotionChoice(UWUserSettingsTable.HeadBobMode))
            .Add(fStrengthRow(UWUserSettingsTable.HeadBobStrength))
            .Add(fMotionChoice(UWUserSettingsTable.WeaponJitterMode))
            .Add(fStrengthRow(UWUserSettingsTable.WeaponJitterStrength))
            .Add(fMotionChoice(UWUserSettingsTable.SwimViewMode))
            .Add(fStrengthRow(UWUserSettingsTable.SwimViewStrength))
            .Add(fHint("motion.bob.hint", UWText.T("setup.motion.bob.hint"), 0f));
    }

    private static UWSetupRow fMotionChoice(UWSettingDef pODef)
    {
        // X -8 with WidthLess -16 moves the row 8 to the left and makes it 16 wider, so it reaches
        // 8 past each side of the content.
        return new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.ChoiceRow, Id = pODef.LabelId, Def = pODef,
            X = -8f, WidthLess = -16f, ChoiceColumns = MotionChoiceColumns, Advance = BarHeight,
        };
    }

    private static UWSetupRow fStrengthRow(UWFloatSettingDef pODef)
    {
        // The same widening as the motion choices, with Indent and Clamp set.
        return new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.Slider, Id = pODef.LabelId, Def = pODef,
            X = -8f, WidthLess = -16f, SliderColumns = StrengthColumns, Indent = true, Clamp = true, Advance = BarHeight,
        };
    }

    /// <summary>The Display panel's page: the display mode, VSync, the frame rate limit, and the resolution column's label.</summary>
    private UWSetupPage fBuildDisplayPage()
    {
        // A mode choice is applied at once, with the size chosen by fSizeForMode from the size
        // shown. The frame rate row and its hint are disabled while VSync is on.
        return new UWSetupPage("display")
            .Add(fTitle("display.title", UWText.T("setup.display.title")))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Hint, Id = "display.hint", MinHeight = 40f, Advance = 4f, TextOf = () => Application.isEditor ? UWText.T("setup.display.hint.editor") : UWText.T("setup.display.hint") })
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.DisplayMode.LabelId, Def = UWUserSettingsTable.DisplayMode, ChoiceColumns = DisplayModeColumns, Height = 28f, Advance = 40f,
                GetIndex = () => (int)meShownMode,
                Choose = pnMode => UWDisplayMode.Apply((UWDisplayMode.ModeEnum)pnMode, fSizeForMode((UWDisplayMode.ModeEnum)pnMode, mOShownSize)),
            })
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Toggle, Id = UWUserSettingsTable.VSync.LabelId, Def = UWUserSettingsTable.VSync, Advance = BarHeight,
                GetOn = () => UWUserSettings.VSync, SetOn = pbOn => { UWUserSettings.VSync = pbOn; UWUserSettings.Save(); },
            })
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.FrameRateLimit.LabelId, Def = UWUserSettingsTable.FrameRateLimit, ChoiceColumns = DisplayModeColumns,
                Height = 28f, Advance = 32f, EnabledWhen = () => !UWUserSettings.VSync,
                GetIndex = () => UWFrameRateRules.IndexOf(UWUserSettings.FrameRateLimit),
                Choose = pnAt => { UWUserSettings.FrameRateLimit = UWFrameRateRules.Limits[pnAt]; UWUserSettings.Save(); },
            })
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Hint, Id = UWUserSettingsTable.FrameRateLimit.HintId, Def = UWUserSettingsTable.FrameRateLimit, Advance = 10f,
                EnabledWhen = () => !UWUserSettings.VSync,
            })
            .AddColumnLabel(UWText.T("setup.display.resolution"), 110f);
    }

    /// <summary>
    /// The Sound panel: music and sound, each with its switch and volume, the music device, the MT-32 ROM line, and the recordings.
    /// </summary>
    private UWSetupPage fBuildSoundPage()
    {
        // The music and sound switches and volumes go through UWSoundOptions. With General MIDI
        // available and no MT-32 ROMs, the device mask is 1 | 2 = 3. The recordings' hint uses the
        // second game's text while that game is active.
        return new UWSetupPage("sound")
            .Add(fTitle("sound.title", UWText.T("setup.sound.title")))
            .Add(fHint("sound.hint", UWText.T("setup.sound.hint"), 8f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Toggle, Id = UWUserSettingsTable.MusicEnabled.LabelId, Def = UWUserSettingsTable.MusicEnabled, Width = 220f, GetOn = () => UWSoundOptions.MusicEnabled, SetOn = pbOn => UWSoundOptions.MusicEnabled = pbOn })
            .Add(fVolumeRow(UWUserSettingsTable.MusicVolume, 38f, () => UWSoundOptions.MusicVolume, pfValue => UWSoundOptions.MusicVolume = pfValue))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Toggle, Id = UWUserSettingsTable.SoundEnabled.LabelId, Def = UWUserSettingsTable.SoundEnabled, Width = 220f, GetOn = () => UWSoundOptions.SoundEnabled, SetOn = pbOn => UWSoundOptions.SoundEnabled = pbOn })
            .Add(fVolumeRow(UWUserSettingsTable.SoundVolume, 44f, () => UWSoundOptions.SoundVolume, pfValue => UWSoundOptions.SoundVolume = pfValue))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Info, Id = UWUserSettingsTable.MusicDevice.LabelId, Def = UWUserSettingsTable.MusicDevice, Width = 220f, Look = UWSetupRow.LookEnum.Heading })
            // Off is always offered; General MIDI when it is available, the MT-32 when its ROMs were found.
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Choices, Id = UWUserSettingsTable.MusicDevice.LabelId + ".choices", Def = UWUserSettingsTable.MusicDevice,
                X = 230f, WidthLess = 230f, Gap = 4.0f, Advance = FolderLineAdvance,
                EnabledChoices = () => 1 | (UWAudioMixer.IsGeneralMidiAvailable ? 2 : 0) | (UWAudioMixer.Mt32Roms != null ? 4 : 0),
            })
            .Add(fHint(UWUserSettingsTable.MusicDevice, 6f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Custom, Id = "sound.mt32roms", Draw = fDrawRomLine })
            .Add(fToggle(UWUserSettingsTable.MusicRecordings, 32f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Hint, Id = UWUserSettingsTable.MusicRecordings.HintId, Def = UWUserSettingsTable.MusicRecordings, Advance = 6f, TextOf = () => UWText.T(UWSettings.Game.Game == UWGame.Uw2 ? "setting.MusicRecordings.hint.uw2" : UWUserSettingsTable.MusicRecordings.HintId) })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Custom, Id = "sound.recordings", Draw = fDrawRecordingLine });
    }

    /// <summary>
    /// A volume slider, shared by music and sound.
    /// </summary>
    private static UWSetupRow fVolumeRow(UWFloatSettingDef pODef, float pfAdvance, Func<float> pOGet, Action<float> pOSet)
    {
        // Volume sliders start at x 230 like the device choices, and are clamped.
        return new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.Slider, Id = pODef.LabelId, Def = pODef, X = 230f, WidthLess = 230f, SliderColumns = VolumeColumns, Clamp = true,
            Advance = pfAdvance, Get = pOGet, Set = pOSet,
        };
    }

    /// <summary>The MT-32 ROMs found, or why not, and the button that opens their folder.</summary>
    private float fDrawRomLine(float pfLeft, float pfTop, float pfInner)
    {
        UWMt32MusicDriver.RomSet lORoms = UWAudioMixer.Mt32Roms;
        // The description of the ROM set found, or the mixer's problem text when none were found.
        string lsText = lORoms != null
            ? UWText.F("setup.sound.mt32_roms", lORoms.Description)
            : UWText.F("setup.sound.mt32_problem", UWAudioMixer.Mt32Problem);
        // The folder button opens the ROM folder either way.
        return fDrawFolderLine(pfLeft, pfTop, pfInner, lsText, UWAudioMixer.Mt32RomFolder, 0f, null);
    }

    /// <summary>The recordings' line, the same shape: how many were found, and the folder button.</summary>
    private float fDrawRecordingLine(float pfLeft, float pfTop, float pfInner)
    {
        int lnCount = UWAudioMixer.RecordingCount;
        // A count of zero shows the no-recordings text instead of a number.
        string lsText = lnCount > 0 ? UWText.F("setup.sound.recordings", lnCount)
            : UWText.T("setup.sound.recordings_none");
        return fDrawFolderLine(pfLeft, pfTop, pfInner, lsText, UWAudioMixer.RecordingFolder, 0f, null);
    }

    /// <summary>
    /// The portable line: the user folder's button when the game is portable, otherwise the button that makes it portable at the next start.
    /// </summary>
    private float fDrawPortableLine(float pfLeft, float pfTop, float pfInner)
    {
        // Without a program folder, nothing is drawn and no height is taken.
        if (UWUserFolder.ProgramFolder == null) return pfTop;
        // msPortableAnswer is static, so once the button has answered, that answer is shown for
        // the rest of the run, in every menu instance, instead of the folder line.
        if (UWUserFolder.IsPortable && msPortableAnswer == null)
            return fDrawFolderLine(pfLeft, pfTop, pfInner, UWText.T("setup.game.portable"), UWUserFolder.Path, 0f, UWText.T("setup.game.open_userdata"));
        IUWRows lORows = mOPassRows;
        string lsAction = UWText.T("setup.game.make_portable");
        float lfWidth = lORows.FitWidth(lsAction, 140f);
        // Before the button is pressed, the line shows the problem text when there is one,
        // otherwise the user folder text.
        string lsText = msPortableAnswer ?? (UWUserFolder.Problem != null
            ? UWText.F("setup.game.portable_problem", UWUserFolder.Problem)
            : UWText.T("setup.game.user_folder"));
        lORows.Info(new Rect(pfLeft, pfTop, pfInner - (lfWidth + 10f), 26f), lsText, UWRowInfoEnum.Heading);
        // The button is offered only until it has been pressed once.
        if (msPortableAnswer == null && lORows.Action(new Rect(pfLeft + pfInner - lfWidth, pfTop, lfWidth, 26f), lsAction))
        {
            // MakePortable returns null on success or the error text; either way the change takes
            // effect only at the next start.
            string lsError = UWUserFolder.MakePortable();
            msPortableAnswer = lsError == null ? UWText.T("setup.game.portable_restart") : UWText.F("setup.game.portable_failed", lsError);
            Debug.Log("[Portable] " + (lsError == null ? "made portable: " + UWUserFolder.PortableFolder + ", in force at the next start" : "not made portable: " + lsError));
        }
        return pfTop + FolderLineAdvance;
    }

    /// <summary>The shared line of a button that opens a folder: the state on the left, the button on the right.</summary>
    private float fDrawFolderLine(float pfLeft, float pfTop, float pfInner, string psState, string psFolder, float pfTextKept = 0f, string psButton = null)
    {
        IUWRows lORows = mOPassRows;
        // A null button text falls back to the open-folder text. The button is at least 140 wide
        // at the right edge; the state text takes the rest, less a 10 gap and pfTextKept.
        string lsAction = psButton ?? UWText.T("setup.sound.open_folder");
        float lfWidth = lORows.FitWidth(lsAction, 140f);
        lORows.Info(new Rect(pfLeft, pfTop, pfInner - (lfWidth + 10f) - pfTextKept, 26f), psState, UWRowInfoEnum.Heading);
        if (lORows.Action(new Rect(pfLeft + pfInner - lfWidth, pfTop, lfWidth, 26f), lsAction)) fOpenFolder(psFolder);
        // A folder line always advances by FolderLineAdvance (36).
        return pfTop + FolderLineAdvance;
    }

    /// <summary>Opens the folder for the player to look at and add files to; the folder is created if it does not exist yet.</summary>
    private static void fOpenFolder(string psFolder)
    {
        try
        {
            // The folder is created first so there is something to open; CreateDirectory leaves an
            // existing folder as it is.
            Directory.CreateDirectory(psFolder);
            Application.OpenURL((psFolder.StartsWith("/") ? "file://" : "file:///") + psFolder.Replace('\\', '/'));
        }
        catch (Exception lOException)
        {
            // Any failure, including a null folder, is logged as a warning and not thrown.
            Debug.LogWarning("Folder not opened (" + psFolder + "): " + lOException.Message);
        }
    }

    /// <summary>
    /// The Palette panel: the preset list and the palette effects, each adjustable on its own.
    /// </summary>
    private UWSetupPage fBuildPaletteEffectsPage()
    {
        // The hint changes with the graphics mode at draw time. The preset row casts its index to
        // and from the preset enum, so msPresetIds must follow that enum's order.
        return new UWSetupPage("palette")
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Hint, Id = "palette.hint", Advance = 10f,
                TextOf = () => UWGraphicsDetail.Mode == UWGraphicsDetail.ModeEnum.Palette ? UWText.T("setup.palette.hint") : UWText.T("setup.palette.hint.not_low"),
            })
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.ChoiceRow, Id = "palette.preset", Text = UWText.T("setup.palette.preset"),
                Choices = Array.ConvertAll<string, string>(msPresetIds, UWText.T), ChoiceColumns = WideChoiceColumns, Advance = 38f,
                GetIndex = () => (int)UWPaletteEffects.CurrentPreset,
                Choose = pnPreset => UWPaletteEffects.ApplyPreset((UWPaletteEffects.PresetEnum)pnPreset),
            })
            .Add(fEffectRow(UWUserSettingsTable.PaletteAmbientOcclusion, 6f))
            .Add(fHint(UWUserSettingsTable.PaletteAmbientOcclusion, 10f))
            .Add(fEffectRow(UWUserSettingsTable.PaletteGrime, 6f))
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Choices, Id = UWUserSettingsTable.PaletteGrimeTone.LabelId, Def = UWUserSettingsTable.PaletteGrimeTone,
                X = 230f, WidthLess = 230f, Advance = 28f,
            })
            .Add(fHint(UWUserSettingsTable.PaletteGrime, 10f))
            .Add(fEffectRow(UWUserSettingsTable.PaletteDepth, 6f))
            .Add(fHint(UWUserSettingsTable.PaletteDepth, 10f))
            .Add(fEffectRow(UWUserSettingsTable.PaletteCavity, 6f))
            .Add(fHint(UWUserSettingsTable.PaletteCavity, 10f))
            .Add(fEffectRow(UWUserSettingsTable.PaletteGroundShadows, 6f))
            .Add(fHint(UWUserSettingsTable.PaletteGroundShadows, 10f))
            .Add(fToggle(UWUserSettingsTable.PaletteGlow, 32f))
            .Add(fToggle(UWUserSettingsTable.PaletteLightSources, 28f))
            .Add(fHint(UWUserSettingsTable.PaletteLightSources, 0f));
    }

    private static UWSetupRow fEffectRow(UWFloatSettingDef pODef, float pfMax)
    {
        // Effect sliders run from 0 to pfMax in steps of EffectStep (0.5); with pfMax 6 that gives
        // 13 positions.
        return new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.Slider, Id = pODef.LabelId, Def = pODef, SliderColumns = EffectColumns, Min = 0f, Max = pfMax, Step = EffectStep,
            Clamp = true, Advance = 28f,
        };
    }

    private UWSetupPage fBuildFolderPage()
    {
        // The found folders, drives and path rows are drawn by hand, and each returns the y
        // position where it ends.
        return new UWSetupPage("folder")
            .Add(fTitle("folder.title", UWText.T("setup.folder.title")))
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Hint, Id = "folder.hint", MinHeight = 22f, Advance = 8f,
                TextOf = () => UWText.T(mbFolderOfSecondGame ? "setup.folder.hint2" : "setup.folder.hint"),
            })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Custom, Id = "folder.found", Draw = fDrawFoundFolders })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Custom, Id = "folder.drives", Draw = fDrawDrives })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Custom, Id = "folder.path", Draw = fDrawPathRow });
    }

    /// <summary>The Graphics panel: the display mode, the effects, widescreen, the view angle, gamma, dither cell and the world resolution.</summary>
    private UWSetupPage fBuildGraphicsPage()
    {
        // Mode and effects choices cast to and from their enums; pressing the current choice still
        // calls Choose. The world resolution factor's row draws only while original world
        // resolution is on.
        return new UWSetupPage("graphics")
            .Add(fTitle("graphics.title", UWText.T("setup.graphics.title")))
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.ChoiceRow, Id = "graphics.mode", Text = UWText.T("setup.graphics.mode"), Choices = Array.ConvertAll<string, string>(msModeIds, UWText.T),
                ChoiceColumns = WindowChoiceColumns, PressCurrent = true, Advance = 34f,
                GetIndex = () => (int)UWGraphicsDetail.Mode, Choose = pnMode => UWGraphicsDetail.SetMode((UWGraphicsDetail.ModeEnum)pnMode),
            })
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.ChoiceRow, Id = "graphics.effects", Text = UWText.T("setup.graphics.effects"), Choices = Array.ConvertAll<string, string>(msPresetIds, UWText.T),
                ChoiceColumns = WindowChoiceColumns, TextOnlyChoices = OwnEffectsTextOnly, PressCurrent = true, Advance = 34f,
                GetIndex = () => (int)UWGraphicsDetail.Effects, Choose = pnEffects => UWGraphicsDetail.SetEffects((UWGraphicsDetail.EffectsEnum)pnEffects),
            })
            .Add(fHint("graphics.mode.hint", UWText.T("setup.graphics.mode.hint"), 10f))
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Action, Id = "graphics.effects.open", Text = UWText.T("setup.graphics.effects.open"),
                Width = 200f, Height = BarHeight, Advance = 40f, Press = fOpenModeEffects,
            })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Separator, Id = "graphics.separator", Height = 1f, Advance = 8f })
            .Add(fToggle(UWUserSettingsTable.ClassicWidescreen, BarHeight))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Custom, Id = UWUserSettingsTable.ViewAngle.LabelId, Draw = fDrawViewAngle })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Custom, Id = UWUserSettingsTable.ViewGamma.LabelId, Draw = fDrawViewGamma })
            .Add(fHint(UWUserSettingsTable.ViewGamma, 10f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Custom, Id = UWUserSettingsTable.PaletteDitherCell.LabelId, Draw = fDrawDitherCell })
            .Add(fHint(UWUserSettingsTable.PaletteDitherCell, 10f))
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Toggle, Id = UWUserSettingsTable.OriginalWorldResolution.LabelId, Def = UWUserSettingsTable.OriginalWorldResolution, Advance = BarHeight,
                GetOn = () => UWWorldResolution.Enabled, SetOn = pbOn => UWWorldResolution.Enabled = pbOn,
            })
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Custom, Id = UWUserSettingsTable.OriginalWorldResolutionFactor.LabelId, Draw = fDrawResolutionFactor });
    }

    private float fDrawViewAngle(float pfLeft, float pfTop, float pfInner)
    {
        // Each view row is drawn 8 to the left and ScrollBarRoom wider than the content area, then
        // takes one BarHeight.
        fViewAngleRow(new Rect(pfLeft - 8f, 0f, pfInner + ScrollBarRoom, 0f), pfTop);
        return pfTop + BarHeight;
    }

    private float fDrawViewGamma(float pfLeft, float pfTop, float pfInner)
    {
        fViewGammaRow(new Rect(pfLeft - 8f, 0f, pfInner + ScrollBarRoom, 0f), pfTop);
        return pfTop + BarHeight;
    }

    private float fDrawDitherCell(float pfLeft, float pfTop, float pfInner)
    {
        fDitherCellRow(new Rect(pfLeft - 8f, 0f, pfInner + ScrollBarRoom, 0f), pfTop);
        return pfTop + BarHeight;
    }

    private float fDrawResolutionFactor(float pfLeft, float pfTop, float pfInner)
    {
        // While original world resolution is off, nothing is drawn and no height is used.
        if (!UWWorldResolution.Enabled) return pfTop;
        bool lbMaxLocked = !UWWorldResolution.IsMaxFactorAllowed;
        fWorldResolutionFactorRow(new Rect(pfLeft - 8f, 0f, pfInner + ScrollBarRoom, 0f), pfTop, lbMaxLocked);
        // With the maximum locked, the row takes 60, enough for the slider and the line under it;
        // otherwise it takes BarHeight.
        return pfTop + (lbMaxLocked ? 60f : BarHeight);
    }

    /// <summary>The world resolution factor, 1 to 4, or to 3 with a line saying why when the maximum is not allowed.</summary>
    private void fWorldResolutionFactorRow(Rect pOPanel, float pfTop, bool pbMaxLocked)
    {
        // A saved factor of 4 is shown as 3 while locked. It is written only when the slider
        // moves, so the saved 4 stays until then.
        int lnMax = pbMaxLocked ? 3 : 4;
        int lnFactor = Mathf.Min(UWWorldResolution.Factor, lnMax);
        int lnNew = Mathf.RoundToInt(mOPassRows.Slider(new Rect(pOPanel.x, pfTop, pOPanel.width, 26f), FactorColumns, null, lnFactor, 1f, lnMax, 1f, true, msFactor));
        // The slider steps by 1 between 1 and the maximum, and the rounded value is written only
        // when it differs from what was shown.
        if (lnNew != lnFactor) UWWorldResolution.Factor = lnNew;
        if (pbMaxLocked) mOPassRows.Label(new Rect(pOPanel.x + 8f, pfTop + BarHeight, pOPanel.width - ScrollBarRoom, 26f), "  " + UWText.T("setup.graphics.factor_locked"));
    }

    /// <summary>
    /// The horizontal view angle, 60 to 120 degrees, with a button back to the original angle.
    /// </summary>
    private void fViewAngleRow(Rect pOPanel, float pfTop)
    {
        IUWRows lORows = mOPassRows;
        bool lbOriginal = UWViewAngle.IsOriginal;
        // In original mode, the slider shows the main camera's current angle, clamped to 60..120,
        // and its value text shows the original label instead of degrees.
        float lfValue = Mathf.Clamp(lbOriginal ? UWViewAngle.HorizontalOf(Camera.main) : UWViewAngle.Horizontal, 60f, 120f);
        string lsLabel = UWText.T("setting.ViewAngle");
        string lsOriginal = UWText.T("setup.graphics.view_orig");
        // The original button widens with its text; the slider gives up that width.
        float lfExtra = fOrigExtra(lORows, lsOriginal);
        UWSliderColumns lOColumns = fViewColumns(lORows, lfExtra);
        int lnNew = Mathf.RoundToInt(lORows.Slider(new Rect(pOPanel.x, pfTop, pOPanel.width, 26f), lOColumns, lsLabel, lfValue, 60f, 120f, 1f, false, lbOriginal ? msOriginalAngle : msDegrees));
        // Moving the slider writes the rounded angle; the button below writes 0 instead.
        if (lnNew != Mathf.RoundToInt(lfValue)) UWViewAngle.Horizontal = lnNew;
        // The original button is disabled while the angle is already the original one.
        lORows.Enabled = !lbOriginal;
        // The button's left edge moves left by its extra width, so its right edge stays 8 inside
        // the row.
        if (lORows.Item(new Rect(pOPanel.x + pOPanel.width - 56f - lfExtra, pfTop, 48f + lfExtra, 26f), lsOriginal, false))
            UWViewAngle.Horizontal = 0f;
        lORows.Enabled = true;
    }

    /// <summary>
    /// The extra width the original button needs beyond its base 48: label width plus 12, minus 48,
    /// never negative. A 60-wide label gives 24; rows not sized by text give 0.
    /// </summary>
    private static float fOrigExtra(IUWRows pORows, string psOrig) => pORows.SizesByText
        ? Mathf.Max(0f, pORows.LabelWidth(psOrig) + 10f + 2f - 48f)
        : 0f;

    /// <summary>
    /// As <see cref="ViewAngleColumns"/>, but wide enough for the three rows' labels and the values, plus what the original button grows by.
    /// </summary>
    private static UWSliderColumns fViewColumns(IUWRows pORows, float pfOrigExtra)
    {
        UWSliderColumns lOColumns = ViewAngleColumns;
        if (!pORows.SizesByText) return lOColumns;
        // All three view rows measure all three labels, so their columns line up.
        lOColumns = UWSetupPageDrawer.WithLabel(pORows, in lOColumns, UWText.T("setting.ViewAngle"));
        lOColumns = UWSetupPageDrawer.WithLabel(pORows, in lOColumns, UWText.T("setting.ViewGamma"));
        lOColumns = UWSetupPageDrawer.WithLabel(pORows, in lOColumns, UWText.T("setting.PaletteDitherCell"));
        // The value column holds the wider of the original text and "120°".
        lOColumns = UWSetupPageDrawer.WithValueWidth(in lOColumns, Mathf.Max(pORows.LabelWidth(msOriginalAngle(0f)), pORows.LabelWidth(msDegrees(120f))));
        // The slider gives up the button's extra width, and the value column moves right by the
        // same amount.
        return new UWSliderColumns(lOColumns.LabelLeft, lOColumns.LabelWidth, lOColumns.SliderLeft, lOColumns.SliderLess + pfOrigExtra, 0f, lOColumns.ValueAt + pfOrigExtra, lOColumns.ValueWidth);
    }

    /// <summary>The palette dither cell, 0 (the original) to 12 px, with a button back to the original.</summary>
    private void fDitherCellRow(Rect pOPanel, float pfTop)
    {
        IUWRows lORows = mOPassRows;
        // Values outside 0..12 are shown clamped. The slider rounds to whole pixels and saves only
        // on a real change.
        float lfValue = Mathf.Clamp(UWUserSettings.PaletteDitherCell, 0f, 12f);
        string lsLabel = UWText.T("setting.PaletteDitherCell");
        string lsOriginal = UWText.T("setup.graphics.view_orig");
        float lfExtra = fOrigExtra(lORows, lsOriginal);
        float lfNext = Mathf.Round(lORows.Slider(new Rect(pOPanel.x, pfTop, pOPanel.width, 26f), fViewColumns(lORows, lfExtra), lsLabel, lfValue, 0f, 12f, 1f, true, msDitherCell));
        if (!Mathf.Approximately(lfNext, lfValue)) { UWUserSettings.PaletteDitherCell = lfNext; UWUserSettings.Save(); }
        // The original button is enabled from 1 px up; below 1 the value text already shows the
        // original.
        lORows.Enabled = lfValue >= 1f;
        if (lORows.Item(new Rect(pOPanel.x + pOPanel.width - 56f - lfExtra, pfTop, 48f + lfExtra, 26f), lsOriginal, false))
        {
            UWUserSettings.PaletteDitherCell = 0f;
            UWUserSettings.Save();
        }
        lORows.Enabled = true;
    }

    /// <summary>The view gamma, 0.5 to 2 in hundredths, with a button back to 1.</summary>
    private void fViewGammaRow(Rect pOPanel, float pfTop)
    {
        IUWRows lORows = mOPassRows;
        float lfValue = UWViewGamma.Value;
        string lsLabel = UWText.T("setting.ViewGamma");
        string lsOriginal = UWText.T("setup.graphics.view_orig");
        float lfExtra = fOrigExtra(lORows, lsOriginal);
        UWSliderColumns lOColumns = fViewColumns(lORows, lfExtra);
        float lfNew = lORows.Slider(new Rect(pOPanel.x, pfTop, pOPanel.width, 26f), lOColumns, lsLabel, lfValue, 0.5f, 2f, 0.01f, true, msGamma);
        // A change larger than 0.001 is stored rounded to hundredths, so 1.234 becomes 1.23.
        if (Mathf.Abs(lfNew - lfValue) > 0.001f) UWViewGamma.Value = Mathf.Round(lfNew * 100f) / 100f;
        // The button back to 1 is disabled while the gamma is neutral.
        lORows.Enabled = !UWViewGamma.IsNeutral;
        if (lORows.Item(new Rect(pOPanel.x + pOPanel.width - 56f - lfExtra, pfTop, 48f + lfExtra, 26f), lsOriginal, false))
            UWViewGamma.Value = 1f;
        lORows.Enabled = true;
    }

    /// <summary>The Graphics panel, a window that can be dragged and is kept on the screen, following the keyboard's focus.</summary>
    private void fDrawGraphicsDialog(float pfWidth)
    {
        // The width is at least 560, wider when the page needs it, but never more than the screen
        // width less 40.
        float lfWidth = Mathf.Min(fMaxWidth(560f, mOPassPages.InnerNeeded(mOGraphicsPage)), pfWidth - 40f);
        // NaN marks a window that has never been placed; on its first frame it is centred across
        // the screen at y 110.
        if (float.IsNaN(mOGraphicsDialogAt.x))
            mOGraphicsDialogAt = new Vector2((pfWidth - lfWidth) / 2f, 110f);
        // The window can be dragged until only 100 of it stays on screen at either side; its top
        // can go from the bar's height down to 676.
        Vector2 lOMin = new Vector2(100f - lfWidth, BarHeight);
        Vector2 lOMax = new Vector2(pfWidth - 100f, 676f);
        // Only the top 44 of the window acts as the drag handle.
        mOGraphicsDialogAt = mOPassRows.Drag(new Rect(mOGraphicsDialogAt.x, mOGraphicsDialogAt.y, lfWidth, 44f), mOGraphicsDialogAt, lOMin, lOMax);
        mOKitRows.FocusToReveal(out Rect _);
        // The height grows with last frame's content plus 54 below it, and is at least 400.
        Rect lORect = new Rect(mOGraphicsDialogAt.x, mOGraphicsDialogAt.y, lfWidth, fHeight(400f, 54f));
        float lfTitleWidth = mOPassRows.TextWidth(UWText.T("setup.graphics.title"), UWRowInfoEnum.Heading);
        mOPassRows.Frame(lORect);
        mOPassRows.Info(new Rect(lORect.x + 40f + lfTitleWidth, lORect.y + 18f, lORect.width - 60f - lfTitleWidth, 22f), UWText.T("setup.palette.drag"), UWRowInfoEnum.Dim);
        // The page's end is kept through fContentEnds, for the next frame's height.
        fContentEnds(lORect, mOPassPages.Draw(mOGraphicsPage, lORect.x + TabScrollBar, lORect.y + ScrollBarRoom, lORect.width - 40f));
        if (mOPassRows.Done(lORect)) meOpenDialog = DialogEnum.None;
        // When the keyboard focus is on a field, the window moves by RevealShift on each axis,
        // within the drag limits; the screen spans 0 to the width and BarHeight to 720.
        if (mOKitRows.FocusToReveal(out Rect lOField))
        {
            Vector2 lOShift = new Vector2(UWKeyNavRules.RevealShift(lOField.xMin, lOField.xMax, 0f, pfWidth), UWKeyNavRules.RevealShift(lOField.yMin, lOField.yMax, BarHeight, 720f));
            mOGraphicsDialogAt = new Vector2(Mathf.Clamp(mOGraphicsDialogAt.x + lOShift.x, lOMin.x, lOMax.x), Mathf.Clamp(mOGraphicsDialogAt.y + lOShift.y, lOMin.y, lOMax.y));
        }
    }

    /// <summary>
    /// The Palette panel, a window that can be dragged and is kept on the screen: its name, the move hint, Done, and the page.
    /// </summary>
    private void fDrawPaletteEffectsDialog(float pfWidth)
    {
        // At least 720 wide, or wider when the page needs it, but never more than the screen width
        // less 40.
        float lfWidth = Mathf.Min(fMaxWidth(720f, mOPassPages.InnerNeeded(mOPaletteEffectsPage)), pfWidth - 40f);
        // The height is at least 660, taller when last frame's content plus 10 needs it.
        float lfHeight = fHeight(660f, 10f);
        if (float.IsNaN(mOPaletteDialogAt.x))
            mOPaletteDialogAt = new Vector2((pfWidth - lfWidth) / 2f, 38f);
        Vector2 lOMin = new Vector2(100f - lfWidth, BarHeight);
        Vector2 lOMax = new Vector2(pfWidth - 100f, 676f);
        // The drag handle leaves the rightmost 140 free, where the Done button sits.
        mOPaletteDialogAt = mOPassRows.Drag(new Rect(mOPaletteDialogAt.x, mOPaletteDialogAt.y, lfWidth - 140f, 44f), mOPaletteDialogAt, lOMin, lOMax);
        mOKitRows.FocusToReveal(out Rect _);
        Rect lORect = new Rect(mOPaletteDialogAt.x, mOPaletteDialogAt.y, lfWidth, lfHeight);
        mOPassRows.Frame(lORect);
        float lfLeft = lORect.x + TabScrollBar;
        float lfInner = lORect.width - 40f;
        float lfTitleY = lORect.y + 14f;
        string lsTitle = UWText.T("setup.palette.title");
        string lsDone = UWText.T("setup.done");
        // The title column grows when the title is wider than its 230 room; the move hint takes
        // whatever is left before Done.
        float lfNameShift = mOPassRows.SizesByText ? UWRowSizing.LabelShift(mOPassRows.TextWidth(lsTitle, UWRowInfoEnum.Heading), 230f) : 0f;
        // Done is at least 110 wide; its growth pushes it left from the right edge.
        float lfDoneShift = mOPassRows.FitWidth(lsDone, 110f) - 110f;
        mOPassRows.Title(new Rect(lfLeft, lfTitleY, 220f + lfNameShift, 26f), lsTitle);
        mOPassRows.Info(new Rect(lfLeft + 230f + lfNameShift, lfTitleY + 4f, lfInner - 370f - lfNameShift - lfDoneShift, 22f), UWText.T("setup.palette.drag"), UWRowInfoEnum.Dim);
        if (mOPassRows.Action(new Rect(lORect.xMax - 130f - lfDoneShift, lfTitleY - 2f, 110f + lfDoneShift, BarHeight), lsDone))
            meOpenDialog = DialogEnum.None;
        // The page starts one ModsRow (32) below the title line.
        lfTitleY += ModsRow;
        fContentEnds(lORect, mOPassPages.Draw(mOPaletteEffectsPage, lfLeft, lfTitleY, lfInner));
        if (mOKitRows.FocusToReveal(out Rect lOField))
        {
            Vector2 lOShift = new Vector2(UWKeyNavRules.RevealShift(lOField.xMin, lOField.xMax, 0f, pfWidth), UWKeyNavRules.RevealShift(lOField.yMin, lOField.yMax, BarHeight, 720f));
            mOPaletteDialogAt = new Vector2(Mathf.Clamp(mOPaletteDialogAt.x + lOShift.x, lOMin.x, lOMax.x), Mathf.Clamp(mOPaletteDialogAt.y + lOShift.y, lOMin.y, lOMax.y));
        }
    }
}
