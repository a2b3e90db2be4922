
/*
 * Lets a creature cast spells through the same host interface a player cast uses: every
 * player-side member reports zero or false or does nothing, magic blocking is judged at the
 * caster's tile, and projectile spells go to the release callback by projectile id alone.
 */
namespace UWDataImport.UWData;

using System;
using UWDataImport;

/// <summary>
/// Spell host for spells cast by creatures. Player-side effects are no-ops;
/// projectile spells are handed to the release callback.
/// </summary>
public sealed class UWCreatureSpellHost : IUWSpellHost
{
    /// <summary>
    /// Receives only the projectile id; when null, projectile spells are silently dropped.
    /// </summary>
    private readonly Action<int> mOReleaseMissile;

    public bool CanAct => true;

    public UWCreatureSpellHost(IUWWorld pIWorld, UWCastContext pOCast, Action<int> pOReleaseMissile)
    {
        World = pIWorld;
        Cast = pOCast;
        mOReleaseMissile = pOReleaseMissile;
    }

    public IUWWorld World { get; }

    public UWCastContext Cast { get; }

    public DataImport Data => World?.Data;

    /// <summary>
    /// Reports false with no world; otherwise checks the level at the caster's tile, not a
    /// player's.
    /// </summary>
    public bool IsMagicBlocked => World != null && UWEndgameRules.IsMagicBlocked(World.Level, World.LevelIndex, Cast.CasterSpot.Tile);

    public bool HasPlayer => false;

    public int PlayerLevel => 0;

    public int PlayerMana => 0;

    public int PlayerCastingSkill => 0;

    public void SpendMana(int piAmount)
    {
    }

    public long GameTicks => 0;

    public void RestoreManaFromSpell(int piMinorClass)
    {
    }

    public void Heal(int piAmount)
    {
    }

    public void HealFully()
    {
    }

    /// <summary>
    /// Always refuses, so no lasting spell is recorded for a creature caster.
    /// </summary>
    public bool TryAddActiveSpell(int piMajorClass, int piMinorClass, int piStability) => false;

    public void BouncePlayerUp()
    {
    }

    public void BeginRoamingSightWithoutSpell()
    {
    }

    public void CurePoison()
    {
    }

    public void StartHallucination()
    {
    }

    public void PlaySpellSound()
    {
    }

    public void PlaySpellFailureSound()
    {
    }

    public void RefreshSpellIcons()
    {
    }

    /// <summary>
    /// Damage, speed and mana cost are discarded here; only the projectile id reaches the callback.
    /// </summary>
    public void BeginProjectileSpell(int piProjectileId, int piDamage, int piSpeed, int piManaCost)
        => mOReleaseMissile?.Invoke(piProjectileId);

    public void BeginTargetSpell(int piMajorClass, int piMinorClass, int piManaCost = 0)
    {
    }

    public void FirePendingSpell()
    {
    }

    public void Armageddon()
    {
    }

    public void FireBullfrog(int piMode)
    {
    }

    public bool FireLookTrigger(UWObject pOObject, int piSearchSkill) => false;
}
