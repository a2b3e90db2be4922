using UWDataImport.UWData;

/// <summary>
/// The character as the modern interface reads it: the gauges, the flask and status reports, the
/// load and the character sheet.
/// </summary>
public interface IUWModernCharacter
{
    int HitPoints { get; }
    int MaxHitPoints { get; }
    int Mana { get; }
    int MaxMana { get; }
    void DescribeFlask(UWClickRules.FlaskPart pePart);
    void ReportStatus();
    /// <summary>Whether the tables and the player record are there to read.</summary>
    bool IsLoaded { get; }
    int MaxLoad { get; }
    UWCharacterSheet BindSheet(UWCharacterSheet pOSheet);
}
