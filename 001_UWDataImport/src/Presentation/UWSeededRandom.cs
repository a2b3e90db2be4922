namespace UWDataImport.Presentation;

/// <summary>Deterministic, so the same seed always gives the same render.</summary>
public sealed class UWSeededRandom
{
    private uint muState;

    public UWSeededRandom(uint puSeed)
    {
        muState = puSeed;
    }

    public uint Next()
    {
        // Xorshift with shifts 13, 17, 5. A seed of 0 stays 0, so every Next returns 0.
        muState ^= muState << 13;
        muState ^= muState >> 17;
        muState ^= muState << 5;
        return muState;
    }

    /// <summary>
    /// piCount must be positive; 0 throws a divide-by-zero.
    /// </summary>
    public int Below(int piCount) => (int)(Next() % (uint)piCount);
}
