using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    //  The npcs that have a skill-advancement conversation, and the skills each one
    //  of them teaches, read off the calls their conversation code makes to the
    //  skill-advancement function.
    public static class UWTrainersUw2
    {
        //  The function every skill-advancement statement calls, and under which
        //  name.
        public const int AdvanceAbove = 10000;
        public const string SkillsFunction = "x_skills";

        /// <summary>
        /// Keyed by the conversations instance; each key is walked once and its result is kept for
        /// the life of the process, never rebuilt.
        /// </summary>
        private static readonly Dictionary<UWConversations, Dictionary<int, List<int>>> msCache =
            new Dictionary<UWConversations, Dictionary<int, List<int>>>();
        private static readonly Dictionary<DataImport, Dictionary<int, int>> msObjectOfSlot =
            new Dictionary<DataImport, Dictionary<int, int>>();

        //  Only the first slots of a level's master list are looked at, and a
        //  creature is object 64 .. 127.
        private const int MobileSlots = 256;
        private const int FirstCreature = 64;
        private const int CreatureEnd = 128;

        //  Every trainer there is, keyed by conversation slot.
        //
        //  Built by walking every conversation once, and cached.
        public static Dictionary<int, List<int>> All(UWConversations pOConversations)
        {
            // A null source gets a fresh empty map that is not cached.
            if (pOConversations == null) return new Dictionary<int, List<int>>();
            // The lock makes concurrent first callers share one walk. Every caller gets the same
            // cached dictionary, so changing it changes all later results.
            lock (msCache)
            {
                Dictionary<int, List<int>> lDictionary;
                if (msCache.TryGetValue(pOConversations, out lDictionary))
                    return lDictionary;
                lDictionary = new Dictionary<int, List<int>>();
                for (int lSlot = 0; lSlot < pOConversations.SlotCount; ++lSlot)
                {
                    UWConversations.Conversation lConversation = null;
                    // A slot whose conversation fails to load counts as teaching nothing, so one
                    // bad slot does not stop the walk.
                    try { lConversation = pOConversations.GetConversation(lSlot); }
                    catch (Exception) { lConversation = null; }
                    List<int> lSkills = SkillsTaught(lConversation);
                    // Only slots that teach at least one skill get an entry, which is what Teaches
                    // tests for.
                    if (lSkills.Count > 0)
                        lDictionary[lSlot] = lSkills;
                }
                msCache[pOConversations] = lDictionary;
                return lDictionary;
            }
        }

        public static string NameOf(DataImport pOData, int piSlot)
        {
            //  The name the strings give the conversation partner, or else the
            //  name of the first creature in any level with that whoami.
            string lsName = UWText.Block(pOData, 7, piSlot + 17, string.Empty).Trim();
            // A name from the strings wins. Without data or levels there is nothing to fall back
            // on, so the possibly empty name is returned.
            if (lsName.Length > 0 || pOData == null || pOData.Levels == null) return lsName;
            lock (msObjectOfSlot)
            {
                Dictionary<int, int> lSlots;
                // The whoami-to-object map is built once per DataImport and cached like All.
                if (!msObjectOfSlot.TryGetValue(pOData, out lSlots))
                {
                    lSlots = new Dictionary<int, int>();
                    foreach (UWLevel lLevel in pOData.Levels)
                    {
                        if (lLevel == null || lLevel.Masterlist == null) continue;
                        // Slot 0 is skipped, so at most slots 1 .. 255 of each level are read.
                        for (int lIndex = 1; lIndex < lLevel.Masterlist.Count && lIndex < MobileSlots; ++lIndex)
                        {
                            UWNpc lCreature = lLevel.Masterlist[lIndex] as UWNpc;
                            // The first match in level order wins; later creatures with the same
                            // whoami are ignored.
                            if (lCreature != null && lCreature.ID >= FirstCreature && lCreature.ID < CreatureEnd
                                && !lSlots.ContainsKey(lCreature.NPCwhoami))
                                lSlots[lCreature.NPCwhoami] = lCreature.ID;
                        }
                    }
                    msObjectOfSlot[pOData] = lSlots;
                }
                int lId;
                // An unknown slot gives an empty name.
                return lSlots.TryGetValue(piSlot, out lId)
                    ? UWText.Capitalised(UWText.ObjectName(pOData, lId, false, false, string.Empty, UWGrammarCase.Nominative))
                    : string.Empty;
            }
        }

        public static bool Teaches(UWConversations pOConversations, int piSlot)
        {
            return All(pOConversations).ContainsKey(piSlot);
        }

        //  The skills the reachable calls to the skill-advancement function hand
        //  out, each once, in the order of the calls.
        public static List<int> SkillsTaught(UWConversations.Conversation pOConversation)
        {
            List<int> lSkills = new List<int>();
            if (pOConversation == null || pOConversation.Code == null) return lSkills;

            //  The number under which the conversation imports the
            //  skill-advancement function.
            int lnSkillsFunction = -1;
            // If the function is imported more than once, the last matching import wins.
            foreach (UWConversations.Import lImport in pOConversation.Imports)
                if (lImport.IsFunction && lImport.Name == SkillsFunction) lnSkillsFunction = lImport.IdOrAddress;
            if (lnSkillsFunction < 0) return lSkills;

            ushort[] lyCode = pOConversation.Code;
            bool[] lbReachable = fReachable(lyCode);

            //  The value last stored at each address by PUSHI value, PUSHI_EFF
            //  address, SWAP, STO.
            Dictionary<int, int> lAttributeOfConst = new Dictionary<int, int>();
            //  Index-aligned listings of opcodes and their operands, built once.
            List<int> lOps = new List<int>();
            List<int> lOperands = new List<int>();
            // The index skips past an operand word. An operand-taking opcode in the last word gets
            // operand 0.
            for (int lIndex = 0; lIndex < lyCode.Length; ++lIndex)
            {
                int lnOp = lyCode[lIndex];
                int lnAt = lIndex;
                // lOps and lOperands are indexed by instruction count, while lnAt keeps the word
                // address that lbReachable uses.
                bool lbHasOperand = UWConversationDisassembler.HasImmediateOperand((UWConversationDisassembler.Opcode)lnOp);
                int lnOperand = lbHasOperand && lIndex + 1 < lyCode.Length ? lyCode[lIndex + 1] : 0;
                if (lbHasOperand) ++lIndex;

                lOps.Add(lnOp);
                lOperands.Add(lnOperand);

                int lnHere = lOps.Count;
                // E.g. PUSHI 12, PUSHI_EFF 40, SWAP, STO records address 40 holding 12. Stores
                // count whether reachable or not, and the last one in code order wins, not the
                // last executed.
                if (lnOp == (int)UWConversationDisassembler.Opcode.STO && lnHere >= 4
                    && lOps[lnHere - 2] == (int)UWConversationDisassembler.Opcode.SWAP
                    && lOps[lnHere - 3] == (int)UWConversationDisassembler.Opcode.PUSHI_EFF
                    && lOps[lnHere - 4] == (int)UWConversationDisassembler.Opcode.PUSHI)
                {
                    // The value is read as signed, so 0xFFFF is stored as -1.
                    lAttributeOfConst[lOperands[lnHere - 3]] = (short)lOperands[lnHere - 4];
                }

                //  A reachable call of the skill-advancement function: its two
                //  arguments are the last two addresses pushed that are not
                //  stored into. The last one pushed has to hold a value above
                //  AdvanceAbove, the one before it the skill.
                if (lnOp != (int)UWConversationDisassembler.Opcode.CALLI) continue;
                // Unreachable calls are skipped, so dead code never adds a trainer.
                if (lnOperand != lnSkillsFunction || !lbReachable[lnAt]) continue;
                List<int> lArguments = new List<int>();
                // The search starts two instructions before the call, so neither the call nor the
                // instruction right before it is taken as an argument. lArguments[0] is the later
                // push.
                for (int lBack = lnHere - 3; lBack >= 0 && lArguments.Count < 2; --lBack)
                {
                    if (lOps[lBack] != (int)UWConversationDisassembler.Opcode.PUSHI_EFF) continue;
                    if (lBack + 1 >= lnHere || lOps[lBack + 1] != (int)UWConversationDisassembler.Opcode.SWAP)
                        lArguments.Add(lOperands[lBack]);
                }
                // Fewer than two argument addresses means the call is ignored.
                if (lArguments.Count != 2) continue;

                int lnAdvance;
                if (!lAttributeOfConst.TryGetValue(lArguments[0], out lnAdvance)) continue;
                // The advance value must be strictly greater: exactly 10000 does not count.
                if (lnAdvance <= AdvanceAbove) continue;
                int lnSkill;
                if (!lAttributeOfConst.TryGetValue(lArguments[1], out lnSkill)) continue;
                // Negative skills are dropped, and a skill taught by several calls is listed once,
                // at its first call.
                if (lnSkill < 0 || lSkills.Contains(lnSkill)) continue;
                lSkills.Add(lnSkill);
            }
            return lSkills;
        }

        //  Which instructions could run at all, followed from the start of the
        //  code through jumps, branches and calls.
        private static bool[] fReachable(ushort[] pyCode)
        {
            // Only instruction starts are marked, never operand words. Marking before following
            // makes loops terminate, and targets outside the code are dropped.
            bool[] lbReachable = new bool[pyCode.Length];
            Stack<int> lStarts = new Stack<int>();
            lStarts.Push(0);
            while (lStarts.Count > 0)
            {
                int lnAt = lStarts.Pop();
                if (lnAt < 0 || lnAt >= pyCode.Length || lbReachable[lnAt]) continue;
                lbReachable[lnAt] = true;

                UWConversationDisassembler.Opcode lOp = (UWConversationDisassembler.Opcode)pyCode[lnAt];
                bool lbHasOperand = UWConversationDisassembler.HasImmediateOperand(lOp);
                int lnOperand = lbHasOperand && lnAt + 1 < pyCode.Length ? pyCode[lnAt + 1] : 0;
                // With an operand an instruction is two words long. E.g. BRA at 10 with operand 5
                // targets 12 + 5 - 1 = 16; operand 0xFFFD (-3) targets 8.
                int lnNext = lnAt + (lbHasOperand ? 2 : 1);
                //  A branch's operand is measured from the instruction after it,
                //  less one.
                int lnBranchTarget = lnNext + (short)lnOperand - 1;
                switch (lOp)
                {
                    // These end a path; nothing after them is followed.
                    case UWConversationDisassembler.Opcode.RET:
                    case UWConversationDisassembler.Opcode.EXIT_OP:
                        break;
                    case UWConversationDisassembler.Opcode.JMP:
                        // JMP's operand is an absolute address, and it has no fall-through.
                        lStarts.Push(lnOperand);
                        break;
                    case UWConversationDisassembler.Opcode.BRA:
                        lStarts.Push(lnBranchTarget);
                        break;
                    case UWConversationDisassembler.Opcode.BEQ:
                    case UWConversationDisassembler.Opcode.BNE:
                        lStarts.Push(lnBranchTarget);
                        lStarts.Push(lnNext);
                        break;
                    // Both the callee and the return point are followed.
                    case UWConversationDisassembler.Opcode.CALL:
                        lStarts.Push(lnOperand);
                        lStarts.Push(lnNext);
                        break;
                    case UWConversationDisassembler.Opcode.CALLI:
                        //  An imported function returns to the next instruction.
                        lStarts.Push(lnNext);
                        break;
                    default:
                        lStarts.Push(lnNext);
                        break;
                }
            }
            return lbReachable;
        }
    }
}
