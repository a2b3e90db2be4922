/*
 * Declares the combat answers that differ per game; each member takes or returns plain numbers
 * (item ids, weapon kinds, sound and string numbers, qualities), and only the poison check and
 * debris lookup take richer arguments.
 */
namespace UWDataImport.UWData
{
    /// <summary>
    /// What combat does differently in each game: enchantments and special weapons, poison,
    /// resistances, debris, and the sounds of blows, throws and shots.
    /// </summary>
    public interface IUWCombatVariant
    {
        int SpecialWeapon(int piMajor, int piMinor);
        /// <summary>
        /// Both bonuses come back through out parameters, so an implementation must assign each,
        /// even for an enchantment that gives none.
        /// </summary>
        void WeaponEnchantment(int piMajor, int piMinor, out int piAccuracy, out int piDamage);
        /// <summary>
        /// Attacker and outcome are passed with in, as read-only references the check cannot
        /// reassign.
        /// </summary>
        bool PoisonGetsThrough(in UWAttackerStats pOAttacker, in UWAttackOutcome pOOutcome);
        int Unresisted(int piResistances, int piDamage, int piDamageType);
        bool ShrugsOff(bool pbProtected, int piQualityClass);
        bool DoorsTakeDamage { get; }
        int RollDebris();
        int DebrisOf(int piItem, int piDamageType, DataImport pOData);
        int DebrisQuality { get; }
        int PlayerWeaponKind(int piWeaponId);
        int MeleeHitSound(int piWeaponKind);
        /// <summary>
        /// Keyed on the player's last weapon kind rather than on the striker's.
        /// </summary>
        int OtherHitSound(int piPlayersLastWeaponKind);
        int WallSound(int piWeaponKind);
        bool MissSoundsAtWall { get; }
        int BlockedSound(int piWeaponKind, bool pbArmourMetal);
        int ThrowSound { get; }
        int ShotSound(int piLauncherId);
        /// <summary>
        /// The pbFired flag lets a launcher answer differently for a shot that left and one that
        /// did not.
        /// </summary>
        bool Twangs(int piLauncherId, bool pbFired);
        int NoRoomSound { get; }
        int NoRoomToFireString { get; }
        bool MissileDamageSounds { get; }
        int OwnMissileImpactSound { get; }
        int SpellMissileLaunchSound(int piProjectileId);
        int MissileLaunchVolume(int piLaunchSound, int piProjectileId);
        int CriticalFlashColour { get; }
    }
}
