using System;

namespace UWDataImport.Presentation
{
    /// <summary>
    /// What an art cache's current slot was built for: up to four values that the art
    /// depends on.
    /// </summary>
    public readonly struct UWArtStamp : IEquatable<UWArtStamp>
    {
        public readonly int Colours;
        public readonly int A;
        public readonly int B;
        public readonly int C;

        public UWArtStamp(int piColours, int piA = 0, int piB = 0, int piC = 0)
        {
            Colours = piColours;
            A = piA;
            B = piB;
            C = piC;
        }

        public bool Equals(UWArtStamp pOOther)
        {
            return Colours == pOOther.Colours && A == pOOther.A && B == pOOther.B && C == pOOther.C;
        }

        public override bool Equals(object pOOther)
        {
            return pOOther is UWArtStamp lOOther && Equals(lOOther);
        }

        public override int GetHashCode()
        {
            // Wraps on overflow. Equal stamps always hash equal.
            return unchecked(((Colours * 397 ^ A) * 397 ^ B) * 397 ^ C);
        }

        public static bool operator ==(UWArtStamp pOLeft, UWArtStamp pORight) { return pOLeft.Equals(pORight); }
        public static bool operator !=(UWArtStamp pOLeft, UWArtStamp pORight) { return !pOLeft.Equals(pORight); }

        public override string ToString()
        {
            return Colours + "/" + A + "/" + B + "/" + C;
        }
    }

    /// <summary>
    /// One stamped art entry. Replacing or releasing the art hands the old art to the
    /// release action.
    /// </summary>
    public sealed class UWStampedSlot<TArt> where TArt : class
    {
        private readonly Action<TArt> mORelease;
        private readonly Func<TArt, bool> mOIsAlive;
        /// <summary>
        /// Kept apart from Stamp so that an all-default stamp never matches an empty slot.
        /// </summary>
        private bool mbHasStamp;

        /// <summary>Pass <paramref name="pOIsAlive"/> where the art can drop away under the slot.</summary>
        public UWStampedSlot(Action<TArt> pORelease, Func<TArt, bool> pOIsAlive = null)
        {
            mORelease = pORelease;
            mOIsAlive = pOIsAlive;
        }

        public TArt Art { get; private set; }
        public UWArtStamp Stamp { get; private set; }

        /// <summary>True when the slot already holds live art built for this stamp.</summary>
        public bool IsCurrent(UWArtStamp pOStamp)
        {
            // Art that is null or has dropped away is never current, whatever the stamp.
            return mbHasStamp && Stamp == pOStamp && fIsAlive(Art);
        }

        /// <summary>Install <paramref name="pOArt"/> under <paramref name="pOStamp"/>, releasing what it displaces.</summary>
        public TArt Set(UWArtStamp pOStamp, TArt pOArt)
        {
            // Reinstalling the same instance is not released, so it stays usable. Installing null
            // releases the old art and leaves the slot never current.
            if (Art != null && ReferenceEquals(Art, pOArt) == false)
            {
                mORelease?.Invoke(Art);
            }

            Art = pOArt;
            Stamp = pOStamp;
            mbHasStamp = true;
            return pOArt;
        }

        public void Release()
        {
            if (Art != null) { mORelease?.Invoke(Art); }

            Art = null;
            // Stamp is left as it was, but mbHasStamp makes it ignored.
            mbHasStamp = false;
        }

        private bool fIsAlive(TArt pOArt)
        {
            // With no alive check, any non-null art counts as alive.
            return pOArt != null && (mOIsAlive == null || mOIsAlive(pOArt));
        }
    }

    /// <summary>
    /// A family of stamped slots keyed by what each one is, sharing one release action.
    /// </summary>
    public sealed class UWStampedCache<TKey, TArt> where TArt : class
    {
        private readonly Action<TArt> mORelease;
        private readonly Func<TArt, bool> mOIsAlive;
        private readonly System.Collections.Generic.Dictionary<TKey, UWStampedSlot<TArt>> mOSlots = new System.Collections.Generic.Dictionary<TKey, UWStampedSlot<TArt>>();

        /// <summary>Pass <paramref name="pOIsAlive"/> where the art can drop away under a slot.</summary>
        public UWStampedCache(Action<TArt> pORelease, Func<TArt, bool> pOIsAlive = null)
        {
            mORelease = pORelease;
            mOIsAlive = pOIsAlive;
        }

        public int Count
        {
            get { return mOSlots.Count; }
        }

        public bool TryGet(TKey pOKey, UWArtStamp pOStamp, out TArt pOArt)
        {
            // A miss creates no slot.
            if (mOSlots.TryGetValue(pOKey, out UWStampedSlot<TArt> lOSlot) && lOSlot.IsCurrent(pOStamp))
            {
                pOArt = lOSlot.Art;
                return true;
            }

            pOArt = null;
            return false;
        }

        /// <summary>Install art without fetching.</summary>
        public TArt Set(TKey pOKey, UWArtStamp pOStamp, TArt pOArt)
        {
            if (mOSlots.TryGetValue(pOKey, out UWStampedSlot<TArt> lOSlot) == false)
            {
                // New slots share the cache's release and alive actions.
                lOSlot = new UWStampedSlot<TArt>(mORelease, mOIsAlive);
                mOSlots[pOKey] = lOSlot;
            }

            return lOSlot.Set(pOStamp, pOArt);
        }

        /// <summary>The current art, building and retaining it on a miss.</summary>
        public TArt Get(TKey pOKey, UWArtStamp pOStamp, Func<TArt> pOBuild)
        {
            if (TryGet(pOKey, pOStamp, out TArt lOArt) == false)
            {
                // If pOBuild throws, the slot and its old art stay as they were. Stale art is
                // released only once new art is installed.
                lOArt = Set(pOKey, pOStamp, pOBuild());
            }

            return lOArt;
        }

        public void ReleaseAll()
        {
            foreach (UWStampedSlot<TArt> lOSlot in mOSlots.Values)
            {
                lOSlot.Release();
            }

            // Slots are dropped after release, so Count returns to 0.
            mOSlots.Clear();
        }
    }
}
