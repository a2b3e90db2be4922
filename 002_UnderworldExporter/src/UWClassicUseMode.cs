using UnityEngine;

/// <summary>
/// The use mode: the held item enters use, the cursor gives way to the
/// held icon, the message area asks where it must be directed, and a
/// click applies it to what lay under it.
/// </summary>
public sealed class UWClassicUseMode
{
    private readonly UWInventory mOInventory;
    private readonly Interaction mOInteraction;
    private readonly UWGameUI mOGameUi;
    private readonly UWControlScheme mOControlScheme;
    private readonly UWDragIcon mOIcon;
    private readonly UWDataImport.DataImport mOUWData;
    /// <summary>
    /// Invoked every update, so it must be set.
    /// </summary>
    private readonly System.Func<bool> mFIsAskingCount;

    public UWClassicUseMode(UWInventory pOInventory, Interaction pOInteraction, UWGameUI pOGameUi, UWControlScheme pOControlScheme, UWDragIcon pOIcon, UWDataImport.DataImport pOData, System.Func<bool> pFIsAskingCount)
    {
        mOInventory = pOInventory;
        mOInteraction = pOInteraction;
        mOGameUi = pOGameUi;
        mOControlScheme = pOControlScheme;
        mOIcon = pOIcon;
        mOUWData = pOData;
        mFIsAskingCount = pFIsAskingCount;
    }

    public bool IsActive
    {
        get
        {
            return mOInventory != null && mOInventory.UseModeItem != null;
        }
    }

    /// <summary>Enters use mode with the item, holds its icon and asks
    /// where it is to be used.</summary>
    public void Begin(UWDataImport.UWData.UWObject pOItem)
    {
        mOInventory.EnterUseMode(pOItem);
        mOIcon.Hold(pOItem);
        ReportPrompt(pOItem);
    }

    /// <summary>Enters use mode with an item taken from the world.</summary>
    public void BeginFromWorld(UWDataImport.UWData.UWObject pOItem)
    {
        mOInventory.EnterUseMode(pOItem);
        mOIcon.Hold(pOItem);
        ReportPrompt(pOItem);
    }

    /// <summary>Asks in the message area what the item is to be used on.</summary>
    public void ReportPrompt(UWDataImport.UWData.UWObject pOItem)
    {
        if (mOInteraction == null)
        {
            return;
        }
        // pOItem must not be null.
        mOInteraction.AddMessage(UWDataImport.UWData.UWItemMessages.UseOnWhat(mOUWData, pOItem.ID));
    }

    public void Update(UWControls pOControls)
    {
        // The icon follows the pointer every frame, before any press check, so it also moves while
        // presses are left to the world.
        Vector2 lOMousePos = UWDragIcon.PointerPosition(mOGameUi);
        mOIcon.MoveTo(lOMousePos);
        // While a count or a yes/no question is asked, the system pointer is shown so the player
        // can answer.
        mOIcon.KeepSystemPointerHidden(!mFIsAskingCount.Invoke() && (mOInteraction == null || !mOInteraction.IsAskingYesNo));

        // Presses over the view are left to the world; here only those
        // outside it, or any while a conversation covers the view, apply
        // the item.
        bool lbInGameArea = mOGameUi.ClassicScreen.IsScreenPositionInGameArea(lOMousePos)
            && (mOControlScheme == null || !mOControlScheme.IsConversationOpen);
        bool lbInterface = !lbInGameArea;
        // A press is only taken when lbInGameArea is false, so Apply always receives false from
        // this path.
        bool lbPressed = lbInterface && (UWMouseButtons.PressedFree(pOControls.Player.Interact) || UWMouseButtons.LeftPressed);

        // A press over the runes is theirs, not an aim of the use.
        if (lbPressed && mOGameUi.Runes != null && mOGameUi.Runes.IsPointerOverRunes(lOMousePos))
        {
            return;
        }

        if (lbPressed)
        {
            Apply(lOMousePos, lbInGameArea);
        }
    }

    /// <summary>Applies the item in use at the click: onto a carried
    /// target, into the world, or onto a carried item outside the view;
    /// then the mode ends unless the combination was performed.</summary>
    public void Apply(Vector2 pOMousePos, bool pbInGameArea)
    {
        UWDataImport.UWData.UWObject lOItem = mOInventory.UseModeItem;
        // An item that takes a carried target ends the mode whatever was clicked. A click in the
        // view passes a null target.
        if (lOItem != null && UWDataImport.UWData.UWItemTargetRules.TakesCarriedTarget(lOItem.ID))
        {
            // The item is used on the carried item under the click, if any.
            UWDataImport.UWData.UWObject lOCarried = pbInGameArea || mOInteraction == null
                ? null
                : CarriedItemAt(mOGameUi, mOInventory, pOMousePos);
            // The mode ends before the item is applied, whether or not a target was found.
            End();
            UWItemTargetUse.Apply(mOInteraction, lOItem, lOCarried);
            return;
        }

        if (lOItem != null && pbInGameArea)
        {
            // Inside the view, the item is applied at the screen position, and the mode then ends
            // below.
            UWItemTargetUse.Apply(mOInteraction, lOItem, null, pOMousePos);
        }
        else if (lOItem != null && !pbInGameArea && mOInteraction != null)
        {
            // A click outside the view on top of a carried item combines
            // the item with it; the click is consumed.
            UWDataImport.UWData.UWObject lOCarried = CarriedItemAt(mOGameUi, mOInventory, pOMousePos);
            // Only a performed combination keeps the mode. An empty spot or a failed combination
            // falls through to End.
            if (lOCarried != null && UWItemTargetUse.Apply(mOInteraction, lOItem, lOCarried))
            {
                return;
            }
        }

        End();
    }

    public void End()
    {
        mOInventory.CancelUseMode();
        mOIcon.Release();
    }

    /// <summary>The carried item under the screen position: in a slot of
    /// the open container, in the backpack, or equipped on the body.</summary>
    public static UWDataImport.UWData.UWObject CarriedItemAt(UWGameUI pOGameUi, UWInventory pOInventory, Vector2 pOScreenPosition)
    {
        // Container slots are checked first, then backpack slots, then body zones. The first area
        // hit decides, even if later areas overlap it.
        int liSlot = pOGameUi.Inventory.GetContainerSlotUnderMouse(pOScreenPosition);
        if (liSlot >= 0)
        {
            return pOGameUi.Inventory.GetContainerItem(liSlot);
        }
        int liBackpackSlot = pOGameUi.Inventory.GetBackpackSlotUnderMouse(pOScreenPosition);
        if (liBackpackSlot >= 0)
        {
            return pOGameUi.Inventory.GetBackpackItem(liBackpackSlot);
        }
        UWDataImport.UWData.UWArmorItemMap.BodySlot? lOBodySlot = pOGameUi.Inventory.GetArmorHitZoneUnderMouse(pOScreenPosition);
        // A body zone needs the inventory; without it, the result is null.
        return lOBodySlot.HasValue && pOInventory != null ? pOInventory.GetEquipped(lOBodySlot.Value) : null;
    }
}
