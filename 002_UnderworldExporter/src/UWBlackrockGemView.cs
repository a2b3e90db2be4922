using UWDataImport.UWData;

/*  UWBlackrockGemView.cs
 *  PURPOSE: Builds the looked-at colour of a blackrock gem from the save: the save's number-386 entry, its number-6 entry, and game time select the colour integer.
 */

/// <summary>The looked-at colour of a blackrock gem, derived from the save: number 386, number 6, and time.</summary>
public static class UWBlackrockGemView
{
	/// <summary>The current looked-at colour integer for the given register, from numbers 386 and 6 of the save and the live game time.</summary>
	public static int ColourNow(int piRegister)
	{
		// Without a session or save file, both numbers fall back to 0 instead of failing, so a
		// colour is still computed; only the time stays live.
		UWPlayerFile loFile = UWGameSession.Current?.PlayerFileUw2;
		int               liRotation = loFile != null ? UWPlayerRecordUw2.GetNumbered(loFile, 386) : 0;
		int               liCount    = loFile != null ? UWPlayerRecordUw2.GetNumbered(loFile, 6) : 0;
		return UWBlackrockGemLook.Colour(piRegister, liRotation, liCount, UWModelColourView.GameTime);
	}
}
