using System;
using System.IO;
using UnityEngine;
using UnderworldRevisited;
using UWDataImport.UWData;

/// <summary>
/// Saves the first game's running world into a slot: the live world captured into the level
/// data, then the player's place and the levels written by UWSaveCodec, then the slot's notes and
/// the mods the save was made with. (The second game saves through UWWorldViewUw2.SaveTo.)
/// </summary>
public static class UWSavegameWriter
{
    /// <summary>The slot's file naming the mod packages the save was made with, one record a line.</summary>
    public const string ModsFile = "MODS.TXT";

    /// <summary>Saves into the numbered slot of the save folder in use; null on success, else why not.</summary>
    public static string Save(int piSlot, string psName)
    {
        string lsRoot = UWSettings.Instance != null ? UWSettings.Instance.SavegameRoot : null;
        string lsSlot = UWSavegameSlots.GetWriteSlotPath(lsRoot, piSlot);
        return lsSlot == null ? "No savegame folder found." : SaveTo(lsSlot, psName);
    }

    /// <summary>Saves into the folder; null on success, else why not.</summary>
    public static string SaveTo(string psSlot, string psName)
    {
        UWGameSession lOSession = UWGameSession.Current;
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        UWPlayerMovement lOMovement = UWScene.Player != null ? UWScene.Player.GetComponent<UWPlayerMovement>() : null;
        if (lOSession == null || lOLoader == null || lOMovement == null || lOMovement.Motion == null)
        {
            return "No level loaded.";
        }
        // The world as it stands now goes into the level data first.
        UWWorldSync.Capture(lOLoader);
        // The save writes the session player's slots; the pack model keeps its own copy of them.
        UWInventory lOInventory = UWScene.Inventory;
        if (lOInventory != null && lOInventory.Model != null && lOSession.Player != null && lOSession.Player.IsLoaded)
        {
            lOInventory.Model.GetSavegameEquipment().CopyTo(lOSession.Player.Equipment, 0);
            lOInventory.Model.Backpack.CopyTo(lOSession.Player.Backpack, 0);
        }
        UWMotionParams lOPlace = lOMovement.Motion.Params;
        UWSavegameStore.Snapshot lOSnapshot = new UWSavegameStore.Snapshot
        {
            LevelIndex = lOLoader.CurrentLevelIndex,
            PositionX = lOPlace.X,
            PositionY = lOPlace.Y,
            PositionZ = lOPlace.Z,
            Heading = lOMovement.Motion.CameraYaw,
            State = UWScene.Character != null ? UWScene.Character.Vitals : null,
        };
        string lsError = UWSaveCodec.Save(lOSession, psSlot, lOSnapshot, psName);
        if (lsError != null)
        {
            Debug.LogWarning("[Savegame] Not saved into " + psSlot + ": " + lsError);
            return lsError;
        }
        UWHelpNotes.SaveTo(psSlot);
        fWriteModsRecord(psSlot, lOSession.Data.Profile);
        Debug.Log("[Session] Saved into " + psSlot + ": level " + (lOSnapshot.LevelIndex + 1) + ", tile " + (lOPlace.X >> 8) + "/" + (lOPlace.Y >> 8) + ".");
        return null;
    }

    /// <summary>The mods record goes with the save; a save without mods has none, and an old record is removed.</summary>
    private static void fWriteModsRecord(string psSlot, IUWGameProfile pOGame)
    {
        string lsFile = Path.Combine(psSlot, ModsFile);
        try
        {
            string[] lsRecord = UWMods.SaveRecord(pOGame);
            if (lsRecord.Length > 0) File.WriteAllLines(lsFile, lsRecord);
            else if (File.Exists(lsFile)) File.Delete(lsFile);
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
            Debug.LogWarning("[Savegame] " + ModsFile + " not written: " + lOException.Message);
        }
    }
}
