/// <summary>
/// The colour of a blackrock gem's faces: the eight world colours around the gem, turned by the
/// save's rotation, lit up to the count of worlds the gem has opened; a lit face pulses between
/// its colour and the shade below it every half second of game time.
/// </summary>
public static class UWBlackrockGemLook
{
    /// <summary>The palette indices of the eight world colours.</summary>
    public static readonly int[] WorldColours = { 16, 48, 80, 112, 144, 176, 208, 240 };

    /// <summary>What an unlit face shows.</summary>
    public const int Dark = 1;

    public static int Colour(int piRegister, int piRotation, int piCount, long plTime)
    {
        int liFace = ((piRegister + piRotation) % 8 + 8) % 8;
        if (piRegister < 0 || piRegister >= piCount) return Dark;
        // 256 ticks a second: the pulse flips every 128.
        bool lbDim = ((plTime >> 7) & 1) != 0;
        return WorldColours[liFace] + (lbDim ? 1 : 0);
    }
}
