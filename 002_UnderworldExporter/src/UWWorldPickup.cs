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
		UWInventory uWInventory = ((pOInteraction != null) ? pOInteraction.Inventory : null);
		if (pOInteraction == null || pOEntity == null || pOEntity.ObjectData == null || !pOEntity.CanBePickedUp || uWInventory == null)
		{
			return false;
		}
		// Taking to the pointer is refused while the cursor already holds an item.
		if (peDestination == Destination.Pointer && uWInventory.CursorItem != null)
		{
			return false;
		}
		UWObject uWObject = pOEntity.ObjectData;
		// A negative refusal means in reach. Any other value goes to the rules as the message to
		// show.
		int iReachRefusal = pbReachChecked ? -1 : pOInteraction.PickupReachRefusal(pOEntity);
		UWPickupRules.Result result = UWPickupRules.Check(uWObject, piCount, iReachRefusal < 0, uWInventory.Model, (iReachRefusal < 0) ? 94 : iReachRefusal);
		if (!result.CanTake)
		{
			if (result.MessageIndex >= 0)
			{
				pOInteraction.AddGeneralMessage(result.MessageIndex);
			}
			return false;
		}
		// A full pack fails here, before the theft is reported, so a refused take angers no one.
		if (peDestination == Destination.Pack && !uWInventory.TryStoreAnywhere(uWObject))
		{
			pOInteraction.AddGeneralMessage(259);
			return false;
		}
		ReportTheft(pOInteraction, uWObject);
		UWMoonstoneRules.OnTakenFromWorld(uWObject);
		if (peDestination == Destination.Pack)
		{
			uWInventory.RemoveWorldObject(pOEntity);
			return true;
		}
		// Only a count between 1 and the stack size splits the stack. If the split fails, the
		// whole stack is dragged instead.
		if (piCount > 0 && piCount < UWStackRules.CountAtLeastOne(uWObject) && uWInventory.TakeFromStack(uWObject, piCount))
		{
			return true;
		}
		uWInventory.BeginDragFromWorld(pOEntity);
		return uWInventory.CursorItem != null;
	}

	/// <summary>Taking an item that has an owner angers the owner's race around it.</summary>
	public static void ReportTheft(Interaction pOInteraction, UWObject pOItem)
	{
		UWLevelLoader uWLevelLoader = UWScene.LevelLoader;
		DataImport dataImport = uWLevelLoader != null ? uWLevelLoader.UWDataImporter : null;
		if (pOItem == null || uWLevelLoader == null || dataImport == null || dataImport.CommonObjectProperties == null)
		{
			return;
		}
		UWCommonObjectProperties.Entry pEntry;
		if (!dataImport.CommonObjectProperties.TryGet(pOItem.ID, out pEntry) || !pEntry.CanHaveOwner)
		{
			return;
		}
		int iD = pOItem.Owner;
		// Owner 0 means no owner, so a cleared owner is never reported twice.
		if (iD != 0)
		{
			UWTriggerSystem.AngerRaceAround(iD, pOItem, new UWTilePos(pOItem.TileX, pOItem.TileY), uWLevelLoader, pOInteraction);
			if (UWCritterRules.ClearsOwnerAfterTheft(iD))
			{
				pOItem.Owner = 0;
			}
		}
	}
}
