namespace UWDataImport.UWData
{
    /// <summary>What a projectile's direction is aimed from.</summary>
    public enum UWAimSource
    {
        // The pointer over the classic view; callers also name it InterfacePointer and Screen.
        PointerInView,
        // The ray through the screen's centre.
        AimRay,
        InterfacePointer = PointerInView,
        Screen = PointerInView,
    }
}
