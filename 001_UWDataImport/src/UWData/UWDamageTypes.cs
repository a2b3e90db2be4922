namespace UWDataImport.UWData {
    /// <summary>
    /// Damage types and how a character's resistance bits turn into points.
    /// </summary>
    public static class UWDamageTypes {
        public const int None = 0;
        public const int Magic = 3;
        public const int Physical = 4;
        public const int Fire = 11;
        /// <summary>The ordinary fire a strike asks for.</summary>
        public const int PlainFire = 8;
        public const int Poison = 16;
        public const int LightningBolt = 35;
        /// <summary>Missile damage.</summary>
        public const int Missile = 64;
        /// <summary>
        /// IsUndead tests this bit among the resistance bits.
        /// </summary>
        public const int UndeadTest = 0x80;

        /// <summary>The bits the magic types roll between.</summary>
        private const int MagicBits = 3;

        /// <summary>
        /// How much of `piBaseDamage` the player keeps when `piDamageType` meets
        /// `piResistances`, and therefore how many hit points a caller should
        /// actually take -- 0 means resisted.
        /// </summary>
        public static int Scale(int piResistances, int piBaseDamage, int piDamageType) {
            // Type None never looks at the resistances.
            if (piDamageType == None) {
                return piBaseDamage;
            }
            // With no shared bit, the running game's combat rules decide, so a session must exist
            // here.
            if ((piResistances & piDamageType) == 0) {
                return UWGameSession.Current.Game.Combat.Unresisted(piResistances, piBaseDamage, piDamageType);
            }
            // Types carrying magic bits make one roll first; a larger value in the resister's low
            // two bits resists more rolls.
            if ((piDamageType & MagicBits) != 0) {
                // One roll against the magic bits, then onward with the rest
                // of the type.
                if (UWRandom.Next(0, MagicBits) < (piResistances & MagicBits)) {
                    return 0;
                }
                // Fire 11 is 8 | 3, so after the roll lets it through only bit 8 is tested. Magic
                // 3 leaves 0, which means full damage.
                piDamageType &= ~MagicBits;
            }
            return (piResistances & piDamageType) != 0 ? 0 : piBaseDamage;
        }

        public static bool IsUndead(int piResistances) {
            return (piResistances & UndeadTest) != 0;
        }
    }
}
