/*
 * Catalogues the locale keys of the help notes, not their text, and each key is resolved through
 * the locale lookup only when a tab draws it. ManualSpellNotes maps spell ids to keys with gaps:
 * ids 5, 6, 17, 18, 25, 31 and 38 have no note. A caller must therefore test for the key first,
 * since the Dictionary indexer throws KeyNotFoundException on a missing id. ManualMantras keeps
 * mantra ids 23 to 25 in a fixed array order, and two named constants give the keys of notes
 * reached by name rather than by id.
 */
using System.Collections.Generic;

/// <summary>
/// The help tabs' content catalogues: the spell and mantra notes. Each note is
/// a locale line resolved at runtime, so every string can be translated.
/// </summary>
public static class UWHelpContent
{
    /// <summary>Per spell-id notes.</summary>
    public static readonly Dictionary<int, string> ManualSpellNotes = new Dictionary<int, string>
    {
        { 0, "help.spells.note.0" },     { 1, "help.spells.note.1" },
        { 2, "help.spells.note.2" },     { 3, "help.spells.note.3" },
        { 4, "help.spells.note.4" },
        { 7, "help.spells.note.7" },     { 8, "help.spells.note.8" },
        { 9, "help.spells.note.9" },
        { 10, "help.spells.note.10" },   { 11, "help.spells.note.11" },
        { 12, "help.spells.note.12" },   { 13, "help.spells.note.13" },
        { 14, "help.spells.note.14" },   { 15, "help.spells.note.15" },
        { 16, "help.spells.note.16" },
        { 19, "help.spells.note.19" },   { 20, "help.spells.note.20" },
        { 21, "help.spells.note.21" },   { 22, "help.spells.note.22" },
        { 23, "help.spells.note.23" },   { 24, "help.spells.note.24" },
        { 26, "help.spells.note.26" },   { 27, "help.spells.note.27" },
        { 28, "help.spells.note.28" },   { 29, "help.spells.note.29" },
        { 30, "help.spells.note.30" },
        { 32, "help.spells.note.32" },   { 33, "help.spells.note.33" },
        { 34, "help.spells.note.34" },   { 35, "help.spells.note.35" },
        { 36, "help.spells.note.36" },   { 37, "help.spells.note.37" },
        { 39, "help.spells.note.39" },   { 40, "help.spells.note.40" },
        { 41, "help.spells.note.41" },   { 42, "help.spells.note.42" },
        { 43, "help.spells.note.43" },   { 44, "help.spells.note.44" },
        { 45, "help.spells.note.45" },   { 46, "help.spells.note.46" },
    };

    /// <summary>Per mantra-id notes.</summary>
    public static readonly KeyValuePair<int, string>[] ManualMantras =
    {
        new KeyValuePair<int, string>(23, "help.mantras.note.combat"),
        new KeyValuePair<int, string>(24, "help.mantras.note.magic"),
        new KeyValuePair<int, string>(25, "help.mantras.note.other"),
    };

    /// <summary>
    /// Being const, this key string is copied into each calling assembly at compile time, so
    /// changing it needs those callers rebuilt.
    /// </summary>
    public const string CupOfWonderNote = "help.mantras.note.cup_of_wonder";
    public const string KeyOfTruthNote = "help.mantras.note.key_of_truth";
}
