/// <summary>
/// Dispatches game actions: camp, track, cast the rune shelf, cast a stored
/// sequence, report status. Owns no UI beyond the sub-panel references it
/// calls.
/// </summary>
public sealed class UWGameActions
{
    private readonly UWGameUI mOUi;

    /// <summary>
    /// pOUi must not be null. Track, CastShelf, CastSequence and ReportStatus all dereference it.
    /// </summary>
    public UWGameActions(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    /// <summary>True while camping is possible: an item-drag handler exists
    /// and the second game's world isn't running.</summary>
    public static bool CanCamp => UWScene.ItemDrag != null && !UWGameRun.IsSecondGameWorld;

    public void Camp()
    {
        // With no item-drag handler in the scene, this does nothing.
        UWItemDrag loDrag = UWScene.ItemDrag;
        if (loDrag != null)
        {
            loDrag.CampByKey();
        }
    }

    public void Track()
    {
        mOUi.Runes.TrackByKey();
    }

    public void CastShelf()
    {
        mOUi.Runes.CastShelf();
    }

    public void CastSequence(int piSequence)
    {
        mOUi.Runes.CastSequence(piSequence);
    }

    public void ReportStatus()
    {
        mOUi.Compass.ReportStatus();
    }
}
