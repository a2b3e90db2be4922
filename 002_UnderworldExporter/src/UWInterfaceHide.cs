/// <summary>
/// The hide-interface key's state: the modern HUD hides while it is on. It lasts only while the HUD
/// may show; a menu, a screen or a typed answer that takes the HUD away also ends the hiding, so
/// the HUD comes back with the game.
/// </summary>
public static class UWInterfaceHide
{
    public static bool IsHidden { get; private set; }

    public static void Toggle()
    {
        IsHidden = !IsHidden;
    }

    /// <summary>Told each frame whether the HUD is taken away; taking it away ends the hiding.</summary>
    public static void Release(bool pbTakenAway)
    {
        if (pbTakenAway) IsHidden = false;
    }
}
