using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The bags' side of a barter while a conversation is open: presses, looks and drops on the trade
/// slots the modern conversation window draws. The first game's trade is worked here; the second
/// game's conversation screen works its own slots, so over them the bags only stand aside.
/// </summary>
public sealed class UWModernBagTrade
{
    /// <summary>A conversation is open; the bags then neither use items nor drop into the world.</summary>
    public static bool IsConversing
    {
        get { return UWModernUi.IsConversationOpen; }
    }

    /// <summary>A press on a trade slot: the player's goods come back to the hand, a bought good
    /// of the partner's is taken, any other of his is chosen or let go. True when over a slot.</summary>
    public bool Pressed(Vector2 pOPointer)
    {
        if (!fSlotAt(pOPointer, out bool lbNpc, out int liSlot))
        {
            return false;
        }
        UWConversationTrade lOTrade = fTrade(out UWConversationSession _);
        UWInventoryModel lOInventory = UWModernUi.Inventory;
        if (lOTrade == null || lOInventory == null || lOInventory.CursorItem != null)
        {
            return true;
        }
        if (!lbNpc)
        {
            UWObject lOOwn = lOTrade.TakeFromPlayerSlot(liSlot);
            if (lOOwn != null) lOInventory.PickUpToCursor(lOOwn);
            return true;
        }
        if (lOTrade.NpcGoodsBought && lOTrade.NpcBought[liSlot] && lOTrade.NpcItems[liSlot] != null)
        {
            UWObject lOBought = lOTrade.TakeFromNpcSlot(liSlot);
            if (lOBought != null) lOInventory.PickUpToCursor(lOBought);
            return true;
        }
        lOTrade.ToggleNpcSelected(liSlot);
        return true;
    }

    /// <summary>A look at a trade slot's good, told in the conversation. True when over a slot.</summary>
    public bool Look(Vector2 pOPointer)
    {
        if (!fSlotAt(pOPointer, out bool lbNpc, out int liSlot))
        {
            return false;
        }
        UWConversationTrade lOTrade = fTrade(out UWConversationSession lOSession);
        if (lOTrade == null)
        {
            return true;
        }
        UWObject lOItem = lbNpc ? lOTrade.NpcItems[liSlot] : lOTrade.PlayerItems[liSlot];
        if (lOItem == null)
        {
            return true;
        }
        if (lbNpc)
        {
            lOSession.LookAtPartnerTradeItem(lOItem);
        }
        else
        {
            lOSession.LookAtOwnTradeItem(lOItem);
        }
        return true;
    }

    /// <summary>
    /// The hand's good let go over the trade: onto one of the player's slots it is offered, and what
    /// the slot held comes to the hand; over the partner's it stays in the hand. True when over the
    /// trade at all.
    /// </summary>
    public bool TryPlace(Vector2 pOPointer, UWInventoryModel pOInventory, out bool pbOffered)
    {
        pbOffered = false;
        if (!fSlotAt(pOPointer, out bool lbNpc, out int liSlot))
        {
            return false;
        }
        UWConversationTrade lOTrade = fTrade(out UWConversationSession _);
        if (lOTrade == null || lbNpc || pOInventory == null || pOInventory.CursorItem == null)
        {
            return true;
        }
        UWObject lOOffered = pOInventory.TakeCursorItem();
        UWObject lOBack = lOTrade.DropOnPlayerSlot(liSlot, lOOffered);
        if (lOBack != null)
        {
            pOInventory.PickUpToCursor(lOBack);
        }
        pbOffered = lOBack != lOOffered;
        return true;
    }

    // The first game's trade under way; the second game's screen keeps its own.
    private static UWConversationTrade fTrade(out UWConversationSession pOSession)
    {
        UWConversationController lOController = UWScene.ConversationController;
        pOSession = lOController != null && lOController.IsOpen ? lOController.Session : null;
        return pOSession != null ? pOSession.Trade : null;
    }

    private static bool fSlotAt(Vector2 pOPointer, out bool pbNpc, out int piSlot)
    {
        pbNpc = false;
        piSlot = -1;
        return IsConversing && UWModernConversation.Instance != null
            && UWModernConversation.Instance.TryGetTradeSlotAt(pOPointer, out pbNpc, out piSlot);
    }
}
