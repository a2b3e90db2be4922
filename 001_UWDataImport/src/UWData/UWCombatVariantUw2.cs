using System;
using UWDataImport.UWData;

namespace UWDataImport.UWData
{
    //
    // UW version 2's combat special cases (US source/Combat.md:460-482).
    //
    public sealed class UWCombatVariantUw2 : IUWCombatVariant
    {
        //
        // The enchantment classes and the ranges their minor values split at
        // (Combat.md:463-466).
        //
        private const int WeaponEnchantmentClass = 12;
        private const int LowEnchantments = 4;
        private const int PlainEnchantments = 8;
        private const int LastSpecialEffect = 15;
        private const int LastSpecialDamage = 5;

        // The elemental bits of damage and resistance (Combat.md:1684-1696).
        private const int Fire = 0x08;
        private const int Cold = 0x20;

        // sub_20d91, the byte arithmetic of a doubled roll
        // (Combat.md:1111-1122).
        private const int MostDamage = 0xff;
        private const int LastDoubled = 0x7f;

        // The debris the damage offers before the item is named: a pile of
        // items and one of woodchips (Combat.md:1209-1229).
        private const int DebrisPile = 214;
        private const int WoodChips = 220;

        // The refinement a weapon undergoes: the dagger shatters outright, and
        // every other weapon becomes the debris of its skill
        // (Combat.md:1222-1228).
        private const int BrokenDagger = 199;
        private const int FirstBrokenWeapon = 197;

        // The weapon whose debris is not a broken thing of the weapon's own.
        private const int Dagger = 3;

        // The class an object id names above its low four bits; class 21 is
        // furniture.
        private const int FurnitureClass = 21;

        // The elemental bit that says a burn (Combat.md:1257-1266).
        private const int PureFire = 0x08;

        //
        // The weapon kinds UW version 2 keeps (Combat.md:1080-1087, 947-959).
        //
        public const int FistWeapon = 0;
        public const int BluntWeapon = 1;
        public const int SharpWeapon = 2;

        //
        // Weapon sprites end at 15; 16..19 are worn shields (Player.md).
        //
        private const int WeaponClassEnd = 16;
        private const int FirstBluntWeapon = 7;   // club .. flanged mace
        private const int BluntWeaponEnd = 10;

        // The sound an edge carries by (Combat.md:953-959).
        private const int SharpHitSound = 27;

        //
        // The protection a player shows to poison rolls
        // (calc_prot_defe_type_for_player, Combat.md:2510-2527), given the
        // part that was hit.
        //
        public static Func<int, int> PlayerArmour;

        //
        // The special effect a power works (Player Combat.md:970-983).
        //
        public const int HealPower = 1;
        public const int WardUndeadPower = 2;
        public const int FireballPower = 3;
        public const int HoldPower = 4;
        public const int OpenDoorPower = 5;
        public const int EveryHitPower = 6;

        //
        // What a hurled thing sounds (Player Combat.md:826).
        //
        private const int ThrownSound = 28;

        //
        // No room to throw is "Not enough room!" (Combat.md:2081-2099).
        //
        private const int SpaceSound = 45;

        //
        // The launchers objects.dat names (Combat.md:1763-1805).
        //
        private const int Sling = 24;
        private const int Bow = 25;
        private const int Crossbow = 26;

        //
        // What a fired thing sounds, and how loud (Combat.md:1763-1805;
        // Player Combat.md:833-841).
        //
        private const int ThrowLaunchSound = 28;
        private const int LaunchVolume = 20;
        public const int CriticalFlash = 35;

        //
        // The Oracle's TYP_WEAPON_LAUNCHER and TYP_NO_AMMUNITION tags
        // (Combat.md:1812-1814; Game State/Tag Books.md:303).
        //
        public const int LauncherWeapon = 3;
        public const int LauncherWithoutAmmunition = 4;

        public void WeaponEnchantment(int piMajor, int piMinor,
            out int piAccuracy, out int piDamage)
        {
            piAccuracy = 0;
            piDamage = 0;

            // Only class 12 enchants a weapon; every other major leaves both bonuses at zero.
            if (piMajor != WeaponEnchantmentClass) return;

            // Minors 8..15 give no accuracy; only 15 adds a damage of 5, and SpecialWeapon also
            // names it effect 8.
            if (piMinor >= PlainEnchantments)
            {
                if (piMinor == LastSpecialEffect) piDamage = LastSpecialDamage;
                return;
            }

            // Minors 0..3 give damage 1, 3, 5 and 7, and minors 4..7 give accuracy 1, 3, 5 and 7.
            if (piMinor < LowEnchantments)
                piDamage = (piMinor << 1) + 1;
            else
                piAccuracy = (piMinor << 1) - 7;
        }

        public int SpecialWeapon(int piMajor, int piMinor)
        {
            // Minors 8..15 are effects 1..8 (Combat.md:463-466); anything
            // below them is no special weapon.
            if (piMajor != WeaponEnchantmentClass || piMinor < PlainEnchantments)
                return 0;
            // Minor 8 becomes effect 1 and minor 15 becomes effect 8.
            return piMinor - 7;
        }

        //
        // What a power does (Player Combat.md:970-983): slot 6 always,
        // anything else at a critical.
        //
        public static bool PowerFires(int piPower, bool pbCritical)
        {
            // A power of zero or below never fires; EveryHitPower fires whether or not the hit was
            // critical.
            return (piPower > 0) && (pbCritical || (piPower == EveryHitPower));
        }

        //
        // Poison gets through when roll(poison_byte + 6) beats twice the
        // armour of the part hit (Combat.md:1510-1516).
        //
        public bool PoisonGetsThrough(in UWAttackerStats pOAttacker,
            in UWAttackOutcome pOOutcome)
        {
            // With no PlayerArmour delegate set, armour counts as 0, and any roll above zero gets
            // through.
            int iPlayerArmour = (PlayerArmour != null) ?
                PlayerArmour(pOOutcome.Part) : 0;

            // Poison byte 4 against armour 3 draws from Next(10) and must beat 6.
            return UWRandom.Next(pOAttacker.PoisonByte + 6) > (iPlayerArmour * 2);
        }

        public int Unresisted(int piResistances, int piDamage, int piDamageType)
        {
            bool bFireIntoCold = ((piDamageType & Fire) != 0) &&
                ((piResistances & Cold) != 0);
            // Cold into fire is doubled only when the resistances do not hold both bits; fire into
            // cold has no such condition.
            bool bColdIntoFire = ((piDamageType & Cold) != 0) &&
                ((piResistances & Fire) != 0) &&
                ((piResistances & (Fire | Cold)) != (Fire | Cold));

            if (!bFireIntoCold && !bColdIntoFire) return piDamage;

            // Damage of 100 becomes 200, while 127 or more saturates at 255, so the result always
            // fits a byte.
            return (piDamage >= LastDoubled) ? MostDamage : (piDamage << 1);
        }

        //
        // Armour of quality class 3 or more shrugs the hit off
        // (Combat.md:1344-1350).
        //
        public bool ShrugsOff(bool pbProtected, int piQualityClass)
        {
            return pbProtected || (piQualityClass >= 3);
        }

        public bool DoorsTakeDamage { get { return true; } }
        public int RollDebris() { return DebrisPile; }

        //
        // Which debris the hit item leaves (Combat.md:1212-1229).
        //
        public int DebrisOf(int piItem, int piDamageType, DataImport pOData)
        {
            // Weapons are class 0, which is object ids 0..15.
            int iClass = piItem >> 4;

            // Fire damage skips the broken-weapon path, so a burnt weapon leaves a pile.
            if (iClass == 0 && piDamageType != Fire)
            {
                if (piItem == Dagger) return BrokenDagger;

                UWObjectClassProperties.MeleeWeapon oWeapon;
                if ((pOData != null) && (pOData.ObjectClassProperties != null) &&
                    pOData.ObjectClassProperties.TryGetMeleeWeapon(piItem,
                        out oWeapon))
                    return oWeapon.SkillType + FirstBrokenWeapon;
            }

            // Furniture is class 21, which is ids 336..351, and it leaves wood chips; everything
            // else leaves a pile.
            return (iClass == FurnitureClass) ? WoodChips : DebrisPile;
        }

        public int DebrisQuality { get { return 40; } }

        //
        // The player may wield weapons 0..14 (Player Combat.md:947-959):
        // 0=fists, 1=blunt, 2=sharp.
        //
        public int PlayerWeaponKind(int piWeaponId)
        {
            // The bound is LastSpecialEffect, so ids of 15 and above, and negative ids, count as
            // fists.
            if ((piWeaponId < 0) || (piWeaponId >= LastSpecialEffect))
                return FistWeapon;
            // Ids 7..9 are blunt; 0..6 and 10..14 are sharp.
            return ((piWeaponId >= FirstBluntWeapon) && (piWeaponId < BluntWeaponEnd)) ?
                BluntWeapon : SharpWeapon;
        }

        public int MeleeHitSound(int piWeaponKind)
        {
            // Anything that is not sharp, fists and unknown kinds included, sounds 4.
            return (piWeaponKind == SharpWeapon) ? SharpHitSound : 0x04;
        }
        public int OtherHitSound(int piPlayersLastWeaponKind)
        {
            return MeleeHitSound(piPlayersLastWeaponKind);
        }

        //
        // Hit the wall: blunt or sharp to stone is 7; fists are 8
        // (Player Combat.md:831-841).
        //
        public int WallSound(int piWeaponKind)
        {
            // Fists and any kind not listed here sound 8.
            return ((piWeaponKind == BluntWeapon) ||
                (piWeaponKind == SharpWeapon)) ? 7 : 8;
        }
        public bool MissSoundsAtWall { get { return false; } }

        public int BlockedSound(int piWeaponKind, bool pbArmourMetal)
        {
            // Blunt always sounds 7; sharp sounds 7 only against metal armour; everything else
            // sounds 8.
            return ((piWeaponKind == BluntWeapon) ||
                ((piWeaponKind == SharpWeapon) && pbArmourMetal)) ? 7 : 8;
        }

        //
        // Thrown sound is 28 (Player Combat.md:826).  No room to throw is
        // sound 45 (Combat.md:2081-2099).
        //
        public int ThrowSound { get { return ThrownSound; } }
        public int NoRoomSound { get { return SpaceSound; } }

        //
        // Sling, bow and crossbow make the shot sound; anything else is the
        // thrown sound (Combat.md:1763-1805).
        //
        public int ShotSound(int piLauncherId)
        {
            return ((piLauncherId == Sling) || (piLauncherId == Bow) ||
                (piLauncherId == Crossbow)) ? BluntWeaponEnd : ThrownSound;
        }

        // Only the bow and the crossbow snap their string (Combat.md:863,
        // :1763-1805).
        public bool Twangs(int piLauncherId, bool pbFired)
        {
            // Unlike version 1, the launcher must actually have fired.
            return pbFired && ((piLauncherId == Bow) ||
                (piLauncherId == Crossbow));
        }

        public int NoRoomToFireString { get { return 271; } }

        //
        // The sound a spell missile is launched with (Combat.md:1763-1805):
        // the fireball (22) and confusion (28) missiles take the shot sound,
        // every other one sound 40.
        //
        public int SpellMissileLaunchSound(int piProjectileId)
        {
            switch (piProjectileId)
            {
                case 22:
                // This returns 10 through BluntWeaponEnd, so MissileLaunchVolume gives these two
                // missiles a volume of 0.
                case 28: return BluntWeaponEnd;
            }
            return 40;
        }

        public int MissileLaunchVolume(int piLaunchSound, int piProjectileId)
        {
            // Thrown launches have no volume of their own; fireball and confusion missiles
            // launched with the shot sound also get 0, and every other launch gets 20.
            if (piLaunchSound == ThrownSound) return 0;
            if (piLaunchSound == BluntWeaponEnd)
            {
                if (piProjectileId == 22 || piProjectileId == 28)
                    return 0;
            }
            return LaunchVolume;
        }

        public int CriticalFlashColour { get { return CriticalFlash; } }

        //
        // Version 2's missiles make no sound of their own where they land.
        //
        public bool MissileDamageSounds { get { return false; } }
        public int OwnMissileImpactSound { get { return -1; } }
    }
}
