namespace UWDataImport.UWData
{
    /// <summary>
    /// Who triggered a trap.
    /// </summary>
    public readonly struct UWTrapFiring
    {
        /// <summary>True if a creature set the trap off, the player not at all.</summary>
        public readonly bool ByCreature;

        /// <summary>True if a loose thing set it off.</summary>
        public readonly bool ByThing;

        /// <summary>Where the setter stands or falls.</summary>
        public readonly UWSpot SetterSpot;

        /// <summary>
        /// The object index of the setter.
        /// </summary>
        public readonly int SetterIndex;

        /// <summary>How the effects resolve who it was.</summary>
        public UWTrapRules.Setter Opener
        {
            // ByCreature wins over ByThing. The player is the answer only when both are false.
            get { return ByCreature ? UWTrapRules.Setter.Creature : (ByThing ? UWTrapRules.Setter.Thing : UWTrapRules.Setter.Player); }
        }

        /// <summary>
        /// The spot defaults to Nowhere and the setter index to 0.
        /// </summary>
        public UWTrapFiring(bool pbByCreature, bool pbByThing)
            : this(pbByCreature, pbByThing, UWSpot.Nowhere)
        {
        }

        /// <summary>
        /// Nothing ties SetterSpot or SetterIndex to the flags; all four are stored as given.
        /// </summary>
        public UWTrapFiring(bool pbByCreature, bool pbByThing, UWSpot pOSetterSpot, int piSetterIndex = 0)
        {
            ByCreature = pbByCreature;
            ByThing = pbByThing;
            SetterSpot = pOSetterSpot;
            SetterIndex = piSetterIndex;
        }

        /// <summary>The player sets it off.</summary>
        public static UWTrapFiring ByPlayer
        {
            get { return new UWTrapFiring(false, false); }
        }
    }
}
