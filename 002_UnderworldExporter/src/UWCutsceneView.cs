using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/**
 *	<summary>One full-screen viewing surface shared by the boot pictures and
 *	the cutscene animations. It owns a canvas of its own, the picture image and
 *	its subtitle image, and holds no frame sequence: a host feeds it one decoded
 *	frame at a time.</summary>
 *	<remarks>
 *	The 320x200 picture is point-filtered, so it fills the window without
 *	smoothing the pixels. Everything is created in code rather than held in
 *	the scene.
 *	</remarks>
 */
public sealed class UWCutsceneView
{
	// Width of the subtitle draw rectangle, in picture pixels.
	private const int SubtitleWidth = 320;

	/** <summary>Width of the 320x200 picture, in pixels.</summary> */
	public const int ScreenWidth = 320;

	/** <summary>Height of the 320x200 picture, in pixels.</summary> */
	public const int ScreenHeight = 200;

	private readonly UWIntroPlayer mOPlayer;

	private Canvas mOCanvas;
	private RawImage mOPictureImage;
	private RectTransform mOFullScreenFrame;
	private Image mOBackdrop;
	private RawImage mOSubtitleImage;

	private Texture2D mOPictureTexture;
	/// <summary>
	/// Null until EnsureCanvas. It holds 320 * 200 = 64000 pixels, and row 0 is the bottom line of
	/// the picture.
	/// </summary>
	private Color32[] mOPictureBuffer;

	private UWCutscene mOAnimation;

	/**
	 *	<summary>Time, unscaled, at which the current line's last frame is done;
	 *	HideSubtitleWhenDue clears a line once it has been up that long.</summary>
	 */
	private float mfSubtitleUntil;

	// True while the picture sits in the place the originals gave it, inside the
	// classic viewport, rather than on the full-screen surface.
	private bool mbInViewport;

	// Modern Interface gives the close-up its own leather frame so the picture
	// does not stop just short of the edge of its own background.
	private RawImage mOModernFrame;
	private Texture2D mOModernFrameTexture;
	private bool mbModernFrame;
	private const int ModernFrameBorder = 3;

	// Final-death animation files; they are drawn slightly lower than the
	// measured viewport position.
	private const string FinalDeathFilePrefix = "CS403.";

	// Downward shift of the final-death pictures, in source pixels.
	private const float FinalDeathNudgeY = 2f;

	// The animation whose painted block anchors the viewport offset shared by
	// every cutscene.
	private const string ViewportReferenceFile = "CS402.N01";

	// Canvas pixels from the top-left corner of the decoded picture to the
	// classic viewport's interior origin; measured once, then reused for every
	// animation.
	private static bool mbViewportOffsetKnown;
	/// <summary>
	/// Static, so every view shares one offset; once confirmed, it is never measured again for the
	/// life of the process.
	/// </summary>
	private static Vector2 mOViewportOffset;

	// Canvas-pixel corner and size of the current animation's painted block;
	// the layout pass keeps the picture pinned to it as the canvas resizes.
	private Vector2 mOCropCorner;
	private Vector2 mOCropSize;
	/// <summary>
	/// True only between a successful viewport crop and the next PlacePicture(false), PlaceWindow
	/// or crop attempt.
	/// </summary>
	private bool mbCropPlaced;

	// Picture brightness, applied as a colour multiplier over the picture
	// without changing the decoded frames.
	private float mfBrightness = 1f;

	// 6-bit VGA samples widened once to 8-bit, used by ShowIndexed for the
	// picture's palette and its optional overlay palette.
	private readonly Color32[] mOPalette8	= new Color32[ 256 ];
	private readonly Color32[] mOOverlay8	= new Color32[ 256 ];

	// ----------------------------------------
	//					Constructor
	// ----------------------------------------

	// The owner provides the DataImport, the cutscene path and the subtitle
	// offset; nothing else about the player is needed here.
	public UWCutsceneView( UWIntroPlayer pOPlayer )
	{
		mOPlayer	= pOPlayer;
	}

	// ----------------------------------------
	//					Properties
	// ----------------------------------------

	/** <summary>The animation last opened, or null before the first one opens.</summary> */
	public UWCutscene Animation
	{
		get { return mOAnimation; }
	}

	/**
	 *	<summary>Whether the picture sits in the place the originals gave it,
	 *	over the game screen rather than over the whole scene.</summary>
	 */
	public bool InViewport
	{
		get { return mbInViewport; }
		set { mbInViewport = value; }
	}

	// The 320x200 picture buffer, exposed so callers can draw into it and then
	// call UploadPicture.
	public Color32[] PictureBuffer
	{
		get { return mOPictureBuffer; }
	}

	// ----------------------------------------
	//					Routines
	// ----------------------------------------

	/**
	 *	<summary>Places the picture in the classic viewport, which is where the
	 *	originals drew it, or on the full-screen canvas for the boot pictures.</summary>
	 */
	// pbInViewport: true to put the picture back in the place the originals
	// gave it, false to return it to the full-screen canvas.
	public void PlacePicture( bool pbInViewport )
	{
		mbInViewport = pbInViewport;

		// Leaving the viewport drops the crop, so fFollowFrame stops pulling the picture back into
		// the viewport.
		if ( !pbInViewport )
		{
			mbCropPlaced = false;
		}

		if ( mOPictureImage == null )
		{
			return;
		}

		RectTransform picRect = ( RectTransform ) mOPictureImage.transform;
		// Viewport pictures hang from the canvas itself; full-screen pictures
		// sit as the first child of the full-screen frame.
		Transform target = ( pbInViewport || mOFullScreenFrame == null )
			? mOCanvas.transform : mOFullScreenFrame;

		if ( picRect.parent != target )
		{
			picRect.SetParent( target, false );
			// Index 2 matches the creation order in EnsureCanvas: backdrop, full-screen frame,
			// picture, subtitle.
			picRect.SetSiblingIndex( ( target == mOCanvas.transform ) ? 2 : 0 );
		}

		if ( !pbInViewport )
		{
			picRect.anchorMin	= Vector2.zero;
			picRect.anchorMax	= Vector2.one;
			picRect.offsetMin	= Vector2.zero;
			picRect.offsetMax	= Vector2.zero;
			// This resets any crop left by PlaceWindow or the viewport crop, so the whole texture
			// shows again.
			mOPictureImage.uvRect	= new Rect( 0f, 0f, 1f, 1f );
		}
	}

	/**
	 *	<summary>Places the picture over a window of the full-screen frame and
	 *	shows only that part of the picture.</summary>
	 */
	// piX   : window rectangle X in original 320x200 screen coordinates.
	// piTop : window top row in the same space, y growing downwards.
	// piWidth, piHeight: window rectangle size in original pixels.
	public void PlaceWindow( int piX, int piTop, int piWidth, int piHeight )
	{
		// A window counts as in the viewport, so the backdrop stays off. The crop and leather
		// flags are cleared so fFollowFrame and the leather frame leave this placement alone.
		mbInViewport		= true;
		mbModernFrame		= false;
		mbCropPlaced		= false;

		if ( mOPictureImage == null || mOFullScreenFrame == null )
		{
			return;
		}

		RectTransform picRect = ( RectTransform ) mOPictureImage.transform;

		if ( picRect.parent != mOFullScreenFrame )
		{
			picRect.SetParent( mOFullScreenFrame, false );
			picRect.SetSiblingIndex( 0 );
		}

		float fLeft		= piX / ( float ) ScreenWidth;
		// Anchors and UVs count from the bottom, so the window's top row is flipped. With piTop 20
		// and piHeight 100, the bottom is (200 - 20 - 100) / 200 = 0.4 and the top is 0.9.
		float fBottom	= ( ScreenHeight - piTop - piHeight ) / ( float ) ScreenHeight;
		float fWidth	= piWidth / ( float ) ScreenWidth;
		float fHeight	= piHeight / ( float ) ScreenHeight;

		// The picture texture is drawn bottom-up, so the source rectangle is
		// left + width horizontally, and y = 1 - top - height vertically.
		picRect.anchorMin	= new Vector2( fLeft, fBottom );
		picRect.anchorMax	= new Vector2( fLeft + fWidth, fBottom + fHeight );
		picRect.offsetMin	= Vector2.zero;
		picRect.offsetMax	= Vector2.zero;
		mOPictureImage.uvRect	= new Rect( fLeft, fBottom, fWidth, fHeight );
	}

	private void fPlaceViewportCrop( string psPath )
	{
		// Cleared first, so any early return leaves fFollowFrame idle rather than re-anchoring to
		// the previous animation's block.
		mbCropPlaced	= false;

		// The screen size is checked because it divides the rectangle into anchors below.
		if ( !mbInViewport || mOPictureImage == null
			|| Screen.width <= 0 || Screen.height <= 0 )
		{
			return;
		}

		UWGameUI pOUi = UWScene.GameUi;

		if ( pOUi == null )
		{
			return;
		}

		// Measure the picture: most animations leave line zero blank above
		// their first object, which would otherwise draw a flat black bar
		// across the top of the viewport.
		RectInt paintedBlock = fMeasurePaintedBlock( psPath );
		Vector2 frameOffset	= fGetViewportCanvasOffset( pOUi, psPath, paintedBlock );
		Vector2 corner		= new Vector2( paintedBlock.x, paintedBlock.y ) + frameOffset;

		// The final-death pictures sit slightly lower than the others.
		if ( Path.GetFileName( psPath ).StartsWith( FinalDeathFilePrefix,
			System.StringComparison.OrdinalIgnoreCase ) )
		{
			corner.y += FinalDeathNudgeY;
		}

		Rect rect			= pOUi.ClassicScreen.GetUiPictureScreenRect( corner,
			new Vector2( paintedBlock.width, paintedBlock.height ) );

		// Keep the picture pinned to the same interior point as the canvas
		// changes size.
		mOCropCorner	= corner;
		mOCropSize		= new Vector2( paintedBlock.width, paintedBlock.height );
		mbCropPlaced	= true;

		// Modern Interface paints its own leather border around the picture.
		mbModernFrame	= UWControlScheme.Ui.Policy.CutsceneInLeatherFrame;

		// With the leather frame, the picture's rectangle comes from fPlaceModernFrame instead.
		// fFollowFrame skips modern placements, so the frame keeps this place until the next open.
		if ( mbModernFrame )
		{
			rect = fPlaceModernFrame( pOUi, paintedBlock );
		}

		RectTransform picRect = ( RectTransform ) mOPictureImage.transform;

		// Anchors are fractions of the screen. A rectangle starting at x 480 on a 1920-wide screen
		// anchors at 0.25.
		picRect.anchorMin = new Vector2( rect.xMin / Screen.width,
			rect.yMin / Screen.height );
		picRect.anchorMax = new Vector2( rect.xMax / Screen.width,
			rect.yMax / Screen.height );
		picRect.offsetMin = Vector2.zero;
		picRect.offsetMax = Vector2.zero;
		// uvRect picks the painted block out of the 320x200 texture; without it
		// the picture image shows the whole texture, border rim and all.
		mOPictureImage.uvRect = new Rect( paintedBlock.x / ( float ) ScreenWidth,
			( ScreenHeight - paintedBlock.y - paintedBlock.height ) / ( float ) ScreenHeight,
			paintedBlock.width / ( float ) ScreenWidth,
			paintedBlock.height / ( float ) ScreenHeight );
	}

	/**
	 *	<summary>Paints the close-up's leather frame for Modern Interface and
	 *	returns the picture's own rectangle: the block is scaled by the pixel
	 *	scale and placed near the middle of the screen, with the frame around
	 *	it.</summary>
	 */
	private Rect fPlaceModernFrame( UWGameUI pOUi, RectInt pOBlock )
	{
		float fScaleF	= UWModernUi.PixelScale;
		// Screen-pixel size of the picture. At a pixel scale of 2 a 300-pixel-wide block is 600
		// wide, and on a 1920-wide screen its left edge is at 660.
		float fPicW		= pOBlock.width * fScaleF;
		float fPicH		= pOBlock.height * fScaleF;

		// Centred horizontally, and a little below the middle vertically.
		Rect pictureRect = new Rect(
			Mathf.Round( ( Screen.width - fPicW ) * 0.5f ),
			Mathf.Round( Screen.height * 0.55f - fPicH * 0.5f ),
			fPicW, fPicH );

		// Frame texture size: the picture block plus the border margins.
		int iCellW	= pOBlock.width + 4 + 3 + 6;
		int iCellH	= pOBlock.height + 3 + 4 + 6;

		if ( mOModernFrame == null )
		{
			GameObject lOModernFrame	= new GameObject( "Modern frame",
				typeof( RectTransform ), typeof( RawImage ) );

			lOModernFrame.transform.SetParent( mOCanvas.transform, false );
			mOModernFrame	= lOModernFrame.GetComponent< RawImage >();
			mOModernFrame.raycastTarget = false;
			UWPixelArtUI.Apply( mOModernFrame );
		}

		// The leather texture is rebuilt only when the block size changes; animations with the
		// same block reuse it.
		if ( mOModernFrameTexture == null
			|| mOModernFrameTexture.width != iCellW
			|| mOModernFrameTexture.height != iCellH )
		{
			if ( mOModernFrameTexture != null )
			{
				// Unity does not free a texture created in code on its own, so the old one is
				// destroyed before it is replaced.
				Object.Destroy( mOModernFrameTexture );
			}

			mOModernFrameTexture		= UWModernHudArt.BuildLeather(
				pOUi.mOUWData.Textures, iCellW, iCellH,
				pOUi.TextureFilterMode, 0 );
			mOModernFrame.texture		= mOModernFrameTexture;
		}

		// Under the picture, which then draws over any cell that touches it.
		int iOrder = mOPictureImage.transform.GetSiblingIndex();

		// The frame is only ever moved down, to the picture's index, which pushes the picture one
		// place up. If the frame already sits below the picture, it is left alone.
		if ( mOModernFrame.transform.GetSiblingIndex() > iOrder )
		{
			mOModernFrame.transform.SetSiblingIndex( iOrder );
		}

		// Frame rectangle: starts 7 picture pixels left of and below the
		// picture, scaled to screen pixels.
		Rect frameRect = new Rect(
			pictureRect.x - 7f * fScaleF,
			pictureRect.y - 7f * fScaleF,
			iCellW * fScaleF, iCellH * fScaleF );

		RectTransform frameXf	= ( RectTransform ) mOModernFrame.transform;

		frameXf.anchorMin	= new Vector2( frameRect.xMin / Screen.width,
			frameRect.yMin / Screen.height );
		frameXf.anchorMax	= new Vector2( frameRect.xMax / Screen.width,
			frameRect.yMax / Screen.height );
		frameXf.offsetMin	= Vector2.zero;
		frameXf.offsetMax	= Vector2.zero;

		return pictureRect;
	}

	// Canvas-pixel offset from a picture's own corner to the same point on any
	// other cutscene: every animation hangs from one measured viewport, so the
	// offset is fixed once the reference file confirms it.
	private Vector2 fGetViewportCanvasOffset( UWGameUI pOUi, string psPath,
		RectInt pOBlock )
	{
		if ( !mbViewportOffsetKnown )
		{
			// Until the reference file exists, nothing is cached, so this branch runs again on
			// every open and each animation uses its own block.
			string psReference = Path.Combine( mOPlayer.CutsPath,
				ViewportReferenceFile );
			// Without the reference file the picture's own block stands in.
			RectInt reference	= File.Exists( psReference )
				? fMeasurePaintedBlock( psReference ) : pOBlock;
			// The offset is the viewport corner for a block of the reference's size, minus that
			// block's own corner in the picture. Adding it to any block's corner, as the crop
			// does, gives that block's canvas corner. For example, a reference block at (4, 1)
			// with its viewport corner at (52, 19) gives (48, 18), and a later block at (10, 2)
			// then lands at (58, 20).
			mOViewportOffset	= UWClassicScreen.GetViewportPictureCorner(
				new Vector2( reference.width, reference.height ) )
				- new Vector2( reference.x, reference.y );
			// Only a confirmed measurement is cached.
			mbViewportOffsetKnown = File.Exists( psReference );
		}

		return mOViewportOffset;
	}

	private static RectInt fMeasurePaintedBlock( string psPath )
	{
		int iX, iY, iW, iH;
		UWCutscene.MeasurePaintedBlock( psPath, out iX, out iY, out iW, out iH );
		return new RectInt( iX, iY, iW, iH );
	}

	/**
	 *	<summary>Opens one of the cutscene files; returns its animation, or
	 *	null after a warning that lets the track carry on without it. Its first
	 *	frame is shown.</summary>
	 */
	public UWCutscene OpenAnimation( string psFileName )
	{
		try
		{
			string psPath = Path.Combine( mOPlayer.CutsPath, psFileName );

			if ( !File.Exists( psPath ) )
			{
				Debug.LogWarning( "UWIntroPlayer: " + psFileName + " missing, picture track paused." );
				// The previous animation is dropped too, so ShowFrame and the subtitle colours
				// stop using it.
				mOAnimation = null;
				return null;
			}

			mOAnimation = new UWCutscene( psPath );
			fPlaceViewportCrop( psPath );
			ShowFrame( 0 );
		}
		catch ( System.Exception oEx )
		{
			Debug.LogWarning( "UWIntroPlayer: " + psFileName + " not readable - " + oEx.Message );
			// This also catches failures from the crop or the first frame, in which case the
			// animation that just opened is discarded.
			mOAnimation = null;
		}

		return mOAnimation;
	}

	/** <summary>Copies the given frame into the picture and shows it.</summary> */
	public void ShowFrame( int piFrame )
	{
		if ( mOAnimation == null || mOPictureImage == null )
		{
			return;
		}

		// Out-of-range frames are ignored, and the picture keeps the last frame shown.
		if ( piFrame < 0 || piFrame >= mOAnimation.FrameCount )
		{
			return;
		}

		byte[] pixels = mOAnimation.GetFrame( piFrame );

		for ( int piY = 0 ; piY < mOAnimation.Height ; ++piY )
		{
			int sourceRow	= piY * mOAnimation.Width;
			// Textures are bottom-up; flip so the picture reads top-down.
			int destRow	= ( mOAnimation.Height - 1 - piY ) * mOAnimation.Width;

			for ( int piX = 0 ; piX < mOAnimation.Width ; ++piX )
			{
				byte index		= pixels[ sourceRow + piX ];
				// Each index reads three consecutive palette bytes; index 5 reads bytes 15, 16 and
				// 17.
				mOPictureBuffer[ destRow + piX ]	= new Color32(
					mOAnimation.PaletteRgb[ index * 3 ],
					mOAnimation.PaletteRgb[ index * 3 + 1 ],
					mOAnimation.PaletteRgb[ index * 3 + 2 ],
					255 );
			}
		}

		mOPictureTexture.SetPixels32( mOPictureBuffer );
		mOPictureTexture.Apply();
		mOPictureImage.enabled = true;
	}

	/**
	 *	<summary>Converts one 320x200 indexed image through its 6-bit palette,
	 *	with an optional overlay drawn over it, then shows it.</summary>
	 */
	// pyIndices: 320x200 chunky indices. pyPalette6: its 256 VGA entries as
	// 0..63 triples. pyOverlay and pyOverlayPalette6: optional overlay, drawn
	// wherever its index is not zero.
	public void ShowIndexed( byte[] pyIndices, byte[] pyPalette6,
		byte[] pyOverlay = null, byte[] pyOverlayPalette6 = null )
	{
		if ( mOPictureImage == null || mOPictureTexture == null
			|| pyIndices == null || pyPalette6 == null )
		{
			return;
		}

		for ( int iCol = 0; iCol < 256; ++iCol )
		{
			mOPalette8[ iCol ]	= new Color32( fWiden( pyPalette6[ iCol * 3 ] ),
				fWiden( pyPalette6[ iCol * 3 + 1 ] ),
				fWiden( pyPalette6[ iCol * 3 + 2 ] ), 255 );

			// The overlay palette is widened whenever it is given, but it is only read when the
			// overlay indices are given as well. Otherwise the entries from an earlier call stay
			// in place unused.
			if ( pyOverlayPalette6 != null )
			{
				mOOverlay8[ iCol ] = new Color32(
					fWiden( pyOverlayPalette6[ iCol * 3 ] ),
					fWiden( pyOverlayPalette6[ iCol * 3 + 1 ] ),
					fWiden( pyOverlayPalette6[ iCol * 3 + 2 ] ), 255 );
			}
		}

		bool bHasOverlay	= pyOverlay != null && pyOverlayPalette6 != null;

		for ( int iLine = 0; iLine < ScreenHeight; ++iLine )
		{
			int iSrcRow	= iLine * ScreenWidth;
			int iDstRow	= ( ScreenHeight - 1 - iLine ) * ScreenWidth;

			for ( int iCol = 0; iCol < ScreenWidth; ++iCol )
			{
				byte yOverlay	= bHasOverlay ? pyOverlay[ iSrcRow + iCol ] : (byte) 0;

				// Overlay index 0 is see-through and lets the base picture show.
				mOPictureBuffer[ iDstRow + iCol ] = ( yOverlay != 0 )
					? mOOverlay8[ yOverlay ] : mOPalette8[ pyIndices[ iSrcRow + iCol ] ];
			}
		}

		mOPictureTexture.SetPixels32( mOPictureBuffer );
		mOPictureTexture.Apply();
		mOPictureImage.enabled = true;

		// Indexed pictures are shown at normal brightness.
		SetBrightness( 1f );
	}

	// 6-bit VGA gun to full byte by bit replication.
	private static byte fWiden( byte pyValue )
	{
		int iSix	= pyValue & 0x3F;
		// Bit replication spreads 0..63 over 0..255 so both ends map exactly: 63 gives 252 | 3 =
		// 255, 0 stays 0, and 32 gives 128 | 2 = 130. The 0x3F mask drops the top two bits, so an
		// input of 64 widens like 0.
		return ( byte )( ( iSix << 2 ) | ( iSix >> 4 ) );
	}

	// Multiplies the picture's colour: 1 is normal, 0 is black.
	public void SetBrightness( float pfBrightness )
	{
		mfBrightness = pfBrightness;

		if ( mOPictureImage != null )
		{
			mOPictureImage.color = new Color( mfBrightness, mfBrightness, mfBrightness, 1f );
		}
	}

	public void ShowLine( string psSubtitle, int piColourIndex, float pfUntil )
	{
		ShowSubtitle( psSubtitle, fGetColour( piColourIndex ) );
		// The end time is compared with Time.unscaledTime, so pfUntil must be on that clock. A
		// changed time scale neither shortens nor extends a line.
		mfSubtitleUntil = pfUntil;
	}

	/**
	 *	<summary>Clears the current line once it is shown and its display
	 *	time has run out.</summary>
	 */
	public void HideSubtitleWhenDue()
	{
		if ( mOSubtitleImage != null
			&& UWTextLabel.Get( mOSubtitleImage ).IsShown
			&& Time.unscaledTime >= mfSubtitleUntil )
		{
			UWTextLabel.Hide( mOSubtitleImage );
		}
	}

	// Line colours come straight off the animation's own palette, the same one
	// the picture draws with, so they match the picture exactly. Without it the
	// game's first palette is used, and black falls back to white.
	private Color32 fGetColour( int piColourIndex )
	{
		// The index must be within 0..255 here. In the fallback, the byte cast wraps it: 300 reads
		// entry 44, and -1 reads entry 255.
		if ( mOAnimation != null && mOAnimation.PaletteRgb != null
			&& piColourIndex >= 0 && piColourIndex < 256 )
		{
			return new Color32(
				mOAnimation.PaletteRgb[ piColourIndex * 3 ],
				mOAnimation.PaletteRgb[ piColourIndex * 3 + 1 ],
				mOAnimation.PaletteRgb[ piColourIndex * 3 + 2 ], 255 );
		}

		try
		{
			byte[] rgb = mOPlayer.Data.Palettes.GetPalette( 0 ).GetRGB( ( byte ) piColourIndex );

			if ( rgb[ 0 ] == 0 && rgb[ 1 ] == 0 && rgb[ 2 ] == 0 )
			{
				return new Color32( 255, 255, 255, 255 );
			}

			return new Color32( rgb[ 0 ], rgb[ 1 ], rgb[ 2 ], 255 );
		}
		catch
		{
			// Any failure to read the game palette also gives white.
			return new Color32( 255, 255, 255, 255 );
		}
	}

	/**
	 *	<summary>Shows (or hides, when empty) the subtitle in the given UI
	 *	colour, using the engine's own font.</summary>
	 */
	public void ShowSubtitle( string psText, Color32 pOColour )
	{
		if ( mOSubtitleImage == null )
		{
			return;
		}

		// A null or empty text hides the label rather than drawing an empty one.
		if ( string.IsNullOrEmpty( psText ) )
		{
			UWTextLabel.Hide( mOSubtitleImage );
			return;
		}

		// Wrapped to the 320-pixel width of the game screen.
		UWDataImport.UWData.UWFont pOFont = mOPlayer.Data.Fonts.Get( UWDataImport.UWData.UWFonts.FontType.font_bonbsmall );
		System.Collections.Generic.List<string> pOLines = UWFontRenderer.WrapText( pOFont, psText, SubtitleWidth );
		UWTextLabel.Get( mOSubtitleImage ).SetText( pOFont, pOLines, SubtitleWidth,
			new Color32[] { pOColour },
			UWDataImport.UWData.UWTextRaster.ColoursEnum.PerLine,
			true, FilterMode.Point, false, FontStyle.Normal, -0.5f, 0f );
	}

	/**
	 *	<summary>Paints one of the engine's own bitmap screens full screen.
	 *	Returns false and leaves the black backdrop when the texture is
	 *	absent.</summary>
	 */
	public bool DrawFullScreenBitmap( UWDataImport.UWData.UWTexture.TextureTypes peType )
	{
		// The canvas is built first so the buffer exists. PlacePicture(false) drops any viewport
		// crop. The picture image's visibility is left as it is.
		EnsureCanvas();
		PlacePicture( false );
		UWDataImport.DataImport pOData = mOPlayer.Data;

		if ( pOData == null || mOPictureBuffer == null )
		{
			return false;
		}

		UWDataImport.UWData.UWTexture pOTexture = pOData.Textures.BitmapFiles.ContainsKey( peType )
			? pOData.Textures.GetTextureByType( peType, 0 ) : null;

		if ( pOTexture == null )
		{
			return false;
		}

		UWDataImport.UWData.UWColor32[] pOSource = pOTexture.GetUWColor32();

		if ( pOSource == null )
		{
			return false;
		}

		// The texture is read from its last row, which lands on the picture
		// buffer's first.
		for ( int iClear = 0; iClear < mOPictureBuffer.Length; ++iClear )
		{
			mOPictureBuffer[ iClear ] = new Color32( 0, 0, 0, 255 );
		}

		// The copy is limited to 320x200. With a taller texture, only its last 200 rows are
		// copied, and anything the texture does not cover stays black from the clear above.
		int iWidth	= Mathf.Min( pOTexture.Width, ScreenWidth );
		int iHeight	= Mathf.Min( pOTexture.Height, ScreenHeight );

		for ( int iLine = 0 ; iLine < iHeight ; ++iLine )
		{
			int iSrcRow	= ( pOTexture.Height - 1 - iLine ) * pOTexture.Width;
			int iDstRow	= iLine * ScreenWidth;

			for ( int iCol = 0 ; iCol < iWidth ; ++iCol )
			{
				int iSrc	= iSrcRow + iCol;

				// Pixels past the end of the source array are skipped and stay black.
				if ( iSrc < 0 || iSrc >= pOSource.Length )
				{
					continue;
				}

				// Drawn fully opaque.
				mOPictureBuffer[ iDstRow + iCol ]	= new Color32(
					pOSource[ iSrc ].R, pOSource[ iSrc ].G, pOSource[ iSrc ].B, 255 );
			}
		}

		mOPictureTexture.SetPixels32( mOPictureBuffer );
		// No mipmaps are built, and the texture stays readable so later SetPixels32 calls still
		// work.
		mOPictureTexture.Apply( false, false );

		// The caller decides how long the screen stays up.
		return true;
	}

	/** <summary>Clears the picture to black.</summary> */
	public void FillBlack()
	{
		if ( mOPictureBuffer == null || mOPictureTexture == null )
		{
			return;
		}

		for ( int piClear = 0; piClear < mOPictureBuffer.Length; ++piClear )
		{
			mOPictureBuffer[ piClear ] = new Color32( 0, 0, 0, 255 );
		}

		UploadPicture();
	}

	/**
	 *	<summary>Pushes the current contents of PictureBuffer to the picture
	 *	texture.</summary>
	 */
	public void UploadPicture()
	{
		// EnsureCanvas must have run first; there is no null check here, unlike FillBlack.
		mOPictureTexture.SetPixels32( mOPictureBuffer );
		mOPictureTexture.Apply( false, false );
	}

	/** <summary>Shows the picture image.</summary> */
	public void ShowPicture()
	{
		// As with UploadPicture, this needs EnsureCanvas to have run.
		mOPictureImage.enabled = true;
	}

	/** <summary>Hides the picture image.</summary> */
	public void HidePicture()
	{
		if ( mOPictureImage != null )
		{
			mOPictureImage.enabled = false;
		}
	}

	public void EnsureCanvas()
	{
		// Built once; later calls return here.
		if ( mOCanvas != null )
		{
			return;
		}

		mOCanvas	= UWUiKit.CreateClassicCanvas( mOPlayer.transform, "UW Intro Canvas", 100 );

		mOBackdrop	= UWUiKit.CreateBackdrop( mOCanvas.transform, "Backdrop", Color.black );
		// The backdrop starts hidden, and LateUpdate shows it behind full-screen pictures.
		mOBackdrop.enabled = false;

		mOFullScreenFrame	= UWUiKit.CreateClassicFrame( mOCanvas.transform, "Full screen frame" );

		// Clamp keeps a cropped uvRect near the texture's edge from sampling the opposite side.
		mOPictureTexture	= new Texture2D( ScreenWidth, ScreenHeight, TextureFormat.RGBA32, false );
		mOPictureTexture.name = "UWIntroPlayer.cs:988";
		mOPictureTexture.filterMode = FilterMode.Point;
		mOPictureTexture.wrapMode = TextureWrapMode.Clamp;
		mOPictureBuffer		= new Color32[ ScreenWidth * ScreenHeight ];

		// Created after the backdrop and frame so the picture image is a
		// sibling drawn above both; PlacePicture moves it into the frame for
		// full-screen pictures.
		mOPictureImage		= UWUiKit.CreateRawImage( mOCanvas.transform, "Picture", UWUiKit.Centre, UWUiKit.Centre, false );
		// Stretches the picture over the whole canvas.
		UWUiKit.Stretch( mOPictureImage.rectTransform );

		mOPictureImage.texture	= mOPictureTexture;
		mOSubtitleImage	= UWUiKit.CreateRawImage( mOCanvas.transform, "Subtitle", UWUiKit.Centre, new Vector2( 0.5f, 0f ), false );
		// Placed at once, so the first line is not drawn at the default position before the next
		// LateUpdate.
		fPlaceSubtitle();
		((RectTransform)mOSubtitleImage.transform).gameObject.AddComponent<UWPixelAspectFrame>();
	}

	public void LateUpdate()
	{
		if ( mOBackdrop == null || mOPictureImage == null )
		{
			return;
		}

		// The black backdrop only sits behind a full-screen picture; viewport
		// placements are never backdropped.
		bool bShowBackdrop	= mOPictureImage.enabled && !mbInViewport;

		if ( mOBackdrop.enabled != bShowBackdrop )
		{
			mOBackdrop.enabled = bShowBackdrop;
		}

		if ( mOModernFrame != null )
		{
			// The leather frame shows only with a visible picture placed in the viewport in Modern
			// Interface.
			mOModernFrame.enabled	= mOPictureImage.enabled && mbInViewport && mbModernFrame;
		}

		// The screen rectangle depends on the window size, so the crop is re-anchored every frame.
		fFollowFrame();

		if ( mOFullScreenFrame != null )
		{
			mOFullScreenFrame.anchoredPosition = new Vector2( UWHelpLayout.FrameShift( UWUiFit.CanvasWidth ), 0f );
		}

		fPlaceSubtitle();
	}

	private void fFollowFrame()
	{
		if ( !mbCropPlaced || !mbInViewport || mbModernFrame
			|| mOPictureImage == null || Screen.width <= 0 || Screen.height <= 0 )
		{
			return;
		}

		UWGameUI pOGameUi = UWScene.GameUi;

		if ( pOGameUi == null )
		{
			return;
		}

		Rect screenRect = pOGameUi.ClassicScreen.GetUiPictureScreenRect( mOCropCorner, mOCropSize );
		RectTransform picRect = ( RectTransform ) mOPictureImage.transform;
		Vector2 anchorMin = new Vector2( screenRect.xMin / Screen.width, screenRect.yMin / Screen.height );
		Vector2 anchorMax = new Vector2( screenRect.xMax / Screen.width, screenRect.yMax / Screen.height );

		if ( picRect.anchorMin != anchorMin || picRect.anchorMax != anchorMax )
		{
			picRect.anchorMin = anchorMin;
			picRect.anchorMax = anchorMax;
		}
	}

	private void fPlaceSubtitle()
	{
		if ( mOSubtitleImage == null )
		{
			return;
		}

		// Follows the frame's horizontal shift and the player's subtitle offset.
		Vector2 position	= new Vector2( UWHelpLayout.FrameShift( UWUiFit.CanvasWidth ), -100f + mOPlayer.SubtitleBottomOffset );

		if ( mOSubtitleImage.rectTransform.anchoredPosition != position )
		{
			mOSubtitleImage.rectTransform.anchoredPosition	= position;
		}
	}
}
