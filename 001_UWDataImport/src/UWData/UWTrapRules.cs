using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The first game's traps and triggers: who may set a trigger off, the chain a trigger runs,
    /// the trap and do-action tables, and the trap kinds both games share (the damage trap, the
    /// create-object roll, the door and carried-item lookups).
    /// </summary>
    public static class UWTrapRules
    {
        /// <summary>
        /// Who set a trap off. PC and Use are the player under the names the door code gives
        /// him; a projectile weapon sets traps off as a thing.
        /// </summary>
        public enum Setter
        {
            Player,
            Creature,
            Thing,
            PC = Player,
            Use = Player,
            ProjectileWeapon = Thing
        }

        // The original values; the rules start from these (respawn.crowdTiles*, story.conversationTrapWhoAmI).
        public const int ConversationTrapWhoAmI = 216;
        public const int CrowdTilesBack = 4;
        public const int CrowdTilesForward = 5;

        public const int DamageTrapId = 0x180;
        public const int TeleportTrapId = 0x181;
        public const int ArrowTrapId = 0x182;
        public const int DoTrapId = 0x183;
        public const int ChangeTerrainTrapId = 0x185;
        public const int SpellTrapId = 0x186;
        public const int CreateObjectTrapId = 0x187;
        public const int DoorTrapId = 0x188;
        public const int WardTrapId = 0x189;
        public const int DeleteObjectTrapId = 0x18B;
        public const int SetVariableTrapId = 0x18D;
        public const int CheckVariableTrapId = 0x18E;
        public const int TextTrapId = 0x190;

        public const int MoveTriggerId = 0x1A0;
        public const int UseTriggerId = 0x1A2;
        public const int LookTriggerId = 0x1A3;
        public const int OpenTriggerId = 0x1A5;

        /// <summary>The do-action that starts the talking door's conversation.</summary>
        public const int TalkingDoorAction = 42;
        /// <summary>The do-action that talks to the creature of ConversationTrapWhoAmI.</summary>
        public const int ConversationAction = 50;

        /// <summary>Flag bit 0: things and creatures may set the trigger off, not only the player.</summary>
        public const int AnyoneSetsOffFlag = 0x01;
        /// <summary>The longest a chain may grow before it is cut.</summary>
        private const int MaxDepth = 16;
        /// <summary>The trap's quality at which a create-object trap always fires.</summary>
        private const int SureCreation = 63;
        /// <summary>Damage trap owner values from here up poison instead of wounding.</summary>
        private const int PoisonOwner = 1;
        private const int WardDamage = 8;
        private const int WardMessage = 5;
        private const int FirstDirectionMessage = 78;
        /// <summary>The object records of a level, the most a chain can pass through.</summary>
        private const int ObjectListLength = 1024;
        private const int InventorySlots = UWInventoryWorkspace.EquipmentSlotCount + UWInventoryWorkspace.BackpackSlotCount;

        /// <summary>
        /// Whether a setter may set the trigger off: the player always, creatures and things only
        /// where the trigger's flag lets anyone do it.
        /// </summary>
        public static bool MaySetOff(UWObject pOTrigger, Setter peSetter)
        {
            if (pOTrigger == null)
            {
                return false;
            }

            return peSetter == Setter.Player || (pOTrigger.Flags & AnyoneSetsOffFlag) != 0;
        }

        /// <summary>The first active creature on the level that talks with this conversation; null when none.</summary>
        public static UWNpc FindActiveByWhoAmI(UWLevel pOLevel, int piWhoAmI)
        {
            if (pOLevel == null || pOLevel.Masterlist == null || pOLevel.ActiveMobiles == null)
            {
                return null;
            }

            // Active creatures in the order the level keeps them; a dead slot or another kind is skipped.
            foreach (int liIndex in pOLevel.ActiveMobiles)
            {
                UWNpc lONpc = liIndex > 0 && liIndex < pOLevel.Masterlist.Count ? pOLevel.Masterlist[liIndex] as UWNpc : null;
                if (lONpc != null && lONpc.NPCwhoami == piWhoAmI && UWObjectIds.IsCreature(lONpc.ID))
                {
                    return lONpc;
                }
            }

            return null;
        }

        /// <summary>The host's level index, -1 without a level: a chain compares it to see the level change under it.</summary>
        public static int LevelIndexOf(IUWTrapHost pIHost)
        {
            return pIHost != null && pIHost.World != null && pIHost.World.Level != null ? pIHost.World.LevelIndex : -1;
        }

        /// <summary>
        /// The create-object trap's chance: quality 63 always makes its object, lower qualities
        /// make it when the draw's low six bits do not exceed the quality.
        /// </summary>
        public static bool CreateObjectRollFails(int piRoll, int piQuality)
        {
            // Quality 0 still makes its object on a draw of 0, one time in 64.
            return piQuality < SureCreation && (piRoll & SureCreation) > piQuality;
        }

        /// <summary>The first door lying on the tile; null when there is none or the tile is off the map.</summary>
        public static UWObject FindDoorInTile(int piTileX, int piTileY, UWLevel pOLevel)
        {
            UWTile lOTile = pOLevel != null ? pOLevel.GetTile(piTileX, piTileY) : null;
            if (lOTile == null)
            {
                return null;
            }

            foreach (UWObject lOObject in lOTile.ObjectsInTile)
            {
                if (lOObject != null && UWObjectIds.IsDoor(lOObject.ID))
                {
                    return lOObject;
                }
            }

            return null;
        }

        /// <summary>
        /// The first carried object of the id, searched as the game searches its inventory: the
        /// eleven worn slots, then the pack, each with what it holds. The slot is the savegame
        /// slot of a top-level item (0..18) and -1 for one inside a container.
        /// </summary>
        public static UWObject FindCarriedLikeFindObj(UWInventoryModel pOInventory, int piId, List<UWObject> pOMasterlist, out int piSlot)
        {
            piSlot = -1;
            if (pOInventory == null)
            {
                return null;
            }

            List<UWObject> lOSlots = new List<UWObject>(pOInventory.GetSavegameEquipment());
            lOSlots.AddRange(pOInventory.Backpack);
            for (int liSlot = 0; liSlot < lOSlots.Count && liSlot < InventorySlots; liSlot++)
            {
                UWObject lOItem = lOSlots[liSlot];
                if (lOItem == null)
                {
                    continue;
                }

                if (lOItem.ID == piId)
                {
                    piSlot = liSlot;
                    return lOItem;
                }

                // A container is searched before the next slot, as deep as it goes.
                UWObject lOInside = fFindInside(lOItem, piId, pOMasterlist, 0);
                if (lOInside != null)
                {
                    return lOInside;
                }
            }

            return null;
        }

        private static UWObject fFindInside(UWObject pOContainer, int piId, List<UWObject> pOMasterlist, int piDepth)
        {
            if (pOContainer.HasQuantity || piDepth > MaxDepth)
            {
                return null;
            }

            IEnumerable<UWObject> lOHeld = pOContainer.Contents ?? UWObjectChain.Walk(pOContainer, pOMasterlist, ObjectListLength);
            foreach (UWObject lOItem in lOHeld)
            {
                if (lOItem == null)
                {
                    continue;
                }

                if (lOItem.ID == piId)
                {
                    return lOItem;
                }

                UWObject lOFound = fFindInside(lOItem, piId, pOMasterlist, piDepth + 1);
                if (lOFound != null)
                {
                    return lOFound;
                }
            }

            return null;
        }

        /// <summary>
        /// The damage trap, the same in both games: quality is the damage, and an owner of 1 or
        /// more poisons the player instead. It strikes whoever set it off.
        /// </summary>
        public static bool FireDamageTrap(UWObject pOTrap, IUWTrapHost pIHost)
        {
            if (pOTrap == null || pIHost == null || pIHost.World == null)
            {
                return false;
            }

            int liDamage = pOTrap.Quality;
            if (pIHost.Firing.ByCreature)
            {
                pIHost.DamageTriggeringCreature(liDamage);
                UWTrapLog.Detail = string.Format("-> {0} damage to the creature", liDamage);
                return true;
            }

            if (pIHost.Firing.ByThing)
            {
                pIHost.StrikeTriggeringThing(liDamage);
                UWTrapLog.Detail = string.Format("-> {0} damage to the thing", liDamage);
                return true;
            }

            UWPlayerVitals lOVitals = pIHost.World.Player != null ? pIHost.World.Player.Vitals : null;
            if (pOTrap.Owner >= PoisonOwner && lOVitals != null)
            {
                // The quality is the poison's strength; the wound itself is left out.
                lOVitals.ApplyPoison(liDamage);
                UWTrapLog.Detail = string.Format("-> poison {0}", liDamage);
                return true;
            }

            pIHost.World.Damage(UWDamageTarget.ThePlayer, UWBlow.ToPlayer(UWDamageRequest.Plain(liDamage, 0)));
            UWTrapLog.Detail = string.Format("-> {0} damage to the player", liDamage);
            return true;
        }

        /// <summary>Fires the chain a trigger links to, as the switch object's trigger; true once a trap was reached.</summary>
        public static bool FireTraps(UWObject pOTrigger, UWObject pOSwitchObject, IUWTrapHost pIHost)
        {
            return fFireTrigger(pOTrigger, pOSwitchObject, pIHost, 0, null);
        }

        /// <summary>Sets a trap off on its own from the game, with a stand-in trigger naming the square.</summary>
        public static bool FireTrapInTile(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost)
        {
            if (pOTrap == null || pIHost == null || pIHost.World == null || pIHost.World.Level == null)
            {
                return false;
            }

            UWObject lOCarrier = UWTrapRulesUw2.SquareCarrier(piTileX, piTileY);
            UWTrapLog.BeginChain(lOCarrier, pIHost, "the game");
            try
            {
                return fSetOffTrap(pOTrap, lOCarrier, null, pIHost, 0);
            }
            finally
            {
                UWTrapLog.EndChain();
            }
        }

        private static bool fFireTrigger(UWObject pOTrigger, UWObject pOSwitchObject, IUWTrapHost pIHost, int piDepth, string psBy)
        {
            UWLevel lOLevel = pIHost != null && pIHost.World != null ? pIHost.World.Level : null;
            if (pOTrigger == null || lOLevel == null || piDepth > MaxDepth || !UWObjectIds.IsTrigger(pOTrigger.ID))
            {
                return false;
            }

            // A trigger with the quantity bit or no link sets nothing off.
            UWObject lOTrap = pOTrigger.HasQuantity ? null : UWObjectMechanics.GetLinkedObject(pOTrigger, lOLevel.Masterlist);
            if (lOTrap == null)
            {
                return false;
            }

            UWTrapLog.BeginChain(pOTrigger, pIHost, psBy);
            try
            {
                fSetOffTrap(lOTrap, pOTrigger, pOSwitchObject, pIHost, piDepth + 1);
            }
            finally
            {
                UWTrapLog.EndChain();
            }

            return true;
        }

        /// <summary>Runs one trap and walks on to the trap or trigger its link names; a level change ends the chain.</summary>
        private static bool fSetOffTrap(UWObject pOTrap, UWObject pOTrigger, UWObject pOSwitchObject, IUWTrapHost pIHost, int piDepth)
        {
            if (pOTrap == null || piDepth > MaxDepth)
            {
                return false;
            }

            int liLevel = LevelIndexOf(pIHost);
            UWTrapLog.Detail = null;
            // A failed variable check stops the chain here, whatever comes after it.
            bool lbStops = pOTrap.ID == CheckVariableTrapId && !CheckVariableHolds(pOTrap);
            bool lbFired = pIHost.World.Session.Game.TrapKinds.Run(pOTrap, pOTrigger, pOSwitchObject, pIHost);
            UWTrapLog.Record(pOTrap, pOTrigger, pIHost.World.Data, lbFired);
            if (lbStops || LevelIndexOf(pIHost) != liLevel || UWTrapRulesUw2.EndsChain(pOTrap) || pOTrap.HasQuantity)
            {
                return lbFired;
            }

            UWObject lONext = UWObjectMechanics.GetLinkedObject(pOTrap, pIHost.World.Level.Masterlist);
            if (lONext == null || UWObjectIds.Major(lONext.ID) != 6)
            {
                return lbFired;
            }

            if (UWObjectIds.IsTrigger(lONext.ID))
            {
                fFireTrigger(lONext, pOSwitchObject, pIHost, piDepth + 1, null);
            }
            else
            {
                fSetOffTrap(lONext, pOTrigger, pOSwitchObject, pIHost, piDepth + 1);
            }

            return lbFired;
        }

        /// <summary>The first game's trap table; the kinds it lacks are logged as not built.</summary>
        public static UWTrapTable CreateTrapTable()
        {
            UWTrapTable lOTable = new UWTrapTable()
                .Register(DamageTrapId, "damage", (pOTrap, pOTrigger, pOSwitch, pIHost) => FireDamageTrap(pOTrap, pIHost))
                .Register(TeleportTrapId, "teleport", (pOTrap, pOTrigger, pOSwitch, pIHost) => fFireTeleport(pOTrap, pIHost))
                .Register(ArrowTrapId, "arrow", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liX, int liY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return pIHost.FireArrowTrap(pOTrap, liX, liY);
                })
                .Register(DoTrapId, "do", (pOTrap, pOTrigger, pOSwitch, pIHost) => pIHost.World.Session.Game.DoActions.Run(pOTrap, pOTrigger, pOSwitch, pIHost))
                .Register(ChangeTerrainTrapId, "change terrain", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liX, int liY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFireChangeTerrain(pOTrap, liX, liY, pIHost);
                })
                .Register(SpellTrapId, "spell", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liX, int liY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    UWTrapLog.Detail = string.Format("-> spell {0}/{1}", pOTrap.Quality, pOTrap.Owner);
                    return pIHost.FireSpellTrap(pOTrap, liX, liY, pOTrap.Quality, pOTrap.Owner);
                })
                .Register(CreateObjectTrapId, "create object", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liX, int liY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFireCreateObject(pOTrap, liX, liY, pIHost);
                })
                .Register(DoorTrapId, "door", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    (int liX, int liY) = UWObjectMechanics.GetTriggerTargetTile(pOTrigger);
                    return fFireDoor(pOTrap, liX, liY, pIHost);
                })
                .Register(WardTrapId, "ward", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    // The ward hurts what crossed it and tells the player from which side.
                    pIHost.ApplyWardDamage(WardDamage, WardMessage, FirstDirectionMessage);
                    UWTrapLog.Detail = "-> the ward is disturbed";
                    return true;
                })
                .Register(DeleteObjectTrapId, "delete object", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    UWObject lOObject = UWObjectMechanics.GetLinkedObject(pOTrap, pIHost.World.Level.Masterlist);
                    UWTrapLog.Detail = lOObject != null ? string.Format("-> 0x{0:X3} removed", lOObject.ID) : "-> nothing linked";
                    return lOObject != null && pIHost.World.Remove(lOObject);
                })
                .Register(SetVariableTrapId, "set variable", (pOTrap, pOTrigger, pOSwitch, pIHost) => fFireSetVariable(pOTrap))
                .Register(CheckVariableTrapId, "check variable", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    UWTrapLog.Detail = string.Format("-> variable {0} = {1}, expected {2}", pOTrap.ZPos, fVariable(pOTrap.ZPos), pOTrap.Quality);
                    return true;
                })
                .Register(TextTrapId, "text string", (pOTrap, pOTrigger, pOSwitch, pIHost) => fFireText(pOTrap, pIHost));
            lOTable.Seal();
            return lOTable;
        }

        /// <summary>The first game's do-actions: the talking door and the conversation trap.</summary>
        public static UWDoActionTable CreateDoActionTable()
        {
            UWDoActionTable lOTable = new UWDoActionTable()
                .Register(TalkingDoorAction, "the talking door", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    int liSlot = pIHost.World.Session.Rules.Story.TalkingDoorConversation;
                    UWTrapLog.Detail = string.Format("-> conversation {0}", liSlot);
                    return pIHost.BeginConversation(liSlot);
                })
                .Register(ConversationAction, "the conversation trap", (pOTrap, pOTrigger, pOSwitch, pIHost) =>
                {
                    UWNpc lONpc = FindActiveByWhoAmI(pIHost.World.Level, pIHost.World.Session.Rules.Story.ConversationTrapWhoAmI);
                    UWTrapLog.Detail = lONpc != null ? "-> talks" : "-> nobody to talk to";
                    return lONpc != null && pIHost.TalkTo(lONpc);
                });
            lOTable.Seal();
            return lOTable;
        }

        /// <summary>
        /// Ward runes laid by an earlier build keep a link to a trap the level no longer has;
        /// such a rune is a dead trigger, so its link is cleared when the level is read.
        /// </summary>
        public static int RepairOldWardRunes(UWLevel pOLevel)
        {
            if (pOLevel == null || pOLevel.Masterlist == null)
            {
                return 0;
            }

            int liRepaired = 0;
            List<UWObject> lOMaster = pOLevel.Masterlist;
            foreach (UWObject lOObject in lOMaster)
            {
                if (lOObject == null || lOObject.ID != MoveTriggerId || lOObject.HasQuantity || lOObject.Quantity == 0)
                {
                    continue;
                }

                UWObject lOTrap = lOObject.Quantity < lOMaster.Count ? lOMaster[lOObject.Quantity] : null;
                if (lOTrap == null || !UWObjectIds.IsTrap(lOTrap.ID) && !UWObjectIds.IsTrigger(lOTrap.ID))
                {
                    lOObject.Quantity = 0;
                    liRepaired++;
                }
            }

            return liRepaired;
        }

        /// <summary>Teleports the player: quality and owner are the tile, z the level counted from 1 (0 for this one).</summary>
        private static bool fFireTeleport(UWObject pOTrap, IUWTrapHost pIHost)
        {
            if (pIHost.Firing.Opener != Setter.Player)
            {
                UWTrapLog.Detail = "-> not the player: nobody moved";
                return true;
            }

            int liLevel = pOTrap.ZPos > 0 ? pOTrap.ZPos - 1 : pIHost.World.LevelIndex;
            UWTrapLog.Detail = string.Format("-> level {0}, tile {1}/{2}", liLevel + 1, pOTrap.Quality, pOTrap.Owner);
            if (liLevel == pIHost.World.LevelIndex)
            {
                pIHost.World.TeleportTo(liLevel, pOTrap.Quality, pOTrap.Owner);
            }
            else
            {
                pIHost.World.TravelTo(liLevel, pOTrap.Quality, pOTrap.Owner);
            }

            return true;
        }

        /// <summary>The change-terrain trap: the fields as the second game packs them.</summary>
        private static bool fFireChangeTerrain(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost)
        {
            int liType = (pOTrap.Heading << 1) + (pOTrap.Quality & 1);
            bool lbChanged = UWTrapRulesUw2.ChangeTerrain(piTileX, piTileY, pOTrap.Owner, pOTrap.Quality >> 1, pOTrap.ZPos >> 3,
                liType >= UWTrapRulesUw2.TypeLimit ? UWTrapRulesUw2.TypeLimit : liType, pOTrap.XPos, pOTrap.YPos, pIHost);
            UWTrapLog.Detail = string.Format("-> {0}/{1}+{2}/{3}: height {4}, floor {5}, wall {6}, type {7}", piTileX, piTileY,
                pOTrap.XPos, pOTrap.YPos, pOTrap.ZPos >> 3, pOTrap.Quality >> 1, pOTrap.Owner, liType);
            return lbChanged;
        }

        /// <summary>The create-object trap: the roll, the crowd check, then a copy of the linked object on the square.</summary>
        private static bool fFireCreateObject(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost)
        {
            if (!pIHost.AlwaysFireCreateObjectTraps && CreateObjectRollFails(UWRandom.Next(32768), pOTrap.Quality))
            {
                UWTrapLog.Detail = "-> the roll: nothing";
                return true;
            }

            UWLevel lOLevel = pIHost.World.Level;
            UWObject lOTemplate = pOTrap.HasQuantity ? null : UWObjectMechanics.GetLinkedObject(pOTrap, lOLevel.Masterlist);
            if (lOTemplate == null)
            {
                return false;
            }

            UWRulesRespawn lORules = pIHost.World.Session.Rules.Respawn;
            if (UWObjectIds.IsCreature(lOTemplate.ID)
                && pIHost.World.FindCreatures(UWTileArea.Around(new UWTilePos(lOTemplate.TileX, lOTemplate.TileY), lORules.CrowdTilesBack,
                    lORules.CrowdTilesForward, UWCreatureTile.Body), UWCreatureFilter.Spawned, new List<UWCreatureRef>()) > 0)
            {
                UWTrapLog.Detail = "-> a creature it made is about: nothing";
                return true;
            }

            UWObject lONew = UWObject.Clone(lOTemplate, lOLevel.Masterlist);
            if (lONew is UWNpc lONpc)
            {
                lONpc.NPCSpawned = true;
            }

            bool lbPlaced = lONew != null && pIHost.World.PutAt(lONew, new UWTilePos(piTileX, piTileY), 4);
            UWTrapLog.Detail = string.Format("-> 0x{0:X3} {1}", lOTemplate.ID, lbPlaced ? "placed" : "found no room");
            return lbPlaced;
        }

        /// <summary>The door trap: quality 1 opens, 2 shuts, 3 swaps the door on the square, and its lock is replaced by the linked one.</summary>
        private static bool fFireDoor(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost)
        {
            UWObject lODoor = FindDoorInTile(piTileX, piTileY, pIHost.World.Level);
            IUWDoor lIDoor = lODoor != null && pIHost.World.Doors != null ? pIHost.World.Doors.Find(lODoor) : null;
            if (lIDoor == null)
            {
                UWTrapLog.Detail = "-> no door there";
                return true;
            }

            UWDoorRules.TrapOutcome lOutcome = UWDoorRules.DoorTrap(pOTrap.Quality, lIDoor.IsHeadingClosed, lIDoor.IsMoving);
            if (lOutcome.Toggle)
            {
                lIDoor.Toggle(pIHost.Firing.Opener);
            }

            bool lbSwapped = lOutcome.ReplaceLock && pIHost.World.Session.Game.Traps.SwapsLock(pOTrap.Owner);
            if (lbSwapped)
            {
                lIDoor.ReplaceLock(pOTrap.HasQuantity ? null : UWObjectMechanics.GetLinkedObject(pOTrap, pIHost.World.Level.Masterlist));
            }

            UWTrapLog.Detail = string.Format("-> door {0}/{1}: {2}{3}", piTileX, piTileY, lOutcome.Toggle ? "moves" : "stays", lbSwapped ? ", lock swapped" : string.Empty);
            return true;
        }

        /// <summary>The set-variable trap: game variable z, the heading's operation, quality as the operand.</summary>
        private static bool fFireSetVariable(UWObject pOTrap)
        {
            if (UWGameSession.Current == null)
            {
                return false;
            }

            int liBefore = fVariable(pOTrap.ZPos);
            int liAfter;
            bool lbKnown = UWVariableTrapOperations.TryApply(pOTrap.Heading, liBefore, pOTrap.Quality, out liAfter);
            UWGameVariables.Set(pOTrap.ZPos, liAfter);
            UWTrapLog.Detail = string.Format("-> variable {0}: {1} {2} {3} = {4}", pOTrap.ZPos, liBefore,
                UWVariableTrapOperations.NameOf(pOTrap.Heading), pOTrap.Quality, UWGameVariables.Get(pOTrap.ZPos));
            return lbKnown;
        }

        /// <summary>Whether the check-variable trap holds: game variable z equals the quality.</summary>
        public static bool CheckVariableHolds(UWObject pOTrap)
        {
            // Without a session there is nothing to compare, and the chain goes on.
            return UWGameSession.Current == null || fVariable(pOTrap.ZPos) == pOTrap.Quality;
        }

        private static int fVariable(int piVariable)
        {
            return UWGameSession.Current != null ? UWGameVariables.Get(piVariable) : 0;
        }

        /// <summary>The text trap: the level's message the trap names, on the scroll.</summary>
        private static bool fFireText(UWObject pOTrap, IUWTrapHost pIHost)
        {
            int liIndex = UWTrapRulesUw2.TextIndex(pOTrap);
            UWTrapLog.Detail = string.Format("-> text {0}", liIndex);
            if (pIHost.World.Data == null || !pIHost.World.Presentation.ShowsMessages)
            {
                return true;
            }

            // A number the level's strings lack says nothing.
            try
            {
                string lsText = pIHost.World.Data.GetLevelMessage(liIndex);
                if (!string.IsNullOrWhiteSpace(lsText))
                {
                    pIHost.World.Presentation.AddMessage(lsText.TrimEnd('\r', '\n'));
                }
            }
            catch
            {
            }

            return true;
        }
    }
}
