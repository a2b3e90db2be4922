namespace UWDataImport.UWData
{
   // What one attack resolution produces, before anything consumes it.
   //
   // Damage is the rolled value after critical doubling and charge scaling and, for a creature defender,
   // after armour subtraction. The hit nibble the courier packs is `rolled << 2`
   // (`uo_hack_it_up.c:19654`). `BlockedSound` is `UWAttackResolution.NoSound` where no sound is made.
   public readonly struct UWAttackOutcome
   {
      public readonly UWSkillCheck.ResultEnum Result;
      public readonly UWDefenderKind DefenderKind;
      public readonly int Part;
      public readonly int Rolled;
      /// <summary>
      /// Equals Rolled unless the defender is a creature, whose armour has been subtracted.
      /// </summary>
      public readonly int Damage;
      public readonly int BlockedSound;
      /// <summary>
      /// Index 1 sends a non-player, non-missile blow down the player's own blow.
      /// </summary>
      public readonly int Attacker;

      // which of the table's two verb tails the hit is walked down; false is every ordinary hit
      public readonly bool IsMissile;
      /// <summary>
      /// 4 for every melee outcome; a missile carries its own type.
      /// </summary>
      public readonly int DamageType;

      // the wound the shared roll-result tail would set and `fun_0f_3f9f` would fetch, when the
      // defender is the player. Empty for a creature or a door.
      public readonly UWDamageRequest PlayerRequest;

      public UWAttackOutcome(UWSkillCheck.ResultEnum peResult, UWDefenderKind peKind, int piPart, int piRolled, int piDamage, int piBlockedSound, int piAttacker, bool pbMissile, int piDamageType, UWDamageRequest pORequest)
      {
         Result = peResult;
         DefenderKind = peKind;
         Part = piPart;
         Rolled = piRolled;
         Damage = piDamage;
         BlockedSound = piBlockedSound;
         Attacker = piAttacker;
         IsMissile = pbMissile;
         DamageType = piDamageType;
         // Left default for any defender but the player.
         PlayerRequest = pORequest;
      }

      /// <summary>
      /// A critical success counts as a hit too.
      /// </summary>
      public bool Hit => UWSkillCheck.IsSuccess(Result);
      public bool Critical => Result == UWSkillCheck.ResultEnum.CriticalSuccess;

      // `uo_hack_it_up.c:19654`: the hit nibble the tail would pack onto a `0x034e` — non-zero exactly
      // when something was rolled, even for the body that armour reduced to nothing.
      public int HitVolume => UWAttackResolution.HitVolume(Rolled);

      // The comparison half of `uw_effect.c:260`'s gate: a missing trace is a hit the armour ate.
      public bool LeavesTrace => Damage > 0;

      // What the blow does to whoever receives it: the player's wound request, a missile, a
      // creature's blow, or the player's own blow.
      public UWBlow Blow => DefenderKind == UWDefenderKind.Player
         ? UWBlow.ToPlayer(in PlayerRequest, Attacker)
         : IsMissile ? UWBlow.Missile(Damage, DamageType, Attacker)
         : Attacker != 1 ? UWBlow.CreatureBlow(Damage, Attacker)
         : UWBlow.PlayerBlow(Damage);

      public override string ToString()
         => Result + " part " + Part + " rolled " + Rolled + " damage " + Damage + (BlockedSound != UWAttackResolution.NoSound ? " blocked " + BlockedSound : "");
   }
}
