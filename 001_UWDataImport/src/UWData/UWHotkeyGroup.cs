namespace UWDataImport.UWData;

///<summary>One group of hotkeys, as the game's group table holds it.</summary>
public sealed class UWHotkeyGroup
{
	/// <summary>
	/// Mods, Requires and Refuses use the same types as on UWHotkeyRow, whose Group names a group
	/// by its number.
	/// </summary>
	public UWHotkeySite Site;
	public string Name;
	public UWHotkeyScheme Scheme;
	public UWHotkeyModRule Mods;

	///<summary>What has to be true for the group to be found.</summary>
	public UWHotkeyGate Requires;

	///<summary>What must not be true.</summary>
	public UWHotkeyGate Refuses;

	///<summary>Whether the lookup stops after the first group that accepts the key.</summary>
	public bool FirstMatch;

	///<summary>Whether a name that the console does not know ends the key's processing.</summary>
	public bool StopsWhenEntered;
}
