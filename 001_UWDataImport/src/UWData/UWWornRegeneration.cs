namespace UWDataImport.UWData
{

//
// Reading off what a worn item regenerates at a fixed interval, which no descriptor data says
//
public static class UWWornRegeneration
{
	//
	// The item classes that regenerate
	//
	public const int MajorClass = 11;
	public const int HealthMinorClass = 14;
	public const int ManaMinorClass = 15;

	//
	// The bits an item's regeneration is kept in, not numbers
	//
	public const int HealthBit = 1;
	/// <summary>
	/// These are flags that can be combined, so health and mana together make 3. GetBits only ever
	/// returns one of them.
	/// </summary>
	public const int ManaBit = 2;

	//
	// How much is regenerated, and how often
	//
	public const int Amount = 1;
	public const int PitTicksPerSecond = 256;
	public const int IntervalSeconds = 21;
	/// <summary>
	/// 21 seconds times 256 gives 5376 pit ticks.
	/// </summary>
	public const int IntervalPitTicks = IntervalSeconds * PitTicksPerSecond;

	//
	// Which bit an item ticks into: item classes (major class) and item classes (minor class)
	//
	public static int GetBits (int piMajorClass, int piMinorClass)
	{
		// The minor class only counts within major class 11. Anything else returns 0.
		if (piMajorClass != MajorClass)
			return 0;

		if (piMinorClass == HealthMinorClass)
			return HealthBit;

		if (piMinorClass == ManaMinorClass)
			return ManaBit;

		return 0;
	}
}

}
