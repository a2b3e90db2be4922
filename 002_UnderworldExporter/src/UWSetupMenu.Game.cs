/*
 * Builds the Game and Gameplay pages as lists of setup rows, most of them bound to user settings
 * through delegates that the page drawer reads and calls. The found installations are looked up
 * once, when the Game page is built. The folder and save folder in use are asked again through
 * fAskInstallationInUse, but at most once per InstallationRefreshSeconds. Choosing an installation
 * writes the path setting and reloads the active scene through fRestartWithNewFolder. The save
 * folder, language and toggle rows write and save their settings at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnderworldRevisited;
using UWDataImport.Install;
using UWDataImport.UWData;

/// <summary>The Game and Gameplay pages: the game, the save folder, the installations, and the game's own rules.</summary>
public partial class UWSetupMenu
{
    /// <summary>The installations found, each a click away, the folder in use when it is none of them, another folder, and the save folder in use.</summary>
    private void fAddInstallationRows(UWSetupPage pOPage)
    {
        // The installations are searched for whichever game is active now; the second-game flag
        // also picks which saved path a chosen row writes.
        IUWGameProfile lOGame = UWSettings.Game;
        bool lbSecondGame = lOGame.Game == UWGame.Uw2;
        mOInstallations = UWInstallations.Find(lOGame, fInstallationFolders(lbSecondGame));
        // Negative infinity makes the next call to fInstallationInUse or fSavesLine ask again at
        // once, instead of waiting out the refresh time.
        mfInstallationAskedAt = float.NegativeInfinity;
        List<string> lONames = mOInstallations.ConvertAll(pOAt => pOAt.Store + " " + pOAt.Folder);
        // Writes the found installations to the log, joined by " | ", or "none" when the list is
        // empty.
        Debug.Log("[Setup] Installations of " + lOGame.Game + ": " + (lONames.Count == 0 ? "none" : string.Join(" | ", lONames)));
        pOPage.Add(new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.Info, Id = "game.installation", Text = UWText.T("setup.game.installation"),
            Look = UWSetupRow.LookEnum.Heading, Advance = 26f,
        });
        foreach (UWInstallations.Installation lOAt in mOInstallations)
        {
            // Each row's delegates capture their own folder, which is compared with the
            // installation in use and passed on when the row is pressed.
            string lsFolder = lOAt.Folder;
            // These rows can only be pressed where a game folder may be chosen, that is on the
            // main menu or on the first run.
            pOPage.Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Item, Id = "game.installation.item", Text = fStoreName(lOAt.Store) + " - " + lsFolder, Height = 26f,
                Advance = 28f, EnabledWhen = fFolderReachable,
                IsCurrent = () => UWInstallations.SameFolder(fInstallationInUse(), lsFolder),
                Press = () => fChooseInstallation(lsFolder, lbSecondGame),
            });
        }
        // Shown only when a folder is in use and it is not among those found. It always reads as
        // current, and pressing it does nothing.
        pOPage.Add(new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.Item, Id = "game.installation.own", Height = 26f, Advance = 28f,
            TextOf = () => fStoreName(UWInstallations.StoreEnum.Other) + " - " + fInstallationInUse(),
            VisibleWhen = () => fInstallationInUse() != null && UWInstallations.IndexOf(mOInstallations, fInstallationInUse()) < 0,
            IsCurrent = () => true, Press = () => { },
        });
        // Opens the folder browser for the same game whose installations are listed above.
        pOPage.Add(new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.Action, Id = "game.other_folder", Text = UWText.T("setup.game.other_folder"), Width = 200f, Height = BarHeight,
            Advance = 38f, EnabledWhen = fFolderReachable,
            Press = () => fOpenFolderDialog(lbSecondGame),
        });
        // The text of the saves line is worked out each time it is drawn, from the throttled
        // query.
        pOPage.Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Hint, Id = "game.saves", TextOf = fSavesLine, Advance = 10f });
    }

    /// <summary>
    /// Candidate folders in order: the second game's saved path first (only for that game), then
    /// the first game's saved path, then the candidate GOG paths. Empty saved paths are skipped;
    /// duplicates are not removed here.
    /// </summary>
    private static List<string> fInstallationFolders(bool pbSecondGame)
    {
        List<string> lOFolders = new List<string>();
        if (pbSecondGame && !string.IsNullOrEmpty(UWUserSettings.GogInstallPathUw2)) lOFolders.Add(UWUserSettings.GogInstallPathUw2);
        if (!string.IsNullOrEmpty(UWUserSettings.GogInstallPath)) lOFolders.Add(UWUserSettings.GogInstallPath);
        lOFolders.AddRange(UWSettings.GetCandidateGogPaths());
        return lOFolders;
    }

    private static string fStoreName(UWInstallations.StoreEnum peStore)
    {
        // Gog, Steam and EaApp have their own text; Other, and any other value, falls to the
        // default.
        switch (peStore)
        {
            case UWInstallations.StoreEnum.Gog: return UWText.T("setup.game.store.gog");
            case UWInstallations.StoreEnum.Steam: return UWText.T("setup.game.store.steam");
            case UWInstallations.StoreEnum.EaApp: return UWText.T("setup.game.store.ea");
            default: return UWText.T("setup.game.store.other");
        }
    }

    private string fInstallationInUse()
    {
        // Refreshes the cached values first, at most once per refresh interval, then returns the
        // cached installation, which may be null.
        fAskInstallationInUse();
        return msInstallationInUse;
    }

    private string fSavesLine()
    {
        fAskInstallationInUse();
        // A null or empty save folder, as on the first run, shows the no-saves text.
        if (string.IsNullOrEmpty(msSavesInUse)) return UWText.T("setup.game.saves_none");
        // When OverlayBaseOf finds a base folder, the line names both the save folder and that
        // base.
        string lsBase = UWGogInstall.OverlayBaseOf(msSavesInUse);
        return lsBase != null
            ? UWText.F("setup.game.saves_overlay", msSavesInUse, lsBase)
            : UWText.F("setup.game.saves", msSavesInUse);
    }

    private void fAskInstallationInUse()
    {
        // Throttle: with InstallationRefreshSeconds at 1, a call 0.4 s after the last ask returns
        // the cached values. Unscaled time keeps the interval running whatever the time scale is.
        if (Time.unscaledTime - mfInstallationAskedAt < InstallationRefreshSeconds) return;
        mfInstallationAskedAt = Time.unscaledTime;
        UWSettings lOSettings = UWSettings.Instance;
        // No save folder counts as in use on the first run or when there is no settings instance.
        string lsSaves = lOSettings != null && !mbFirstRun ? lOSettings.SavegameRoot : null;
        // Logs only on a change, so asking once a second does not repeat the same line.
        if (lsSaves != msSavesInUse) Debug.Log("[Setup] Save folder in use: " + (lsSaves ?? "none"));
        msSavesInUse = lsSaves;
        // The installation is derived from the save folder, so both change together.
        msInstallationInUse = UWInstallations.InstallationOfSaves(msSavesInUse);
    }

    private void fChooseInstallation(string psFolder, bool pbSecondGame)
    {
        // Choosing the installation already in use does nothing and causes no reload.
        if (UWInstallations.SameFolder(fInstallationInUse(), psFolder)) return;
        // The chosen folder goes to the path of the game whose installations were listed.
        if (pbSecondGame) UWUserSettings.GogInstallPathUw2 = psFolder;
        else UWUserSettings.GogInstallPath = psFolder;
        Debug.Log("[Setup] Installation chosen: " + psFolder);
        fRestartWithNewFolder();
    }

    /// <summary>The scene is loaded again, so the game starts from the new folder.</summary>
    private static void fRestartWithNewFolder()
    {
        // The folder set by the caller is kept for the next start.
        UWUserSettings.Save();
        // The start state and the game clocks are released before the active scene is loaded again
        // by its build index.
        UWGameStart.ForgetStart();
        UWGameClock.ReleaseAll();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>The Game page: the game, the save folder, the installations, the portable line, the opening, subtitles, background running, update checks and the language.</summary>
    private UWSetupPage fBuildGamePage()
    {
        UWSetupPage lOPage = new UWSetupPage("game")
            .Add(fTitle("game.title", UWText.T("setup.game.title")))
            .Add(fGameRow())
            .Add(fHint(UWUserSettingsTable.Game, 8f))
            .Add(fSaveFolderRow())
            .Add(fHint(UWUserSettingsTable.SaveFolder, 8f));
        // The installation rows come after the save folder hint; their number depends on how many
        // installations were found.
        fAddInstallationRows(lOPage);
        return lOPage
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Custom, Id = "game.portable", Draw = fDrawPortableLine })
            .Add(fToggle(UWUserSettingsTable.ShowOpeningSequence, BarHeight))
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.CutsceneSubtitles.LabelId, Def = UWUserSettingsTable.CutsceneSubtitles,
                ChoiceColumns = WindowChoiceColumns, Advance = BarHeight,
            })
            .Add(fHint(UWUserSettingsTable.CutsceneSubtitles, 0f))
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Toggle, Id = UWUserSettingsTable.RunInBackground.LabelId, Def = UWUserSettingsTable.RunInBackground, Advance = BarHeight,
                GetOn = () => UWUserSettings.RunInBackground, SetOn = pbOn => { UWUserSettings.RunInBackground = pbOn; UWUserSettings.Save(); },
            })
            .Add(new UWSetupRow
            {
                Kind = UWSetupRow.KindEnum.Toggle, Id = UWUserSettingsTable.CheckForUpdates.LabelId, Def = UWUserSettingsTable.CheckForUpdates, Advance = BarHeight,
                GetOn = () => UWUserSettings.CheckForUpdates, SetOn = pbOn => { UWUserSettings.CheckForUpdates = pbOn; UWUserSettings.Save(); },
            })
            .Add(fHint(UWUserSettingsTable.CheckForUpdates, 0f))
            .Add(fLanguageRow())
            .Add(fHint(UWUserSettingsTable.Language, 0f));
    }

    /// <summary>The Gameplay page: the original game's bugs and exploits, then the aids.</summary>
    private UWSetupPage fBuildGameplayPage()
    {
        return new UWSetupPage("gameplay")
            .Add(fTitle("gameplay.title", UWText.T("setup.gameplay.title")))
            .Add(fHint("gameplay.intro", UWText.T("setup.gameplay.intro"), 14f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Info, Id = "gameplay.original", Text = UWText.T("setup.gameplay.original"), Look = UWSetupRow.LookEnum.Heading, Advance = 26f })
            .Add(fToggle(UWUserSettingsTable.FixOriginalBugs, BarHeight))
            .Add(fHint(UWUserSettingsTable.FixOriginalBugs, 10f))
            .Add(fToggle(UWUserSettingsTable.RemoveExploits, BarHeight))
            .Add(fHint(UWUserSettingsTable.RemoveExploits, 14f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.Info, Id = "gameplay.aids", Text = UWText.T("setup.gameplay.aids"), Look = UWSetupRow.LookEnum.Heading, Advance = 26f })
            .Add(fToggle(UWUserSettingsTable.KnowledgeShowAll, BarHeight))
            .Add(fHint(UWUserSettingsTable.KnowledgeShowAll, 10f))
            .Add(fToggle(UWUserSettingsTable.AutoKey, BarHeight))
            .Add(fHint(UWUserSettingsTable.AutoKey, 10f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.LizardWords.LabelId, Def = UWUserSettingsTable.LizardWords, ChoiceColumns = WindowChoiceColumns, Advance = BarHeight })
            .Add(fHint(UWUserSettingsTable.LizardWords, 10f))
            .Add(fToggle(UWUserSettingsTable.ManualAttributes, BarHeight))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.SkillRaises.LabelId, Def = UWUserSettingsTable.SkillRaises, ChoiceColumns = WindowChoiceColumns, Advance = BarHeight })
            .Add(fHint(UWUserSettingsTable.SkillRaises, 10f))
            .Add(new UWSetupRow { Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.IceGrip.LabelId, Def = UWUserSettingsTable.IceGrip, ChoiceColumns = WindowChoiceColumns, Advance = BarHeight })
            .Add(fHint(UWUserSettingsTable.IceGrip, 10f))
            .Add(fToggle(UWUserSettingsTable.PassPeaceful, BarHeight))
            .Add(fHint(UWUserSettingsTable.PassPeaceful, 10f));
    }

    /// <summary>Where the saves go: chosen automatically, the cloud saves folder, or the installation.</summary>
    private UWSetupRow fSaveFolderRow()
    {
        // Index 0 stores the empty name and is shown as automatic. The order must match the mode
        // enum that GetIndex casts from ParseSaveFolderMode.
        string[] lsNames = { string.Empty, "CloudSaves", "Installation" };
        string[] lsChoices =
        {
            UWText.T("setting.SaveFolder.choice.automatic"), UWText.T("setting.SaveFolder.choice.cloudsaves"),
            UWText.T("setting.SaveFolder.choice.installation"),
        };
        return new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.SaveFolder.LabelId, Def = UWUserSettingsTable.SaveFolder,
            Choices = lsChoices, ChoiceColumns = WindowChoiceColumns, Advance = FolderLineAdvance,
            GetIndex = () => (int)UWGogInstall.ParseSaveFolderMode(UWUserSettings.SaveFolder),
            Choose = pnChoice =>
            {
                // A choice outside 0 to 2 is ignored and nothing is saved.
                if (pnChoice < 0 || pnChoice >= lsNames.Length) return;
                UWUserSettings.SaveFolder = lsNames[pnChoice];
                UWUserSettings.Save();
            },
        };
    }

    /// <summary>The games on offer; choosing one switches to it.</summary>
    private UWSetupRow fGameRow()
    {
        // The offered games are read once, when the row is built; the choice labels, GetIndex and
        // Choose all index this same list.
        IReadOnlyList<IUWGameProfile> lOGames = UWGameSwitch.Offered();
        string[] lsChoices = new string[lOGames.Count];
        for (int lnAt = 0; lnAt < lOGames.Count; lnAt++)
            lsChoices[lnAt] = UWText.T("setting.Game.choice." + lOGames[lnAt].GameFolder.ToLowerInvariant());
        return new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.Game.LabelId, Def = UWUserSettingsTable.Game,
            Choices = lsChoices, ChoiceColumns = WindowChoiceColumns, Advance = FolderLineAdvance, EnabledWhen = fFolderReachable,
            GetIndex = () =>
            {
                // Profiles are compared by reference; the result is -1 when the current game is
                // not among those offered.
                for (int lnAt = 0; lnAt < lOGames.Count; lnAt++)
                    if (lOGames[lnAt] == UWSettings.Game) return lnAt;
                return -1;
            },
            Choose = pnChoice =>
            {
                // An index out of range is ignored; a valid one hands the switch to UWGameSwitch.
                if (pnChoice >= 0 && pnChoice < lOGames.Count) UWGameSwitch.Switch(lOGames[pnChoice]);
            },
        };
    }

    /// <summary>English first, then the languages available; a change is saved and switched to at once.</summary>
    private static UWSetupRow fLanguageRow()
    {
        // The codes list does not include English: choice 0 is English and each code sits one
        // place later. With codes [de, fr] the choices are English, then the display names of de
        // and fr.
        List<string> lsCodes = UWLanguage.Available();
        string[] lsChoices = new string[lsCodes.Count + 1];
        lsChoices[0] = "English";
        for (int lnAt = 0; lnAt < lsCodes.Count; lnAt++) lsChoices[lnAt + 1] = UWLanguage.DisplayName(lsCodes[lnAt]);
        // When the saved language is not among the codes, or is empty, FindIndex gives -1 and
        // GetIndex returns 0, which is English.
        return new UWSetupRow
        {
            Kind = UWSetupRow.KindEnum.ChoiceRow, Id = UWUserSettingsTable.Language.LabelId, Def = UWUserSettingsTable.Language,
            Choices = lsChoices, ChoiceColumns = WindowChoiceColumns, Advance = FolderLineAdvance,
            GetIndex = () => lsCodes.FindIndex(psCode => string.Equals(psCode, UWUserSettings.Language, StringComparison.OrdinalIgnoreCase)) + 1,
            Choose = pnChoice =>
            {
                // Choice 0, or any index out of range, stores the empty code; choice 2 with codes
                // [de, fr] stores fr.
                string lsCode = pnChoice <= 0 || pnChoice > lsCodes.Count ? string.Empty : lsCodes[pnChoice - 1];
                UWUserSettings.Language = lsCode;
                UWUserSettings.Save();
                // The language is switched at once, but only when the stored code differs from the
                // current one, ignoring case.
                if (!string.Equals(lsCode, UWLanguage.Current, StringComparison.OrdinalIgnoreCase)) UWLanguage.Switch(lsCode);
            },
        };
    }
}
