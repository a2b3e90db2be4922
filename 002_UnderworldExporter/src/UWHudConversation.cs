using UnityEngine;
using UWDataImport.UWData;

// The classic screen while a conversation is open: the main frame gives way to the conversation's
// own picture (the partner's side on the left, the panel kept on the right), and the rest of the
// hud reads mbConversationFrame to hold back what the talk covers.
public sealed class UWHudConversation
{
    internal UWHudConversation(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    private readonly UWGameUI mOUi;

    // Whether the conversation's picture stands in for the main frame.
    internal bool mbConversationFrame;

    // The conversation picture, made once and kept while the data stays the same.
    private Sprite mOConversationSprite;
    private UWDataImport.DataImport mOSpriteData;
    private Sprite mOMainSprite;

    internal void SetConversationFrame(bool pbOn)
    {
        mbConversationFrame = pbOn;
        if (mOUi.mMainFrameImage == null || mOUi.mOUWData == null) return;
        if (!pbOn)
        {
            // The wide frame, when one is set, is put back by the next ApplyWideFrame.
            if (mOMainSprite == null || mOMainSprite.texture != mOUi.mOMainTexture) mOMainSprite = UWGameUI.fToSprite(mOUi.mOMainTexture);
            mOUi.mMainFrameImage.sprite = mOMainSprite;
            mOUi.Classic.ApplyWideFrame();
            return;
        }
        if (mOConversationSprite == null || mOSpriteData != mOUi.mOUWData)
        {
            UWTexture lOTexture = mOUi.mOUWData.Textures.GetTextureByType(UWTexture.TextureTypes.CONV, 0);
            if (lOTexture == null) return;
            mOConversationSprite = UWGameUI.fToSprite(UWTextureFactory.FromTexture(lOTexture, mOUi.TextureFilterMode,
                "UWGameUI conversation screen", TextureWrapMode.Clamp));
            mOSpriteData = mOUi.mOUWData;
        }
        mOUi.mMainFrameImage.sprite = mOConversationSprite;
    }
}
