using System.Collections.Generic;

/// <summary>
/// An options page - a list of its rows and the column labels standing on it.
///
///     new UWSetupPage("example")
///       .Add(new UWSetupRow { Kind = KindEnum.Title, Text = "Setup" })
///       .Add(new UWSetupRow { Kind = KindEnum.Hint, Text = "GENERAL_SETUP_HINT" });
/// </summary>
public sealed class UWSetupPage {
    /// <summary>
    /// The page's rows, top to bottom.
    /// </summary>
    public readonly List<UWSetupRow> Rows = new List<UWSetupRow>();
    /// <summary>
    /// Labels standing on the page with the width each has room for - their asked room widens the
    /// page's label shift (<see cref="UWSetupPageDrawer.LabelShift"/>).
    /// </summary>
    public readonly List<KeyValuePair<string, float>> ColumnLabels =
        new List<KeyValuePair<string, float>>();

    public readonly string Id;

    public UWSetupPage(string psId) {
        Id = psId;
    }

    /// <summary>
    /// Appends one row.
    /// </summary>
    public UWSetupPage Add(UWSetupRow pORow) {
        Rows.Add(pORow);

        // Returns the page so calls chain.
        return this;
    }

    /// <summary>
    /// Appends one column label with the width it has room for.
    /// </summary>
    public UWSetupPage AddColumnLabel(string psText, float pfWidth) {
        // The text is measured on each draw in the current language. Only the room it asks beyond
        // this width counts, and that widens every shifted column on the page.
        ColumnLabels.Add(new KeyValuePair<string, float>(psText, pfWidth));

        return this;
    }
}
