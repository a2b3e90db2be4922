using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.Mathf;
using UWDataImport.UWData;
using UnderworldRevisited.Build;

/// <summary>
/// The wielded weapon and its swing, the power gem, and the character panel: the doll with its
/// equipped slots, the inventory, statistics and runes pages, the rune shelf and the active spells.
/// </summary>
public sealed partial class UWGameScreenUw2 : MonoBehaviour
{
    /// <summary>True while any screen, prompt or cutscene holds the game.</summary>
    public static bool IsModalOpen
    {
        get
        {
            // fUpdateSwing pauses while any of these holds.
            return UWConversationScreenUw2.IsOpen || UWMapScreenUw2.IsOpen || IsOptionsOpen || IsAskingCount ||
                IsAskingYesNo || IsWaitingForPage || IsCutscenePlaying;
        }
    }

    /// <summary>True while the intro player holds the keys.</summary>
    public static bool IsCutscenePlaying
    {
        get
        {
            return UWScene.IntroPlayer != null && UWScene.IntroPlayer.HoldsKeys;
        }
    }

    /// <summary>
    /// Advances the swing one step at the animation's own pace - 125 ms a frame. A swipe that
    /// reaches a lunge frame keeps its weapon out until let go; one that ends any other way puts
    /// it away when the swing ends.
    /// </summary>
    private void fUpdateSwing()
    {
        UWWeaponAnimations.Uw2Record loRecord = fSwingRecord();
        // A swing kind with no animation record cannot be stepped, so the weapon goes straight
        // back to ready.
        if ( loRecord == null && miWeaponKind >= 0 )
        {
            meWeapon = WeaponStateEnum.Ready;
            return;
        }

        //  Held - a swipe lunges and waits for the hand to come back - or in a modal screen.
        if ( mbSwingHeld || IsModalOpen )
        {
            return;
        }

        // Time is unscaled, so a time scale of zero does not stall the swing. Subtracting rather
        // than zeroing keeps the remainder, but only one step is taken per call: a 0.2 s frame
        // steps once and carries 0.075 s.
        mfWeaponTime += Time.unscaledDeltaTime;
        if ( mfWeaponTime < 0.125f )
        {
            return;
        }
        mfWeaponTime -= 0.125f;
        // Once let go, a frame flagged 32 ends the swing before the frame advances.
        if ( mbSwingBack && SwingFlag == 32 )
        {
            meWeapon = WeaponStateEnum.Ready;
            return;
        }

        miWeaponFrame++;
        if ( miWeaponFrame > 0 && miWeaponFrame >= fSwingTotal( loRecord ) )
        {
            meWeapon = WeaponStateEnum.Ready;
            return;
        }
        // A frame flagged 64 holds the swing while the button is down. The early return above then
        // freezes it until mbSwingHeld is cleared; if it was already let go, the swing ends here.
        if ( SwingFlag == 64 )
        {
            if ( mbSwingBack )
            {
                meWeapon = WeaponStateEnum.Ready;
            }
            else
            {
                mbSwingHeld = true;
            }
        }
    }

    /// <summary>Shows the power gem at a swing power (0..9).</summary>
    public void ShowPower( int piStep )
    {
        // Clamped so the frame always indexes a gem picture.
        int liPower = Clamp( piStep, 0, 9 );
        // The rock timer starts only on stepping into full power, so repeated calls at 9 do not
        // restart it.
        if ( liPower == 9 && miPower != 9 )
        {
            mfPowerFullSince = Time.unscaledTime;
        }
        miPower = liPower;
    }

    /// <summary>The gem frame now - full power steps rock.</summary>
    public int PowerFrame
    {
        get
        {
            if ( miPower != 9 )
            {
                return miPower;
            }
            //  The gem frame rocks between nine and ten every quarter second.
            return miPower + ((int)((Time.unscaledTime - mfPowerFullSince) / 0.25f) & 1);
        }
    }

    /// <summary>Blinks the eyes and places the power gem frame.</summary>
    private void fUpdatePower()
    {
        fUpdateEyes();
        if ( mOPowerGem == null )
        {
            return;
        }
        int liPicture = PowerFrame;
        // Gem sprites are built on first use and kept per frame.
        if ( maPowerSprites[liPicture] == null )
        {
            maPowerSprites[liPicture] = fWholeSprite( fPicture( UWTexture.TextureTypes.PowerFlask, liPicture, true ) );
        }
        mOPowerGem.sprite = maPowerSprites[liPicture];
    }

    private void fUpdateWeapon()
    {
        fUpdatePower();
        if ( meWeapon == WeaponStateEnum.Swinging )
        {
            fUpdateSwing();
            fShowWeapon();
            return;
        }

        //  Any command in hand but the fight lifts the weapon away; so does a conversation in
        //  the modern scheme.
        bool lbHandFree = (Command == CommandEnum.None || Command == CommandEnum.Fight) && !(IsModernScheme && UWConversationScreenUw2.IsOpen);
        if ( meWeapon == WeaponStateEnum.Hidden )
        {
            if ( lbHandFree )
            {
                fTakeWeaponKind();
                meWeapon = WeaponStateEnum.Drawing;
                // Drawing presets a full step of time, so the first frame change happens on this
                // same call and shows frame 2.
                miWeaponFrame = 3;
                mfWeaponTime = 0.125f;
            }
        }
        else if ( meWeapon == WeaponStateEnum.Ready )
        {
            //  The weapon the hand holds - or nothing - is what stays.
            if ( !lbHandFree || fKindInHand() != miWeaponKind )
            {
                meWeapon = WeaponStateEnum.Sheathing;
                miWeaponFrame = -1;
                mfWeaponTime = 0.125f;
            }
        }

        mfWeaponTime += Time.unscaledDeltaTime;
        // Unlike the swing, drawing and sheathing catch up several steps after a long frame.
        while ( mfWeaponTime >= 0.125f && (meWeapon == WeaponStateEnum.Drawing || meWeapon == WeaponStateEnum.Sheathing) )
        {
            mfWeaponTime -= 0.125f;
            if ( meWeapon == WeaponStateEnum.Drawing && --miWeaponFrame < 0 )
            {
                meWeapon = WeaponStateEnum.Ready;
            }
            else if ( meWeapon == WeaponStateEnum.Sheathing && ++miWeaponFrame >= 3 )
            {
                meWeapon = WeaponStateEnum.Hidden;
            }
        }
        if ( meWeapon == WeaponStateEnum.Ready || meWeapon == WeaponStateEnum.Hidden )
        {
            // Resting states keep no time, so it cannot pile up while the weapon is idle.
            mfWeaponTime = 0.0f;
        }
        fShowWeapon();
    }

    /// <summary>Takes in the weapon the hand holds - what the next swipe must do.</summary>
    private void fTakeWeaponKind()
    {
        miWeaponKind = fKindInHand();
    }

    /// <summary>
    /// The swing a swipe takes: 0 to 2 by the melee weapon's skill, 3 for the fist, or -1 for a
    /// weapon that is not swung.
    /// </summary>
    private int fKindInHand()
    {
        UWPlayerFile loPlayer = mOShownPlayer;
        // This also sets which hand fShowWeapon draws, so it must run before the next show. The
        // left hand reads slot 7 and the right hand slot 8.
        mbWeaponLefty = loPlayer != null && UWPlayerRecordUw2.LeftyBit( loPlayer );
        int liSlot = 8 - (mbWeaponLefty ? 1 : 0);
        int liWield = -1;
        if ( mOInventory != null )
        {
            UWObject loInHand = mOInventory.GetEquipped( UWInventoryModel.FromSavegameSlot( liSlot ) );
            liWield = loInHand == null ? -1 : loInHand.ID;
        }
        else if ( loPlayer != null )
        {
            liWield = UWPlayerRecordUw2.SlotItemId( loPlayer, liSlot );
        }

        UWObjectClassProperties.MeleeWeapon loMelee;
        if ( liWield >= 0 && liWield < ClearPointerSize )
        {
            if ( mOData.ObjectClassProperties != null && mOData.ObjectClassProperties.TryGetMeleeWeapon( liWield, out loMelee ) )
            {
                // Skill types 3 to 5 map to swings 0 to 2, and anything outside is clamped: skill
                // 4 gives swing 1.
                return Clamp( (int)loMelee.SkillType, 3, 5 ) - 3;
            }
        }
        else if ( liWield >= ClearPointerSize && liWield < 32 && (liWield & 0x0F) > 7 )
        {
            // A kind of -1 makes fShowWeapon hide the weapon.
            return -1;
        }
        //  Anything else - nothing held, a stone, a key - swings the bare fist.
        return 3;
    }

    /// <summary>
    /// Lays the wielded weapon over the visible screen at the frame it is at: the weapon
    /// animation's picture for that frame, placed where the animation record puts it.
    /// </summary>
    private void fShowWeapon()
    {
        UWWeaponAnimations loAnimations = mOData.WeaponAnimations;
        // Records 0 to 3 serve the left hand and 4 to 7 the right, one per swing kind; a
        // right-handed fist (kind 3) reads record 7.
        int liIndex = ((!mbWeaponLefty ? 1 : 0) * 4) + miWeaponKind;
        if ( meWeapon == WeaponStateEnum.Hidden || miWeaponKind < 0 ||
            loAnimations == null || loAnimations.Uw2Records == null || liIndex >= loAnimations.Uw2Records.Count )
        {
            fHideWeapon();
            return;
        }
        UWWeaponAnimations.Uw2Record loRecord = loAnimations.Uw2Records[liIndex];
        int liStep = meWeapon == WeaponStateEnum.Swinging ? fSwingStep :
            meWeapon == WeaponStateEnum.Ready ? 27 : 27 + Mathf.Max(0, miWeaponFrame);
        // Only the low five bits of a step pick the frame.
        int liFrame = loRecord.Steps[liStep] & 31;
        if ( liFrame >= loRecord.PictureCount )
        {
            fHideWeapon();
            return;
        }
        // Pictures run 31 to a swing kind and 124 to a hand, right hand after left: a right-handed
        // kind 1 at frame 5 is 124 + 31 + 5 = 160.
        int liPicture = ((!mbWeaponLefty ? 1 : 0) * 31) * 4 + miWeaponKind * 31 + liFrame;
        Sprite loPicture = fWeaponPicture( liPicture );
        //  The weapon sways only while it is held ready.
        if ( mOWeaponSway == null )
        {
            // The sway reads the state on every call, so it is made only once.
            mOWeaponSway = new UWWeaponSway( () => meWeapon == WeaponStateEnum.Ready );
        }
        float lfX = loRecord.X[liFrame] + mOWeaponSway.Offset();
        // The record's Y is flipped against the cursor area's height, as fRow flips against the
        // screen's.
        fPlace( mOWeapon, loPicture, lfX, CursorAreaHeight - loRecord.Y[liFrame] );
        // Kept for TryGetModernWeapon; fHideWeapon clears the picture, so the modern screen then
        // draws none.
        mOModernWeapon = loPicture;
        mfModernWeaponX = lfX;
        miModernWeaponY = loRecord.Y[liFrame];
    }

    /// <summary>The drawn weapon, for the modern game screen to re-parent.</summary>
    internal bool TryGetModernWeapon( out Sprite pOPicture, out float pfX, out int piY )
    {
        pOPicture = mOModernWeapon;
        pfX = mfModernWeaponX;
        piY = miModernWeaponY;
        return pOPicture != null;
    }

    /// <summary>The modern flask's say - the classic flask speaks itself.</summary>
    internal void SayFlask( bool pbVitality )
    {
        if ( mOShownPlayer != null )
        {
            fSayFlask( pbVitality );
        }
    }

    /// <summary>Nothing drawn - between swings, nothing held, or no animation to read.</summary>
    private void fHideWeapon()
    {
        mOWeapon.enabled = false;
        mOModernWeapon = null;
    }

    /// <summary>
    /// One weapon animation frame decoded to a sprite, each pixel in its attack colour looked up
    /// in the first palette, or clear where the colour is zero. Cached per xBR pass level, body
    /// and frame.
    /// </summary>
    private Sprite fWeaponPicture( int piIndex )
    {
        int liBodySlot = mOShownPlayer != null && UWPlayerRecordUw2.Body( mOShownPlayer ) == 1 ? 1 : 0;
        //  One cached picture per pass level, so turning xBR up or down mid-game shows at once.
        int liPasses = UWSpriteXbr.WeaponPasses;
        // Passes, body and frame index are packed into one key, which holds only while the index
        // stays below the body bit and the body bit stays below bit 20.
        int liCacheKey = (liPasses << 20) | (liBodySlot << ClearPointerSize) | piIndex;
        if ( mOWeaponPictures.TryGetValue( liCacheKey, out Sprite loCached ) )
        {
            return loCached;
        }
        UWTexture loTexture = mOData.Textures != null ?
            mOData.Textures.GetTextureByType( UWTexture.TextureTypes.WeaponAttack, piIndex ) : null;
        byte[] laColours = mOData.MiscDataFiles != null && mOData.MiscDataFiles.WeaponAttackPalettes != null ?
            mOData.MiscDataFiles.WeaponAttackPalettes.Get( liBodySlot ) : null;
        UWPalette loPalette = mOData.Palettes != null ? mOData.Palettes.GetPalette( 0 ) : null;
        if ( loTexture == null || loTexture.PaletteIndices == null || laColours == null || loPalette == null || loTexture.Width <= 0 )
        {
            // A failed build is cached as null too, so it is not retried every frame, and that key
            // stays blank.
            mOWeaponPictures[liCacheKey] = null;
            return null;
        }
        int liW = loTexture.Width;
        int liH = loTexture.Height;
        byte[] laRgba = new byte[liW * liH * 4]; // starts fully transparent
        for ( int y = 0; y < liH; y++ )
        {
            for ( int x = 0; x < liW; x++ )
            {
                int liSource = y * liW + x;
                // The low four bits pick one of the body's attack colours. Pixels past the index
                // data count as colour 0.
                int liColourCell = liSource < loTexture.PaletteIndices.Length ? loTexture.PaletteIndices[liSource] & 0x0F : 0;
                //  The texture reads top down; sprites rise from the bottom edge.
                int liTarget = ((liH - 1 - y) * liW + x) * 4;
                // Colour 0 is left as the zeroed, fully clear bytes of the new array.
                if ( liColourCell == 0 )
                {
                    continue;
                }
                UWColor32 loColour = loPalette.GetUWColor( laColours[liColourCell] );
                laRgba[liTarget] = loColour.R;
                laRgba[liTarget + 1] = loColour.G;
                laRgba[liTarget + 2] = loColour.B;
                laRgba[liTarget + 3] = 255;
            }
        }
        //  xBR the decoded frame up an exact power of two when the dial is on; point
        //  sampling keeps it sharp. The centre pivot keeps the sway centred.
        if ( liPasses > 0 )
        {
            int liScale = 1 << liPasses;
            Texture2D loScaledW = fOwn( UWTextureFactory.Upload( UWSpriteXbr.ScaleRgba( laRgba, liW, liH, liPasses ),
                liW * liScale, liH * liScale, FilterMode.Point, TextureWrapMode.Clamp, "UW2 weapon " + piIndex + " (xBR)",
                false ) );
            loCached = Sprite.Create( loScaledW, new Rect( 0.0f, 0.0f, loScaledW.width, loScaledW.height ),
                new Vector2( 0.5f, 0.5f ), liScale );
        }
        else
        {
            loCached = fWholeSprite( fOwn( UWTextureFactory.Upload( laRgba, liW, liH, FilterMode.Point,
                TextureWrapMode.Clamp, "UW2 weapon " + piIndex, false ) ) );
        }
        mOWeaponPictures[liCacheKey] = loCached;
        return loCached;
    }

    /// <summary>
    /// The flask strips and bubbles, the character panel window, the inventory page, the
    /// statistics page, the runes page, and their controls.
    /// </summary>
    private void fBuildCharacter()
    {
        mOFlaskEmpty = new Image[ 2 ];
        mOFlaskSlices = new Image[ 2 ][];
        for ( int liFlask = 0; liFlask < 2; liFlask++ )
        {
            float lfX = liFlask == 0 ? 248.0f : 288.0f;
            Sprite loMeter = fWholeSprite( fPicture( UWTexture.TextureTypes.Flasks, 75, false ) );
            mOFlaskEmpty[liFlask] = fImage( "FlaskEmpty" + liFlask, lfX, 132.0f,
                fWidth( loMeter ), fHeight( loMeter ), loMeter );
            mOFlaskEmpty[liFlask].enabled = false;

            mOFlaskSlices[liFlask] = new Image[ 12 ];
            for ( int liSlice = 0; liSlice < 12; liSlice++ )
            {
                // Slices read LiquidY from index 1, so it needs at least 13 entries.
                mOFlaskSlices[liFlask][liSlice] = fImage( "Flask" + liFlask + "Slice" + liSlice, lfX,
                    199.0f - UWClassicLayoutUw2.Flasks.LiquidY[liSlice + 1], 1.0f, 1.0f, null );
            }
            mOBubbles[ liFlask ] = fImage( "Flask" + liFlask + "Bubbles", lfX, 0.0f, 1.0f, 1.0f, null );
            mOBubbles[ liFlask ].enabled = false;
            mOBubbleGlass[ liFlask ] = fImage( "Flask" + liFlask + "BubbleGlass", lfX, 0.0f, 1.0f, 1.0f, null );
            mOBubbleGlass[ liFlask ].enabled = false;
        }

        //  The character panel's window onto its pages: masked to the panel window so a
        //  page is cut at its edge.
        Sprite loPanelPage = fWholeSprite( fPicture( UWTexture.TextureTypes.Panels, 0, false ) );
        RectTransform loWindow = fCreateGroup( mOFrame, "PanelWindow",
            235.0f, 7.0f, fWidth( loPanelPage ), fHeight( loPanelPage ) );
        loWindow.gameObject.AddComponent<RectMask2D>();
        //  The window's states, back to front: backing strip, inventory page,
        //  statistics page, runes page.
        UWUiKit.CreateFrameImage( loWindow, "PanelStrip",
            0.0f, 0.0f, fWidth( loPanelPage ), fHeight( loPanelPage ), fPaletteColour( 1 ) );
        // Pages sit at minus the window's offset, so their children use whole-screen coordinates.
        // That is why the panel picture goes at 235, 7.
        mOInventoryPage = fCreateGroup( loWindow, "InventoryPage",
            -235.0f, -7.0f, 320.0f, 200.0f );
        mOStatisticsPage = fCreateGroup( loWindow, "StatisticsPage",
            -235.0f, -7.0f, 320.0f, 200.0f );
        mOStatisticsPage.gameObject.SetActive( false );

        mOPanel = fImageIn( mOInventoryPage, "PanelPage", 235.0f, 7.0f, fWidth( loPanelPage ), fHeight( loPanelPage ), loPanelPage );
        mOBody = fImageIn( mOInventoryPage, "Body", fDisplayLeft( 0 ), fDisplayTop( 0 ), 1.0f, 1.0f, null );
        Sprite loBagBack = fWholeSprite( fPicture( (UWTexture.TextureTypes)MoreColourIndex, 6, false ) );
        mOBagBack = fImageIn( mOInventoryPage, "OpenBagBack", 238.0f, 77.0f, fWidth( loBagBack ), fHeight( loBagBack ), loBagBack );
        mOBagBack.enabled = false;
        mODisplays = new Image[ 20 ];
        mOCounts = new RawImage[ mODisplays.Length ];
        // Display 0 is the body in mOBody, so mODisplays[0] stays null.
        for ( int liSlot = 1; liSlot < mODisplays.Length; liSlot++ )
        {
            mODisplays[liSlot] = fImageIn( mOInventoryPage, "Display" + liSlot, fDisplayLeft( liSlot ), fDisplayTop( liSlot ), 1.0f, 1.0f, null );
        }
        //  The armour displays take the places from the first display on, so they
        //  draw in their own order over the body.
        int liArmourBase = mODisplays[1].transform.GetSiblingIndex();
        // Every armour display number must lie between 1 and 19, since display 0 is never created.
        for ( int liArmour = 0; liArmour < UWClassicLayoutUw2.Inventory.ArmourDisplays.Length; liArmour++ )
        {
            mODisplays[UWClassicLayoutUw2.Inventory.ArmourDisplays[liArmour]].transform.SetSiblingIndex( liArmourBase + liArmour );
        }
        mOOpenBag = fImageIn( mOInventoryPage, "OpenBag", fDisplayLeft( 20 ),
            fDisplayTop( 20 ), 1.0f, 1.0f, null );
        mOUpArrow = fImageIn( mOInventoryPage, "UpArrow", fDisplayLeft( 21 ),
            fDisplayTop( 21 ), 1.0f, 1.0f, null );
        mODownArrow = fImageIn( mOInventoryPage, "DownArrow", fDisplayLeft( 22 ),
            fDisplayTop( 22 ), 1.0f, 1.0f, null );

        //  Counts over the page's own slot cells.
        for ( int liId = 6; liId < mODisplays.Length; liId++ )
        {
            mOCounts[liId] = fTextImage( mOInventoryPage, "Count" + liId, fDisplayLeft( liId ) + 3.0f, fDisplayTop( liId ) + 1.0f );
        }
        mOWeight = fTextImage( mOInventoryPage, "WeightLeft", 305.0f, 56.0f );
        fBuildStatistics();
        // The runes page is added after the statistics page, so it lies above it in the window.
        fBuildRunes( loWindow );

        //  The chain's own image over the panel's lower edge.
        mOChain = fImage( "Chain", 272.0f, 119.0f, 1.0f, 1.0f, null );
    }

    /// <summary>The runes page: the tablet, the symbols learnt, the three shelf cartouches and the active spells.</summary>
    private void fBuildRunes( RectTransform pOWindow )
    {
        mORunesPage = fCreateGroup( pOWindow, "RunesPage",
            -235.0f, -7.0f, 320.0f, 200.0f );
        mORunesPage.gameObject.SetActive( false );
        Sprite loTablet = fWholeSprite( fPicture( UWTexture.TextureTypes.Panels, 1, false ) );
        fImageIn( mORunesPage, "RunesPicture", 235.0f, 7.0f, fWidth( loTablet ), fHeight( loTablet ), loTablet );
        mORuneImages = new Image[ 24 ];
        //  24 rune symbols, four to a row.
        for ( int liRune = 0; liRune < mORuneImages.Length; liRune++ )
        {
            Sprite loRune = fCachedPicture( UWTexture.TextureTypes.Generic16x11, 232 + liRune );
            // Four runes to a row, with rows 15 apart: rune 9 sits in column 1 at fRow(158).
            mORuneImages[liRune] = fImageIn( mORunesPage, "Rune" + liRune, 241 + (liRune & 3) * MoreColourIndex,
                fRow( 188 - (liRune >> 2) * 15 ), fWidth( loRune ), fHeight( loRune ), loRune );
            mORuneImages[liRune].enabled = false;
        }
        mOShelfImages = new Image[ UWClassicLayoutUw2.Runes.ShelfX.Length ];
        mOSpellImages = new Image[ UWClassicLayoutUw2.Runes.SpellX.Length ];
        for ( int liShelf = 0; liShelf < mOShelfImages.Length; liShelf++ )
        {
            mOShelfImages[liShelf] = fImage( "Shelf" + liShelf, UWClassicLayoutUw2.Runes.ShelfX[liShelf], fRow( 50 ), 1.0f, 1.0f, null );
        }
        for ( int liSpell = 0; liSpell < mOSpellImages.Length; liSpell++ )
        {
            mOSpellImages[liSpell] = fImage( "ActiveSpell" + liSpell, UWClassicLayoutUw2.Runes.SpellX[liSpell], fRow( 55 ), 1.0f, 1.0f, null );
            UWIconPalette.Apply( mOSpellImages[liSpell] );
            UWClassicWide.PlacedAs( mOSpellImages[liSpell].rectTransform, ClearPointerSize, 148 );
        }
    }

    /// <summary>Lights the known runes and settles the shelf and the active spells.</summary>
    private void fShowRunes()
    {
        UWPlayerFile loPlayer = mOShownPlayer;
        for ( int liRune = 0; liRune < mORuneImages.Length; liRune++ )
        {
            mORuneImages[liRune].enabled = loPlayer != null && UWPlayerRecordUw2.HasRune( loPlayer, liRune ) &&
                mORuneImages[liRune].sprite != null;
        }
        for ( int liShelf = 0; liShelf < mOShelfImages.Length; liShelf++ )
        {
            //  A shelf place beyond its collected runes stays empty.
            int liRune = loPlayer != null ? miShelf[liShelf] : 24;
            fPlace( mOShelfImages[liShelf], liRune < 24 ? fCachedPicture( UWTexture.TextureTypes.Generic16x11, 232 + liRune ) : null,
                UWClassicLayoutUw2.Runes.ShelfX[liShelf], fRow( 50 ) );
        }
        for ( int liSpell = 0; liSpell < mOSpellImages.Length; liSpell++ )
        {
            int liIcon = 30;
            if ( loPlayer != null && liSpell < UWPlayerRecordUw2.ActiveSpellCount( loPlayer ) )
            {
                int liSpellId = UWPlayerRecordUw2.ActiveSpell( loPlayer, liSpell );
                // Addition binds tighter than the mask, so this is (first icon of class + high
                // nibble) & 0xFF. Spell 0x23 gives the class-3 first icon plus 2.
                liIcon = UWClassicLayoutUw2.Runes.SpellClassFirst[liSpellId & 0x0F] + ((liSpellId & 0xF0) >> 4) & 0xFF;
            }
            //  An emptied slot shows no icon.
            fPlace( mOSpellImages[liSpell], liIcon < 30 ? fSpellIcon( liIcon ) : null,
                UWClassicLayoutUw2.Runes.SpellX[liSpell], fRow( 55 ) );
        }
    }

    /// <summary>Learns the rune a scenery object is; whether it was a rune at all.</summary>
    private bool fLearnRune( int piObjectId )
    {
        // Object ids 232 to 255 are the 24 runes.
        int liRune = piObjectId - 232;
        if ( mOShownPlayer == null || liRune < 0 || liRune >= 24 )
        {
            return false;
        }
        UWPlayerRecordUw2.SetRune( mOShownPlayer, liRune );
        fShowRunes();
        return true;
    }

    /// <summary>A tablet click: a rune joins the shelf, or its description is read out.</summary>
    private void fClickRunes( int piX, int piY, bool pbRight )
    {
        if ( mOShownPlayer == null || IsInAnotherInputMode )
        {
            return;
        }
        UWRuneTabletGeometry loTablet = UWRuneTabletGeometry.Uw2;
        int lfX = piX - 235;
        // The click's Y is turned top-down and taken from the window's top edge: piY 150 gives 42.
        int lfFromTop = 199 - piY - 7;
        //  The clear strip empties the shelf.
        if ( lfX >= loTablet.HitLeft && lfX <= loTablet.HitRight && loTablet.IsClearStrip( lfFromTop ) )
        {
            fSetShelf( new int[]{ 24, 24, 24 }, 0 );
            return;
        }
        int liRune = loTablet.RuneCellAt( lfX, lfFromTop, liCell =>
            UWPlayerRecordUw2.HasRune( mOShownPlayer, liCell ) );
        if ( liRune < 0 )
        {
            return;
        }
        if ( pbRight )
        {
            fLookAtRune( liRune );
        }
        else
        {
            fAddRune( liRune );
        }
    }

    /// <summary>The description the rune's scenery object gives, read aloud.</summary>
    private void fLookAtRune( int piRune )
    {
        int liObjectId = 232 + piRune;
        Say( UWItemDescriptions.DescribeScenery( UWText.RawObjectName( mOData, liObjectId, "" ), null,
            new UWObject( (ushort)liObjectId ), mOData ) );
    }

    /// <summary>A rune put on the shelf: a full shelf drops its first rune to take the new one.</summary>
    private void fAddRune( int piRune )
    {
        //  Casting leaves the shelf showing its runes - the next rune starts it over.
        if ( msbCastSinceRune )
        {
            fSetShelf( new int[]{ 24, 24, 24 }, 0 );
        }
        msbCastSinceRune = false;
        // A copy, so miShelf changes only through fSetShelf, which also writes the record.
        int[] laShelf = (int[])miShelf.Clone();
        int liCount = miShelfCount;
        // A full shelf [A, B, C] taking D becomes [B, C, D].
        if ( liCount == 3 )
        {
            laShelf[0] = laShelf[1];
            laShelf[1] = laShelf[2];
            liCount--;
        }
        laShelf[liCount++] = piRune;
        fSetShelf( laShelf, liCount );
    }

    /// <summary>True while an object is in hand, a spell is aimed, or a roaming sight runs.</summary>
    public bool IsInAnotherInputMode
    {
        get
        {
            return fHoldsInputMode || UWRoamingSight.IsAnyRunning;
        }
    }

    /// <summary>True while an object is in hand or a spell waits for its target.</summary>
    private bool fHoldsInputMode
    {
        get
        {
            return (mOInventory != null && mOInventory.CursorItem != null) ||
                ( UWAttackUw2.Current != null && UWAttackUw2.Current.IsAnySpellWaiting ) ||
                //The holding cursor waits in the modern bag outside the classic scheme.
                ( ! IsClassicScheme && UWModernBags.Instance != null && UWModernBags.Instance.IsUsing );
        }
    }

    /// <summary>True when the shelf can take a rune and a spell can be cast.</summary>
    public bool ModernRunesReady
    {
        get
        {
            return mOShownPlayer != null;
        }
    }

    public void ModernAddRune( int piRune )
    {
        if ( mOShownPlayer != null && ! IsInAnotherInputMode && ! UWConversationScreenUw2.IsOpen &&
            UWPlayerRecordUw2.HasRune( mOShownPlayer, piRune ) )
        {
            fAddRune( piRune );
        }
    }

    public void ModernLookAtRune( int piRune )
    {
        if ( mOShownPlayer != null && ! IsInAnotherInputMode && UWPlayerRecordUw2.HasRune( mOShownPlayer, piRune ) )
        {
            fLookAtRune( piRune );
        }
    }

    public void ModernCastShelf()
    {
        if ( mOShownPlayer != null && ! UWConversationScreenUw2.IsOpen )
        {
            fCastShelf();
        }
    }

    /// <summary>Casts a rune sequence packed five bits a rune, first rune highest.</summary>
    public void ModernCastSequence( int piSequence )
    {
        if ( mOShownPlayer == null || UWConversationScreenUw2.IsOpen )
        {
            return;
        }
        // Runes 1, 2 and 3 arrive as (1 << 10) | (2 << 5) | 3 = 1091.
        fCastRunes( (piSequence >> 10) & 0x1f, (piSequence >> 5) & 0x1f, piSequence & 0x1f, false );
    }

    /// <summary>Casts the runes now on the shelf.</summary>
    private void fCastShelf()
    {
        fCastRunes( miShelf[0], miShelf[1], miShelf[2], true );
    }

    /// <summary>
    /// Casts a rune sequence through UWSpellCasting, shared by the shelf and the modern
    /// sequence bar, and writes the vitals back to the player record.
    /// </summary>
    private void fCastRunes( int piFirst, int piSecond, int piThird, bool pbFromShelf )
    {
        UWVitalsUw2 loVitals = UWVitalsUw2.Current;
        UWWorld loWorld = UWWorld.Of( UWScene.LevelLoader );
        if ( loVitals == null || loVitals.Vitals == null || loWorld == null ||
            UWSleepUw2.Current == null || loVitals.IsParalysed || IsInAnotherInputMode )
        {
            return;
        }
        if ( pbFromShelf )
        {
            // Only shelf casts mark the shelf as spent; a sequence-bar cast leaves it as built.
            msbCastSinceRune = true;
        }
        UWSpellCasting.CastRunes( piFirst, piSecond, piThird,
            new UWSpellHostUw2( loVitals, UWScene.LevelLoader, UWSleepUw2.Current.ScrollPresentation( loWorld ) ) );
        // Vitals go back to the record before the redraw, since the active spell icons are read
        // from the record.
        loVitals.WriteToRecord();
        fShowRunes();
    }

    public void InventoryChanged()
    {
        fOnInventoryChanged();
    }

    /// <summary>Marks the inventory for redrawing and asks the vitals for a status pass.</summary>
    private void fOnInventoryChanged()
    {
        mbInventoryDirty = true;
        if ( mOInventory != null && ! mOInventory.IsQuietChange && UWVitalsUw2.Current != null )
        {
            UWVitalsUw2.Current.RequestStatusPass();
        }
    }

    /// <summary>Casts the spell an object holds; whether it was cast.</summary>
    public bool CastSpellFromObject( int piSpellIndex )
    {
        UWVitalsUw2 loVitals = UWVitalsUw2.Current;
        UWWorld loWorld = UWWorld.Of( UWScene.LevelLoader );
        if ( loVitals == null || loVitals.Vitals == null || loWorld == null || UWSleepUw2.Current == null )
        {
            return false;
        }
        bool lbCast = UWSpellCasting.CastFromObject( piSpellIndex, false,
            new UWSpellHostUw2( loVitals, UWScene.LevelLoader, UWSleepUw2.Current.ScrollPresentation( loWorld ) ) );
        loVitals.WriteToRecord();
        fShowRunes();
        return lbCast;
    }

    /// <summary>An active spell click: described on the right button, cancelled on the left.</summary>
    private void fClickActiveSpell( int piIndex, bool pbRight )
    {
        UWVitalsUw2 loVitals = UWVitalsUw2.Current;
        if ( loVitals == null || loVitals.Vitals == null || piIndex < 0 || piIndex >= loVitals.Vitals.ActiveSpells.Count ||
            fHoldsInputMode || UWConversationScreenUw2.IsOpen )
        {
            return;
        }
        if ( pbRight )
        {
            Say( ActiveSpellLine( piIndex ) );
            return;
        }
        loVitals.Vitals.CancelActiveSpell( piIndex );
        loVitals.WriteToRecord();
        fShowRunes();
    }

    /// <summary>The active spell's name and how stable it is.</summary>
    public string ActiveSpellLine( int piIndex )
    {
        UWVitalsUw2 loVitals = UWVitalsUw2.Current;
        if ( loVitals == null || loVitals.Vitals == null || mOShownPlayer == null || piIndex < 0 ||
            piIndex >= loVitals.Vitals.ActiveSpells.Count )
        {
            return string.Empty;
        }
        int liSpellId = UWPlayerRecordUw2.ActiveSpell( mOShownPlayer, piIndex );
        int liIcon = UWClassicLayoutUw2.Runes.SpellClassFirst[liSpellId & 0x0F] + ((liSpellId & 0xF0) >> 4) & 0xFF;
        int liStability = loVitals.Vitals.ActiveSpells[piIndex].Stability;
        // A stability of 2 or less gives state 0, 3 to 10 gives 1, and anything above gives 2.
        int liState = liStability <= 2 ? 0 : liStability <= 10 ? 1 : 2;
        // Both text blocks are read one past the computed index.
        return UWText.Block( mOData, 6, liIcon + 384 + 1, string.Empty ) +
            UWText.Block( mOData, 1, 151 + liState + 1, string.Empty );
    }

    public void ModernDescribeActiveSpell( int piIndex )
    {
        fClickActiveSpell( piIndex, true );
    }

    public void ModernCancelActiveSpell( int piIndex )
    {
        fClickActiveSpell( piIndex, false );
    }

    /// <summary>Reads out the player's status lines.</summary>
    private void fSayStatus()
    {
        if ( mOShownPlayer != null && ! UWConversationScreenUw2.IsOpen && UWScene.LevelLoader != null )
        {
            foreach ( string lsLine in UWStatusReportUw2.Lines( mOData, mOShownPlayer, UWScene.LevelLoader.CurrentLevelIndex + 1 ) )
            {
                Say( lsLine );
            }
        }
    }

    public void ModernReportStatus()
    {
        fSayStatus();
    }

    public void ClearShelf()
    {
        fSetShelf( new int[]{ 24, 24, 24 }, 0 );
    }

    public void ShowRuneState()
    {
        fShowRunes();
    }

    /// <summary>The runes on the shelf, in order.</summary>
    public IReadOnlyList<int> ShelfSelected
    {
        get
        {
            // A fresh list, so callers cannot change the shelf through it.
            List<int> loRunes = new List<int>( miShelfCount );
            for ( int liRune = 0; liRune < miShelfCount; liRune++ )
            {
                loRunes.Add( miShelf[liRune] );
            }
            return loRunes;
        }
    }

    /// <summary>Puts up to three runes on the shelf, as if just cast.</summary>
    public void PutOnShelf( IReadOnlyList<int> pORunes )
    {
        int[] laShelf = new int[]{ 24, 24, 24 };
        // Runes beyond three are dropped.
        int liCount = Min( pORunes.Count, laShelf.Length );
        for ( int liRune = 0; liRune < liCount; liRune++ )
        {
            laShelf[liRune] = pORunes[liRune];
        }
        // Marked as just cast, so the next rune added clears the shelf first.
        msbCastSinceRune = true;
        fSetShelf( laShelf, liCount );
    }

    /// <summary>Fills and empties the shelf, writing it back to the player record.</summary>
    private void fSetShelf( int[] piRunes, int piCount )
    {
        // The rune array must hold at least three entries. The count is not checked against it.
        Array.Copy( piRunes, miShelf, miShelf.Length );
        miShelfCount = piCount;
        if ( mOShownPlayer != null )
        {
            UWPlayerRecordUw2.WriteShelf( mOShownPlayer, miShelf, miShelfCount );
        }
        fShowRunes();
    }

    private RectTransform fPageGroup( UWPanelTurn.SideEnum peSide )
    {
        switch ( peSide )
        {
            case UWPanelTurn.SideEnum.Runes:
                return mORunesPage;
            case UWPanelTurn.SideEnum.Stats:
                return mOStatisticsPage;
            default:
                return mOInventoryPage;
        }
    }

    /// <summary>The statistics picture and the name, attribute and skill fields over it.</summary>
    private void fBuildStatistics()
    {
        Sprite loFigure = fWholeSprite( fPicture( UWTexture.TextureTypes.Panels, 2, false ) );
        fImageIn( mOStatisticsPage, "StatisticsPicture", 235.0f, 7.0f,
            fWidth( loFigure ), fHeight( loFigure ), loFigure );
        mOStatName = fTextImage( mOStatisticsPage, "StatName", 240.0f,
            fRow( 189 ) );
        mOStatClass = fTextImage( mOStatisticsPage, "StatClass", 240.0f,
            fRow( 182 ) );
        mOStatLevel = fTextImage( mOStatisticsPage, "StatLevel", 309.0f, fRow( 182 ) );
        //  Strength, agility, intelligence, top to bottom.
        mOStatAttributes = new RawImage[ 3 ];
        for ( int liAttribute = 0; liAttribute < mOStatAttributes.Length; liAttribute++ )
        {
            mOStatAttributes[liAttribute] = fTextImage( mOStatisticsPage, "StatAttribute" + liAttribute,
                309.0f, fRow( (2 - liAttribute) * 7 + 161 ) );
        }
        //  Vitality, mana and experience.
        mOStatVitality = fTextImage( mOStatisticsPage, "StatVitality", 309.0f, fRow( 154 ) );
        mOStatMana = fTextImage( mOStatisticsPage, "StatMana", 309.0f, fRow( 147 ) );
        mOStatExperience = fTextImage( mOStatisticsPage, "StatExperience", 309.0f, fRow( 140 ) );

        mOSkillNames = new RawImage[ 6 ];
        mOSkillValues = new RawImage[ 6 ];
        for ( int liSkill = 0; liSkill < mOSkillNames.Length; liSkill++ )
        {
            float lfRow = fRow( 132 - liSkill * 7 );
            mOSkillNames[liSkill] = fTextImage( mOStatisticsPage, "SkillName" + liSkill, 240.0f, lfRow );
            mOSkillValues[liSkill] = fTextImage( mOStatisticsPage, "SkillValue" + liSkill, 309.0f, lfRow );
        }
    }

    private static float fRow( int piY )
    {
        // Turns a Y counted up from the bottom of the 200-line screen into one counted down from
        // the top: fRow(189) is 10.
        return 199.0f - piY;
    }
}
