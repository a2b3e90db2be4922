/*
 * Builds and refreshes the classic HUD drawn on the game frame canvas: weapon, paperdoll and
 * armour layers, power gem, flasks, dragons and the wide frame artwork. It also creates the
 * sub-panels it hands work to, each on first access. Building runs in stages: BuildWeapon,
 * BuildWindowPicture and BuildPaperdollAndPanels create the images, and BuildAfterCanvas needs the
 * window picture and the main frame image to exist already. Update pushes the character's current
 * textures into those images each time it runs, and makes a new sprite only when a texture
 * reference changes. Sprites made from textures are kept in a dictionary keyed by texture and
 * destroyed by Release.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UWHudArt = UWDataImport.Presentation.UWHudArt;
using UWPicture = UWDataImport.UWData.UWPicture;
using UWTexture = UWDataImport.UWData.UWTexture;

public sealed class UWClassicHud
{
    readonly UWGameUI mOUi;
    public UWClassicHud(UWGameUI pOUi) { mOUi = pOUi; }
    
    /// <summary>
    /// This reads the frame from mOUi on every call instead of storing it, so it follows whatever
    /// frame mOUi holds at that moment.
    /// </summary>
    RectTransform fFrame() => mOUi.mGameFrame;

    Image mWeaponImage;
    Image mCharBackdropImage, mCharImage;
    Image mHelmetImage, mGlovesImage, mChestImage, mLegsImage, mBootsImage, mPowerGemImage;
    internal Image mHealthFlaskImage, mManaFlaskImage;
    /// <summary>
    /// These hold the last texture pushed into each matching image. fUpdateSprite compares against
    /// them, so an unchanged texture costs no sprite lookup or resize.
    /// </summary>
    Texture2D mPrevWeaponTex, mPrevCharTex, mPrevHelmetTex, mPrevGlovesTex, mPrevChestTex, mPrevLegsTex, mPrevBootsTex, mPrevPowerGemTex, mPrevHealthFlaskTex, mPrevManaFlaskTex;

    /// <summary>
    /// Offsets are in frame pixels from the top-left corner. The top values are passed negated, so
    /// a position below the top edge has a negative Y.
    /// </summary>
    const float wLeftOffset = 52f, wTopOffset = 131f;
    const float charLeftOffset = 260f, charTopOffset = 11f;
    const float helmetArmorLeftOffset = 267f, helmetArmorTopOffset = 10f;
    const float glovesArmorLeftOffset = 261f, glovesArmorTopOffset = 42f;
    const float chestArmorLeftOffset = 262f, chestArmorTopOffset = 22f;
    const float legsArmorLeftOffset = 268f, legsArmorTopOffset = 24f;
    const float bootsArmorLeftOffset = 266f, bootsArmorTopOffset = 66f;
    const float powerGemLeft = 4f, powerGemTop = 139f;
    const float healthFlaskLeft = 248f, manaFlaskLeft = 284f, flaskTop = 125f;

    internal void BuildWeapon()
    {
        // natural pixel size, no added 2x weapon scale, placed top-left in that same pixel space
        mWeaponImage = UWUiKit.CreateFrameImage(fFrame(), "Weapon", wLeftOffset, -wTopOffset);
        UWWeaponFilterUI.Apply(mWeaponImage);
        UWClassicWide.Attach(fFrame(), null);
        UWClassicWide.InHole((RectTransform)mWeaponImage.transform);
    }

    internal void BuildWindowPicture()
    {
        Pictures.Build();
        if (Pictures.mWindowPictureImage != null) UWClassicWide.InHole((RectTransform)Pictures.mWindowPictureImage.transform);
    }

    internal void BuildPaperdollAndPanels()
    {
        // The backdrop shares the body's position and is tinted black. Update resizes it to match
        // the body image each time.
        mCharBackdropImage = UWUiKit.CreateFrameImage(fFrame(), "CharBackdrop", charLeftOffset, -charTopOffset, 1f, 1f, UnityEngine.Color.black);
        mCharImage = UWUiKit.CreateFrameImage(fFrame(), "CharBody", charLeftOffset, -charTopOffset);
        mHelmetImage = UWUiKit.CreateFrameImage(fFrame(), "Helmet", helmetArmorLeftOffset, -helmetArmorTopOffset);
        mGlovesImage = UWUiKit.CreateFrameImage(fFrame(), "Gloves", glovesArmorLeftOffset, -glovesArmorTopOffset);
        mLegsImage = UWUiKit.CreateFrameImage(fFrame(), "Legs", legsArmorLeftOffset, -legsArmorTopOffset);
        mChestImage = UWUiKit.CreateFrameImage(fFrame(), "Chest", chestArmorLeftOffset, -chestArmorTopOffset);
        mBootsImage = UWUiKit.CreateFrameImage(fFrame(), "Boots", bootsArmorLeftOffset, -bootsArmorTopOffset);
        mPowerGemImage = UWUiKit.CreateFrameImage(fFrame(), "PowerGem", powerGemLeft, -powerGemTop);
        mHealthFlaskImage = UWUiKit.CreateFrameImage(fFrame(), "HealthFlask", healthFlaskLeft, -flaskTop);
        mManaFlaskImage = UWUiKit.CreateFrameImage(fFrame(), "ManaFlask", manaFlaskLeft, -flaskTop);
        Inventory.BuildBackpackSlots();
        Inventory.BuildContainerView();
        Inventory.BuildEquipmentSlots();
        MessageLog.Build();
    }

    internal void BuildAfterCanvas()
    {
        // There are no null checks here, so BuildWindowPicture must already have created the
        // window picture and the main frame image must be set. The picture is then placed at the
        // main frame image's sibling position and hidden until something enables it.
        Pictures.mWindowPictureImage.transform.SetSiblingIndex(mOUi.mMainFrameImage.transform.GetSiblingIndex());
        Pictures.mWindowPictureImage.enabled = false;
        Compass.Build();
        // The dragons get GetDragonSprite as their sprite source, so their sprites come from the
        // per-index cache below.
        Dragons = new UWHudDragons(fFrame(), GetDragonSprite);
        Options.Build();
        Commands.Build();
    }

    // an image on the frame canvas pivot-centred on (centerX, centerTopY)
    internal Image fCreateCenterPivotImage(string psName, float pfCenterX, float pfCenterTopY, float pfWidth, float pfHeight)
    {
        // The image is anchored to the frame's top-left with a centred pivot, so pfCenterTopY is
        // measured downward and the image extends half its size each way. For example, centre
        // (100, 40) with size 20x10 spans x 90..110 and 35..45 below the top.
        GameObject lOObj = new GameObject(psName, typeof(RectTransform), typeof(Image));
        lOObj.transform.SetParent(fFrame(), false);
        RectTransform lORect = (RectTransform)lOObj.transform;
        lORect.anchorMin = new Vector2(0f, 1f);
        lORect.anchorMax = new Vector2(0f, 1f);
        lORect.pivot = new Vector2(0.5f, 0.5f);
        lORect.anchoredPosition = new Vector2(pfCenterX, -pfCenterTopY);
        lORect.sizeDelta = new Vector2(pfWidth, pfHeight);
        return lOObj.GetComponent<Image>();
    }

    internal Image fCreateScrollArrowPlaceholder(string psName, float pfRightX)
    {
        // The pivot is bottom-right, so the 8x8 square ends at pfRightX and its bottom edge sits
        // 80 pixels below the frame top. It is translucent, ignores raycasts and starts inactive,
        // so a caller must activate it.
        GameObject lOObj = new GameObject(psName, typeof(RectTransform), typeof(Image));
        lOObj.transform.SetParent(fFrame(), false);
        RectTransform lORect = (RectTransform)lOObj.transform;
        lORect.anchorMin = new Vector2(0f, 1f);
        lORect.anchorMax = new Vector2(0f, 1f);
        lORect.pivot = new Vector2(1f, 0f);
        lORect.anchoredPosition = new Vector2(pfRightX, -80);
        lORect.sizeDelta = new Vector2(8f, 8f);
        Image lOImage = lOObj.GetComponent<Image>();
        lOImage.color = new Color(1f, 1f, 1f, 0.4f);
        lOImage.raycastTarget = false;
        lOObj.SetActive(false);
        return lOImage;
    }

    /// <summary>
    /// The build steps must have run first, because mWeaponImage and the paperdoll images are used
    /// without null checks.
    /// </summary>
    internal void Update()
    {
        UWCharacter lOCharacter = mOUi.mCharacter;
        // The weapon image is active only while DrawWeapon is true, and its sprite and position
        // are updated only then.
        mWeaponImage.gameObject.SetActive(lOCharacter.Weapon.DrawWeapon);
        if (lOCharacter.Weapon.DrawWeapon)
        {
            UWDataImport.UWData.WeaponCoordinate lOOffset = lOCharacter.Weapon.GetWeaponOffset();
            fUpdateSprite(mWeaponImage, lOCharacter.Weapon.CurrentWeaponTexture, ref mPrevWeaponTex);
            mWeaponImage.transform.AsRect().sizeDelta = lOCharacter.Weapon.CurrentWeaponSize;
            // The unready part of the weapon's height lowers it. With offset Y 0, height 60 and
            // ready time 0.5, the top is -131 - 30 = -161. At ready time 1 it sits at -131 plus
            // offset Y.
            float lfWeaponTop = -wTopOffset + lOOffset.Y - lOCharacter.Weapon.CurrentWeaponSize.y * (1f - lOCharacter.Weapon.CurrentReadyWeaponTime);
            // The horizontal position adds the weapon's own offset and the sway offset to the
            // fixed left position.
            mWeaponImage.transform.AsRect().anchoredPosition = new Vector2(wLeftOffset + lOOffset.X + mOUi.WeaponSway.Offset(), lfWeaponTop);
        }
        fUpdateSprite(mCharImage, lOCharacter.Paperdoll.CharTexture, ref mPrevCharTex);
        // This runs after the body sprite may have resized the body image, so the black backdrop
        // tracks the current body size.
        fMatchSize(mCharBackdropImage, mCharImage);
        fUpdateSprite(mHelmetImage, lOCharacter.Paperdoll.HelmetTexture, ref mPrevHelmetTex);
        fUpdateSprite(mGlovesImage, lOCharacter.Paperdoll.GlovesTexture, ref mPrevGlovesTex);
        fUpdateSprite(mChestImage, lOCharacter.Paperdoll.ChestArmorTexture, ref mPrevChestTex);
        fUpdateSprite(mLegsImage, lOCharacter.Paperdoll.LegsArmorTexture, ref mPrevLegsTex);
        fUpdateSprite(mBootsImage, lOCharacter.Paperdoll.BootsTexture, ref mPrevBootsTex);
        fUpdateSprite(mPowerGemImage, lOCharacter.Weapon.PowerGemTexture, ref mPrevPowerGemTex);
        fUpdateSprite(mHealthFlaskImage, lOCharacter.Flasks.HealthFlaskTexture, ref mPrevHealthFlaskTex);
        fUpdateSprite(mManaFlaskImage, lOCharacter.Flasks.ManaFlaskTexture, ref mPrevManaFlaskTex);
        Inventory.Update();
        MessageLog.Refresh();
        Panel.Update();
        Panel.fRefreshStatsIfChanged();
        Compass.Update();
        Map.Update();
        fUpdateDragons();
    }

    internal UWHudDragons Dragons { get; private set; }
    bool mbDragonsHidden;
    const int CoverVitality = 16;

    void fUpdateDragons()
    {
        if (Dragons == null) return;
        bool lbHidden = false;
        if (lbHidden != mbDragonsHidden)
        {
            mbDragonsHidden = lbHidden;
            Dragons.SetVisible(!lbHidden);
        }
        // While a conversation or the map is shown, the method returns here, before the damage
        // check, so Dragons.Tick does not run.
        if (Conversation.mbConversationFrame || Map.IsMapVisible) return;
        UWCharacter lOCharacter = mOUi.mCharacter;
        if (lOCharacter != null)
        {
            int liTakenDamage = lOCharacter.Vitals.TakeDamageThisTick();
            // A hit makes the request when it exceeds a quarter of max HP, or when HP is below
            // CoverVitality (16). With MaxHP 60, 16 damage gives 64 > 60 and requests; 15 damage
            // gives exactly 60 and does not, unless HP is already under 16.
            if (liTakenDamage > 0)
                if (liTakenDamage * 4 > lOCharacter.Vitals.MaxHP || lOCharacter.Vitals.CurrentHP < CoverVitality)
                    UWHudDragons.Request(3);
        }
        Dragons.Tick();
    }

    /// <summary>
    /// Results are cached per index, including null for a missing, throwing or zero-sized texture,
    /// so a failed lookup is never retried. Sprites use a top-left pivot and one pixel per unit.
    /// </summary>
    internal Sprite GetDragonSprite(int piIndex)
    {
        if (mODragonSprites.TryGetValue(piIndex, out Sprite lOCached)) return lOCached;
        UWTexture lOTexture = null;
        // Any exception from the lookup is treated as a missing texture.
        try { lOTexture = mOUi.mOUWData.Textures.GetTextureByType(UWTexture.TextureTypes._GenericObject, piIndex); }
        catch { lOTexture = null; }
        if (lOTexture == null || lOTexture.Width <= 0 || lOTexture.Height <= 0)
        {
            mODragonSprites[piIndex] = null;
            return null;
        }
        Texture2D lOTexture2D = UWTextureFactory.FromTexture(lOTexture, mOUi.TextureFilterMode, "UWGameUI dragon " + piIndex, TextureWrapMode.Clamp);
        Sprite lOSprite = Sprite.Create(lOTexture2D, new Rect(0, 0, lOTexture2D.width, lOTexture2D.height), new Vector2(0.0f, 1f), 1f);
        mODragonSprites[piIndex] = lOSprite;
        return lOSprite;
    }

    void fUpdateSprite(Image pOImage, Texture2D pOTexture, ref Texture2D pOCached)
    {
        // A null texture keeps the current sprite and size, and the texture used last time is
        // skipped.
        if (pOTexture == null || pOTexture == pOCached) return;
        pOCached = pOTexture;
        pOImage.sprite = fSpriteOf(pOTexture);
        // The image takes the texture's pixel size, so it matches the frame's pixel space.
        pOImage.transform.AsRect().sizeDelta = new Vector2(pOTexture.width, pOTexture.height);
    }

    readonly Dictionary<Texture2D, Sprite> mOSpritesByTexture = new Dictionary<Texture2D, Sprite>();
    readonly List<Texture2D> mOGoneTextures = new List<Texture2D>();

    Sprite fSpriteOf(Texture2D pOTexture)
    {
        // A cached entry whose sprite was destroyed falls through here and is replaced below.
        if (mOSpritesByTexture.TryGetValue(pOTexture, out Sprite lOCached) && lOCached != null) return lOCached;
        // prune sprites whose texture was destroyed
        foreach (KeyValuePair<Texture2D, Sprite> lORow in mOSpritesByTexture)
            if (lORow.Key == null) mOGoneTextures.Add(lORow.Key);
        // Unity reports destroyed textures as equal to null, so their entries are collected above
        // and their sprites are destroyed and removed here. The scratch list is reused and cleared
        // after each pass.
        foreach (Texture2D lOGone in mOGoneTextures)
        {
            if (mOSpritesByTexture[lOGone] != null) UnityEngine.Object.Destroy(mOSpritesByTexture[lOGone]);
            mOSpritesByTexture.Remove(lOGone);
        }
        mOGoneTextures.Clear();
        Sprite lOSprite = UWGameUI.fToSprite(pOTexture);
        mOSpritesByTexture[pOTexture] = lOSprite;
        return lOSprite;
    }

    internal void Release()
    {
        // This destroys every sprite made through fSpriteOf and empties that cache, so the next
        // fSpriteOf call for any texture makes a new sprite.
        foreach (Sprite lOSprite in mOSpritesByTexture.Values)
            if (lOSprite != null) UnityEngine.Object.Destroy(lOSprite);
        mOSpritesByTexture.Clear();
    }

    static void fMatchSize(Image pOTarget, Image pOSource)
    {
        // Only the size is copied; the target's position is untouched.
        pOTarget.transform.AsRect().sizeDelta = pOSource.transform.AsRect().sizeDelta;
    }

    // sets pOTarget's Image to the static sprite at (peType, piIndex)
    internal void fSetStaticSprite(Transform pOTarget, UWTexture.TextureTypes peType, int piIndex)
    {
        Image lOImage = pOTarget != null ? pOTarget.GetComponent<Image>() : null;
        // The texture is looked up even when the target has no Image, and a missing Image or
        // texture makes the call do nothing. The texture uses Repeat wrap, unlike the Clamp used
        // for the dragon and wide-frame textures.
        UWTexture lOTexture = mOUi.mOUWData.Textures.GetTextureByType(peType, piIndex);
        if (lOImage == null || lOTexture == null) return;
        lOImage.sprite = UWGameUI.fToSprite(UWTextureFactory.FromTexture(lOTexture, mOUi.TextureFilterMode, "UWGameUI." + peType + "_" + piIndex, TextureWrapMode.Repeat));
    }

      internal void ApplyWideFrame()
      {
          // Nothing happens until the main frame image, the data and the main texture are all set.
          if (mOUi.mMainFrameImage == null || mOUi.mOUWData == null || mOUi.mOMainTexture == null) return;
          // conversations always use the 320-wide card
          if (Conversation.mbConversationFrame) { miWideExtraShown = -1; return; }
          int liExtra = UWClassicWide.Extra;
           // Work is skipped when the extra width is unchanged and either no extra width is shown
           // or the colour-vision version still matches. A colour-vision change alone rebuilds a
           // wide frame.
           if (liExtra == miWideExtraShown && (liExtra <= 0 || miWideColourShown == UWColourVision.Version)) return;
           miWideExtraShown = liExtra;
          // The background image is shown only with the plain frame.
          if (mOUi.mBackgroundImage != null) mOUi.mBackgroundImage.enabled = liExtra <= 0;
          // The plain sprite is made once from the main texture and then reused.
          if (liExtra <= 0) { if (mOMainSprite == null) mOMainSprite = UWGameUI.fToSprite(mOUi.mOMainTexture); mOUi.mMainFrameImage.sprite = mOMainSprite; return; }
          // rebuild also when switching between different wide amounts
          if (mOWideSprite != null) { UnityEngine.Object.Destroy(mOWideSprite.texture); UnityEngine.Object.Destroy(mOWideSprite); }
          // The picture is cached per extra amount, so a colour-only change rebuilds just the
          // texture and sprite from the same picture.
          if (mOWidePicture == null || miWidePictureExtra != liExtra) { mOWidePicture = UWHudArt.BuildClassicWideFrame(mOUi.mOUWData.Textures, liExtra).Picture; miWidePictureExtra = liExtra; }
          Texture2D lOWideTexture = UWTextureFactory.FromPictureKeepingColours(mOWidePicture, mOUi.TextureFilterMode, TextureWrapMode.Clamp, "UWGameUI classic wide " + liExtra);
          miWideColourShown = UWColourVision.Version;
          mOWideSprite = UWGameUI.fToSprite(lOWideTexture);
          mOUi.mMainFrameImage.sprite = mOWideSprite;
      }
      /// <summary>
      /// miWideExtraShown starts at 0, so a first call with no extra width returns at the unchanged
      /// check without setting the frame sprite.
      /// </summary>
      int miWideExtraShown, miWidePictureExtra = -1, miWideColourShown = -1;
      Sprite mOWideSprite;
      Sprite mOMainSprite;
      UWPicture mOWidePicture;

    UWHudCompass mOHudCompass;
    /// <summary>
    /// Each sub-panel is created on first access, kept for later calls, and built with the same
    /// UWGameUI.
    /// </summary>
    internal UWHudCompass Compass => mOHudCompass ?? (mOHudCompass = new UWHudCompass(mOUi));

    UWHudConversation mOHudConversation;
    internal UWHudConversation Conversation => mOHudConversation ?? (mOHudConversation = new UWHudConversation(mOUi));

    UWHudMessageLog mOHudMessageLog;
    internal UWHudMessageLog MessageLog => mOHudMessageLog ?? (mOHudMessageLog = new UWHudMessageLog(mOUi));
    readonly System.Collections.Generic.Dictionary<int, UnityEngine.Sprite> mODragonSprites = new System.Collections.Generic.Dictionary<int, UnityEngine.Sprite>();

      internal UWHudInventory Inventory => mOHudInventory ?? (mOHudInventory = new UWHudInventory(mOUi));
      UWHudInventory mOHudInventory;

    UWHudRunes mOHudRunes;
    internal UWHudRunes Runes => mOHudRunes ?? (mOHudRunes = new UWHudRunes(mOUi));

    UWHudMap mOHudMap;
      internal UWHudMap Map => mOHudMap ?? (mOHudMap = new UWHudMap(mOUi));

    UWAutomapPictures mOAutomapPictures;
    internal UWAutomapPictures AutomapPictures => mOAutomapPictures ?? (mOAutomapPictures = new UWAutomapPictures(mOUi));

    UWHudPanel mOHudPanel;
      internal UWHudPanel Panel => mOHudPanel ?? (mOHudPanel = new UWHudPanel(mOUi));

      internal UWHudCommands Commands => mOHudCommands ?? (mOHudCommands = new UWHudCommands(mOUi));
      UWHudCommands mOHudCommands;
      internal UWHudPictures Pictures => mOHudPictures ?? (mOHudPictures = new UWHudPictures(mOUi));
      UWHudPictures mOHudPictures;
      internal UWHudOptions Options => mOHudOptions ?? (mOHudOptions = new UWHudOptions(mOUi));
      /// <summary>
      /// This reads the field instead of Options, so checking it never creates the options panel.
      /// </summary>
      public bool IsOptionsOpen => mOHudOptions != null && mOHudOptions.IsOpen;
      UWHudOptions mOHudOptions;
}
