using System;
using UWDataImport.UWData;

//NON-PLATFORM
namespace UWDataImport.Presentation;

/// <summary>
/// The carved stone look's synthesised textures: the gradient with its torch,
/// tiling clouds, the lighting stencil and the grain. Pure: no window, no GPU,
/// no time source. All arithmetic is integer fixed point with 16 fraction
/// bits, so every machine draws the same pixels.
/// </summary>
public static class UWThemeGround
{
  public const int GradientSize = 256;
  public const int CloudTileSize  = 512;
  public const int CloudTileUnits = 512;
  public const int LightSize      = 128;
  public const int GrainSize      = 128;

  /// <summary>
  /// 1.0 in 16.16 fixed point; 0.5 is 32768.
  /// </summary>
  private const long ONE = 65536;

  // ----- The gradient -----

  /// <summary>
  /// The stone's gradient with its torch folded in, opaque.
  /// </summary>
  public static UWPicture Gradient(UWStoneLook pOLook, int piSize)
  {
    UWPicture loPicture = new UWPicture(piSize, piSize);

    for (int liY = 0; liY < piSize; liY++)
    {
      //The centre of the pixel, not its corner.
      long llV = Centre(liY, piSize);
      for (int liX = 0; liX < piSize; liX++)
      {
        long llU = Centre(liX, piSize);
        long llR;
        long llG;
        long llB;
        // Stone colour first, then the torch laid over it at its own alpha.
        Stone(pOLook, Gradient(pOLook, llU, llV), out llR, out llG, out llB);
        Torch(pOLook, llU, llV, out long llTR, out long llTG, out long llTB, out long llAlpha);
        llR = Over(llR, llTR, llAlpha);
        llG = Over(llG, llTG, llAlpha);
        llB = Over(llB, llTB, llAlpha);

        loPicture.Set(liX, liY, new UWColor32(Byte(llR), Byte(llG), Byte(llB), 255));
      }
    }

    return loPicture;
  }

  // ----- Clouds -----

  /// <summary>
  /// Tiling value-noise clouds between the stone's dark, middle and light
  /// tones, shaded like the stone. Opaque.
  /// </summary>
  public static UWPicture Clouds(UWStoneLook pOLook, int piSize)
  {
    UWPicture loPicture = new UWPicture(piSize, piSize);

    //Normalised, so the noise keeps its range as octaves are added.
    long llAmplitudes = 0;
    // With 5 octaves the sum is 65536 + 32768 + 16384 + 8192 + 4096 = 126976.
    for (int liOctave = 0; liOctave < pOLook.CloudOctaves; liOctave++)
    {
      llAmplitudes += ONE >> liOctave;
    }

    for (int liY = 0; liY < piSize; liY++)
    {
      for (int liX = 0; liX < piSize; liX++)
      {
        long llNoise = 0;
        for (int liOctave = 0; liOctave < pOLook.CloudOctaves; liOctave++)
        {
          // Each octave doubles the cells and halves the weight: 4, 8, 16, 32 and 64 cells for the
          // Stone theme.
          int liCells = pOLook.CloudCells << liOctave;
          llNoise += ValueNoise(pOLook.CloudSeed, liOctave, liCells, liX, liY, piSize)
                     * (ONE >> liOctave) >> 16;
        }

        // Brings the weighted sum back to 0..ONE.
        long llTerm = (llNoise << 16) / llAmplitudes;

        //The contrast widens the excursion about the midpoint.
        llTerm = Clamp((llTerm - 32768) * pOLook.CloudContrast / 1000 + 32768, 0, ONE);

        long llR;
        long llG;
        long llB;
        // Two ramps meeting at the midpoint, dark to middle below it and middle to light above;
        // doubling maps each half to 0..ONE.
        if (llTerm < 32768)
        {
          long llT = llTerm *  2;
          llR = Lerp(Channel(pOLook.Dark, 16), Channel(pOLook.Middle, 16), llT);
          llG = Lerp(Channel(pOLook.Dark,  8), Channel(pOLook.Middle,  8), llT);
          llB = Lerp(Channel(pOLook.Dark,  0), Channel(pOLook.Middle,  0), llT);
        }
        else
        {
          long llT = (llTerm - 32768) *  2;
          llR = Lerp(Channel(pOLook.Middle, 16), Channel(pOLook.Light, 16), llT);
          llG = Lerp(Channel(pOLook.Middle,  8), Channel(pOLook.Light,  8), llT);
          llB = Lerp(Channel(pOLook.Middle,  0), Channel(pOLook.Light,  0), llT);
        }

        loPicture.Set(liX, liY, new UWColor32(Byte(Shade(pOLook, llR)),
                                              Byte(Shade(pOLook, llG)),
                                              Byte(Shade(pOLook, llB)), 255));
      }
    }

    return loPicture;
  }

  // ----- The lighting -----

  /// <summary>
  /// The lighting as a stencil: the shadow beyond the stone's middle stop,
  /// up to <c>CloudShadow</c>, and the torch's glow, combined in alpha. The
  /// colour is the torch's, divided by the combined alpha. Where there is
  /// nothing, the pixel is transparent black.
  /// </summary>
  public static UWPicture Light(UWStoneLook pOLook, int piSize)
  {
    UWPicture loPicture = new UWPicture(piSize, piSize);
    // For MiddleAt 550 this is 36044, about 0.55.
    long llCloudedTo = pOLook.MiddleAt * ONE / 1000;

    for (int liY = 0; liY < piSize; liY++)
    {
      long llV = Centre(liY, piSize);
      for (int liX = 0; liX < piSize; liX++)
      {
        long llU = Centre(liX, piSize);
        long llAt = Gradient(pOLook, llU, llV);
        //Beyond the middle stop, toward the dark end, the surface is shadowed.
        long llCloud = llAt <= llCloudedTo
                     ? 0
                     : (llAt - llCloudedTo << 16) / (ONE - llCloudedTo) * pOLook.CloudShadow / 1000;

        Torch(pOLook, llU, llV, out long llTR, out long llTG, out long llTB, out long llTorch);
        // Combined like two screens: 1 - (1 - cloud)(1 - torch). Cloud 0.3 and torch 0.1 give 1 -
        // 0.7 * 0.9 = 0.37.
        long llAlpha = ONE - ((ONE - llCloud) * (ONE - llTorch) >> 16);
        // Where neither shadow nor torch reaches, the division below would be by zero; the pixel
        // stays transparent black.
        if (llAlpha <= 0)
        {
          loPicture.Set(liX, liY, new UWColor32(0, 0, 0, 0));
          continue;
        }

        //straight / alpha
        byte lbR = Byte(llTR * llTorch / llAlpha);
        byte lbG = Byte(llTG * llTorch / llAlpha);
        byte lbB = Byte(llTB * llTorch / llAlpha);

        // llAlpha is a fraction of ONE, so times 255 it is a byte in 16.16 that Byte rounds. The
        // colour was divided by it so colour times alpha gives back the torch's own share.
        loPicture.Set(liX, liY, new UWColor32(lbR, lbG, lbB, Byte(llAlpha * 255)));
      }
    }

    return loPicture;
  }

  // ----- The stone's own grain -----

  /// <summary>
  /// Grain symmetric about zero: white or black at an alpha of up to
  /// <c>GrainAlpha</c>, hashed from the pixel, so it muddies no value.
  /// </summary>
  public static UWPicture Grain(UWStoneLook pOLook, int piSize)
  {
    UWPicture loPicture = new UWPicture(piSize, piSize);

    for (int liY = 0; liY < piSize; liY++)
    {
      for (int liX = 0; liX < piSize; liX++)
      {
        // Layer 1000 keeps the grain's hash apart from the cloud octaves' layers.
        uint luHash = Hash(liX, liY, 1000, pOLook.GrainSeed);
        // Two hash bytes summed less 255: -255..255, peaked at 0, so lighter and darker grain
        // balance.
        int liSigned = ((int)luHash & 0xff) + (int)(luHash >> 8 & 0xff) - 255;
        // Rounded; GrainAlpha 10 gives alpha 0..10.
        int liAlpha = (Math.Abs(liSigned) * pOLook.GrainAlpha + 127) / 255;
        byte lbLift = liSigned > 0 ? (byte)255 : (byte)0;

        loPicture.Set(liX, liY, new UWColor32(lbLift, lbLift, lbLift, (byte)liAlpha));
      }
    }

    return loPicture;
  }

  // ----- The functions -----

  private static long Gradient(UWStoneLook pOLook, long plU, long plV)
  {
    long llCentreU = pOLook.CentreX * ONE / 1000;
    long llCentreV = pOLook.CentreY * ONE / 1000;
    // Distance from the centre in thousandths of Radius, clamped: with Radius 900 a distance of
    // 0.9 already reaches ONE.
    return Clamp(Distance(plU - llCentreU, plV - llCentreV) *
                   1000 / pOLook.Radius,
                 0, ONE);
  }

  private static void Stone(UWStoneLook pOLook, long plAt,
                            out long plR, out long plG, out long plB)
  {
    long llBreak = pOLook.MiddleAt * ONE / 1000;
    int liLower;
    int liUpper;
    long llWithin;
    // Light to middle up to MiddleAt, middle to dark beyond. MiddleAt strictly between 0 and 1000
    // keeps both divisors non-zero.
    if (plAt <= llBreak)
    {
      liLower = pOLook.Light;
      liUpper = pOLook.Middle;
      llWithin = (plAt << 16) / llBreak;
    }
    else
    {
      liLower = pOLook.Middle;
      liUpper = pOLook.Dark;
      llWithin = (plAt - llBreak << 16) / (ONE - llBreak);
    }

    plR = Shade(pOLook, Lerp(Channel(liLower, 16), Channel(liUpper, 16), llWithin));
    plG = Shade(pOLook, Lerp(Channel(liLower,  8), Channel(liUpper,  8), llWithin));
    plB = Shade(pOLook, Lerp(Channel(liLower,  0), Channel(liUpper,  0), llWithin));
  }

  private static void Torch(UWStoneLook pOLook, long plU, long plV,
                            out long plR, out long plG, out long plB, out long plAlpha)
  {
    long llRadius = pOLook.TorchRadius;
    long llTorchU = pOLook.TorchX * ONE / 1000;
    long llTorchV = pOLook.TorchY * ONE / 1000;
    long llAt = Clamp(Distance(plU - llTorchU, plV - llTorchV) * 1000 / llRadius, 0, ONE);

    long llBreak = pOLook.TorchOuterAt * ONE / 1000;
    long llInner = pOLook.TorchInnerAlpha * ONE / 1000;
    long llOuter = pOLook.TorchOuterAlpha * ONE / 1000;
    long llWithin;
    long llGlow;
    // Inside the break colour and alpha move from inner to outer; beyond it the colour stays outer
    // and the glow fades to 0 at the radius.
    if (llAt <= llBreak)
    {
      llWithin = (llAt << 16) / llBreak;
      llGlow = Lerp(llInner, llOuter, llWithin);
    }
    else
    {
      llWithin = ONE;
      llGlow = Lerp(llOuter, 0, (llAt - llBreak << 16) / (ONE - llBreak));
    }

    plR = Lerp(Channel(pOLook.TorchInner, 16), Channel(pOLook.TorchOuter, 16), llWithin);
    plG = Lerp(Channel(pOLook.TorchInner,  8), Channel(pOLook.TorchOuter,  8), llWithin);
    plB = Lerp(Channel(pOLook.TorchInner,  0), Channel(pOLook.TorchOuter,  0), llWithin);
    // At the Stone theme's torch centre: 450 thousandths of glow at strength 160 is alpha 0.072.
    plAlpha = llGlow * pOLook.TorchStrength / 1000;
  }

  /// <summary>
  /// Tiling value noise: a random value on a lattice, bilinearly interpolated
  /// along a smoothstep, which kills the lattice's creases. Lattices are
  /// reduced modulo the cell count, so the noise tiles.
  /// </summary>
  private static long ValueNoise(int piSeed, int piOctave, int piCells,
                                 int piX, int piY, int piSize)
  {
    //Cell space: the centre of the pixel, scaled to the octave's cell count.
    long llCellsX = ((2 * (long)piX + 1) * piCells << 16) / (2 * (long)piSize);
    long llCellsY = ((2 * (long)piY + 1) * piCells << 16) / (2 * (long)piSize);
    // For size 512 and 4 cells, pixel 0 gives 256: cell 0, fraction 256 of 65536. The modulo keeps
    // the cell inside the lattice.
    int liCellX = (int)(llCellsX >> 16) % piCells;
    int liCellY = (int)(llCellsY >> 16) % piCells;
    // The last cell wraps to cell 0, which makes opposite edges meet.
    int liNextX = (liCellX + 1) % piCells;
    int liNextY = (liCellY + 1) % piCells;
    long llU = Ease(llCellsX & 0xffff);
    long llV = Ease(llCellsY & 0xffff);

    long llTop    = Lerp(Lattice(piSeed, piOctave, liCellX, liCellY),
                         Lattice(piSeed, piOctave, liNextX, liCellY), llU);
    long llBottom = Lerp(Lattice(piSeed, piOctave, liCellX, liNextY),
                         Lattice(piSeed, piOctave, liNextX, liNextY), llU);
    return Lerp(llTop, llBottom, llV);
  }

  private static long Lattice(int piSeed, int piOctave, int piX, int piY)
  {
    // The low 16 bits: a lattice value in 0..ONE - 1.
    return Hash(piX, piY, piOctave, piSeed) & 0xffff;
  }

  /// <summary>smoothstep over the 16-bit fraction: 3t^2 - 2t^3.</summary>
  private static long Ease(long plAt)
  {
    // At t = 32768: (16384 * 131072) >> 16 = 32768, so the midpoint maps to itself, as do 0 and
    // ONE.
    return (plAt * plAt >> 16) * (3 * ONE - 2 * plAt) >> 16;
  }

  //A finaliser rather than an RNG: the output is a function of the inputs and
  //nothing else, so the same field draws on every machine.
  private static uint Hash(int piX, int piY, int piLayer, int piSeed)
  {
    // Multiplication wraps; unchecked is needed to cast constants above int.MaxValue.
    uint luHash = (uint)(piSeed * unchecked((int)0x9e3779b1u) ^ piLayer * 0x7f4a7c15);
    luHash ^= (uint)(piX * unchecked((int)0x85ebca77u));
    luHash = luHash << 13 | luHash >> 19;
    luHash ^= (uint)(piY * unchecked((int)0xc2b2ae3du));
    luHash = luHash << 17 | luHash >> 15;
    luHash ^= luHash >> 16;
    luHash *= 0x85ebca6bu;
    luHash ^= luHash >> 13;
    luHash *= 0xc2b2ae35u;
    luHash ^= luHash >> 16;
    return luHash;
  }

  /// <summary>The centre of a pixel, 0..ONE over the size.</summary>
  private static long Centre(int piAt, int piSize)
  {
    // Size 256, pixel 0: 1 * 65536 / 512 = 128.
    return (2 * (long)piAt + 1) * ONE / (2 * piSize);
  }

  private static long Channel(int piRgb, int piShift)
  {
    // A byte channel in 16.16: 255 becomes 255 << 16.
    return (long)(piRgb >> piShift & 0xff) << 16;
  }

  private static long Shade(UWStoneLook pOLook, long plChannel)
  {
    return plChannel * pOLook.Shade / 1000;
  }

  private static long Lerp(long plFrom, long plTo, long plAt)
  {
    // plAt runs 0..ONE in 16.16.
    return plFrom + ((plTo - plFrom) * plAt >> 16);
  }

  private static long Over(long plUnder, long plOver, long plAlpha)
  {
    return (plUnder * (ONE - plAlpha) + plOver * plAlpha) >> 16;
  }

  /// <summary>Rounded to the nearest byte.</summary>
  private static byte Byte(long plChannel)
  {
    // Adding half before the shift rounds: 1.5 (98304) gives (98304 + 32768) >> 16 = 2.
    return (byte)Clamp(plChannel + ONE / 2 >> 16, 0, 255);
  }

  private static long Distance(long plX, long plY)
  {
    return SquareRoot(plX * plX + plY * plY);
  }

  private static long Clamp(long plValue, long plMin, long plMax)
  {
    return plValue < plMin ? plMin : plValue > plMax ? plMax : plValue;
  }

  /// <summary>
  /// Integer square root, rounded down: no floating point.
  /// </summary>
  private static long SquareRoot(long plValue)
  {
    // Zero and negative values give 0.
    if (plValue <= 0)
    {
      return 0;
    }

    long llRoot = 0;
    long llBit = 1L << 62;
    // Starts from the largest power of four not above the value.
    while (llBit > plValue)
    {
      llBit >>= 2;
    }

    while (llBit != 0)
    {
      if (plValue >= llRoot + llBit)
      {
        plValue -= llRoot + llBit;
        llRoot = (llRoot >> 1) + llBit;
      }
      else
      {
        llRoot >>= 1;
      }

      llBit >>= 2;
    }

    // Rounded down: 10 gives 3.
    return llRoot;
  }
}
