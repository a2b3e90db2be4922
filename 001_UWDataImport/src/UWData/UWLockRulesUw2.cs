/*
 * Resolves a lock-pick attempt against a door lock or a container lock by handing the shared
 * UWLockRules.Unlock the negated picking difficulty and the Uw2 object profile, then adjusting the
 * outcome and mapping it to a result with a message string index. The outcome is settled before
 * Unlocked, Broke and MessageIndex are set, so all three agree.
 */
namespace UWDataImport.UWData
{
    public static class UWLockRulesUw2
    {
        public const int NoLockString = 4;

        public const int PickFailedString = 134;
        public const int PickBrokeString = 135;
        public const int PickSucceededString = 136;
        public const int NotLockedString = 137;

        private const int PickSavedByDexterity = 20;

        public static UWLockRules.PickResult PickLock(
            UWLockState pODoorLock,
            UWObject pOContainer,
            UWObject pOContainerLock,
            int piPicklockSkill,
            int piDexterity)
        {
            int liDifficulty = piPicklockSkill + 1;
            UWLockRules.Outcome leOutcome = UWLockRules.Unlock(
                pODoorLock, pOContainer, pOContainerLock, false,
                -liDifficulty, UWGameProfiles.Uw2.Objects);

            // Two outcomes become a plain failure: a fumble saved by a dexterity check against 20,
            // which then neither breaks nor shows the broke message, and NotLocked when skill is 0
            // (difficulty 1), which reports string 134 instead of 137.
            if (
                (leOutcome == UWLockRules.Outcome.Fumbled 
                && UWSkillCheck.IsSuccess(UWSkillCheck.Check(piDexterity, PickSavedByDexterity))) 
                 || (leOutcome == UWLockRules.Outcome.NotLocked && liDifficulty == 1))
                leOutcome = UWLockRules.Outcome.Failed;

            var leResult = new UWLockRules.PickResult
            {
                Unlocked = leOutcome == UWLockRules.Outcome.Unlocked,
                Broke = leOutcome == UWLockRules.Outcome.Fumbled,
            };
            switch (leOutcome)
            {
                case UWLockRules.Outcome.NoLock:
                    leResult.MessageIndex = NoLockString;
                    break;
                case UWLockRules.Outcome.Fumbled:
                    leResult.MessageIndex = PickBrokeString;
                    break;
                case UWLockRules.Outcome.NotLocked:
                    leResult.MessageIndex = NotLockedString;
                    break;
                case UWLockRules.Outcome.Unlocked:
                    leResult.MessageIndex = PickSucceededString;
                    break;
                // Covers Failed and any other outcome.
                default:
                    leResult.MessageIndex = PickFailedString;
                    break;
            }
            return leResult;
        }
    }
}
