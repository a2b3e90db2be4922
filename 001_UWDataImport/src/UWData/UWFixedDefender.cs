namespace UWDataImport.UWData
{
   // All a defender is to int_038e_16fe, and all a test needs one to be: who you are, and what you
   // stand in is a function of the body part rolled on you.
   //
   // Armour word plus protection word is the whole of int_038e_16fe. `IsArmourMetalAt` is callback
   // zero's verdict on the worn byte. Nothing here knows either answer until a defender is asked
   // about a part, which is exactly when the game asks.
   public sealed class UWFixedDefender : IUWAttackDefender
   {
      private readonly UWDefenderKind meKind;
      private readonly int miDefence;
      private readonly int miArmour;
      private readonly int miProtection;
      private readonly bool mbArmourMetal;

      public int CriticalHits;
      /// <summary>
      /// Stays -1 until the first critical; CriticalHits counts every call.
      /// </summary>
      public int LastCriticalPart = -1;

      public UWFixedDefender(UWDefenderKind peKind, int piDefence = 0, int piArmour = 0, int piProtection = 0, bool pbArmourMetal = false)
      {
         meKind = peKind;
         miDefence = piDefence;
         miArmour = piArmour;
         miProtection = piProtection;
         mbArmourMetal = pbArmourMetal;
      }

      public UWDefenderKind DefenderKind => meKind;
      public int Defence => miDefence;
      /// <summary>
      /// The part is ignored: every body part reports the same protection, armour and metal flag.
      /// </summary>
      public int ProtectionAt(int piPart) => miProtection;
      public int ArmourAt(int piPart) => miArmour;
      public bool IsArmourMetalAt(int piPart) => mbArmourMetal;

      public void OnCriticalHit(int piPart)
      {
         CriticalHits++;
         LastCriticalPart = piPart;
      }
   }
}
