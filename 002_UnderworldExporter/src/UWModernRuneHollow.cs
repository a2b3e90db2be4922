using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;
using Hardware = UWDataImport.UWData.UWTexture.TextureTypes;

/// <summary>
/// The rune hollow: the carved hollow art drawn beside the compass (or above
/// the heading when there is no compass), with the runes of the prepared
/// spell in its three slots.
/// </summary>
public class UWModernRuneHollow : UWModernPart
{
    private UnityEngine.UI.RawImage mORuneHollow;

    private readonly UWModernCompass    mOCompass;
    private readonly UWModernHeadingStrip mOHeading;
    private readonly UWVersionedTexture mORuneHollowArt       = new UWVersionedTexture();

    private readonly RawImage[]         mORuneHollowRunes     = new RawImage[ 3 ];

    public UWModernRuneHollow( UWModernHud pOHud, UWModernCompass pOCompass, UWModernHeadingStrip pOHeading ) : base( pOHud )
    {
        mOCompass = pOCompass;
        mOHeading = pOHeading;
    }

    public override void Build( Transform pORoot )
    {
        mORuneHollow = UWUiKit.CreateRawImage( pORoot, "Rune hollow", Vector2.zero, Vector2.zero );
        UWPixelArtUI.Apply( mORuneHollow );

        for ( int i = 0; i < mORuneHollowRunes.Length; i++ )
        {
            mORuneHollowRunes[ i ] = UWUiKit.CreateRawImage( pORoot, "Prepared rune", Vector2.zero, Vector2.zero );
            UWIconPalette.Apply( mORuneHollowRunes[ i ] );
        }
    }

    protected override void fUpdate()
    {
        // Cleared first so that a hidden hollow reports an empty rect. The compass is tested the
        // same way, by width above zero.
        ScreenRect = Rect.zero;

        if ( !UWModernLayout.IsRuneHollowShown )
        {
            mORuneHollow.enabled = false;
            foreach ( RawImage oRune in mORuneHollowRunes ) oRune.enabled = false;
            return;
        }

        bool lbOutline = UWModernClassicPlus.RuneHollowOutline;

        // Only the outline flag enters the stamp, so the hollow art is rebuilt only when that flag
        // toggles.
        UWArtStamp oStamp = UWVersionedTexture.Colours( lbOutline ? 1 : 0, 0, 0 );
        if ( !mORuneHollowArt.IsCurrent( oStamp ) )
            mORuneHollowArt.Set( oStamp, UWModernHudArt.BuildRuneHollow( UWModernUi.Data.Textures, lbOutline, UWModernUi.Filter ) );
        Texture2D oHollowTexture = mORuneHollowArt.Texture;

        // With the outline art, the slot offsets move in by one source pixel on each axis.
        int liHollowMargin = lbOutline ? 1 : 0;
        float lfScale = fScaleOf( UWModernLayout.ElementEnum.RuneHollow );
        // The hollow draws narrower across: five sixths of the scale horizontally.
        float lfScaleX = lfScale * ( 5f / 6f );
        // Only the width is squeezed. For example, a 36 pixel wide texture at scale 3 draws 90
        // wide.
        float lfHollowWidth  = oHollowTexture.width  * lfScaleX;
        float lfHollowHeight = oHollowTexture.height * lfScale;

        // Beside the compass when there is one, otherwise centred just above
        // the heading.
        bool lbHasCompass = mOCompass != null && mOCompass.ScreenRect.width > 0f;
        Rect oHeadingDefault = mOHeading.ScreenRect;
        // With a compass, the hollow sits two pixel-scale units right of it and is centred on it
        // vertically. Without one, it is centred on the heading, with its yMax falling two units
        // short of the heading's y.
        Rect oHollowDefault = lbHasCompass
            ? new Rect( mOCompass.ScreenRect.xMax + 2f * miPixelScale,
                        mOCompass.ScreenRect.center.y - lfHollowHeight * 0.5f, lfHollowWidth, lfHollowHeight )
            : new Rect( oHeadingDefault.center.x - lfHollowWidth * 0.5f,
                        oHeadingDefault.y - 2f * miPixelScale - lfHollowHeight, lfHollowWidth, lfHollowHeight );
        // Layout placement may override the default, so the placed rect is the one drawn and
        // reported.
        Rect oHollowRect = UWModernPart.fPlaceAndReport( UWModernLayout.ElementEnum.RuneHollow, oHollowDefault );

        mORuneHollow.texture = oHollowTexture;
        mORuneHollow.enabled = true;
        // UGUI: touch rect transforms through the API.
        ((RectTransform)((Component)mORuneHollow).transform).anchoredPosition = oHollowRect.position;
        ((RectTransform)((Component)mORuneHollow).transform).sizeDelta = oHollowRect.size;
        ScreenRect = oHollowRect;

        // The prepared runes in the three slots of the hollow, sized from the
        // drawn art read as source pixels.
        IReadOnlyList<int> oShelf = mOSession.Magic.IsReady ? mOSession.Magic.Shelf : null;
        UWFrameCutBuilder.RuneHollowRunes( UWModernUi.Data.Textures,
            out int liLeftEdge, out int liTopEdge, out int liSlotPitch );
        for ( int i = 0; i < mORuneHollowRunes.Length; i++ )
        {
            RawImage oRune = mORuneHollowRunes[ i ];
            // Slots past the end of the shelf count as empty, shown by -1.
            int liWorldRune = oShelf != null && i < oShelf.Count ? oShelf[ i ] : -1;
            Texture2D oIcon = fRuneIcon( liWorldRune );
            oRune.enabled = oIcon != null;
            if ( oIcon == null ) continue;
            // Height uses the full scale and width uses lfScaleX, so the icons are squeezed like
            // the hollow. In source pixels, slot i sits margin + left edge + i × pitch in from the
            // left, e.g. 1 + 4 + 2 × 10 = 25.
            float lfIconHeight = oIcon.height * lfScale;
            oRune.texture = oIcon;
            ((RectTransform)((Component)oRune).transform).anchoredPosition = new Vector2(
                oHollowRect.x + ( liHollowMargin + liLeftEdge + i * liSlotPitch ) * lfScaleX,
                oHollowRect.yMax - ( liHollowMargin + liTopEdge ) * lfScale - lfIconHeight );
            ((RectTransform)((Component)oRune).transform).sizeDelta = new Vector2( oIcon.width * lfScaleX, lfIconHeight );
        }
    }

    // The magic shelf holds rune indices (-1 = empty slot); each rune's icon
    // comes from the magic rune textures.
    private Texture2D fRuneIcon( int piRune )
    {
        // Negative and out-of-range indices give no icon, and the caller disables that slot.
        if ( piRune < 0 || piRune >= mOSession.Magic.RuneCount ) return null;
        return UWIconCache.Texture( UWModernUi.Data.Textures.GetTextureByType( Hardware.MagicRunes, mOSession.Magic.RuneObject( piRune ) ), UWModernUi.Filter );
    }
}
