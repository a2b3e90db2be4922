/*
 * Bakes imported palette, light-level, shade, transparency and rotation data into flat byte
 * tables. Most are RGBA, four bytes per cell, with cells laid out row by row in blocks of 256
 * palette indices and written by fPut; ShadeTable and GrimeTint hold one byte per entry instead.
 * Colours pass through fShown, which reads the palette entry, applies the optional filter and
 * forces alpha to 255. Methods return null when the data they need is missing, and each call
 * allocates a new array.
 */
namespace UWDataImport.UWData
{
    public static class UWLookupTables
    {
        public const int PaletteSize = 256;

        public const int BytesPerColour = 4;

        public const int ShadeLevelCount = 16;

        public const int DistanceCount = 16;

        public const int LightLevelCount = 8;

        public const int RawPaletteCount = 8;

        private const int BakedPassCount = 8;


        public static int RotationStepCount
            => UWPaletteRotation.GetCycleLength(true, true);


        public static byte[] ColourTable(
            DataImport pOData,
            int piPalette,
            bool pbMonochrome,
            UWColourFilter pOFilter,
            out bool pbMonochromeUsed)
        {
            // Set before any return because an out parameter must be assigned on every path,
            // including the null ones.
            pbMonochromeUsed = false;
            if (pOData == null || pOData.Palettes == null || pOData.LightLevels == null)
                return null;
            UWPalette leBase = fGetPalette(pOData, piPalette);
            if (leBase == null)
                return null;
            // Monochrome is used only when asked for and its data is loaded, otherwise the
            // light-level remap is used; pbMonochromeUsed tells the caller which.
            bool lbMonochrome = pbMonochrome
                                && pOData.MiscDataFiles != null
                                && pOData.MiscDataFiles.Monochrome != null
                                && pOData.MiscDataFiles.Monochrome.IsLoaded;
            pbMonochromeUsed = lbMonochrome;
            // 16 distances by 256 indices by 4 bytes is 16384 bytes; cell (distance 2, source 10)
            // is 2*256+10 = 522, at byte offset 2088.
            byte[] lyOut = new byte[DistanceCount * PaletteSize * BytesPerColour];
            for (int liDistance = 0; liDistance < DistanceCount; liDistance++)
            {
                for (int liSource = 0; liSource < PaletteSize; liSource++)
                {
                    // Each source index is remapped for the distance first, and the remapped index
                    // is then looked up in the chosen palette.
                    byte lyRow = lbMonochrome
                        ? pOData.MiscDataFiles.Monochrome.Remap(liDistance, liSource)
                        : pOData.LightLevels.Remap(liDistance, liSource);
                    fPut(lyOut, liDistance * PaletteSize + liSource, fShown(leBase, lyRow, pOFilter));
                }
            }
            return lyOut;
        }

        public static byte[] ShadeTable(DataImport pOData, bool pbDiagonalStretch)
        {
            if (pOData == null || pOData.Shades == null || !pOData.Shades.IsLoaded)
                return null;
            // One byte per entry: 8 passes of 16 levels, 128 bytes.
            byte[] lyOut = new byte[BakedPassCount * DistanceCount];
            for (int liPass = 0; liPass < BakedPassCount; liPass++)
            {
                byte[] lyCurve = pOData.Shades.GetShadeTable(liPass, pbDiagonalStretch);
                for (int liLevel = 0; liLevel < DistanceCount; liLevel++)
                    lyOut[liPass * DistanceCount + liLevel]
                        = lyCurve != null ? lyCurve[liLevel] : (byte)0;
            }
            return lyOut;
        }

        public static byte[] RotationTable(UWGame peGame)
        {
            int liSteps = RotationStepCount;
            byte[] lyOut = new byte[PaletteSize * liSteps * BytesPerColour];
            for (int liStep = 0; liStep < liSteps; liStep++)
            {
                for (int liIndex = 0; liIndex < PaletteSize; liIndex++)
                {
                    // The red channel stores the source palette index for this step, not a colour;
                    // green and blue are 0 and alpha 255, and the byte cast keeps the low 8 bits.
                    byte lyIndex = (byte)UWPaletteRotation.GetSourceIndex(peGame, liIndex, liStep);
                    fPut(lyOut, liStep * PaletteSize + liIndex, new UWColor32(lyIndex, 0, 0, 255));
                }
            }
            return lyOut;
        }

        public static byte[] InverseLookup(DataImport pOData, UWColourFilter pOFilter)
        {
            if (pOData == null || pOData.Palettes == null)
                return null;
            UWPalette leBase = pOData.Palettes.GetPalette(0);
            UWColor32[] loColours = new UWColor32[PaletteSize];
            // Built from palette 0 with the filter applied, so the inverse lookup is built from
            // the colours as shown.
            for (int liIndex = 0; liIndex < PaletteSize; liIndex++)
                loColours[liIndex] = fShown(leBase, liIndex, pOFilter);
            return UWTransparencyTables.BuildInverseLookup(loColours);
        }

        public static byte[] XferColours(DataImport pOData, UWColourFilter pOFilter)
        {
            if (pOData == null || pOData.Palettes == null
                || pOData.TransparencyTables == null || !pOData.TransparencyTables.IsLoaded)
                return null;
            UWPalette leBase = pOData.Palettes.GetPalette(0);
            int liTables = UWTransparencyTables.Count;
            byte[] lyOut = new byte[PaletteSize * liTables * BytesPerColour];
            for (int liTable = 0; liTable < liTables; liTable++)
            {
                for (int liForeground = 0; liForeground < PaletteSize; liForeground++)
                {
                    // Each loop index is cast to a FadeTable value, so tables are taken in enum
                    // order 0 to Count-1; each cell holds the colour of the index that table maps
                    // the foreground index to.
                    byte lyResult = pOData.TransparencyTables.Apply(
                        (UWTransparencyTables.FadeTable)liTable, liForeground);
                    fPut(lyOut, liTable * PaletteSize + liForeground, fShown(leBase, lyResult, pOFilter));
                }
            }
            return lyOut;
        }

        public static byte[] LightTableEffect(DataImport pOData, UWColourFilter pOFilter)
        {
            if (pOData == null || pOData.Palettes == null)
                return null;
            byte[] lyRemap = UWHallucinationState.BuildLightTableEffect();
            // Integer division: a remap of 1000 bytes gives 3 layers, and its last 232 bytes are
            // not baked.
            int liLayers = lyRemap.Length / PaletteSize;
            UWPalette leBase = pOData.Palettes.GetPalette(0);
            byte[] lyOut = new byte[PaletteSize * liLayers * BytesPerColour];
            for (int liLayer = 0; liLayer < liLayers; liLayer++)
            {
                for (int liIndex = 0; liIndex < PaletteSize; liIndex++)
                {
                    fPut(lyOut,
                        liLayer * PaletteSize + liIndex,
                        fShown(leBase, lyRemap[liLayer * PaletteSize + liIndex], pOFilter));
                }
            }
            return lyOut;
        }

        public static byte[] RawPalettes(DataImport pOData)
        {
            if (pOData == null || pOData.Palettes == null)
                return null;
            byte[] lyOut = new byte[RawPaletteCount * PaletteSize * BytesPerColour];
            for (int liSlot = 0; liSlot < RawPaletteCount; liSlot++)
            {
                // Slots the palettes can't supply fall back to palette 0 through fGetPalette; no
                // filter is applied here.
                UWPalette leBase = fGetPalette(pOData, liSlot);
                for (int liIndex = 0; liIndex < PaletteSize; liIndex++)
                    fPut(lyOut, liSlot * PaletteSize + liIndex, fShown(leBase, liIndex, null));
            }
            return lyOut;
        }

        public static byte[] GrimeTint(UWPalette pOPalette, UWGame peGame)
        {
            // Four tone rows of 256 one-byte entries, not RGBA.
            byte[] lyOut = new byte[4 * PaletteSize];
            for (int liTone = 0; liTone < 4; liTone++)
            {
                byte[] lyRow = UWDataImport.Presentation.UWGrimeTint.Build(
                    pOPalette, peGame, (UWDataImport.Presentation.UWGrimeTint.ToneEnum)liTone);
                // Only the first 256 bytes of each built row are copied; a shorter row makes
                // Array.Copy throw.
                System.Array.Copy(lyRow, 0, lyOut, liTone * PaletteSize, PaletteSize);
            }
            return lyOut;
        }

        public static byte[] MaterialLookup(UWGame peGame)
        {
            byte[] lyOut = new byte[PaletteSize * BytesPerColour];
            for (int liIndex = 0; liIndex < PaletteSize; liIndex++)
            {
                byte lyRed = 128;
                byte lyGreen = 0;
                // Water is tested first, so an index marked as both gets the water code, red 255;
                // lava gets red 40 and green 255, and any other index red 128.
                if (UWPaletteRotation.IsWaterIndex(peGame, liIndex))
                    lyRed = 255;
                else if (UWPaletteRotation.IsLavaIndex(peGame, liIndex))
                {
                    lyRed = 40;
                    lyGreen = 255;
                }
                fPut(lyOut, liIndex, new UWColor32(lyRed, lyGreen, 0, 255));
            }
            return lyOut;
        }

        private static UWPalette fGetPalette(DataImport pOData, int piPalette)
        {
            // Any exception from the requested palette falls back to palette 0; that second call
            // is not wrapped, so its exception reaches the caller.
            try
            {
                return pOData.Palettes.GetPalette(piPalette);
            }
            catch (System.Exception)
            {
                return pOData.Palettes.GetPalette(0);
            }
        }

        private static UWColor32 fShown(UWPalette pOPalette, int piIndex, UWColourFilter pOFilter)
        {
            UWColor32 leColour = pOPalette.GetUWColor(piIndex);
            byte lyRed = leColour.R;
            byte lyGreen = leColour.G;
            byte lyBlue = leColour.B;
            // The filter edits the channels in place and is skipped when absent or inactive.
            if (pOFilter != null && pOFilter.IsActive)
                pOFilter.Apply(ref lyRed, ref lyGreen, ref lyBlue);
            return new UWColor32(lyRed, lyGreen, lyBlue, 255);
        }

        private static void fPut(byte[] pyPixels, int piCell, UWColor32 pOColour)
        {
            // A cell index times 4 gives its first byte; channels are written in R, G, B, A order.
            int liOffset = piCell * BytesPerColour;
            pyPixels[liOffset] = pOColour.R;
            pyPixels[liOffset + 1] = pOColour.G;
            pyPixels[liOffset + 2] = pOColour.B;
            pyPixels[liOffset + 3] = pOColour.A;
        }
    }
}
