/*
 * Answers the second game's side of IUWMagicVariant. It provides a fixed table of sixty-nine
 * spells, decodes spell numbers that carry class bits, reports which classes and minors have
 * working rules, and chooses the sounds and messages of a cast. TryApplyOwn passes the extra,
 * special, area and summon classes to their rule classes. It returns false for every other class,
 * so the caller resolves those. GateTravelLevel, TryApplyOwn, GateTravelTo and AfterArmageddon
 * cast the host to IUWSpellHostUw2 to reach the player record, which holds the moonstone level,
 * rune bag and armageddon state.
 */
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The second game's magic: its spell table, packed spells, eight spells per circle, the
    /// cast sounds and messages, and the restrictions on casting.
    /// </summary>
    public sealed class UWMagicVariantUw2 : IUWMagicVariant
    {
        /// <summary>
        /// Eight levels per world. The same value is returned as the number of spells per circle.
        /// </summary>
        private const int LevelsPerWorld = 8;
        /// <summary>
        /// Matches the six projectile ids and the class 5 minors 1..6 that IsBuilt accepts.
        /// </summary>
        public const int LastMissile = 6;
        private const int LastCircleInBritannia = 3;
        private const int FailStrings = 226;
        private const int NotReadyString = 12;
        private const int HealedMessage = 293;
        /// <summary>
        /// A sound id meaning silence; PlayCastSound skips it.
        /// </summary>
        private const int NoSound = 255;
        /// <summary>
        /// Classes up to this one count as built unless a case in IsBuilt decides otherwise.
        /// </summary>
        private const int LastLastingOrHealClass = 4;
        private const int IronFleshMinor = 5;
        private const int DjinnMudStage = 4;
        private const int DjinnGlazedStage = 5;
        private const int GlazeString = 336;
        /// <summary>
        /// Bits 6 and 7 (0xC0) of a spell number mark it as packed. Their value, 1..3, is added to
        /// PackedSpellFirstClass.
        /// </summary>
        public const int PackedSpellBits = 192;
        public const int PackedSpellFirstClass = 12;

        /// <summary>
        /// Each entry's first value equals its position in the array, from 0 to 68.
        /// </summary>
        private static readonly UWRunicMagic.Spell[] mOSpells = new UWRunicMagic.Spell[]
        {
            new UWRunicMagic.Spell(0, 8, 1, 8599), new UWRunicMagic.Spell(1, 3, 1, 1480), new UWRunicMagic.Spell(2, 5, 1, 14648), new UWRunicMagic.Spell(3, 2, 2, 1298), new UWRunicMagic.Spell(4, 7, 13, 22840),
            new UWRunicMagic.Spell(5, 0, 131, 8568), new UWRunicMagic.Spell(6, 1, 6, 20591), new UWRunicMagic.Spell(7, 11, 3, 1732), new UWRunicMagic.Spell(8, 7, 1, 16472), new UWRunicMagic.Spell(9, 3, 10, 16386),
            new UWRunicMagic.Spell(10, 5, 5, 15049), new UWRunicMagic.Spell(11, 4, 2, 8236), new UWRunicMagic.Spell(12, 8, 2, 8361), new UWRunicMagic.Spell(13, 1, 2, 17519), new UWRunicMagic.Spell(14, 1, 1, 20984),
            new UWRunicMagic.Spell(15, 11, 13, 16791), new UWRunicMagic.Spell(16, 7, 0, 9624), new UWRunicMagic.Spell(17, 11, 6, 440), new UWRunicMagic.Spell(18, 7, 8, 302), new UWRunicMagic.Spell(19, 5, 2, 14552),
            new UWRunicMagic.Spell(20, 0, 133, 16760), new UWRunicMagic.Spell(21, 6, 133, 322), new UWRunicMagic.Spell(22, 11, 0, 18031), new UWRunicMagic.Spell(23, 1, 68, 24056), new UWRunicMagic.Spell(24, 6, 135, 8197),
            new UWRunicMagic.Spell(25, 4, 4, 8600), new UWRunicMagic.Spell(26, 3, 11, 13623), new UWRunicMagic.Spell(27, 7, 10, 312), new UWRunicMagic.Spell(28, 3, 70, 18616), new UWRunicMagic.Spell(29, 2, 67, 8792),
            new UWRunicMagic.Spell(30, 7, 7, 22936), new UWRunicMagic.Spell(31, 3, 5, 6735), new UWRunicMagic.Spell(32, 1, 3, 20719), new UWRunicMagic.Spell(33, 5, 3, 15544), new UWRunicMagic.Spell(34, 7, 11, 15063),
            new UWRunicMagic.Spell(35, 7, 12, 4856), new UWRunicMagic.Spell(36, 7, 2, 76), new UWRunicMagic.Spell(37, 8, 3, 8809), new UWRunicMagic.Spell(38, 7, 9, 18007), new UWRunicMagic.Spell(39, 11, 8, 14839),
            new UWRunicMagic.Spell(40, 7, 3, 16950), new UWRunicMagic.Spell(41, 6, 66, 21958), new UWRunicMagic.Spell(42, 0, 134, 21771), new UWRunicMagic.Spell(43, 7, 15, 22063), new UWRunicMagic.Spell(44, 4, 15, 21772),
            new UWRunicMagic.Spell(45, 3, 68, 22091), new UWRunicMagic.Spell(46, 13, 7, 22680), new UWRunicMagic.Spell(47, 7, 5, 143), new UWRunicMagic.Spell(48, 6, 131, 21526), new UWRunicMagic.Spell(49, 7, 14, 21975),
            new UWRunicMagic.Spell(50, 6, 129, 14352), new UWRunicMagic.Spell(51, 6, 134, 9464), new UWRunicMagic.Spell(52, 8, 5, 10252), new UWRunicMagic.Spell(53, 11, 9, 22007), new UWRunicMagic.Spell(54, 11, 1, 21655),
            new UWRunicMagic.Spell(55, 8, 6, 14822), new UWRunicMagic.Spell(56, 6, 132, 5368), new UWRunicMagic.Spell(57, 1, 5, 21743), new UWRunicMagic.Spell(58, 11, 11, 632), new UWRunicMagic.Spell(59, 2, 69, 8882),
            new UWRunicMagic.Spell(60, 11, 2, 21912), new UWRunicMagic.Spell(61, 11, 7, 14838), new UWRunicMagic.Spell(62, 7, 6, 21804), new UWRunicMagic.Spell(63, 11, 12, 21826),

            new UWRunicMagic.Spell(64, 6, 5, 25368), new UWRunicMagic.Spell(65, 5, 4, 25368), new UWRunicMagic.Spell(66, 11, 13, 25368), new UWRunicMagic.Spell(67, 10, 3, 25368), new UWRunicMagic.Spell(68, 10, 9, 25368)
        };

        /// <summary>The projectile object ids, indexed by effect minor from one.</summary>
        private static readonly int[] miProjectiles = new int[]
        {
            23, 21, 20, 22, 27, 28
        };

        public IReadOnlyList<UWRunicMagic.Spell> Spells
        {
            // Returns the array itself as a read-only list, so every get yields the same instance.
            get { return mOSpells; }
        }

        public bool TryUnpackSpell(int piSpell, out UWRunicMagic.Spell pOSpell)
        {
            pOSpell = default(UWRunicMagic.Spell);

            // A number with neither bit 6 nor bit 7 set is not packed and comes back with the
            // default spell.
            if ((piSpell & PackedSpellBits) == 0)
            {
                return false;
            }

            // For 133 (0x85), the masked bits are 0x80, giving class 12 + 2 = 14 and minor 133 &
            // 63 = 5. The result has index -1 and a last value of 0 instead of a table entry's.
            pOSpell = new UWRunicMagic.Spell(-1, PackedSpellFirstClass + ((piSpell & PackedSpellBits) >> 6), piSpell & 63, 0);
            return true;
        }

        public int SpellsPerCircle
        {
            get { return LevelsPerWorld; }
        }

        public int FailStringBase
        {
            get { return FailStrings; }
        }

        public int HealedString
        {
            get { return HealedMessage; }
        }

        public bool IsBuilt(UWRunicMagic.Spell pOSpell)
        {
            // The rule classes receive the minor after GetEffectMinor reduces it, not the table's
            // raw value.
            int liMinor = UWRunicMagic.GetEffectMinor(pOSpell.MinorClass);

            switch (pOSpell.MajorClass)
            {
                case 9:
                case 10:
                    return true;

                case 11:
                    return UWExtraSpellRulesUw2.IsBuilt(liMinor);

                case 13:
                    return UWSpecialSpellRulesUw2.IsBuilt(liMinor);

                case 6:
                    return UWAreaSpellRulesUw2.IsBuilt(liMinor);

                case 5:
                    // Projectile minors: 0 and 7 and above are not built.
                    return liMinor >= 1 && liMinor <= 6;

                case 7:
                    return UWTargetSpellRulesUw2.IsBuilt(liMinor) || UWObjectSpellRulesUw2.IsBuilt(liMinor);

                case 8:
                    return UWSummonSpellRulesUw2.IsBuilt(liMinor);
            }

            // Any class not listed counts as built only when it is at most 4, so classes 12, 14
            // and 15 report false.
            return pOSpell.MajorClass <= LastLastingOrHealClass;
        }

        /// <summary>
        /// Casts the spells this game resolves on its own: the extra, special, area and summon
        /// spells.  Iron flesh on a player at the mud stage moves them on to the glazed stage;
        /// that and every other spell is left to the caller.
        /// </summary>
        public bool TryApplyOwn(UWRunicMagic.Spell pOSpell, int piMinor, IUWSpellHost pIHost, out bool pbTook)
        {
            // Set first so that each class handled below returns with pbTook true; the cases that
            // fall through reset it.
            pbTook = true;

            switch (pOSpell.MajorClass)
            {
                case 11:
                    // Stability is rolled from the spell's own MinorClass, while Cast receives
                    // piMinor.
                    UWExtraSpellRulesUw2.Cast(piMinor, UWSpellCasting.RollStability(UWRunicMagic.GetStabilityClass(pOSpell.MinorClass)), pIHost);

                    if (pIHost.HasPlayer)
                    {
                        // The spell icons are refreshed only when a player is present.
                        pIHost.RefreshSpellIcons();
                    }

                    return true;

                case 13:
                    UWSpecialSpellRulesUw2.Cast(piMinor, pIHost);
                    return true;

                case 6:
                    // The area rules receive the spell's MinorClass rather than piMinor.
                    UWAreaSpellRulesUw2.Cast(pOSpell.MinorClass, pIHost);
                    return true;

                case 8:
                    UWSummonSpellRulesUw2.Cast(piMinor, pIHost);
                    return true;

                case 2:
                    // Iron flesh at the mud stage shows the glaze message and glazes the player.
                    if (piMinor == IronFleshMinor)
                    {
                        // Only a host implementing IUWSpellHostUw2 carries the player record; any
                        // other host skips the stage change.
                        IUWSpellHostUw2 lOBase = pIHost as IUWSpellHostUw2;
                        // Extra clock 3 must read exactly the mud stage, 4, before it is set to 5.
                        if (lOBase != null && pIHost.HasPlayer && UWPlayerRecordUw2.XClock(lOBase.Record, 3) == DjinnMudStage)
                        {
                            pIHost.World.Presentation.AddGeneralMessage(GlazeString);
                            UWPlayerRecordUw2.SetXClock(lOBase.Record, 3, DjinnGlazedStage);
                        }
                    }

                    // This is a break, not a return, so iron flesh still reaches return false and
                    // the caller casts it as usual.
                    break;
            }

            pbTook = false;
            return false;
        }

        public bool MayCast(IUWSpellHost pIHost)
        {
            // Casting depends only on whether the host can act.
            return pIHost.CanAct;
        }

        public bool MayCastHere(IUWSpellHost pIHost, int piCircle)
        {
            // On the first world's levels only the first three circles may be cast.
            UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
            // The world index is (level - 1) / 8. Levels 1..8 give 0 and allow only circles up to
            // 3, while level 9 gives 1 and allows any circle. Level 0 also gives 0, since integer
            // division truncates toward zero. A missing level allows every circle.
            return lOLevel == null || (((lOLevel.LevelNumber - 1) / LevelsPerWorld) != 0) || piCircle <= LastCircleInBritannia;
        }

        public bool TargetsByClick
        {
            get { return true; }
        }

        public int GetProjectileId(int piEffectMinor)
        {
            // Minors outside 1..6 give -1. Minor 3 reads index 2, which is object id 20.
            if (piEffectMinor < 1 || piEffectMinor > miProjectiles.Length)
            {
                return -1;
            }

            return miProjectiles[piEffectMinor - 1];
        }

        public bool PaysOnRelease(UWRunicMagic.Spell pOSpell)
        {
            // Classes 5 and 7 pay on release, where the first game's variant pays only for class
            // 5.
            return pOSpell.MajorClass == 5 || pOSpell.MajorClass == 7;
        }

        public void TooSoon(IUWSpellHost pIHost)
        {
            // Sound 21 plays at the player, then general message 12 is shown.
            pIHost.World.Presentation.PlaySoundAtPlayer(21, 0);
            pIHost.World.Presentation.AddGeneralMessage(NotReadyString);
        }

        public void PlayCastSound(IUWSpellHost pIHost, UWRunicMagic.Spell pOSpell)
        {
            // The table's raw minor goes to fCastSound without reduction.
            int liSound = fCastSound((int)pOSpell.MajorClass, pOSpell.MinorClass);
            if (liSound != NoSound)
            {
                pIHost.World.Presentation.PlaySoundAtPlayer(liSound, 0);
            }
        }

        /// <summary>The sound a spell of the given class and minor makes when it is cast.</summary>
        private static int fCastSound(int piClass, int piMinor)
        {
            // Classes 0, 2, 3, 5, 6 and 7 settle the sound from the class alone. Classes 1, 4, 9,
            // 10 and 11, and class 8 with any minor but 5, fall to the minor check below. Any
            // other class gives 16.
            switch (piClass)
            {
                case 0:
                case 3:
                    return 42;

                case 2:
                    return 44;

                case 5:
                    return NoSound;

                case 6:
                    // Area minor 129 sounds like classes 0 and 3; every other area minor gives 43.
                    return piMinor == 129 ? 42 : 43;

                case 7:
                    switch (piMinor)
                    {
                        case 0:
                        case 2:
                        case 6:
                        case 8:
                            return 43;
                    }

                    return 42;

                case 8:
                    if (piMinor == 5)
                    {
                        return 41;
                    }

                    break;

                case 1:
                case 4:
                case 9:
                case 10:
                case 11:
                    break;

                default:
                    return 16;
            }

            // The shared minor check: 12 gives 41, 9 gives 40, and anything else gives 16. Class
            // 11 with minor 9 therefore gives 40, and class 8 with minor 12 gives 41.
            switch (piMinor)
            {
                case 12:
                    return 41;

                case 9:
                    return 40;
            }

            return 16;
        }

        /// <summary>
        /// The object a tremor leaves behind: a random fissure, or the void's own on the void world.
        /// </summary>
        public int TremorThing(UWLevel pOLevel, UWTile pOTile)
        {
            // Any world other than 8 gets fissure id 340 plus UWRandom.Next(3); in world 8
            // VoidThing chooses from the tile.
            return UWExtraSpellRulesUw2.WorldOf(pOLevel.LevelNumber) != 8
                ? 340 + UWRandom.Next(3)
                : UWExtraSpellRulesUw2.VoidThing(pOTile);
        }

        public int GateTravelLevel(IUWSpellHost pIHost)
        {
            IUWSpellHostUw2 lOBase = pIHost as IUWSpellHostUw2;
            // A host without IUWSpellHostUw2 gets level 0; otherwise the record's moonstone 0 is
            // read.
            return lOBase == null ? 0 : UWPlayerRecordUw2.Moonstone(lOBase.Record, 0);
        }

        public int NoMoonstoneString
        {
            get { return 290; }
        }

        /// <summary>
        /// Needs a host implementing IUWSpellHostUw2, because the cast throws otherwise. The level
        /// is passed on unchanged, with no minus one as in the first game, and the stone's tile
        /// becomes the arrival tile.
        /// </summary>
        public void GateTravelTo(IUWSpellHost pIHost, int piLevel, UWObject pOStone)
        {
            ((IUWSpellHostUw2)pIHost).MovePlayer(piLevel, new UWTilePos(pOStone.TileX, pOStone.TileY));
        }

        // Nothing needs doing before Armageddon.
        public bool BeforeArmageddon(IUWSpellHost pIHost)
        {
            return true;
        }

        public void AfterArmageddon(IUWSpellHost pIHost)
        {
            // The same cast requirement applies. The rune bag is emptied first, then the
            // armageddon state is set in the record.
            IUWSpellHostUw2 lOBase = (IUWSpellHostUw2)pIHost;
            UWPlayerRecordUw2.ClearRuneBag(lOBase.Record);
            UWPlayerRecordUw2.SetArmageddon(lOBase.Record);
        }
    }
}
