namespace UWDataImport.UWData;

/// <summary>
/// How firmly the feet hold on ice: as the original (Off), at least half grip, or as on ground.
/// The order follows the setting's choices, so the stored number is the value.
/// </summary>
public enum UWIceGripEnum
{
    Off,
    Half,
    Full
}
