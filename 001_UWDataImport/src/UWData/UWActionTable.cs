/*
 * Maps each UWAct value to one of three action maps by its integer range, and to its name within
 * that map. TryFind reverses this by scanning every value below Count. NameOf strips the Noclip
 * prefix from that range's enum names, so lookups use the bare name.
 */
namespace UWDataImport.UWData {
    public static class UWActionTable {
        public const string PlayerMap = "Player";
        public const string NoclipMap = "Noclip";
        public const string DebugMap = "Debug";

        public const int Count = 82;

        public const UWAct FirstNoclip = UWAct.NoclipMove;
        public const UWAct FirstDebug  = UWAct.ToggleOverlay;
        private const string NoclipPrefix = "Noclip";

        public static string MapOf(UWAct peAct) {
            // Values below 68 are Player, 68 to 72 Noclip, and 73 and up Debug; for example, 70
            // gives Noclip.
            if ((int)peAct < 73) {
                if ((int)peAct < 68)
                    return PlayerMap;

                return NoclipMap;
            }

            return DebugMap;
        }

        public static string NameOf(UWAct peAct) {
            string sName = peAct.ToString();

            if ((int)peAct >= 68 && (int)peAct < 73)
                return sName.Substring(NoclipPrefix.Length);

            return sName;
        }

        public static bool TryFind(string psMap, string psAction, out UWAct peAct) {
            for (int iAct = 0; iAct < Count; iAct++) {
                UWAct eAct = (UWAct)iAct;

                if (MapOf(eAct) != psMap || NameOf(eAct) != psAction)
                    continue;

                peAct = eAct;
                return true;
            }

            // With no match the out value is still set to Move, so callers must check the result.
            peAct = UWAct.Move;
            return false;
        }

        public static UWAct ModernSlot(int piSlot) {
            return (UWAct)(58 + piSlot);
        }
    }
}
