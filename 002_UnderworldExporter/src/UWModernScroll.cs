using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The classic message scroll standing alone in the modern interface: the scroll bar of the old
/// screen, as many rows high and as wide as the settings say, written in the game's own font with
/// its colours, its [MORE] marker and its rolled ends turning as the text moves up.
/// </summary>
public sealed class UWModernScroll
{
    private const float Squeeze = 0.8333333f;

    private readonly UWMessageLogModel mOLog = new UWMessageLogModel();
    private readonly UWVersionedTexture mOPaper = new UWVersionedTexture();
    private RectTransform mORoot;
    private RawImage mOBack;
    private RawImage mOText;
    private RawImage mOMore;
    private Color32[] mOColours;
    private UWDataImport.DataImport mOColoursFor;
    private float mfCursorStart;
    private bool mbWasTyping;

    /// <summary>The rows of text the scroll holds: the setting, else the classic five.</summary>
    public static int Rows
    {
        get
        {
            int liRows = UWUserSettingsTable.ModernScrollLines.Read(UWUserSettings.Data);
            return liRows > 0 ? liRows : UWLayoutPresets.ClassicModularScrollLines;
        }
    }

    /// <summary>The text width in the font's pixels: the classic paper's, changed by the width
    /// setting (negative narrows it).</summary>
    public static int ShownTextWidth
    {
        get
        {
            int liWiden = Mathf.Max(-UWScrollPaperBuilder.MaxNarrow, UWUserSettingsTable.ModernScrollWidth.Read(UWUserSettings.Data));
            return UWClassicLayout.MessageLog.Width + liWiden;
        }
    }

    public void Build(Transform pORoot)
    {
        mORoot = UWUiKit.CreateGroup(pORoot, "Scroll", Vector2.zero);
        mOBack = UWUiKit.CreateRawImage(mORoot, "Scroll paper", false);
        UWPixelArtUI.Apply(mOBack);
        mOText = UWUiKit.CreateRawImage(mORoot, "Scroll text", false);
        mOMore = UWUiKit.CreateRawImage(mORoot, "Scroll more", false);
    }

    public void Hide()
    {
        if (mOBack != null) mOBack.enabled = false;
        if (mOText != null) UWTextLabel.Hide(mOText);
        if (mOMore != null) UWTextLabel.Hide(mOMore);
    }

    public void Release()
    {
        mOPaper.Release();
    }

    /// <summary>Draws the scroll with its bottom-left corner at pOCorner unless the layout places it.</summary>
    public void Update(IUWModernMessages pOMessages, float pfPixelScale, Vector2 pOCorner)
    {
        UWFont lOFont = fFont();
        if (pOMessages == null || lOFont == null || mORoot == null)
        {
            Hide();
            return;
        }
        int liWidth = ShownTextWidth;
        int liRows = Rows;
        int liWiden = liWidth - UWClassicLayout.MessageLog.Width;
        int liExtra = Mathf.Max(0, liRows * lOFont.Height - UWClassicLayout.MessageLog.Height);

        // The text first, so the ends turn with this frame's move.
        bool lbTyping = pOMessages.ShowsPromptCursor;
        if (lbTyping && !mbWasTyping) mfCursorStart = Time.unscaledTime;
        mbWasTyping = lbTyping;
        bool lbCursor = lbTyping && UWMessageLogModel.IsCursorOn(Time.unscaledTime - mfCursorStart);
        bool lbChanged = mOLog.Update(lOFont, pOMessages.Lines, liWidth, liRows, pOMessages.IsWaitingForPage, lbCursor,
            pOMessages.LinesSaid, pOMessages.LinesCleared);

        UWArtStamp lOStamp = UWVersionedTexture.Colours(liWiden, liExtra, mOLog.EdgeFrame);
        if (!mOPaper.IsCurrent(lOStamp))
        {
            UWPicture lOPicture = UWScrollPaperBuilder.Build(UWModernUi.Data.Textures, null, liExtra, mOLog.EdgeFrame, liWiden);
            mOPaper.Set(lOStamp, lOPicture != null ? UWTextureFactory.FromPicture(lOPicture, UWModernUi.Filter, "Modern scroll") : null);
        }
        Texture2D lOPaper = mOPaper.Texture;
        if (lOPaper == null)
        {
            Hide();
            return;
        }

        float lfScale = pfPixelScale * UWModernLayout.Scale(UWModernLayout.ElementEnum.Messages);
        Rect lORect = UWModernLayout.Place(UWModernLayout.ElementEnum.Messages,
            new Rect(pOCorner.x, pOCorner.y, lOPaper.width * lfScale * Squeeze, lOPaper.height * lfScale));
        UWModernLayout.Report(UWModernLayout.ElementEnum.Messages, lORect);
        mOBack.texture = lOPaper;
        mOBack.enabled = true;
        UWUiKit.SetRect(mOBack.rectTransform, lORect.x, lORect.y, lORect.width, lORect.height);

        if (lbChanged || !UWTextLabel.Get(mOText).IsShown)
        {
            UWTextLabel.Get(mOText).SetText(lOFont, mOLog.ShownLines, mOLog.Width, fColours(), default(UWTextRaster.ColoursEnum),
                false, FilterMode.Point, mOLog.CursorOn, FontStyle.Normal, -0.5f, 0f);
            fDrawMore(lOFont);
        }
        // The paper's text area starts at its classic place inside the bar, counted from its top.
        float lfLeft = lORect.x + UWScrollPaperBuilder.PaperLeft * lfScale * Squeeze;
        float lfTop = lORect.yMax - (UWScrollPaperBuilder.PaperTop - UWScrollPaperBuilder.SourceTop) * lfScale;
        fPlaceLabel(mOText, lfLeft, lfTop, lfScale);
        fPlaceLabel(mOMore, lfLeft, lfTop - mOLog.MoreRowShown * lOFont.Height * lfScale, lfScale);
    }

    private static void fPlaceLabel(RawImage pOImage, float pfLeft, float pfTop, float pfScale)
    {
        RectTransform lORect = pOImage.rectTransform;
        lORect.anchorMin = lORect.anchorMax = Vector2.zero;
        lORect.pivot = new Vector2(0f, 1f);
        lORect.anchoredPosition = new Vector2(pfLeft, pfTop);
        lORect.localScale = new Vector3(pfScale * Squeeze, pfScale, 1f);
        pOImage.transform.SetAsLastSibling();
    }

    private void fDrawMore(UWFont pOFont)
    {
        if (!mOLog.MoreShown)
        {
            UWTextLabel.Hide(mOMore);
            return;
        }
        string lsMore = UWMessageLogModel.MoreMarkerText;
        UWTextLabel.Get(mOMore).SetLine(pOFont, lsMore, UWTextRaster.TightWidth(pOFont, lsMore), fColours()[0], false,
            FilterMode.Point, FontStyle.Normal, 0.5f, 0f);
    }

    // The scroll's inks out of the game's palette; the fixed ink until a palette answers.
    private Color32[] fColours()
    {
        UWDataImport.DataImport lOData = UWModernUi.Data;
        if (mOColours != null && mOColoursFor == lOData) return mOColours;
        mOColoursFor = lOData;
        UWGame leGame = UWGameSession.Current != null ? UWGameSession.Current.Game.Game : UWGame.Uw1;
        UWColor32[] lOInks = UWMessageLogModel.ColourTable(lOData != null ? lOData.Palettes : null, leGame, out bool lbFromPalette);
        Color32[] lOColours = new Color32[lOInks.Length];
        for (int i = 0; i < lOInks.Length; i++)
        {
            lOColours[i] = new Color32(lOInks[i].R, lOInks[i].G, lOInks[i].B, 255);
        }
        if (lbFromPalette) mOColours = lOColours;
        return lOColours;
    }

    // The game's normal font, when a game is loaded.
    private static UWFont fFont()
    {
        UWDataImport.DataImport lOData = UWModernUi.Data;
        return lOData != null && lOData.Fonts != null ? lOData.Fonts.Get(UWFonts.FontType.Normal) : null;
    }
}
