namespace UWDataImport.UWData
{
    /// <summary>
    /// The skill check: a roll of 0 to RollRange - 1 plus the skill, less the target, read against
    /// the bands of the current rules (combat.skillCheck).
    /// </summary>
    public static class UWSkillCheck
    {
        // The original values; the rules start from these.
        public const int RollRange = 31;
        public const int CriticalFailureAtMost = 2;
        public const int FailureAtMost = 15;
        public const int SuccessAtMost = 28;

        /// <summary>
        /// The outcomes in rising order, so a cast to int gives 0 to 3 and a comparison ranks them.
        /// </summary>
        public enum ResultEnum
        {
            CriticalFailure = 0,
            Failure = 1,
            Success = 2,
            CriticalSuccess = 3,
            // Other names the callers give the same outcomes.
            Fail = Failure,
            CriticalHit = CriticalSuccess
        }

        /// <summary>
        /// Skill 10 against target 10 passes on a roll of 16 or more; skill 25 against 10 passes on
        /// any roll but 0.
        /// </summary>
        public static ResultEnum Check(int piSkill, int piTarget)
        {
            UWRulesCombat.SkillCheckRules lORules = UWRules.Current.Combat.SkillCheck;
            // The roll is drawn the way every die of the game is: a 15-bit draw scaled to the range.
            int liRoll = (int)((long)UWRandom.Next(32768) * lORules.RollRange / 32768);
            return fBand(liRoll + piSkill - piTarget, lORules);
        }

        private static ResultEnum fBand(int piScore, UWRulesCombat.SkillCheckRules pORules)
        {
            if (piScore <= pORules.CriticalFailureAtMost)
            {
                return ResultEnum.CriticalFailure;
            }
            if (piScore <= pORules.FailureAtMost)
            {
                return ResultEnum.Failure;
            }
            return piScore <= pORules.SuccessAtMost ? ResultEnum.Success : ResultEnum.CriticalSuccess;
        }

        public static bool IsSuccess(ResultEnum peResult)
        {
            return peResult >= ResultEnum.Success;
        }
    }
}
