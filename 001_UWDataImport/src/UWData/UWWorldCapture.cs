using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Writes what the live scene shows back into the level's records before a save: a door's
    /// open state, health and lock, a creature's place, and a switch's position.
    /// </summary>
    public static class UWWorldCapture
    {
        /// <summary>Bit 3 of a wall switch's id: the switch is pressed or pulled.</summary>
        public const int SwitchOnBit = 0x08;
        public const int FirstSwitch = 0x170;
        public const int LastSwitch = 0x17F;

        /// <summary>
        /// A door: with a mover its id follows whether it stands open; with health its quality is
        /// that health, up to 63; its lock (when the door has a resolved one) lies among its
        /// contents. The contents are loaded, so the save writes them from the list.
        /// </summary>
        public static void CaptureDoor(UWLevel pOLevel, UWObject pODoor, bool pbHasMover, bool pbIsOpen,
            bool pbHasHealth, int piHealth, int piInitialHealth, UWLockState pOLock)
        {
            if (pODoor == null || !UWObjectIds.IsDoor(pODoor.ID))
            {
                return;
            }
            if (pbHasMover)
            {
                bool lbOpen = UWObjectIds.IsOpenDoor(pODoor.ID);
                if (pbIsOpen && !lbOpen)
                {
                    pODoor.ID = (ushort)(pODoor.ID + UWObjectIds.OpenDoorOffset);
                }
                else if (!pbIsOpen && lbOpen)
                {
                    pODoor.ID = (ushort)(pODoor.ID - UWObjectIds.OpenDoorOffset);
                }
            }
            // Health that never changed leaves the quality as it was read.
            if (pbHasHealth && piHealth != piInitialHealth)
            {
                pODoor.Quality = (ushort)System.Math.Min(System.Math.Max(piHealth, 0), UWObjectIds.MaxQuality);
            }
            if (!pODoor.HasQuantity && pOLevel != null)
            {
                pODoor.EnsureContentsLoaded(pOLevel.Masterlist);
            }
            if (pOLock != null && pOLock.LockObject != null && !pODoor.HasQuantity)
            {
                if (pODoor.Contents == null)
                {
                    pODoor.SetContents(new List<UWObject>());
                }
                if (!pODoor.Contents.Contains(pOLock.LockObject))
                {
                    pODoor.Contents.Add(pOLock.LockObject);
                }
            }
        }

        /// <summary>
        /// A creature: a dead one keeps no hit points, a living one at 0 the health it was given;
        /// one that moved is put on the tile its record names.
        /// </summary>
        public static void CaptureCritter(UWTileQueries pOQueries, UWCritterRecord pORecord, bool pbIsDead, int piInitialHealth, bool pbHasMoved)
        {
            if (pORecord == null || pORecord.Npc == null)
            {
                return;
            }
            if (pbIsDead)
            {
                pORecord.HitPoints = 0;
            }
            else if (pORecord.HitPoints == 0 && piInitialHealth > 0)
            {
                pORecord.HitPoints = piInitialHealth;
            }
            if (pbHasMoved)
            {
                UWWorldEdit.Relink(pOQueries, pORecord.Npc, pORecord.TileX, pORecord.TileY);
            }
        }

        /// <summary>A wall switch: its on bit follows whether it shows pressed.</summary>
        public static void CaptureSwitch(UWObject pOSwitch, bool pbPressed)
        {
            if (pOSwitch == null || pOSwitch.ID < FirstSwitch || pOSwitch.ID > LastSwitch)
            {
                return;
            }
            pOSwitch.ID = (ushort)(pbPressed ? pOSwitch.ID | SwitchOnBit : pOSwitch.ID & ~SwitchOnBit);
        }
    }
}
