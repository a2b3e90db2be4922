namespace UWDataImport.UWData
{
    /// <summary>Small numeric helpers that have no room of their own.</summary>
    public static class UWMath
    {

        #region Public Methods

        /// <summary>
        /// With piMin above piMax, values below piMin give piMin and all others piMax.
        /// </summary>
        public static int Clamp(int piValue, int piMin, int piMax) => piValue < piMin ?piMin : piValue > piMax ? piMax : piValue;

        public static float Clamp(float pfValue, float pfMin, float pfMax) => pfValue < pfMin ?pfMin : pfValue > pfMax ? pfMax : pfValue;

        #endregion

    }
}
