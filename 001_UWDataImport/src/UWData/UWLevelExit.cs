using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What time passing away from the player does to a level's creatures: wanderers the game
    /// spawned leave, the others go back home; and the periodic checkup of the level's records.
    /// </summary>
    public static class UWLevelExit
    {
        /// <summary>Creatures this near the player (in tiles) stay where they are.</summary>
        public const int PlayerNearTiles = UWRespawnRules.PlayerNearTiles;

        /// <summary>
        /// Lets time pass for the level's living creatures out of the player's reach: spawned
        /// ones are removed (counted in piRemoved), the others sent to their home tile; gives how
        /// many went home. Allies and creatures with a story death stay.
        /// </summary>
        public static int PassTime(UWWorldEdit pOEdit, IUWCreatureTimeHost pIHost, out int piRemoved, IUWGameProfile pOGame)
        {
            piRemoved = 0;
            UWLevel lOLevel = pOEdit != null ? pOEdit.Level : null;
            if (lOLevel == null || lOLevel.TileData == null || pIHost == null)
            {
                return 0;
            }
            UWSpot lOPlayer = pIHost.PlayerSpot;
            int liHome = 0;
            foreach (UWNpc lONpc in fCreatures(lOLevel))
            {
                if (lONpc.HitPoints == 0 || lONpc.NPCIsAlly || fNearPlayer(lOPlayer, lONpc.TileX, lONpc.TileY)
                    || (pOGame != null && pOGame.Critter.HasStoryDeath(lONpc.NPCwhoami)))
                {
                    continue;
                }
                if (lONpc.NPCSpawned)
                {
                    pIHost.RemoveCreature(lONpc);
                    piRemoved++;
                    continue;
                }
                UWTile lOHome = lOLevel.GetTile(lONpc.NPCXHome, lONpc.NPCYHome);
                if ((lONpc.TileX == lONpc.NPCXHome && lONpc.TileY == lONpc.NPCYHome) || lOHome == null
                    || lOHome.TileType == UWTile.TileTypeEnum.solid || fNearPlayer(lOPlayer, lONpc.NPCXHome, lONpc.NPCYHome))
                {
                    continue;
                }
                pOEdit.Move(lONpc, lONpc.NPCXHome, lONpc.NPCYHome);
                lONpc.XPos = UWObjectFactory.DefaultFinePosition;
                lONpc.YPos = UWObjectFactory.DefaultFinePosition;
                lONpc.ZPos = lOHome.FloorHeight >> 1;
                pIHost.CreatureChanged(lONpc);
                liHome++;
            }
            return liHome;
        }

        /// <summary>Takes a creature off the level, its mobile slot given back.</summary>
        public static bool RemoveFromLevel(UWWorldEdit pOEdit, UWNpc pONpc)
        {
            return pOEdit != null && pOEdit.Remove(pONpc);
        }

        /// <summary>
        /// The periodic checkup: every object on a tile is made to name that tile as its own;
        /// gives how many did not.
        /// </summary>
        public static int YearlyCheckup(UWTileQueries pOQueries)
        {
            UWLevel lOLevel = pOQueries != null ? pOQueries.Level : null;
            if (lOLevel == null || lOLevel.TileData == null)
            {
                return 0;
            }
            int liMended = 0;
            foreach (UWTile lOTile in lOLevel.TileData)
            {
                if (lOTile == null)
                {
                    continue;
                }
                foreach (UWObject lOObject in lOTile.ObjectsInTile)
                {
                    if (lOObject != null && (lOObject.TileX != lOTile.X || lOObject.TileY != lOTile.Z))
                    {
                        lOObject.TileX = lOTile.X;
                        lOObject.TileY = lOTile.Z;
                        liMended++;
                    }
                }
            }
            return liMended;
        }

        private static List<UWNpc> fCreatures(UWLevel pOLevel)
        {
            var lOCreatures = new List<UWNpc>();
            foreach (UWTile lOTile in pOLevel.TileData)
            {
                if (lOTile == null)
                {
                    continue;
                }
                foreach (UWObject lOObject in lOTile.ObjectsInTile)
                {
                    if (lOObject is UWNpc lONpc && UWObjectIds.IsCreature(lONpc.ID))
                    {
                        lOCreatures.Add(lONpc);
                    }
                }
            }
            return lOCreatures;
        }

        private static bool fNearPlayer(UWSpot pOPlayer, int piTileX, int piTileY)
        {
            return pOPlayer.IsOnMap && System.Math.Max(System.Math.Abs(pOPlayer.Tile.X - piTileX), System.Math.Abs(pOPlayer.Tile.Y - piTileY)) <= PlayerNearTiles;
        }
    }
}
