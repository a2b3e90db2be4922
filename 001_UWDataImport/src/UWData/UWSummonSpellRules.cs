using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The spells that make something in front of the caster: the first game's create food and
    /// rune of warding, and the search for room along the view both games' summons share
    /// (UWSummonSpellRulesUw2).
    /// </summary>
    public static class UWSummonSpellRules
    {
        public const int CreateFoodSpell = 1;
        public const int WardingRuneSpell = 4;
        /// <summary>The first game's "no room for the spell".</summary>
        public const int NoRoomMessage = 256;
        /// <summary>The foods create food chooses among, from the first.</summary>
        public const int FoodKinds = 8;

        private const int EighthsPerTile = 8;
        private const int MapTiles = 64;
        private const int PlaceRange = 8;

        /// <summary>The first game's make-spells by effect; a creature summons its own kind instead.</summary>
        public static bool Cast(int piEffect, IUWSpellHost pIHost)
        {
            if (pIHost == null || UWSpellCasting.LevelOf(pIHost) == null)
            {
                return false;
            }

            if (pIHost.Cast.ByCreature)
            {
                return SummonForCreature(pIHost, EighthsPerTile + 1);
            }

            if (!pIHost.HasPlayer)
            {
                return false;
            }

            switch (piEffect)
            {
                case CreateFoodSpell:
                    return CreateFood(pIHost, NoRoomMessage);
                case WardingRuneSpell:
                    return fLayWard(pIHost);
                default:
                    return false;
            }
        }

        /// <summary>A food, picked at random, put down in front of the player; the message when there is no room.</summary>
        public static bool CreateFood(IUWSpellHost pIHost, int piNoRoomMessage)
        {
            float lfEyeX, lfEyeY;
            pIHost.World.Player.GetEyePosition(out lfEyeX, out lfEyeY);
            UWTilePos lOSpot;
            float lfX, lfY;
            int liFood = UWObjectIds.FirstFood + UWRandom.Next(FoodKinds);
            if (!FindSpotFrom(EighthsPerTile + 1, lfEyeX, lfEyeY, pIHost.World.Player.ViewYawDegrees, pIHost, out lOSpot, out lfX, out lfY)
                || !CanPlaceOnFloor(lOSpot, lfX, lfY, liFood, pIHost))
            {
                pIHost.World.Presentation.AddGeneralMessage(piNoRoomMessage);
                return false;
            }

            UWObject lOFood = UWObjectFactory.Create(liFood, pIHost.Data);
            return lOFood != null && pIHost.World.DropObjectAt(lOFood, lfX, lfY);
        }

        /// <summary>
        /// A creature calls one of its own kind to the spot in front of it.
        /// </summary>
        public static bool SummonForCreature(IUWSpellHost pIHost, int piSteps)
        {
            UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
            UWObject lOCaster = lOLevel != null && lOLevel.Masterlist != null && pIHost.Cast.CreatureIndex > 0
                && pIHost.Cast.CreatureIndex < lOLevel.Masterlist.Count ? lOLevel.Masterlist[pIHost.Cast.CreatureIndex] : null;
            if (lOCaster == null || !UWObjectIds.IsCreature(lOCaster.ID))
            {
                return false;
            }

            UWSpot lOFrom = pIHost.Cast.CasterSpot;
            float lfX = UWUnits.EighthsToWorldAxis((lOFrom.Tile.X << 3) + lOFrom.FineX);
            float lfY = UWUnits.EighthsToWorldAxis((lOFrom.Tile.Y << 3) + lOFrom.FineY);
            // The creature's heading counts 256 to the turn.
            float lfDegrees = pIHost.Cast.CasterHeading * 360f / 256f;
            UWTilePos lOSpot;
            if (!FindSpotFrom(piSteps, lfX, lfY, lfDegrees, pIHost, out lOSpot, out lfX, out lfY)
                || !CanPlaceOnFloor(lOSpot, lfX, lfY, lOCaster.ID, pIHost))
            {
                return false;
            }

            UWNpc lONpc;
            UWCritterRecord lORecord = CreateNewCreature(lOCaster.ID, lOSpot, lfX, lfY, pIHost, out lONpc);
            if (lORecord == null)
            {
                return false;
            }

            // The summoned one takes its summoner's side.
            lORecord.Attitude = lOCaster is UWNpc lOSummoner ? lOSummoner.NPCAttitude : 0;
            return pIHost.World.DropObjectAt(lONpc, lfX, lfY);
        }

        /// <summary>
        /// Walks the view from the eye, an eighth of a tile at a step, and gives the point the
        /// whole walk reaches: false when a wall or the map's edge stops it first.
        /// </summary>
        public static bool SpotAlong(int piSteps, float pfEyeX, float pfEyeY, float pfDegrees, IUWSpellHost pIHost,
            out UWTilePos pOTile, out float pfX, out float pfY)
        {
            int liReached = fWalk(piSteps, pfEyeX, pfEyeY, pfDegrees, pIHost, out pOTile, out pfX, out pfY);
            return liReached == piSteps;
        }

        /// <summary>
        /// Walks the view from the eye as SpotAlong does and gives the farthest open point before a
        /// wall: false only when the first step is already blocked.
        /// </summary>
        public static bool FindSpotFrom(int piSteps, float pfEyeX, float pfEyeY, float pfDegrees, IUWSpellHost pIHost,
            out UWTilePos pOTile, out float pfX, out float pfY)
        {
            return fWalk(piSteps, pfEyeX, pfEyeY, pfDegrees, pIHost, out pOTile, out pfX, out pfY) > 0;
        }

        /// <summary>Whether an object of the class fits on the floor of the tile at the point.</summary>
        public static bool CanPlaceOnFloor(UWTilePos pOTile, float pfX, float pfY, int piObjectId, IUWSpellHost pIHost)
        {
            UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
            UWTile lOTile = lOLevel != null ? lOLevel.GetTile(pOTile.X, pOTile.Y) : null;
            if (lOTile == null || lOTile.TileType == UWTile.TileTypeEnum.solid)
            {
                return false;
            }

            return pIHost.World.CanPlace(piObjectId, UWTileQueries.WorldToEighths(pfX), UWTileQueries.WorldToEighths(pfY),
                lOTile.FloorHeight >> 1, false, PlaceRange);
        }

        /// <summary>
        /// A new creature of the class, standing at the point of the tile: fresh hit points from
        /// its kind's vitality, marked as made by the game. Its record is returned for the caller
        /// to set its mind before it is dropped into the world.
        /// </summary>
        public static UWCritterRecord CreateNewCreature(int piObjectId, UWTilePos pOTile, float pfX, float pfY, IUWSpellHost pIHost, out UWNpc pONpc)
        {
            pONpc = UWObjectFactory.Create(piObjectId, pIHost.Data) as UWNpc;
            if (pONpc == null)
            {
                return null;
            }

            UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
            UWTile lOTile = lOLevel != null ? lOLevel.GetTile(pOTile.X, pOTile.Y) : null;
            pONpc.TileX = pOTile.X;
            pONpc.TileY = pOTile.Y;
            pONpc.XPos = (ushort)(UWTileQueries.WorldToEighths(pfX) & 7);
            pONpc.YPos = (ushort)(UWTileQueries.WorldToEighths(pfY) & 7);
            pONpc.ZPos = lOTile != null ? lOTile.FloorHeight >> 1 : 0;
            pONpc.NPCSpawned = true;
            UWObjectClassProperties.Critter lOCritter;
            int liVitality = pIHost.Data != null && pIHost.Data.ObjectClassProperties != null
                && pIHost.Data.ObjectClassProperties.TryGetCritter(piObjectId, out lOCritter) ? lOCritter.Vitality : 0;
            UWCritterRecord lORecord = new UWCritterRecord(pONpc);
            lORecord.InitialiseAsNew(liVitality, UWRandom.Next(24));
            pONpc.NPC_HP = (byte)lORecord.HitPoints;
            return lORecord;
        }

        /// <summary>The rune of warding: a ward on the tile in front of the player.</summary>
        private static bool fLayWard(IUWSpellHost pIHost)
        {
            float lfEyeX, lfEyeY;
            pIHost.World.Player.GetEyePosition(out lfEyeX, out lfEyeY);
            UWTilePos lOSpot;
            float lfX, lfY;
            if (!FindSpotFrom(EighthsPerTile + 1, lfEyeX, lfEyeY, pIHost.World.Player.ViewYawDegrees, pIHost, out lOSpot, out lfX, out lfY)
                || !pIHost.World.SpawnWardRune(lOSpot.X, lOSpot.Y))
            {
                pIHost.World.Presentation.AddGeneralMessage(NoRoomMessage);
                return false;
            }

            return true;
        }

        /// <summary>The steps walked before a wall, the map's edge or the end; the spot is the last open one.</summary>
        private static int fWalk(int piSteps, float pfEyeX, float pfEyeY, float pfDegrees, IUWSpellHost pIHost,
            out UWTilePos pOTile, out float pfX, out float pfY)
        {
            UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
            int liX = UWTileQueries.WorldToEighths(pfEyeX);
            int liY = UWTileQueries.WorldToEighths(pfEyeY);
            pOTile = new UWTilePos(liX >> 3, liY >> 3);
            pfX = pfEyeX;
            pfY = pfEyeY;
            if (lOLevel == null)
            {
                return 0;
            }

            // The view's degrees turn from north (+y) towards east (+x).
            double ldRadians = pfDegrees * Math.PI / 180.0;
            double ldStepX = Math.Sin(ldRadians);
            double ldStepY = Math.Cos(ldRadians);
            int liReached = 0;
            for (int liStep = 1; liStep <= piSteps; liStep++)
            {
                int liAtX = liX + (int)Math.Round(ldStepX * liStep);
                int liAtY = liY + (int)Math.Round(ldStepY * liStep);
                int liTileX = liAtX >> 3;
                int liTileY = liAtY >> 3;
                UWTile lOTile = liAtX >= 0 && liAtY >= 0 && liTileX < MapTiles && liTileY < MapTiles ? lOLevel.GetTile(liTileX, liTileY) : null;
                if (lOTile == null || lOTile.TileType == UWTile.TileTypeEnum.solid)
                {
                    break;
                }

                liReached = liStep;
                pOTile = new UWTilePos(liTileX, liTileY);
                pfX = UWUnits.EighthsToWorldAxis(liAtX);
                pfY = UWUnits.EighthsToWorldAxis(liAtY);
            }

            return liReached;
        }
    }
}
