using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// The pictures the first game shows in its view window over the world: the view out of a window
/// (VIEWS.GR, one per level) and a gravestone's face (TMOBJ.GR, one per grave), each until the next
/// key or click; and the pictures of a picture scroll, played as its cutscene in the window.
/// </summary>
public sealed class UWHudPictures
{
    private readonly UWGameUI mOUi;

    /// <summary>The window picture's image, in the view hole.</summary>
    internal Image mWindowPictureImage;

    public UWHudPictures(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    /// <summary>Whether a window or grave picture is up.</summary>
    public bool IsWindowPictureVisible
    {
        get { return mWindowPictureImage != null && mWindowPictureImage.enabled && mWindowPictureImage.sprite != null; }
    }

    /// <summary>The picture up now, for the modern interface; null when none.</summary>
    public Sprite CurrentWindowPicture
    {
        get { return IsWindowPictureVisible ? mWindowPictureImage.sprite : null; }
    }

    public void Build()
    {
        mWindowPictureImage = UWUiKit.CreateFrameImage(mOUi.mGameFrame, "WindowPicture", UWClassicLayout.Frame.ViewWindowLeft,
            -UWClassicLayout.Frame.ViewWindowTop, UWClassicLayout.Frame.ViewWindowWidth, UWClassicLayout.Frame.ViewWindowHeight, Color.white);
        mWindowPictureImage.enabled = false;
    }

    /// <summary>The view out of the level's windows.</summary>
    public void ShowWindowPicture(int piLevel)
    {
        fShow(UWTexture.TextureTypes.VIEWS, piLevel);
    }

    /// <summary>A gravestone's face.</summary>
    public void ShowGravePicture(int piFrame)
    {
        fShow(UWTexture.TextureTypes.TMOBJ, piFrame);
    }

    /// <summary>A picture scroll's cutscene in the view window; false when there is no player for it.</summary>
    public bool ShowScrollPicture(int piCutscene)
    {
        UWIntroPlayer lOPlayer = UWScene.IntroPlayer;
        if (lOPlayer == null || piCutscene < 0) return false;
        lOPlayer.PlayCutscene(piCutscene);
        return true;
    }

    public void HideWindowPicture()
    {
        if (mWindowPictureImage != null) mWindowPictureImage.enabled = false;
    }

    private void fShow(UWTexture.TextureTypes peType, int piIndex)
    {
        if (mWindowPictureImage == null || mOUi.mOUWData == null) return;
        Texture2D lOPicture = UWScreenUi.BuildTexture(mOUi.mOUWData.Textures, peType, piIndex, mOUi.TextureFilterMode, false);
        if (lOPicture == null) return;
        if (mWindowPictureImage.sprite != null)
        {
            Object.Destroy(mWindowPictureImage.sprite.texture);
            Object.Destroy(mWindowPictureImage.sprite);
        }
        mWindowPictureImage.sprite = UWGameUI.fToSprite(lOPicture);
        mWindowPictureImage.enabled = true;
    }
}
