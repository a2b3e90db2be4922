using System;
using System.IO;
using UWDataImport.Install;
using UWDataImport.UWData;

/// <summary>
/// The numbered save slots SAVEn under a save root. Under cloud_saves a slot empty there is read
/// from the installation's own save folder beneath, as DOSBox shows it; a save always goes to the
/// root itself.
/// </summary>
public static class UWSavegameSlots
{
    public const string SlotPrefix = "SAVE";

    /// <summary>The file a slot must hold to be a save.</summary>
    public const string LevelsFile = "LEV.ARK";

    /// <summary>The slot's folder to read: the root's own when it holds a save, else the one beneath it; the root's when neither does. Null without a root.</summary>
    public static string GetSlotPath(string psRoot, int piSlot)
    {
        string lsSlot = GetWriteSlotPath(psRoot, piSlot);
        if (lsSlot == null || fHoldsSave(lsSlot)) return lsSlot;
        string lsBase = UWGogInstall.OverlayBaseOf(psRoot);
        string lsBeneath = lsBase != null ? Path.Combine(lsBase, SlotPrefix + piSlot) : null;
        return lsBeneath != null && fHoldsSave(lsBeneath) ? lsBeneath : lsSlot;
    }

    /// <summary>The slot's folder a save is written to; null without a root.</summary>
    public static string GetWriteSlotPath(string psRoot, int piSlot)
    {
        return string.IsNullOrEmpty(psRoot) ? null : Path.Combine(psRoot, SlotPrefix + piSlot);
    }

    public static bool Exists(string psRoot, int piSlot)
    {
        string lsSlot = GetSlotPath(psRoot, piSlot);
        return lsSlot != null && fHoldsSave(lsSlot);
    }

    /// <summary>The slot's name (its DESC); empty for an empty slot or one without a name.</summary>
    public static string GetName(string psRoot, int piSlot)
    {
        string lsSlot = GetSlotPath(psRoot, piSlot);
        if (lsSlot == null || !fHoldsSave(lsSlot)) return string.Empty;
        try
        {
            string lsDescription = Path.Combine(lsSlot, UWSavegameStore.DescriptionFile);
            return File.Exists(lsDescription) ? UWSavegameStore.DecodeDescription(File.ReadAllBytes(lsDescription)) : string.Empty;
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
            return string.Empty;
        }
    }

    private static bool fHoldsSave(string psSlot)
    {
        return File.Exists(Path.Combine(psSlot, LevelsFile));
    }
}
