namespace UWDataImport.UWData;

using System;
using UWDataImport;

/// <summary>
/// Gating and overlap helpers for the creature pass.
/// </summary>
public static class UWCreaturePass
{
    public static System.Func<bool> EnabledSource { get; set; }

    /// <summary>
    /// False while no source is set, so the pass stays off until a caller supplies one.
    /// </summary>
    public static bool Enabled => EnabledSource != null && EnabledSource();

    public const int LevelUw2 = 0;

    /// <summary>Only UW2 applies the rule, and only on the rule's own level.</summary>
    public static bool WorksOn(UWGame peGame, int piLevel, int piRuleLevel)
        => peGame == UWGame.Uw2 && piLevel == piRuleLevel;

    public static bool IsPeaceful(int piGoal, int piGTarg, int piAttitude, bool pbAlly)
        => !UWClickRules.IsAgainstThePlayer(piGoal, piGTarg, piAttitude, pbAlly);

    /// <summary>True when the creature lies within the combined radius of both bodies on each axis.</summary>
    public static bool Overlap(int piPlayerX8, int piPlayerY8, int piPlayerRadius, int piCreatureX8, int piCreatureY8, int piCreatureRadius)
    {
        // Only the low three bits of each radius count, and the creature's drops by one, floored
        // at zero. Player 2 with creature 3 gives range 4.
        int lPlayerRange = (piPlayerRadius & 0x7) + Math.Max((piCreatureRadius & 0x7) - 1, 0);

        return Math.Abs(piPlayerX8 - piCreatureX8) <= lPlayerRange
             && Math.Abs(piPlayerY8 - piCreatureY8) <= lPlayerRange;
    }
}
