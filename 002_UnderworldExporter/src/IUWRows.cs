/*
 * Declares the drawing and measuring toolkit that settings screens and menus use to lay out rows.
 * Most drawing members take a Rect and return the value the row edits, while a parallel set of
 * width, height and line-count members take the same text so rows can be sized before they are
 * drawn. Scrolling is bracketed by BeginScroll and EndScroll, and the text-field helpers EnterIn
 * and EscapeIn take the same name string that TextField receives.
 */
using System;
using UnityEngine;

public interface IUWRows
{
    bool Enabled { get; set; }
    /// <summary>
    /// Read-only, unlike Enabled, which callers can set.
    /// </summary>
    bool SizesByText { get; }
    float TextWidth(string psText, UWRowInfoEnum peLook);
    float TextHeight(string psText, UWRowInfoEnum peLook, float pfWidth);
    /// <summary>
    /// Pairs with ParagraphHeight, which takes the same text, width and rich-text flag.
    /// </summary>
    float Paragraph(float pfLeft, float pfTop, float pfWidth, string psText, bool pbRich);
    float ParagraphHeight(string psText, float pfWidth, bool pbRich);
    float ToggleWidth(string psText);
    float FitWidth(string psText, float pfNominal);
    Rect Dialog(float pfScreenWidth, float pfMaxWidth, float pfTop, float pfHeight);
    void Frame(Rect pORect);
    void Title(Rect pORect, string psText);
    bool Done(Rect pODialog);
    float Hint(float pfLeft, float pfTop, float pfWidth, string psText);
    void Separator(Rect pORect);
    void Picture(Rect pORect, Texture pOTexture);
    /// <summary>
    /// Each BeginScroll call needs a matching EndScroll; the returned Vector2 is the scroll
    /// position, fed back in on the next call.
    /// </summary>
    Vector2 BeginScroll(Rect pOView, Vector2 pOScroll, Rect pOContent);
    void EndScroll();
    Vector2 Drag(Rect pOHandle, Vector2 pOAt, Vector2 pOMin, Vector2 pOMax);
    void Label(Rect pORect, string psText);
    float LabelWidth(string psText);
    void Info(Rect pORect, string psText, UWRowInfoEnum peLook);
    bool Action(Rect pORect, string psText);
    bool Item(Rect pORect, string psText, bool pbCurrent = false);
    bool ItemTinted(Rect pORect, string psText, bool pbCurrent, UWRowInfoEnum peLook);
    void RowHighlight(Rect pORect);
    bool Toggle(Rect pORect, bool pbValue, string psText);
    float ToggleHeight(float pfWidth, string psText, float pfRow);
    int ChoiceLines(float pfWidth, string[] psChoices, float pfGap);
    /// <summary>
    /// By default the gap is 0, pbFaced is false, piEnabled is -1 and piTextOnly is 0; ChoiceLines
    /// takes the same choices, width and gap, so its count matches this layout.
    /// </summary>
    int Choices(Rect pOArea, string[] psChoices, int piCurrent, float pfGap = 0f, bool pbFaced = false, int piEnabled = -1, int piTextOnly = 0);
    /// <summary>
    /// The column layout is passed with in, as a read-only reference, so the struct is not copied
    /// at each call.
    /// </summary>
    int ChoiceRow(Rect pORow, in UWChoiceColumns pOColumns, string psLabel, string[] psChoices, int piCurrent, int piTextOnly = 0);
    /// <summary>
    /// The value text comes from pFFormat, so each slider chooses its own number format; pbClamp
    /// and pfStep are handed to the row along with the range.
    /// </summary>
    float Slider(Rect pORow, in UWSliderColumns pOColumns, string psLabel, float pfValue, float pfMin, float pfMax, float pfStep, bool pbClamp, Func<float, string> pFFormat);
    int Stepper(Rect pORow, float pfLabelWidth, float pfButtonWidth, string psLabel, string psValue, bool pbCanDown, bool pbCanUp);
    bool Rebind(Rect pORow, string psLabel, string psKey, Texture2D pOGlyph, bool pbPad);
    float RebindHeight(float pfWidth, string psLabel, string psKey, bool pbPad, float pfRow);
    int Segments(Rect pORect, int piChosen, string[] psNames);
    int Toolbar(Rect pORect, int piCurrent, string[] psChoices);
    int Samples(float pfX, float pfY, float pfEach, float pfHeight, Texture2D[] paPictures, int piChosen, bool pbEnabled);
    void Bar(Rect pORect);
    bool BarItem(Rect pORect, string psText, bool pbOpen);
    bool BarChoice(Rect pORect, string psText, bool pbChosen, UWBarPictureEnum pePicture);
    float BarChoiceWidth(string psText);
    void Backdrop(Rect pORect);
    void ScreenGround(Rect pORect);
    void BigTitle(Rect pORect, string psText);
    /// <summary>
    /// piMaxLength defaults to 0; psName identifies the field to EnterIn and EscapeIn.
    /// </summary>
    string TextField(Rect pORect, string psName, string psText, int piMaxLength = 0);
    bool EnterIn(string psName);
    bool EscapeIn(string psName);
}
/// <summary>
/// Text looks accepted by TextWidth, TextHeight, Info and ItemTinted.
/// </summary>
public enum UWRowInfoEnum
{
    Row,
    Heading,
    Dim,
    Accent,
    Error,
}
public enum UWRowLookEnum
{
    Setup,
    LayoutEditor,
    GameMenu,
    LetterGrid,
}
/// <summary>
/// Picture choice passed to BarChoice.
/// </summary>
public enum UWBarPictureEnum
{
    ClassicScreen,
    ModernScreen,
}
public enum UWHelpLookEnum
{
    Text,
    Dim,
    Heading,
    SubHeading,
}
