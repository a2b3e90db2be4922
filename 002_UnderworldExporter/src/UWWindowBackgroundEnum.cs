/// <summary>What the windows are drawn over, in the order the setting stores it.</summary>
public enum UWWindowBackgroundEnum
{
    Gradient = 0,
    Clouds = 1
}
