/// <summary>
/// The pixel positions of a choice row's parts: the label and the choices that follow it.
/// Used by rows of <see cref="UWSetupRow.KindEnum.ChoiceRow"/> through
/// <see cref="IUWRows.ChoiceRow(UnityEngine.Rect,in UWChoiceColumns,string,string[],int,int)"/>.
/// </summary>
public readonly struct UWChoiceColumns {
    public readonly float LabelLeft;
    public readonly float LabelWidth;
    public readonly float ChoicesLeft;
    /// <summary>
    /// ChoicesLess grows with ChoicesLeft under the label shift, and is taken off the row's width
    /// before its choices are wrapped into lines.
    /// </summary>
    public readonly float ChoicesLess;

    public UWChoiceColumns(float pfLabelLeft, float pfLabelWidth, float pfChoicesLeft, float pfChoicesLess) {
        LabelLeft = pfLabelLeft;
        LabelWidth = pfLabelWidth;
        ChoicesLeft = pfChoicesLeft;
        ChoicesLess = pfChoicesLess;
    }
}
