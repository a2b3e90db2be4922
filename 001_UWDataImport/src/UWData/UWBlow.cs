namespace UWDataImport.UWData
{
    /// <summary>
    /// One blow as it is handed to the world: how much, of what damage type, from whom, and for
    /// the player the damage request the pipeline takes. The attacker is an object index, 1 the
    /// player, 0 nobody.
    /// </summary>
    public readonly struct UWBlow
    {
        public enum KindEnum
        {
            ToPlayer,
            CreatureBlow,
            PlayerBlow,
            Missile,
            Blast,
            Trap,
            Lava,
        }

        // The dice of a lava burn on a creature.
        public const int LavaDice = 2;
        public const int LavaDieRange = 4;

        public readonly KindEnum Kind;
        public readonly int Damage;
        public readonly int DamageType;
        public readonly int Attacker;
        public readonly UWDamageRequest Request;

        private UWBlow(KindEnum peKind, int piDamage, int piDamageType, int piAttacker, in UWDamageRequest pORequest)
        {
            Kind = peKind;
            Damage = piDamage;
            DamageType = piDamageType;
            Attacker = piAttacker;
            Request = pORequest;
        }

        private UWBlow(KindEnum peKind, int piDamage, int piDamageType, int piAttacker)
            : this(peKind, piDamage, piDamageType, piAttacker, default(UWDamageRequest))
        {
        }

        // A wound the pipeline takes as it is.
        public static UWBlow ToPlayer(in UWDamageRequest pORequest, int piAttacker = 0)
        {
            return new UWBlow(KindEnum.ToPlayer, pORequest.Amount, pORequest.Type, piAttacker, in pORequest);
        }

        public static UWBlow CreatureBlow(int piDamage, int piAttacker)
        {
            return new UWBlow(KindEnum.CreatureBlow, piDamage, UWDamageTypes.Physical, piAttacker);
        }

        public static UWBlow PlayerBlow(int piDamage)
        {
            return new UWBlow(KindEnum.PlayerBlow, piDamage, UWDamageTypes.Physical, 1);
        }

        public static UWBlow Missile(int piDamage, int piDamageType, int piAttacker)
        {
            return new UWBlow(KindEnum.Missile, piDamage, piDamageType, piAttacker);
        }

        public static UWBlow Blast(int piDamage, int piDamageType, int piAttacker)
        {
            return new UWBlow(KindEnum.Blast, piDamage, piDamageType, piAttacker);
        }

        // A trap's blow has no attacker.
        public static UWBlow Trap(int piDamage, int piDamageType)
        {
            return new UWBlow(KindEnum.Trap, piDamage, piDamageType, 0);
        }

        // A burn from lava underfoot: two dice of four, fire.
        public static UWBlow Lava()
        {
            return new UWBlow(KindEnum.Lava, UWRandom.RollDice(LavaDice, LavaDieRange), UWDamageTypes.PlainFire, 0);
        }

        /// <summary>The request this blow makes of the player's damage pipeline.</summary>
        public UWDamageRequest PlayerRequest
        {
            get
            {
                switch (Kind)
                {
                    case KindEnum.ToPlayer: return Request;
                    case KindEnum.CreatureBlow: return UWDamageRequest.CreatureBlow(Damage, UWDamageRequest.NoBodyPart, false);
                    case KindEnum.Missile: return UWDamageRequest.Missile(Damage, DamageType, UWDamageRequest.NoBodyPart, Attacker);
                    case KindEnum.Blast: return UWDamageRequest.Blast(Damage, DamageType);
                    case KindEnum.Lava: return UWDamageRequest.Lava(Damage);
                    case KindEnum.Trap:
                        return DamageType == UWDamageTypes.Physical ? UWDamageRequest.Trap(Damage) : UWDamageRequest.Plain(Damage, DamageType);
                    default: return UWDamageRequest.Plain(Damage, DamageType);
                }
            }
        }

        public override string ToString()
        {
            return Kind + " " + Damage + " type " + DamageType + " from " + Attacker;
        }
    }
}
