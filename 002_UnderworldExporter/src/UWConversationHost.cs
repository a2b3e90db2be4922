using UWDataImport.UWData;

/// <summary>
/// The gameplay view a conversation acts on (UW1): the world, and the player's vitals and skills
/// as the scene's character holds them. The look at a trade good is handed to the conversation
/// window.
/// </summary>
public sealed class UWConversationHost : IUWConversationHost
{
    /// <summary>
    /// Null when the scene has no character yet; every reader below then falls back to 0 or false.
    /// </summary>
    static UWPlayerVitals fVitals => UWScene.Character != null ? UWScene.Character.Vitals : null;

    /// <summary>The world's objects and inventories.</summary>
    public IUWWorld World => UWWorld.Of(UWScene.LevelLoader);

    public bool HasPlayer => fVitals != null;

    public int PlayerHunger => fVitals == null ? 0 : fVitals.Hunger;
    public int PlayerHitPoints => fVitals == null ? 0 : fVitals.CurrentHP;
    public int PlayerMaxHitPoints => fVitals == null ? 0 : fVitals.MaxHP;
    public int PlayerMana => fVitals == null ? 0 : fVitals.CurrentMana;
    public int PlayerAttack => fVitals == null ? 0 : fVitals.Attack;
    public int PlayerStrength => fVitals == null ? 0 : fVitals.Strength;
    public int PlayerDexterity => fVitals == null ? 0 : fVitals.Dexterity;
    public int PlayerLevel => fVitals == null ? 0 : fVitals.Level;
    public int PlayerClock => fVitals == null ? 0 : fVitals.ClockValue;
    public int PlayerPoison => fVitals == null ? 0 : fVitals.Poison;

    /// <summary>The first game draws its weapon by going into combat mode.</summary>
    public bool PlayerWeaponDrawn => UWScene.Interaction != null && UWScene.Interaction.IsCombatModeActive;

    public int GetPlayerSkill(UWPlayerData.Skill peSkill)
    {
        return fVitals == null ? 0 : fVitals.GetSkill(peSkill);
    }

    /// <summary>A skill by its record number, 0 (Attack) to 19.</summary>
    public int GetPlayerSkillByNumber(int piSkillNumber)
    {
        return fVitals == null ? 0 : fVitals.GetSkillByNumber(piSkillNumber);
    }

    public void SetPlayerSkillByNumber(int piSkillNumber, int piValue)
    {
        if (fVitals != null) fVitals.SetSkillByNumber(piSkillNumber, piValue);
    }

    public bool TryIncreasePlayerSkill(int piSkillNumber)
    {
        return fVitals != null && fVitals.TryIncreaseSkill(piSkillNumber);
    }

    /// <summary>A skill point's advance, the point spent only when the skill rose.</summary>
    public bool AdvancePlayerSkillByPoint(int piWhich)
    {
        if (fVitals == null || fVitals.SkillPoints <= 0) return false;
        bool lbRaised = fVitals.GrantSkillAdvance(piWhich);
        if (lbRaised) fVitals.SpendSkillPoint();
        return lbRaised;
    }

    public void ApplyConversationValues(int piHunger, int piHitPoints, int piMana, int piPoison)
    {
        if (fVitals != null) fVitals.ApplyConversationValues(piHunger, piHitPoints, piMana, piPoison);
    }

    public void ChangeExperience(int piAmount, int piDungeonLevel)
    {
        if (fVitals != null) fVitals.ChangeExperience(piAmount, piDungeonLevel);
    }

    /// <summary>The look's text for the conversation window to show.</summary>
    public string DescribeItem(UWObject pOItem, int piDetail = -1)
    {
        UWDataImport.DataImport loData = UWScene.Interaction != null ? UWScene.Interaction.GameData : null;
        IUWWorld loWorld = World;
        return UWItemDescriptions.DescribeItem(pOItem, loData, GetPlayerSkill(UWPlayerData.Skill.Lore),
            loWorld != null && loWorld.Level != null ? loWorld.Level.Masterlist : null, piDetail);
    }

    public bool ShowLookText(string psText)
    {
        UWConversationController loController = UWScene.ConversationController;
        if (loController == null || !loController.IsOpen) return false;
        loController.ShowLookText(psText);
        return true;
    }
}
