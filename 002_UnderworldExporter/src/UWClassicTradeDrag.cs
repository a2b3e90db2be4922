/// <summary>
/// Routes mouse presses and drops during a conversation's trade between the player's slots, the
/// partner's slots, the cursor item and the message area. Trade looks up the conversation
/// controller on the owner the first time it is read and caches it. Screen, IsConversationOpen and
/// ConsumesLeftClick read only that cache, so they give null or false until Trade has been read
/// once. TryPress decides what a press starts, TryPlace settles a drop, and RefusesContainer and
/// ShowRefusal send refusal texts to the conversation or the message log.
/// </summary>
public sealed class UWClassicTradeDrag
{
    public enum PlaceEnum { NotHere, Placed, Refused }

    private readonly UnityEngine.Component mOOwner;
    private UWConversationController mOConversationScreen;

    public UWClassicTradeDrag(UnityEngine.Component pOOwner)
    {
        mOOwner = pOOwner;
    }

    public UWConversationController Screen
    {
        get
        {
            return mOConversationScreen;
        }
    }

    public bool IsConversationOpen
    {
        get
        {
            return mOConversationScreen != null && mOConversationScreen.IsOpen;
        }
    }

    public bool ConsumesLeftClick
    {
        get
        {
            return IsConversationOpen && mOConversationScreen.ConsumesLeftClick;
        }
    }

    public UWDataImport.UWData.UWConversationTrade Trade
    {
        get
        {
            if (mOConversationScreen == null)
            {
                // The lookup runs only while nothing is cached; once a controller is found it
                // stays cached for the life of this object.
                mOConversationScreen = mOOwner.GetComponent<UWConversationController>();
            }
            // Null means no trade is running: there is no controller, the conversation is closed,
            // or it has no session. Every trade method treats that as not here.
            if (mOConversationScreen == null || !mOConversationScreen.IsOpen || mOConversationScreen.Session == null)
            {
                return null;
            }
            return mOConversationScreen.Session.Trade;
        }
    }

    /// <summary>
    /// Returns true when the trade screen uses up the press, and false when the press is left to
    /// the caller, with pOSource naming the drag to start, if any. Example: a left press on filled
    /// player slot 2 gives PlayerTrade(2) and false, so the normal drag takes over; a right press
    /// there gives a TradeClick and true.
    /// </summary>
    public bool TryPress(bool pbRightButton, UnityEngine.Vector2 pOMousePos, out UWDataImport.UWData.UWDragSource pOSource)
    {
        pOSource = UWDataImport.UWData.UWDragSource.None;

        UWDataImport.UWData.UWConversationTrade lOTrade = Trade;
        if (lOTrade == null)
        {
            return false;
        }

        int liPlayer = mOConversationScreen.GetPlayerTradeSlotAt(pOMousePos);
        if (liPlayer >= 0)
        {
            int liChosen = liPlayer;
            // An empty player slot swallows the press and gives no source.
            if (lOTrade.PlayerItems[liPlayer] == null)
            {
                return true;
            }
            if (pbRightButton)
            {
                // The delegate reads the slot when it runs, so it sees whatever the slot holds
                // then, not at the press.
                pOSource = UWDataImport.UWData.UWDragSource.TradeClick(delegate
                {
                    mOConversationScreen.Session.LookAtOwnTradeItem(lOTrade.PlayerItems[liChosen]);
                });
                return true;
            }
            pOSource = UWDataImport.UWData.UWDragSource.PlayerTrade(liPlayer);
            return false;
        }

        int liNpcSlot = mOConversationScreen.GetNpcTradeSlotAt(pOMousePos);
        if (liNpcSlot < 0)
        {
            return false;
        }
        if (pbRightButton && lOTrade.NpcItems[liNpcSlot] != null)
        {
            pOSource = UWDataImport.UWData.UWDragSource.TradeClick(delegate
            {
                mOConversationScreen.Session.LookAtPartnerTradeItem(lOTrade.NpcItems[liNpcSlot]);
            });
            return true;
        }
        // Partner items can be dragged only after the partner's goods are bought and this slot was
        // bought. Every other press on a partner slot toggles its selection, including a right
        // press on an empty slot.
        if (lOTrade.NpcGoodsBought && lOTrade.NpcBought[liNpcSlot] && lOTrade.NpcItems[liNpcSlot] != null)
        {
            pOSource = UWDataImport.UWData.UWDragSource.NpcTrade(liNpcSlot);
            return false;
        }
        pOSource = UWDataImport.UWData.UWDragSource.TradeClick(delegate
        {
            lOTrade.ToggleNpcSelected(liNpcSlot);
        });
        return true;
    }

    public PlaceEnum TryPlace(UWInventory pOInventory, UnityEngine.Vector2 pOMousePos)
    {
        UWDataImport.UWData.UWConversationTrade lOTrade = Trade;
        if (lOTrade == null)
        {
            return PlaceEnum.NotHere;
        }

        int liPlayer = mOConversationScreen.GetPlayerTradeSlotAt(pOMousePos);
        if (liPlayer >= 0)
        {
            // The cursor item is taken off before the drop, and any non-null object that comes
            // back is put back on the cursor.
            UWDataImport.UWData.UWObject lOPending = pOInventory.TakeCursorItem();
            UWDataImport.UWData.UWObject lOBounced = lOTrade.DropOnPlayerSlot(liPlayer, lOPending);
            if (lOBounced != null)
            {
                pOInventory.BeginDragFromExternal(lOBounced);
            }
            // This is a reference comparison: only getting back the very object dropped counts as
            // Refused, so a different returned object still counts as Placed. A null cursor item
            // with a null result also counts as Refused.
            return lOBounced == lOPending ? PlaceEnum.Refused : PlaceEnum.Placed;
        }

        // Partner slots never accept drops, and the cursor item is left where it is.
        if (mOConversationScreen.GetNpcTradeSlotAt(pOMousePos) >= 0)
        {
            return PlaceEnum.Refused;
        }
        return PlaceEnum.NotHere;
    }

    public bool RefusesContainer(UWDataImport.UWData.UWObject pOPending, UWDataImport.UWData.UWDragSource pOSource, UWDataImport.DataImport pOData)
    {
        // A container is refused only if it is not the rune bag, was not dragged from a trade
        // slot, a conversation is open and data is present. It then shows general string 187 as
        // the conversation's look text.
        if (pOPending == null || pOSource.IsTrade
            || pOPending.GetCategory() != UWDataImport.UWData.UWObject.ObjectCategoryEnum.Container
            || pOPending.ID == UWDataImport.UWData.UWObjectIds.RuneBag
            || !IsConversationOpen || pOData == null)
        {
            return false;
        }
        mOConversationScreen.ShowLookText(UWDataImport.UWData.UWText.General(pOData, 187, ""));
        return true;
    }

    public void ShowRefusal(int piMessageIndex, Interaction pOInteraction, UWDataImport.DataImport pOData)
    {
        // A negative index shows nothing. With an open conversation and data, the text goes to the
        // conversation screen; otherwise, including when data is null, it falls back to the
        // interaction's message log.
        if (piMessageIndex >= 0 && IsConversationOpen && pOData != null)
        {
            mOConversationScreen.ShowLookText(UWDataImport.UWData.UWText.General(pOData, piMessageIndex, ""));
        }
        else if (pOInteraction != null && piMessageIndex >= 0)
        {
            pOInteraction.AddGeneralMessage(piMessageIndex);
        }
    }
}
