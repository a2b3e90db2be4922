using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What a thing does to the thing it is used on: a spike on a door, oil on a light or wood,
    /// the rock hammer on a boulder, the orb rock on the orb. Each returns what changed and the
    /// general message to show; the caller changes the world and spends the used thing.
    /// </summary>
    public static class UWItemApplications
    {
        public const int OrbId = 279;
        /// <summary>A blow this hard breaks a door's spike; a lighter one the spike takes.</summary>
        public const int SpikeBreakDamage = 8;
        /// <summary>The owner bit that marks a door spiked (UWDoorRules.ClearSpike).</summary>
        private const int SpikeBit = 1;

        // General messages of the first game's spike and orb.
        public const int SpikeOnlyDoorsMessage = 145;
        public const int AlreadySpikedMessage = 147;
        public const int OrbBreaksMessage = 276;
        public const int OrbUntouchedMessage = UWToolRulesUw2.NoEffectString;

        public struct Result
        {
            /// <summary>The target is one the thing acts on at all.</summary>
            public bool Handled;
            /// <summary>The used thing is spent.</summary>
            public bool ItemUsed;
            public bool TargetChanged;
            /// <summary>-1 for no message.</summary>
            public int MessageIndex;
        }

        public struct Piece
        {
            public int ObjectId;
            /// <summary>0 for a single piece.</summary>
            public int Quantity;
        }

        public struct RockResult
        {
            public bool Broken;
            public int MessageIndex;
            public Piece[] Pieces;
        }

        /// <summary>A spike driven into a shut door keeps creatures from opening it.</summary>
        public static Result SpikeDoor(UWObject pOTarget, bool pbClosedDoor)
        {
            Result lResult = new Result { Handled = true, MessageIndex = SpikeOnlyDoorsMessage };
            if (pOTarget == null || !pbClosedDoor || !UWObjectIds.IsDoor(pOTarget.ID))
            {
                return lResult;
            }

            if ((pOTarget.Owner & SpikeBit) != 0)
            {
                lResult.MessageIndex = AlreadySpikedMessage;
                return lResult;
            }

            pOTarget.Owner = (ushort)(pOTarget.Owner | SpikeBit);
            IUWGameProfile lOGame = UWGameSession.Current != null ? UWGameSession.Current.Game : UWGameProfiles.Uw1;
            lResult.ItemUsed = true;
            lResult.TargetChanged = true;
            lResult.MessageIndex = lOGame.Objects.DoorSpikedString;
            return lResult;
        }

        /// <summary>
        /// A blow on a shut, spiked door lands on the spike first: true when the spike took it. A
        /// hard enough blow breaks the spike.
        /// </summary>
        public static bool TryDamageDoorSpike(UWObject pODoor, bool pbClosed, int piDamage)
        {
            if (pODoor == null || !pbClosed || (pODoor.Owner & SpikeBit) == 0 || piDamage <= 0)
            {
                return false;
            }

            if (piDamage >= SpikeBreakDamage)
            {
                UWDoorRules.ClearSpike(pODoor);
            }

            return true;
        }

        /// <summary>Oil on a lantern, a torch or wood (UWToolRulesUw2.Oil); anything else is not handled.</summary>
        public static Result ApplyOil(UWObject pOTarget, DataImport pOData)
        {
            Result lResult = new Result { MessageIndex = -1 };
            if (pOTarget == null)
            {
                return lResult;
            }

            UWToolRulesUw2.OilResult lOil = UWToolRulesUw2.Oil(pOTarget.ID, pOTarget.Quality);
            if (lOil.Message == UWToolRulesUw2.CannotOilString)
            {
                return lResult;
            }

            lResult.Handled = true;
            lResult.MessageIndex = lOil.Message;
            lResult.ItemUsed = lOil.FlaskUsed;
            if (lOil.Changes)
            {
                if (pOTarget.ID != lOil.NewId)
                {
                    UWObjectMechanics.SetObjectId(pOTarget, lOil.NewId, pOData != null ? pOData.Textures : null);
                }

                pOTarget.Quality = (ushort)lOil.NewQuality;
                lResult.TargetChanged = true;
            }

            return lResult;
        }

        /// <summary>The rock hammer on a boulder: the smaller pieces it breaks into (UWToolRulesUw2.BreakRock).</summary>
        public static RockResult BreakRock(int piRockId)
        {
            bool lbBroken;
            List<UWToolRulesUw2.RockPiece> lOPieces = UWToolRulesUw2.BreakRock(piRockId, out lbBroken);
            Piece[] lOResult = new Piece[lOPieces.Count];
            for (int liPiece = 0; liPiece < lOPieces.Count; liPiece++)
            {
                lOResult[liPiece] = new Piece { ObjectId = lOPieces[liPiece].ObjectId, Quantity = lOPieces[liPiece].Quantity };
            }

            return new RockResult
            {
                Broken = lbBroken,
                Pieces = lOResult,
                MessageIndex = lbBroken ? UWToolRulesUw2.RockBreaksString : UWToolRulesUw2.NoEffectString
            };
        }

        /// <summary>The orb rock on the orb shatters it, once; on anything else nothing happens.</summary>
        public static Result UseOrbRock(UWObject pOTarget)
        {
            Result lResult = new Result { Handled = true, MessageIndex = OrbUntouchedMessage };
            if (pOTarget == null || pOTarget.ID != OrbId || UWGameSession.Current != null && UWGameFlags.OrbDestroyed)
            {
                return lResult;
            }

            lResult.TargetChanged = true;
            lResult.ItemUsed = true;
            lResult.MessageIndex = OrbBreaksMessage;
            return lResult;
        }
    }
}
