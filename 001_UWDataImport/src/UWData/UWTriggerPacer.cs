using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    ///   Paces stand-on triggers.  One record per (trigger, mover) pair: a pair may set its trigger off
    ///   again once the clock has moved into another interval of SpacingTicks.
    /// </summary>
    public sealed class UWTriggerPacer
    {
        /// <summary>
        /// Intervals are fixed blocks of 16 ticks, not a gap measured from the last fire. A fire at
        /// tick 31 leaves the pair ready again at tick 32, and one at tick 17 also blocks it until
        /// 32.
        /// </summary>
        public const int SpacingTicks = 0x10;
        private readonly int miForgetAbove;
        private readonly Dictionary<Key, long> mOFiredAt =
            new Dictionary<Key, long>(new KeyComparer());

        public UWTriggerPacer(int piForgetAbove)
        {
            miForgetAbove = piForgetAbove;
        }

        /// <summary>
        ///   Pairs not yet forgotten.
        /// </summary>
        public int Count
        {
            get { return mOFiredAt.Count; }
        }

        /// <summary>
        ///   Forgets every pair once more than the limit are held.
        /// </summary>
        public void BeginBatch()
        {
            // Clears every pair rather than the oldest ones, so after a clear every pair reads
            // ready again.
            if (mOFiredAt.Count > miForgetAbove)
            {
                mOFiredAt.Clear();
            }
        }

        /// <summary>
        ///   Whether this mover may set this trigger off now.  A null trigger reads ready.
        /// </summary>
        public bool IsReady(object pOTrigger, int piMover, long plNow)
        {
            long lLast;
            if (pOTrigger == null || !mOFiredAt.TryGetValue(new Key { Trigger = pOTrigger, Mover = piMover }, out lLast))
            {
                return true;
            }

            return IsSpaced(lLast, plNow);
        }

        /// <summary>
        ///   Records that this mover has set this trigger off.
        /// </summary>
        public void MarkFired(object pOTrigger, int piMover, long plNow)
        {
            if (pOTrigger != null)
            {
                mOFiredAt[new Key { Trigger = pOTrigger, Mover = piMover }] = plNow;
            }
        }

        /// <summary>
        ///   True when the two ticks fall in different intervals, or the clock went back.
        /// </summary>
        public static bool IsSpaced(long plLast, long plNow)
        {
            // A clock that went back reads as spaced, so moving time backwards never leaves a pair
            // blocked.
            return plNow < plLast || plNow / SpacingTicks != plLast / SpacingTicks;
        }

        private sealed class KeyComparer : IEqualityComparer<Key>
        {
            public bool Equals(Key pA, Key pB)
            {
                // Triggers match by reference and ignore any Equals override, so two distinct
                // objects make two pairs.
                return ReferenceEquals(pA.Trigger, pB.Trigger) && pA.Mover == pB.Mover;
            }

            public int GetHashCode(Key pKey)
            {
                unchecked
                {
                    // The identity hash agrees with the reference comparison; unchecked lets the
                    // multiply wrap.
                    return pKey.Trigger == null ? pKey.Mover : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(pKey.Trigger) * 397 ^ pKey.Mover;
                }
            }
        }

        private struct Key
        {
            public object Trigger;
            public int Mover;
        }
    }
}
