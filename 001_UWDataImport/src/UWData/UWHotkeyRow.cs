namespace UWDataImport.UWData;

///<summary>One key binding, as UW.HK1 and HOTKEYS.INI name it.</summary>
public sealed class UWHotkeyRow
{
	///<summary>The group this row belongs to, by its number.</summary>
	public int Group;

	///<summary>The key as UW.HK1 names it - "O", "KeyPad-5", "Space", "Lt.-shift-L", "F1-help".</summary>
	public string Keys;

	///<summary>The command the row names.</summary>
	public UWAct Act;

	///<summary>How the key triggers the command.</summary>
	public UWHotkeyTrigger Trigger;

	///<summary>Which shift state is required.</summary>
	public UWHotkeyModRule Mods;

	///<summary>What has to be true for the row to be found.</summary>
	public UWHotkeyGate Requires;

	///<summary>What must not be true.</summary>
	public UWHotkeyGate Refuses;

	///<summary>What handles the row.</summary>
	public UWHotkeyHandler Handler;

	///<summary>Which declaration the row is read back for.</summary>
	public UWBackOwner BackOwner;
}
