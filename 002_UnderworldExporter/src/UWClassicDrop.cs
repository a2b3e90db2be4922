using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// Drops the cursor item on the first target under the mouse, in this order: trade slots, the open
/// container's icon, scroll arrows, armour slots, container slots, backpack slots, then the world.
/// </summary>
public sealed class UWClassicDrop
{
    private readonly Transform mOCamera;
    private readonly UWInventory mOInventory;
    private readonly UWGameUI mOGameUi;
    private readonly Interaction mOInteraction;
    private readonly UWControlScheme mOControlScheme;
    private readonly UWClassicTradeDrag mOTrade;
    private readonly UWItemUseHost.Services mOServices;

    // Cached on first use.
    private UWLevelLoader mOLevelLoader;


    public UWClassicDrop(Transform pOCamera, UWInventory pOInventory, UWGameUI pOGameUi,
        Interaction pOInteraction, UWControlScheme pOControlScheme,
        UWClassicTradeDrag pOTrade, UWItemUseHost.Services pOServices)
    {
        mOCamera = pOCamera;
        mOInventory = pOInventory;
        mOGameUi = pOGameUi;
        mOInteraction = pOInteraction;
        mOControlScheme = pOControlScheme;
        mOTrade = pOTrade;
        mOServices = pOServices;
    }

    // Places the cursor item at the mouse position. False when nothing was placed.
    public bool TryPlaceAt(Vector2 pOMousePos)
    {
        if (!fTryPlaceAtCore(pOMousePos))
        {
            return false;
        }

        // A placed item may change the carried light.
        mOInventory.ApplyCarriedLight();
        return true;
    }

    private bool fTryPlaceAtCore(Vector2 pOMousePos)
    {
        // The trade slots first.
        UWClassicTradeDrag.PlaceEnum ePlaced = mOTrade.TryPlace(mOInventory, pOMousePos);

        // NotHere means the mouse is not over the trade slots. Any other outcome ends the search, and
        // only Placed counts as success.
        if (ePlaced != UWClassicTradeDrag.PlaceEnum.NotHere)
        {
            return ePlaced == UWClassicTradeDrag.PlaceEnum.Placed;
        }

        // The open container's icon puts the item one level up.
        if (mOGameUi.Inventory.IsContainerOpenIconUnderMouse(pOMousePos))
        {
            // The default branch covers every outcome other than Placed and Rejected.
            switch (UWInventoryView.PutOneLevelUp(mOInventory.Model))
            {
                case UWInventoryView.PutOutcomeEnum.Placed:
                    return true;
                case UWInventoryView.PutOutcomeEnum.Rejected:
                    ReportContainerRejection();
                    return false;
                default:
                    mOInteraction?.AddGeneralMessage(259);
                    return false;
            }
        }
        if (mOGameUi.Inventory.IsContainerScrollUpUnderMouse(pOMousePos))
        {
            // Scrolling places nothing, so it reports false.
            mOInventory.ScrollContainer(UWInventoryView.ScrollDeltaOf(UWInventoryView.ControlEnum.ScrollUp));
            return false;
        }
        if (mOGameUi.Inventory.IsContainerScrollDownUnderMouse(pOMousePos))
        {
            mOInventory.ScrollContainer(UWInventoryView.ScrollDeltaOf(UWInventoryView.ControlEnum.ScrollDown));
            return false;
        }

        // An armor slot: eat on the head slot, else wear.
        System.Nullable<UWArmorItemMap.BodySlot> yEquipZone = mOGameUi.Inventory.GetArmorHitZoneUnderMouse(pOMousePos);

        if (yEquipZone.HasValue)
        {
            // If eating fails, the item is still tried as something to wear.
            if (yEquipZone.Value == UWArmorItemMap.BodySlot.Head && TryEatOnHead())
            {
                return true;
            }

            if (mOInventory.DropCursorItemInEquip(yEquipZone.Value, true))
            {
                return true;
            }

            ReportContainerRejection();
            return false;
        }

        int iContainerSlotUnderMouse = mOGameUi.Inventory.GetContainerSlotUnderMouse(pOMousePos);

        // A negative value means no slot is under the mouse.
        if (iContainerSlotUnderMouse >= 0)
        {
            if (mOInventory.DropCursorItemInContainer(iContainerSlotUnderMouse))
            {
                return true;
            }

            ReportContainerRejection();
            return false;
        }

        // The backpack's own slots.
        int iDropSlotUnderMouse = mOGameUi.Inventory.GetBackpackSlotUnderMouse(pOMousePos);

        if (iDropSlotUnderMouse >= 0)
        {
            UWInventoryView.PutOutcomeEnum ePut = UWInventoryView.DropOnBackpackSlot(mOInventory.Model, iDropSlotUnderMouse);

            // Only Rejected shows a message. Other failed outcomes stay silent.
            if (ePut == UWInventoryView.PutOutcomeEnum.Rejected)
            {
                ReportContainerRejection();
            }

            return ePut == UWInventoryView.PutOutcomeEnum.Placed;
        }

        // No world drop while a conversation is open.
        if (mOControlScheme != null && mOControlScheme.IsConversationOpen)
        {
            return false;
        }

        if (!mOGameUi.ClassicScreen.IsScreenPositionInGameArea(pOMousePos))
        {
            return false;
        }

        return fTryDropOrThrowInWorld(pOMousePos);
    }

    private bool fTryDropOrThrowInWorld(Vector2 pOMousePos)
    {
        if (mOLevelLoader == null)
        {
            // Once fetched, the loader is kept for this object's lifetime.
            mOLevelLoader = UWScene.LevelLoader;
        }
        return UWPlayerThrow.TryDropOrThrow(pOMousePos, mOCamera, mOInventory, mOLevelLoader, mOGameUi, mOInteraction);
    }

    // Eats the cursor item dropped on the head slot. Returns whether it was eaten.
    public bool TryEatOnHead()
    {
        UWObject oCursorItem = mOInventory != null ? mOInventory.CursorItem : null;
        if (oCursorItem == null)
        {
            return false;
        }

        UWCharacter oEatingCharacter = UWScene.Character;
        // With no character in the scene, TryEat receives null vitals.
        bool bEaten = UWItemUse.TryEat(
            oCursorItem,
            mOServices.Data,
            oEatingCharacter != null ? oEatingCharacter.Vitals : null,
            new UWItemUseHost(mOServices, oCursorItem, UWItemUseHost.ConsumptionEnum.FromCursor, UWDragSource.None));
        // TryEat leaves the eaten one to its caller: it leaves the pointer.
        if (bEaten)
        {
            UWItemUse.Consume(oCursorItem, mOInventory.Model);
        }
        return bEaten;
    }

    // Shows the message for the last container rejection, if there is one.
    public void ReportContainerRejection()
    {
        if (mOInteraction == null || mOInventory == null)
        {
            return;
        }

        string sThematicMessage = UWItemMessages.ContainerRejection(
            mOInventory.LastContainerRejection,
            mOInventory.LastContainerRejectionContainer,
            mOServices.Data);
        // A null message means no rejection text applies, and nothing is shown.
        if (sThematicMessage != null)
        {
            mOInteraction.AddMessage(sThematicMessage);
        }
    }
}
