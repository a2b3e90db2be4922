using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;
using UnderworldRevisited;

/// <summary>
/// Rules-layer wrapper for save/restore/quit: shared by the Save/Restore page and game notes.
/// </summary>
public static class UWSaveFlow
{
    public static string SavegameRoot
    {
        // Null when no settings instance exists; the slot helpers below receive that null as their
        // root.
        get { return UWSettings.Instance != null ? UWSettings.Instance.SavegameRoot : null; }
    }

    /// <summary>The stored name of save slot `piSlot`.</summary>
    public static string SlotName(int piSlot)
    {
        return UWSavegameSlots.GetName(SavegameRoot, piSlot);
    }

    /// <summary>Does save slot `piSlot` exist?</summary>
    public static bool Exists(int piSlot)
    {
        return UWSavegameSlots.Exists(SavegameRoot, piSlot);
    }

    /// <summary>
    /// Write save slot `piSlot`; returns a description of the error, if any.
    /// </summary>
    public static string Write(int piSlot, string psName)
    {
        return UWSavegameWriter.Save(piSlot, psName);
    }

    /// <summary>Report the outcome of a save attempt: success, or failure/cancellation with its error.</summary>
    public static void ReportSave(Interaction pOInteraction, DataImport pOData, string psError, bool pbCancelled)
    {
        // Without an interaction or text data, nothing is reported and existing messages are kept.
        if (pOInteraction == null || pOData == null)
        {
            return;
        }
        // Earlier messages are cleared so that only this outcome shows.
        pOInteraction.ResetMessages();
        // General text 166 only when there is no error and no cancellation; any error or a cancel
        // gives 165.
        pOInteraction.AddMessage(UWText.General(pOData,
            (psError == null && !pbCancelled) ? 166 : 165, ""));
        // A cancel without an error shows only the failure line.
        if (psError != null)
        {
            pOInteraction.AddMessage(psError);
        }
    }

    /// <summary>Restore save slot `piSlot`; on failure reports it and returns false (stay in-game).</summary>
    public static bool Restore(Interaction pOInteraction, int piSlot)
    {
        if (UWGameStart.LoadSlot(SavegameRoot, piSlot))
        {
            return true;
        }
        // Adds to the current messages without clearing them first.
        ReportNoSaveGame(pOInteraction);
        return false;
    }

    public static void ReportNoSaveGame(Interaction pOInteraction)
    {
        if (pOInteraction != null)
        {
            pOInteraction.AddGeneralMessage(162);
        }
    }

    /// <summary>
    /// Quit back to the main menu: leave a running game, otherwise show the menu,
    /// otherwise quit the application.
    /// </summary>
    public static void QuitToMainMenu()
    {
        // A loaded world takes priority; the menu is shown only when there is none, and the
        // application quits only when there is no menu either.
        if (UWScene.LevelLoader != null && UWScene.LevelLoader.HasWorld)
        {
            UWGameStart.LeaveToMainMenu();
            return;
        }
        UWMainMenu oMenu = UWScene.MainMenu;
        if (oMenu != null)
        {
            oMenu.Show();
            return;
        }
        Application.Quit();
    }
}
