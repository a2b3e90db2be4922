namespace UWDataImport.UWData
{
    /// <summary>Where the player's attack kind (stab, slash, hack) is read from.</summary>
    public enum UWAttackKindSource
    {
        // The pointer's height and column in the classic view.
        Cursor,
        // The free mouse pointer over the view.
        Mouse,
        // Keys and pad, which aim by the camera's pitch.
        KeyboardPack,
        // The pointer's height over the screen, moved by a stick.
        StickDirection,
        CameraPitch,
    }
}
