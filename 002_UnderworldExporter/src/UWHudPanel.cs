using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// The first game's side panel: it turns between the inventory, the statistics and the rune bag
/// (PANELS.GR 0, 2 and 1), one step a quarter second, the chain beside it swinging as it turns.
/// The chain turns between the inventory and the statistics, the rune bag to and from the runes.
/// On the statistics side it prints the character sheet, and its foot pages the skills.
/// </summary>
public sealed class UWHudPanel
{
    private readonly UWGameUI mOUi;
    private readonly UWPanelTurn mOTurn = new UWPanelTurn();
    private readonly UWCharacterSheet mOSheet = new UWCharacterSheet(UWCharacterSheet.SpellingEnum.Original, UWStatsPageGeometry.SkillRows);
    private RawImage mOPage;
    private RawImage mOChain;
    private readonly UWStatsSheetLabels mOLabels = new UWStatsSheetLabels();
    private readonly Texture2D[] mOPages = new Texture2D[3];
    private Texture2D[] mOChains;
    private float mfNextStep;
    private int miSheetShown = int.MinValue;
    private bool mbStatsShown;

    public UWHudPanel(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    /// <summary>The panel's turn: which side it shows and whether it is turning.</summary>
    public UWPanelTurn Turn
    {
        get { return mOTurn; }
    }

    /// <summary>The chain: from the inventory to the statistics, from anything else back.</summary>
    public void TogglePanelSide()
    {
        if (mOTurn.Begin(mOTurn.ChainTarget)) mfNextStep = 0f;
    }

    /// <summary>The rune bag: to the runes, or from them back to the inventory.</summary>
    public void ToggleRunePanel()
    {
        if (mOTurn.Begin(mOTurn.RuneBagTarget)) mfNextStep = 0f;
    }

    /// <summary>Whether the panel stands still on this side.</summary>
    public bool IsAtRestOn(UWPanelTurn.SideEnum peSide)
    {
        return mOTurn.IsAtRestOn(peSide);
    }

    /// <summary>Steps a turn when its time has come and shows the side it is on.</summary>
    public void Update()
    {
        if (mOUi.mGameFrame == null || mOUi.mOUWData == null) return;
        fEnsureBuilt();
        UWPanelTurn.Frame lOFrame = new UWPanelTurn.Frame { Finished = true, Scale = 1f };
        if (mOTurn.IsTurning && Time.unscaledTime >= mfNextStep)
        {
            lOFrame = mOTurn.Advance();
            mfNextStep = Time.unscaledTime + UWClassicLayout.Panel.TurnStepSeconds;
            if (lOFrame.Finished) lOFrame.Scale = 1f;
        }
        else if (mOTurn.IsTurning)
        {
            return;
        }
        bool lbInventory = mOTurn.IsAtRestOn(UWPanelTurn.SideEnum.Inventory);
        // The frame's own picture shows the inventory page; the other sides and every turning
        // frame lie over it and over the figure.
        mOPage.enabled = !lbInventory;
        if (!lbInventory)
        {
            UWScreenUi.SetTexture(mOPage, mOPages[fPageOf(mOTurn.Side)]);
            mOPage.rectTransform.localScale = new Vector3(lOFrame.Scale, 1f, 1f);
            mOPage.transform.SetAsLastSibling();
        }
        int liChain = mOTurn.IsTurning ? Mathf.Clamp(lOFrame.ChainFrame, 0, mOChains.Length - 1) : 0;
        UWScreenUi.SetTexture(mOChain, mOChains.Length > 0 ? mOChains[liChain] : null);
        mOUi.Runes.UpdatePage(mOTurn.IsAtRestOn(UWPanelTurn.SideEnum.Runes));
        bool lbWasShown = mbStatsShown;
        mbStatsShown = mOTurn.IsAtRestOn(UWPanelTurn.SideEnum.Stats);
        if (!mbStatsShown)
        {
            if (lbWasShown) fHideStats();
            return;
        }
        // Coming to rest on the sheet prints it afresh over the page just drawn.
        if (!lbWasShown) miSheetShown = int.MinValue;
        fPageByClick();
        fRefreshStatsIfChanged();
        // The page was raised over everything again this frame, so the sheet goes back over it.
        mOLabels.Raise();
    }

    /// <summary>Prints the sheet afresh when anything on it changed.</summary>
    internal void fRefreshStatsIfChanged()
    {
        if (!mbStatsShown || mOLabels.Name == null || mOUi.mOUWData == null || mOUi.mCharacter == null) return;
        mOSheet.Bind(mOUi.mOUWData.Strings, mOUi.mOUWData.InitialPlayer, mOUi.mCharacter.Vitals, UWGame.Uw1);
        int liSignature = mOSheet.Signature;
        if (liSignature == miSheetShown) return;
        miSheetShown = liSignature;
        UWStatsPageGeometry lOPage = UWStatsPageGeometry.Uw1;
        UWFont lOFont = mOUi.mOUWData.Fonts.Get(UWFonts.FontType.Small);
        mOLabels.Draw(mOSheet, lOPage, lOFont, mOUi.mOUWData.Palettes, UWClassicLayout.Panel.Left, UWClassicLayout.Panel.Top, fPlaceOnTop);
    }

    // A left press on the page's foot pages the skills.
    private void fPageByClick()
    {
        if (!UWMouseButtons.LeftPressed || !mOUi.ClassicScreen.TryGetOriginalPoint(UWPointer.Position, out int liX, out int liY)) return;
        int liStep = UWStatsPageGeometry.Uw1.PagingStepAt(liX - UWClassicLayout.Panel.Left, 199 - liY - UWClassicLayout.Panel.Top);
        if (liStep != 0 && mOSheet.PageSkills(liStep)) miSheetShown = int.MinValue;
    }

    private static int fPageOf(UWPanelTurn.SideEnum peSide)
    {
        switch (peSide)
        {
            case UWPanelTurn.SideEnum.Runes: return 1;
            case UWPanelTurn.SideEnum.Stats: return 2;
            default: return 0;
        }
    }

    private void fEnsureBuilt()
    {
        if (mOPage != null) return;
        UWTextures lOTextures = mOUi.mOUWData.Textures;
        FilterMode leFilter = mOUi.TextureFilterMode;
        for (int i = 0; i < mOPages.Length; i++)
        {
            mOPages[i] = UWScreenUi.BuildTexture(lOTextures, UWTexture.TextureTypes.PANELS, i, leFilter, true);
        }
        mOChains = new Texture2D[UWClassicLayout.Panel.ChainFrames];
        for (int i = 0; i < mOChains.Length; i++)
        {
            mOChains[i] = UWScreenUi.BuildTexture(lOTextures, UWTexture.TextureTypes.CHAINS, i, leFilter, true);
        }
        RectTransform lOFrame = mOUi.mGameFrame;
        mOPage = UWUiKit.CreateRawImageAt(lOFrame, "Panel", UWClassicLayout.Panel.Left, UWClassicLayout.Panel.Top);
        // The page turns about its middle.
        mOPage.rectTransform.pivot = new Vector2(0.5f, 1f);
        mOPage.rectTransform.anchoredPosition = new Vector2(UWClassicLayout.Panel.Left + UWClassicLayout.Panel.Width / 2f, -UWClassicLayout.Panel.Top);
        mOChain = UWUiKit.CreateRawImageAt(lOFrame, "Chain", UWClassicLayout.Panel.ChainLeft, UWClassicLayout.Panel.ChainTop);
        mOLabels.Name = UWUiKit.CreateRawImageAt(lOFrame, "StatsName", 0, 0);
        mOLabels.Class = UWUiKit.CreateRawImageAt(lOFrame, "StatsClass", 0, 0);
        for (int i = 0; i < mOLabels.Values.Length; i++) mOLabels.Values[i] = UWUiKit.CreateRawImageAt(lOFrame, "StatsValue", 0, 0);
        for (int i = 0; i < mOLabels.SkillNames.Length; i++)
        {
            mOLabels.SkillNames[i] = UWUiKit.CreateRawImageAt(lOFrame, "SkillName", 0, 0);
            mOLabels.SkillValues[i] = UWUiKit.CreateRawImageAt(lOFrame, "SkillValue", 0, 0);
        }
        fHideStats();
    }

    private void fHideStats()
    {
        if (mOLabels.Name == null) return;
        mOLabels.Hide();
        miSheetShown = int.MinValue;
    }

    // The sheet's labels lie over the page just drawn.
    private static void fPlaceOnTop(RawImage pOImage, int piLeft, int piTop)
    {
        UWScreenUi.Place(pOImage, piLeft, piTop);
        pOImage.transform.SetAsLastSibling();
    }

}
