using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Fixes of script bugs in the shipped conversations, applied to a conversation's code as it
    /// is read while the deviation rule ConversationPatches is on. A patch names the words it
    /// expects at its address and is skipped where the code holds anything else (another
    /// release's or a mod's data).
    /// </summary>
    public static class UWConversationPatches
    {
        /// <summary>The original's value of the deviation: the scripts are patched.</summary>
        public const bool PatchesApplied = true;

        public sealed class Patch
        {
            public UWGame Game;
            public int Slot;
            public int Address;
            public ushort[] Expected;
            public ushort[] Replacement;
            public string Reason;
        }

        /// <summary>
        /// The fixes known; a fix found in a conversation is added here with the words it
        /// expects.
        /// </summary>
        public static readonly List<Patch> Known = new List<Patch>();

        /// <summary>
        /// Applies the known patches of the conversation's game and slot. Returns how many were
        /// applied; none while the rule is off.
        /// </summary>
        public static int Apply(UWConversations.Conversation pOConversation, UWGame peGame)
        {
            if (pOConversation == null || pOConversation.Code == null || !UWRules.Current.Deviations.ConversationPatches) return 0;
            int liApplied = 0;
            foreach (Patch lOPatch in Known)
            {
                if (lOPatch.Game != peGame || lOPatch.Slot != pOConversation.Slot) continue;
                if (TryApply(pOConversation.Code, lOPatch)) liApplied++;
                else UWLog.Warning("[Conversations] slot " + lOPatch.Slot + ": the fix \"" + lOPatch.Reason + "\" does not fit this data and is left out.");
            }
            return liApplied;
        }

        /// <summary>Puts a patch's words in place when the code holds the expected ones.</summary>
        public static bool TryApply(ushort[] pyCode, Patch pOPatch)
        {
            if (pyCode == null || pOPatch == null || pOPatch.Expected == null || pOPatch.Replacement == null
                || pOPatch.Replacement.Length != pOPatch.Expected.Length
                || pOPatch.Address < 0 || pOPatch.Address + pOPatch.Expected.Length > pyCode.Length) return false;
            for (int liWord = 0; liWord < pOPatch.Expected.Length; liWord++)
            {
                if (pyCode[pOPatch.Address + liWord] != pOPatch.Expected[liWord]) return false;
            }
            pOPatch.Replacement.CopyTo(pyCode, pOPatch.Address);
            return true;
        }
    }
}
