/*
 * Keeps the variable trap's operations in one array, where each index holds a name and a function
 * of (old value, operand). Because NameOf and TryApply read the same entry, an operation's name
 * and effect always match. An index outside 0..Count-1 gives the name "?". TryApply then returns
 * false and leaves the value unchanged.
 */
using System;

namespace UWDataImport.UWData
{
    /// <summary>
    ///   The variable trap's operations, by index: add, subtract, assign, and, or, xor, shift left.
    /// </summary>
    public static class UWVariableTrapOperations
    {
        private readonly struct Operation
        {
            public readonly string Name;
            public readonly Func<int, int, int> Apply;

            public Operation(string psName, Func<int, int, int> pOApply)
            {
                Name = psName;
                Apply = pOApply;
            }
        }

        /// <summary>
        /// The position in this array is the operation number, so reordering or inserting entries
        /// changes what every stored index means.
        /// </summary>
        private static readonly Operation[] mOOperations =
        {
            new Operation(@"+", (piOld, piOperand) => piOld + piOperand),
            new Operation(@"-", (piOld, piOperand) => piOld - piOperand),
            new Operation(@":=", (piOld, piOperand) => piOperand),
            new Operation(@"&", (piOld, piOperand) => piOld & piOperand),
            new Operation(@"|", (piOld, piOperand) => piOld | piOperand),
            new Operation(@"^", (piOld, piOperand) => piOld ^ piOperand),
            new Operation(@"<<", (piOld, piOperand) => piOld << piOperand),
        };

        public static int Count { get { return mOOperations.Length; } }

        public static string NameOf(int piOperation)
        {
            return piOperation < 0 || piOperation >= mOOperations.Length ? "?" : mOOperations[piOperation].Name;
        }

        public static bool TryApply(int piOperation, int piOld, int piOperand, out int piResult)
        {
            if (piOperation < 0 || piOperation >= mOOperations.Length)
            {
                // On failure the old value is passed back, so a caller that ignores the result
                // keeps its variable as it was.
                piResult = piOld;
                return false;
            }

            // For example, operation 6 with old 3 and operand 2 gives 3 << 2 = 12. C# takes only
            // the low five bits of an int shift count, so an operand of 33 shifts by 1.
            piResult = mOOperations[piOperation].Apply(piOld, piOperand);
            return true;
        }
    }
}
