using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Turns elapsed real seconds into whole ticks of a fixed length; the part of a tick not yet
    /// reached is carried over to the next call.
    /// </summary>
    public sealed class UWTickClock
    {
        private readonly double mdSeconds;
        private double mdCarried;

        public UWTickClock(float pfSecondsPerTick)
        {
            // A length of zero or less would fire without end; such a clock never fires.
            mdSeconds = pfSecondsPerTick;
        }

        /// <summary>
        /// The ticks completed by this much more time. With 20 s ticks, 15 s gives 0 and another
        /// 10 s gives 1, leaving 5 s carried.
        /// </summary>
        public int Advance(float pfElapsedSeconds)
        {
            if (mdSeconds <= 0 || pfElapsedSeconds <= 0 || float.IsNaN(pfElapsedSeconds))
            {
                return 0;
            }

            mdCarried += pfElapsedSeconds;
            int liTicks = (int)Math.Min(int.MaxValue, Math.Floor(mdCarried / mdSeconds));
            mdCarried -= liTicks * mdSeconds;
            return liTicks;
        }
    }
}
