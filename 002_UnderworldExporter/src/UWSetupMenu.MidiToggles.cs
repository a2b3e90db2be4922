using UnityEngine;

public partial class UWSetupMenu
{
    /// <summary>How often the save folder and the installation in use are asked again.</summary>
    private const float InstallationRefreshSeconds = 1.0f;

    /// <summary>The folder save games go to now and which installation it is, on a timer. <b>Null on the first run window</b>.</summary>
    private string msSavesInUse;
    /// <summary>
    /// Which installation the save folder belongs to; refreshed with msSavesInUse.
    /// </summary>
    private string msInstallationInUse;

    /// <summary>The chosen mod's id, or <see cref="BrokenKey"/> plus the location for a broken one.</summary>
    private string msModsChosen;
    private Vector2 mOModsListScroll;
    private Vector2 mOModsTextScroll;
    /// <summary>
    /// The mod whose README is held in msModsReadme, so it is read once per choice rather than
    /// every frame.
    /// </summary>
    private string msModsReadmeOf;
    private string msModsReadme;
    private bool mbModsReadmeRich;
    /// <summary>
    /// A write error, shown instead of the next-start line until the panel is closed.
    /// </summary>
    private string msModsAnswer;

    /// <summary>The height of a line in the mods list.</summary>
    private const float ModsRow = 32f;

    /// <summary>Marks a broken mod's key.</summary>
    private const string BrokenKey = "!";
}
