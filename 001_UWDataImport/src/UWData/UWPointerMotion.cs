namespace UWDataImport.UWData {
    // Where the painted arrow is: a software cursor that follows the system pointer, can be
    // captured and moved by counts, and is clamped to the picture.
    public sealed class UWPointerMotion {
        /// <summary>
        /// This is the distance on each axis, in pixels, at which a warped pointer counts as
        /// arrived.
        /// </summary>
        public const float ArrivedWithin = 2f;
        public const int WarpFrames = 5;
        private int miWarpFramesLeft;

        public float X { get; private set; }
        public float Y { get; private set; }

        public bool IsCaptured { get; private set; }

        // waiting for the system pointer to settle after a warp
        public bool IsWarpPending {
            get { return miWarpFramesLeft > 0; }
        }

        // Capture the pointer at the system position and end any pending warp wait.
        public void Capture(float pfSystemX, float pfSystemY,
                float pfWidth, float pfHeight) {
            IsCaptured = true;
            miWarpFramesLeft = 0;
            fSet(pfSystemX, pfSystemY, pfWidth, pfHeight);
        }

        // Release the pointer; with a warp, the system position is ignored for a few frames
        // until it settles.
        public void Release(bool pbWarp) {
            IsCaptured = false;
            miWarpFramesLeft = pbWarp ? WarpFrames : 0;
        }

        // Follow the system pointer, except during a warp's frames until it arrives.
        public void FollowSystem(float pfSystemX, float pfSystemY) {
            // While a warp is pending, system positions are ignored until one lands within
            // ArrivedWithin on both axes. The call that takes the count to zero adopts the
            // position anyway, so after Release(true) four calls are dropped and the fifth is
            // taken.
            if (miWarpFramesLeft > 0) {
                if (fNear(pfSystemX, X) && fNear(pfSystemY, Y)) {
                    miWarpFramesLeft = 0;
                } else if (--miWarpFramesLeft > 0) {
                    return;
                }
            }
            // This position is not clamped; only Capture, Move and Place clamp.
            X = pfSystemX;
            Y = pfSystemY;
        }

        // counts in both axes, scaled by the speed
        public void Move(float pfCountsX, float pfCountsY, float pfSpeed,
                float pfWidth, float pfHeight) {
            fSet(X + pfCountsX * pfSpeed, Y + pfCountsY * pfSpeed, pfWidth, pfHeight);
        }

        // x and y in pixels
        public void Place(float pfX, float pfY, float pfWidth, float pfHeight) {
            fSet(pfX, pfY, pfWidth, pfHeight);
        }

        // Held beyond the bounds, the arrow holds at the edge; returns true
        // if the position changed.
        public bool Clamp(float pfMinX, float pfMinY, float pfMaxX, float pfMaxY) {
            float lfX = fClamp(X, pfMinX, pfMaxX), lfY = fClamp(Y, pfMinY, pfMaxY);
            bool lbChanged = lfX != X || lfY != Y;
            X = lfX;
            Y = lfY;
            return lbChanged;
        }

        private void fSet(float pfX, float pfY, float pfWidth, float pfHeight) {
            // The max is applied before the min, so a width below 1 pins the position to 0.
            X = fClamp(pfX, 0, pfWidth - 1);
            Y = fClamp(pfY, 0, pfHeight - 1);
        }

        private static bool fNear(float pfA, float pfB) {
            float lfD = pfA - pfB;
            return lfD <= ArrivedWithin && lfD >= -ArrivedWithin;
        }

        private static float fClamp(float pfValue, float pfMin, float pfMax) {
            if (pfValue > pfMax) pfValue = pfMax;
            return pfValue < pfMin ? pfMin : pfValue;
        }
    }
}
