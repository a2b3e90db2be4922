namespace UWDataImport.UWData
{
    /// <summary>
    /// The play a conversation acts on: the world, the player's values its variables read and
    /// write, the player's skills, and the look box of the trade. UWConversationHost (UW1) and
    /// UWConversationHostUw2 give it.
    /// </summary>
    public interface IUWConversationHost
    {
        IUWWorld World { get; }
        bool HasPlayer { get; }
        int PlayerHunger { get; }
        int PlayerHitPoints { get; }
        int PlayerMaxHitPoints { get; }
        int PlayerMana { get; }
        int PlayerAttack { get; }
        int PlayerStrength { get; }
        int PlayerDexterity { get; }
        int PlayerLevel { get; }
        int PlayerClock { get; }
        int PlayerPoison { get; }
        bool PlayerWeaponDrawn { get; }
        int GetPlayerSkill(UWPlayerData.Skill peSkill);
        int GetPlayerSkillByNumber(int piSkillNumber);
        void SetPlayerSkillByNumber(int piSkillNumber, int piValue);
        bool TryIncreasePlayerSkill(int piSkillNumber);
        bool AdvancePlayerSkillByPoint(int piWhich);
        // The values the conversation's variables hold at its end, put back into the player.
        void ApplyConversationValues(int piHunger, int piHitPoints, int piMana, int piPoison);
        void ChangeExperience(int piAmount, int piDungeonLevel);
        // The look at a trade good: the text, or null when the host showed it itself.
        string DescribeItem(UWObject pOItem, int piDetail = -1);
        bool ShowLookText(string psText);
    }
}
