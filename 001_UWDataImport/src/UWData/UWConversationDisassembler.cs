namespace UWDataImport.UWData
{
    /// <summary>
    /// The conversation code's instruction set: one word an opcode, the ones that take an
    /// immediate operand followed by it.
    /// </summary>
    public sealed class UWConversationDisassembler
    {
        public enum Opcode
        {
            NOP = 0x00,
            OPADD = 0x01,
            OPMUL = 0x02,
            OPSUB = 0x03,
            OPDIV = 0x04,
            OPMOD = 0x05,
            OPOR = 0x06,
            OPAND = 0x07,
            OPNOT = 0x08,
            TSTGT = 0x09,
            TSTGE = 0x0A,
            TSTLT = 0x0B,
            TSTLE = 0x0C,
            TSTEQ = 0x0D,
            TSTNE = 0x0E,
            // Absolute jump.
            JMP = 0x0F,
            // Relative branches, measured from the operand's word.
            BEQ = 0x10,
            BNE = 0x11,
            BRA = 0x12,
            // A call of the conversation's own code, and of an imported function.
            CALL = 0x13,
            CALLI = 0x14,
            RET = 0x15,
            PUSHI = 0x16,
            // Pushes the address of a frame word: the frame base plus the operand.
            PUSHI_EFF = 0x17,
            POP = 0x18,
            SWAP = 0x19,
            PUSHBP = 0x1A,
            POPBP = 0x1B,
            SPTOBP = 0x1C,
            BPTOSP = 0x1D,
            ADDSP = 0x1E,
            FETCHM = 0x1F,
            STO = 0x20,
            OFFSET = 0x21,
            START = 0x22,
            SAVE_REG = 0x23,
            PUSH_REG = 0x24,
            STRCMP = 0x25,
            EXIT_OP = 0x26,
            SAY_OP = 0x27,
            RESPOND_OP = 0x28,
            OPNEG = 0x29
        }

        public static bool HasImmediateOperand(Opcode peOpcode)
        {
            switch (peOpcode)
            {
                case Opcode.JMP:
                case Opcode.BEQ:
                case Opcode.BNE:
                case Opcode.BRA:
                case Opcode.CALL:
                case Opcode.CALLI:
                case Opcode.PUSHI:
                case Opcode.PUSHI_EFF:
                    return true;
                default:
                    return false;
            }
        }
    }
}
