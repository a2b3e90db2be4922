using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// The first game's command icons down the left of the screen (LFTI.GR, one lit picture each):
/// options, talk, pick up, look, fight and use. A click chooses the command (choosing it again
/// drops it, fight toggles combat, options opens the options panel); the icon of the command in
/// force shows lit. The options panel covers them while it is open.
/// </summary>
public sealed class UWHudCommands
{
    private const int IconLeft = 8;
    private const int IconTop = 10;

    // What each icon, top first, chooses.
    private static readonly UWCommandMode[] msModes =
    {
        UWCommandMode.None, UWCommandMode.Talk, UWCommandMode.Grab, UWCommandMode.Look, UWCommandMode.Attack, UWCommandMode.Use
    };

    private readonly UWGameUI mOUi;
    private RawImage[] mOIcons;
    private int[] miTops;

    public UWHudCommands(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    public void Build()
    {
        UWTextures lOTextures = mOUi.mOUWData.Textures;
        mOIcons = new RawImage[msModes.Length];
        miTops = new int[msModes.Length];
        int liTop = IconTop;
        for (int i = 0; i < mOIcons.Length; i++)
        {
            Texture2D lOLit = UWScreenUi.BuildTexture(lOTextures, UWTexture.TextureTypes.LFTI, i, mOUi.TextureFilterMode, true);
            mOIcons[i] = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "Command" + i, IconLeft, liTop);
            UWScreenUi.SetTexture(mOIcons[i], lOLit);
            mOIcons[i].enabled = false;
            miTops[i] = liTop;
            // The icons stand one under the other.
            liTop += lOLit != null ? lOLit.height : 0;
        }
        Ticker lOTicker = mOUi.mGameFrame.gameObject.AddComponent<Ticker>();
        lOTicker.Commands = this;
    }

    /// <summary>The icon under an original point; -1 for none.</summary>
    public int IconAt(int piX, int piRow)
    {
        if (mOIcons == null) return -1;
        for (int i = 0; i < mOIcons.Length; i++)
        {
            Texture lOPicture = mOIcons[i].texture;
            if (lOPicture != null && piX >= IconLeft && piX < IconLeft + lOPicture.width
                && piRow >= miTops[i] && piRow < miTops[i] + lOPicture.height) return i;
        }
        return -1;
    }

    /// <summary>Chooses the command of an icon.</summary>
    public void Choose(int piIcon)
    {
        Interaction lOInteraction = mOUi.fFindInteraction();
        if (piIcon < 0 || piIcon >= msModes.Length || lOInteraction == null) return;
        if (piIcon == 0)
        {
            mOUi.Options.OpenByKey();
            return;
        }
        lOInteraction.SetCommandMode(msModes[piIcon]);
    }

    private void fUpdate()
    {
        if (mOIcons == null) return;
        Interaction lOInteraction = mOUi.fFindInteraction();
        bool lbOptions = mOUi.Options.IsOpen;
        for (int i = 0; i < mOIcons.Length; i++)
        {
            bool lbLit;
            if (i == 0) lbLit = lbOptions;
            else if (msModes[i] == UWCommandMode.Attack) lbLit = lOInteraction != null && lOInteraction.IsCombatModeActive;
            else lbLit = lOInteraction != null && lOInteraction.CommandMode == msModes[i];
            // The options panel lies over the icons while it is open.
            mOIcons[i].enabled = lbLit && !lbOptions && mOIcons[i].texture != null;
        }
        if (lbOptions || !UWMouseButtons.LeftPressed || lOInteraction == null
            || !mOUi.ClassicScreen.TryGetOriginalPoint(UWPointer.Position, out int liX, out int liY)) return;
        Choose(IconAt(liX, 199 - liY));
    }

    /// <summary>Lights the icons and reads their clicks each frame.</summary>
    private sealed class Ticker : MonoBehaviour
    {
        public UWHudCommands Commands;

        private void Update()
        {
            if (Commands != null) Commands.fUpdate();
        }
    }
}
