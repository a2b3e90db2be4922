/*
 * Tests for the conversation code, which build archive blocks word by word: a header, the imports
 * and the code, with a small builder that emits opcodes and operands. Blocks are stored in
 * archives of both games' layouts and read back through UWConversations, or parsed directly. They
 * are then run on UWConversationVM with a function table whose menu call suspends the machine
 * until Resume supplies the answer. Further tests check which skills a trainer's code can reach
 * and round-trip the conversation memory file, falling back to the fresh game's file. The last
 * applies code patches only where the expected words are found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UWDataImport.UWData;
using Xunit;
using Op = UWDataImport.UWData.UWConversationDisassembler.Opcode;

namespace UnderworldExporter.Tests
{
    // The conversation archive, the machine that runs a conversation and what conversations remember.
    public class ConversationTests
    {
        // One archive block: the header, the imports (name, id or address, 1, type (0x010F a variable), return type), the code.
        private static byte[] Block(int piStrings, int piGlobals, (string Name, int Id, bool Function)[] paImports, ushort[] pyCode)
        {
            List<byte> loBlock = new List<byte>();
            void Word(int piWord) => loBlock.AddRange(BitConverter.GetBytes((ushort)piWord));
            // Every field is a 16-bit word from BitConverter. The header gives the code length in
            // words, then the string block, the global count and the import count.
            Word(0x0828); Word(0); Word(pyCode.Length); Word(0); Word(0); Word(piStrings); Word(piGlobals); Word(paImports.Length);
            foreach (var loImport in paImports)
            {
                Word(loImport.Name.Length);
                loBlock.AddRange(Encoding.ASCII.GetBytes(loImport.Name));
                // The import id is what CALLI names: babl_menu has id 0 for CALLI 0 below, and the
                // trainer's function has id 5 for CALLI 5.
                Word(loImport.Id); Word(1); Word(loImport.Function ? UWConversations.FunctionImport : 0x010F); Word(0x129);
            }
            foreach (ushort lnWord in pyCode) Word(lnWord);
            return loBlock.ToArray();
        }

        private sealed class Code
        {
            public readonly List<ushort> Words = new List<ushort>();
            public Code Op(Op peOp, int? piOperand = null)
            {
                Words.Add((ushort)peOp);
                // Casting through short stores negative operands as two's complement, so −1
                // becomes 0xFFFF.
                if (piOperand.HasValue) Words.Add((ushort)(short)piOperand.Value);
                return this;
            }
        }

        private static string TempFolder()
        {
            string lsFolder = Path.Combine(Path.GetTempPath(), "uwconv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lsFolder);
            return lsFolder;
        }

        [Fact]
        public void ArchiveReadsImportsAndCodeOfBothGamesLayouts()
        {
            byte[] lyBlock = Block(0x0e01, 3, new[] { ("babl_menu", 0, true), ("play_name", 2, false) }, new ushort[] { 0x22, 0x26 });
            // GetConversation patches as the current session's rules say: a new session's, not an earlier test's.
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw1, 1));
            string lsFolder = TempFolder();
            try
            {
                foreach (UWGame leGame in new[] { UWGame.Uw1, UWGame.Uw2 })
                {
                    UWArk lOArk = UWArk.Create(leGame == UWGame.Uw2 ? UWArk.LayoutEnum.Uw2 : UWArk.LayoutEnum.Uw1, 3);
                    // Three slots with the block in slot 1, compressed in the second game's
                    // layout, so slot 0 stays empty and reads back as null.
                    lOArk.WriteBlock(1, lyBlock, leGame == UWGame.Uw2 ? UWArk.CompressFlag : 0);
                    File.WriteAllBytes(Path.Combine(lsFolder, UWConversations.FileName), lOArk.ToBytes());

                    UWConversations lOConversations = new UWConversations(lsFolder, leGame);

                    Assert.True(lOConversations.IsLoaded);
                    Assert.Equal(3, lOConversations.SlotCount);
                    Assert.Null(lOConversations.GetConversation(0));
                    UWConversations.Conversation lOConversation = lOConversations.GetConversation(1);
                    Assert.Equal(0x0e01, lOConversation.StringBlock);
                    Assert.Equal(3, lOConversation.GlobalCount);
                    Assert.Equal(new[] { "babl_menu", "play_name" }, lOConversation.Imports.Select(i => i.Name));
                    Assert.True(lOConversation.Imports[0].IsFunction);
                    Assert.False(lOConversation.Imports[1].IsFunction);
                    Assert.Equal(new ushort[] { 0x22, 0x26 }, lOConversation.Code);
                }
                // No archive: loaded nothing, and nobody has anything to say.
                Assert.False(new UWConversations(Path.Combine(lsFolder, "none"), UWGame.Uw1).IsLoaded);
            }
            finally
            {
                Directory.Delete(lsFolder, true);
            }
        }

        [Fact]
        public void BlockWhoseCodeRunsPastItsEndIsRefused()
        {
            byte[] lyBlock = Block(1, 0, new[] { ("print", 1, true) }, new ushort[] { 0x22, 0x26 });

            // Without its last byte, the final code word is incomplete.
            Assert.Throws<InvalidDataException>(() => UWConversations.Parse(lyBlock.Take(lyBlock.Length - 1).ToArray(), 5));
            // 20 bytes end inside the import: 16 header bytes, the name length, and only 2 of the
            // 5 name letters.
            Assert.Throws<InvalidDataException>(() => UWConversations.Parse(lyBlock.Take(20).ToArray(), 5));
            // 8 bytes cannot hold the 16-byte header.
            Assert.Throws<InvalidDataException>(() => UWConversations.Parse(new byte[8], 5));
        }

        // Stores 7 in variable 0, asks a two-answer menu from a frame list, then says the answer plus variable 0.
        private static UWConversations.Conversation MenuConversation()
        {
            // Global 0 gets 7. PUSHBP and SPTOBP open a frame, and ADDSP reserves 3 words. Frame
            // words 1 and 2 get 10 and 11, and word 3 still reads 0, which ends the list. The list
            // address and argument count 1 go to CALLI 0, babl_menu. After the two POPs, PUSH_REG
            // gives the result 2 from Resume, FETCHM reads global 0, and OPADD makes 2 + 7 = 9 for
            // SAY_OP.
            Code lOCode = new Code()
                .Op(Op.START).Op(Op.PUSHI, 0).Op(Op.PUSHI, 7).Op(Op.STO)
                .Op(Op.PUSHBP).Op(Op.SPTOBP).Op(Op.PUSHI, 3).Op(Op.ADDSP)
                .Op(Op.PUSHI_EFF, 1).Op(Op.PUSHI, 10).Op(Op.STO)
                .Op(Op.PUSHI_EFF, 2).Op(Op.PUSHI, 11).Op(Op.STO)
                .Op(Op.PUSHI_EFF, 1).Op(Op.PUSHI, 1).Op(Op.CALLI, 0).Op(Op.POP).Op(Op.POP)
                .Op(Op.PUSH_REG).Op(Op.PUSHI, 0).Op(Op.FETCHM).Op(Op.OPADD).Op(Op.SAY_OP)
                .Op(Op.EXIT_OP);
            return UWConversations.Parse(Block(1, 2, new[] { ("babl_menu", 0, true) }, lOCode.Words.ToArray()), 1);
        }

        [Fact]
        public void MachineWaitsOnTheMenuAndRunsOnWithTheAnswerChosen()
        {
            UWConversations.Conversation lOConversation = MenuConversation();
            // The second argument sets the starting globals: 0 for variable 0 and 5 for variable
            // 1.
            UWConversationVM lOVm = new UWConversationVM(lOConversation, new[] { 0, 5 });
            List<int> loOffered = new List<int>();
            List<int> loSaid = new List<int>();
            UWConversationFunctionTable lOTable = new UWConversationFunctionTable()
                .Register("babl_menu", UWConversationFunctionTable.Provider.Session, (s, c) =>
                {
                    // Reads words from the list's address up to the first zero. The 0 the handler
                    // returns is not what the script adds; the value given to Resume lands in the
                    // result register instead.
                    for (int liAt = c.Addresses[0]; c.Vm.Read(liAt) != 0; liAt++) loOffered.Add(c.Vm.Read(liAt));
                    c.Vm.Suspend();
                    return 0;
                });
            // Names missing from the table answer −1, and the handler gets a null session.
            lOVm.Calls = c => lOTable.TryGet(c.Name, out UWConversationFunctionTable.Entry e) ? e.Function(null, c) : -1;
            lOVm.Says = loSaid.Add;

            lOVm.Run();

            Assert.True(lOVm.IsSuspended);
            Assert.Equal(new[] { 10, 11 }, loOffered);
            Assert.Empty(loSaid);

            // 2 becomes the call's result, and the machine runs on to EXIT_OP.
            lOVm.Resume(2);

            Assert.True(lOVm.IsFinished);
            Assert.Null(lOVm.Error);
            Assert.Equal(new[] { 9 }, loSaid);
            // Variable 1 kept what the memory gave it; variable 0 is what the code stored.
            Assert.Equal(new[] { 7, 5 }, lOVm.Globals());
        }

        [Fact]
        public void MachineStopsWithAnErrorOnABrokenScript()
        {
            // Four ways to fail: division by zero, a POP on an empty stack, code that runs off its
            // end with no EXIT_OP, and BRA −1. By the rule of the branch test below, that BRA has
            // its operand at word 1 and lands on 1 − 1 = 0, itself, for ever.
            var laScripts = new[]
            {
                new Code().Op(Op.PUSHI, 1).Op(Op.PUSHI, 0).Op(Op.OPDIV).Op(Op.EXIT_OP),
                new Code().Op(Op.POP).Op(Op.EXIT_OP),
                new Code().Op(Op.PUSHI, 1),
                new Code().Op(Op.BRA, -1),
            };
            foreach (Code lOCode in laScripts)
            {
                // One global and no imports; null is given for the starting globals.
                UWConversationVM lOVm = new UWConversationVM(UWConversations.Parse(Block(1, 1, new (string, int, bool)[0], lOCode.Words.ToArray()), 1), null);

                lOVm.Run();

                // Run returns even from the endless branch, with the machine finished and an error
                // set.
                Assert.True(lOVm.IsFinished);
                Assert.NotNull(lOVm.Error);
            }
        }

        [Fact]
        public void BranchesCountFromTheirOperandAsTheTrainersWalkThem()
        {
            // BEQ at 2 with 4 lands on 3 + 4: PUSHI 2 / SAY_OP, past the PUSHI 1 / SAY_OP pair.
            Code lOCode = new Code().Op(Op.PUSHI, 0).Op(Op.BEQ, 4).Op(Op.PUSHI, 1).Op(Op.SAY_OP).Op(Op.PUSHI, 2).Op(Op.SAY_OP).Op(Op.EXIT_OP);
            // The 0 pushed first makes BEQ take its branch; falling through would have said 1
            // before 2.
            UWConversationVM lOVm = new UWConversationVM(UWConversations.Parse(Block(1, 0, new (string, int, bool)[0], lOCode.Words.ToArray()), 1), null);
            List<int> loSaid = new List<int>();
            lOVm.Says = loSaid.Add;

            lOVm.Run();

            Assert.Equal(new[] { 2 }, loSaid);
        }

        [Fact]
        public void TrainerIsReadOffTheSkillCallsItsCodeCanReach()
        {
            // skill 12 and advance 10001 stored in frame words 1 and 2, then x_skills(skill, value).
            Code lOCode = new Code()
                .Op(Op.PUSHI, 12).Op(Op.PUSHI_EFF, 1).Op(Op.SWAP).Op(Op.STO)
                .Op(Op.PUSHI, 10001).Op(Op.PUSHI_EFF, 2).Op(Op.SWAP).Op(Op.STO)
                .Op(Op.PUSHI_EFF, 1).Op(Op.PUSHI_EFF, 2).Op(Op.PUSHI, 2).Op(Op.CALLI, 5).Op(Op.EXIT_OP)
                // Never reached: skill 3.
                .Op(Op.PUSHI, 3).Op(Op.PUSHI_EFF, 1).Op(Op.SWAP).Op(Op.STO)
                .Op(Op.PUSHI_EFF, 1).Op(Op.PUSHI_EFF, 2).Op(Op.PUSHI, 2).Op(Op.CALLI, 5);
            // The block imports the skills function under id 5, the id both CALLI 5 instructions
            // name.
            UWConversations.Conversation lOConversation = UWConversations.Parse(
                Block(1, 0, new[] { (UWTrainersUw2.SkillsFunction, 5, true) }, lOCode.Words.ToArray()), 30);

            // Only 12 is taught: the second call sits after EXIT_OP where no branch reaches it.
            // SkillsTaught follows where the code can go, not every CALLI in the words.
            Assert.Equal(new[] { 12 }, UWTrainersUw2.SkillsTaught(lOConversation));
        }

        [Fact]
        public void MemoryFileReadsBackAsItWasWrittenAndKeepsEachSlotsCount()
        {
            string lsData = TempFolder();
            string lsSave = TempFolder();
            try
            {
                // The words 3, 2, 1, 2 give slot 3 a count of 2 and the values 1 and 2; then 9, 1,
                // 0xFFFF is a second entry with one value.
                byte[] lyFile = { 3, 0, 2, 0, 1, 0, 2, 0, 9, 0, 1, 0, 0xFF, 0xFF };
                File.WriteAllBytes(Path.Combine(lsSave, UWConversationGlobals.FileName), lyFile);
                // The fresh game's file: slot 3 with a count of 0.
                File.WriteAllBytes(Path.Combine(lsData, UWConversationGlobals.InitialFileName), new byte[] { 3, 0, 0, 0 });

                UWConversationGlobals lOMemory = new UWConversationGlobals(lsData, lsSave);

                Assert.True(lOMemory.IsLoaded);
                // Serialize writes back exactly the bytes it read.
                Assert.Equal(lyFile, lOMemory.Serialize());
                Assert.Equal(new ushort[] { 1, 2 }, lOMemory.Get(3));
                lOMemory.Set(3, new[] { 4, 5, 6 });
                // Set keeps the slot's count of 2 and drops the third value.
                Assert.Equal(new ushort[] { 4, 5 }, lOMemory.Get(3));
                // Slot 4 has no entry, so the result is null, unlike the empty array of a slot
                // whose count is 0.
                Assert.Null(lOMemory.Get(4));

                // A save whose file ends inside an entry is not taken; the fresh game's memory is.
                File.WriteAllBytes(Path.Combine(lsSave, UWConversationGlobals.FileName), lyFile.Take(lyFile.Length - 1).ToArray());
                // One byte short, the last entry ends mid-value, so the save's file is dropped for
                // the fresh game's file.
                UWConversationGlobals lOFresh = new UWConversationGlobals(lsData, lsSave);
                Assert.EndsWith(UWConversationGlobals.InitialFileName, lOFresh.FilePath);
                Assert.Empty(lOFresh.Get(3));
            }
            finally
            {
                Directory.Delete(lsData, true);
                Directory.Delete(lsSave, true);
            }
        }

        [Fact]
        public void PatchGoesInOnlyWhereTheCodeHoldsWhatItExpects()
        {
            // Address counts code words, so word 1 is the operand 5.
            ushort[] lyCode = { 0x16, 5, 0x27, 0x26 };
            UWConversationPatches.Patch lOPatch = new UWConversationPatches.Patch
            {
                Slot = 1, Address = 1, Expected = new ushort[] { 5 }, Replacement = new ushort[] { 6 }, Reason = "test"
            };

            // TryApply writes into the array it is given.
            Assert.True(UWConversationPatches.TryApply(lyCode, lOPatch));
            Assert.Equal(new ushort[] { 0x16, 6, 0x27, 0x26 }, lyCode);
            // Applied once, it no longer finds what it expects.
            Assert.False(UWConversationPatches.TryApply(lyCode, lOPatch));
            // Word 3 holds 0x26, not the expected 5.
            lOPatch.Address = 3;
            Assert.False(UWConversationPatches.TryApply(lyCode, lOPatch));
        }
    }
}
