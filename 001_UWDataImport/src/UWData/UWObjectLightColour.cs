using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The colour an object's light takes: the mean of the brightest quarter of its picture's
    /// drawn pixels, scaled so the strongest channel is 1. Kept per object id in the session's
    /// Cache once worked out.
    /// </summary>
    public static class UWObjectLightColour
    {
        /// <summary>The colours already worked out, by object id; a miss is kept too.</summary>
        public sealed class Cache
        {
            private readonly Dictionary<int, float[]> mOColours = new Dictionary<int, float[]>();

            public bool TryGet(int piId, out float[] paColour)
            {
                lock (mOColours) return mOColours.TryGetValue(piId, out paColour);
            }

            public void Set(int piId, float[] paColour)
            {
                lock (mOColours) mOColours[piId] = paColour;
            }
        }

        public static bool TryGet(UWDataImport.DataImport pOData, int piId, out float pfRed, out float pfGreen, out float pfBlue)
        {
            pfRed = pfGreen = pfBlue = 0f;
            Cache lOCache = UWGameSession.Current != null ? UWGameSession.Current.LightColours : null;
            if (lOCache == null || !lOCache.TryGet(piId, out float[] laColour))
            {
                UWTexture lOPicture = pOData != null && pOData.Textures != null
                    ? pOData.Textures.Find(UWTexture.TextureTypes.OBJECTS, piId) : null;
                laColour = lOPicture != null ? Of(lOPicture.GetUWColor32()) : null;
                lOCache?.Set(piId, laColour);
            }
            if (laColour == null) return false;
            pfRed = laColour[0];
            pfGreen = laColour[1];
            pfBlue = laColour[2];
            return true;
        }

        /// <summary>The light colour of a picture's pixels; null when none is drawn or all are black.</summary>
        public static float[] Of(UWColor32[] paPixels)
        {
            List<UWColor32> lODrawn = new List<UWColor32>();
            foreach (UWColor32 lOPixel in paPixels)
            {
                if (lOPixel.A != 0) lODrawn.Add(lOPixel);
            }
            if (lODrawn.Count == 0) return null;
            lODrawn.Sort((pOA, pOB) => fLight(pOB).CompareTo(fLight(pOA)));
            int liTaken = System.Math.Max(1, lODrawn.Count / 4);
            float lfRed = 0f, lfGreen = 0f, lfBlue = 0f;
            for (int liAt = 0; liAt < liTaken; liAt++)
            {
                lfRed += lODrawn[liAt].R;
                lfGreen += lODrawn[liAt].G;
                lfBlue += lODrawn[liAt].B;
            }
            float lfTop = System.Math.Max(lfRed, System.Math.Max(lfGreen, lfBlue));
            return lfTop <= 0f ? null : new[] { lfRed / lfTop, lfGreen / lfTop, lfBlue / lfTop };
        }

        private static int fLight(UWColor32 pOColour) => pOColour.R * 3 + pOColour.G * 6 + pOColour.B;
    }
}
