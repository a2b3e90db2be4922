namespace UWDataImport.UWData
{
    /// <summary>What the steering rules of a moving object (dart, satellite) ask of the world that moves it.</summary>
    public interface IUWMobileObjectHost
    {
        // Shows an effect object at the mover's spot for a number of frames.
        void ShowEffectAtObject(int piEffectId, UWMobileRecord pORecord, int piFrames);

        // Where the mobile with this index stands, in eighths of a tile and height; false when it is gone.
        bool TryGetSourceSpot(int piIndex, out int piX8, out int piY8, out int piZ);
    }
}
