using System.Collections.Generic;

/// <summary>
/// The message scroll as the modern interface reads it: the lines said and when, the page and
/// prompt states, the yes/no question and the mantra, and saying more.
/// </summary>
public interface IUWModernMessages
{
    IReadOnlyList<string> Lines { get; }
    /// <summary>When each line was said, parallel to Lines.</summary>
    IReadOnlyList<float> LineTimes { get; }
    long LinesSaid { get; }
    long LinesCleared { get; }
    bool IsWaitingForPage { get; }
    /// <summary>The line being typed or asked on; -1 for none.</summary>
    int PromptLine { get; }
    bool ShowsPromptCursor { get; }
    bool IsAskingYesNo { get; }
    string YesNoQuestion { get; }
    void AnswerYesNo(bool pbYes);
    bool IsChanting { get; }
    string MantraPrompt { get; }
    string MantraText { get; }
    void FinishMantra(bool pbCancel);
    bool IsPromptActive { get; }
    void Say(string psMessage);
    void SayGeneral(int piIndex);
    string General(int piIndex);
}
