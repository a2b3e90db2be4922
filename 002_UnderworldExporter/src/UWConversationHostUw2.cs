using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The gameplay view a conversation acts on (UW2): the world and player vitals and skills.
/// The player file is reached through the current game session.
/// </summary>
public sealed class UWConversationHostUw2 : IUWConversationHost
{
    /// <summary>
    /// Null when no game session is open or it holds no player file; every reader below then falls
    /// back to 0 or false.
    /// </summary>
    static UWPlayerFile fFile => UWGameSession.Current == null ? null : UWGameSession.Current.PlayerFileUw2;

    /// <summary>The world's objects and inventories.</summary>
    public IUWWorld World => UWWorld.Of(UWScene.LevelLoader);

    /// <summary>Whether a player file to read and change is open.</summary>
    public bool HasPlayer => fFile != null;

    /// <summary>The player's hunger.</summary>
    public int PlayerHunger => fFile == null ? 0 : fFile.Record[57];

    /// <summary>The player's current hit points.</summary>
    public int PlayerHitPoints => fFile == null ? 0 : UWPlayerRecordUw2.Vitality(fFile);
    /// <summary>The player's maximum hit points.</summary>
    public int PlayerMaxHitPoints => fFile == null ? 0 : UWPlayerRecordUw2.MaxVitality(fFile);
    /// <summary>The player's current mana.</summary>
    public int PlayerMana => fFile == null ? 0 : UWPlayerRecordUw2.Mana(fFile);
    /// <summary>The player's attack skill, skill number 0.</summary>
    public int PlayerAttack => GetPlayerSkillByNumber(0);
    /// <summary>The player's Strength.</summary>
    public int PlayerStrength => fFile == null ? 0 : UWPlayerRecordUw2.Strength(fFile);
    /// <summary>The player's Dexterity.</summary>
    public int PlayerDexterity => fFile == null ? 0 : UWPlayerRecordUw2.Dexterity(fFile);
    /// <summary>The player's character level.</summary>
    public int PlayerLevel => fFile == null ? 0 : UWPlayerRecordUw2.CharacterLevel(fFile);
    /// <summary>The game clock.</summary>
    public int PlayerClock => fFile == null ? 0 : UWPlayerRecordUw2.GameClock(fFile);

    /// <summary>The player's poison level.</summary>
    public int PlayerPoison => fFile == null ? 0 : UWPlayerRecordUw2.Poison(fFile);

    /// <summary>Whether the player holds their weapon drawn.</summary>
    public bool PlayerWeaponDrawn => fFile != null && UWPlayerRecordUw2.IsWeaponDrawn(fFile);

    /// <summary>
    /// Maps a conversation skill to its record number; enum value 0 reads record skill 2.
    /// </summary>
    public int GetPlayerSkill(UWPlayerData.Skill peSkill)
    {
        // The conversation skills sit two places on in UW2's skill numbering.
        return GetPlayerSkillByNumber((int)peSkill + 2);
    }

    /// <summary>
    /// Reads a skill straight by its record number, 0 (Attack) to 19.
    /// </summary>
    public int GetPlayerSkillByNumber(int piSkillNumber)
    {
        // An out-of-range number reads as 0 instead of throwing, like a missing file.
        if (fFile == null || piSkillNumber < 0 || piSkillNumber > 19)
        {
            return 0;
        }

        return UWPlayerRecordUw2.Skill(fFile, piSkillNumber);
    }

    /// <summary>
    /// Sets a skill by number, 0 (Attack) to 19, writing the record byte
    /// at offset 33 and keeping the live vitals' copy in step.
    /// </summary>
    public void SetPlayerSkillByNumber(int piSkillNumber, int piValue)
    {
        if (fFile != null && piSkillNumber >= 0 && piSkillNumber <= 19)
        {
            // Skill bytes follow one another from offset 33, so skill 19 is byte 52. The cast
            // keeps the low eight bits: 300 is stored as 44.
            fFile.Record[33 + piSkillNumber] = (byte)piValue;
        }

        if (fVitals != null)
        {
            fVitals.Vitals.SetSkillByNumber(piSkillNumber, piValue);
        }
    }

    /// <summary>Raises a skill straight and writes the skills back to the record.</summary>
    public bool TryIncreasePlayerSkill(int piSkillNumber)
    {
        if (fVitals == null)
        {
            return false;
        }

        bool lbRaised = fVitals.Vitals.TryIncreaseSkill(piSkillNumber);
        // Written back even when nothing rose, so the record always matches the live vitals after
        // a call.
        fVitals.WriteSkillsToRecord();
        return lbRaised;
    }

    /// <summary>
    /// Adds a skill point's advance to one skill, spending the point when the skill rose.
    /// </summary>
    public bool AdvancePlayerSkillByPoint(int piWhich)
    {
        // With no points left, nothing is spent or written and the call reports false.
        if (fVitals == null || fVitals.Vitals.SkillPoints <= 0)
        {
            return false;
        }

        bool lbRaised = fVitals.Vitals.GrantSkillAdvance(piWhich);
        // The point is spent only on a real rise; an advance that moved nothing keeps it.
        if (lbRaised)
        {
            fVitals.Vitals.SpendSkillPoint();
        }

        fVitals.WriteSkillsToRecord();
        if (fVitals.Vitals.LogExperience)
        {
            Debug.Log("[Experience] Skill point on " + piWhich
                + (lbRaised ? ": raised to " + GetPlayerSkillByNumber(piWhich)
                : ": nothing rose") + ", " + fVitals.Vitals.SkillPoints + " points left.");
        }

        return lbRaised;
    }

    /// <summary>
    /// Null when either the vitals holder or its vitals are missing, so callers need one check.
    /// </summary>
    static UWVitalsUw2 fVitals => UWVitalsUw2.Current == null || UWVitalsUw2.Current.Vitals == null ? null : UWVitalsUw2.Current;

    /// <summary>
    /// Applies the hunger, hit point, mana, and poison values the conversation engine
    /// returned to the player record.
    /// </summary>
    public void ApplyConversationValues(int piHunger, int piHitPoints, int piMana, int piPoison)
    {
        UWPlayerRecordUw2.SetConversationValues(fFile, piHunger, piHitPoints, piMana, piPoison);
    }

    /// <summary>
    /// Routes the conversation's experience grants through the vitals.
    /// </summary>
    public void ChangeExperience(int piAmount, int piDungeonLevel)
    {
        if (UWVitalsUw2.Current != null && UWVitalsUw2.Current.Vitals != null)
        {
            UWVitalsUw2.Current.Vitals.ChangeExperience(piAmount, piDungeonLevel);
        }
    }

    /// <summary>
    /// Shows an object's look-at readout during a trade.
    /// </summary>
    public string DescribeItem(UWObject pOItem, int piDetail = -1)
    {
        // The readout goes to the screen, so no text is ever returned.
        UWGameScreenUw2.LookInTrade(pOItem, piDetail);
        return null;
    }

    /// <summary>
    /// Shows a line of text in the conversation screen's look box.
    /// </summary>
    public bool ShowLookText(string psText)
    {
        return UWConversationScreenUw2.ShowLook(psText);
    }
}
