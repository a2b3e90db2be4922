/*
 * Pushes palette-shading state into shader globals: the colour, shade and rotation lookup
 * textures, a clamped light level, a wrapped rotation step, a flag for the second game, and the
 * dither and full-bright switches. A separate call sets the transfer lookup textures and their
 * readiness flag. A null texture argument leaves whatever global texture was set before, while
 * every float is rewritten on each call. Two helpers derive pixel sizes from the world resolution
 * or the screen height, and the dither cell falls back to the original pixel size.
 */
using UnityEngine;
using UWDataImport;

namespace UnderworldRevisited.Build
{
    // Resolves UW palette/level choices into the global parameters every shaded
    // sprite uses.
    public static class UWShadePalette
    {
        public const int PaletteSize = 256;
        public const int ShadeLevelCount = 16;
        public const int DistanceCount = 16;
        public const int LightLevelCount = 8;
        public const int MonochromeLightLevel = 5;

        public static int RotationStepCount
        {
            get { return UWDataImport.UWData.UWLookupTables.RotationStepCount; }
        }

        public static void ApplyGlobals(
            Texture2D pOColourTable,
            Texture2D pOShadeTable,
            Texture2D pORotationTable,
            int piLightLevel,
            int piRotationStep,
            bool pbInterpolateLevels,
            bool pbDither,
            bool pbOrderedMatrix,
            float pfDitherScale,
            bool pbFullBright = false)
        {
            if (pOColourTable != null)
            {
                UWShaderGlobals.SetTexture(UWShaderIds.ColourTable, pOColourTable);
            }

            if (pOShadeTable != null)
            {
                UWShaderGlobals.SetTexture(UWShaderIds.ShadeTable, pOShadeTable);
            }

            if (pORotationTable != null)
            {
                UWShaderGlobals.SetTexture(UWShaderIds.RotationTable, pORotationTable);
            }

            int liRotationCount = RotationStepCount;
            // Clamps the light level to 0..7, so 9 becomes 7 and -2 becomes 0.
            UWShaderGlobals.SetFloat(UWShaderIds.LightLevel, Mathf.Clamp(piLightLevel, 0, LightLevelCount - 1));
            // The double modulo wraps negative steps into 0..count-1. With a count of 8, for
            // instance, -1 % 8 is -1, plus 8 is 7, and 7 % 8 is 7. RotationStepCount must be
            // nonzero here.
            UWShaderGlobals.SetFloat(UWShaderIds.RotationStep, ((piRotationStep % liRotationCount) + liRotationCount) % liRotationCount);
            UWShaderGlobals.SetFloat(UWShaderIds.RotationStepCount, liRotationCount);
            // Set when the current session is the second game.
            UWShaderGlobals.SetFloat(
                UWShaderIds.SecondGameRotation,
                UWDataImport.UWData.UWGameSession.Current != null
                && UWDataImport.UWData.UWGameSession.Current.Game.Game == UWDataImport.UWData.UWGame.UW2 ? 1f : 0f);

            UWShaderGlobals.SetFloat(UWShaderIds.TileSpacing, 64f);

            UWShaderGlobals.SetFloat(UWShaderIds.InterpolateLevels, pbInterpolateLevels ? 1f : 0f);
            UWShaderGlobals.SetFloat(UWShaderIds.Dither, pbDither ? 1f : 0f);
            UWShaderGlobals.SetFloat(UWShaderIds.DitherPattern, pbOrderedMatrix ? 1f : 0f);
            // Scales below 1 are raised to 1, so 0.5 becomes 1.
            UWShaderGlobals.SetFloat(UWShaderIds.DitherScale, Mathf.Max(1f, pfDitherScale));
            UWShaderGlobals.SetFloat(UWShaderIds.FullBright, pbFullBright ? 1f : 0f);
        }

        public static void ApplyXferGlobals(Texture3D pOInverseLookup, Texture2D pOXferColours, bool pbReady)
        {
            if (pOInverseLookup != null)
            {
                UWShaderGlobals.SetTexture(UWShaderIds.InverseLookup, pOInverseLookup);
            }

            if (pOXferColours != null)
            {
                UWShaderGlobals.SetTexture(UWShaderIds.XferColours, pOXferColours);
            }

            UWShaderGlobals.SetFloat(
                UWShaderIds.XferReady, pbReady && pOInverseLookup != null && pOXferColours != null ? 1f : 0f);
        }

        // One "original pixel" at the current backbuffer: the world resolution
        // factor when that is enabled, otherwise the screen height over 200 lines.
        public static float GetOriginalPixelSize()
        {
            if (UWWorldResolution.Enabled)
            {
                return UWWorldResolution.EffectiveFactor;
            }

            // For example, 1080 lines give 1080 / 200 = 5.4. Screens shorter than 200 lines clamp
            // to 1.
            return Mathf.Max(1f, Screen.height / 200f);
        }

        // The size of the dither "pixel", in backbuffer pixels: the user setting
        // (at most 12), or the original pixel size when the setting is below 1.
        public static float GetDitherCell()
        {
            float lfSetting = UWUserSettings.PaletteDitherCell;
            // A setting of 1 or more is used directly, capped at 12, so 20 gives 12. Anything
            // below 1 falls through to the automatic size.
            if (lfSetting >= 1f)
            {
                return Mathf.Min(lfSetting, 12f);
            }

            return GetOriginalPixelSize();
        }
    }
}
