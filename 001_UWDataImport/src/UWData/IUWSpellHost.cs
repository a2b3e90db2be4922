using UWDataImport;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What a spell reaches while it is cast: the world, who casts, the caster's vitals and the
    /// engine's answers to a cast (sounds, icons, a pending missile or target). The player's
    /// host and a creature's host (UWCreatureSpellHost) both give it.
    /// </summary>
    public interface IUWSpellHost
    {
        IUWWorld World { get; }
        UWCastContext Cast { get; }
        DataImport Data { get; }

        /// <summary>True when the caster stands where magic does not work.</summary>
        bool IsMagicBlocked { get; }

        /// <summary>False for a creature caster: the player members below then do nothing.</summary>
        bool HasPlayer { get; }
        bool CanAct { get; }
        int PlayerLevel { get; }
        int PlayerMana { get; }
        int PlayerCastingSkill { get; }
        long GameTicks { get; }

        void SpendMana(int piAmount);
        void RestoreManaFromSpell(int piMinorClass);
        void Heal(int piAmount);
        void HealFully();
        bool TryAddActiveSpell(int piMajorClass, int piMinorClass, int piStability);
        void BouncePlayerUp();
        void BeginRoamingSightWithoutSpell();
        void CurePoison();
        void StartHallucination();
        void PlaySpellSound();
        void PlaySpellFailureSound();
        void RefreshSpellIcons();
        void BeginProjectileSpell(int piProjectileId, int piDamage, int piSpeed, int piManaCost);
        void BeginTargetSpell(int piMajorClass, int piMinorClass, int piManaCost = 0);
        void FirePendingSpell();
        void Armageddon();
        bool FireLookTrigger(UWObject pOObject, int piSearchSkill);
    }

    /// <summary>
    /// The second game's extra reach: the player record a spell writes to, and moving or turning
    /// the player.
    /// </summary>
    public interface IUWSpellHostUw2
    {
        UWPlayerFile Record { get; }
        UWPlayerVitals Vitals { get; }
        bool PlayerFitsAt(UWTilePos pOTile);
        void MovePlayer(int piLevel, UWTilePos pOTile);
        void SwingView(int piSteps);
    }
}
