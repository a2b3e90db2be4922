/*
 * Adapts the UW1 game UI to the shared modern conversation host: data and texture filter come from
 * the UWGameUI, conversation state comes from the scene's conversation controller, and trade
 * slots, preview names and portraits are fixed values. Begin records what it changes to the
 * pointer, bags and stats panel in the fields, and End undoes only those changes, so each End must
 * follow a Begin on the same instance.
 */
using UnityEngine;
using UWDataImport.UWData;
public sealed class UWModernConversationHostUw1 : IUWModernConversationHost
{
    private readonly UWGameUI mOUi;
    /// <summary>
    /// Set by Begin and read by End, so End restores only what Begin itself changed.
    /// </summary>
    private bool mbFreedPointer;
    private bool mbOpenedBags;
    private bool mbPanelWasOpen;
    private UWModernPanel.TabEnum mePanelTab;

    public UWModernConversationHostUw1(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }
    public UWDataImport.DataImport Data
    {
        get
        {
            return mOUi != null ? mOUi.mOUWData : null;
        }
    }

    public FilterMode Filter
    {
        get
        {
            return mOUi.TextureFilterMode;
        }
    }

    public UWGameUI TextUi
    {
        get
        {
            return mOUi;
        }
    }
    private static UWConversationController fScreen()
    {
        // Yields the controller only while it is open and has a session; otherwise null, so every
        // member below treats the conversation as not running.
        UWConversationController lOScreen = UWScene.ConversationController;
        return lOScreen != null && lOScreen.IsOpen && lOScreen.Session != null ? lOScreen : null;
    }
    public bool IsTalking
    {
        get
        {
            return UWModernUi.IsTalking && fScreen() != null;
        }
    }

    public UWConversationView OpenView
    {
        get
        {
            return fScreen() != null ? fScreen().View : null;
        }
    }

    public int TradeSlots
    {
        get
        {
            return 4;
        }
    }

    public bool HasOriginalLook
    {
        get
        {
            return true;
        }
    }

    public bool UsesIconPalette
    {
        get
        {
            return true;
        }
    }

    public int PortraitVersion
    {
        get
        {
            return 0;
        }
    }

    public string PreviewPlayerName
    {
        get
        {
            UWPlayerData lOPlayer = Data != null ? Data.InitialPlayer : null;
            // Falls back to "Avatar" when there is no data, no initial player, or an empty name.
            return lOPlayer != null && !string.IsNullOrEmpty(lOPlayer.Name) ? lOPlayer.Name : "Avatar";
        }
    }

    public int PreviewPlayerPortrait
    {
        get
        {
            return UWConversationLayout.PlayerPortrait(Data != null ? Data.InitialPlayer : null);
        }
    }

    public string PreviewPartnerName
    {
        get
        {
            return "Shak";
        }
    }

    public int PreviewPartnerPortrait
    {
        get
        {
            return 1;
        }
    }

    public float RightEdge
    {
        get
        {
            // Starts at the screen width and shrinks to the nearer left edge of the open panel or
            // the bags, e.g. width 1920, panel edge 1500, bags edge 1600 gives 1500; the bags
            // count even when not open.
            float lfRight = Screen.width;
            if (UWModernPanel.Instance != null && UWModernPanel.Instance.IsOpen)
                lfRight = Mathf.Min(lfRight, UWModernPanel.Instance.LeftEdge);
            if (UWModernBags.Instance != null)
                lfRight = Mathf.Min(lfRight, UWModernBags.Instance.LeftEdge);
            return lfRight;
        }
    }

    public int HistoryLines(UWConversationView pOView)
    {
        // Every stored line counts as history at once, with no reveal delay.
        return pOView.Lines.Count;
    }

    public System.Collections.Generic.IReadOnlyList<string> ShownChoices(UWConversationView pOView)
    {
        return pOView.Choices;
    }

    public string PartnerName(UWConversationView pOView)
    {
        return pOView.PartnerName;
    }

    public string PlayerName(UWConversationView pOView)
    {
        return pOView.PlayerName;
    }
    public void Begin()
    {
        // Only a pointer that was locked is freed here, so End re-locks it only in that case.
        mbFreedPointer = !UWModernPointer.IsFree;
        if (mbFreedPointer)
            UWModernPointer.Free(false);
        UWModernBags lOBags = UWModernBags.Instance;
        // Bags that were already open stay open after End.
        mbOpenedBags = lOBags != null && !lOBags.IsOpen;
        if (mbOpenedBags)
            lOBags.Open();
        UWModernPanel lOPanel = UWModernPanel.Instance;
        if (lOPanel != null)
        {
            // The panel's prior open state and tab are kept before it is forced onto the Character
            // tab.
            mbPanelWasOpen = lOPanel.IsOpen;
            mePanelTab = lOPanel.Tab;
            if (!lOPanel.IsOpen || lOPanel.Tab != UWModernPanel.TabEnum.Character)
                lOPanel.Open(UWModernPanel.TabEnum.Character);
        }
    }

    public void End()
    {
        UWModernBags lOBags = UWModernBags.Instance;
        if (mbOpenedBags && lOBags != null && lOBags.IsOpen)
            lOBags.Close();
        UWModernPanel lOPanel = UWModernPanel.Instance;
        if (lOPanel != null)
        {
            // A panel that was closed and is unpinned is shut again; otherwise it returns to the
            // earlier tab, or stays put if that tab was Character.
            if (!mbPanelWasOpen && !UWModernPanel.Pinned)
                lOPanel.Close();
            else if (mePanelTab != UWModernPanel.TabEnum.Character)
                lOPanel.Open(mePanelTab);
        }
        if (mbFreedPointer)
            UWModernPointer.Lock();
        // Clearing the flags keeps a second End from re-locking the pointer or closing bags again.
        mbFreedPointer = false;
        mbOpenedBags = false;
    }

    public Texture2D Portrait(UWConversationView pOView, bool pbPlayer)
    {
        return UWIconCache.Texture(pOView.PortraitTexture(Data.Textures, pbPlayer), Filter);
    }

    public Texture2D SpeakerPortrait(int piPicture)
    {
        // UW1 conversations always speak with the player/NPC head pair; a
        // third speaker portrait has no home yet, so the caller falls back.
        return null;
    }

    public Texture2D ItemPicture(UWObject pOItem)
    {
        // The item's icon wins over its world texture; null if the item or both pictures are
        // missing.
        UWTexture lOTex = pOItem != null ? pOItem.Icon ?? pOItem.Texture : null;
        return lOTex != null ? UWIconCache.Texture(lOTex, Filter) : null;
    }

    public Texture2D Leather(int piWidth, int piHeight, int piVariant)
    {
        return UWModernHudArt.BuildPartLeather(UWModernLayout.ElementEnum.Conversation, Data.Textures, piWidth, piHeight, Filter, piVariant);
    }

    public Texture2D SlotPicture()
    {
        return UWModernHudArt.BuildPartSlot(UWModernLayout.ElementEnum.Conversation, Data.Textures, Filter);
    }
}
