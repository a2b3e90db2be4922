namespace UWDataImport.UWData;

///<summary>The help window's tabs, by id, plus the one place that an id is read back from a
///save.</summary>
///<remarks><para>The id is written into the save as an integer, so the order of these values
///is part of the save format: adding a tab belongs at the end, and a tab must not be given an
///old tab's place.</para>
///</remarks>
public static class UWHelpTabIds
{
	///<summary>How many tabs there are - one per id.</summary>
	public const int Count = 7;

	///<summary>The tab a new window opens on, and the fallback when a save says nothing.</summary>
	public const UWHelpTabId Default = UWHelpTabId.Spells;

	///<summary>The tab a saved number names.</summary>
	///<remarks>Anything that is not one of the ids gets the default rather than an
	///exception.</remarks>
	public static UWHelpTabId FromSaved(int piSaved)
		=> piSaved < 0 || piSaved >= Count ? Default : (UWHelpTabId)piSaved;
}
