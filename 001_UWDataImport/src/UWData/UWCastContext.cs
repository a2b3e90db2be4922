namespace UWDataImport.UWData
{
    /// <summary>
    /// Who is casting a spell.
    /// </summary>
    public readonly struct UWCastContext
    {
        /// <summary>True if a creature cast, the player not at all.</summary>
        public readonly bool ByCreature;

        /// <summary>The object index of the caster, for a creature.</summary>
        public readonly int CreatureIndex;

        /// <summary>Where the caster stands or hovers.</summary>
        public readonly UWSpot CasterSpot;

        /// <summary>
        /// The caster's heading, 0..255.
        /// </summary>
        public readonly int CasterHeading;

        /// <summary>The attacker index: the creature's, or 1 for the player.</summary>
        public int AttackerIndex
        {
            // The player always reports 1, whatever CreatureIndex holds. A creature's index is
            // used as given.
            get { return ByCreature ? CreatureIndex : 1; }
        }

        private UWCastContext(bool pbByCreature, int piCreatureIndex, UWSpot pOSpot, int piHeading)
        {
            ByCreature = pbByCreature;
            CreatureIndex = piCreatureIndex;
            CasterSpot = pOSpot;
            CasterHeading = piHeading;
        }

        /// <summary>The player casts.</summary>
        public static UWCastContext ThePlayer
        {
            // The player carries no spot or heading here: the spot is Nowhere and the heading is
            // 0.
            get { return new UWCastContext(false, 0, UWSpot.Nowhere, 0); }
        }

        /// <summary>A creature casts.</summary>
        public static UWCastContext Creature(int piCreatureIndex, UWSpot pOSpot, int piHeading)
        {
            // The heading is masked to its low 8 bits, keeping it in 0..255. For example, 260
            // becomes 4 and -1 becomes 255.
            return new UWCastContext(true, piCreatureIndex, pOSpot, piHeading & 255);
        }
    }
}
