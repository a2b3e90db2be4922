namespace UWDataImport.UWData
{
  /// <summary>What UWHotkeys.Route asks of the engine: the scheme, the held modifiers, whether a row's key fired, the gates, and the running of a handler.</summary>
  public interface IUWHotkeyHost
  {
    bool IsModern { get; }

    UWHotkeyMods Mods { get; }

    bool Fired(UWHotkeyRow pORow);

    /// <summary>Whether the action's key last came from the keyboard.</summary>
    bool FromKeyboard(UWAct peAct);

    bool Gate(UWHotkeyGate peGate, UWHotkeyRow pORow);

    /// <summary>Runs the handler; true when it did something.</summary>
    bool Run(UWHotkeyHandler peHandler);
  }
}
