using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The first game's spell behaviour: its own spell list, no packed spells, six spells per
    /// circle, and no restrictions on where or when a spell may be cast.
    /// </summary>
    public sealed class UWMagicVariantUw1 : IUWMagicVariant
    {
        /// <summary>
        /// The list is shared with UWRunicMagic.FirstGameSpells, not copied.
        /// </summary>
        public IReadOnlyList<UWRunicMagic.Spell> Spells
        {
            get { return UWRunicMagic.FirstGameSpells; }
        }

        public bool TryUnpackSpell(int piSpell, out UWRunicMagic.Spell pOSpell)
        {
            // This game has no packed spells, so nothing unpacks and the out value stays default.
            pOSpell = default(UWRunicMagic.Spell);
            return false;
        }

        public int SpellsPerCircle
        {
            get { return 6; }
        }

        public int FailStringBase
        {
            get { return 211; }
        }

        public int HealedString
        {
            get { return -1; }
        }

        public bool IsBuilt(UWRunicMagic.Spell pOSpell)
        {
            return true;
        }

        public void PlayCastSound(IUWSpellHost pIHost, UWRunicMagic.Spell pOSpell)
        {
            pIHost.PlaySpellSound();
        }

        public bool MayCast(IUWSpellHost pIHost)
        {
            return true;
        }

        public bool MayCastHere(IUWSpellHost pIHost, int piCircle)
        {
            return true;
        }

        public bool PaysOnRelease(UWRunicMagic.Spell pOSpell)
        {
            // Only major class 5 pays on release; the second game adds class 7.
            return pOSpell.MajorClass == 5;
        }

        public int GetProjectileId(int piEffectMinor)
        {
            return UWRunicMagic.GetProjectileId(piEffectMinor);
        }

        // The first game does not aim its spells by click.
        public bool TargetsByClick
        {
            get { return false; }
        }

        // The too-soon sound plays at the player.
        public void TooSoon(IUWSpellHost pIHost)
        {
            pIHost.World.Presentation.PlaySoundAtPlayer(21, 0);
        }

        public bool TryApplyOwn(UWRunicMagic.Spell pOSpell, int piMinor, IUWSpellHost pIHost, out bool pbTook)
        {
            // This game resolves no spell itself: every spell goes back to the caller with pbTook
            // false.
            pbTook = false;
            return false;
        }

        public int TremorThing(UWLevel pOLevel, UWTile pOTile)
        {
            // This is the same pick the second game makes off the void world.
            return 340 + UWRandom.Next(3);
        }

        public int GateTravelLevel(IUWSpellHost pIHost)
        {
            return UWGameFlags.MoonstoneLevel;
        }

        public int NoMoonstoneString
        {
            get { return 274; }
        }

        // The world counts its levels from zero.
        public void GateTravelTo(IUWSpellHost pIHost, int piLevel, UWObject pOStone)
        {
            // A moonstone on level 3 sends the player to world level 2.
            pIHost.World.TravelTo(piLevel - 1, pOStone.TileX, pOStone.TileY);
        }

        // Armageddon needs a level; the initial player's runes are cleared before it.
        public bool BeforeArmageddon(IUWSpellHost pIHost)
        {
            // Without a level, Armageddon is refused before any runes are cleared.
            if (UWSpellCasting.LevelOf(pIHost) == null)
            {
                return false;
            }

            if (pIHost.Data != null && pIHost.Data.InitialPlayer != null)
            {
                pIHost.Data.InitialPlayer.ClearRunes();
            }

            return true;
        }

        public void AfterArmageddon(IUWSpellHost pIHost)
        {
            // There is no extended state to set.
        }
    }
}
