using System;
using System.Globalization;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>The columns and value texts of the volume and the view sliders.</summary>
public partial class UWSetupMenu
{
    /// <summary>
    /// Volume rows are placed at X 230 by fVolumeRow, beside their switch.
    /// </summary>
    private static readonly UWSliderColumns VolumeColumns = new UWSliderColumns(0f, 0f, 0f, 170f, 160f, 95f, 95f);

    /// <summary>
    /// For the factor slider, which is drawn without a label.
    /// </summary>
    private static readonly UWSliderColumns FactorColumns = new UWSliderColumns(0f, 0f, 32f, 94f, 0f, 56f, 56f);

    /// <summary>The world resolution factor's value.</summary>
    private static readonly Func<float, string> msFactor = pfValue => Mathf.RoundToInt(pfValue) + "x";

    /// <summary>
    /// The base of fViewColumns, which widens it to the labels and values when rows size by text.
    /// </summary>
    private static readonly UWSliderColumns ViewAngleColumns = new UWSliderColumns(8f, 50f, 58f, 186f, 0f, 122f, 66f);

    /// <summary>The view angle's value in degrees.</summary>
    private static readonly Func<float, string> msDegrees = pfValue => Mathf.RoundToInt(pfValue) + "°";

    /// <summary>The view angle's value while it is the original one.</summary>
    private static readonly Func<float, string> msOriginalAngle = pfValue => UWText.T("setup.graphics.view_original");

    /// <summary>The gamma's value, with two decimals.</summary>
    private static readonly Func<float, string> msGamma =
        pfValue => pfValue.ToString("0.00", CultureInfo.InvariantCulture);
}
