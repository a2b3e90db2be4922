namespace UWDataImport.UWData
{
    /// <summary>Whether an object casts a ground shadow, and how large it is drawn.</summary>
    public static class UWGroundShadowRule
    {
        //the smallest diameter a shadow is drawn at.
        public const float MinDiameter = 10f;

        //a shadow's width when the object has no collider.
        public const float FallbackWidth = 16f;

        public const float MaxPaletteLevels = 6f;
        public static bool Casts(int piObjectId, bool pbInFlight)
        {
            // An object in flight or a light source casts no shadow.
            return pbInFlight == false && UWLightSourceTable.IsLightSource(piObjectId) == false;
        }

        public static float Width(bool pbHasCollider, float pfSizeX, float pfSizeZ)
        {
            // The larger of the two horizontal sizes, so a long object's shadow covers its longer
            // side.
            return pbHasCollider ? Max(pfSizeX, pfSizeZ) : FallbackWidth;
        }

        /// <summary>The drawn diameter: the width times the size factor, no less than MinDiameter.</summary>
        public static float RemasterDiameter(float pfWidth, float pfSize)
        {
            return Max(MinDiameter, pfWidth * pfSize);
        }

        /// <summary>Half the width, no less than half of MinDiameter.</summary>
        public static float PaletteRadius(float pfWidth)
        {
            // Example: width 6 gives radius 5, width 30 gives 15.
            return Max(MinDiameter, pfWidth) * 0.5f;
        }

        private static float Max(float pfA, float pfB)
        {
            return pfA > pfB ? pfA : pfB;
        }
    }
}
