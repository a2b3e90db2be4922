using System;

namespace UWDataImport.UWData
{
  /// <summary>
  /// The session's random source: the original generator seeded per session, or a script source standing in for it.
  /// </summary>
  public sealed class UWSessionRandom : IUWRandom
  {
    private UWOriginalRandom mOGenerator;
    private IUWRandom mIScript;

    public int Seed { get; private set; }

    public UWSessionRandom (int piSeed)
    {
      Reseed (piSeed);
    }

    /// <summary>
    /// Environment.TickCount turns negative once the machine has run about 24.9 days, so seeds may
    /// be negative.
    /// </summary>
    public static int ClockSeed ()
    {
      return Environment.TickCount;
    }

    /// <summary>A fresh generator on the given seed; any script source is dropped.</summary>
    public void Reseed (int piSeed)
    {
      Seed = piSeed;
      mOGenerator = new UWOriginalRandom (piSeed);
      mIScript = null;
    }

    /// <summary>Routes every draw to the given source; null or this session itself returns to the own generator.</summary>
    public void Use (IUWRandom pIScript)
    {
      // Storing this session as its own script source would make Next call itself forever, so it
      // is kept as null instead.
      mIScript = ReferenceEquals (pIScript, this) ? null : pIScript;
    }

    public IUWRandom Active
    {
      get { return mIScript ?? this; }
    }

    public int Next (int piMaxExclusive)
    {
      // A script source gets the argument unchecked; the range check below applies only to the own
      // generator.
      if (mIScript != null) return mIScript.Next (piMaxExclusive);
      if (piMaxExclusive < 0) throw new ArgumentOutOfRangeException ("piMaxExclusive");

      int iDraw = mOGenerator.Next ();
      // Beyond 32768 two draws are joined, the first shifted up 15 bits, so larger ranges can be
      // reached.
      if (piMaxExclusive > 32768)
        return (int) ((((long) iDraw << 15) | mOGenerator.Next ()) % piMaxExclusive);
      // The draw is taken before the zero check, so Next(0) still advances the sequence.
      return piMaxExclusive == 0 ? 0 : iDraw % piMaxExclusive;
    }

    public int Next (int piMin, int piMaxExclusive)
    {
      if (mIScript != null) return mIScript.Next (piMin, piMaxExclusive);
      if (piMin > piMaxExclusive) throw new ArgumentOutOfRangeException ("piMin");
      // Equal bounds always answer piMin.
      return piMin + Next (piMaxExclusive - piMin);
    }

    public double NextDouble ()
    {
      if (mIScript != null) return mIScript.NextDouble ();
      return mOGenerator.Next () / 32768d;
    }
  }
}
