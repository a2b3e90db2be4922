/// <summary>
/// The pixel positions of a slider row's parts: its label, its slider, the arrow buttons and
/// its value, measured inside the row's body.
///
/// <see cref="SliderLess"/> is how much shorter than the row the slider is. Where
/// <see cref="ArrowsAt"/> is 0, no arrow position is kept.
/// </summary>
public readonly struct UWSliderColumns {
    public readonly float LabelLeft;
    public readonly float LabelWidth;
    public readonly float SliderLeft;
    /// <summary>
    /// SliderLess grows with both the page's label shift and a widened value column, so the slider
    /// gives up the room while the label and value columns grow.
    /// </summary>
    public readonly float SliderLess;
    public readonly float ArrowsAt;
    public readonly float ValueAt;
    public readonly float ValueWidth;

    public UWSliderColumns(float pfLabelLeft, float pfLabelWidth, float pfSliderLeft, float pfSliderLess,
            float pfArrowsAt, float pfValueAt, float pfValueWidth) {
        LabelLeft = pfLabelLeft;
        LabelWidth = pfLabelWidth;
        SliderLeft = pfSliderLeft;
        SliderLess = pfSliderLess;
        ArrowsAt = pfArrowsAt;
        ValueAt = pfValueAt;
        ValueWidth = pfValueWidth;
    }
}
