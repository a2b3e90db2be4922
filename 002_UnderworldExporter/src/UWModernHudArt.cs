/*
 * Turns the library's HUD pictures into Unity textures for the modern interface and makes the
 * plain backs that parts stand on. Each builder calls a UWHudArt picture builder, clamps the sizes
 * it takes to at least one pixel where it does so, and passes the result through fUpload, which
 * turns a null picture into a null texture. BuildBackdrop and BuildRampBack choose art by the
 * back's shape; stone and scroll backs come from fRamp, which lays cloud noise over a five-colour
 * ramp, darkens the two rim rows and can tint the result. The mask builders give null when there
 * are no flasks or gem.
 */
using UnityEngine;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The modern interface's art as textures: the library's HUD builders (UWHudArt) uploaded through
/// the colour help, plus the plain backs a part may stand on.
/// </summary>
public static class UWModernHudArt
{
    /// <summary>Where the flasks and the gem sit on the shelf, in its pixels from the bottom left.</summary>
    public struct ShelfLayout
    {
        /// <summary>
        /// The library's shelf layout copied into Unity vectors, so callers need not use the
        /// library type.
        /// </summary>
        public Vector2Int HealthFlask;
        public Vector2Int ManaFlask;
        public Vector2Int Gem;
        public int Width;
        public int Height;
    }

    public static Texture2D BuildLeather(UWTextures pOTextures, int piWidth, int piHeight, FilterMode peFilter, int piVariant)
    {
        // A width or height below one is raised to one before the leather is cut.
        return fUpload(UWHudArt.BuildLeather(pOTextures, Mathf.Max(1, piWidth), Mathf.Max(1, piHeight), piVariant), peFilter, "Modern leather");
    }

    /// <summary>A part's own leather: each part is cut from its own place of the hide, so two
    /// neighbours never look alike.</summary>
    public static Texture2D BuildPartLeather(UWModernLayout.ElementEnum peElement, UWTextures pOTextures, int piWidth, int piHeight, FilterMode peFilter, int piVariant)
    {
        // The element's enum value is added to the variant, so variant 3 for an element valued 2
        // cuts from place 5.
        return fUpload(UWHudArt.BuildLeather(pOTextures, Mathf.Max(1, piWidth), Mathf.Max(1, piHeight), piVariant + (int)peElement),
            peFilter, "Modern leather " + peElement);
    }

    /// <summary>The round slot a part's items sit in.</summary>
    public static Texture2D BuildPartSlot(UWModernLayout.ElementEnum peElement, UWTextures pOTextures, FilterMode peFilter)
    {
        // The element changes only the texture's name; every part gets the same slot art.
        return fUpload(UWHudArt.BuildSlotCircle(pOTextures), peFilter, "Modern slot " + peElement);
    }

    public static int BrandLeft(int piWidth, int piOpenHalf)
    {
        return UWHudArt.BrandLeft(piWidth, piOpenHalf);
    }

    public static Texture2D BuildHeadingStrip(UWTextures pOTextures, int piWidth, int piOpenHalf, FilterMode peFilter, int piClosedWidth)
    {
        return fUpload(UWHudArt.BuildHeadingStrip(pOTextures, piWidth, piOpenHalf, piClosedWidth), peFilter, "Modern heading strip");
    }

    public static Texture2D BuildHeadingStripWithBrandAt(UWTextures pOTextures, int piWidth, int piBrandLeft, FilterMode peFilter)
    {
        return fUpload(UWHudArt.BuildHeadingStripWithBrandAt(pOTextures, piWidth, piBrandLeft), peFilter, "Modern heading strip");
    }

    public static Texture2D BuildShelf(UWTextures pOTextures, FilterMode peFilter, out ShelfLayout pOLayout, bool pbGemApart)
    {
        // The library builder reports the flask and gem places through its own layout, which is
        // copied field by field.
        UWPicture lOShelf = UWHudArt.BuildShelf(pOTextures, out UWShelfBuilder.ShelfLayout lOLayout, pbGemApart);
        pOLayout = new ShelfLayout
        {
            HealthFlask = new Vector2Int(lOLayout.HealthFlaskX, lOLayout.HealthFlaskY),
            ManaFlask = new Vector2Int(lOLayout.ManaFlaskX, lOLayout.ManaFlaskY),
            Gem = new Vector2Int(lOLayout.GemX, lOLayout.GemY),
            Width = lOLayout.Width,
            Height = lOLayout.Height,
        };
        return fUpload(lOShelf, peFilter, "Modern shelf");
    }

    public static bool[] BuildFlaskMask(UWFlasks pOFlasks)
    {
        // Without flasks there is no mask, and null is returned rather than an empty array.
        return pOFlasks != null ? UWHudArt.BuildFlaskMask(pOFlasks) : null;
    }

    public static bool[] BuildFreeFlaskMask(UWFlasks pOFlasks)
    {
        return pOFlasks != null ? UWHudArt.BuildFreeFlaskMask(pOFlasks) : null;
    }

    public static bool[] BuildGemMask(UWPowerGem pOGem)
    {
        return pOGem != null ? UWHudArt.BuildGemMask(pOGem) : null;
    }

    public static Texture2D BuildGemStand(UWTextures pOTextures, FilterMode peFilter, out Vector2Int pOGemAt)
    {
        // The stand builder reports where the gem goes on it; that place is handed back with the
        // texture.
        UWPicture lOStand = UWHudArt.BuildGemStand(pOTextures, out int liX, out int liY);
        pOGemAt = new Vector2Int(liX, liY);
        return fUpload(lOStand, peFilter, "Modern gem stand");
    }

    public static Texture2D BuildRuneHollow(UWTextures pOTextures, bool pbOutline, FilterMode peFilter)
    {
        return fUpload(UWHudArt.BuildRuneHollow(pOTextures, pbOutline), peFilter, "Modern rune hollow");
    }

    public static Texture2D BuildStoneShelf(UWTextures pOTextures, int piWidth, FilterMode peFilter)
    {
        // Widths under the library's minimum are raised to it, the same floor StoneShelfWidth
        // uses.
        return fUpload(UWHudArt.BuildStoneShelf(pOTextures, Mathf.Max(UWHudArt.StoneShelfMinWidth, piWidth)), peFilter, "Modern stone shelf");
    }

    /// <summary>The plate behind a part, in the shape its back names.</summary>
    public static Texture2D BuildBackdrop(UWTextures pOTextures, int piWidth, int piHeight, UWModernBacks.Back pOBack, FilterMode peFilter, int piSeed)
    {
        piWidth = Mathf.Max(1, piWidth);
        piHeight = Mathf.Max(1, piHeight);
        // Stone and Scroll use the fixed ramps, Leather uses the leather builder, and None or any
        // other shape gets a fresh picture of the asked size.
        switch (pOBack.Shape)
        {
            case UWBackdropArt.ShapeEnum.Leather:
                return fUpload(UWHudArt.BuildLeather(pOTextures, piWidth, piHeight, piSeed), peFilter, "Modern back leather");
            case UWBackdropArt.ShapeEnum.Stone:
                return fUpload(fRamp(piWidth, piHeight, StoneShades, piSeed, pOBack.Colour), peFilter, "Modern back stone");
            case UWBackdropArt.ShapeEnum.Scroll:
                return fUpload(fRamp(piWidth, piHeight, PaperShades, piSeed, pOBack.Colour), peFilter, "Modern back scroll");
            default:
                return fUpload(new UWPicture(piWidth, piHeight), peFilter, "Modern back none");
        }
    }

    /// <summary>A back shaded from a ramp of colours, darkest at its rim, in the back's shape; a
    /// leather back is leather whatever the ramp.</summary>
    public static Texture2D BuildRampBack(UWTextures pOTextures, int piWidth, int piHeight, System.Collections.Generic.IList<UWColor32> pOShades, UWModernBacks.Back pOBack, FilterMode peFilter, int piVariant)
    {
        piWidth = Mathf.Max(1, piWidth);
        piHeight = Mathf.Max(1, piHeight);
        // Unlike BuildBackdrop, the caller's ramp is used for every shape not listed, falling back
        // to the stone shades when it is null or empty.
        switch (pOBack.Shape)
        {
            case UWBackdropArt.ShapeEnum.None:
                return fUpload(new UWPicture(piWidth, piHeight), peFilter, "Modern ramp none");
            case UWBackdropArt.ShapeEnum.Leather:
                return fUpload(UWHudArt.BuildLeather(pOTextures, piWidth, piHeight, piVariant), peFilter, "Modern ramp leather");
            case UWBackdropArt.ShapeEnum.Scroll:
                return fUpload(fRamp(piWidth, piHeight, PaperShades, piVariant, pOBack.Colour), peFilter, "Modern ramp scroll");
            default:
                return fUpload(fRamp(piWidth, piHeight, pOShades != null && pOShades.Count > 0 ? pOShades : StoneShades, piVariant, pOBack.Colour), peFilter, "Modern ramp stone");
        }
    }

    /// <summary>
    /// Darkest first: fRamp's index 0 is the darkest shade, which the rim darkening steps toward.
    /// </summary>
    private static readonly UWColor32[] StoneShades =
    {
        new UWColor32(52, 48, 44, 255), new UWColor32(64, 60, 54, 255), new UWColor32(76, 72, 64, 255),
        new UWColor32(88, 84, 76, 255), new UWColor32(100, 96, 86, 255),
    };

    /// <summary>
    /// The middle shade is the scroll paper's own colour, with two darker and two lighter around
    /// it.
    /// </summary>
    private static readonly UWColor32[] PaperShades =
    {
        new UWColor32(112, 80, 64, 255), new UWColor32(124, 92, 74, 255), UWScrollPaperBuilder.Paper,
        new UWColor32(152, 116, 94, 255), new UWColor32(164, 128, 104, 255),
    };

    /// <summary>Cloudy shades of the ramp, two rim rows a step darker; a set colour tints it.</summary>
    private static UWPicture fRamp(int piWidth, int piHeight, System.Collections.Generic.IList<UWColor32> pOShades, int piSeed, Color32? pOTint)
    {
        UWPicture lOPicture = new UWPicture(piWidth, piHeight);
        int liLast = pOShades.Count - 1;
        for (int liY = 0; liY < piHeight; liY++)
        {
            for (int liX = 0; liX < piWidth; liX++)
            {
                float lfCloud = UWNoise.Clouds(liX, liY, 40 + piSeed);
                // The cloud value picks a shade index; with 5 shades a cloud of 0.6 gives
                // round(2.4) = 2, and the clamp catches values outside 0 to 1.
                int liShade = Mathf.Clamp(Mathf.RoundToInt(lfCloud * liLast), 0, liLast);
                // Distance to the nearest edge: the outermost row drops two shades and the next
                // one drops one, never below shade 0.
                int liRim = Mathf.Min(Mathf.Min(liX, piWidth - 1 - liX), Mathf.Min(liY, piHeight - 1 - liY));
                if (liRim < 2)
                {
                    liShade = Mathf.Max(0, liShade - (2 - liRim));
                }
                UWColor32 lOShade = pOShades[liShade];
                if (pOTint.HasValue)
                {
                    Color32 lOTint = pOTint.Value;
                    // Each channel is scaled by the tint over 255, so a white tint leaves the
                    // shade as it is; alpha is always set to 255.
                    lOShade = new UWColor32((byte)(lOShade.R * lOTint.r / 255), (byte)(lOShade.G * lOTint.g / 255),
                        (byte)(lOShade.B * lOTint.b / 255), 255);
                }
                // Pixels are stored row by row, row 0 first.
                lOPicture.Pixels[liY * piWidth + liX] = lOShade;
            }
        }
        return lOPicture;
    }

    private static Texture2D fUpload(UWPicture pOPicture, FilterMode peFilter, string psName)
    {
        return pOPicture != null ? UWTextureFactory.FromPicture(pOPicture, peFilter, psName) : null;
    }
}
