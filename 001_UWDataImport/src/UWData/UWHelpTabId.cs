namespace UWDataImport.UWData;

///<summary>The help window's tabs in the order the window holds them. The number is saved, so a
///new tab goes at the end (see UWHelpTabIds).</summary>
public enum UWHelpTabId
{
	Stats = 0,
	Map = 1,
	Notes = 2,
	Spells = 3,
	Mantras = 4,
	Manual = 5,
	Controls = 6,
	// The controls tab's older spelling.
	CONTROLS = Controls
}
