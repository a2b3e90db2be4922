/*
 * Two stateless implementations of IUWConversationVariant give the first and second game their own
 * conversation rules: which speakers always answer, how demands and attitude resolve,
 * inventory-stacking and object-link flags, and the skill and trap-variable calls. XSkills works
 * through the IUWConversationHost player. XTraps stores values in session variables for UW1 and in
 * the UW2 player record for UW2. Both calls first write or raise when the value qualifies, then
 * return what is stored, so any other value acts as a plain read.
 */
namespace UWDataImport.UWData
{
    // UW1-only conversation behavior.
    public sealed class UWConversationVariantUw1 : IUWConversationVariant
    {
        // UW1-specific always-answer actors.
        private const int AlwaysTalksWhoami = 22;
        private const int RodrickWhoami = 142;
        private const int TyballWhoami = 231;

        /// <summary>
        /// Passing exactly this value to XSkills raises the skill through the host instead of
        /// setting it to a number.
        /// </summary>
        private const int SkillIncrease = 10000;
        private const int MaxSkillValue = 30;
        private const int XTrapsLargestValue = 63;

        public bool AlwaysAnswers(int piWhoami)
        {
            return piWhoami == AlwaysTalksWhoami
                || piWhoami == RodrickWhoami
                || piWhoami == TyballWhoami;
        }

        public bool DemandGivesIn(int piPlayerScore, int piNpcScore, bool pbAlly)
        {
            // An ally always gives in regardless of score, so player 3 against NPC 5 yields true
            // only when pbAlly is set.
            return piPlayerScore > piNpcScore
                || pbAlly;
        }

        public bool GivingInLowersAttitude(int piAttitude)
        {
            // Any positive attitude counts here, while UW2 needs more than 1, so attitude 1 is
            // lowered in UW1 but not in UW2.
            return piAttitude > 0;
        }

        public bool InvCreateJoinsStack
        {
            get
            {
                return true;
            }
        }

        public bool XObjStuffLinkSpecial
        {
            get
            {
                return true;
            }
        }

        public int XSkills(IUWConversationHost pIHost, int piSkill, int piValue)
        {
            // With no host or no player there is no skill to read, so 0 comes back and nothing
            // changes.
            if (pIHost == null || pIHost.HasPlayer == false)
            {
                return 0;
            }

            if (piValue == SkillIncrease)
            {
                pIHost.TryIncreasePlayerSkill(piSkill);
            }
            else if (piValue >= 0 && piValue <= MaxSkillValue)
            {
                pIHost.SetPlayerSkillByNumber(piSkill, piValue);
            }

            return pIHost.GetPlayerSkillByNumber(piSkill);
        }

        public int XTraps(UWGameSession pOGame, int piVariable, int piValue)
        {
            if (piVariable < 0)
            {
                // A negative variable index returns 0 before the session is touched.
                return 0;
            }

            // Only 0 through 63 are stored, so 64 or -1 leaves the variable as it was and its
            // current value is returned.
            if (piValue >= 0 && piValue <= XTrapsLargestValue)
            {
                pOGame.Variables.Set(piVariable, piValue);
            }

            return pOGame.Variables.Get(piVariable);
        }
    }

    // UW2-only conversation behavior.
    public sealed class UWConversationVariantUw2 : IUWConversationVariant
    {
        // UW2-specific always-answer actor.
        private const int AlwaysTalksWhoami = 140;

        // UW2 variable limit.
        private const int MaxVariable = 1023;

        public bool AlwaysAnswers(int piWhoami)
        {
            return piWhoami == AlwaysTalksWhoami;
        }

        public bool DemandGivesIn(int piPlayerScore, int piNpcScore, bool pbAlly)
        {
            return piPlayerScore > piNpcScore;
        }

        public bool GivingInLowersAttitude(int piAttitude)
        {
            return piAttitude > 1;
        }

        public bool InvCreateJoinsStack
        {
            get
            {
                return false;
            }
        }

        public bool XObjStuffLinkSpecial
        {
            get
            {
                return false;
            }
        }

        public int XSkills(IUWConversationHost pIHost, int piSkill, int piValue)
        {
            if (pIHost == null)
            {
                return 0;
            }

            // Only AdvanceByPoint returns a 1 or 0 success flag instead of the skill value, and
            // any unlisted category falls through to a plain read.
            switch (UWConversationRulesUw2.SkillCall(piValue))
            {
                case UWConversationRulesUw2.SkillCallEnum.AdvanceByPoint:
                    return pIHost.AdvancePlayerSkillByPoint(piSkill) ? 1 : 0;
                case UWConversationRulesUw2.SkillCallEnum.RaiseWithoutPoint:
                    pIHost.TryIncreasePlayerSkill(piSkill);
                    break;
                case UWConversationRulesUw2.SkillCallEnum.Set:
                    pIHost.SetPlayerSkillByNumber(piSkill, piValue);
                    break;
            }

            return pIHost.GetPlayerSkillByNumber(piSkill);
        }

        public int XTraps(UWGameSession pOGame, int piVariable, int piValue)
        {
            // The range check covers only the value, not the variable index, and a null session
            // passes a null record on to UWPlayerRecordUw2.
            if (piValue >= 0 && piValue <= MaxVariable)
            {
                UWPlayerRecordUw2.SetNumbered(pOGame != null ? pOGame.PlayerFileUw2 : null, piVariable, piValue);
            }

            return UWPlayerRecordUw2.GetNumbered(pOGame != null ? pOGame.PlayerFileUw2 : null, piVariable);
        }
    }
}
