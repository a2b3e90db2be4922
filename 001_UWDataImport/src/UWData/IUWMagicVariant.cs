using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What the two games do differently with rune magic: their spell lists, the circles, the
    /// messages and sounds of a cast, where a spell may be cast and the spells a game resolves
    /// on its own (UWMagicVariantUw1, UWMagicVariantUw2).
    /// </summary>
    public interface IUWMagicVariant
    {
        IReadOnlyList<UWRunicMagic.Spell> Spells { get; }
        bool TryUnpackSpell(int piSpell, out UWRunicMagic.Spell pOSpell);
        int SpellsPerCircle { get; }
        int FailStringBase { get; }
        /// <summary>-1 when a heal says nothing.</summary>
        int HealedString { get; }
        bool IsBuilt(UWRunicMagic.Spell pOSpell);
        void PlayCastSound(IUWSpellHost pIHost, UWRunicMagic.Spell pOSpell);
        bool MayCast(IUWSpellHost pIHost);
        bool MayCastHere(IUWSpellHost pIHost, int piCircle);
        bool PaysOnRelease(UWRunicMagic.Spell pOSpell);
        int GetProjectileId(int piEffectMinor);
        bool TargetsByClick { get; }
        void TooSoon(IUWSpellHost pIHost);
        bool TryApplyOwn(UWRunicMagic.Spell pOSpell, int piMinor, IUWSpellHost pIHost, out bool pbTook);
        int TremorThing(UWLevel pOLevel, UWTile pOTile);
        int GateTravelLevel(IUWSpellHost pIHost);
        int NoMoonstoneString { get; }
        void GateTravelTo(IUWSpellHost pIHost, int piLevel, UWObject pOStone);
        bool BeforeArmageddon(IUWSpellHost pIHost);
        void AfterArmageddon(IUWSpellHost pIHost);
    }
}
