using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;

/// <summary>
/// The backdrop plates the HUD draws behind its regions — the message well,
/// the spell panel, the flasks, the power gem, the rune hollow.
/// </summary>
public class UWModernPartBacks : UWModernPart
{
    // Thickness of the back plate past the region it stands behind.
    private const int PartBackPad = 3;

    // Every region that gets a back plate behind it.
    private static readonly UWModernLayout.ElementEnum[] mePartsWithBackBehind =
    {
        UWModernLayout.ElementEnum.Heading,
        UWModernLayout.ElementEnum.Vitals,
        UWModernLayout.ElementEnum.Messages,
        UWModernLayout.ElementEnum.Spells,
        UWModernLayout.ElementEnum.PowerGem,
        UWModernLayout.ElementEnum.HealthFlask,
        UWModernLayout.ElementEnum.ManaFlask,
        UWModernLayout.ElementEnum.RuneHollow,
    };

    private readonly UWModernMessageBox mOMessages;

    /// <summary>
    /// Indexed in step with mePartsWithBackBehind, and the texture slot array below must hold one
    /// entry per region, eight at present.
    /// </summary>
    private readonly RawImage[]         mOPartBacks        = new RawImage[ mePartsWithBackBehind.Length ];

    // Texture slot per back.
    private readonly UWVersionedTexture[] mOPartBackTextures = new UWVersionedTexture[]
    {
        new UWVersionedTexture(), new UWVersionedTexture(), new UWVersionedTexture(), new UWVersionedTexture(),
        new UWVersionedTexture(), new UWVersionedTexture(), new UWVersionedTexture(), new UWVersionedTexture(),
    };

    public UWModernPartBacks( UWModernHud pOHud, UWModernMessageBox pOMessages ) : base( pOHud )
    {
        mOMessages = pOMessages;
    }

    public override void Build( Transform pORoot )
    {
        for ( int i = 0; i < mePartsWithBackBehind.Length; i++ )
        {
            mOPartBacks[ i ] = UWUiKit.CreateRawImage( pORoot, "Back " + mePartsWithBackBehind[ i ], Vector2.zero, Vector2.zero );
            UWPixelArtUI.Apply( mOPartBacks[ i ] );
        }
    }

    protected override void fUpdate()
    {
        // While the classic frame is active it owns every region's art.
        bool lbFrameActive = UWModernClassicFrame.IsActive;

        for ( int i = 0; i < mePartsWithBackBehind.Length; i++ )
        {
            // Every back is disabled and no texture work is done while the frame is active.
            if ( lbFrameActive )
            {
                mOPartBacks[ i ].enabled = false;
                continue;
            }

            UWModernLayout.ElementEnum leElement = mePartsWithBackBehind[ i ];
            RawImage oBack = mOPartBacks[ i ];
            UWModernBacks.Back oDef = UWModernBacks.Get( leElement );
            Rect oRegion = Rect.zero;
            // TryGetRect is only asked when the back has a shape, so a region with no shape keeps
            // oRegion at zero and stays hidden.
            bool lbShown = oDef.Shape != UWBackdropArt.ShapeEnum.None && UWModernLayout.TryGetRect( leElement, out oRegion );

            // The message well's back shows only while the message box is
            // shown or a scroll is on the stage.
            if ( leElement == UWModernLayout.ElementEnum.Messages && lbShown )
            {
                lbShown = mOMessages.IsBoxShown || UWModernLayout.IsScrollShown;

                mOMessages.HideBox();
            }

            if ( !lbShown )
            {
                oBack.enabled = false;
                continue;
            }

            // The scale is floored at 1 so the division stays finite even before a pixel scale is
            // set. For example, a 100 by 40 region at scale 2 gives a 56 by 26 unit stripe, drawn
            // 112 by 52 pixels.
            float lfScale    = Mathf.Max( 1f, fScaleOf( leElement ) );
            int   liStripeX  = Mathf.CeilToInt( oRegion.width  / lfScale ) + PartBackPad * 2;
            int   liStripeY  = Mathf.CeilToInt( oRegion.height / lfScale ) + PartBackPad * 2;

            // The stamp carries the art key and stripe size, so a back is rebuilt only when one of
            // these changes.
            UWArtStamp oStamp = UWVersionedTexture.Backs( oDef.Key, liStripeX, liStripeY );

            if ( !mOPartBackTextures[ i ].IsCurrent( oStamp ) )
            {
                oBack.texture = mOPartBackTextures[ i ].Set( oStamp,
                    UWModernHudArt.BuildBackdrop( UWModernUi.Data.Textures, liStripeX, liStripeY, oDef, UWModernUi.Filter, i + 1 ) );
            }

            RectTransform rt = ( RectTransform )oBack.transform;
            // The back is centred on the region, so the pad and any rounding from CeilToInt spread
            // evenly on both sides.
            rt.anchoredPosition = new Vector2( oRegion.center.x - liStripeX * lfScale * 0.5f, oRegion.center.y - liStripeY * lfScale * 0.5f );
            rt.sizeDelta        = new Vector2( liStripeX * lfScale, liStripeY * lfScale );
            oBack.enabled       = true;
        }
    }
}
