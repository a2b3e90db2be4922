namespace UWDataImport.UWData
{
    /// <summary>
    /// The health of a thing that takes blows: its hit points, what it started with, its armour,
    /// defence and resistance bits (UWDamageTypes). A creature's hit points live in its record,
    /// so the brain, the save and this all see one number.
    /// </summary>
    public sealed class UWHealth
    {
        private int miHealth;
        private UWCritterRecord mORecord;

        public UWHealth(int piHealth, int piArmour = 0, int piDefence = 0, int piResistances = 0)
        {
            miHealth = piHealth < 0 ? 0 : piHealth;
            InitialHealth = miHealth;
            MaxHealth = miHealth;
            Armour = piArmour;
            Defence = piDefence;
            Resistances = piResistances;
        }

        // The hit points at the start, kept for the save.
        public int InitialHealth { get; private set; }
        public int MaxHealth { get; set; }
        public int Armour { get; set; }
        public int Defence { get; set; }
        public int Resistances { get; set; }

        public int CurrentHealth => mORecord != null ? mORecord.HitPoints : miHealth;

        public bool IsDepleted => CurrentHealth <= 0;

        /// <summary>From now on the record holds the hit points; what it holds counts as the start.</summary>
        public void KeepHitPointsIn(UWCritterRecord pORecord)
        {
            mORecord = pORecord;
            if (pORecord == null)
            {
                return;
            }
            InitialHealth = pORecord.HitPoints;
            if (MaxHealth < InitialHealth)
            {
                MaxHealth = InitialHealth;
            }
        }

        public void SetCurrentHealth(int piHealth)
        {
            int liHealth = piHealth < 0 ? 0 : piHealth;
            if (mORecord != null)
            {
                mORecord.HitPoints = liHealth;
            }
            else
            {
                miHealth = liHealth;
            }
        }

        /// <summary>Takes damage off the hit points, never below 0, and returns what is left.</summary>
        public int TakeDamage(int piDamage)
        {
            if (piDamage > 0)
            {
                SetCurrentHealth(CurrentHealth - piDamage);
            }
            return CurrentHealth;
        }
    }
}
