using UWDataImport;
using UWDataImport.UWData;
using UnityEngine;

/// <summary>Putting a world item in the hand, from the world.</summary>
public static class UWWorldPickup
{
	/// <summary>"The whole stack."</summary>
	public const int WholeStack = 0;

	public enum Destination
	{
		/// <summary>The pointer, and from there to wherever it is put down.</summary>
		Pointer,

		/// <summary>Straight into the pack. Fails when there is no room.</summary>
		Pack
	}

	/// <param name="piCount">How many of the stack, at most; <see cref="WholeStack" /> for all of it.</param>
	/// <param name="pbReachChecked">The caller has already asked
	/// <see cref="Interaction.PickupReachRefusal" />, and the item was in reach.</param>
	public static bool Take(Interaction pOInteraction, UWEntityInfo pOEntity, int piCount, Destination peDestination, bool pbReachChecked = false)
	{
		UWInventory lOInventory = ((pOInteraction != null) ? pOInteraction.Inventory : null);
		if (pOInteraction == null || pOEntity == null || pOEntity.ObjectData == null || !pOEntity.CanBePickedUp || lOInventory == null)
		{
			return false;
		}
		// Taking to the pointer is refused while the cursor already holds an item.
		if (peDestination == Destination.Pointer && lOInventory.CursorItem != null)
		{
			return false;
		}
		UWObject lOObject = pOEntity.ObjectData;
		// A negative refusal means in reach. Any other value goes to the rules as the message to
		// show.
		int liReachRefusal = pbReachChecked ? -1 : pOInteraction.PickupReachRefusal(pOEntity);
		UWPickupRules.Result lOResult = UWPickupRules.Check(lOObject, piCount, liReachRefusal < 0, lOInventory.Model, (liReachRefusal < 0) ? 94 : liReachRefusal);
		if (!lOResult.CanTake)
		{
			if (lOResult.MessageIndex >= 0)
			{
				pOInteraction.AddGeneralMessage(lOResult.MessageIndex);
			}
			return false;
		}
		// Only a count between 1 and the stack size takes part of the stack: into the pack that
		// many are stored and the rest left.
		bool lbPart = piCount > 0 && piCount < UWStackRules.CountAtLeastOne(lOObject);
		UWObject lOStored = peDestination == Destination.Pack && lbPart ? lOObject.CloneWithQuantity(piCount) : lOObject;
		// A full pack fails here, before the theft is reported, so a refused take angers no one.
		if (peDestination == Destination.Pack && !lOInventory.TryStoreAnywhere(lOStored))
		{
			pOInteraction.AddGeneralMessage(259);
			return false;
		}
		ReportTheft(pOInteraction, lOObject);
		UWMoonstoneRules.OnTakenFromWorld(lOObject);
		if (peDestination == Destination.Pack)
		{
			if (lbPart)
			{
				lOObject.Quantity = (ushort)(UWStackRules.Count(lOObject) - piCount);
			}
			else
			{
				lOInventory.RemoveWorldObject(pOEntity);
			}
			return true;
		}
		// To the pointer, the part is split off; if the split fails, the whole stack is dragged
		// instead.
		if (lbPart && lOInventory.TakeFromStack(lOObject, piCount))
		{
			return true;
		}
		lOInventory.BeginDragFromWorld(pOEntity);
		return lOInventory.CursorItem != null;
	}

	/// <summary>Taking an item that has an owner angers the owner's race around it.</summary>
	public static void ReportTheft(Interaction pOInteraction, UWObject pOItem)
	{
		UWLevelLoader lOLevelLoader = UWScene.LevelLoader;
		DataImport lODataImport = lOLevelLoader != null ? lOLevelLoader.UWDataImporter : null;
		if (pOItem == null || lOLevelLoader == null || lODataImport == null || lODataImport.CommonObjectProperties == null)
		{
			return;
		}
		UWCommonObjectProperties.Entry lOEntry;
		if (!lODataImport.CommonObjectProperties.TryGet(pOItem.ID, out lOEntry) || !lOEntry.CanHaveOwner)
		{
			return;
		}
		int liOwner = pOItem.Owner;
		// Owner 0 means no owner, so a cleared owner is never reported twice.
		if (liOwner != 0)
		{
			UWTriggerSystem.AngerRaceAround(liOwner, pOItem, new UWTilePos(pOItem.TileX, pOItem.TileY), lOLevelLoader, pOInteraction);
			if (UWCritterRules.ClearsOwnerAfterTheft(liOwner))
			{
				pOItem.Owner = 0;
			}
		}
	}
}
