using System;
using System.Collections.Generic;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The bags currently shown unfolded: the open containers in order, their scroll positions,
/// the numbers they are drawn by and the time each was opened.
///
/// The open set is saved as item paths, bag numbers and item ids, and rebuilt from them once
/// a new load is in.
/// </summary>
sealed class UWModernOpenBags
{
    readonly UWModernBags mOBags;

    //  the inventory model and its load count the open set was last resolved against
    UWInventoryModel mOResolvedModel;

    //  the open bags in order, with their scroll positions, numbers and opening times; the
    //  panes opened inside a closed bag are remembered with their numbers for a reopen
    readonly List<UWObject> mOOpenBags = new List<UWObject>();
    readonly Dictionary<UWObject,int> mOScroll = new Dictionary<UWObject,int>();
    readonly Dictionary<UWObject,int> mOBagNumbers = new Dictionary<UWObject,int>();
    readonly Dictionary<UWObject,float> mOOpenedAt = new Dictionary<UWObject,float>();
    readonly Dictionary<UWObject,List<KeyValuePair<UWObject,int>>> mOClosedWith =
        new Dictionary<UWObject,List<KeyValuePair<UWObject,int>>>();
    /// <summary>
    /// Both start at -1 so no real load count matches them before the first Resolve.
    /// </summary>
    int miLoadCount = -1;
    int miModelLoadCount = -1;

    public UWModernOpenBags(UWModernBags pOBags) {
        mOBags = pOBags;
    }

    /// <summary>
    /// These return the live collections rather than copies, so callers that change them change the
    /// open set itself.
    /// </summary>
    internal List<UWObject> Bags {
        get { return mOOpenBags; }
    }

    internal Dictionary<UWObject,int> Scroll {
        get { return mOScroll; }
    }

    internal Dictionary<UWObject,int> Numbers {
        get { return mOBagNumbers; }
    }

    internal Dictionary<UWObject,float> OpenedAt {
        get { return mOOpenedAt; }
    }

    /// <summary>
    /// Opens every carried container except the spellbook, level by level, so that bags found
    /// inside newly opened bags are opened as well.
    /// </summary>
    internal void OpenAll() {
        UWInventoryModel oInventory = mOBags.Inventory;
        if (oInventory == null) {
            return;
        }
        if (!mOBags.IsOpen) {
            mOBags.Open();
        }

        List<UWObject> oLevels = new List<UWObject>();
        // The loop makes at most eight passes, because a pass can turn up containers inside bags
        // opened by the pass before. It stops early when a pass finds none new. While a bag page
        // is shown, Toggle adds nothing to the set, so every pass then finds the same containers.
        for (int iLevel = 0; iLevel < 8; iLevel++) {
            oLevels.Clear();
            foreach (UWObject oItem in oInventory.EnumerateAll()) {
                // Item id 143 is never opened here. The oLevels check keeps a container that is
                // enumerated twice from being toggled twice, which would close it again.
                if (oItem == null
                        || oItem.GetCategory() != UWObject.ObjectCategoryEnum.Container
                        || oItem.ID == UWObjectIds.RuneBag
                        || mOOpenBags.Contains(oItem)
                        || oLevels.Contains(oItem)) {
                    continue;
                }
                oLevels.Add(oItem);
            }
            if (oLevels.Count == 0) {
                return;
            }
            foreach (UWObject oContainer in oLevels) {
                // This is checked again because an earlier Toggle in this pass may have opened the
                // container through fReopenInner, and a second Toggle would close it.
                if (!mOOpenBags.Contains(oContainer)) {
                    Toggle(oContainer);
                }
            }
        }
    }

    //  captures the open bags in order as item paths, bag numbers and item ids
    internal void Capture() {
        // Capture only runs once Resolve has handled the current load, so a set left over from an
        // earlier load never overwrites the saved one.
        if (mOBags.Inventory == null || miLoadCount != UWHelpNotes.LoadCount) {
            return;
        }
        UWInventoryModel oInventory = mOBags.Inventory;
        List<string> oPaths = new List<string>();
        List<int> oNumbers = new List<int>();
        List<int> oIds = new List<int>();
        foreach (UWObject oContainer in mOOpenBags) {
            string sPath = UWInventoryPaths.PathOf(oInventory, oContainer);
            // Bags with no path are left out of all three arrays, which keeps them the same length
            // and aligned by index.
            if (string.IsNullOrEmpty(sPath)) {
                continue;
            }
            oPaths.Add(sPath);
            // A 0 means no number was recorded. Resolve treats it as unset and hands out a free
            // number.
            oNumbers.Add(mOBagNumbers.TryGetValue(oContainer, out int iNumber) ? iNumber : 0);
            oIds.Add((int) oContainer.ID);
        }
        UWHelpNotes.OpenBagPaths = oPaths.ToArray();
        UWHelpNotes.OpenBagNumbers = oNumbers.ToArray();
        UWHelpNotes.OpenBagIds = oIds.ToArray();
    }

    internal void Resolve() {
        UWInventoryModel oInventory = mOBags.Inventory;
        if (miLoadCount == UWHelpNotes.LoadCount || oInventory == null) {
            return;
        }
        UWInventoryModel oResolvedAgainst = oInventory;
        string[] oPaths = UWHelpNotes.OpenBagPaths ?? new string[0];
        // When there are saved paths, the same model object at the same model load count is not
        // rebuilt.
        if (oPaths.Length != 0
                && oResolvedAgainst == mOResolvedModel && oResolvedAgainst.LoadCount == miModelLoadCount) {
            return;
        }
        miLoadCount = UWHelpNotes.LoadCount;
        mOResolvedModel = oResolvedAgainst;
        miModelLoadCount = oResolvedAgainst.LoadCount;
        //  the open set is rebuilt from the saved paths
        mOOpenBags.Clear();
        mOScroll.Clear();
        mOBagNumbers.Clear();
        mOOpenedAt.Clear();
        mOClosedWith.Clear();
        UWLevelLoader oLevelLoader = UWScene.LevelLoader;
        List<UWObject> oMasterlist = oLevelLoader != null && oLevelLoader.CurrentLevel != null
            ? oLevelLoader.CurrentLevel.Masterlist : null;
        int[] oNumbers = UWHelpNotes.OpenBagNumbers ?? new int[0];
        for (int i = 0; i < oPaths.Length; i++) {
            UWObject oContainer = UWInventoryPaths.ResolveChecked(oInventory, oPaths[i],
                    UWHelpNotes.IdAt(UWHelpNotes.OpenBagIds, i), UWHelpNotes.IsStale, oMasterlist);
            if (oContainer == null
                    || oContainer.GetCategory() != UWObject.ObjectCategoryEnum.Container
                    || mOOpenBags.Contains(oContainer)) {
                continue;
            }
            if (oContainer.Contents == null && oMasterlist != null) {
                oContainer.EnsureContentsLoaded(oMasterlist);
            }
            if (oContainer.Contents == null) {
                continue;
            }
            // A saved number is kept only if it is between 1 and 99 and no earlier bag holds it.
            // For example, saved numbers 3 and 3 give the second bag 1, the smallest free number.
            int iNumber = i < oNumbers.Length && oNumbers[i] > 0 && oNumbers[i] <= 99
                    && !mOBagNumbers.ContainsValue(oNumbers[i])
                ? oNumbers[i] : fFreeNumber();
            mOOpenBags.Add(oContainer);
            // Restored bags start at scroll 0 and get no entry in OpenedAt.
            mOScroll[oContainer] = 0;
            mOBagNumbers[oContainer] = iNumber;
        }
    }

    // Opens or closes a bag. While a bag page is shown the request goes to the inventory model
    // instead. Opening loads the bag's contents if needed, gives it the smallest free number and
    // reopens the panes that were open inside it when it was closed.
    internal void Toggle(UWObject pOContainer) {
        if (UWModernBagPages.IsPageShown) {
            UWInventoryModel oInventory = mOBags.Inventory;
            if (oInventory != null && oInventory != null) {
                oInventory.TryOpenContainer(pOContainer);
            }
            return;
        }
        if (mOOpenBags.Contains(pOContainer)) {
            Close(pOContainer);
            return;
        }
        DataImport oData = mOBags.Data;
        UWLevelLoader oLevelLoader = UWScene.LevelLoader;
        if (pOContainer.Contents == null && oLevelLoader != null && oLevelLoader.CurrentLevel != null) {
            pOContainer.EnsureContentsLoaded(oLevelLoader.CurrentLevel.Masterlist);
        }
        // A bag whose contents still cannot be loaded, or opened when there is no data, is not
        // opened.
        if (pOContainer.Contents == null || oData == null) {
            return;
        }
        if (!mOBags.IsOpen) {
            mOBags.Open();
        }
        // The bag takes its number before fReopenInner runs, so the inner panes cannot claim that
        // number.
        mOOpenBags.Add(pOContainer);
        mOScroll[pOContainer] = 0;
        mOBagNumbers[pOContainer] = fFreeNumber();
        // Unscaled time keeps advancing while Time.timeScale is 0.
        mOOpenedAt[pOContainer] = UnityEngine.Time.unscaledTime;
        fReopenInner(pOContainer);
        if (UWModernUi.Session != null) {
            UWModernUi.Session.Inventory.ContainerOpened(pOContainer);
        }
    }

    /// <summary>
    /// Reopens the panes that were open inside the one just reopened, at their numbers where
    /// still free, provided they are still containers inside it.
    /// </summary>
    void fReopenInner(UWObject pOContainer) {
        if (!mOClosedWith.TryGetValue(pOContainer, out List<KeyValuePair<UWObject,int>> oInner)) {
            return;
        }
        // The list is removed before use, so inner panes that fail the checks below are dropped
        // rather than kept for a later reopen.
        mOClosedWith.Remove(pOContainer);
        UWLevelLoader oLevelLoader = UWScene.LevelLoader;
        foreach (KeyValuePair<UWObject,int> oEntry in oInner) {
            UWObject oBag = oEntry.Key;
            if (mOOpenBags.Contains(oBag)
                    || oBag.GetCategory() != UWObject.ObjectCategoryEnum.Container
                    || !fIsInside(oBag, pOContainer)) {
                continue;
            }
            if (oBag.Contents == null && oLevelLoader != null && oLevelLoader.CurrentLevel != null) {
                oBag.EnsureContentsLoaded(oLevelLoader.CurrentLevel.Masterlist);
            }
            if (oBag.Contents == null) {
                continue;
            }
            mOOpenBags.Add(oBag);
            mOScroll[oBag] = 0;
            // A recorded 0, or a number another pane already holds, is replaced by the smallest
            // free number.
            mOBagNumbers[oBag] = oEntry.Value > 0 && !mOBagNumbers.ContainsValue(oEntry.Value)
                ? oEntry.Value : fFreeNumber();
            mOOpenedAt[oBag] = UnityEngine.Time.unscaledTime;
        }
    }

    /// <summary>The smallest bag number, from 1 up, that no open pane holds.</summary>
    int fFreeNumber() {
        // For example, with 1, 2 and 4 in use this returns 3. Each ContainsValue call scans every
        // open bag.
        int iNumber = 1;
        while (mOBagNumbers.ContainsValue(iNumber)) {
            iNumber++;
        }
        return iNumber;
    }

    // Removes an open bag from the set together with its scroll position, number and opening time.
    void fForgetBag(int piAt) {
        // All four collections drop the bag together so they stay keyed by the same bags.
        // mOClosedWith is left as it is.
        UWObject oBag = mOOpenBags[piAt];
        mOOpenBags.RemoveAt(piAt);
        mOScroll.Remove(oBag);
        mOBagNumbers.Remove(oBag);
        mOOpenedAt.Remove(oBag);
    }

    // Closing a bag closes every pane opened inside it too.
    internal void Close(UWObject pOContainer) {
        // The panes opened inside this one are remembered with their numbers, so a reopen
        // restores them.
        List<KeyValuePair<UWObject,int>> oInner = new List<KeyValuePair<UWObject,int>>();
        // The inner panes are recorded before anything is removed, at any nesting depth.
        foreach (UWObject oBag in mOOpenBags) {
            if (oBag == pOContainer || !fIsInside(oBag, pOContainer)) {
                continue;
            }
            oInner.Add(new KeyValuePair<UWObject,int>(oBag,
                mOBagNumbers.TryGetValue(oBag, out int iNumber) ? iNumber : 0));
        }
        // An empty list is not stored, so reopening this bag later opens only the bag itself.
        if (oInner.Count > 0) {
            mOClosedWith[pOContainer] = oInner;
        } else {
            mOClosedWith.Remove(pOContainer);
        }

        // The loop runs backwards so RemoveAt does not shift entries that are still to be checked.
        for (int i = mOOpenBags.Count - 1; i >= 0; i--) {
            if (mOOpenBags[i] == pOContainer || fIsInside(mOOpenBags[i], pOContainer)) {
                fForgetBag(i);
            }
        }
    }

    /// <summary>
    /// Drops panes whose bag is no longer carried, or no longer a container.
    /// </summary>
    internal void Prune() {
        for (int i = mOOpenBags.Count - 1; i >= 0; i--) {
            UWObject oContainer = mOOpenBags[i];
            if (fIsCarried(oContainer) && oContainer.GetCategory() == UWObject.ObjectCategoryEnum.Container) {
                continue;
            }
            fForgetBag(i);
        }
    }

    bool fIsCarried(UWObject pOItem) {
        UWInventoryModel oInventory = mOBags.Inventory;
        return oInventory != null && oInventory.IsCarried(pOItem);
    }

    static bool fIsInside(UWObject pOItem, UWObject pOContainer) {
        return fContains(pOContainer, pOItem, 0);
    }

    static bool fContains(UWObject pOContainer, UWObject pOItem, int piDepth) {
        // The walk stops past depth 16, so contents that lead back to themselves cannot recurse
        // forever. Items nested deeper than that count as not inside.
        if (pOContainer == null || pOContainer.Contents == null || piDepth > 16) {
            return false;
        }
        foreach (UWObject oChild in pOContainer.Contents) {
            if (oChild == pOItem || fContains(oChild, pOItem, piDepth + 1)) {
                return true;
            }
        }
        return false;
    }
}
