namespace UWDataImport.UWData
{
    /// <summary>
    /// Where the two games' conversations differ (UWConversationVariantUw1, UWConversationVariantUw2).
    /// </summary>
    public interface IUWConversationVariant
    {
        // A partner who talks whatever his attitude.
        bool AlwaysAnswers(int piWhoami);
        bool DemandGivesIn(int piPlayerScore, int piNpcScore, bool pbAlly);
        bool GivingInLowersAttitude(int piAttitude);
        // A created item joins a stack of its kind the partner carries.
        bool InvCreateJoinsStack { get; }
        bool XObjStuffLinkSpecial { get; }
        int XSkills(IUWConversationHost pIHost, int piSkill, int piValue);
        int XTraps(UWGameSession pOGame, int piVariable, int piValue);
    }
}
