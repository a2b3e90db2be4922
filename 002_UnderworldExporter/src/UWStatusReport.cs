using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The first game's status report lines, pieced from its general messages as the second game's
/// (UWStatusReportUw2) are: "Currently" + the hunger word + "and" + the fatigue word + ".". The
/// first game's pieces sit 14 lines earlier in its block, the shift its repair and level texts
/// show against the second game's (UWTextVariantUw1/Uw2).
/// </summary>
public static class UWStatusReport
{
    private const int SecondGameShift = 14;
    private const int CurrentlyString = 68 - SecondGameShift;
    private const int FullStopString = 96 - SecondGameShift;
    private const int FirstHungerString = 117 - SecondGameShift;

    /// <summary>The condition line for this hunger and fatigue; empty without the strings.</summary>
    public static string GetConditionLine(DataImport pOData, int piHunger, int piFatigue)
    {
        if (pOData == null) return string.Empty;
        int liHunger = UWStatusReportUw2.HungerWord(piHunger) - SecondGameShift;
        int liFatigue = UWStatusReportUw2.FatigueWord(piFatigue) - SecondGameShift;
        return fGet(pOData, CurrentlyString + 1) + fGet(pOData, liHunger) + fGet(pOData, FirstHungerString)
            + fGet(pOData, liFatigue) + fGet(pOData, FullStopString + 1);
    }

    private static string fGet(DataImport pOData, int piIndex)
    {
        // Trailing line ends are trimmed so the pieces join into one line.
        return UWText.General(pOData, piIndex, string.Empty).TrimEnd('\r', '\n');
    }
}
