using System;

namespace UWDataImport.UWData
{
    /// <summary>
    ///   A fixed-width table of trap handlers.  A key is mapped to its slot by IndexOf; each slot takes
    ///   one handler and a name.  Once sealed, the table takes no more registrations.
    /// </summary>
    public abstract class UWTrapHandlerArray
    {
        /// <summary>
        /// Parallel to msNames: slot i holds the handler and the name for one key, and a null
        /// handler marks a free slot.
        /// </summary>
        private readonly UWTrapHandler[] mOHandlers;
        private readonly string[] msNames;
        private bool mbSealed;

        // The slot for a key, -1 when the table has no slot for it.
        protected abstract int IndexOf(int piKey);

        protected UWTrapHandlerArray(int piCount)
        {
            mOHandlers = new UWTrapHandler[piCount];
            msNames = new string[piCount];
        }

        /// <summary>
        ///   The table's width.
        /// </summary>
        public int Count { get { return mOHandlers.Length; } }

        /// <summary>
        /// One-way: nothing clears the flag, so every RegisterAt call after this throws.
        /// </summary>
        public void Seal()
        {
            mbSealed = true;
        }

        protected void RegisterAt(int piKey, string psName, UWTrapHandler pOHandler)
        {
            if (mbSealed)
            {
                throw new InvalidOperationException("The table is sealed.");
            }

            // Checks run in this order: sealed, range, duplicate, null handler. Each one throws
            // before anything is stored.
            int iIndex = IndexOf(piKey);
            if (iIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(piKey), piKey, "outside the table");
            }

            if (mOHandlers[iIndex] != null)
            {
                throw new InvalidOperationException(string.Format("0x{0:X} is registered twice.", piKey));
            }

            // A null handler throws here, leaving the slot free and its name unchanged.
            mOHandlers[iIndex] = pOHandler ?? throw new ArgumentNullException(nameof(pOHandler));
            msNames[iIndex] = psName;
        }

        public bool IsHandled(int piKey)
        {
            int iIndex = IndexOf(piKey);
            return iIndex >= 0 && mOHandlers[iIndex] != null;
        }

        /// <summary>
        /// Null for a key outside the table, and also for an in-range slot that was never
        /// registered.
        /// </summary>
        public string NameOf(int piKey)
        {
            int iIndex = IndexOf(piKey);
            if (iIndex < 0)
            {
                return null;
            }

            return msNames[iIndex];
        }

        protected bool RunAt(int piKey, UWObject pOTrap, UWObject pOTrigger, UWObject pOSwitchObject, IUWTrapHost pIHost)
        {
            int iIndex = IndexOf(piKey);
            UWTrapHandler oHandler = iIndex >= 0 ? mOHandlers[iIndex] : null;
            // False for an unknown key or an empty slot; otherwise the handler's own result.
            return oHandler != null && oHandler(pOTrap, pOTrigger, pOSwitchObject, pIHost);
        }
    }

    /// <summary>
    ///   The trap table: 32 slots for the thing ids 384..415, the slot being the id's low five bits.
    /// </summary>
    public sealed class UWTrapTable : UWTrapHandlerArray
    {
        public const int FirstId = 384;
        public const int KindCount = 32;

        public UWTrapTable()
            : base(KindCount)
        {
        }

        protected override int IndexOf(int piKey)
        {
            // 384 is a multiple of 32, so masking with 31 maps 384 to slot 0, 390 to slot 6 and
            // 415 to slot 31. The range test must come first, or 416 would wrap onto slot 0.
            return piKey < FirstId || piKey >= FirstId + KindCount ? -1 : piKey & (KindCount - 1);
        }

        public UWTrapTable Register(int piTrapId, string psName, UWTrapHandler pOHandler)
        {
            RegisterAt(piTrapId, psName, pOHandler);
            return this;
        }

        // Runs the handler registered for the trap's id; false when there is none.
        public bool Run(UWObject pOTrap, UWObject pOTrigger, UWObject pOSwitchObject, IUWTrapHost pIHost)
        {
            // A null trap runs nothing and reads as unhandled.
            return pOTrap != null && RunAt(pOTrap.ID, pOTrap, pOTrigger, pOSwitchObject, pIHost);
        }
    }

    /// <summary>
    ///   The do-action table: 64 slots, keyed by a quality of 0..63.
    /// </summary>
    public sealed class UWDoActionTable : UWTrapHandlerArray
    {
        public const int ActionCount = 64;

        public UWDoActionTable()
            : base(ActionCount)
        {
        }

        protected override int IndexOf(int piKey)
        {
            return piKey < 0 || piKey >= ActionCount ? -1 : piKey;
        }

        public UWDoActionTable Register(int piQuality, string psName, UWTrapHandler pOHandler)
        {
            RegisterAt(piQuality, psName, pOHandler);
            return this;
        }

        // The key is the trap's quality.
        public bool Run(UWObject pOTrap, UWObject pOTrigger, UWObject pOSwitchObject, IUWTrapHost pIHost)
        {
            return pOTrap != null && RunAt(pOTrap.Quality, pOTrap, pOTrigger, pOSwitchObject, pIHost);
        }
    }
}
