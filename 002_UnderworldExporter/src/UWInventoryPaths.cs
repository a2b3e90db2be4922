using System;
using System.Collections.Generic;
using System.Text;
using UWDataImport.UWData;

/// <summary>
/// Where a carried thing is, as text that outlives the objects: "p3" is backpack slot 3, "e7" body
/// slot 7, and each "/n" after it the n-th thing inside the container reached so far, so
/// "p3/0/2" is the third thing in the first bag of backpack slot 3.
/// </summary>
public static class UWInventoryPaths
{
    private const char Backpack = 'p';
    private const char Equipped = 'e';
    /// <summary>How deep the walk looks; nests past it have no path.</summary>
    private const int MaxDepth = 16;

    /// <summary>The path of a carried thing; null when it is not carried.</summary>
    public static string PathOf(UWInventoryModel pOInventory, UWObject pOItem)
    {
        if (pOInventory == null || pOItem == null) return null;
        List<int> lOSteps = new List<int>();
        for (int i = 0; i < pOInventory.Backpack.Length; i++)
        {
            if (fFind(pOInventory.Backpack[i], pOItem, lOSteps, 0)) return fText(Backpack, i, lOSteps);
        }
        for (int i = 0; i < pOInventory.EquipSlots.Length; i++)
        {
            if (fFind(pOInventory.EquipSlots[i], pOItem, lOSteps, 0)) return fText(Equipped, i, lOSteps);
        }
        return null;
    }

    /// <summary>The thing a path leads to; null when the path is malformed or leads nowhere.
    /// Containers on the way load their contents from the masterlist when they have none yet.</summary>
    public static UWObject Resolve(UWInventoryModel pOInventory, string psPath, IList<UWObject> pOMasterlist)
    {
        if (pOInventory == null || string.IsNullOrEmpty(psPath) || psPath.Length < 2) return null;
        string[] lsParts = psPath.Substring(1).Split('/');
        if (!int.TryParse(lsParts[0], out int liSlot)) return null;
        UWObject[] lOSlots = psPath[0] == Backpack ? pOInventory.Backpack : psPath[0] == Equipped ? pOInventory.EquipSlots : null;
        if (lOSlots == null || liSlot < 0 || liSlot >= lOSlots.Length) return null;
        UWObject lOAt = lOSlots[liSlot];
        for (int i = 1; i < lsParts.Length && lOAt != null; i++)
        {
            if (!int.TryParse(lsParts[i], out int liIndex)) return null;
            if (lOAt.Contents == null && pOMasterlist != null) lOAt.EnsureContentsLoaded(pOMasterlist);
            lOAt = lOAt.Contents != null && liIndex >= 0 && liIndex < lOAt.Contents.Count ? lOAt.Contents[liIndex] : null;
        }
        return lOAt;
    }

    /// <summary>
    /// The thing a path leads to, checked against the id it was saved with. A path gone stale (the
    /// pack changed since) falls back to the first carried thing of that id.
    /// </summary>
    public static UWObject ResolveChecked(UWInventoryModel pOInventory, string psPath, int piId,
        Func<UWObject, int, bool> pFIsStale, IList<UWObject> pOMasterlist)
    {
        UWObject lOFound = Resolve(pOInventory, psPath, pOMasterlist);
        if (lOFound != null && (pFIsStale == null || !pFIsStale(lOFound, piId))) return lOFound;
        if (piId < 0 || pOInventory == null) return null;
        foreach (UWObject lOItem in pOInventory.EnumerateAll())
        {
            if (lOItem != null && lOItem.ID == piId) return lOItem;
        }
        return null;
    }

    private static bool fFind(UWObject pOAt, UWObject pOItem, List<int> pOSteps, int piDepth)
    {
        pOSteps.RemoveRange(piDepth, pOSteps.Count - piDepth);
        if (pOAt == null) return false;
        if (pOAt == pOItem) return true;
        if (pOAt.Contents == null || piDepth >= MaxDepth) return false;
        for (int i = 0; i < pOAt.Contents.Count; i++)
        {
            pOSteps.Add(i);
            if (fFind(pOAt.Contents[i], pOItem, pOSteps, piDepth + 1)) return true;
            pOSteps.RemoveRange(piDepth, pOSteps.Count - piDepth);
        }
        return false;
    }

    private static string fText(char pcRoot, int piSlot, List<int> pOSteps)
    {
        StringBuilder lOText = new StringBuilder().Append(pcRoot).Append(piSlot);
        foreach (int liStep in pOSteps) lOText.Append('/').Append(liStep);
        return lOText.ToString();
    }
}
