using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// The first game's message scroll under the view: the newest lines the interaction said, in their
/// colours, the typing cursor while a prompt is typed, the [MORE] marker while a page waits, and the
/// rolled ends of the scroll (SCRLEDGE.GR), which turn a frame for every line the text moves up.
/// </summary>
public sealed class UWHudMessageLog
{
    private const int EdgePictures = 10;

    private readonly UWGameUI mOUi;
    private readonly UWMessageLogModel mOLog = new UWMessageLogModel();
    private RawImage mOText;
    private RawImage mOMore;
    private Image mOEdgeLeft, mOEdgeRight;
    private Sprite[] mOEdges;
    private Color32[] mOColours;
    private float mfTypingStart;
    private bool mbWasTyping;

    public UWHudMessageLog(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    private UWFont fFont()
    {
        return mOUi.mOUWData != null && mOUi.mOUWData.Fonts != null ? mOUi.mOUWData.Fonts.Get(UWFonts.FontType.Normal) : null;
    }

    /// <summary>How many lines the scroll shows: as many as its 30 rows hold in the font.</summary>
    public int LogLineCount
    {
        get
        {
            UWFont lOFont = fFont();
            return lOFont != null ? UWMessageLogModel.CapacityOf(lOFont, UWClassicLayout.MessageLog.Height) : UWLayoutPresets.ClassicModularScrollLines;
        }
    }

    // The scroll's width, the widened frame's extra columns included.
    private int fWidth()
    {
        return UWClassicLayout.MessageLog.Width + UWClassicWide.Extra;
    }

    /// <summary>A text broken into the lines the scroll shows it in, as the interface in force does.</summary>
    public List<string> WrapLogText(string psText)
    {
        UWFont lOFont = fFont();
        if (lOFont == null) return new List<string> { psText ?? string.Empty };
        return UWControlScheme.Ui.WrapShownLog(lOFont, psText ?? string.Empty, fWidth());
    }

    /// <summary>The scroll's rolled ends, one picture a frame and side.</summary>
    public void LoadSprites()
    {
        mOEdges = new Sprite[EdgePictures];
        for (int i = 0; i < mOEdges.Length; i++)
        {
            Texture2D lOEdge = UWScreenUi.BuildTexture(mOUi.mOUWData.Textures, UWTexture.TextureTypes.SCRLEDGE, i, mOUi.TextureFilterMode, true);
            mOEdges[i] = UWGameUI.fToSprite(lOEdge);
        }
        mOColours = null;
        fApplyEdges();
    }

    public void Build()
    {
        Transform lOFrame = mOUi.mGameFrame;
        float lfEdgeTop = UWClassicLayout.MessageLog.EdgeCentreY - UWClassicLayout.MessageLog.EdgeHeight / 2f;
        mOEdgeLeft = UWUiKit.CreateFrameImage(lOFrame, "ScrollEdgeLeft", UWClassicLayout.MessageLog.EdgeLeft - UWClassicLayout.MessageLog.EdgeWidth / 2f,
            -lfEdgeTop, UWClassicLayout.MessageLog.EdgeWidth, UWClassicLayout.MessageLog.EdgeHeight, Color.white);
        mOEdgeRight = UWUiKit.CreateFrameImage(lOFrame, "ScrollEdgeRight", UWClassicLayout.MessageLog.EdgeRight - UWClassicLayout.MessageLog.EdgeWidth / 2f,
            -lfEdgeTop, UWClassicLayout.MessageLog.EdgeWidth, UWClassicLayout.MessageLog.EdgeHeight, Color.white);
        mOEdgeLeft.enabled = mOEdgeRight.enabled = false;
        // The right end follows the scroll as the frame widens.
        UWClassicWide.PlacedAs(mOEdgeRight.rectTransform, (int)UWClassicLayout.MessageLog.EdgeRight, UWClassicLayout.MessageLog.Top);
        mOText = UWUiKit.CreateRawImageAt(lOFrame, "ScrollText", UWClassicLayout.MessageLog.Left, UWClassicLayout.MessageLog.Top);
        mOText.enabled = false;
        mOMore = UWUiKit.CreateRawImageAt(lOFrame, "ScrollMore", UWClassicLayout.MessageLog.Left, UWClassicLayout.MessageLog.Top);
        mOMore.enabled = false;
        fApplyEdges();
    }

    /// <summary>Draws the scroll afresh when its lines, prompt or page changed.</summary>
    public void Refresh()
    {
        UWFont lOFont = fFont();
        Interaction lOInteraction = mOUi.fFindInteraction();
        if (lOFont == null || mOText == null || lOInteraction == null) return;
        bool lbTyping = lOInteraction.ShowsPromptTextCursor;
        if (lbTyping && !mbWasTyping) mfTypingStart = Time.unscaledTime;
        mbWasTyping = lbTyping;
        bool lbCursor = lbTyping && UWMessageLogModel.IsCursorOn(Time.unscaledTime - mfTypingStart);
        if (!mOLog.Update(lOFont, lOInteraction.ActiveStrings, fWidth(), LogLineCount, lOInteraction.IsWaitingForPage, lbCursor,
                lOInteraction.ActiveStringsSaid, lOInteraction.ActiveStringsCleared))
        {
            return;
        }
        if (mOLog.Scrolled > 0) fApplyEdges();
        UWTextLabel.Get(mOText).SetText(lOFont, mOLog.ShownLines, mOLog.Width, fColours(),
            default(UWTextRaster.ColoursEnum), false, FilterMode.Point, mOLog.CursorOn, FontStyle.Normal, -0.5f, 0f);
        mOText.transform.SetAsLastSibling();
        fDrawMore(lOFont);
    }

    private void fDrawMore(UWFont pOFont)
    {
        if (!mOLog.MoreShown)
        {
            UWTextLabel.Hide(mOMore);
            return;
        }
        string lsMore = UWMessageLogModel.MoreMarkerText;
        Color32[] lOColours = fColours();
        UWTextLabel.Get(mOMore).SetLine(pOFont, lsMore, UWTextRaster.TightWidth(pOFont, lsMore), lOColours[0], false,
            FilterMode.Point, FontStyle.Normal, 0.5f, 0f);
        if (UWTextLabel.Get(mOMore).Picture == null) return;
        mOMore.rectTransform.anchoredPosition = new Vector2(UWClassicLayout.MessageLog.Left,
            -(UWClassicLayout.MessageLog.Top + mOLog.MoreRowShown * pOFont.Height));
        mOMore.transform.SetAsLastSibling();
        UWTextLabel.Get(mOMore).Show();
    }

    private void fApplyEdges()
    {
        if (mOEdges == null || mOEdgeLeft == null) return;
        mOEdgeLeft.sprite = mOEdges[UWScrollEdgeRules.GetMainLeftImage(mOLog.EdgeFrame)];
        mOEdgeRight.sprite = mOEdges[UWScrollEdgeRules.GetMainRightImage(mOLog.EdgeFrame)];
        mOEdgeLeft.enabled = mOEdgeLeft.sprite != null;
        mOEdgeRight.enabled = mOEdgeRight.sprite != null;
    }

    // The scroll's inks out of palette 0; the fixed ink stands in until a palette answers.
    private Color32[] fColours()
    {
        if (mOColours != null) return mOColours;
        int[] liyIndices = UWClassicLayout.MessageLog.ColourIndices;
        UWPalette lOPalette = mOUi.mOUWData.Palettes != null ? mOUi.mOUWData.Palettes.GetPalette(0) : null;
        Color32[] lOColours = new Color32[liyIndices.Length];
        for (int i = 0; i < liyIndices.Length; i++)
        {
            UWColor32 lOInk = lOPalette != null ? lOPalette.GetUWColor(liyIndices[i]) : UWClassicLayout.MessageLog.FallbackColour;
            lOColours[i] = new Color32(lOInk.R, lOInk.G, lOInk.B, 255);
        }
        if (lOPalette != null) mOColours = lOColours;
        return lOColours;
    }
}
