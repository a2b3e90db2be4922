/*
 * Writes the controls help into the flow for whichever scheme is active: a heading, then each
 * section from UWHelpControls.Build with a subheading, an optional dimmed intro and its rows.
 */
using UWDataImport;
using UWData = UWDataImport.UWData;

/// <summary>
/// The controls reference, for the modern or the classic control scheme.
/// </summary>
public sealed class UWHelpControlsTab : UWHelpTab
{
    public override UWData.UWHelpTabId Id => UWData.UWHelpTabId.CONTROLS;
    public override string TitleId => "help.tab.controls";

    protected override void OnFlow(IUWHelpFlow pOFlow)
    {
        // Counts as modern only when the scene has a control scheme and it reports modern; with no
        // scheme the classic reference is shown.
        bool lModern = UWScene.ControlScheme != null && UWControlScheme.IsModern;
        pOFlow.Line(lModern
            ? UWData.UWText.T("help.controls.modern.title")
            : UWData.UWText.T("help.controls.classic.title"),
            UWHelpLookEnum.Heading);

        // The same flag picks the sections, so they always match the heading.
        foreach (UWHelpControls.Section lOSection in UWHelpControls.Build(lModern))
        {
            // 10 pixels before each section, against 3 after each row.
            pOFlow.Space(10);
            pOFlow.Line(lOSection.Title, UWHelpLookEnum.SubHeading);
            if (!string.IsNullOrEmpty(lOSection.Intro))
            {
                pOFlow.Line(lOSection.Intro, UWHelpLookEnum.Dim);
            }

            foreach (UWHelpControls.Row lORow in lOSection.Rows)
            {
                // Glyphs win: a row that has both glyphs and keys shows only the glyphs.
                if (lORow.Glyphs != null)
                {
                    pOFlow.GlyphRow(lORow.Glyphs, lORow.Text);
                }
                else
                {
                    pOFlow.KeyRow(UWHelpFlowText.Keys(lORow.Keys), lORow.Text);
                }
                pOFlow.Space(3);
            }
        }
    }
}
