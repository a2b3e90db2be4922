using System;
using UWDataImport.UWData;

namespace UWDataImport.UWData
{
    //
    // UW version 1's combat special cases (US source/Combat.md:418-458).
    //
    public sealed class UWCombatVariantUw1 : IUWCombatVariant
    {
        // A bow drawn is a twanging one (Player Combat.md:833-836).
        private const int Bow = 25;
        private const int Crossbow = 26;

        public int SpecialWeapon(int piMajor, int piMinor)
        {
            // Zero means no special weapon, and version 1 never returns anything else.
            return 0;
        }

        public void WeaponEnchantment(int piMajor, int piMinor,
            out int piAccuracy, out int piDamage)
        {
            piAccuracy = 0;
            piDamage = 0;

            // Only major class 12 enchants a weapon; every other major leaves both bonuses at
            // zero.
            if (piMajor != 12) return;

            // The low three bits give a bonus of 1..8 and bit 3 decides where it goes: minor 0x0B
            // is damage 4, and minor 0x03 is accuracy 4.
            int iValue = (piMinor & 0x07) + 1;
            if ((piMinor & 0x08) != 0)
                piDamage = iValue;
            else
                piAccuracy = iValue;
        }

        //
        // Poison always gets through in version 1 (Combat.md:420-424).
        //
        public bool PoisonGetsThrough(in UWAttackerStats pOAttacker,
            in UWAttackOutcome pOOutcome)
        {
            return true;
        }

        public int Unresisted(int piResistances, int piDamage, int piDamageType)
        {
            // Resistances and damage type are not consulted, so the damage passes unchanged.
            return piDamage;
        }

        //
        // Armour of quality class 3 or more shrugs the hit off
        // (Combat.md:346-355, 854-860).
        //
        public bool ShrugsOff(bool pbProtected, int piQualityClass)
        {
            return pbProtected || (piQualityClass >= 3);
        }

        public bool DoorsTakeDamage { get { return false; } }
        /// <summary>
        /// Next(1 &lt;&lt; 15) * 2 &gt;&gt; 15 is 0 or 1 when the draw lies in 0..32767, so the
        /// debris is 213 or 214 at even odds.
        /// </summary>
        public int RollDebris() { return 213 + (UWRandom.Next(1 << 15) * 2 >> 15); }

        // UW version 1 refines nothing: the odds said debris and the debris
        // is what there is (Combat.md).
        public int DebrisOf(int piItem, int piDamageType, DataImport pOData)
        {
            return RollDebris();
        }

        public int DebrisQuality { get { return 0; } }

        //
        // Version 1 does not tell weapon kinds apart.
        //
        public int PlayerWeaponKind(int piWeaponId) { return -1; }

        // Every melee hit sounds alike (Player Combat.md:941).
        public int MeleeHitSound(int piWeaponKind) { return 4; }
        public int OtherHitSound(int piPlayersLastWeaponKind) { return 4; }

        //
        // The hit-the-wall branch and the shield that answers
        // (Player Combat.md:831-841).
        //
        public int WallSound(int piWeaponKind) { return 7; }
        public bool MissSoundsAtWall { get { return true; } }

        public int BlockedSound(int piWeaponKind, bool pbArmourMetal)
        {
            return UWCritterCombat.GetBlockedSound(piWeaponKind, pbArmourMetal);
        }

        // Throws are the same everywhere (Player Combat.md:826).
        public int ThrowSound { get { return 10; } }

        // Any launching weapon makes the shot sound (Player Combat.md:834-841).
        public int ShotSound(int piLauncherId) { return 10; }

        //
        // The bow and the crossbow twang (Player Combat.md:833-838).
        //
        public bool Twangs(int piLauncherId, bool pbFired)
        {
            // pbFired is not consulted here, so the answer depends on the launcher alone.
            return (piLauncherId == Bow) || (piLauncherId == Crossbow);
        }

        //
        // Version 1 has no sound for want of room to throw
        // (Player Combat.md:844-853).
        //
        public int NoRoomSound { get { return -1; } }
        /// <summary>
        /// The string index shown when there is no room to fire.
        /// </summary>
        public int NoRoomToFireString { get { return 255; } }

        //
        // The missile's damage sounds itself where it lands: gas, electric,
        // normal (Combat.md:1257-1273).
        //
        public bool MissileDamageSounds { get { return true; } }
        /// <summary>
        /// The same sound number as WallSound.
        /// </summary>
        public int OwnMissileImpactSound { get { return 7; } }

        public int SpellMissileLaunchSound(int piProjectileId) { return 10; }

        // UW version 1 gives no missile a launch volume of its own.
        public int MissileLaunchVolume(int piLaunchSound, int piProjectileId) { return 0; }

        //
        // The frame sampled for the critical's flash: the first of the quality
        // rows (cd8b:0e0d).
        //
        public int CriticalFlashColour { get { return 184; } }
    }
}
