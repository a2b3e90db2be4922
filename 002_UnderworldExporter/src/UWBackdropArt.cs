/// <summary>The art a modern interface part has behind it.</summary>
public static class UWBackdropArt
{
    /// <summary>None leaves the part with nothing behind it.</summary>
    public enum ShapeEnum
    {
        None,
        Leather,
        Stone,
        Scroll
    }
}
