using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UWDataImport;
using UWDataImport.Presentation;

namespace UnderworldRevisited.Build
{
    // Sprites scaled by xBR through UWXbrScaler, with the palette indices
    // scaled alongside so the colour resolve still samples an exact per-pixel index.
    public static class UWSpriteXbr
    {
        public const int Passes = 2;

        // Scales each readable piece from piFirst on by 2^piPasses with xBR and
        // enlarges its index piece by the same factor. The old textures are
        // destroyed and replaced in the lists.
        public static void ScalePieces(
            List<Texture2D> pOPieces, List<Texture2D> pOIndexPieces, int piPasses, int piFirst = 0)
        {
            if (piPasses <= 0 || pOPieces == null)
            {
                return;
            }

            // Every array is indexed by list position. Slots before piFirst, and skipped pieces,
            // stay null, so the later loops pass over them.
            int liCount = pOPieces.Count;
            uint[][] lyColour = new uint[liCount][];
            bool[] lbSolid = new bool[liCount];
            Color32[][] lOIndex = new Color32[liCount][];
            int[] liWidth = new int[liCount];
            int[] liHeight = new int[liCount];

            // Entries before piFirst, and non-readable ones, stay as they are.
            for (int i = piFirst; i < liCount; i++)
            {
                Texture2D loPiece = pOPieces[i];
                if (loPiece == null || !loPiece.isReadable)
                {
                    continue;
                }

                Color32[] loPixels = loPiece.GetPixels32();

                lyColour[i] = new uint[loPixels.Length];
                for (int lp = 0; lp < loPixels.Length; lp++)
                {
                    // Packs A, B, G, R from high byte to low byte. The unpacking before upload
                    // must use the same order.
                    lyColour[i][lp] = (uint)loPixels[lp].a << 24
                        | (uint)loPixels[lp].b << 16
                        | (uint)loPixels[lp].g << 8
                        | loPixels[lp].r;
                }

                lbSolid[i] = fNoClear(loPixels);

                liWidth[i] = loPiece.width;
                liHeight[i] = loPiece.height;

                // If the index list is null, shorter, or has an unreadable entry, only the colour
                // is scaled and that index piece is left as it was.
                Texture2D loIndex = pOIndexPieces != null && i < pOIndexPieces.Count ? pOIndexPieces[i] : null;
                lOIndex[i] = (loIndex != null) && loIndex.isReadable ? loIndex.GetPixels32() : null;
            }

            // One pass doubles the width and height, so the indices scale by the
            // same factor the colours did. Each piece scales beside the others.
            int liScale = 1 << piPasses;

            // Each iteration touches only its own slot in every array, so no locking is needed. No
            // Unity texture call happens inside.
            Parallel.For(piFirst, liCount, delegate(int pi)
            {
                if (lyColour[pi] == null)
                {
                    return;
                }

                lyColour[pi] = UWDataImport.UWData.UWXbrScaler.ScaleSpriteKeepingTranslucent(lyColour[pi], liWidth[pi], liHeight[pi], piPasses, lbSolid[pi]);

                if (lOIndex[pi] != null)
                {
                    lOIndex[pi] = fEnlarged(lOIndex[pi], liWidth[pi], liHeight[pi], liScale);
                }
            });

            // Upload on the main thread: Texture2D is not thread safe.
            for (int i = piFirst; i < liCount; i++)
            {
                if (lyColour[i] == null)
                {
                    continue;
                }

                int liScaledWidth = liWidth[i] * liScale;
                int liScaledHeight = liHeight[i] * liScale;

                Color32[] loPixels = new Color32[lyColour[i].Length];
                for (int lp = 0; lp < loPixels.Length; lp++)
                {
                    uint ly = lyColour[i][lp];
                    loPixels[lp] = new Color32((byte)ly, (byte)(ly >> 8), (byte)(ly >> 16), (byte)(ly >> 24));
                }

                // This destroys the old texture. Any reference still held to it ends up pointing
                // at a destroyed object.
                pOPieces[i] = fReplaced(pOPieces[i], liScaledWidth, liScaledHeight, loPixels, false);

                if (lOIndex[i] != null)
                {
                    // Index textures are created linear so no sRGB conversion alters the stored
                    // index values.
                    pOIndexPieces[i] = fReplaced(pOIndexPieces[i], liScaledWidth, liScaledHeight, lOIndex[i], true);
                }
            }
        }

        // How many xBR passes a weapon gets: the level loader's sprite passes in
        // remastered mode, otherwise none.
        public static int WeaponPasses
        {
            get
            {
                return UWLevelLoader.SpriteScalePasses > 0
                    && UWGraphicsDetail.Mode == UWGraphicsDetail.ModeEnum.Remastered
                    ? UWLevelLoader.SpriteScalePasses
                    : 0;
            }
        }

        // One artwork tile as a texture, scaled by 2^piPasses with xBR when
        // piPasses is positive.
        public static Texture2D FromTexture(
            UWDataImport.UWData.UWTexture pOTexture, FilterMode peFilter, string psName, int piPasses)
        {
            // With no passes, this goes through the plain factory path with no xBR name suffix.
            if (piPasses <= 0)
            {
                return UWTextureFactory.FromTexture(pOTexture, peFilter, psName, TextureWrapMode.Repeat);
            }

            // The colour-vision filter is applied before scaling, so the scaler sees the filtered
            // colours.
            byte[] lyRgba = UWUploadPixels.FromTexture(pOTexture, UWColourVision.Filter);
            int liScale = 1 << piPasses;

            return UWTextureFactory.Upload(
                ScaleRgba(lyRgba, pOTexture.Width, pOTexture.Height, piPasses),
                pOTexture.Width * liScale, pOTexture.Height * liScale,
                peFilter, TextureWrapMode.Repeat, psName + " (xBR)", false);
        }

        // Scales one tight RGBA tile by 2^passes (UWXbrScaler).
        public static byte[] ScaleRgba(byte[] pyRgba, int piWidth, int piHeight, int piPasses)
        {
            // With no passes, the same array is returned, not a copy.
            if (piPasses <= 0 || pyRgba == null)
            {
                return pyRgba;
            }

            int liPixels = piWidth * piHeight;
            uint[] lyColour = new uint[liPixels];
            bool lbSolid = true;

            for (int i = 0; i < liPixels; i++)
            {
                int liBase = i * 4;
                lyColour[i] = (uint)pyRgba[liBase + 3] << 24 | (uint)pyRgba[liBase + 2] << 16
                    | (uint)pyRgba[liBase + 1] << 8 | pyRgba[liBase];
                // The tile counts as solid only if every alpha is nonzero, the same rule fNoClear
                // uses.
                lbSolid &= pyRgba[liBase + 3] != 0;
            }

            uint[] lyScaled = UWDataImport.UWData.UWXbrScaler.ScaleSpriteKeepingTranslucent(lyColour, piWidth, piHeight, piPasses, lbSolid);
            byte[] lyResult = new byte[lyScaled.Length * 4];

            for (int i = 0; i < lyScaled.Length; i++)
            {
                uint ly = lyScaled[i];
                int liBase = i * 4;
                lyResult[liBase] = (byte)ly;
                lyResult[liBase + 1] = (byte)(ly >> 8);
                lyResult[liBase + 2] = (byte)(ly >> 16);
                lyResult[liBase + 3] = (byte)(ly >> 24);
            }

            return lyResult;
        }

        // True when no pixel of the piece is fully transparent.
        private static bool fNoClear(Color32[] pOPixels)
        {
            // An empty array counts as solid.
            foreach (Color32 loPixel in pOPixels)
            {
                if (loPixel.a == 0)
                {
                    return false;
                }
            }

            return true;
        }

        // Nearest-neighbour enlargement for the index channel, whose values must
        // stay exact -- a filtered index is a colour nobody asked for.
        private static Color32[] fEnlarged(Color32[] pOPixels, int piWidth, int piHeight, int piScale)
        {
            int liWidth = piWidth * piScale;
            Color32[] loResult = new Color32[liWidth * piHeight * piScale];

            for (int y = 0; y < piHeight * piScale; y++)
            {
                for (int x = 0; x < liWidth; x++)
                {
                    // Integer division repeats each source pixel across a scale-by-scale block.
                    // With scale 4, output (5, 9) reads source (1, 2).
                    loResult[y * liWidth + x] = pOPixels[y / piScale * piWidth + x / piScale];
                }
            }

            return loResult;
        }

        private static Texture2D fReplaced(Texture2D pOOld, int piWidth, int piHeight, Color32[] pOPixels, bool pbLinear)
        {
            Texture2D loResult = new Texture2D(piWidth, piHeight, TextureFormat.RGBA32, false, pbLinear)
            {
                name = pOOld.name
            };

            loResult.filterMode = pOOld.filterMode;
            loResult.wrapMode = pOOld.wrapMode;
            loResult.SetPixels32(pOPixels);
            // Mipmaps are not built, and the pixels stay readable, so the result can be read again
            // by a later ScalePieces call.
            loResult.Apply(false, false);
            Object.DestroyImmediate(pOOld);
            return loResult;
        }
    }
}
