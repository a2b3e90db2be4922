using UWDataImport.UWData;

/// <summary>
/// The lock icons beside a locked target's name: the key's own picture cut to its drawn
/// pixels, or, for a lock no key opens, a key drawn crossed out in the palette colours nearest
/// the wanted ink, stroke and dark.
/// </summary>
public static class UWKeyIconBuilder
{
    public static readonly UWColor32 InkWanted = new UWColor32(216, 176, 72, 255);
    public static readonly UWColor32 StrokeWanted = new UWColor32(200, 32, 24, 255);
    public static readonly UWColor32 DarkWanted = new UWColor32(24, 16, 8, 255);

    // The crossed key: 'I' ink, 'S' stroke, 'D' dark outline.
    private static readonly string[] msNoKey =
    {
        "S...DDD..S",
        ".S.DIIID.S",
        "..SI.D.IS.",
        "..DIS.SID.",
        "...DISID..",
        "....SIS...",
        "....SID...",
        "...S.ID...",
        "..S..IID..",
        ".S...ID...",
        "S....IID..",
    };

    /// <summary>The palette colour nearest a wanted one; index 0, which draws nothing, is never taken.</summary>
    public static UWColor32 Nearest(UWPalette pOPalette, UWColor32 pOWanted)
    {
        UWColor32[] laColours = pOPalette.ToArray();
        UWColor32 lOFound = laColours[UWTransparencyTables.Nearest(laColours, pOWanted.R, pOWanted.G, pOWanted.B, 1)];
        lOFound.A = 255;
        return lOFound;
    }

    public static UWPicture BuildNoKey(UWColor32 pOInk, UWColor32 pOStroke, UWColor32 pODark)
    {
        UWPicture lOPicture = new UWPicture(msNoKey[0].Length, msNoKey.Length);
        for (int liY = 0; liY < msNoKey.Length; liY++)
        {
            for (int liX = 0; liX < msNoKey[liY].Length; liX++)
            {
                char lcKind = msNoKey[liY][liX];
                if (lcKind != '.') lOPicture.Set(liX, liY, lcKind == 'I' ? pOInk : lcKind == 'S' ? pOStroke : pODark);
            }
        }
        return lOPicture;
    }

    /// <summary>The picture cut to its drawn pixels; a picture drawing nothing comes back as it is.</summary>
    public static UWPicture Crop(UWPicture pOPicture)
    {
        int liLeft = int.MaxValue, liTop = int.MaxValue, liRight = -1, liBottom = -1;
        for (int liY = 0; liY < pOPicture.Height; liY++)
        {
            for (int liX = 0; liX < pOPicture.Width; liX++)
            {
                if (pOPicture.Get(liX, liY).A == 0) continue;
                liLeft = System.Math.Min(liLeft, liX);
                liTop = System.Math.Min(liTop, liY);
                liRight = System.Math.Max(liRight, liX);
                liBottom = System.Math.Max(liBottom, liY);
            }
        }
        return liRight < 0 ? pOPicture : pOPicture.Crop(new UWRectInt(liLeft, liTop, liRight - liLeft + 1, liBottom - liTop + 1));
    }
}
