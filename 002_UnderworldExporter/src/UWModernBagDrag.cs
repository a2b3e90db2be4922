#nullable disable
using UWDataImport.UWData;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The carried stack: the cursor payload, its origin, place/return/rejection
/// handling, armor equip, and the cursor-item icon.
/// </summary>
internal sealed class UWModernBagDrag {
    private readonly UWModernBags mOBags;
    private UWCursorOrigin       mOOrigin;
    // A combat-item use request: the item awaiting a world click (from the bag
    // Use command, or when its icon is dragged onto the world).
    private UWObject             mOUseItem;
    private bool                 mbUseFreedPointer;   // bags came open just to
    private bool                 mbUseOpenedBags;     // aim this use; close after
    /// <summary>
    /// -1 never equals Time.frameCount, which is never negative, so TookClickThisFrame is false
    /// until the first aimed click.
    /// </summary>
    private int                  miUseClickFrame = -1;
    private RawImage             mOCursorIcon;
    private Text                 mOCursorCount;

    public UWModernBagDrag(UWModernBags pOBags) {
        mOBags  = pOBags;
    }

    /// <summary>A combat item is awaiting its world-use click.</summary>
    internal bool IsUsing => mOUseItem != null;

    /// <summary>True while the armed use's own world click is in flight.</summary>
    internal bool TookClickThisFrame => miUseClickFrame == Time.frameCount;

    // ===================================================================
    // CURSOR-ITEM STATE
    // ===================================================================
    /// <summary>Returns the cursor item home (origin, first free slot, then bag).</summary>
    internal bool ReturnCursorItem() {
        UWInventoryModel lOInv = mOBags.Inventory;
        if (lOInv?.CursorItem == null) return true;     // nothing carried: nothing to return
        bool lbOK = lOInv.ReturnCursorItem(mOOrigin, UWInventoryModel.ReturnEnum.ReturnAnyway);
        // The origin is dropped even when the return fails.
        ForgetOrigin();
        return lbOK;
    }

    internal void ForgetOrigin() {
        mOOrigin = UWCursorOrigin.None;
    }

    /// <summary>The carried container rides in hand; snapshot its contents as the fallback origin.</summary>
    internal void TookFromStack(UWObject pOStack) {
        mOOrigin = UWCursorOrigin.Stack(pOStack);
    }

    // ===================================================================
    // TAKE / PLACE / RETURN / REJECTIONS
    // ===================================================================
    /// <summary>Begins dragging a page slot's item and remembers exactly where it came from.</summary>
    internal void Take(UWModernBagPages.Window pOWindow, int piSlot, UWInventoryModel pOInventory) {
        // Cleared first; each branch below sets the new origin.
        ForgetOrigin();
        if (pOWindow.Container == null) {
            pOInventory.BeginDragFromBackpack(piSlot);
            mOOrigin = UWCursorOrigin.Backpack(piSlot);
        } else {
            // piSlot is a window-relative slot; the drag API speaks absolute
            // Contents indices, so map through the window's first slot.
            int liIndex = UWInventoryModel.ContentIndexOfShown(pOWindow.Container.Contents, pOWindow.FirstIndex + piSlot);
            pOInventory.BeginDragFromContainerItem(pOWindow.Container, liIndex);
            mOOrigin = UWCursorOrigin.Container(pOWindow.Container, liIndex);
        }
        // The item has just left its slot, so the open windows are pruned against the changed
        // inventory.
        mOBags.OpenBags.Prune();
    }

    /// <summary>Begins dragging a worn item off the body boxes and remembers its origin.</summary>
    internal void TakeEquipped(UWArmorItemMap.BodySlot peSlot, UWInventoryModel pOInventory) {
        ForgetOrigin();
        pOInventory.BeginDragFromEquip(peSlot);
        mOOrigin = UWCursorOrigin.Equip(peSlot);
        mOBags.OpenBags.Prune();
    }

    /// <summary>Drops the carried item at what the pointer is over: a trade offer,
    /// a body box, any backpack slot, a container window, the action bar or the
    /// world — else the item stays carried.</summary>
    internal void Place(Vector2 pOPointer, UWInventoryModel pOInventory) {
        // Nothing is placed while help is under the pointer; the item stays carried.
        if (UWModernUi.IsHelpUnderPointer) return;
        bool      lbOK;
        UWModernBagPages lOPages  = mOBags.Pages;
        bool      lbOffered;
        if (mOBags.Trade.TryPlace(pOPointer, pOInventory, out lbOffered)) {
            // TryPlace true with nothing offered means the pointer was over the trade area but the
            // item stayed in hand; the origin is kept for a later return.
            if (lbOffered) { ForgetOrigin(); pOInventory.ApplyCarriedLight(); mOBags.OpenBags.Prune(); }
            return;
        }
        UWArmorItemMap.BodySlot leSlot;
        if (UWModernBagPages.PanelSlotAt(pOPointer, out leSlot)) {
            IUWModernInventory lOSession = UWModernUi.Session != null ? UWModernUi.Session.Inventory : null;
            // The torso box is tried as a consume target first; only if that is refused does the
            // item go to be worn there.
            if (leSlot == UWArmorItemMap.BodySlot.Torso && lOSession != null && lOSession.TryConsumePointerItem()) {
                // If part of the stack is left in hand, the origin is kept so the remainder can
                // still go home.
                if (pOInventory.CursorItem == null) ForgetOrigin(); // the ration is gone; nothing to return
                return;
            }
            lbOK = pOInventory.DropCursorItemInEquip(leSlot, true);
            if (!lbOK) ReportRejection(pOInventory);
        } else if (lOPages.FindSlot(pOPointer, out UWModernBagPages.Window lOWindow, out int liSlot)) {
            if (lOWindow.Container == null) {
                lbOK = UWInventoryView.DropOnBackpackSlot(pOInventory, liSlot) == UWInventoryView.PutOutcomeEnum.Done;
            } else {
                // Same window-relative to Contents mapping as in Take.
                lbOK = pOInventory.DropCursorItemInContainerAt(
                    lOWindow.Container,
                    UWInventoryModel.ContentIndexOfShown(lOWindow.Container.Contents, lOWindow.FirstIndex + liSlot));
            }
            if (!lbOK) ReportRejection(pOInventory);
        } else if (lOPages.FindWindow(pOPointer, out UWModernBagPages.Window lOFill)) {
            // Dropped on a container window but between its slots: put the item
            // at the end - first empty slot or the tail (a container takes any
            // number of items). A backpack window IS the backpack (`lOFill`).
            lbOK = lOFill.Container == null
                ? pOInventory.DropCursorItemInFirstFreeBackpackSlot()
                : pOInventory.DropCursorItemInContainerAt(lOFill.Container, lOFill.Container.Contents?.Count ?? 0);
            if (!lbOK) ReportRejection(pOInventory);
        } else if (UWModernActionBar.Instance != null && UWModernActionBar.Instance.TryGetSlotAt(pOPointer, out int liBarSlot)) {
            // The bind result is ignored; the carried item goes home either way.
            UWModernActionBar.Instance.TryBind(liBarSlot, pOInventory.CursorItem); // the bar keeps a reference; the item goes home
            ReturnCursorItem();
            return;
        } else if ((UWModernPanel.Instance != null && UWModernPanel.Instance.Contains(pOPointer))
                   || UWModernBagTrade.IsConversing
                   || (UWModernBagPages.IsPageShown && UWModernInventoryPage.Instance.Contains(pOPointer))
                   || (UWModernRunePanel.Instance != null && UWModernRunePanel.Instance.Contains(pOPointer))
                   || (UWModernMinimap.Instance != null && UWModernMinimap.Instance.Contains(pOPointer))) {
            // Over a surface that owns its own drop targets (the conversation
            // offer box does): don't also drop into the world behind it.
            lbOK = false;
        } else {
            // Drop into the game world:
            lbOK = UWModernUi.Session != null && UWModernUi.Session.Inventory.DropOrThrowPointerItem(pOPointer);
        }
        // On any refusal the item stays carried and the origin stays set so a later return still
        // knows where it came from.
        if (!lbOK) return;
        ForgetOrigin();
        pOInventory.ApplyCarriedLight();
        mOBags.OpenBags.Prune();
    }

    internal void ReportRejection(UWInventoryModel pOInventory) {
        if (UWModernUi.Session == null) return;
        string lsLine = UWItemMessages.ContainerRejection(pOInventory.LastContainerRejection, pOInventory.LastContainerRejectionContainer, mOBags.Data);
        if (lsLine != null) UWModernUi.Session.Messages.Say(lsLine);
    }

    // ===================================================================
    // EQUIP (armor onto the paper doll)
    // ===================================================================
    /// <summary>The body box an item fits: its mapped slot, a ring box, or the
    /// main hand for a hand weapon.</summary>
    internal static bool TryGetEquipSlot(UWObject pOItem, UWInventoryModel pOInventory, out UWArmorItemMap.BodySlot peSlot) {
        // Shield is only a placeholder for the out value; it means nothing when false is returned.
        peSlot = UWArmorItemMap.BodySlot.Shield;
        if (UWArmorItemMap.TryGet(pOItem.ID, out UWArmorItemMap.Entry lOEntry)) {
            peSlot = lOEntry.Slot;
            return true;
        }
        if (UWArmorItemMap.Fits(pOItem, UWArmorItemMap.BodySlot.Ring1)) {
            // The first free ring box; with both full, the first — the second
            // only when it alone is free.
            peSlot = pOInventory.GetEquipped(UWArmorItemMap.BodySlot.Ring1) == null
                  || pOInventory.GetEquipped(UWArmorItemMap.BodySlot.Ring2) != null
                   ? UWArmorItemMap.BodySlot.Ring1 : UWArmorItemMap.BodySlot.Ring2;
            return true;
        }
        if (UWObjectIds.IsHandWeapon(pOItem.ID)) {
            peSlot = pOInventory.MainHandSlot;
            return true;
        }
        return false;
    }

    /// <summary>Picks a slot's item up, equips it if the slot takes it; anything
    /// that won't be worn (or a swapped-out weapon) returns to the bag.</summary>
    internal void Equip(UWModernBagPages.Window pOWindow, int piSlot, UWArmorItemMap.BodySlot peSlot, UWInventoryModel pOInventory) {
        Take(pOWindow, piSlot, pOInventory);
        if (pOInventory.CursorItem == null) return;                 // the slot was empty
        if (!pOInventory.DropCursorItemInEquip(peSlot, false)) { ReturnCursorItem(); return; } // talisman, gold, reagents: back to the bag
        if (pOInventory.CursorItem != null) ReturnCursorItem();     // swapped-out weapon: back to the bag
        else ForgetOrigin();
        pOInventory.ApplyCarriedLight();
    }

    /// <summary>The surface-agnostic entry for "wear this": finds the item in the
    /// backpack, the body boxes or a container and equips it. Returns false on a
    /// refusal (cursor busy, item not found) without touching anything.</summary>
    internal bool EquipCarried(UWObject pOItem, UWArmorItemMap.BodySlot peSlot) {
        UWInventoryModel lOInv = mOBags.Inventory;
        // A busy cursor is refused so the carried item is not overwritten by the new pick-up.
        if (lOInv == null || pOItem == null || lOInv.CursorItem != null) return false;
        ForgetOrigin();
        // The three slot kinds, each with its own pick-up; the origin is the
        // fallback for the mover when the equip is refused.
        int liPack = System.Array.IndexOf(lOInv.Backpack, pOItem);
        if (liPack >= 0) {
            lOInv.BeginDragFromBackpack(liPack);
            mOOrigin = UWCursorOrigin.Backpack(liPack);
        } else if (fFindEquipped(lOInv, pOItem, out UWArmorItemMap.BodySlot leWorn)) {
            // Already worn in the asked slot: reports success with nothing picked up and no
            // origin.
            if (leWorn == peSlot) return true;                       // already worn: nothing to do
            lOInv.BeginDragFromEquip(leWorn);
            mOOrigin = UWCursorOrigin.Equip(leWorn);
        } else if (fFindHolder(lOInv, pOItem, out UWObject lOHolder)) {
            // IndexOf gives the first position of the item in the holder found by fFindHolder.
            int liIndex = lOHolder.Contents.IndexOf(pOItem);
            lOInv.BeginDragFromContainerItem(lOHolder, liIndex);
            mOOrigin = UWCursorOrigin.Container(lOHolder, liIndex);
        } else {
            return false;                                            // gone before we could touch it
        }
        mOBags.OpenBags.Prune();
        // A pick-up that left the hand empty counts as a refusal.
        if (lOInv.CursorItem == null) return false;
        // The same returns Equip makes: refused items go home; a swapped-out
        // weapon lands in the bag.
        if (!lOInv.DropCursorItemInEquip(peSlot, false) || lOInv.CursorItem != null) ReturnCursorItem(); // a swapped-out weapon lands in the bag
        else ForgetOrigin();
        lOInv.ApplyCarriedLight();
        return true;
    }

    private static bool fFindEquipped(UWInventoryModel pOInventory, UWObject pOItem, out UWArmorItemMap.BodySlot peSlot) {
        UWObject[] lOSlots = pOInventory.EquipSlots;
        for (int i = 0; i < lOSlots.Length; i++)
            if (ReferenceEquals(lOSlots[i], pOItem)) { peSlot = (UWArmorItemMap.BodySlot)i; return true; }
        // Torso is only a placeholder for the out value on a miss.
        peSlot = UWArmorItemMap.BodySlot.Torso;
        return false;
    }

    private static bool fFindHolder(UWInventoryModel pOInventory, UWObject pOItem, out UWObject pOHolder) {
        foreach (UWObject lOSlot in pOInventory.EnumerateAll())
            if (lOSlot.Contents != null && lOSlot.Contents.Contains(pOItem)) { pOHolder = lOSlot; return true; }
        pOHolder = null;
        return false;
    }

    // ===================================================================
    // USE (combat item aimed at a target)
    // ===================================================================
    /// <summary>Arm a combat item: the next click will use it. Opens the bags
    /// (and frees the pointer when coming from the world) if they were hidden
    /// when the use was asked for.</summary>
    internal void BeginUse(UWObject pOItem, bool pbFromWorld) {
        if (pOItem == null) return;
        mbUseOpenedBags     = false;
        mbUseFreedPointer   = false;
        // From the world the check is whether the bags are open; from the bags it is whether they
        // are active.
        if ((pbFromWorld && !mOBags.IsOpen) || (!pbFromWorld && !mOBags.IsActive)) {
            mOBags.Open();
            mbUseOpenedBags = true;
        }
        // The pointer is freed only for a world request, and only if it was locked, so CancelUse
        // relocks only what was unlocked here.
        if (pbFromWorld && !UWModernPointer.IsFree) {
            UWModernPointer.Free(false);
            mbUseFreedPointer = true;
        }
        mOUseItem = pOItem;
        UWModernUi.Session?.Inventory.SayUsePrompt(pOItem);
    }

    /// <summary>Drop a pending combat use: hide any bags we opened just for
    /// it, and recapture the pointer we freed — unless hold-to-look keeps it
    /// free, or a yes/no question is waiting for its answer.</summary>
    internal void CancelUse() {
        mOUseItem           = null;
        // Both decisions are read before the flags are reset below.
        bool lbReLock       = mbUseFreedPointer && !UWModernPointer.HoldToLook;
        // The bags may already have been closed by other means; only close them if this use opened
        // them and they are still open.
        bool lbCloseBags    = mbUseOpenedBags && mOBags.IsOpen;
        mbUseFreedPointer   = false;
        mbUseOpenedBags     = false;
        if (lbCloseBags) mOBags.Close();
        // With a yes/no question pending, the relock is deferred until it is answered rather than
        // done now.
        if (lbReLock && UWModernUi.Session != null && UWModernUi.Session.Messages.IsAskingYesNo) {
            // The question owns the pointer; lock it once it is answered.
            UWModernQuestion.LockWhenAnswered();
        } else if (lbReLock) {
            UWModernPointer.Lock();
        }
    }

    /// <summary>The aimed click: over an item on the paper doll or in the bags
    /// it's used on that item; away from the UI it becomes the world use.
    /// Anything else cancels the use.</summary>
    internal void ApplyUse(Vector2 pOPointer, UWInventoryModel pOInventory) {
        UWObject lOItem = mOUseItem;
        // Stamped before anything else, so TookClickThisFrame holds for the rest of this frame
        // whatever branch follows, including a cancel.
        miUseClickFrame = Time.frameCount;
        IUWModernInventory lOUiInventory = UWModernUi.Session != null ? UWModernUi.Session.Inventory : null;
        bool        lbCanUse    = lOUiInventory != null && lOUiInventory.CanUse;
        UWObject    lOTarget    = null;
        if (UWModernBagPages.PanelSlotAt(pOPointer, out UWArmorItemMap.BodySlot leSlot)) {
            lOTarget = pOInventory.GetEquipped(leSlot);
        } else if (mOBags.Pages.FindSlot(pOPointer, out UWModernBagPages.Window lOWindow, out int liSlot)) {
            lOTarget = mOBags.Pages.GetItem(lOWindow, liSlot);
        }
        // True whenever the pointer is over UI at all; a click there without
        // a target item does not reach the world.
        bool        lbOverUi    = UWModernUi.IsOverUi(pOPointer);
        mOUseItem = null;
        bool        lbKept      = false;
        if (lbCanUse && lOTarget != null) {
            // Over an item on the doll or in the bags: use the carried item on it.
            lbKept = lOUiInventory.UseOn(lOItem, lOTarget);
        } else if (lbCanUse && !lbOverUi) {
            // The world click.
            lOUiInventory.UseOnWorld(lOItem, pOPointer);
            pOInventory.ApplyCarriedLight();
        }
        // UseOn returning true keeps the item armed; any other outcome, including a click over UI
        // with no target, cancels.
        if (lbKept) mOUseItem = lOItem;     // still armed for the next target
        else CancelUse();
    }

    // ===================================================================
    // CURSOR ICON
    // ===================================================================
    internal void BuildPointerItem(RectTransform pORoot) {
        mOCursorIcon  = UWUiKit.CreateRawImage(pORoot, "Pointer item", false);
        UWIconPalette.ApplySmooth(mOCursorIcon);   // bags live at native res too
        mOCursorCount = UWUiKit.CreateText(pORoot, "Pointer count", TextAnchor.LowerRight, UWModernPalette.HudText, UWModernUi.TextUi);
    }

    /// <summary>Called at the end of the layout so the icon (and its count) always draws on top.</summary>
    internal void KeepPointerItemOnTop() {
        // The count is moved last, after the icon, so it draws over the icon.
        mOCursorIcon.transform.SetAsLastSibling();
        mOCursorCount.transform.SetAsLastSibling();
    }

    /// <summary>Draws the carried (or armed) item's icon at the pointer, with
    /// its stack count; hides it while the bags are inactive.</summary>
    internal void LayoutPointerItem(UWInventoryModel pOInventory) {
        // A carried item wins over an armed use item; with the bags inactive neither is drawn.
        UWObject        lOItem      = mOBags.IsActive ? (pOInventory.CursorItem ?? mOUseItem) : null;
        UWTexture       lOIcon      = lOItem != null ? (lOItem.Icon ?? lOItem.Texture) : null;
        if (lOIcon == null || !UWPointer.HasMouse) {
            mOCursorIcon.enabled = false; mOCursorCount.enabled = false;
            UWModernUi.Session.World.ShowPointerForBags(true);     // iron arrow off the bags
            return;
        }
        Texture2D lOTexture     = UWIconCache.Texture(lOIcon, UWModernUi.Filter);
        Vector2   lOPointer     = UWPointer.Position;
        float     lfIconScale   = mOBags.View.Scale;
        mOCursorIcon.texture  = lOTexture;
        mOCursorIcon.enabled  = true;
        UWModernUi.Session.World.ShowPointerForBags(false);         // the carried icon replaces the pointer
        // The width is drawn at 0.8333333 of the texture width and the height at full size, both
        // centred on the pointer. A 30x20 texture at scale 2 gives a 50x40 rect at pointer minus
        // (25, 20).
        UWUiKit.SetRect(mOCursorIcon.rectTransform,
                        lOPointer.x - lOTexture.width * 0.8333333f * lfIconScale * 0.5f,
                        lOPointer.y - lOTexture.height * lfIconScale * 0.5f,
                        lOTexture.width * 0.8333333f * lfIconScale,
                        lOTexture.height * lfIconScale);
        // Dragged stacks wear their count on the cursor too (a carried
        // stack shows its carried amount, a remainder at one).
        int liShown  = UWStackRules.CountAtLeastOne(lOItem);
        bool lbStack = liShown > 1;
        mOCursorCount.enabled = lbStack;
        if (lbStack) {
            mOCursorCount.text     = liShown.ToString();
            // The font grows with the icon but never goes below 9: scale 3 gives 12, and scale 2
            // gives 8, raised to 9.
            mOCursorCount.fontSize = Mathf.Max(9, Mathf.RoundToInt(4f * lfIconScale));
            // The count box starts at the icon's left edge, 2*scale lower, and is 2*scale wider
            // than the icon and 6*scale tall.
            UWUiKit.SetRect(mOCursorCount.rectTransform,
                            lOPointer.x - lOTexture.width * 0.8333333f * lfIconScale * 0.5f,
                            lOPointer.y - lOTexture.height * lfIconScale * 0.5f - 2f * lfIconScale,
                            (lOTexture.width * 0.8333333f + 2f) * lfIconScale, 6f * lfIconScale);
        }
    }
}
