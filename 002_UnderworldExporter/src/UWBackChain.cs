using System.Collections.Generic;
using UWDataImport.UWData;

/// <summary>
/// Who a back press goes to: the open screens and typing states are ranked, the front-most first,
/// and each owner sits at the rank of the state it serves. An owner takes the press when nothing
/// ranked above it is open; owners with no state of their own (the game screen, the menus that
/// open on back) rank below every state, so any open thing keeps the press from them. A state
/// with no owner (a cutscene, a key being bound, the letter grid) takes its keys itself.
/// </summary>
public static class UWBackChain
{
    /// <summary>The states, the front-most first, each with the owners that serve it.</summary>
    private static readonly KeyValuePair<UWBackState, UWBackOwner[]>[] msChain =
    {
        fRank(UWBackState.FullScreenPlayer),
        fRank(UWBackState.RoamingSight),
        fRank(UWBackState.InputCapture),
        fRank(UWBackState.Binding),
        fRank(UWBackState.DebugTyping | UWBackState.DebugTools, UWBackOwner.DebugTools),
        fRank(UWBackState.EffectsScreen, UWBackOwner.SetupMenu),
        fRank(UWBackState.AnyNavigator, UWBackOwner.SetupKeyboard),
        fRank(UWBackState.OpenPlayerGroup),
        fRank(UWBackState.KitTyping, UWBackOwner.KitTextField),
        fRank(UWBackState.LetterGrid),
        fRank(UWBackState.CharacterTyping, UWBackOwner.CharacterName),
        fRank(UWBackState.MapWriting, UWBackOwner.MapNote, UWBackOwner.AutomapNoteUw2),
        fRank(UWBackState.SaveSlotNaming, UWBackOwner.SaveDescription),
        fRank(UWBackState.CharacterSheetTyping, UWBackOwner.ModernGameMenu),
        fRank(UWBackState.ConversationTyping, UWBackOwner.Dialogue),
        fRank(UWBackState.Chant, UWBackOwner.Interaction),
        fRank(UWBackState.InteractionPrompt, UWBackOwner.Script, UWBackOwner.YesNo,
            UWBackOwner.CountPrompt),
        fRank(UWBackState.ModernBagsSplit, UWBackOwner.BagSplit),
        fRank(UWBackState.PagingScroll),
        fRank(UWBackState.PictureScreen),
        fRank(UWBackState.Scroll),
        fRank(UWBackState.Help, UWBackOwner.HelpWindow),
        fRank(UWBackState.DirtyLayout),
        fRank(UWBackState.ModernScreenMenu),
        fRank(UWBackState.ModernBags, UWBackOwner.ModernChain),
        fRank(UWBackState.ConversationOpen),
        fRank(UWBackState.MapOpen, UWBackOwner.ModernMap, UWBackOwner.AutomapUw2, UWBackOwner.AutomapClassicUw2),
        fRank(UWBackState.ModernInventoryOpen, UWBackOwner.ModernMenu),
        fRank(UWBackState.ModernInventoryClosable, UWBackOwner.GameMenu),
    };

    /// <summary>
    /// Whether the press of these keys goes to this owner, with these states open. An owner serving
    /// several states (the dialogue while typing and while open) sits at the front-most of them.
    /// </summary>
    public static bool Takes(UWBackOwner peOwner, UWBackKey peKeys, UWBackState peStates)
    {
        if (peKeys == UWBackKey.None || peOwner == UWBackOwner.None) return false;
        int liRank = fRankOf(peOwner);
        for (int i = 0; i < msChain.Length && i < liRank; i++)
        {
            if ((peStates & msChain[i].Key) != 0) return false;
        }
        return true;
    }

    /// <summary>The owner's place in the chain; below every state for an owner with none.</summary>
    private static int fRankOf(UWBackOwner peOwner)
    {
        for (int i = 0; i < msChain.Length; i++)
        {
            if (System.Array.IndexOf(msChain[i].Value, peOwner) >= 0) return i;
        }
        return msChain.Length;
    }

    private static KeyValuePair<UWBackState, UWBackOwner[]> fRank(UWBackState peState, params UWBackOwner[] paOwners)
    {
        return new KeyValuePair<UWBackState, UWBackOwner[]>(peState, paOwners);
    }
}
