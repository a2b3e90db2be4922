using System;
using System.Collections.Generic;
using Op = UWDataImport.UWData.UWConversationDisassembler.Opcode;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Runs a conversation's code: a stack machine of 16-bit words over one memory, the
    /// conversation's variables first (GlobalCount words) and the stack after them. The stack
    /// pointer names the top word. An imported function is called with its arguments' addresses
    /// pushed in order and their count on top, and leaves its answer in the result register; a
    /// function that waits for the player suspends the machine until Resume.
    /// </summary>
    public sealed class UWConversationVM
    {
        /// <summary>The answer of an imported function; the VM is told each call.</summary>
        public delegate int CallHandler(UWConversationFunctionTable.Call pOCall);

        // Instructions run by one Run before a script is taken to be stuck.
        public const int StepLimit = 1000000;
        // The memory the stack may grow to: every address a word can hold.
        private const int MemoryWords = 0x10000;
        private const int FirstStackRoom = 1024;

        private readonly UWConversations.Conversation mOConversation;
        private readonly ushort[] myCode;
        private int[] myMemory;
        private int miIp;
        private int miSp;
        private int miBp;

        public UWConversationVM(UWConversations.Conversation pOConversation, IReadOnlyList<int> pOGlobals)
        {
            mOConversation = pOConversation ?? throw new ArgumentNullException(nameof(pOConversation));
            myCode = pOConversation.Code ?? new ushort[0];
            GlobalCount = pOConversation.GlobalCount;
            myMemory = new int[GlobalCount + FirstStackRoom];
            for (int liAt = 0; pOGlobals != null && liAt < pOGlobals.Count && liAt < GlobalCount; liAt++)
                myMemory[liAt] = (short)pOGlobals[liAt];
            miSp = GlobalCount - 1;
        }

        public int GlobalCount { get; }

        /// <summary>The calls of imported functions go here; an unset handler answers 0.</summary>
        public CallHandler Calls { get; set; }

        /// <summary>SAY_OP's string number goes here.</summary>
        public Action<int> Says { get; set; }

        public int ResultRegister { get; set; }

        public bool IsFinished { get; private set; }

        /// <summary>Why the machine stopped early; null while it has not.</summary>
        public string Error { get; private set; }

        /// <summary>A function is waiting for the player's answer.</summary>
        public bool IsSuspended { get; private set; }

        public int BasePointer => miBp;

        /// <summary>An argument by number, 0 for one the call did not pass.</summary>
        public static int Argument(IReadOnlyList<int> pOArguments, int piIndex)
        {
            return pOArguments != null && piIndex >= 0 && piIndex < pOArguments.Count ? pOArguments[piIndex] : 0;
        }

        /// <summary>A memory word; 0 outside the memory.</summary>
        public int Read(int piAddress)
        {
            return piAddress >= 0 && piAddress < myMemory.Length ? myMemory[piAddress] : 0;
        }

        /// <summary>Writes a memory word, kept to 16 bits; outside the memory nothing is written.</summary>
        public void Write(int piAddress, int piValue)
        {
            if (piAddress >= 0 && piAddress < MemoryWords)
            {
                fEnsure(piAddress);
                myMemory[piAddress] = (short)piValue;
            }
        }

        /// <summary>The conversation's variables as they stand, for the memory kept between talks.</summary>
        public int[] Globals()
        {
            int[] lyGlobals = new int[GlobalCount];
            Array.Copy(myMemory, lyGlobals, GlobalCount);
            return lyGlobals;
        }

        /// <summary>The function waiting is answered and the machine runs on.</summary>
        public void Resume(int piResult)
        {
            if (!IsSuspended) return;
            IsSuspended = false;
            ResultRegister = piResult;
            Run();
        }

        /// <summary>Called by a function during its call: the machine stops after it.</summary>
        public void Suspend()
        {
            IsSuspended = true;
        }

        /// <summary>Stops for good, as EXIT_OP does.</summary>
        public void Stop()
        {
            IsFinished = true;
            IsSuspended = false;
        }

        /// <summary>Runs until the code exits, a function waits, or an error stops it.</summary>
        public void Run()
        {
            int liSteps = 0;
            while (!IsFinished && !IsSuspended)
            {
                if (++liSteps > StepLimit)
                {
                    fFail("no end after " + StepLimit + " instructions");
                    return;
                }
                if (miIp < 0 || miIp >= myCode.Length)
                {
                    fFail("ran off the code at " + miIp);
                    return;
                }
                try
                {
                    fStep();
                }
                catch (InvalidOperationException lOEx)
                {
                    fFail(lOEx.Message + " at " + miIp);
                }
            }
        }

        private void fFail(string psError)
        {
            Error = psError;
            IsFinished = true;
            IsSuspended = false;
        }

        private int fOperand()
        {
            if (miIp + 1 >= myCode.Length) throw new InvalidOperationException("an operand past the code");
            return myCode[miIp + 1];
        }

        private void fStep()
        {
            Op leOp = (Op)myCode[miIp];
            int liNext = miIp + (UWConversationDisassembler.HasImmediateOperand(leOp) ? 2 : 1);
            int liA, liB;
            switch (leOp)
            {
                case Op.NOP:
                case Op.START:
                case Op.RESPOND_OP:
                    break;
                case Op.OPADD: liA = fPop(); liB = fPop(); fPush(liB + liA); break;
                case Op.OPMUL: liA = fPop(); liB = fPop(); fPush(liB * liA); break;
                case Op.OPSUB: liA = fPop(); liB = fPop(); fPush(liB - liA); break;
                case Op.OPDIV:
                    liA = fPop(); liB = fPop();
                    if (liA == 0) throw new InvalidOperationException("a division by zero");
                    fPush(liB / liA);
                    break;
                case Op.OPMOD:
                    liA = fPop(); liB = fPop();
                    if (liA == 0) throw new InvalidOperationException("a division by zero");
                    fPush(liB % liA);
                    break;
                case Op.OPOR: liA = fPop(); liB = fPop(); fPush(liB != 0 || liA != 0 ? 1 : 0); break;
                case Op.OPAND: liA = fPop(); liB = fPop(); fPush(liB != 0 && liA != 0 ? 1 : 0); break;
                case Op.OPNOT: fPush(fPop() == 0 ? 1 : 0); break;
                case Op.OPNEG: fPush(-fPop()); break;
                case Op.TSTGT: liA = fPop(); liB = fPop(); fPush(liB > liA ? 1 : 0); break;
                case Op.TSTGE: liA = fPop(); liB = fPop(); fPush(liB >= liA ? 1 : 0); break;
                case Op.TSTLT: liA = fPop(); liB = fPop(); fPush(liB < liA ? 1 : 0); break;
                case Op.TSTLE: liA = fPop(); liB = fPop(); fPush(liB <= liA ? 1 : 0); break;
                case Op.TSTEQ: liA = fPop(); liB = fPop(); fPush(liB == liA ? 1 : 0); break;
                case Op.TSTNE: liA = fPop(); liB = fPop(); fPush(liB != liA ? 1 : 0); break;
                case Op.STRCMP: liA = fPop(); liB = fPop(); fPush(liB == liA ? 1 : 0); break;
                case Op.JMP: liNext = fOperand(); break;
                // A branch's offset counts from its operand's word.
                case Op.BEQ: if (fPop() == 0) liNext = miIp + 1 + (short)fOperand(); break;
                case Op.BNE: if (fPop() != 0) liNext = miIp + 1 + (short)fOperand(); break;
                case Op.BRA: liNext = miIp + 1 + (short)fOperand(); break;
                case Op.CALL: fPush(liNext); liNext = fOperand(); break;
                case Op.RET: liNext = fPop() & 0xFFFF; break;
                case Op.CALLI: fCallImport(fOperand()); break;
                case Op.PUSHI: fPush((short)fOperand()); break;
                case Op.PUSHI_EFF: fPush(miBp + (short)fOperand()); break;
                case Op.POP: fPop(); break;
                case Op.SWAP: liA = fPop(); liB = fPop(); fPush(liA); fPush(liB); break;
                case Op.PUSHBP: fPush(miBp); break;
                case Op.POPBP: miBp = fPop() & 0xFFFF; break;
                case Op.SPTOBP: miBp = miSp; break;
                case Op.BPTOSP: miSp = miBp; break;
                case Op.ADDSP:
                    liA = fPop();
                    for (int liWord = 0; liWord < liA; liWord++) fPush(0);
                    if (liA < 0) fDrop(-liA);
                    break;
                case Op.FETCHM: fPush(fLoad(fPop())); break;
                case Op.STO: liA = fPop(); liB = fPop(); fStore(liB, liA); break;
                // An array element: the base address plus the one-based index.
                case Op.OFFSET: liA = fPop(); liB = fPop(); fPush(liA + liB - 1); break;
                case Op.SAVE_REG: ResultRegister = fPop(); break;
                case Op.PUSH_REG: fPush(ResultRegister); break;
                case Op.EXIT_OP: IsFinished = true; break;
                case Op.SAY_OP: Says?.Invoke(fPop()); break;
                default: throw new InvalidOperationException("no opcode " + myCode[miIp]);
            }
            miIp = liNext;
        }

        /// <summary>
        /// The call's arguments are the words below the count, the last one nearest it; each is
        /// the address of its value. The stack is left for the code to pop.
        /// </summary>
        private void fCallImport(int piId)
        {
            int liCount = fLoad(miSp);
            if (liCount < 0 || miSp - liCount < GlobalCount) throw new InvalidOperationException("a call with " + liCount + " arguments below the stack");
            int[] lyAddresses = new int[liCount];
            int[] lyValues = new int[liCount];
            for (int liArg = 0; liArg < liCount; liArg++)
            {
                lyAddresses[liArg] = fLoad(miSp - liCount + liArg) & 0xFFFF;
                lyValues[liArg] = Read(lyAddresses[liArg]);
            }
            UWConversations.Import loImport = mOConversation.FunctionOf(piId);
            UWConversationFunctionTable.Call loCall = new UWConversationFunctionTable.Call(
                loImport != null ? loImport.Name : "#" + piId, piId, lyValues, lyAddresses, this);
            ResultRegister = Calls != null ? Calls(loCall) : 0;
        }

        private void fPush(int piValue)
        {
            if (miSp + 1 >= MemoryWords) throw new InvalidOperationException("the stack is full");
            miSp++;
            fEnsure(miSp);
            myMemory[miSp] = (short)piValue;
        }

        private int fPop()
        {
            if (miSp < GlobalCount) throw new InvalidOperationException("a pop from the empty stack");
            return myMemory[miSp--];
        }

        private void fDrop(int piWords)
        {
            if (miSp - piWords < GlobalCount - 1) throw new InvalidOperationException("a pop from the empty stack");
            miSp -= piWords;
        }

        private int fLoad(int piAddress)
        {
            int liAddress = piAddress & 0xFFFF;
            return liAddress < myMemory.Length ? myMemory[liAddress] : 0;
        }

        private void fStore(int piAddress, int piValue)
        {
            Write(piAddress & 0xFFFF, piValue);
        }

        private void fEnsure(int piAddress)
        {
            if (piAddress < myMemory.Length) return;
            Array.Resize(ref myMemory, Math.Min(MemoryWords, Math.Max(piAddress + 1, myMemory.Length * 2)));
        }
    }
}
