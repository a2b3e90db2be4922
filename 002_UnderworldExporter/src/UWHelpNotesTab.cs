using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The help's Notes page: the player's own notes, written in a text area and kept with the save
/// game (UWHelpNotes), and under them the journal of what was learned in the game.
/// </summary>
public sealed class UWHelpNotesTab : UWHelpTab
{
    private const string AreaName = "HelpNotes";
    private const float AreaShare = 0.5f;
    private const float AreaPadding = 6f;

    private UWKitRows mOKit;
    private Vector2 mOAreaScroll;

    public override UWHelpTabId Id => UWHelpTabId.Notes;
    public override string TitleId => "help.tab.notes";

    /// <summary>The keys go to the notes while their area has the caret.</summary>
    public override bool CapturesKeys => mOKit != null && mOKit.AreaHasKeys;

    /// <summary>The text area scrolls itself.</summary>
    public override bool Scrolls => false;

    public override void OnHidden()
    {
        if (mOKit != null) mOKit.LetGoOfArea();
    }

    protected override void OnDrawKit(UWHelpKitFlow pOFlow)
    {
        mOKit = pOFlow.Kit;
        pOFlow.Line(UWText.T("help.tab.notes"), UWHelpLookEnum.Heading);
        pOFlow.Line(UWText.T("help.notes.intro"), UWHelpLookEnum.Dim);
        pOFlow.Space(6f);
        Rect lORest = pOFlow.Rest();
        Rect lOArea = pOFlow.Take(Mathf.Max(60f, lORest.height * AreaShare));
        mOKit.Fill(lOArea, UWGuiTheme.ReadingShade);
        UWKitRows.HelpLook lOLook = UWHelpKitFlow.Look(UWHelpLookEnum.Text);
        UWHelpNotes.Text = mOKit.TextArea(lOArea, AreaName, UWHelpNotes.Text ?? string.Empty, in lOLook, AreaPadding, ref mOAreaScroll);
        pOFlow.Space(10f);
        pOFlow.Line(UWText.T("help.knowledge.learned"), UWHelpLookEnum.SubHeading);
        List<string> lOPieces = UWKnowledge.Current != null ? UWKnowledge.Current.Pieces() : null;
        if (lOPieces == null || lOPieces.Count == 0)
        {
            pOFlow.Line(UWText.T("help.knowledge.none_yet"), UWHelpLookEnum.Dim);
            return;
        }
        foreach (string lsPiece in lOPieces)
        {
            pOFlow.Line(lsPiece, UWHelpLookEnum.Text);
        }
    }
}
