/*
 * Rules for the second game's objects through IUWObjectVariant: fixed string numbers, when a light
 * is spent and how it looks, extra name words for one gem class and for goal-eleven creatures, the
 * valuables roll by eight-level world, and lock picking. PickLock draws its roll through the
 * current session's PickRoll, so it reads live game state, while the other members depend only on
 * their arguments.
 */
using System;

namespace UWDataImport.UWData {
    public sealed class UWObjectVariantUw2 : IUWObjectVariant {
        // Eight dungeon levels to a world.
        private const int LevelsPerWorld = 8;
        private const int WorldStep = 3;
        private const int FirstWorldSpan = 37;
        private const int FirstWorldShift = 30;

        private const int RolledAway = 1;
        public const int LightSound = 32;
        private const int FirstLight = 144;
        private const int FirstBlackrockGem = 280;
        private const int ClassMask = 504;
        private const int CoolWord = 357;

        // An NPC with goal eleven names its kind from the low bits of byte thirteen.
        private const int SequenceKindGoal = 11;
        private const int FirstSequenceKind = 278;
        private const int SequenceMask = 63;
        public const int StorageCrystalId = 161;

        public bool LightUsedUp(int piQuality) {
            // Qualities zero and one, and anything below, count as used up.
            return piQuality <= RolledAway;
        }

        // A light of quality one looks like a burnt-out one.
        public int LookQuality(int piItemId, int piQuality) {
            // The mask keeps bits three to eight, so ids 144 to 151 all count as the light class
            // here.
            return piQuality == 1 && (piItemId & ClassMask) == FirstLight ? 0 : piQuality;
        }

        public int LastOwnerRace { get { return 30; } }

        public int NameWordString(UWObject pOItem) {
            // Gems of the class starting at 280 get word 357, or 358 when they have an owner;
            // every other item gets minus one, meaning no word.
            return (pOItem.ID & ClassMask) == FirstBlackrockGem
                ? 357 + (pOItem.Owner > 0 ? 1 : 0)
                : -1;
        }

        public int NothingToSeeString { get { return 169; } }
        public bool HasTalismans { get { return false; } }

        public int NamelessCreatureKindString(UWNpc pONpc) {
            // The kind string falls in 278 to 341, since only six bits of byte thirteen are used;
            // minus one when the NPC, its bytes or the goal do not fit.
            return pONpc != null
                && pONpc.NPCGoal == 11
                && pONpc.RawNpcBytes != null
                && pONpc.RawNpcBytes.Length > 13
                ? 278 + (pONpc.RawNpcBytes[13] & 63)
                : -1;
        }

        public int DoorSpikedString { get { return 146; } }
        public int BonesLeadString { get { return 27; } }

        public int BurntOutQuality { get { return RolledAway; } }
        /// <summary>
        /// Only the storage crystal id is kept from stacking.
        /// </summary>
        public bool NeverStacks(int piItemId) { return piItemId == StorageCrystalId; }
        public int LightUsedUpString { get { return 139; } }
        public int HandsFullString { get { return 262; } }

        public int RollValuableType(int piDungeonLevel) {
            // Example: levels one to eight are world zero, giving a span of 37 and a shift of 30;
            // levels nine to sixteen are world one, giving 34 and 27. Level zero also lands in
            // world zero, since integer division truncates toward zero.
            int viWorld = (piDungeonLevel - 1) / 8;
            int viRoll = UWRandom.Next(0, FirstWorldSpan - viWorld * WorldStep) - (FirstWorldShift - viWorld * WorldStep);

            // Negative rolls and a roll of exactly one both come out as zero.
            return viRoll >= 0 && viRoll != RolledAway ? viRoll : 0;
        }

        public UWSkillCheck.ResultEnum PickRoll(int piPicklock, int piLockHeight) {
            return UWSkillCheck.Check(piPicklock, piLockHeight * 3);
        }

        // The roll is drawn first. Difficulty fourteen against a skill under thirty-two, difficulty
        // fifteen, or a failed roll end the pick at once; otherwise a critical failure fumbles and
        // anything else gives no outcome.
        public System.Nullable<UWLockRules.Outcome> PickLock(int piSkill, int piDifficulty) {
            UWSkillCheck.ResultEnum eResult = UWGameSession.Current.Game.Objects.PickRoll(piSkill, piDifficulty);

            // Inside this branch a critical failure breaks the lock and anything else has no
            // effect.
            if ((piDifficulty == 14 && piSkill < LightSound)
                || piDifficulty == 15 || eResult == UWSkillCheck.ResultEnum.Failure) {
                return eResult == UWSkillCheck.ResultEnum.CriticalFailure ? UWLockRules.Outcome.Broken : UWLockRules.Outcome.NoEffect;
            }

            if (eResult == UWSkillCheck.ResultEnum.CriticalFailure) {
                return UWLockRules.Outcome.Fumbled;
            }

            return null;
        }
    }
}
