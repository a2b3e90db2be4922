namespace UWDataImport.UWData
{
    /// <summary>
    /// A hard landing as the original has it: the anchors of the impact rules
    /// (UWRulesMotion.ImpactRules), which the landing reads from the rules in force.
    /// </summary>
    public static class UWImpactRules
    {
        // The Acrobat check's target is the impact value times this.
        public const int AcrobatCheckFactor = 2;
        // An Acrobat of this much takes the whole impact away on a passed check.
        public const int AcrobatFull = 30;
        // An impact value above this hurts the player by that value.
        public const int DamageThreshold = 3;
    }
}
