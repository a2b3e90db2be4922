namespace UWDataImport.UWData;

/// <summary>
/// Where a drag grabbed its stack, so that belts, containers and the grid drag with the same code.
/// </summary>
public readonly struct UWDragSource
{
    /// <summary>One per draggable surface.</summary>
    public enum KindEnum
    {
        /// <summary>
        /// Order matters: HoldsThing treats every kind from Backpack through World as carrying a
        /// stack, so ContainerIcon, ScrollArrow and TradeClick must stay after World.
        /// </summary>
        None,
        Backpack,
        Container,
        Equip,
        PlayerTrade,
        NpcTrade,
        World,
        ContainerIcon,
        ScrollArrow,
        TradeClick
    }

    public readonly KindEnum Kind;
    /// <summary>
    /// Index is -1 where no slot applies; for ScrollArrow it carries the scroll delta instead of a
    /// slot.
    /// </summary>
    public readonly int Index;
    /// <summary>
    /// Slot is read only when Kind is Equip, so the Helmet held by other kinds never matches an
    /// equip check.
    /// </summary>
    public readonly UWArmorItemMap.BodySlot Slot;
    public readonly object Entity;
    public readonly System.Action Click;

    private UWDragSource(KindEnum peKind, int piIndex, UWArmorItemMap.BodySlot peSlot,
        object pOEntity, System.Action pAClick)
    {
        Kind = peKind;
        Index = piIndex;
        Slot = peSlot;
        Entity = pOEntity;
        Click = pAClick;
    }

    /// <summary>The click-only source.</summary>
    public static UWDragSource None
    {
        get { return new UWDragSource(KindEnum.None, -1, UWArmorItemMap.BodySlot.Helmet, null, null); }
    }

    /// <summary>A backpack grid cell.</summary>
    public static UWDragSource Backpack(int piSlot)
    {
        return new UWDragSource(KindEnum.Backpack, piSlot, UWArmorItemMap.BodySlot.Helmet, null, null);
    }

    /// <summary>A container grid cell.</summary>
    public static UWDragSource Container(int piSlot)
    {
        return new UWDragSource(KindEnum.Container, piSlot, UWArmorItemMap.BodySlot.Helmet, null, null);
    }

    /// <summary>A belt/equip slot.</summary>
    public static UWDragSource Equip(UWArmorItemMap.BodySlot peSlot)
    {
        return new UWDragSource(KindEnum.Equip, -1, peSlot, null, null);
    }

    /// <summary>A trade slot the player owns.</summary>
    public static UWDragSource PlayerTrade(int piSlot)
    {
        return new UWDragSource(KindEnum.PlayerTrade, piSlot, UWArmorItemMap.BodySlot.Helmet, null, null);
    }

    /// <summary>A trade slot the NPC owns.</summary>
    public static UWDragSource NpcTrade(int piSlot)
    {
        return new UWDragSource(KindEnum.NpcTrade, piSlot, UWArmorItemMap.BodySlot.Helmet, null, null);
    }

    /// <summary>A world pickup.</summary>
    public static UWDragSource World(object pOEntity)
    {
        return new UWDragSource(KindEnum.World, -1, UWArmorItemMap.BodySlot.Helmet, pOEntity, null);
    }

    /// <summary>The container portrait, which holds nothing.</summary>
    public static UWDragSource ContainerIcon
    {
        get { return new UWDragSource(KindEnum.ContainerIcon, -1, UWArmorItemMap.BodySlot.Helmet, null, null); }
    }

    /// <summary>A scroll arrow that only clicks.</summary>
    public static UWDragSource ScrollArrow(int piDelta)
    {
        return new UWDragSource(KindEnum.ScrollArrow, piDelta, UWArmorItemMap.BodySlot.Helmet, null, null);
    }

    /// <summary>A barter-panel flip image.</summary>
    public static UWDragSource TradeClick(System.Action pAClick)
    {
        return new UWDragSource(KindEnum.TradeClick, -1, UWArmorItemMap.BodySlot.Helmet, null, pAClick);
    }

    /// <summary>True when the kind can carry a stack.</summary>
    public bool HoldsThing
    {
        // World counts here, although Peek, TakeWhole and Consume have no World branch.
        get { return Kind >= KindEnum.Backpack && Kind <= KindEnum.World; }
    }

    /// <summary>True for the barter sources whose slot accounting differs.</summary>
    public bool IsTrade
    {
        get { return Kind == KindEnum.PlayerTrade || Kind == KindEnum.NpcTrade; }
    }

    /// <summary>True when this is a given equip slot - mutual-exclusion check.</summary>
    public bool IsEquip(UWArmorItemMap.BodySlot peSlot)
    {
        return Kind == KindEnum.Equip && Slot == peSlot;
    }

    /// <summary>The stack under this source without removing it, resolved through the barter so
    /// the caller can capture its amount before debiting anything.</summary>
    public UWObject Peek(UWInventoryModel pOModel, UWConversationTrade pOTrade)
    {
        switch (Kind)
        {
            case KindEnum.PlayerTrade:
                // Trade kinds return null when no trade is given. Index goes straight to the
                // indexer with no bounds check.
                return pOTrade == null ? null : pOTrade.PlayerItems[Index];
            case KindEnum.NpcTrade:
                return pOTrade == null ? null : pOTrade.NpcItems[Index];
            case KindEnum.Container:
                // The model is dereferenced for the container, backpack and equip kinds, so it
                // must be non-null for them.
                return pOModel.GetContainerItem(Index);
            case KindEnum.Backpack:
                return pOModel.Backpack[Index];
            case KindEnum.Equip:
                return pOModel.GetEquipped(Slot);
            default:
                return null;
        }
    }

    /// <summary>
    /// Partial-take for the stack dialog: takes only up to the requested amount, leaving the
    /// stack behind. False means the source refused.
    /// </summary>
    public bool TakePart(UWInventoryModel pOModel, UWConversationTrade pOTrade, int piCount)
    {
        UWObject aOItem = Peek(pOModel, pOTrade);
        if (!pOModel.TakeFromStack(aOItem, piCount)) return false;
        // Trade slots hear of the partial take only after the model accepted it; NPC and player
        // slots use different notifications.
        if (Kind == KindEnum.NpcTrade && pOTrade != null) pOTrade.NpcSlotChanged(Index);
        else if (Kind == KindEnum.PlayerTrade && pOTrade != null) pOTrade.PlayerSlotPartTaken(Index);
        return true;
    }

    /// <summary>Lifts the whole stack onto the cursor by routing to the matching surface.</summary>
    public void TakeWhole(UWInventoryModel pOModel, UWConversationTrade pOTrade)
    {
        // Kinds without a case, including World, lift nothing.
        switch (Kind)
        {
            case KindEnum.PlayerTrade:
                if (pOTrade != null) pOModel.BeginDragFromExternal(pOTrade.TakeFromPlayerSlot(Index));
                break;
            case KindEnum.NpcTrade:
                if (pOTrade != null) pOModel.BeginDragFromExternal(pOTrade.TakeFromNpcSlot(Index));
                break;
            case KindEnum.Container:
                pOModel.BeginDragFromContainer(Index);
                break;
            case KindEnum.Backpack:
                pOModel.BeginDragFromBackpack(Index);
                break;
            case KindEnum.Equip:
                pOModel.BeginDragFromEquip(Slot);
                break;
        }
    }

    /// <summary>Projects this source onto a return destination. Only backpack and equip sources
    /// map to one; every other kind maps to none.</summary>
    public UWCursorOrigin Origin
    {
        get
        {
            if (Kind == KindEnum.Backpack) return UWCursorOrigin.Backpack(Index);
            if (Kind == KindEnum.Equip) return UWCursorOrigin.Equip(Slot);
            return UWCursorOrigin.None;
        }
    }

    /// <summary>Returns the cursor to wherever this source held it.</summary>
    public void Return(UWInventoryModel pOModel, UWConversationTrade pOTrade)
    {
        // The player's trade slot is refilled only while it is empty; otherwise the cursor item
        // stays and falls through to the generic return below.
        if (Kind == KindEnum.PlayerTrade && pOTrade != null && pOModel.CursorItem != null
            && pOTrade.PlayerItems[Index] == null)
        {
            pOTrade.PutInPlayerSlot(Index, pOModel.TakeCursorItem());
        }
        // A stack taken from the NPC goes back to the NPC's barter slot.
        if (Kind == KindEnum.NpcTrade && pOTrade != null && pOModel.CursorItem != null)
        {
            pOTrade.ReturnToNpcSlot(Index, pOModel.TakeCursorItem());
        }
        // This runs for every kind, also after a trade branch took the cursor item. Trade kinds
        // pass Origin None here.
        pOModel.ReturnCursorItem(Origin, UWInventoryModel.ReturnEnum.AsTaken);
    }

    /// <summary>Consumes one from a surface's own storage: a quantity stack decrements in place,
    /// anything else empties its source.</summary>
    public void Consume(UWInventoryModel pOModel, UWObject pOItem)
    {
        // A quantity stack is decremented in place first; only when that fails is the source slot
        // emptied. Trade and world kinds have no removal branch.
        if (UWStackRules.TryTakeOne(pOItem)) return;
        if (Kind == KindEnum.Container) pOModel.RemoveFromContainer(Index);
        else if (Kind == KindEnum.Backpack) pOModel.RemoveFromBackpack(Index);
        else if (Kind == KindEnum.Equip) pOModel.RemoveFromEquip(Slot);
    }
}
