/*
 * Translates pointer presses, releases and look/use requests over the modern bag windows and
 * equipment panel slots into inventory actions. A left press takes the item under the pointer onto
 * the cursor and records where the press began in shared fields. LeftReleased reads those fields
 * and drops the item only if the pointer left the starting slot and moved at least
 * ClickMoveThreshold; otherwise the item stays on the cursor. Left and right presses test their
 * targets in a fixed priority order, and the first target that handles the press ends it. Right
 * presses close windows, open containers directly, or open an item menu.
 */
using System;
using UWDataImport.Presentation;
using UWDataImport.UWData;
using UnityEngine;

internal sealed class UWModernBagClicks
{
    private readonly UWModernBags mOBags;

    /// <summary>
    /// Sets the distance below which a release counts as a click rather than a drag, so the taken
    /// item stays on the cursor.
    /// </summary>
    internal const float ClickMoveThreshold = 6f;

    /// <summary>
    /// True while a press has taken an item that the matching release may drop. EndPress and
    /// LeftReleased clear it.
    /// </summary>
    private bool mbPressDrag;
    private Vector2 mOPressStart;
    /// <summary>
    /// Records the press origin: window and slot for bag presses, or mbPressEquip plus mePressEquip
    /// for equipment-slot presses. LeftReleased compares the release against whichever one applies.
    /// </summary>
    private UWModernBagPages.Window mOPressWindow;
    private int miPressSlot = -1;
    private bool mbPressEquip;
    private UWArmorItemMap.BodySlot mePressEquip;

    public UWModernBagClicks(UWModernBags pOBags)
    {
        mOBags = pOBags;
    }

    internal void EndPress()
    {
        mbPressDrag = false;
    }

    internal void BeginPress(bool pbDrag, Vector2 pOStart, UWModernBagPages.Window pOWindow, int piSlot)
    {
        mbPressDrag = pbDrag;
        mOPressStart = pOStart;
        mOPressWindow = pOWindow;
        miPressSlot = piSlot;
        mbPressEquip = false;
    }

    /// <summary>
    /// Starts a drag with no window and slot -1, after opening the bags if needed and clearing the
    /// drag origin.
    /// </summary>
    internal void BeginWorldDrag(Vector2 pOStart)
    {
        if (!mOBags.IsOpen)
        {
            mOBags.Open();
        }
        mOBags.Drag.ForgetOrigin();
        BeginPress(true, pOStart, null, -1);
    }

    /// <summary>
    /// Tests targets in this order: page controls, dropping a held cursor item, a pending drag use,
    /// close badges, trade, and a pending item spell. Pickup from a panel slot or bag slot comes
    /// last, and each earlier match ends the press.
    /// </summary>
    internal void LeftPressed(Vector2 pOPointer, UWInventoryModel pOInventory)
    {
        UWModernBagPages pages = mOBags.Pages;

        if (pages.PageControls(pOPointer, pOInventory))
        {
            return;
        }

        if (pOInventory.CursorItem != null)
        {
            mOBags.Drag.Place(pOPointer, pOInventory);
            return;
        }

        if (mOBags.Drag.IsUsing)
        {
            mOBags.Drag.ApplyUse(pOPointer, pOInventory);
            return;
        }

        UWModernBagPages.Window closer;
        if (pages.FindCloseBadge(pOPointer, out closer))
        {
            mOBags.OpenBags.Close(closer.Container);
            return;
        }

        if (mOBags.Trade.Pressed(pOPointer))
        {
            return;
        }

        IUWModernInventory pendingSession =
            UWModernUi.Session != null ? UWModernUi.Session.Inventory : null;
        // The spell target is the equipped item or bag item under the pointer, and may be null.
        // Only a Consumed outcome ends the press; any other outcome falls through to normal
        // handling.
        if (pendingSession != null && pendingSession.IsItemSpellPending)
        {
            UWObject target = null;
            UWArmorItemMap.BodySlot equippedSlot;
            if (UWModernBagPages.PanelSlotAt(pOPointer, out equippedSlot))
            {
                target = pOInventory.GetEquipped(equippedSlot);
            }
            else
            {
                UWModernBagPages.Window pendingWindow;
                int pendingSlot;
                if (pages.FindSlot(pOPointer, out pendingWindow, out pendingSlot))
                {
                    target = pages.GetItem(pendingWindow, pendingSlot);
                }
            }
            if (pendingSession.CastPendingSpellOn(target)
                    == UWPendingSpellState.InventoryClickOutcome.Consumed)
            {
                return;
            }
        }

        // Nothing is picked up while PanelsHeld is set.
        if (UWModernPointer.PanelsHeld)
        {
            return;
        }

        UWArmorItemMap.BodySlot pressedSlot;
        if (UWModernBagPages.PanelSlotAt(pOPointer, out pressedSlot))
        {
            UWObject equipped = pOInventory.GetEquipped(pressedSlot);
            if (equipped == null)
            {
                return;
            }
            // A split that starts takes the place of a pickup. The zero-size rectangle at the
            // pointer stands in for a slot rectangle, because equipment slots have none here.
            if (mOBags.Split.TryBegin(
                    equipped, null, -1, pressedSlot, new Rect(pOPointer, Vector2.zero), false))
            {
                return;
            }
            mOBags.Drag.TakeEquipped(pressedSlot, pOInventory);
            // The drag flag is set only if taking actually put the item on the cursor.
            mbPressDrag = pOInventory.CursorItem != null;
            mOPressStart = pOPointer;
            mOPressWindow = null;
            miPressSlot = -1;
            mbPressEquip = true;
            mePressEquip = pressedSlot;
            return;
        }

        UWModernBagPages.Window pressedWindow;
        int pressedIndex;
        if (!pages.FindSlot(pOPointer, out pressedWindow, out pressedIndex))
        {
            return;
        }
        UWObject item = pages.GetItem(pressedWindow, pressedIndex);
        if (item == null)
        {
            return;
        }
        if (mOBags.Split.TryBegin(
                item, pressedWindow, pressedIndex, default(UWArmorItemMap.BodySlot), pages.SlotRect(pressedWindow, pressedIndex), false))
        {
            return;
        }

        mOBags.Drag.Take(pressedWindow, pressedIndex, pOInventory);
        BeginPress(pOInventory.CursorItem != null, pOPointer, pressedWindow, pressedIndex);
    }

    /// <summary>
    /// Drops the held item only after a drag press whose release lands away from the starting spot.
    /// For example, a press at (100,100) and a release at (104,103) are 5 apart, less than 6, so
    /// the item stays on the cursor.
    /// </summary>
    internal void LeftReleased(Vector2 pOPointer, UWInventoryModel pOInventory)
    {
        if (!mbPressDrag)
        {
            return;
        }
        mbPressDrag = false;

        if (pOInventory.CursorItem == null)
        {
            return;
        }

        UWArmorItemMap.BodySlot releasedSlot;
        // Equipment presses compare the body slot under the release. Bag presses compare both
        // window and slot index.
        bool bSameSpot = mbPressEquip
            ? (UWModernBagPages.PanelSlotAt(pOPointer, out releasedSlot) && releasedSlot == mePressEquip)
            : mOBags.Pages.FindSlot(pOPointer, out var releasedWindow, out var releasedIndex)
                && releasedWindow == mOPressWindow
                && releasedIndex == miPressSlot;

        if (bSameSpot || Vector2.Distance(pOPointer, mOPressStart) < ClickMoveThreshold)
        {
            return;
        }

        mOBags.Drag.Place(pOPointer, pOInventory);
    }

    /// <summary>
    /// Does nothing without a session or while panels are held. Otherwise it tries trade look, then
    /// closing, then an equipped item, then a bag item. An item that is not opened at once as a
    /// container gets the context menu.
    /// </summary>
    internal void RightPressed(Vector2 pOPointer, UWInventoryModel pOInventory)
    {
        if (UWModernUi.Session == null || UWModernPointer.PanelsHeld)
        {
            return;
        }

        if (mOBags.Trade.Look(pOPointer))
        {
            return;
        }

        if (fRightCloses(pOPointer, pOInventory))
        {
            return;
        }

        UWArmorItemMap.BodySlot rightSlot;
        if (UWModernBagPages.PanelSlotAt(pOPointer, out rightSlot))
        {
            UWObject rightEquipped = pOInventory.GetEquipped(rightSlot);
            if (rightEquipped != null && !fOpenContainerAtOnce(rightEquipped))
            {
                mOBags.Menu.Open(rightEquipped, null, -1, rightSlot, pOPointer);
            }
            return;
        }

        UWModernBagPages.Window window;
        int index;
        if (!mOBags.Pages.FindSlot(pOPointer, out window, out index))
        {
            return;
        }
        UWObject item = mOBags.Pages.GetItem(window, index);
        if (item != null && !fOpenContainerAtOnce(item))
        {
            mOBags.Menu.Open(item, window, index, default(UWArmorItemMap.BodySlot), pOPointer);
        }
    }

    /// <summary>
    /// Closes a bag window through its close badge. If the pointer instead falls on the
    /// right-shoulder control of the shown inventory page while a container is open there, that
    /// container is closed.
    /// </summary>
    private bool fRightCloses(Vector2 pOPointer, UWInventoryModel pOInventory)
    {
        UWModernBagPages.Window closing;
        if (mOBags.Pages.FindCloseBadge(pOPointer, out closing))
        {
            mOBags.OpenBags.Close(closing.Container);
            return true;
        }

        UWModernInventoryPage page = UWModernInventoryPage.Instance;
        UWInventoryModel model = pOInventory;
        if (!UWModernBagPages.IsPageShown || model == null || model.OpenContainer == null
                || !page.IsContainerIconShown
                || UWInventoryView.ControlOf(page.SpotAt(pOPointer))
                    != UWInventoryView.ControlEnum.RightShoulder)
        {
            return false;
        }
        model.CloseContainer();
        return true;
    }

    /// <summary>
    /// Returns true when the item was opened directly, which tells callers to skip the menu.
    /// Holding Shift, or a non-container item, returns false; the rune bag opens the rune view, and
    /// other containers toggle their window.
    /// </summary>
    private bool fOpenContainerAtOnce(UWObject pOItem)
    {
        if (UWControls.IsShiftHeld || pOItem.GetCategory() != UWObject.ObjectCategoryEnum.Container)
        {
            return false;
        }
        if (pOItem.ID == UWObjectIds.RuneBag)
        {
            UWModernBags.OpenRunes(pOItem);
        }
        else
        {
            mOBags.OpenBags.Toggle(pOItem);
        }
        return true;
    }

    internal bool IsOverBackpack(Vector2 pOPointer)
    {
        UWModernBagPages.Window window;
        return mOBags.Pages.FindWindow(pOPointer, out window) && window.Container == null;
    }

    /// <summary>
    /// Returns true when the pointer is not over the backpack window, or after a container on the
    /// backpack was handled. Returns false when it is over the backpack but not on a container
    /// item. A non-rune container that is not already open gets opened.
    /// </summary>
    internal bool ClickShutBackpack(Vector2 pOPointer)
    {
        UWModernBagPages pages = mOBags.Pages;
        UWModernBagPages.Window window;
        if (!pages.FindWindow(pOPointer, out window) || window.Container != null)
        {
            return true;
        }
        mOBags.Open();
        UWModernBagPages.Window slotWindow;
        int index;
        if (!pages.FindSlot(pOPointer, out slotWindow, out index) || slotWindow != window)
        {
            return false;
        }
        UWObject item = pages.GetItem(window, index);
        if (item == null || item.GetCategory() != UWObject.ObjectCategoryEnum.Container)
        {
            return false;
        }
        if (item.ID != UWObjectIds.RuneBag && !mOBags.OpenBags.Bags.Contains(item))
        {
            mOBags.OpenBags.Toggle(item);
        }
        return true;
    }

    /// <summary>
    /// Looks at the equipped item under the pointer if there is an inventory and a panel slot;
    /// otherwise it looks at the bag item. Returns false only when nothing is found.
    /// </summary>
    internal bool TryLookAt(Vector2 pOPointer)
    {
        UWInventoryModel inventory = mOBags.Inventory;
        UWObject target = null;

        UWArmorItemMap.BodySlot slot;
        if (inventory != null && UWModernBagPages.PanelSlotAt(pOPointer, out slot))
        {
            target = inventory.GetEquipped(slot);
        }
        else
        {
            UWModernBagPages.Window window;
            int index;
            if (mOBags.Pages.FindSlot(pOPointer, out window, out index))
            {
                target = mOBags.Pages.GetItem(window, index);
            }
        }

        if (target == null)
        {
            return false;
        }

        Look(target);
        return true;
    }

    /// <summary>
    /// Returns false only without an inventory, while an item is on the cursor, during a drag use,
    /// or when the pointer is over no slot. An empty slot still returns true.
    /// </summary>
    internal bool TryUseAt(Vector2 pOPointer)
    {
        UWInventoryModel inventory = mOBags.Inventory;
        if (inventory == null || inventory.CursorItem != null || mOBags.Drag.IsUsing)
        {
            return false;
        }

        UWObject target;
        UWModernBagPages.Window window = null;
        int index = -1;
        bool bEquippedTarget = false;
        UWArmorItemMap.BodySlot slot;
        if (UWModernBagPages.PanelSlotAt(pOPointer, out slot))
        {
            target = inventory.GetEquipped(slot);
            bEquippedTarget = true;
        }
        else if (mOBags.Pages.FindSlot(pOPointer, out window, out index))
        {
            target = mOBags.Pages.GetItem(window, index);
        }
        else
        {
            return false;
        }

        if (target == null)
        {
            return true;
        }

        if (target.GetCategory() == UWObject.ObjectCategoryEnum.Container)
        {
            if (target.ID != UWObjectIds.RuneBag)
            {
                mOBags.OpenBags.Toggle(target);
            }
            else if (!UWModernBagTrade.IsConversing)
            {
                UWModernBags.OpenRunes(target);
            }
            return true;
        }

        // During a conversation, non-container items are neither equipped nor used.
        if (UWModernBagTrade.IsConversing)
        {
            return true;
        }

        UWArmorItemMap.BodySlot equipTo;
        if (UWModernBagDrag.TryGetEquipSlot(target, inventory, out equipTo))
        {
            // An item already worn in a panel slot is left where it is.
            if (!bEquippedTarget)
            {
                mOBags.Drag.Equip(window, index, equipTo, inventory);
            }
            return true;
        }

        if (UWModernUi.Session != null)
        {
            UWModernUi.Session.Inventory.Use(target, UWCarriedItemUse.Context.ModernBags);
        }
        return true;
    }

    /// <summary>
    /// Does nothing while conversation text is waiting. Reading is tried first, then the look
    /// description. Any exception from SayLook is caught and ignored.
    /// </summary>
    internal void Look(UWObject pOItem)
    {
        IUWModernInventory inventory = UWModernUi.Session != null ? UWModernUi.Session.Inventory : null;
        if (inventory == null)
        {
            return;
        }
        UWConversationController reading = UWConversationController.IsAnyOpen
            ? UWScene.ConversationController : null;
        if ((reading != null && reading.IsTextWaiting) || UWConversationScreenUw2.IsTextWaiting)
        {
            return;
        }
        if (inventory.TryRead(pOItem, true))
        {
            return;
        }
        try
        {
            inventory.SayLook(pOItem);
        }
        catch
        {
        }
    }
}
