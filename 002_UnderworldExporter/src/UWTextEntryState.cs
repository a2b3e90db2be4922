using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The renderer's typing queries: the typing sources are gathered once into one flag set, and
/// every predicate reads that same set through <c>UWInputContexts</c>.
/// </summary>
public sealed class UWTextEntryState
{
    readonly UWGameUI mOUi;

    public UWTextEntryState(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    /// <summary>
    /// The source flags, gathered in one pass.
    /// </summary>
    public UWTypingSource Sources
    {
        get
        {
            // The interaction is looked up once for the three flags below; when it is null, none
            // of them is set.
            Interaction lOInteraction = mOUi.fFindInteraction();
            UWTypingSource lSources = UWTypingSource.None;
            if (mOUi.Map.IsWritingNote) lSources |= UWTypingSource.NoteEditing;
            // Only a positive value counts as naming a save slot.
            if (mOUi.Options.miSaveSlotTyping > 0) lSources |= UWTypingSource.SaveNaming;
            if (UWModernGameMenu.IsTypingName) lSources |= UWTypingSource.MenuNameField;
            if (UWConversationController.IsTypingAnswer) lSources |= UWTypingSource.SayPopupTyping;
            if (UWCharacterCreationScreen.IsTypingName) lSources |= UWTypingSource.CharacterName;
            if (UWKitRows.IsTyping) lSources |= UWTypingSource.TileCodeEditing;
            if (UWInstrumentPlayer.IsPlaying) lSources |= UWTypingSource.Instrument;
            if (UWHelpWindow.BlocksGameKeys) lSources |= UWTypingSource.DialogueOpen;
            if (UWModernBags.IsSplitting) lSources |= UWTypingSource.IgnoreKeysBag;
            if (UWModernBags.IsMenuOpen) lSources |= UWTypingSource.IgnoreKeysBagOpen;
            if (lOInteraction != null && lOInteraction.IsChanting) lSources |= UWTypingSource.ChantTyping;
            if (lOInteraction != null && lOInteraction.IsPromptActive) lSources |= UWTypingSource.ResponseTyping;
            // The prompt cursor does not count while an item drag is asking for a count.
            if (lOInteraction != null && lOInteraction.ShowsPromptTextCursor && !(UWScene.ItemDrag != null && UWScene.ItemDrag.IsAskingCount)) lSources |= UWTypingSource.PromptTextCursor;
            if (UWDebugTools.IsTyping) lSources |= UWTypingSource.DebugConsole;
            // Several flags may be set at once, and the set is gathered again on every read of
            // Sources.
            return lSources;
        }
    }

    /// <summary>Whether ordinary world keys must stop now.</summary>
    public bool LocksKeys
    {
        // Each of these properties gathers the sources afresh, so two of them read in the same
        // frame may see different states.
        get { return UWInputContexts.LocksKeys(Sources); }
    }

    /// <summary>
    /// Whether ESC means "cancel this text input" right now.
    /// </summary>
    public bool IsTypingText
    {
        get
        {
            return UWInputContexts.IsTypingText(Sources);
        }
    }

    /// <summary>
    /// Whether the rendered UI is in a text or name entry state right now.
    /// </summary>
    public bool IsTextEntryActive
    {
        get
        {
            return UWInputContexts.IsTextEntry(Sources);
        }
    }
}
