namespace UWDataImport.UWData
{
   // What one attacker brings to an attack resolution, and nothing that needs the resource loaded.
   //
   // `Score`/`BaseDamage` are `UWCritterCombat.GetAttackScore/GetAttackDamage`, with the strength
   // bonus added for a strong attack. `Charge` and `Flank` are caller-decided.
   public readonly struct UWAttackerStats
   {
      public readonly int Index;
      public readonly int Score;          // {0x25, 0x26}
      public readonly int BaseDamage;     // {0x25, 0x27}
      public readonly int Charge;         // fun_0f_260c: turbo returns 25, everyone else 4
      public readonly int Flank;          // 9 or 17, caller-decided
      public readonly int WeaponKind;     // {0x25,0x2c}&0x0f: 0 hand, 1 bludgeon, 2 polearm, 3 ranged
      public readonly bool RowArmourMetal; // {0x25,0x25}&3==1, but never the player bit on this path

      // The creature's poison byte from its row; zero means no poison.
      public readonly int PoisonByte;

      // The damage an attacker without a row is given.
      public const int NoRowDamage = 3;

      public UWAttackerStats(int piIndex, int piScore, int piBaseDamage, int piCharge, int piFlank, int piWeaponKind, bool pbRowArmourMetal, int piPoisonByte = 0)
      {
         Index = piIndex;
         Score = piScore;
         BaseDamage = piBaseDamage;
         Charge = piCharge;
         Flank = piFlank;
         WeaponKind = piWeaponKind;
         RowArmourMetal = pbRowArmourMetal;
         PoisonByte = piPoisonByte;
      }

      /// <summary>
      /// Index 1 is the player; every other index counts as not the player.
      /// </summary>
      public bool IsPlayer => Index == 1;

      public static UWAttackerStats Creature(UWObjectClassProperties.Critter pORow, bool pbHasRow, int piAttack, bool pbStrong, int piIndex, int piCharge, int piFlank)
      {
         int lScore = 0;
         // Without a row the attacker scores 0, deals NoRowDamage, takes no strong bonus and
         // carries no poison.
         int lDamage = NoRowDamage;
         if (pbHasRow)
         {
            lScore = UWCritterCombat.GetAttackScore(pORow, piAttack);
            lDamage = UWCritterCombat.GetAttackDamage(pORow, piAttack);
            // The strong bonuses add to both score and damage, and only when a row exists.
            if (pbStrong)
            {
               lScore += UWCritterCombat.GetStrongScoreBonus();
               lDamage += UWCritterCombat.GetStrongDamageBonus();
            }
         }
         // Weapon kind and armour metal are read from the row even when pbHasRow is false; only
         // poison is zeroed then.
         return new UWAttackerStats(piIndex, lScore, lDamage, piCharge, piFlank, pORow.WeaponKind, pORow.ArmourKind == 1, pbHasRow ? pORow.PoisonDamage : 0);
      }

      public override string ToString()
         => "attacker " + Index + " score " + Score + " damage " + BaseDamage + " charge " + Charge + " flank " + Flank;
   }
}
