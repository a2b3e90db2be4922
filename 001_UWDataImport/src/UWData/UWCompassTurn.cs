namespace UWDataImport.UWData
{
    //
    // The compass eases from bearing to bearing in sixteen steps and never
    // runs the long way round (US source/Compass.md:299-313).
    //
    public sealed class UWCompassTurn
    {
        public const int Steps = 16;

        public int Advance(int piGoal, float pfDeltaSeconds, float pfStepSeconds)
        {
            // Before the first call, Shown is -1, so the dial snaps to the goal instead of
            // turning.
            int iShown = (Shown < 0) ? piGoal : Shown;
            mfTime += pfDeltaSeconds;

            // Clearing the time at rest keeps idle seconds from turning the next move into a jump.
            if (iShown == piGoal) mfTime = 0.0f;

            while ((iShown != piGoal) && (mfTime >= pfStepSeconds))
            {
                mfTime -= pfStepSeconds;
                // Shown 14 with goal 2 gives 4 forward, so the dial steps +1; a tie at 8 also
                // steps forward.
                int iForward = (piGoal - iShown + Steps) & 15;
                iShown = (iShown + ((iForward <= (Steps >> 1)) ? 1 : -1) + Steps) & 15;
            }

            Shown = iShown;
            return iShown;
        }

        public int Shown { get; private set; } = -1;

        private float mfTime;
    }
}
