namespace UWDataImport.UWData
{
    /// <summary>
    /// The creatures' clock: sixteen ticks a second, served in sixteen turning slots. A creature
    /// is due when its slot is the phase or one the phase passed within the last eight ticks, so
    /// one that fell behind catches up over a few frames.
    /// </summary>
    public sealed class UWCritterClock
    {
        public const int SlotCount = 16;
        public const int TicksPerSecond = 16;
        // How far behind the phase a slot still counts as due.
        private const int CatchUpWindow = 8;
        private const int SlotMask = SlotCount - 1;

        public UWCritterClock(int piPhase, long plClock)
        {
            Phase = piPhase & SlotMask;
            Clock = plClock;
        }

        // The ticks since the services were started.
        public long Clock { get; private set; }

        // The slot being served, 0..15.
        public int Phase { get; private set; }

        public bool IsDue(int piSlot)
        {
            return ((Phase - piSlot) & SlotMask) < CatchUpWindow;
        }

        // The slot after the one just served.
        public static int NextSlot(int piSlot)
        {
            return (piSlot + 1) & SlotMask;
        }

        // A slot some ticks on, for a creature that waits longer between its updates.
        public static int SlotAfter(int piSlot, int piTicks)
        {
            return (piSlot + piTicks) & SlotMask;
        }

        public void Tick()
        {
            Clock++;
            Phase = (Phase + 1) & SlotMask;
        }
    }
}
