/*
 * Turns clicks on the classic inventory panel into actions. SourceAt maps a pointer position to a
 * drag source; Use and Look act on the item behind it; and the two combat toggles handle the
 * main-hand slot. Use checks, in order, a trade selection, the rune bag, containers and an open
 * trade, and only then hands the item to the carried-item use path. TryResolveTargetSpell lets a
 * pending item-targeting spell take the carried item that was clicked.
 */
using UnityEngine;
using UWArmorItemMap = UWDataImport.UWData.UWArmorItemMap;
using UWConversationTrade = UWDataImport.UWData.UWConversationTrade;
using UWDragSource = UWDataImport.UWData.UWDragSource;
using UWInventoryView = UWDataImport.UWData.UWInventoryView;
using UWObject = UWDataImport.UWData.UWObject;
using UWPendingSpellState = UWDataImport.UWData.UWPendingSpellState;

// Use/Look/inspect action results for a panel click.
public sealed class UWClassicPanelClick
{
    readonly UWItemDrag mODrag;
    readonly UWInventory mOInventory;
    readonly UWGameUI mOGameUi;
    readonly Interaction mOInteraction;
    readonly UWClassicTradeDrag mOTrade;
    readonly UWItemUseHost.Services mOServices;
    public UWClassicPanelClick(UWItemDrag pODrag, UWInventory pOInventory, UWGameUI pOGameUi, Interaction pOInteraction, UWClassicTradeDrag pOTrade, UWItemUseHost.Services pOServices)
    {
        mODrag = pODrag;
        mOInventory = pOInventory;
        mOGameUi = pOGameUi;
        mOInteraction = pOInteraction;
        mOTrade = pOTrade;
        mOServices = pOServices;
    }

    public UWDragSource SourceAt(Vector2 pOMousePos, bool pbUseClick)
    {
        // Checks run in order and the first hit wins: the container open icon, scroll up and
        // scroll down (only for use clicks), a container slot, a backpack slot, then the armour
        // hit zones.
        if (pbUseClick && mOGameUi.Inventory.IsContainerOpenIconUnderMouse(pOMousePos))
            return UWDragSource.ContainerIcon;
        if (pbUseClick && mOGameUi.Inventory.IsContainerScrollUpUnderMouse(pOMousePos))
            return UWDragSource.ScrollArrow(UWInventoryView.ScrollDeltaOf(UWInventoryView.ControlEnum.ScrollUp));
        if (pbUseClick && mOGameUi.Inventory.IsContainerScrollDownUnderMouse(pOMousePos))
            return UWDragSource.ScrollArrow(UWInventoryView.ScrollDeltaOf(UWInventoryView.ControlEnum.ScrollDown));
        int liContainerSlot = mOGameUi.Inventory.GetContainerSlotUnderMouse(pOMousePos);
        // An empty container or backpack slot returns None at once instead of falling through to
        // the later checks.
        if (liContainerSlot >= 0)
            return mOGameUi.Inventory.GetContainerItem(liContainerSlot) != null ? UWDragSource.Container(liContainerSlot) : UWDragSource.None;
        int liBackpackSlot = mOGameUi.Inventory.GetBackpackSlotUnderMouse(pOMousePos);
        if (liBackpackSlot >= 0)
            return mOGameUi.Inventory.GetBackpackItem(liBackpackSlot) != null ? UWDragSource.Backpack(liBackpackSlot) : UWDragSource.None;
        UWArmorItemMap.BodySlot? lOHitSlot = mOGameUi.Inventory.GetArmorHitZoneUnderMouse(pOMousePos);
        // the right-hand slot toggles combat even when empty; every other slot
        // needs an item to open the panel
        bool lbRightHandToggle = lOHitSlot.HasValue && lOHitSlot.Value == mOInventory.MainHandSlot;
        if (!lOHitSlot.HasValue || (!lbRightHandToggle && mOInventory.GetEquipped(lOHitSlot.Value) == null))
            return UWDragSource.None;
        return UWDragSource.Equip(lOHitSlot.Value);
    }

    public bool TryResolveTargetSpell(UWControls pOControls)
    {
        if (!mOInteraction.IsItemTargetSpellPending) return false;
        // Either a left press or a free press of the Interact control counts as the click.
        if (!UWMouseButtons.LeftPressed && !UWMouseButtons.PressedFree(pOControls.Player.Interact)) return false;
        Vector2 lOMousePos = UWDragIcon.PointerPosition(mOGameUi);
        // Clicks inside the game area are left to the world; only clicks on the panel resolve the
        // spell here.
        if (mOGameUi.ClassicScreen.IsScreenPositionInGameArea(lOMousePos)) return false;
        UWObject lOClickedItem = UWClassicUseMode.CarriedItemAt(mOGameUi, mOInventory, lOMousePos);
        // This returns true only for the DoneKeepInventoryOpen outcome; every other outcome gives
        // false.
        return mOInteraction.ResolveTargetSpellInInventory(lOClickedItem, UWPendingSpellState.InventoryPolicy.PickItemOrCancel)
            == UWPendingSpellState.InventoryClickOutcome.DoneKeepInventoryOpen;
    }

    /// <summary>
    /// Checks run in order: trade item, rune bag, container, then trade open. Only then is the
    /// item used normally.
    /// </summary>
    public void Use(UWDragSource pOSource, UWObject pOPendingItem)
    {
        UWObject lOItem = pOPendingItem;
        // The trade is consulted only for PlayerTrade sources, and pOSource.Index selects the
        // player's trade item.
        UWConversationTrade lOTrade = pOSource.Kind == UWDragSource.KindEnum.PlayerTrade ? mOTrade.Trade : null;
        // trade sources pick/unpick for the conversation's trade
        if (lOTrade != null) { lOTrade.TogglePlayerSelected(pOSource.Index); return; }
        // the rune bag (#143) toggles the rune panel unless a trade is open
        if (lOItem != null && lOItem.ID == UWDataImport.UWData.UWObjectIds.RuneBag)
        {
            // While trading, the rune bag click does nothing.
            if (mOTrade.Trade == null) mOGameUi.Panel.ToggleRunePanel();
            return;
        }
        if (lOItem != null && lOItem.GetCategory() == UWObject.ObjectCategoryEnum.Container)
        {
            // After a container is opened, the drag state is updated through AfterContainerUse.
            mOInventory.TryOpenContainer(lOItem);
            mODrag.AfterContainerUse(lOItem);
            return;
        }
        // While a trade is open, other items are not used. The click can only toggle combat, which
        // ToggleCombatFromClick allows only on the main-hand slot.
        if (mOTrade.Trade != null) { ToggleCombatFromClick(pOSource); return; }
        UWCarriedItemUse.Use(mODrag, lOItem, UWCarriedItemUse.Context.ClassicPanel);
    }

    public void OpenMap()
    {
        if (mOGameUi == null) return;
        mOGameUi.Map.ShowMap(mOGameUi.Map.CurrentMapLevelIndex);
    }

    public void Look(UWObject pOItem)
    {
        if (mOInteraction == null)
            return;
            UWObject lOItem = pOItem;
            if (mOServices.Data == null || lOItem == null)
            return;
        // A readable item is shown as a book and gets no look messages.
        if (mOInteraction.TryReadBook(lOItem, true))
            return;
        // Exceptions while adding look messages are swallowed, so such an item produces no message
        // instead of throwing.
        try
        {
            mOInteraction.AddItemLookMessages(lOItem);
        }
        catch
        {
        }
    }

    public void ToggleCombatFromClick(UWDragSource pOSource)
    {
        // Combat is toggled only from the main-hand slot, and only when that hand is empty or
        // holds a weapon.
        if (mOInteraction == null) return;
        if (!pOSource.IsEquip(mOInventory.MainHandSlot)) return;
        UWObject lOHandItem = mOInventory.GetEquipped(pOSource.Slot);
        if (lOHandItem != null && lOHandItem.GetCategory() != UWObject.ObjectCategoryEnum.Weapon) return;
        mOInteraction.ToggleCombatMode();
    }

    public bool TryToggleCombatFromEmptyHand(UWDragSource pOSource)
    {
        // The slot rule is the same, but only an empty hand toggles. The method returns true only
        // when it toggled, so the caller can skip other handling.
        if (mOInteraction == null || !pOSource.IsEquip(mOInventory.MainHandSlot))
            return false;
        if (mOInventory.GetEquipped(pOSource.Slot) != null)
            return false;
        mOInteraction.ToggleCombatMode();
        return true;
    }
}
