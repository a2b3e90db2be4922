/*
 * Static shortcuts to the quest flag store of UWGameSession.Current. Each call looks up Current
 * again, so after the session changes, calls reach the new session's store.
 */
using System.Collections.Generic;
namespace UWDataImport.UWData {
    // The quest flag store of the current session.
    public static class UWQuestFlags {
        public static int Get(int piFlag) { return UWGameSession.Current.Quests.Get(piFlag); }
        public static void Set(int piFlag, int piValue) { UWGameSession.Current.Quests.Set(piFlag, piValue); }
        public static IReadOnlyDictionary<int, int> All { get { return UWGameSession.Current.Quests.All; } }
        public static void Clear() { UWGameSession.Current.Quests.Clear(); }
    }
}
