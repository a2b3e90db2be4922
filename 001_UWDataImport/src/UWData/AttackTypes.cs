namespace UWDataImport.UWData
{
    /// <summary>
    /// The kind of swing the player's weapon makes. The first three are the rows of the weapon's
    /// swing art, in the order of UWCombat.AttackKind; Swing and Thrust are the same swings under
    /// the names the view uses.
    /// </summary>
    public enum AttackTypes
    {
        Slash = 0,
        Hack = 1,
        Stab = 2,
        Ready = 3,
        // A blow that resolves nothing: the weapon is shown but strikes no one.
        Blow = 4,
        Swing = Slash,
        Thrust = Stab,
    }
}
