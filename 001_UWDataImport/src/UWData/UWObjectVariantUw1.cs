/*
 * Rules for the first game's objects that differ from the second's, given to the rest of the code
 * through IUWObjectVariant: fixed string numbers, light use, quality display, valuables rolls and
 * lock picking.
 */
namespace UWDataImport.UWData {
    public sealed class UWObjectVariantUw1 : IUWObjectVariant {
        public bool LightUsedUp(int piQuality) {
            // A light counts as used up only at quality zero.
            return piQuality == 0;
        }

        public int LookQuality(int piItemId, int piQuality) {
            // The quality is shown as stored.
            return piQuality;
        }

        public int LastOwnerRace { get { return 27; } }

        public int NameWordString(UWObject pOItem) {
            // Minus one means no extra name word for any item.
            return -1;
        }

        public int NothingToSeeString { get { return 155; } }
        public bool HasTalismans { get { return true; } }

        public int NamelessCreatureKindString(UWNpc pONpc) {
            return -1;
        }

        public int DoorSpikedString { get { return 132; } }
        public int BonesLeadString { get { return 23; } }

        public int BurntOutQuality { get { return 0; } }
        public bool NeverStacks(int piItemId) { return false; }
        public int LightUsedUpString { get { return 125; } }
        public int HandsFullString { get { return 247; } }

        // The span shrinks and the shift falls by three per dungeon level.
        public int RollValuableType(int piDungeonLevel) {
            int viSpan = 40 - piDungeonLevel * 3;
            int viShift = 33 - piDungeonLevel * 3;

            if (viSpan < 1) {
                viSpan = 1;
            }

            int viRoll = UWRandom.Next(0, viSpan) - viShift;

            if (viRoll < 0) {
                viRoll = 0;
            }

            return viRoll;
        }

        public UWSkillCheck.ResultEnum PickRoll(int piPicklock, int piLockHeight) {
            // The lock height times three is the difficulty the skill is checked against.
            return UWSkillCheck.Check(piPicklock, piLockHeight * 3);
        }

        public System.Nullable<UWLockRules.Outcome> PickLock(int piSkill, int piDifficulty) {
            // The pick outcome comes from UWLockRules.PlainPick alone, with no roll drawn here.
            return UWLockRules.PlainPick(piSkill, piDifficulty);
        }
    }
}
