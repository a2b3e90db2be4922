using System;
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The first game's pack on the camera: the inventory model loaded from the session's player,
/// the item held in use mode, and the moves between the pack and the world (taking a world item
/// onto the cursor or into the pack, giving a thing to the player). The carried light goes to the
/// scene's lighting.
/// </summary>
public sealed class UWInventory : MonoBehaviour
{
    public UWInventoryModel Model { get; private set; }

    /// <summary>The item being used on something else, while use mode asks for its target.</summary>
    public UWObject UseModeItem { get; private set; }

    public event Action InventoryChanged;
    public event Action<UWObject> LightBurnedOut;

    public UWObject CursorItem => Model != null ? Model.CursorItem : null;
    public UWObject[] Backpack => Model != null ? Model.Backpack : new UWObject[UWInventoryModel.BackpackSlotCount];
    public bool IsLeftHanded => Model != null && Model.IsLeftHanded;
    public UWArmorItemMap.BodySlot MainHandSlot => Model != null ? Model.MainHandSlot : UWArmorItemMap.BodySlot.RightHandSlot;
    public UWContainerCapacity.ResultEnum LastContainerRejection => Model != null ? Model.LastContainerRejection : default(UWContainerCapacity.ResultEnum);
    public UWObject LastContainerRejectionContainer => Model != null ? Model.LastContainerRejectionContainer : null;

    /// <summary>Loads the pack of the session's player; the model follows the loader's level.</summary>
    public void Init(DataImport pOData)
    {
        if (Model != null)
        {
            Model.InventoryChanged -= fOnChanged;
            Model.LightBurnedOut -= fOnBurnedOut;
            Model.CarriedLightChanged -= fOnCarriedLight;
        }
        Model = new UWInventoryModel(() => UWScene.LevelLoader != null ? UWScene.LevelLoader.UWDataImporter : null,
            () => UWScene.LevelLoader != null ? UWScene.LevelLoader.CurrentLevel : null);
        Model.InventoryChanged += fOnChanged;
        Model.LightBurnedOut += fOnBurnedOut;
        Model.CarriedLightChanged += fOnCarriedLight;
        UWPlayerData lOPlayer = pOData != null ? pOData.InitialPlayer : null;
        UWPlayerFile lOFile = lOPlayer != null ? lOPlayer.PlayerFile : null;
        if (lOPlayer != null && lOFile != null)
        {
            Model.LoadFromSlots(UWPlayerRecordUw2.IsLeftHanded(lOFile), lOPlayer.Equipment, lOPlayer.Backpack, UWPlayerRecordUw2.Weight(lOFile));
        }
        UseModeItem = null;
        Model.ApplyCarriedLight();
    }

    private void fOnChanged()
    {
        InventoryChanged?.Invoke();
    }

    private void fOnBurnedOut(UWObject pOLight)
    {
        LightBurnedOut?.Invoke(pOLight);
    }

    private void fOnCarriedLight(int piLight)
    {
        if (UWScene.Lighting != null)
        {
            UWScene.Lighting.SetCarriedLight(piLight);
        }
    }

    public void NotifyChanged()
    {
        if (Model != null) Model.NotifyChanged();
    }

    public IEnumerable<UWObject> EnumerateAll()
    {
        return Model != null ? Model.EnumerateAll() : Array.Empty<UWObject>();
    }

    public UWObject GetEquipped(UWArmorItemMap.BodySlot peSlot)
    {
        return Model != null ? Model.GetEquipped(peSlot) : null;
    }

    public bool RemoveItem(UWObject pOItem) => Model != null && Model.RemoveItem(pOItem);
    public bool TryStoreAnywhere(UWObject pOItem) => Model != null && Model.TryStoreAnywhere(pOItem);
    public bool TryConsumeOne(UWObject pOItem) => Model != null && Model.TryConsumeOne(pOItem);
    public bool TakeFromStack(UWObject pOItem, int piCount) => Model != null && Model.TakeFromStack(pOItem, piCount);
    public UWObject TakeCursorItem() => Model != null ? Model.TakeCursorItem() : null;
    public bool TryOpenContainer(UWObject pOContainer) => Model != null && Model.TryOpenContainer(pOContainer);
    public bool DropCursorItemInContainer(int piShown) => Model != null && Model.DropCursorItemInContainer(piShown);
    public bool DropCursorItemInEquip(UWArmorItemMap.BodySlot peSlot, bool pbReport) => Model != null && Model.DropCursorItemInEquip(peSlot, pbReport);

    public void CloseContainer()
    {
        if (Model != null) Model.CloseContainer();
    }

    public void ScrollContainer(int piDelta)
    {
        if (Model != null) Model.ScrollContainer(piDelta);
    }

    public void BeginDragFromExternal(UWObject pOItem)
    {
        if (Model != null) Model.BeginDragFromExternal(pOItem);
    }

    /// <summary>The brightest light burning in a hand or on a shoulder lights the world again.</summary>
    public void ApplyCarriedLight()
    {
        if (Model != null) Model.ApplyCarriedLight();
    }

    public void EnterUseMode(UWObject pOItem)
    {
        UseModeItem = pOItem;
    }

    public void CancelUseMode()
    {
        UseModeItem = null;
    }

    /// <summary>A world item onto the cursor: it leaves the level and follows the pointer.</summary>
    public void BeginDragFromWorld(UWEntityInfo pOEntity)
    {
        UWObject lOItem = pOEntity != null ? pOEntity.ObjectData : null;
        if (Model == null || lOItem == null || Model.CursorItem != null)
        {
            return;
        }
        RemoveWorldObject(pOEntity);
        Model.PickUpToCursor(lOItem);
        ApplyCarriedLight();
    }

    /// <summary>A world item already stored in the pack leaves the level.</summary>
    public void RemoveWorldObject(UWEntityInfo pOEntity)
    {
        UWObject lOItem = pOEntity != null ? pOEntity.ObjectData : null;
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        if (lOItem == null)
        {
            return;
        }
        if (lOLoader == null || !lOLoader.RemoveObjectFromWorld(lOItem))
        {
            // A body the level no longer lists still goes from the view.
            Destroy(pOEntity.gameObject);
        }
    }

    /// <summary>
    /// A thing straight into a pack: with pbPreferBags into the first carried bag that takes it,
    /// else into a free backpack slot, else a bag. False when nothing takes it.
    /// </summary>
    public static bool GiveToPlayer(UWInventoryModel pOModel, UWObject pOItem, bool pbPreferBags)
    {
        if (pOModel == null || pOItem == null)
        {
            return false;
        }
        if (pbPreferBags && pOModel.CursorItem == null)
        {
            pOModel.BeginDragFromExternal(pOItem);
            foreach (UWObject lOBag in new List<UWObject>(pOModel.EnumerateAll()))
            {
                if (lOBag.GetCategory() == UWObject.ObjectCategoryEnum.Container && pOModel.DropCursorItemIntoContainerItem(lOBag, false))
                {
                    return true;
                }
            }
            // No bag took it: it comes off the cursor again and goes wherever it fits.
            pOModel.TakeCursorItem();
        }
        return pOModel.TryStoreAnywhere(pOItem);
    }
}
