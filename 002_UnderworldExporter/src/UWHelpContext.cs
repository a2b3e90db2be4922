/// <summary>
/// What a tab needs from the window it is drawn into: the window itself for
/// the shortcuts that open other views, and the page geometry the flow
/// composes to — ClipPixels in sheet pixels, Scale the factor the sheet is
/// drawn at on screen, which a tab needs wherever it places something in
/// absolute pixels.
/// </summary>
public sealed class UWHelpContext
{
    public UWHelpWindow Window { get; }
    public float ClipPixels { get; internal set; }
    /// <summary>
    /// Defaults to 1 so that a tab flowed before the window sets the scale places absolute pixels
    /// unscaled.
    /// </summary>
    public float Scale { get; internal set; } = 1f;

    public UWHelpContext(UWHelpWindow pOWindow)
    {
        Window = pOWindow;
    }
}
