using UWDataImport.UWData;
using UnityEngine;

/// <summary>Writes the live state of the level's critters, doors and switches back into the level data,
/// so that a save takes in the world as the player left it.
/// </summary>
public static class UWWorldSync
{
	/// <summary>Writes the current level's live critters, doors and toggled switches back into its data.</summary>
	public static void Capture(UWLevelLoader pOLoader)
	{
		if (pOLoader == null || pOLoader.CurrentLevel == null)
		{
			return;
		}
		foreach (UWEntityInfo eInfo in pOLoader.GetWorldEntities())
		{
			// Entities that are null or have no object data are skipped.
			if (!(eInfo == null) && eInfo.ObjectData != null)
			{
				UWCritter player = eInfo.GetComponent<UWCritter>();
				// A critter component takes precedence over door and switch handling.
				if (player != null)
				{
					fCaptureCritter(pOLoader, eInfo, player);
				}
				else if (eInfo.IsDoor)
				{
					fCaptureDoor(pOLoader, eInfo);
				}
				else
				{
					UWSwitchVisual switchVisual = eInfo.GetComponent<UWSwitchVisual>();
					// Only toggled switches are written, so untouched ones keep their loaded data.
					if (switchVisual != null && switchVisual.WasToggled)
					{
						UWWorldCapture.CaptureSwitch(eInfo.ObjectData, switchVisual.IsPressed);
					}
				}
			}
		}
	}

	private static void fCaptureCritter(UWLevelLoader pOLoader, UWEntityInfo pOEntity, UWCritter pOCritter)
	{
		UWCritterRecord record = pOCritter.Record;
		// The critter is written only when its record points at this same NPC object.
		if (!(pOEntity.ObjectData is UWNpc) || record == null || record.Npc != pOEntity.ObjectData)
		{
			return;
		}
		UWDamageable damageable = pOCritter.Damageable;
		// Health 0 is passed when there is no damageable.
		UWWorldCapture.CaptureCritter(pOLoader.TileQueries, record, pOCritter.IsDead, damageable != null ? damageable.InitialHealth : 0, pOCritter.HasMoved);
	}

	private static void fCaptureDoor(UWLevelLoader pOLoader, UWEntityInfo pOEntity)
	{
		UWDoor door = pOEntity.GetComponentInParent<UWDoor>();
		if (door != null)
		{
			door.WriteStateToData();
		}
	}
}
