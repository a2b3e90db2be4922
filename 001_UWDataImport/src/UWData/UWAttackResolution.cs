using System;

namespace UWDataImport.UWData
{
   // One blow, start to finish: did it land, how hard, and does it do anything about it.
   //
   // Everything the exchange is made of is ported and held by its own fixtures — selection, skill
   // check, the body-part roll, armour subtraction, critical doubling and charge scaling — and those
   // stop where the inspector's stop: at "how much". This is the step they stop short of. `UWBlow`
   // applies damage, and the role flag decides who owes that gift back.
   public static class UWAttackResolution
   {
      public const int NoPart = -1;
      public const int NoSound = -1;
      public const int NoMissileDamage = -1;

      // Whether a creature's blow on another creature of the same side is spared.
      public static bool SparesSameSide(bool pbAttackerIsPlayer, UWDefenderKind peDefender, bool pbAttackerAlly, bool pbDefenderAlly)
         => !pbAttackerIsPlayer && peDefender == UWDefenderKind.Creature && pbAttackerAlly == pbDefenderAlly;

      // Fixture-held: the same inputs are passed through, so the comparison is the proof.
      public static UWSkillCheck.ResultEnum Check(in UWAttackerStats pOAttacker, IUWAttackDefender pIDefender, int piPart)
      {
         // With no defender the blow always succeeds, and LastCritical keeps whatever an earlier
         // check left in it.
         if (pIDefender == null || pIDefender.DefenderKind == UWDefenderKind.None)
            return UWSkillCheck.ResultEnum.Success;
         // Only the player's protection enters the hit check; creatures and objects are checked
         // against zero.
         int lProtection = pIDefender.DefenderKind == UWDefenderKind.Player ? pIDefender.ProtectionAt(piPart) : 0;
         UWSkillCheck.ResultEnum lResult = UWCritterCombat.ResolveHit(pOAttacker.Score, pOAttacker.Flank, lProtection, pIDefender.Defence);
         // One static flag serves every caller; it reflects the most recent Check or Missile call.
         LastCritical = lResult == UWSkillCheck.ResultEnum.CriticalSuccess;
         return lResult;
      }

      // Whether the check just run came back a critical. Held beside the check rather than on it so
      // `UWCritterCombat` and its fixtures — which pin the check's result values — are untouched.
      public static bool LastCritical { get; private set; }

      // What landing or missing does, decided from a result already drawn. Kept apart from the check
      // so a caller that needs the result for something else can still ask how the blow lands.
      public static UWAttackOutcome Land(in UWAttackerStats pOAttacker, IUWAttackDefender pIDefender, int piPart, UWSkillCheck.ResultEnum peResult)
      {
         // A null defender is treated as kind None.
         UWDefenderKind lKind = pIDefender?.DefenderKind ?? UWDefenderKind.None;
         // A miss reports zero rolled and zero damage. Only the blocked sound and, against the
         // player, a miss request are filled.
         if (!UWSkillCheck.IsSuccess(peResult))
            // int_0011_34df: a miss does no damage; only the blocked sound is decided.
            return new UWAttackOutcome(peResult, lKind, piPart, 0, 0, BlockedSound(in pOAttacker, pIDefender, piPart), pOAttacker.Index, false, 4, lKind == UWDefenderKind.Player ? UWDamageRequest.CreatureMiss() : default);

         int lBase = pOAttacker.BaseDamage;
         bool lCritical = peResult == UWSkillCheck.ResultEnum.CriticalSuccess;
         if (lCritical)
         {
            // The multiplier applies to the base before the roll and the charge scaling, not to
            // the rolled value. Only a player defender is told of the critical.
            lBase *= UWCritterCombat.GetCriticalMultiplier();
            if (lKind == UWDefenderKind.Player)
               pIDefender.OnCriticalHit(piPart);
         }
         // The order is critical multiplier, then damage roll, then charge scaling.
         int lRolled = UWCritterCombat.ScaleByCharge(UWCritterCombat.RollDamage(lBase), pOAttacker.Charge, pOAttacker.Flank);
         // Armour comes off only for a creature; the player's request and an object both carry the
         // unreduced roll.
         int lAfterArmour = lKind == UWDefenderKind.Creature ? UWCritterCombat.SubtractArmour(lRolled, pIDefender.ArmourAt(piPart)) : lRolled;
         // Melee outcomes always carry damage type 4.
         return new UWAttackOutcome(peResult, lKind, piPart, lRolled, lAfterArmour, NoSound, pOAttacker.Index, false, 4, lKind == UWDefenderKind.Player ? UWDamageRequest.CreatureBlow(lRolled, piPart, lCritical) : default);
      }

      public static UWAttackOutcome Resolve(in UWAttackerStats pOAttacker, IUWAttackDefender pIDefender, int piPart)
         => Land(in pOAttacker, pIDefender, piPart, Check(in pOAttacker, pIDefender, piPart));

      // The player's half of `UWCritterCombat.UWPerformPlayerBlow`: the check with the defender's
      // own defence, the weapon wear where `WearsPlayersWeapon` allows it, then the landing.
      // `Hit`/`Critical` expose the result rather than acting on it.
      public static UWAttackOutcome PlayerBlow(in UWAttackerStats pOAttacker, IUWAttackDefender pIDefender, int piPart, int piTargetObjectId, bool pbTargetWearsWeapon, Action<int, int> pFWearWeapon)
      {
         // The check runs once, and wear and landing both use this one result, so neither draws a
         // second.
         UWSkillCheck.ResultEnum lResult = Check(in pOAttacker, pIDefender, piPart);
         UWDefenderKind lKind = pIDefender?.DefenderKind ?? UWDefenderKind.None;
         // With no wear callback the weapon never wears, but the check still runs.
         if (pFWearWeapon != null && WearsPlayersWeapon(lKind, piTargetObjectId, lResult, pbTargetWearsWeapon, out int lCount, out int lRange))
            pFWearWeapon(lCount, lRange);
         return Land(in pOAttacker, pIDefender, piPart, lResult);
      }

      // The gate around fun_10af_01a2: with no defender behind the target, the object itself decides
      // via `WearsWeaponOnDoor` and the wear is two dice of four; against a creature that wears it,
      // only a critical failure wears the weapon, by two dice of three.
      public static bool WearsPlayersWeapon(UWDefenderKind peKind, int piTargetObjectId, UWSkillCheck.ResultEnum peResult, bool pbCreatureWearsIt, out int piDiceCount, out int piDiceRange)
      {
         piDiceCount = 0;
         piDiceRange = 0;
         // Kind None is the door path: the target object alone decides, whatever the result.
         if (peKind == UWDefenderKind.None)
         {
            if (!UWEquipmentWear.WearsWeaponOnDoor(piTargetObjectId))
               return false;
            piDiceCount = 2;
            piDiceRange = 4;
            return true;
         }
         // Player and Object defenders never wear the weapon here.
         if (peKind != UWDefenderKind.Creature || peResult != UWSkillCheck.ResultEnum.CriticalFailure || !pbCreatureWearsIt)
            return false;
         piDiceCount = 2;
         piDiceRange = 3;
         return true;
      }

      // fun_11f1_092f's whole hit half, from the probe that picks the body part to the blow: the
      // attacker's record is resolved out, the part is picked against the defender's own exposure,
      // and the blow goes on from there. The out-band is the attacker's record for the poison and
      // other steps that want it afterwards.
      public static UWAttackOutcome CreatureBlow(UWObjectClassProperties.Critter pORow, bool pbHasRow, int piAttack, bool pbStrong, int piIndex, int piCharge, int piFlank, int piOwnFeet, int piOwnHeight, IUWAttackDefender pIDefender, int piDefenderFeet, int piDefenderTop, out UWAttackerStats pOAttacker)
      {
         UWCritterCombat.RollCritterBlowProbe(piOwnFeet, piOwnHeight, out int lProbeStep, out int lProbeWord);
         pOAttacker = UWAttackerStats.Creature(pORow, pbHasRow, piAttack, pbStrong, piIndex, piCharge, piFlank);
         // The part is picked against the defender's feet and top, using the attacker's probe.
         int lPart = UWArmourProtection.PickBodyPart(piDefenderFeet, piDefenderTop, lProbeStep, lProbeWord);
         return Resolve(in pOAttacker, pIDefender, lPart);
      }

      // Whether a hit on `piPart` makes the clang, and on what: the player's worn armour for the
      // part, otherwise the attacker's row armour view; no defender means no sound.
      public static int BlockedSound(in UWAttackerStats pOAttacker, IUWAttackDefender pIDefender, int piPart)
      {
         UWDefenderKind lKind = pIDefender?.DefenderKind ?? UWDefenderKind.None;
         if (lKind == UWDefenderKind.None)
            return NoSound;
         // For a creature defender the metal flag is the attacker's own row armour, not anything
         // on the defender.
         bool lMetal = lKind == UWDefenderKind.Player ? pIDefender.IsArmourMetalAt(piPart) : pOAttacker.RowArmourMetal;
         // Reads UWGameSession.Current directly, so a session must exist before any blocked sound
         // is asked for.
         return UWGameSession.Current.Game.Combat.BlockedSound(pOAttacker.WeaponKind, lMetal);
      }

      // fun_11f1_0e72 from the attack to the outcome: no hit roll, one dice of the range under the
      // projectile's own damage field with no charge or attribute bonus, and the creature
      // defender's armour subtracted against the part that was hit.
      public static UWAttackOutcome Missile(int piBaseDamage, int piDamageType, int piAttacker, IUWAttackDefender pIDefender, int piPart, int piOwner)
      {
         // No check runs for a missile, so the flag is cleared to keep an earlier melee critical
         // from showing.
         LastCritical = false;
         UWDefenderKind lKind = pIDefender?.DefenderKind ?? UWDefenderKind.None;
         int lRolled = RollMissile(piBaseDamage);
         int lAfterArmour = lKind == UWDefenderKind.Creature ? UWCritterCombat.SubtractArmour(lRolled, pIDefender.ArmourAt(piPart)) : lRolled;
         // A missile outcome is always a hit with no blocked sound, whatever it struck.
         return new UWAttackOutcome(UWSkillCheck.ResultEnum.Success, lKind, piPart, lRolled, lAfterArmour, NoSound, piAttacker, true, piDamageType,
            lKind == UWDefenderKind.Player ? UWDamageRequest.Missile(lRolled, piDamageType, piPart, piOwner) : default);
      }

      // The flight's one draw: one dice of the record's own range. A negative base rolls nothing.
      public static int RollMissile(int piBaseDamage)
         => piBaseDamage < 0 ? 0 : UWCritterCombat.RollMissileDamage(piBaseDamage);

      // `uo_hack_it_up.c:19654`: the hit nibble the courier packs.
      public static int HitVolume(int piRolled)
         => piRolled << 2;

      // Whether the blow that just landed brings the creature's own poison with it. Only a melee
      // hit on the player is considered; -1 means no poison.
      public static int PoisonNibble(in UWAttackerStats pOAttacker, in UWAttackOutcome pOOutcome, int piCurrentNibble, int piDamageTypeProof)
      {
         // Missiles, misses and creature or object defenders never poison.
         if (!pOOutcome.Hit || pOOutcome.IsMissile || pOOutcome.DefenderKind != UWDefenderKind.Player)
            return -1;
         // The game's own gate runs first, then the nibble and damage-type test.
         if (!UWGameSession.Current.Game.Combat.PoisonGetsThrough(in pOAttacker, in pOOutcome))
            return -1;
         if (!UWCritterCombat.ShouldPoison(piCurrentNibble, pOAttacker.PoisonByte, piDamageTypeProof))
            return -1;
         return UWCritterCombat.GetPoisonNibble(pOAttacker.PoisonByte);
      }

      // The defender for an object a thrown weapon strikes: no defence, protection or armour, and
      // never metal.
      public static readonly IUWAttackDefender ObjectDefender = new UWFixedDefender(UWDefenderKind.Object, 0, 0, 0, false);
   }
}
