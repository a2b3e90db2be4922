namespace UWDataImport.UWData
{
    /// <summary>A source of the game's random draws: the session's own generator or one a script puts in its place.</summary>
    public interface IUWRandom
    {
        int Next(int piMaxExclusive);
        int Next(int piMin, int piMaxExclusive);
        double NextDouble();
    }
}
