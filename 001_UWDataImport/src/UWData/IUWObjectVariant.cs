/*
 * Collects the object rules that differ per game; most members are string numbers or qualities,
 * and the rest are per-item tests and rolls.
 */
namespace UWDataImport.UWData
{
    /// <summary>Where the two games differ about objects: string numbers, lights, stacks, locks and loot.</summary>
    public interface IUWObjectVariant
    {
        bool LightUsedUp(int piQuality);
        int LookQuality(int piItemId, int piQuality);
        int LastOwnerRace { get; }
        int NameWordString(UWObject pOItem);
        int NothingToSeeString { get; }
        bool HasTalismans { get; }
        int NamelessCreatureKindString(UWNpc pONpc);
        int DoorSpikedString { get; }
        int BonesLeadString { get; }
        int BurntOutQuality { get; }
        bool NeverStacks(int piItemId);
        int LightUsedUpString { get; }
        int HandsFullString { get; }
        int RollValuableType(int piDungeonLevel);
        /// <summary>
        /// Gives the lock attempt as a skill-check result from the picklock skill and the lock's
        /// height.
        /// </summary>
        UWSkillCheck.ResultEnum PickRoll(int piPicklock, int piLockHeight);
        /// <summary>
        /// Returns a nullable outcome, so null is an answer of its own beside any Outcome value.
        /// </summary>
        System.Nullable<UWLockRules.Outcome> PickLock(int piSkill, int piDifficulty);
    }
}
