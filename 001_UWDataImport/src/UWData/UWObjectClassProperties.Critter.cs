using System;

namespace UWDataImport.UWData
{
    public partial class UWObjectClassProperties
    {
        /// <summary>
        /// One creature's row of the object class tables (OBJECTS.DAT), 48 bytes, kept as read.
        /// A default row (no table entry) reads 0 everywhere. The bytes:
        ///  0 level, 1 general type, 2 race, 3 flags (1 flier, 2 swimmer, 4 passive, 8 caster,
        ///  16 bleeds, 32 one-piece body), 4-5 vitality, 6 defence, 7 armour kind (low two bits,
        ///  1 metal), 8 blood and remains, 9 weapon kind (low nibble), 10 path flags, 11 door
        ///  skill, 12 initiative, 13 morale, 14 travel range, 15 poison, 16 sight range, 17 noise
        ///  (hearing) range, 18 loudness and 19 visibility as a target, 20 pursuit speed, 21
        ///  wander speed, 22 restlessness, 23 dexterity, 24 power, 25-28 armour of head, chest,
        ///  hands and legs, 29-37 three attacks of score, damage and chance, 38-39 experience,
        ///  40 ammunition plus one (0 none), 41 resistances (UWDamageTypes bits), 42-44 spells,
        ///  45 spell skill.
        /// </summary>
        public readonly struct Critter
        {
            public const int RecordSize = 48;
            public const int AttackCount = 3;

            private const int FlierFlag = 0x01;
            private const int SwimmerFlag = 0x02;
            private const int PassiveFlag = 0x04;
            private const int CasterFlag = 0x08;
            private const int BleedsFlag = 0x10;
            private const int OnePieceFlag = 0x20;
            private const int FirstArmourByte = 25;
            private const int FirstAttackByte = 29;
            private const int FirstSpellByte = 42;
            public const int SpellSkillByte = 45;

            private readonly byte[] myRow;

            /// <summary>Copies the row at piAt; a short table leaves the missing bytes 0.</summary>
            public Critter(byte[] pyData, int piAt)
            {
                myRow = new byte[RecordSize];
                if (pyData != null && piAt >= 0 && piAt < pyData.Length)
                {
                    Array.Copy(pyData, piAt, myRow, 0, Math.Min(RecordSize, pyData.Length - piAt));
                }
            }

            /// <summary>The row's bytes; null for a default row.</summary>
            public byte[] Row => myRow;

            public int RowByte(int piIndex)
            {
                return myRow != null && piIndex >= 0 && piIndex < myRow.Length ? myRow[piIndex] : 0;
            }

            private bool fFlag(int piFlag) => (RowByte(3) & piFlag) != 0;

            public int Level => RowByte(0);
            public int GeneralType => RowByte(1);
            public int Race => RowByte(2);
            public bool IsFlier => fFlag(FlierFlag);
            public bool IsSwimmer => fFlag(SwimmerFlag);
            public bool IsPassive => fFlag(PassiveFlag);
            public bool IsCaster => fFlag(CasterFlag);
            public bool BleedsOnHit => fFlag(BleedsFlag);
            // A body without a head or limbs of its own shows every blow at the chest.
            public bool IsOnePiece => fFlag(OnePieceFlag);
            public int Vitality => UWBinary.Read16OrZero(myRow, 4);
            public int DefensePower => RowByte(6);
            public int ArmourKind => RowByte(7) & 3;
            public int BloodAndRemains => RowByte(8);
            public int WeaponKind => RowByte(9) & 0x0F;
            public int DoorSkill => RowByte(11);
            public int Initiative => RowByte(12);
            public int Morale => RowByte(13);
            public int TravelRange => RowByte(14);
            public int PoisonDamage => RowByte(15);
            public int SightRange => RowByte(16);
            public int NoiseRange => RowByte(17);
            public int LoudnessAsTarget => RowByte(18);
            public int VisibilityAsTarget => RowByte(19);
            public int Speed => RowByte(20);
            public int WanderSpeed => RowByte(21);
            public int Restlessness => RowByte(22);
            public int Dexterity => RowByte(23);
            public int Power => RowByte(24);
            public int Experience => UWBinary.Read16OrZero(myRow, 38);
            public int SpellSkill => RowByte(SpellSkillByte);
            public int Resistances => RowByte(41);

            // The armour of a body part 0..3; other parts have none.
            public int ArmourOf(int piPart) => piPart >= 0 && piPart < 4 ? RowByte(FirstArmourByte + piPart) : 0;

            // Attacks 0..2: the score, the base damage and the weight each is chosen with.
            public int AttackScore(int piAttack) => fAttackByte(piAttack, 0);
            public int AttackDamage(int piAttack) => fAttackByte(piAttack, 1);
            public int AttackChance(int piAttack) => fAttackByte(piAttack, 2);

            private int fAttackByte(int piAttack, int piField)
            {
                return piAttack >= 0 && piAttack < AttackCount ? RowByte(FirstAttackByte + piAttack * 3 + piField) : 0;
            }

            /// <summary>The ammunition object's offset from 16, or -1 when the creature shoots nothing.</summary>
            public int Ammunition => RowByte(40) - 1;

            // Spells 0..2 as spell numbers.
            public int Spell(int piSlot) => piSlot >= 0 && piSlot < 3 ? RowByte(FirstSpellByte + piSlot) : 0;
        }

        /// <summary>
        /// One melee weapon's row of the object class tables, 8 bytes: 0 slash, 1 bash and 2 stab
        /// damage, 3 and 4 the least and the most charge (over 128), 5 attack speed, 6 skill type
        /// (3 sword, 4 axe, 5 mace, 6 fists), 7 durability.
        /// </summary>
        public readonly struct MeleeWeapon
        {
            public const int RecordSize = 8;

            public readonly int SlashDamage;
            public readonly int BashDamage;
            public readonly int StabDamage;
            public readonly int MinCharge;
            public readonly int MaxCharge;
            public readonly int AttackSpeed;
            public readonly int SkillType;
            public readonly int Durability;

            public MeleeWeapon(byte[] pyData, int piAt)
            {
                SlashDamage = fByte(pyData, piAt);
                BashDamage = fByte(pyData, piAt + 1);
                StabDamage = fByte(pyData, piAt + 2);
                MinCharge = fByte(pyData, piAt + 3);
                MaxCharge = fByte(pyData, piAt + 4);
                AttackSpeed = fByte(pyData, piAt + 5);
                SkillType = fByte(pyData, piAt + 6);
                Durability = fByte(pyData, piAt + 7);
            }

            private static int fByte(byte[] pyData, int piAt)
            {
                return pyData != null && piAt >= 0 && piAt < pyData.Length ? pyData[piAt] : 0;
            }
        }
    }
}
