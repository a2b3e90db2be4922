using System;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// One row of a settings page.
///
/// A page's rows are data, so a screen is a list of rows instead of hard-coded drawing code.
/// The common case is to point at the setting itself and say only how it is shown; value,
/// limits, format and conditions then come from the setting's definition.
/// </summary>
public sealed class UWSetupRow {
    /// <summary>
    /// What the row is made of.
    /// </summary>
    public enum KindEnum {
        /// <summary>
        /// A title.
        /// </summary>
        Title,
        /// <summary>
        /// A short explanation.
        /// </summary>
        Hint,
        /// <summary>
        /// A thin divider.
        /// </summary>
        Separator,
        /// <summary>
        /// A space with nothing in it.
        /// </summary>
        Space,
        /// <summary>
        /// An on/off.
        /// </summary>
        Toggle,
        /// <summary>
        /// A choice between the options the row or its setting offers.
        /// </summary>
        Choices,
        /// <summary>
        /// A label with its choices after it on one line, placed by <see cref="ChoiceColumns"/>.
        /// </summary>
        ChoiceRow,
        /// <summary>
        /// A labelled number with a handle, between its minimum and its maximum.
        /// </summary>
        Slider,
        /// <summary>
        /// A button that does something that is not an option.
        /// </summary>
        Action,
        /// <summary>
        /// An item that can stand as current.
        /// </summary>
        Item,
        /// <summary>
        /// Text where nothing can be chosen.
        /// </summary>
        Info,
        /// <summary>
        /// A piece of the page's own drawing.
        /// </summary>
        Custom
    }


    /// <summary>
    /// How a row is drawn.
    /// </summary>
    public enum LookEnum {
        /// <summary>
        /// The everyday row.
        /// </summary>
        Row,
        /// <summary>
        /// A heading row.
        /// </summary>
        Heading,
        /// <summary>
        /// Less coloured - hint, info and the like.
        /// </summary>
        Dim,
        /// <summary>
        /// The coloured one.
        /// </summary>
        Accent,
        /// <summary>
        /// Warning coloured.
        /// </summary>
        Error
    }

    /// <summary>
    /// What the row is made of.
    /// </summary>
    public KindEnum Kind;
    /// <summary>
    /// The row's id.
    /// </summary>
    public string Id;
    /// <summary>
    /// The setting behind the row, if there is one.
    /// </summary>
    public UWSettingDef Def;
    /// <summary>
    /// What it says - <see cref="TextOf"/> overrides it.
    /// </summary>
    public string Text;
    /// <summary>
    /// The row's words, asked on every draw. Null - <see cref="Text"/>, else the setting's.
    /// </summary>
    public Func<string> TextOf;
    /// <summary>
    /// Whether the row's label is indented by two spaces.
    /// </summary>
    public bool Indent;
    /// <summary>
    /// A choices row's words - null, the setting's own <see cref="UWSettingDef.ChoiceLabels"/>.
    /// </summary>
    public string[] Choices;
    /// <summary>
    /// How the row is drawn.
    /// </summary>
    public LookEnum Look;
    /// <summary>
    /// The offset from the left of the box's insides, in pixels.
    /// </summary>
    public float X;
    /// <summary>
    /// The row's own width, or 0 for the column's.
    /// </summary>
    public float Width;
    /// <summary>
    /// How much narrower the row is than the column, in pixels - unused once
    /// <see cref="Width"/> is set.
    /// </summary>
    public float WidthLess;
    /// <summary>
    /// How deep the row is, in pixels.
    /// </summary>
    public float Height = 26f;
    /// <summary>
    /// How far below this row's top the next row starts, in pixels.
    /// </summary>
    public float Advance;
    /// <summary>
    /// The least height a hint row takes, in pixels.
    /// </summary>
    public float MinHeight;
    /// <summary>
    /// The space between a choices row's options, in pixels.
    /// </summary>
    public float Gap;
    /// <summary>
    /// Handed to the backend's choices drawing.
    /// </summary>
    public bool Faced;
    /// <summary>
    /// Whether picking the choice that is already current counts as a pick.
    /// </summary>
    public bool PressCurrent;
    /// <summary>
    /// A slider row's parts - see <see cref="UWSliderColumns"/>.
    /// </summary>
    public UWSliderColumns SliderColumns;
    /// <summary>
    /// A <see cref="KindEnum.ChoiceRow"/> row's parts - see <see cref="UWChoiceColumns"/>.
    /// </summary>
    public UWChoiceColumns ChoiceColumns;
    /// <summary>
    /// A slider's maximum, asked on every draw.
    /// </summary>
    public Func<float> MaxOf;
    /// <summary>
    /// A slider's minimum - NaN, the setting's.
    /// </summary>
    public float Min = float.NaN;
    /// <summary>
    /// A slider's maximum - NaN, the setting's.
    /// </summary>
    public float Max = float.NaN;
    /// <summary>
    /// A slider's step - NaN, the setting's.
    /// </summary>
    public float Step = float.NaN;
    /// <summary>
    /// Handed to the backend's slider drawing.
    /// </summary>
    public bool Clamp;
    /// <summary>
    /// How a slider's number is shown - from the setting's <see cref="UWSettingDef.Format"/> when
    /// left as it is.
    /// </summary>
    public UWSettingFormat Format;
    /// <summary>
    /// Turns a slider's value into the text shown with it; when set, it replaces the text Format
    /// would give. Format still decides whether a move counts as a change, so with Percent a move
    /// from 0.501 to 0.504 stores nothing even if this shows three decimals. Where the backend
    /// sizes by text, its text at the minimum, the maximum and each value drawn is measured, and
    /// the value column keeps the widest width seen until the language changes.
    /// </summary>
    public Func<float, string> FormatWith;
    /// <summary>
    /// Whether a row can be used - asked live. A setting's own condition
    /// (<see cref="UWSettingDef.EnabledWhen"/>) applies when this is null.
    /// </summary>
    public Func<bool> EnabledWhen;
    /// <summary>
    /// Whether a row is shown at all - asked live. Null, the setting's own condition.
    /// </summary>
    public Func<bool> VisibleWhen;
    /// <summary>
    /// How many of a choices row's options are offered on this draw. Null, all of them.
    /// </summary>
    public Func<int> EnabledChoices;
    /// <summary>
    /// Handed to the backend's choices drawing.
    /// </summary>
    public int TextOnlyChoices;
    /// <summary>
    /// Reads the value, asked live. Null, the setting's own store.
    /// </summary>
    public Func<float> Get;
    /// <summary>
    /// Writes the value. Null, the setting's own store.
    /// </summary>
    public Action<float> Set;
    /// <summary>
    /// A choice row's current index, asked live. Null, the setting's own store.
    /// </summary>
    public Func<int> GetIndex;
    /// <summary>
    /// Picks a choice. Null, the setting's own store.
    /// </summary>
    public Action<int> Choose;
    /// <summary>
    /// A toggle row's state, asked live. Null, the setting's own switch.
    /// </summary>
    public Func<bool> GetOn;
    /// <summary>
    /// Writes the toggle row's state. Null, the setting's own switch.
    /// </summary>
    public Action<bool> SetOn;
    /// <summary>
    /// Whether an item row is what stands now, asked live.
    /// </summary>
    public Func<bool> IsCurrent;
    /// <summary>
    /// What an action or an item does when the player presses it.
    /// </summary>
    public Action Press;
    /// <summary>
    /// Runs after a row's value or choice is stored, after the setting's own
    /// <see cref="UWSettingDef.OnChange"/>.
    /// </summary>
    public Action OnChange;
    /// <summary>
    /// What a row made of <see cref="KindEnum.Custom"/> draws - left, top, width - returning the
    /// top of the line after it.
    /// </summary>
    public Func<float, float, float, float> Draw;
}
