using System;
using UWDataImport.UWData;

/// <summary>
/// What the player sees while hallucinating: one of three visions, changed at random while the
/// hallucination lasts and the sooner the stronger it is. Effect 0 scrambles the wall and floor
/// textures by the scramble masks, 1 shows the world in another palette, 2 runs the colours
/// through the light table effect. Without a hallucination it is effect 0 with empty masks.
/// </summary>
public sealed class UWHallucinationState
{
    public const int ScrambleMaskCount = 5;
    public const int PaletteCount = 8;
    public const int EffectCount = 3;

    // Rows of the light table effect, and the colours of one shade ramp.
    public const int LightEffectLayers = 16;
    public const int RampLength = 16;

    // A vision lasts this long at the weakest hallucination, and this much less a level above.
    public const int VisionMilliseconds = 4000;
    public const int FasterPerLevelMilliseconds = 1000;

    private int miLevel;
    private long mlNextChange;

    public int Effect { get; private set; }

    // The palette of effect 1 (1 to 7).
    public int Palette { get; private set; }

    public int[] ScrambleMasks { get; } = new int[ScrambleMaskCount];

    /// <summary>
    /// Follows the hallucination level (0 to 3); true when the vision changed and must be redrawn.
    /// A new hallucination of the second game begins with the scramble.
    /// </summary>
    public bool Update(int piHallucination, bool pbFirstIsScramble)
    {
        int liLevel = Math.Max(0, piHallucination);
        long llNow = Environment.TickCount64;
        if (liLevel == 0)
        {
            bool lbWas = miLevel != 0;
            miLevel = 0;
            if (lbWas)
            {
                Effect = 0;
                Palette = 0;
                Array.Clear(ScrambleMasks, 0, ScrambleMasks.Length);
            }
            return lbWas;
        }
        bool lbStarted = miLevel == 0;
        miLevel = liLevel;
        if (!lbStarted && llNow < mlNextChange)
        {
            return false;
        }
        mlNextChange = llNow + Math.Max(FasterPerLevelMilliseconds,
            VisionMilliseconds - (liLevel - 1) * FasterPerLevelMilliseconds);
        Effect = lbStarted && pbFirstIsScramble ? 0 : UWRandom.Next(EffectCount);
        Palette = 1 + UWRandom.Next(PaletteCount - 1);
        for (int liMask = 0; liMask < ScrambleMasks.Length; liMask++)
        {
            ScrambleMasks[liMask] = 1 + UWRandom.Next(RampLength - 1);
        }
        return true;
    }

    /// <summary>
    /// The light table of effect 2: layer n moves every colour n places along its ramp of
    /// sixteen, wrapping within the ramp.
    /// </summary>
    public static byte[] BuildLightTableEffect()
    {
        byte[] lyTable = new byte[LightEffectLayers * 256];
        for (int liLayer = 0; liLayer < LightEffectLayers; liLayer++)
        {
            for (int liColour = 0; liColour < 256; liColour++)
            {
                lyTable[liLayer * 256 + liColour] = (byte)((liColour & ~(RampLength - 1))
                    | ((liColour + liLayer) & (RampLength - 1)));
            }
        }
        return lyTable;
    }
}
