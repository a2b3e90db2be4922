/*
 * Builds the UW2 game screen's fixed pieces (message scroll, compass, power gem, eyes, command
 * bar) from imported pictures and runs the screen's per-frame input, page-turn and pointer logic.
 * Every picture uploaded through fPicture, fPictureOf or fScreenWithView is recorded in mOOwned
 * and registered with a closure that rebuilds its bytes, so fUpdateColours can reupload all of
 * them when UWColourVision.Version changes. Update hands each frame to the first handler that
 * claims it and, on most paths, ends by choosing the pointer picture. Panel clicks are turned into
 * 320 by 200 coordinates counted from the top, then matched against fixed rectangles. Page turns
 * between inventory, statistics and runes advance one step every eighth of a second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public sealed partial class UWGameScreenUw2 : MonoBehaviour
{
    private void fBuildScroll()
    {
        // The paper colour is entry 113 of palette 0; without palettes, or without that palette,
        // it stays black.
        UWDataImport.UWData.UWPalette oPalette = mOData.Palettes != null ? mOData.Palettes.GetPalette(0) : null;
        Color sPaper = Color.black;
        if (oPalette != null)
        {
            UWDataImport.UWData.UWColor32 sPale = oPalette.GetUWColor(113);
            sPaper = new Color32(sPale.R, sPale.G, sPale.B, 255);
        }

        // The paper covers 208 by 29 pixels starting 16 from the left and 169 from the top; the y
        // offset is passed already negated, unlike fImageIn, which negates it itself.
        RectTransform oPaper = UWUiKit.CreateFrameImage(mOFrame, "ScrollPaper", 16, -169, 208, 29, sPaper).rectTransform;
        UWClassicWide.Widened(oPaper);

        // The text image sits at the paper's top-left corner with no texture yet, starts disabled,
        // and ignores raycasts so clicks on the scroll reach the panel logic.
        GameObject oText = new GameObject("ScrollText", typeof(RectTransform), typeof(RawImage));
        oText.transform.SetParent(mOFrame, false);
        RectTransform oTextRect = (RectTransform)oText.transform;
        oTextRect.anchorMin = new Vector2(0, 1);
        oTextRect.anchorMax = new Vector2(0, 1);
        oTextRect.pivot = new Vector2(0, 1);
        oTextRect.anchoredPosition = new Vector2(16, -169);
        mOLogText = oText.GetComponent<RawImage>();
        mOLogText.raycastTarget = false;
        mOLogText.enabled = false;

        // Ten edge sprites, each cut from the top of its strip and at most 29 rows tall to match
        // the paper; a missing strip leaves a null entry.
        mOEdges = new Sprite[10];
        for (int i = 0; i < mOEdges.Length; i++)
        {
            Texture2D oStrip = fPicture(UWDataImport.UWData.UWTexture.TextureTypes.SCROLL_EDGES, i, false);
            mOEdges[i] = oStrip != null ? fSprite(oStrip, 0, 0, oStrip.width, Mathf.Min(oStrip.height, 29)) : null;
        }
        // The 4-pixel edges flank the paper exactly: the left one ends at 16 where the paper
        // starts, the right one starts at 224, which is 16 plus 208.
        mOEdgeLeft = fImage("ScrollEdgeLeft", 12, 169, 4, 29, null);
        mOEdgeRight = fImage("ScrollEdgeRight", 224, 169, 4, 29, null);
        fApplyEdges();
    }

    private void fBuildCompass()
    {
        // One slot for each of the first four compass pictures plus one per needle X position,
        // loaded by index in order; missing pictures leave null sprites.
        mOCompassPictures = new Sprite[4 + UWDataImport.UWData.UWClassicLayoutUw2.Compass.NeedleX.Length];
        for (int i = 0; i < mOCompassPictures.Length; i++)
        {
            mOCompassPictures[i] = fWholeSprite(fPicture(UWDataImport.UWData.UWTexture.TextureTypes.COMPASS, i, false));
        }
        // Face and needle start at 1 by 1 with no sprite, so fImageIn leaves them disabled until a
        // sprite is placed on them.
        mOCompassFace = fImage("CompassFace", 94, 148, 1, 1, null);
        mOCompassNeedle = fImage("CompassNeedle", 0, 0, 1, 1, null);
        // Only the power gem is loaded with transparency on; the other pictures here are opaque.
        Sprite oGem = fWholeSprite(fPicture(UWDataImport.UWData.UWTexture.TextureTypes.POWER_GEM, 0, true));
        mOPowerGem = fImage("PowerGem", 113, 151, fWidth(oGem), fHeight(oGem), oGem);
        Sprite oEyes = fWholeSprite(fPicture(UWDataImport.UWData.UWTexture.TextureTypes.EYES, 0, false));
        mOEyes = fImage("Eyes", 110, 4, fWidth(oEyes), fHeight(oEyes), oEyes);
        // The resting eyes sprite is kept so the eyes can be set back to it.
        msEyesRest = oEyes;
    }

    private void fBuildCommands()
    {
        Sprite oBar = fWholeSprite(fPicture(UWDataImport.UWData.UWTexture.TextureTypes.COMMAND_BUTTONS, 0, false));
        mOCommandBar = fImage("CommandBar", 243, 171, fWidth(oBar), fHeight(oBar), oBar);
        mOBarPlain = oBar;
        // The open bar is picture 2 of the option buttons; the plain bar is kept alongside it so
        // the two can be swapped on the same image.
        mOBarOpen = fWholeSprite(fPicture(UWDataImport.UWData.UWTexture.TextureTypes.OPTION_BUTTONS, 2, false));
        Texture2D oIcons = fPicture(UWDataImport.UWData.UWTexture.TextureTypes.COMMAND_BUTTONS, 1, false);
        mOLitIcons = new Sprite[6];
        // Picture 1 of the command buttons is cut into six lit icons; if it is missing, the loop
        // does not run and every entry stays null.
        for (int i = 0; oIcons != null && i < mOLitIcons.Length; i++)
        {
            RectInt rectIcon = fIconRect(i, oIcons.width, oIcons.height);
            // A rectangle clipped to zero or less by a small texture yields a null icon instead of
            // an invalid sprite.
            mOLitIcons[i] = rectIcon.width > 0 && rectIcon.height > 0 ? fSprite(oIcons, rectIcon.x, rectIcon.y, rectIcon.width, rectIcon.height) : null;
        }
        mOIconLit = fImage("CommandLit", 0, 0, 1, 1, null);
        mOIconLit.enabled = false;
    }

    /// <summary>
    /// Icons lie in a grid of three columns of 26 by 15 cells, counted from the top; for example
    /// icon 4 is column 1, row 1, so x is 26 and y is 15. Width and height are clipped to what the
    /// texture has left and can reach zero or below.
    /// </summary>
    private static RectInt fIconRect(int piIcon, int piWidth, int piHeight)
    {
        int iX = (piIcon % 3) * 26;
        int iY = (piIcon / 3) * 15;
        return new RectInt(iX, iY, Mathf.Min(26, piWidth - iX), Mathf.Min(15, piHeight - iY));
    }

    /// <summary>
    /// Uploads the main screen with its hole, records it for destruction bookkeeping and registers
    /// it so a colour-vision change rebuilds the same bytes.
    /// </summary>
    private Texture2D fScreenWithView(UWDataImport.UWData.UWTexture pOMain)
    {
        return fFollowColours(fOwn(UWTextureFactory.Upload(fScreenWithViewBytes(pOMain), pOMain.Width, pOMain.Height, FilterMode.Point, TextureWrapMode.Clamp, "UW2 game screen", false)),
            () => fScreenWithViewBytes(pOMain));
    }

    private static byte[] fScreenWithViewBytes(UWDataImport.UWData.UWTexture pOMain)
    {
        // The pixels come back as four bytes per pixel, and the loops below index them with the
        // bottom row first.
        byte[] baPixel = UWDataImport.Presentation.UWUploadPixels.FromTexture(pOMain, UWColourVision.Filter);
        int iWidth = pOMain.Width;
        int iHeight = pOMain.Height;
        // Every pixel is first made fully opaque, whatever transparency the conversion produced.
        for (int i = 3; i < baPixel.Length; i += 4)
        {
            baPixel[i] = 255;
        }
        // Top-down rows 17 to 143 and columns from ClearPointerSize up to 223 are then made fully
        // transparent; the source must be at least 224 wide and 144 tall.
        for (int iY = 17; iY < 144; iY++)
        {
            // Rows are flipped because the buffer starts at the bottom: in a 200-row screen, top
            // row 17 is buffer row 182.
            int iRowBase = (iHeight - 1 - iY) * iWidth;
            for (int iX = ClearPointerSize; iX < 224; iX++)
            {
                int iInBase = (iRowBase + iX) * 4;
                baPixel[iInBase + 0] = 0;
                baPixel[iInBase + 1] = 0;
                baPixel[iInBase + 2] = 0;
                baPixel[iInBase + 3] = 0;
            }
        }
        return baPixel;
    }

    /// <summary>
    /// A null texture is not registered; each call adds an entry, so one texture registered twice
    /// is reuploaded twice.
    /// </summary>
    private Texture2D fFollowColours(Texture2D pOTexture, Func<byte[]> pFBytes)
    {
        if (pOTexture != null)
        {
            mOColourFollowers.Add(new KeyValuePair<Texture2D, Func<byte[]>>(pOTexture, pFBytes));
        }
        return pOTexture;
    }

    private void fUpdateColours()
    {
        // Nothing to do while the shown version matches the current one.
        if (miColoursShown == UWColourVision.Version)
        {
            return;
        }
        // A negative stored version means the textures were just built with the current filter, so
        // that first call only records the version.
        bool bFirst = miColoursShown < 0;
        miColoursShown = UWColourVision.Version;
        if (bFirst)
        {
            return;
        }
        foreach (KeyValuePair<Texture2D, Func<byte[]>> oPair in mOColourFollowers)
        {
            // A destroyed texture compares equal to null in Unity and is skipped.
            if (oPair.Key == null)
            {
                continue;
            }
            byte[] baPixels = oPair.Value();
            // Bytes are reuploaded only when they fill the texture exactly, at four bytes per
            // pixel.
            if (baPixels != null && baPixels.Length == oPair.Key.width * oPair.Key.height * 4)
            {
                UWTextureFactory.Reupload(oPair.Key, baPixels);
            }
        }
        // After the reupload the scaled cursors are released as well.
        fReleaseScaledCursors();
    }

    private Texture2D fPicture(UWDataImport.UWData.UWTexture.TextureTypes peType, int piIndex, bool pbTransparent)
    {
        // Returns null when there are no textures, the picture is not found, it has no palette
        // indices, or either size is zero or negative.
        UWDataImport.UWData.UWTexture oTexture = mOData.Textures != null ? mOData.Textures.Find(peType, piIndex) : null;
        if (oTexture == null || oTexture.PaletteIndices == null || oTexture.Width <= 0 || oTexture.Height <= 0)
        {
            return null;
        }
        return fPictureOf(oTexture, pbTransparent, "UW2 " + peType + " " + piIndex);
    }

    private Texture2D fPictureOf(UWDataImport.UWData.UWTexture pOPicture, bool pbTransparent, string psName)
    {
        // Same upload, ownership and colour-following path as fScreenWithView, with the
        // transparency choice kept in the closure for later rebuilds.
        return fFollowColours(fOwn(UWTextureFactory.Upload(fPictureBytes(pOPicture, pbTransparent), pOPicture.Width, pOPicture.Height, FilterMode.Point, TextureWrapMode.Clamp, psName, false)),
            () => fPictureBytes(pOPicture, pbTransparent));
    }

    private static byte[] fPictureBytes(UWDataImport.UWData.UWTexture pOPicture, bool pbTransparent)
    {
        return UWDataImport.Presentation.UWUploadPixels.FromTextureWhole(pOPicture, UWColourVision.Filter, pbTransparent);
    }

    /// <summary>
    /// Records each uploaded texture in mOOwned; a failed upload returns null and is not recorded.
    /// </summary>
    private Texture2D fOwn(Texture2D pOTexture)
    {
        if (pOTexture != null)
        {
            mOOwned.Add(pOTexture);
        }
        return pOTexture;
    }

    private static Sprite fWholeSprite(Texture2D pOTexture)
    {
        // A missing texture gives a null sprite, which the image helpers treat as hidden.
        return pOTexture != null ? fSprite(pOTexture, 0, 0, pOTexture.width, pOTexture.height) : null;
    }

    // The rectangle is given from the top, the texture's rows run from the bottom.
    private static Sprite fSprite(Texture2D pOTexture, int piX, int piTop, int piWidth, int piHeight)
    {
        // For example, in a 40-row texture a piece 29 rows high taken from the top starts at
        // texture row 11. The centred pivot and one pixel per unit make the sprite's size equal
        // its pixel size.
        Rect sRect = new Rect(piX, pOTexture.height - piTop - piHeight, piWidth, piHeight);
        return Sprite.Create(pOTexture, sRect, new Vector2(0.5f, 0.5f), 1f);
    }

    private static float fWidth(Sprite pOSprite)
    {
        // A missing sprite still reports 1 by 1, so the image gets a non-zero size.
        return pOSprite != null ? pOSprite.rect.width : 1f;
    }

    private static float fHeight(Sprite pOSprite)
    {
        return pOSprite != null ? pOSprite.rect.height : 1f;
    }

    private UnityEngine.UI.Image fImage(string psName, float pfLeft, float pfTop, float pfWidth, float pfHeight, Sprite pOSprite)
    {
        return fImageIn(mOFrame, psName, pfLeft, pfTop, pfWidth, pfHeight, pOSprite);
    }

    /// <summary>
    /// Positions are given with y counted down from the top and are negated for CreateFrameImage;
    /// the white tint leaves sprite colours as they are, and an image without a sprite starts
    /// disabled.
    /// </summary>
    private static UnityEngine.UI.Image fImageIn(RectTransform pOParent, string psName, float pfLeft, float pfTop, float pfWidth, float pfHeight, Sprite pOSprite)
    {
        UnityEngine.UI.Image oImage = UWUiKit.CreateFrameImage(pOParent, psName, pfLeft, -pfTop, pfWidth, pfHeight, Color.white);
        oImage.sprite = pOSprite;
        oImage.enabled = pOSprite != null;
        return oImage;
    }

    /// <summary>
    /// Swaps the sprite and resizes the image to the sprite's pixel size divided by pixelsPerUnit;
    /// a null sprite hides the image and leaves its rectangle unchanged.
    /// </summary>
    private static void fPlace(UnityEngine.UI.Image pOImage, Sprite pOSprite, float pfLeft, float pfTop)
    {
        pOImage.sprite = pOSprite;
        pOImage.enabled = pOSprite != null;
        if (pOSprite != null)
        {
            UWUiKit.SetRect(pOImage.rectTransform, pfLeft, -pfTop, pOSprite.rect.width / pOSprite.pixelsPerUnit, pOSprite.rect.height / pOSprite.pixelsPerUnit);
        }
    }

    /// <summary>
    /// A black bar anchored to one vertical edge (pfEdge 0 for left, 1 for right) spanning the full
    /// height; with both offsets zero it starts zero wide.
    /// </summary>
    private static RectTransform fCreateSideBar(string psName, RectTransform pOParent, float pfEdge)
    {
        RectTransform oBar = (RectTransform)UWUiKit.CreateFrameImage(pOParent, psName, 0, 0, 0, 0, Color.black).transform;
        oBar.anchorMin = new Vector2(pfEdge, 0);
        oBar.anchorMax = new Vector2(pfEdge, 1);
        oBar.pivot = new Vector2(pfEdge, 0.5f);
        oBar.anchoredPosition = Vector2.zero;
        oBar.offsetMin = Vector2.zero;
        oBar.offsetMax = Vector2.zero;
        return oBar;
    }

    /// <summary>
    /// The horizontal counterpart: anchored to the bottom or top edge by pfEdge, full width, and
    /// zero tall until sized.
    /// </summary>
    private static RectTransform fCreateBar(string psName, RectTransform pOParent, float pfEdge)
    {
        RectTransform oBar = (RectTransform)UWUiKit.CreateFrameImage(pOParent, psName, 0, 0, 0, 0, Color.black).transform;
        oBar.anchorMin = new Vector2(0, pfEdge);
        oBar.anchorMax = new Vector2(1, pfEdge);
        oBar.pivot = new Vector2(0.5f, pfEdge);
        oBar.anchoredPosition = Vector2.zero;
        oBar.sizeDelta = Vector2.zero;
        return oBar;
    }

    private static bool IsClassicScheme
    {
        // The classic scheme is in use unless the policy keeps the classic screen only under the
        // map.
        get { return !UWControlScheme.Ui.Policy.ClassicScreenOnlyUnderMap; }
    }

    private bool IsClassicShown
    {
        // The classic screen also shows while the options are open, even under the modern scheme.
        get { return IsClassicScheme || mbOptionsOpen; }
    }

    public static bool IsModernScheme
    {
        get { return !IsClassicScheme; }
    }

    private void Update()
    {
        // Colours are checked first, so a filter change shows even during cutscenes.
        fUpdateColours();
        // Gathers every text prompt that may be open so UWControls can be told keys are being
        // typed.
        bool bTyping = miTypingSlot != 0 || UWMapScreenUw2.IsWriting || UWConversationScreenUw2.IsTyping
            || (mOCountAsk != null && mOCountAsk.IsAsking)
            || UWKitRows.IsTyping || UWHelpWindow.BlocksGameKeys || UWDebugTools.IsTyping
            || (mOYesNo != null && mOYesNo.IsOpen);
        UWControls.SetTextEntryActive(bTyping);
        // During a cutscene only colours and text-entry state are updated; the pointer is left
        // alone.
        if (IsCutscenePlaying)
        {
            return;
        }
        // Paging and the yes/no box take the whole frame but still keep the pointer current.
        if (fUpdatePaging() || fUpdateYesNo())
        {
            fUpdatePointer();
            return;
        }
        if (mOCountAsk != null)
        {
            // The asking state is read before Update, so the frame in which the count prompt
            // closes is still consumed.
            bool bWasAsking = mOCountAsk.IsAsking;
            mOCountAsk.Update();
            if (bWasAsking)
            {
                fUpdatePointer();
                return;
            }
        }
        // Without a canvas root the options are closed and nothing else runs.
        if (mOCanvasRoot == null)
        {
            fCloseOptions();
            return;
        }
        fFollowModal();
        if (mbOptionsOpen)
        {
            fOptionsInput();
            fUpdatePointer();
            return;
        }
        // Conversation and map input return without updating the pointer.
        if (fConversationInput() || fMapInput())
        {
            return;
        }
        if (!IsClassicScheme && fModernMenuKeys())
        {
            return;
        }
        if (fOptionShortcuts())
        {
            return;
        }
        // Under the modern scheme fModernKeys handles everything left, and the classic path below
        // is skipped.
        if (!IsClassicScheme)
        {
            fModernKeys();
            return;
        }
        UWModernPointer.Release();
        if (fEndTargetSpellOnFrame())
        {
            fSlide();
            fUpdatePointer();
            return;
        }
        // Command choice and inventory presses are skipped while a roaming sight runs; inventory
        // presses are also skipped while the player is paralysed or asleep in the void.
        if (!UWRoamingSight.IsAnyRunning)
        {
            fChooseCommand();
            if (!UWVitalsUw2.PlayerParalysed && !UWVitalsUw2.PlayerAsleepInVoid)
            {
                fFollowInventoryPress();
            }
        }
        // On the classic path, panel clicks, page sliding and the pointer run every frame that
        // reaches here.
        fClickPanel();
        fSlide();
        fUpdatePointer();
    }

    // A click outside the view while a spell waits for its target: an item in
    // the inventory takes it, anything else lets the spell go.
    private bool fEndTargetSpellOnFrame()
    {
        Mouse oMouse = UWMouseButtons.GameMouse;
        if (UWAttackUw2.Current == null || !UWAttackUw2.Current.IsTargetSpellWaiting || oMouse == null
            || (!UWPointer.Pressed(oMouse.leftButton) && !UWPointer.Pressed(oMouse.rightButton))
            || IsInViewWindow(UWPointer.Position))
        {
            return false;
        }
        float fX, fY;
        if (mOSlide.IsAtRestOn(UWDataImport.UWData.UWPanelTurn.SideEnum.Inventory) && mOInventory != null && TryGetOriginalPoint(UWPointer.Position, out fX, out fY))
        {
            // The hit test takes y counted down from the top, so the 0-to-199 y from
            // TryGetOriginalPoint is flipped.
            int iHit = fInventoryHit(Mathf.FloorToInt(fX), 199 - Mathf.FloorToInt(fY));
            // Hits 21 and 22 leave the spell waiting and let the click go on to normal handling;
            // only hits 1 to 20 can give an item.
            if (iHit == 21 || iHit == 22)
            {
                return false;
            }
            UWDataImport.UWData.UWObject oItem = iHit > 0 && iHit < 21 ? fDisplayItem(iHit) : null;
            if (oItem != null && UWAttackUw2.Current.ApplyTargetToItem(oItem))
            {
                return true;
            }
        }
        // Any other click outside the view, or an item that refuses the spell, cancels the target
        // spell and consumes the click.
        UWAttackUw2.Current.CancelSpellTarget();
        return true;
    }

    private void fClickPanel()
    {
        Mouse oMouse = UWMouseButtons.GameMouse;
        // The held skill scroll advances every frame before the check for a new press.
        fHoldSkillScroll(oMouse);
        float fX, fY;
        if (oMouse == null || (!UWPointer.Pressed(oMouse.leftButton) && !UWPointer.Pressed(oMouse.rightButton))
            || !TryGetOriginalPoint(UWPointer.Position, out fX, out fY))
        {
            return;
        }
        int iX = Mathf.FloorToInt(fX);
        // y is flipped to count from the top; for example an fY of 150.3 gives row 49.
        int iY = 199 - Mathf.FloorToInt(fY);
        bool bRight = UWPointer.Pressed(oMouse.rightButton);
        if (UWDataImport.UWData.UWClickRules.IsInFlasksUw2(iX, iY))
        {
            // Flask parts are tested relative to the flask area's corner at 243, 36.
            UWDataImport.UWData.UWClickRules.FlaskPart ePart = UWDataImport.UWData.UWClickRules.FlaskAtUw2(iX - 243, iY - 36);
            if (ePart == UWDataImport.UWData.UWClickRules.FlaskPart.Chain)
            {
                if (!mOSlide.IsTurning)
                {
                    // A chain click starts a turn to the chain's target page, unless a turn is
                    // already running.
                    fStartSlide(mOSlide.ChainTarget);
                }
            }
            else if (ePart != UWDataImport.UWData.UWClickRules.FlaskPart.None && mOShownPlayer != null && !UWConversationScreenUw2.IsOpen)
            {
                fSayFlask(ePart == UWDataImport.UWData.UWClickRules.FlaskPart.Vitality);
            }
            return;
        }
        // The status strip and the active spells below still answer while roaming sight, paralysis
        // or sleep in the void block the inventory, runes and skill clicks.
        if (iX >= 91 && iX <= 148 && iY >= 34 && iY <= 52)
        {
            fSayStatus();
            return;
        }
        if (iX >= 169 && iX <= 223 && iY >= 34 && iY <= 52)
        {
            if (mOShownPlayer != null && !UWConversationScreenUw2.IsOpen && !bRight && !UWRoamingSight.IsAnyRunning && !UWVitalsUw2.PlayerParalysed)
            {
                fCastShelf();
            }
            return;
        }
        if (iX >= 17 && iX <= 66 && iY >= 34 && iY <= 52)
        {
            if (mOShownPlayer != null)
            {
                // Slots are 16 pixels wide and numbered from the right: x 20 gives slot 2, x 40
                // slot 1, x 55 slot 0.
                fClickActiveSpell(2 - ((iX - 17) >> 4), bRight);
            }
            return;
        }
        if (UWRoamingSight.IsAnyRunning || UWVitalsUw2.PlayerParalysed || UWVitalsUw2.PlayerAsleepInVoid)
        {
            return;
        }
        if (mOSlide.IsAtRestOn(UWDataImport.UWData.UWPanelTurn.SideEnum.Inventory) && mOInventory != null)
        {
            fClickInventory(iX, iY, bRight);
            return;
        }
        if (mOSlide.IsAtRestOn(UWDataImport.UWData.UWPanelTurn.SideEnum.Runes))
        {
            fClickRunes(iX, iY, bRight);
            return;
        }
        // A click on the skill arrows starts the hold timer from zero, so the first repeat comes a
        // full interval later.
        if (fScrollSkills(iX, iY))
        {
            mbSkillScrollHeld = true;
            mfSkillScrollTime = 0f;
        }
    }

    private bool fScrollSkills(int piX, int piY)
    {
        // Only on the statistics page at rest, with a player shown, inside x 240 to 315 and y 81
        // to 90.
        if (!mOSlide.IsAtRestOn(UWDataImport.UWData.UWPanelTurn.SideEnum.Stats) || mOShownPlayer == null
            || piX < 240 || piX > 315 || piY < 81 || piY >= 91)
        {
            return false;
        }
        // The left 38 columns scroll up and the rest scroll down; for example x 250 moves the top
        // row by -1 and x 290 by +1.
        int iTop = miSkillTop + (piX - 240 < 38 ? -1 : 1);
        // The top row stays within 0 to 15; a click at a limit still returns true, so holding
        // keeps its timing.
        if (iTop >= 0 && iTop <= 15)
        {
            miSkillTop = iTop;
            fUpdateSkillRows();
        }
        return true;
    }

    // Holding the button on the skill arrows keeps scrolling, a row every
    // thirty-second of a second.
    private void fHoldSkillScroll(Mouse pOMouse)
    {
        if (!mbSkillScrollHeld)
        {
            return;
        }
        // Releasing both buttons ends the hold.
        if (pOMouse == null || (!UWPointer.Held(pOMouse.leftButton) && !UWPointer.Held(pOMouse.rightButton)))
        {
            mbSkillScrollHeld = false;
            return;
        }
        // While blocked, the hold is kept but the timer does not advance, so scrolling resumes
        // without a catch-up burst.
        if (UWRoamingSight.IsAnyRunning || UWVitalsUw2.PlayerParalysed || UWVitalsUw2.PlayerAsleepInVoid)
        {
            return;
        }
        mfSkillScrollTime += Time.deltaTime;
        // Long frames catch up: a 0.1 second frame gives three steps and leaves 0.00625 seconds
        // over. Game time is used here, unlike the page turn.
        while (mfSkillScrollTime >= 0.03125f)
        {
            mfSkillScrollTime -= 0.03125f;
            float fX, fY;
            if (TryGetOriginalPoint(UWPointer.Position, out fX, out fY))
            {
                fScrollSkills(Mathf.FloorToInt(fX), 199 - Mathf.FloorToInt(fY));
            }
        }
    }

    private void fSayFlask(bool pbVitality)
    {
        UWDataImport.UWData.UWPlayerFile oPlayer = mOShownPlayer;
        if (pbVitality && UWDataImport.UWData.UWPlayerRecordUw2.IsPoisoned(oPlayer))
        {
            int iPoisonLine = 98 + (UWDataImport.UWData.UWPlayerRecordUw2.Poison(oPlayer) - 1) / 3;
            Say(UWDataImport.UWData.UWText.Block(mOData, 1, 105, string.Empty)
                + UWDataImport.UWData.UWText.Block(mOData, 1, iPoisonLine, string.Empty)
                + UWDataImport.UWData.UWText.Block(mOData, 1, 106, string.Empty));
        }
        // The name, value and maximum are said every time, after the poison message when there is
        // one.
        string sName = UWDataImport.UWData.UWText.Block(mOData, 1, pbVitality ? 103 : 104, string.Empty).TrimEnd();
        int iValue = pbVitality ? UWDataImport.UWData.UWPlayerRecordUw2.Vitality(oPlayer) : UWDataImport.UWData.UWPlayerRecordUw2.Mana(oPlayer);
        int iMax = pbVitality ? UWDataImport.UWData.UWPlayerRecordUw2.MaxVitality(oPlayer) : UWDataImport.UWData.UWPlayerRecordUw2.MaxMana(oPlayer);
        Say(UWDataImport.UWData.UWText.F("hud.uw2.flask_value", new object[] { sName, iValue, iMax }));
    }

    private void fStartSlide(UWDataImport.UWData.UWPanelTurn.SideEnum peSide)
    {
        // No page turns while a conversation is open.
        if (UWConversationScreenUw2.IsOpen)
        {
            return;
        }
        // The current side is read before Begin so the step logic knows which page slides out; if
        // Begin refuses, nothing changes.
        UWDataImport.UWData.UWPanelTurn.SideEnum eFrom = mOSlide.Side;
        if (!mOSlide.Begin(peSide))
        {
            return;
        }
        meSlideFrom = eFrom;
        // The timer starts at one full step so the first step can run at once and leave it at
        // zero.
        mfSlideTime = 0.125f;
        // Statistics are refreshed before the page starts sliding in.
        if (peSide == UWDataImport.UWData.UWPanelTurn.SideEnum.Stats)
        {
            fUpdateStatistics();
        }
        fSlideStep();
    }

    private void fSetPageAtOnce(UWDataImport.UWData.UWPanelTurn.SideEnum peSide)
    {
        // Requires the inventory page; the statistics and runes pages are skipped if null.
        if (mOInventoryPage == null)
        {
            return;
        }
        mOSlide.Show(peSide);
        mfSlideTime = 0f;
        RectTransform oShown = fPageGroup(peSide);
        // Every page but the chosen one is hidden, and the chosen one is shown unshifted, with no
        // animation.
        foreach (RectTransform oPage in new RectTransform[] { mOInventoryPage, mOStatisticsPage, mORunesPage })
        {
            if (oPage != null && oPage != oShown)
            {
                oPage.gameObject.SetActive(false);
            }
        }
        fShowPage(oShown, 0);
        if (peSide == UWDataImport.UWData.UWPanelTurn.SideEnum.Stats)
        {
            fUpdateStatistics();
        }
    }

    private void fSlide()
    {
        if (!mOSlide.IsTurning)
        {
            return;
        }
        // Unscaled time keeps the turn at its pace even when game time is slowed or paused.
        mfSlideTime += Time.unscaledDeltaTime;
        // Each full eighth of a second gives one step; the loop stops as soon as the turn ends.
        while (mOSlide.IsTurning && mfSlideTime >= 0.125f)
        {
            fSlideStep();
        }
    }

    // The first ten steps slide the old page out, the rest slide the new one in.
    private void fSlideStep()
    {
        mfSlideTime -= 0.125f;
        UWDataImport.UWData.UWPanelTurn.Frame oTurn = mOSlide.Advance();
        // Steps are numbered from 1 here.
        int iStep = oTurn.Step + 1;
        RectTransform oFrom = fPageGroup(meSlideFrom);
        RectTransform oTo = fPageGroup(mOSlide.Target);
        // A negative chain frame leaves the chain picture as it is.
        if (oTurn.ChainFrame >= 0)
        {
            fPlace(mOChain, fCachedPicture(UWDataImport.UWData.UWTexture.TextureTypes.CHAIN, oTurn.ChainFrame), 272, 119);
        }
        if (iStep <= 10)
        {
            fShowPage(oFrom, oTurn.Offset);
            // While the old page slides out, the new page stays hidden unless it is the same page.
            oTo.gameObject.SetActive(oTo == oFrom);
            return;
        }
        if (oFrom != oTo)
        {
            oFrom.gameObject.SetActive(false);
        }
        fShowPage(oTo, oTurn.Offset);
        // At step twenty the turn is advanced once more and the leftover time is discarded.
        if (iStep >= 20)
        {
            mOSlide.Advance();
            mfSlideTime = 0f;
        }
    }

    private static void fShowPage(RectTransform pOPage, int piColumns)
    {
        pOPage.gameObject.SetActive(true);
        // Pages rest at x -235 and y 7; the step's offset shifts them right by that many columns.
        pOPage.anchoredPosition = new Vector2(-235 + piColumns, 7);
    }

    private void fUpdatePointer()
    {
        if (mOCamera == null || mOCursors == null)
        {
            return;
        }
        Rect sView = mOCamera.pixelRect;
        UWPlayerMovement oMovement = UWScene.Player != null ? UWScene.Player.GetComponent<UWPlayerMovement>() : null;
        // While the pointer steers movement, it is held inside the view and keeps the last cursor
        // shape; otherwise the shape starts as the arrow.
        bool bMoving = !mbOptionsOpen && !UWConversationScreenUw2.IsOpen && oMovement != null && oMovement.Input != null && oMovement.Input.IsCursorMovementInProgress;
        Vector2 sPointer = bMoving ? UWPointer.ClampTo(sView) : UWPointer.Position;
        UWDataImport.UWData.UWCursors.CursorEnum eCursor = bMoving ? meCursor : UWDataImport.UWData.UWCursors.CursorEnum.Arrow;
        if (IsClassicScheme && !mbOptionsOpen && !UWConversationScreenUw2.IsOpen && sView.width > 0 && sView.height > 0
            && sPointer.x >= sView.xMin && sPointer.x <= sView.xMax && sPointer.y >= sView.yMin && sPointer.y <= sView.yMax)
        {
            // The view is mapped onto a 208 by 128 grid; for example, in an 832-wide view at x 0,
            // a pointer at 416 gives column 104.
            int iX = Mathf.Clamp(Mathf.FloorToInt((sPointer.x - sView.xMin) / sView.width * 208f), 0, 207);
            int iY = Mathf.Clamp(Mathf.FloorToInt((sPointer.y - sView.yMin) / sView.height * 128f), 0, 127);
            CursorAreaX = iX;
            CursorAreaY = iY;
            // The grid counts up from the view's bottom; the strips count down from its top.
            eCursor = RegionCursor(iX, 127 - iY);
        }
        meCursor = eCursor;
        // Overrides are applied in order and the last one that matches wins: command cursor, then
        // aim, then target spell.
        if (IsClassicScheme && !mbOptionsOpen
            && (Command == CommandEnum.Use || Command == CommandEnum.Look || Command == CommandEnum.Get))
        {
            eCursor = UWDataImport.UWData.UWCursors.CursorEnum.Command;
        }
        if (UWAttackUw2.Current != null && (UWAttackUw2.Current.IsAiming || UWAttackUw2.Current.IsSpellWaiting))
        {
            eCursor = UWDataImport.UWData.UWCursors.CursorEnum.Aim;
        }
        if (UWAttackUw2.Current != null && UWAttackUw2.Current.IsTargetSpellWaiting)
        {
            eCursor = UWDataImport.UWData.UWCursors.CursorEnum.TargetSpell;
        }
        UWDataImport.UWData.UWObject oUseOn = UWAttackUw2.Current != null ? UWAttackUw2.Current.UseOnItem : null;
        Texture2D oPicture;
        // Picture priority: the modern clear pointer while a bag draws the held thing (or did so
        // this frame or last), then the item in hand, then the item being used on something, then
        // the scaled cursor.
        if (!IsClassicScheme && mOInventory != null
            && (Time.frameCount - miThingIsPointerFrame <= 1 || (UWModernBags.Instance != null && UWModernBags.Instance.DrawsPointerThing(mOInventory))))
        {
            oPicture = fClearPointer();
        }
        else if (mOInventory != null && mOInventory.CursorItem != null)
        {
            oPicture = fCursorObjectPicture(mOInventory.CursorItem.ID);
        }
        else if (oUseOn != null)
        {
            oPicture = fCursorObjectPicture(oUseOn.ID);
        }
        else
        {
            oPicture = fScaledCursor((int)eCursor);
        }
        // The editor pointer, when shown, replaces the picture and the picture is not set.
        if (!IsClassicScheme && UWPointerCursor.TryShowEditorPointer())
        {
            return;
        }
        if (oPicture != null)
        {
            // The hotspot is the picture's centre.
            UWPointer.SetPicture(oPicture, new Vector2(oPicture.width * 0.5f, oPicture.height * 0.5f));
        }
    }

    // The object in hand as the pointer, scaled to the screen and kept until
    // its size or object changes.
    private Texture2D fCursorObjectPicture(int piId)
    {
        float fScaleY = UWUiFit.Scale;
        float fScaleX = UWUiFit.Scale * UWClassicScreen.HorizontalPixelFactor;
        Sprite oSprite = fCachedPicture(UWDataImport.UWData.UWTexture.TextureTypes.OBJECTS, piId);
        if (oSprite == null)
        {
            return null;
        }
        // Sizes are rounded and at least 1; for example a 16 by 16 object at scale 3 with a factor
        // of 1.2 becomes 58 by 48.
        int iWidth = Mathf.Max(1, Mathf.RoundToInt(oSprite.texture.width * fScaleX));
        int iHeight = Mathf.Max(1, Mathf.RoundToInt(oSprite.texture.height * fScaleY));
        // Width, height and id are packed into separate 20-bit fields, so the key stays distinct
        // while each is below 2 to the 20th.
        long lKey = ((long)iWidth << 40) | ((long)iHeight << 20) | (long)piId;
        if (mlCursorObjectKey == lKey && mOCursorObject != null)
        {
            return mOCursorObject;
        }
        if (mOCursorObject != null)
        {
            // The previous copy is destroyed before it is replaced, so only one pointer copy
            // exists at a time.
            Destroy(mOCursorObject);
        }
        mOCursorObject = ScaledCopy(oSprite.texture, iWidth, iHeight, "UW2 pointer object " + piId);
        mlCursorObjectKey = lKey;
        return mOCursorObject;
    }

    public static Texture2D ScaledCopy(Texture2D pOSource, int piWidth, int piHeight, string psName)
    {
        // Nearest-neighbour scaling from the source's readable pixels; both buffers run bottom-up,
        // so no flip is needed.
        Color32[] saSource = pOSource.GetPixels32();
        Color32[] saScaled = new Color32[piWidth * piHeight];
        for (int iY = 0; iY < piHeight; iY++)
        {
            // Source rows and columns are picked by integer division and clamped to the last one;
            // for example 29 source rows scaled to 58 take row 0 for target rows 0 and 1.
            int iSourceRow = Mathf.Min(pOSource.height - 1, iY * pOSource.height / piHeight) * pOSource.width;
            for (int iX = 0; iX < piWidth; iX++)
            {
                int iSourceX = Mathf.Min(pOSource.width - 1, iX * pOSource.width / piWidth);
                saScaled[iY * piWidth + iX] = saSource[iSourceRow + iSourceX];
            }
        }
        return UWTextureFactory.FromColours(saScaled, piWidth, piHeight, FilterMode.Point, TextureWrapMode.Clamp, psName);
    }

    public static Texture2D ScaledCopy(Texture2D pOSource, int piScale, string psName)
    {
        // The integer version repeats each source pixel piScale times on both axes, so piScale is
        // expected to be positive.
        int iWidth = pOSource.width * piScale;
        int iHeight = pOSource.height * piScale;
        Color32[] saSource = pOSource.GetPixels32();
        Color32[] saScaled = new Color32[iWidth * iHeight];
        for (int iY = 0; iY < iHeight; iY++)
        {
            int iSourceRow = (iY / piScale) * pOSource.width;
            for (int iX = 0; iX < iWidth; iX++)
            {
                saScaled[iY * iWidth + iX] = saSource[iSourceRow + iX / piScale];
            }
        }
        return UWTextureFactory.FromColours(saScaled, iWidth, iHeight, FilterMode.Point, TextureWrapMode.Clamp, psName);
    }
}
