// A stand-in for the game's data: one conversation, in the code the conversation machine runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UWDataImport.UWData;
using Op = UWDataImport.UWData.UWConversationDisassembler.Opcode;

namespace GameData
{
    /// <summary>
    /// CNV.ARK with the storekeeper's conversation and BABGLOBS.DAT with its memory. The project
    /// has no conversation compiler, so the code is put together here from the opcodes
    /// UWConversationDisassembler names, as UWConversationVM runs them: a greeting, a question
    /// with two answers (trade, farewell), and for the trade the barter set up, an offer asked
    /// for and judged, and the barter ended.
    /// </summary>
    public static class StandInTalk
    {
        // The imported functions, by the number CALLI names them with.
        private static readonly string[] msFunctions = { "babl_menu", UWConversationTrade.SetupFunction, "do_offer", "end_barter" };
        private const int Menu = 0, SetupBarter = 1, Offer = 2, EndBarter = 3;

        // The conversation's own words: two answer lists, three words each (two answers and the end).
        private const int GlobalCount = 8;

        public static void Write(string psData, UWGame peGame)
        {
            UWArk lOArk = UWArk.Create(peGame == UWGame.Uw2 ? UWArk.LayoutEnum.Uw2 : UWArk.LayoutEnum.Uw1, 32);
            lOArk.WriteBlock(StandInText.ConversationSlot, ConversationBytes(), 0);
            File.WriteAllBytes(Path.Combine(psData, UWConversations.FileName), lOArk.ToBytes());

            UWConversationGlobals lOMemory = new UWConversationGlobals(null, null);
            lOMemory.Set(StandInText.ConversationSlot, new int[GlobalCount]);
            File.WriteAllBytes(Path.Combine(psData, UWConversationGlobals.InitialFileName), lOMemory.Serialize());
        }

        /// <summary>The block: its header, the imports (name, number, kind, result), then the code.</summary>
        public static byte[] ConversationBytes()
        {
            ushort[] lyCode = fCode();
            List<byte> lOBlock = new List<byte>();
            void lFWord(int piWord) => lOBlock.AddRange(BitConverter.GetBytes((ushort)piWord));
            lFWord(0x0828);
            lFWord(0);
            lFWord(lyCode.Length);
            lFWord(0);
            lFWord(0);
            lFWord(StandInText.ConversationBlock);
            lFWord(GlobalCount);
            lFWord(msFunctions.Length);
            for (int liFunction = 0; liFunction < msFunctions.Length; liFunction++)
            {
                byte[] lyName = Encoding.ASCII.GetBytes(msFunctions[liFunction] + "\0");
                lFWord(lyName.Length);
                lOBlock.AddRange(lyName);
                lFWord(liFunction);
                lFWord(1);
                lFWord(UWConversations.FunctionImport);
                lFWord(0);
            }
            foreach (ushort lnWord in lyCode) lFWord(lnWord);
            return lOBlock.ToArray();
        }

        // The lines are ConversationLines by number: 0 greeting, 1 question, 2 trade, 3 farewell,
        // 4 the trade's opening, 5 the offer, 6 accepted, 7 refused, 8 the last words.
        private static ushort[] fCode()
        {
            Assembler lOCode = new Assembler();
            lOCode.Emit(Op.START);
            lOCode.Say(0);
            lOCode.Say(1);
            lOCode.MenuAt(0, 2, 3);
            lOCode.Call(Menu, 0);
            lOCode.ResultIs(1, "farewell");
            lOCode.Say(4);
            lOCode.Call(SetupBarter);
            lOCode.MenuAt(3, 5, 3);
            lOCode.Call(Menu, 3);
            lOCode.ResultIs(1, "end");
            lOCode.Call(Offer);
            lOCode.ResultIs((int)UWConversationTrade.OfferEnum.Accepted, "refused");
            lOCode.Say(6);
            lOCode.Jump("end");
            lOCode.Label("refused");
            lOCode.Say(7);
            lOCode.Label("end");
            lOCode.Call(EndBarter);
            lOCode.Label("farewell");
            lOCode.Say(8);
            lOCode.Emit(Op.EXIT_OP);
            return lOCode.Words();
        }

        /// <summary>Puts code words together, with labels for the branches.</summary>
        private sealed class Assembler
        {
            private readonly List<ushort> mOWords = new List<ushort>();
            private readonly Dictionary<string, int> mOLabels = new Dictionary<string, int>();
            private readonly List<(int At, string Label, bool Relative)> mOFixes = new List<(int, string, bool)>();

            public void Emit(Op peOp) => mOWords.Add((ushort)peOp);

            public void Emit(Op peOp, int piOperand)
            {
                mOWords.Add((ushort)peOp);
                mOWords.Add((ushort)piOperand);
            }

            public void Label(string psLabel) => mOLabels[psLabel] = mOWords.Count;

            public void Say(int piLine)
            {
                Emit(Op.PUSHI, piLine);
                Emit(Op.SAY_OP);
            }

            /// <summary>Stores a menu's answers (line numbers) from a word on, ended by 0.</summary>
            public void MenuAt(int piAddress, params int[] paLines)
            {
                for (int liAnswer = 0; liAnswer <= paLines.Length; liAnswer++)
                {
                    Emit(Op.PUSHI, piAddress + liAnswer);
                    Emit(Op.PUSHI, liAnswer < paLines.Length ? paLines[liAnswer] : 0);
                    Emit(Op.STO);
                }
            }

            /// <summary>Calls an imported function with the addresses given, and takes them off again.</summary>
            public void Call(int piFunction, params int[] paAddresses)
            {
                foreach (int liAddress in paAddresses) Emit(Op.PUSHI, liAddress);
                Emit(Op.PUSHI, paAddresses.Length);
                Emit(Op.CALLI, piFunction);
                for (int liWord = 0; liWord <= paAddresses.Length; liWord++) Emit(Op.POP);
            }

            /// <summary>Goes on when the last function answered the value, else branches to the label.</summary>
            public void ResultIs(int piValue, string psOtherwise)
            {
                Emit(Op.PUSH_REG);
                Emit(Op.PUSHI, piValue);
                Emit(Op.TSTEQ);
                Emit(Op.BEQ, 0);
                mOFixes.Add((mOWords.Count - 1, psOtherwise, true));
            }

            public void Jump(string psLabel)
            {
                Emit(Op.JMP, 0);
                mOFixes.Add((mOWords.Count - 1, psLabel, false));
            }

            // A branch counts from its operand's word, a jump is absolute.
            public ushort[] Words()
            {
                foreach ((int liAt, string lsLabel, bool lbRelative) in mOFixes)
                {
                    mOWords[liAt] = (ushort)(lbRelative ? mOLabels[lsLabel] - liAt : mOLabels[lsLabel]);
                }
                return mOWords.ToArray();
            }
        }
    }
}
