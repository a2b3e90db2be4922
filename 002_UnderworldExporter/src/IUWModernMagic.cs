using System.Collections.Generic;
using UWDataImport.UWData;

/// <summary>
/// The magic as the modern interface reads it: the active spells, the runes carried, the rune
/// shelf and casting.
/// </summary>
public interface IUWModernMagic
{
    /// <summary>Moves whenever the active spells change.</summary>
    int ActiveSpellVersion { get; }
    int ActiveSpellCount { get; }
    /// <summary>The active spell's picture; -1 for none.</summary>
    int ActiveSpellPicture(int piSlot);
    string ActiveSpellText(int piSlot);
    void DescribeActiveSpell(int piSlot);
    void CancelActiveSpell(int piSlot);
    /// <summary>Whether the runes are there to be used.</summary>
    bool IsReady { get; }
    bool IsHeldByAnotherInput { get; }
    int RuneCount { get; }
    int RuneObject(int piRune);
    bool HasRune(int piRune);
    bool HasRunes(int piSequence);
    int Circle { get; }
    UWSpellCasting.CastCheckEnum CastCheck(int piSequence);
    /// <summary>The runes on the shelf; null while there are no runes.</summary>
    IReadOnlyList<int> Shelf { get; }
    void AddToShelf(int piRune);
    void PutOnShelf(IReadOnlyList<int> pORunes);
    void ClearShelf();
    void LookAtRune(int piRune);
    void CastShelf();
    void CastSequence(int piSequence);
    UWTexture SpellPicture(int piSequence);
    /// <summary>One bit per hidden spell the player may be shown.</summary>
    int ShownHiddenSpells { get; }
}
