using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The Classic Plus preset: the modern parts set out as the classic screen sets them. While it is
/// in use the stone shelf runs up to the message column, as the classic ledge does.
/// </summary>
public static class UWModernClassicPlus
{
    private const int DefaultShelfWidth = 81;
    private const float ShelfGap = 4f;

    public static bool IsActive
    {
        get { return UWModernUi.IsActive && UWModernLayout.Preset == UWModernLayout.PresetEnum.ClassicPlus; }
    }

    /// <summary>The rune hollow drawn with the classic screen's dark outline.</summary>
    public static bool RuneHollowOutline
    {
        get { return UWUserSettingsTable.ModernRuneHollowOutline.Read(UWUserSettings.Data); }
    }

    /// <summary>The shelf's width in its own pixels: from its left margin to the message column;
    /// the default while the column is not drawn.</summary>
    public static int StoneShelfWidth
    {
        get
        {
            if (!UWModernLayout.TryGetRect(UWModernLayout.ElementEnum.Messages, out Rect lOMessages))
            {
                return DefaultShelfWidth;
            }
            float lfPixel = Mathf.Max(0.01f, UWModernUi.PixelScale * UWModernLayout.Scale(UWModernLayout.ElementEnum.StoneShelf) * 0.8333333f);
            float lfRoom = lOMessages.xMin - 2f * ShelfGap * UWModernUi.PixelScale;
            return Mathf.Max(UWDataImport.Presentation.UWHudArt.StoneShelfMinWidth, Mathf.FloorToInt(lfRoom / lfPixel));
        }
    }
}
