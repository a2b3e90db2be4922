using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Rune magic's words: a spell is up to three runes of 24, packed five bits each with the
    /// first rune highest (24 and up is an empty place), and names an effect by its major class
    /// and minor. The minor keeps the effect in its low six bits and, above them, the stability
    /// class of a lasting spell or the target type of an area spell.
    /// </summary>
    public static class UWRunicMagic
    {
        /// <summary>One spell of a game's list.</summary>
        public readonly struct Spell
        {
            /// <summary>The place in the list; -1 for a spell made up by the code.</summary>
            public readonly int Index;
            public readonly int MajorClass;
            public readonly int MinorClass;
            /// <summary>The runes, as GetSequence packs them.</summary>
            public readonly int Sequence;

            public Spell(int piIndex, int piMajorClass, int piMinorClass, int piSequence)
            {
                Index = piIndex;
                MajorClass = piMajorClass;
                MinorClass = piMinorClass;
                Sequence = piSequence;
            }
        }

        /// <summary>The original value; the rules start from it (magic.manaPerCircle).</summary>
        public const int ManaPerCircle = 3;

        public const int RuneCount = 24;
        /// <summary>The value of an empty rune place.</summary>
        public const int NoRune = 24;

        // The major classes the casting code names.
        public const int MagicClassProjectile = 5;
        public const int MagicClassArea = 6;
        public const int MagicClassTarget = 7;
        public const int MagicClassShield = 8;
        public const int MagicClassWord = 11;
        /// <summary>The summon-and-shield class's minor that answers a hit taken.</summary>
        public const int ShieldSummonTakenHit = 6;

        private const int EffectMask = 0x3F;
        private const int ClassShift = 6;
        private const int FirstSpellProjectile = 20;
        /// <summary>The ranged type OBJECTS.DAT gives a missile fired by nothing but a spell.</summary>
        private const int FiredByNothing = 192;
        /// <summary>Icon rows: the lasting classes 0..4, then the word spells.</summary>
        private const int IconsPerRow = 16;
        private const int WordIconRow = 5;

        /// <summary>The projectiles of the first game's missile spells, by effect minor from 1.</summary>
        private static readonly int[] miProjectiles = { 23, 21, 20 };

        /// <summary>
        /// The first game's spells, six places to a circle: the place over six is the circle less
        /// one. Each spell's classes are the second game's for the same runes where it has them.
        /// </summary>
        public static readonly IReadOnlyList<Spell> FirstGameSpells = new[]
        {
            // Circle 1.
            new Spell(0, 8, 1, GetSequence(8, 12, 23)), new Spell(1, 0, 131, GetSequence(8, 11, NoRune)),
            new Spell(2, 5, 1, GetSequence(14, 9, NoRune)), new Spell(3, 2, 2, GetSequence(1, 8, 18)),
            new Spell(4, 3, 66, GetSequence(18, 7, NoRune)),
            // Circle 2.
            new Spell(6, 7, 1, GetSequence(16, 2, NoRune)), new Spell(7, 11, 5, GetSequence(22, 12, NoRune)),
            new Spell(8, 4, 2, GetSequence(8, 1, 12)), new Spell(9, 8, 4, GetSequence(8, 9, NoRune)),
            new Spell(10, 1, 2, GetSequence(17, 3, 15)),
            // Circle 3.
            new Spell(12, 3, 67, GetSequence(1, 18, 11)), new Spell(13, 5, 2, GetSequence(14, 6, NoRune)),
            new Spell(14, 0, 133, GetSequence(16, 11, NoRune)), new Spell(15, 11, 0, GetSequence(17, 19, 15)),
            new Spell(16, 11, 4, GetSequence(18, 9, NoRune)),
            // Circle 4.
            new Spell(18, 4, 4, GetSequence(8, 12, NoRune)), new Spell(19, 1, 3, GetSequence(7, 15, NoRune)),
            new Spell(20, 7, 4, GetSequence(13, 12, NoRune)), new Spell(21, 7, 10, GetSequence(0, 9, NoRune)),
            new Spell(22, 3, 70, GetSequence(18, 5, NoRune)),
            // Circle 5.
            new Spell(24, 11, 6, GetSequence(0, 13, NoRune)), new Spell(25, 5, 3, GetSequence(15, 5, NoRune)),
            new Spell(26, 3, 5, GetSequence(6, 18, 15)), new Spell(27, 7, 11, GetSequence(14, 22, 23)),
            new Spell(28, 7, 12, GetSequence(4, 23, NoRune)),
            // Circle 6.
            new Spell(30, 0, 134, GetSequence(21, 8, 11)), new Spell(31, 11, 10, GetSequence(21, 17, 15)),
            new Spell(32, 4, 15, GetSequence(21, 8, 12)), new Spell(33, 7, 5, GetSequence(0, 4, 15)),
            new Spell(34, 11, 8, GetSequence(14, 15, 23)),
            // Circle 7.
            new Spell(36, 7, 3, GetSequence(8, 12, 17)), new Spell(37, 6, 131, GetSequence(21, 0, 22)),
            new Spell(38, 1, 5, GetSequence(21, 7, 15)), new Spell(39, 3, 68, GetSequence(21, 18, 11)),
            new Spell(40, 6, 129, GetSequence(14, 0, 16)), new Spell(41, 6, 66, GetSequence(21, 14, 6)),
            // Circle 8.
            new Spell(42, 6, 132, GetSequence(5, 7, NoRune)), new Spell(43, 11, 11, GetSequence(0, 19, NoRune)),
            new Spell(44, 2, 69, GetSequence(8, 21, 18)), new Spell(45, 11, 7, GetSequence(14, 15, 22)),
            new Spell(46, 11, 9, GetSequence(21, 15, 23)), new Spell(47, 11, 12, GetSequence(21, 10, 2))
        };

        /// <summary>Packs three runes, the first highest; a rune of 24 or more is an empty place.</summary>
        public static int GetSequence(int piFirst, int piSecond, int piThird)
        {
            return (fPlace(piFirst) << 10) | (fPlace(piSecond) << 5) | fPlace(piThird);
        }

        private static int fPlace(int piRune)
        {
            return piRune >= 0 && piRune < RuneCount ? piRune : NoRune;
        }

        /// <summary>The running game's spell with these runes; without a session the first game's.</summary>
        public static bool TryGetSpell(int piSequence, out Spell pOSpell)
        {
            IReadOnlyList<Spell> lOSpells = UWGameSession.Current != null && UWGameSession.Current.Game != null
                ? UWGameSession.Current.Game.Magic.Spells
                : FirstGameSpells;
            return TryGetSpell(piSequence, lOSpells, out pOSpell);
        }

        /// <summary>The spell of a list with these runes; the runes must match place for place.</summary>
        public static bool TryGetSpell(int piSequence, IReadOnlyList<Spell> pOSpells, out Spell pOSpell)
        {
            int liSequence = GetSequence((piSequence >> 10) & 31, (piSequence >> 5) & 31, piSequence & 31);
            foreach (Spell lOSpell in pOSpells)
            {
                // Table spells without runes (Sequence 0 would be An An An) are never cast by runes.
                if (lOSpell.Sequence == liSequence && lOSpell.Sequence != GetSequence(NoRune, NoRune, NoRune))
                {
                    pOSpell = lOSpell;
                    return true;
                }
            }

            pOSpell = default(Spell);
            return false;
        }

        /// <summary>The effect of a minor, without its stability or target bits.</summary>
        public static int GetEffectMinor(int piMinorClass)
        {
            return piMinorClass & EffectMask;
        }

        /// <summary>A lasting spell's stability class: 0 short, 1 medium, 2 and up long.</summary>
        public static int GetStabilityClass(int piMinorClass)
        {
            return (piMinorClass >> ClassShift) & 3;
        }

        /// <summary>An area spell's target type: the bits above the effect, kept in place as the
        /// area walk's types are.</summary>
        public static int GetAreaTargetType(int piMinorClass)
        {
            return piMinorClass & (3 << ClassShift);
        }

        /// <summary>The first game's projectile for a missile effect, from 1; -1 for none.</summary>
        public static int GetProjectileId(int piEffectMinor)
        {
            return piEffectMinor >= 1 && piEffectMinor <= miProjectiles.Length ? miProjectiles[piEffectMinor - 1] : -1;
        }

        /// <summary>The animation a spell projectile leaves where it strikes; -1 for none.</summary>
        public static int GetProjectileImpactId(int piProjectileId)
        {
            switch (piProjectileId)
            {
                case 20:
                case 28:
                    return UWAreaSpellRules.ExplosionEffectObjectId;
                case 21:
                    return UWAreaSpellRules.LightningEffectObjectId;
                case 22:
                    return UWAreaSpellRules.SplashEffectObjectId;
                case 23:
                    return UWAreaSpellRules.SpellEffectObjectId;
                case 27:
                    return UWAreaSpellRules.FrostEffectObjectId;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// The damage a projectile deals by kind: a missile any launcher fires hurts as a missile,
        /// and the spells' own as fire, lightning, poison or plain magic.
        /// </summary>
        public static int GetProjectileDamageType(int piProjectileId, UWObjectProperties pOProperties)
        {
            if (pOProperties != null && piProjectileId >= UWObjectProperties.FirstRangedId
                && piProjectileId < UWObjectProperties.FirstRangedId + UWObjectProperties.RangedCount
                && pOProperties.GetRangedType(piProjectileId) != FiredByNothing && piProjectileId < FirstSpellProjectile)
            {
                return UWDamageTypes.Missile;
            }

            switch (piProjectileId)
            {
                case 20:
                case 28:
                    return UWDamageTypes.Fire;
                case 21:
                    return UWDamageTypes.LightningBolt;
                case 22:
                    return UWDamageTypes.Poison;
                default:
                    return piProjectileId >= FirstSpellProjectile ? UWDamageTypes.Magic : UWDamageTypes.Missile;
            }
        }

        /// <summary>The spell-icon sheet's picture of an effect; -1 for a class without icons.</summary>
        public static int GetIconIndex(int piMajorClass, int piMinorClass)
        {
            int liRow = piMajorClass >= 0 && piMajorClass <= 4 ? piMajorClass : piMajorClass == MagicClassWord ? WordIconRow : -1;
            return liRow < 0 ? -1 : liRow * IconsPerRow + (GetEffectMinor(piMinorClass) & (IconsPerRow - 1));
        }
    }
}
