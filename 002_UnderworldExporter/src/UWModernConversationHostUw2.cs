using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// UW2's view of the shared modern conversation surface. The screen owns
/// the speaker, portraits and who-has-the-floor bookkeeping; this adapter
/// keeps the renderer and input free of scene-object references.
/// </summary>
public sealed class UWModernConversationHostUw2 : IUWModernConversationHost
{
    public UWModernConversationHostUw2(UWGameScreenUw2 pOScreen)
    {
        mOScreen = pOScreen;
    }
    public UWDataImport.DataImport Data
    {
        get
        {
            // The live conversation screen's data wins. Otherwise the game screen's ModernData is
            // used, and null only if both are missing.
            var lOTalk = fTalk;
            return lOTalk != null ? lOTalk.Data : (mOScreen != null ? mOScreen.ModernData : null);
        }
    }
    private static UWConversationScreenUw2 fTalk
    {
        get
        {
            return UWConversationScreenUw2.Current;
        }
    }

    /// <summary>
    /// The conversation screen only while a session is actually speaking;
    /// once it closes, names and portraits come from the preview path.
    /// </summary>
    private UWConversationScreenUw2 fRunning
    {
        get
        {
            return IsTalking ? fTalk : null;
        }
    }
    public FilterMode Filter
    {
        get
        {
            return FilterMode.Point;
        }
    }

    public UWGameUI TextUi
    {
        get
        {
            return null;
        }
    }

    public bool IsTalking
    {
        get
        {
            // Both flags must hold. A screen open in its non-modern form does not count as talking
            // here.
            return UWConversationScreenUw2.IsOpen && UWConversationScreenUw2.IsModern;
        }
    }

    public UWConversationView OpenView
    {
        get
        {
            return IsTalking && fTalk != null ? fTalk.View : null;
        }
    }

    public int TradeSlots
    {
        get
        {
            return 6;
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
            return false;
        }
    }

    public int PortraitVersion
    {
        get
        {
            // Read from the current screen even when it is not talking. The value is 0 when there
            // is no screen.
            return fTalk != null ? fTalk.PortraitVersion : 0;
        }
    }

    public string PreviewPlayerName
    {
        get
        {
            UWPlayerFile lOPlayer = UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null;
            // The loaded player file's name comes first, then the initial player data, then the
            // "Avatar" default.
            if (lOPlayer != null && !string.IsNullOrEmpty(UWPlayerRecordUw2.Name(lOPlayer)))
                return UWPlayerRecordUw2.Name(lOPlayer);

            UWPlayerData lOFallback = Data != null ? Data.InitialPlayer : null;
            return lOFallback != null && !string.IsNullOrEmpty(lOFallback.Name) ? lOFallback.Name : "Avatar";
        }
    }

    public int PreviewPlayerPortrait
    {
        get
        {
            // With a loaded player file the body portrait comes from its record;
            // otherwise the initial player data picks the head.
            UWPlayerFile lOPlayer = UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null;
            if (lOPlayer != null)
                return UWPlayerRecordUw2.BodyPortrait(lOPlayer);

            return UWConversationLayout.PlayerPortrait(Data != null ? Data.InitialPlayer : null);
        }
    }

    public string PreviewPartnerName
    {
        get
        {
            if (Data == null)
                return "Lord British";

            // UWText.Block returns the given default when the lookup yields nothing. Null Data
            // skips the lookup entirely.
            return UWText.Block(Data, 7, UWConversations.GetPartnerNameIndex(PreviewPartnerWhoami), "Lord British");
        }
    }

    public int PreviewPartnerPortrait
    {
        get
        {
            return 141;
        }
    }
    public float RightEdge
    {
        // The conversation region ends where the open stats or bags panel
        // starts.
        get
        {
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
        // Nothing is on the floor until its portrait tick lands.
        return pOView.LinesRevealed;
    }

    public IReadOnlyList<string> ShownChoices(UWConversationView pOView)
    {
        // The row set waits with the partner's line, so a choice is never
        // sitting on the stone above text that has yet to start.
        return pOView.IsTextWaiting ? NoChoices : pOView.Choices;
    }

    public string PartnerName(UWConversationView pOView)
    {
        // Empty strings, not null, outside a running conversation, so callers can draw them
        // directly.
        return fRunning != null ? fRunning.ShownPartnerName : string.Empty;
    }

    public string PlayerName(UWConversationView pOView)
    {
        return fRunning != null ? fRunning.ShownPlayerName : string.Empty;
    }
    /// <summary>
    /// One shared empty array, so hiding the choices allocates nothing per call.
    /// </summary>
    private static readonly string[] NoChoices = new string[0];

    private readonly UWGameScreenUw2 mOScreen;
    private readonly Dictionary<UWTexture, Texture2D> mOPreviewHeads = new Dictionary<UWTexture, Texture2D>();
    private bool mbFreedPointer;
    private bool mbOpenedBags;
    private bool mbPanelWasOpen;
    private UWModernPanel.TabEnum mePanelTab;
    private const int PreviewPartnerWhoami = 142;
    public void Begin()
    {
        // Records whether the pointer was locked at the start, so End relocks it only in that
        // case.
        mbFreedPointer = !UWModernPointer.IsFree;
        // Read before OpenBags, which is called whatever the state. End then closes the bags only
        // if they were shut here. mOScreen must be non-null for Begin and End.
        mbOpenedBags = !mOScreen.IsBagsOpen;
        mOScreen.OpenBags();

        // The stats sheet opens on the character tab for the exchange, and
        // the tab the player was reading is remembered for afterwards.
        UWModernPanel lOPanel = UWModernPanel.Instance;
        if (lOPanel != null)
        {
            mbPanelWasOpen = lOPanel.IsOpen;
            mePanelTab = lOPanel.Tab;
            if (!lOPanel.IsOpen || lOPanel.Tab != UWModernPanel.TabEnum.Character)
                lOPanel.Open(UWModernPanel.TabEnum.Character);
        }
    }

    public void End()
    {
        if (mbOpenedBags)
            mOScreen.CloseBags();

        // Put the sheet back as the exchange found it: shut if it was shut
        // and unpinned, otherwise on the tab the player had up.
        UWModernPanel lOPanel = UWModernPanel.Instance;
        if (lOPanel != null)
        {
            if (!mbPanelWasOpen && !UWModernPanel.Pinned)
                lOPanel.Close();
            else if (mePanelTab != UWModernPanel.TabEnum.Character)
                lOPanel.Open(mePanelTab);
        }
        if (mbFreedPointer)
            UWModernPointer.Lock();
        mbOpenedBags = false;
        mbFreedPointer = false;
    }

    public Texture2D Portrait(UWConversationView pOView, bool pbPlayer)
    {
        // While a session runs, the screen supplies its own portraits. The preview path below
        // serves only the closed state.
        if (fRunning != null)
            return fRunning.PortraitPicture(pbPlayer);

        UWTexture lOTexture = pOView != null && Data != null
            ? pOView.PortraitTexture(Data.Textures, pbPlayer)
            : null;
        // Missing or zero-sized textures give null rather than a zero-sized Texture2D.
        if (lOTexture == null || lOTexture.Width <= 0 || lOTexture.Height <= 0)
            return null;
        // Unity's overloaded null test treats a destroyed Texture2D as null. A cached head
        // destroyed elsewhere is therefore rebuilt and overwritten, not returned dead.
        if (!mOPreviewHeads.TryGetValue(lOTexture, out Texture2D lOPreview) || lOPreview == null)
        {
            lOPreview = UWTextureFactory.FromPicture(
                UWPicture.FromOpaque(lOTexture),
                Filter,
                "UW2 conversation preview head");
            mOPreviewHeads[lOTexture] = lOPreview;
        }
        return lOPreview;
    }

    public Texture2D SpeakerPortrait(int piPicture)
    {
        return fTalk != null ? fTalk.SpeakerPortrait(piPicture) : null;
    }

    public Texture2D ItemPicture(UWObject pOItem)
    {
        return pOItem != null && fTalk != null ? fTalk.ItemPicture(pOItem.ID) : null;
    }

    /// <summary>
    /// The radar/options stone rule, not the UW1 bevel frame: the dialog's
    /// leather is the same ramp back every modern window body uses, with no
    /// edge loaded onto it.
    /// </summary>
    private static readonly List<UWColor32> StoneShades = new List<UWColor32>
    {
        new UWColor32(48, 48, 64, 255),
        new UWColor32(64, 64, 88, 255),
        new UWColor32(76, 76, 100, 255),
        new UWColor32(88, 88, 108, 255),
        new UWColor32(100, 100, 124, 255),
        new UWColor32(108, 108, 136, 255)
    };
    /// <summary>
    /// Data must be non-null here.
    /// </summary>
    public Texture2D Leather(int piWidth, int piHeight, int piVariant)
    {
        return UWModernHudArt.BuildRampBack(
            Data.Textures,
            piWidth,
            piHeight,
            StoneShades,
            UWModernBacks.Get(UWModernLayout.ElementEnum.Conversation),
            Filter,
            piVariant);
    }

    public Texture2D SlotPicture()
    {
        // UW2 trade cells are not the UW1 stone squares: a round hole carved
        // into the stone, filled with a dark stone shade and edged by a lit
        // and a shaded rim, with no raised border at all.
        return fCarvedSlot();
    }

    /// <summary>
    /// Builds a 17x17 disc with centre 8 and radius 8.5. Pixels farther than 8.5 are transparent,
    /// pixels nearer than 7.0 are filled with StoneShades[1], and the band between is rim. For
    /// example, corner (0,0) lies about 11.3 away and is clear, while (8,8) is at distance 0 and is
    /// fill.
    /// </summary>
    private static Texture2D fCarvedSlot()
    {
        const int liSize = 17;
        const float lfCenter = (liSize - 1) * 0.5f;
        const float lfRadius = liSize * 0.5f;

        Color32 lClear = new Color32(0, 0, 0, 0);
        Color32[] lColours = new Color32[liSize * liSize];
        for (int liY = 0; liY < liSize; liY++)
        {
            for (int liX = 0; liX < liSize; liX++)
            {
                float lfDX = liX - lfCenter;
                float lfDY = liY - lfCenter;
                float lfDist = Mathf.Sqrt(lfDX * lfDX + lfDY * lfDY);
                if (lfDist > lfRadius)
                    lColours[liY * liSize + liX] = lClear;
                else if (lfDist < lfRadius - 1.5f)
                {
                    UWColor32 lHole = StoneShades[1];
                    lColours[liY * liSize + liX] = UWColourVision.Apply(new Color32(lHole.R, lHole.G, lHole.B, 255));
                }
                else
                {
                    // The rim splits along the diagonal: dx - dy > 0 takes the last shade and the
                    // rest take the first. For example, (16,8) gives 8 and takes the last shade,
                    // while (0,8) gives -8 and takes the first.
                    UWColor32 lRim = StoneShades[lfDX - lfDY > 0 ? StoneShades.Count - 1 : 0];
                    lColours[liY * liSize + liX] = UWColourVision.Apply(new Color32(lRim.R, lRim.G, lRim.B, 255));
                }
            }
        }

        // Each call creates a new texture; nothing is cached.
        return UWTextureFactory.FromColours(lColours, liSize, liSize, FilterMode.Point, TextureWrapMode.Clamp, "UW2 trade slot");
    }
}
