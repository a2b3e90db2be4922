namespace UWDataImport.UWData
{
    /// <summary>What a projectile's direction is aimed from.</summary>
    public enum UWAimSource
    {
        // The pointer over the classic view.
        PointerInView,
        // The ray through the screen's centre.
        AimRay,
        // The pointer anywhere on the interface.
        InterfacePointer,
        // The pointer on the whole screen.
        Screen,
    }
}
