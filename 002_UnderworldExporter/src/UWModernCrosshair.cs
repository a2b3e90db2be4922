/*
 * Draws the centre-of-view HUD pieces: a crosshair dot or an art cursor, a hold-to-use progress
 * ring, the aimed-at target's name with a lock icon beside it, and pad button prompts below that
 * name. Build creates the fixed widgets once and OnPixelScale resizes them. fUpdate runs every
 * frame, moving everything to the view-centre offset and refreshing the ring. Every tenth of a
 * second it also rewrites the name and passes the same offset to the lock-icon and pad-prompt
 * helpers, which size themselves from that name. Key pictures and the no-key icon are built on
 * demand and rebuilt after the colour-vision version changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.Presentation;
using UWDataImport.UWData;

public class UWModernCrosshair : UWModernPart
{
	private Text mOTarget;
	private Image mOCrosshair;
	private RawImage mOTargetCursor;
	private Image mOHoldBar;

	/// <summary>
	/// Seconds left until the next target-name refresh; it counts down by unscaled time, so
	/// Time.timeScale does not slow the throttle.
	/// </summary>
	private float mfTargetTimer;

	public UWModernCrosshair(UWModernHud pOHud) : base(pOHud) { }

	public override void Build(Transform pORoot)
	{
		mOCrosshair = UWUiKit.CreateImage(pORoot, "Crosshair",
			new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
			new Color(1f, 1f, 1f, 0.85f));
		mOTargetCursor = UWUiKit.CreateRawImage(pORoot, "Spell target",
			new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), false);
		UWPixelArtUI.Apply(mOTargetCursor);
		// Hidden until fUpdate has a cursor texture to show.
		mOTargetCursor.enabled = false;
		mOTarget = UWUiKit.CreateText(pORoot, "Target",
			new Vector2(0.5f, 0.5f), new Vector2(0.5f, 1f), TextAnchor.UpperCenter,
			UWModernPalette.HudText, UWModernUi.TextUi, UWUiKit.HudText);
		mOLockIcon = UWUiKit.CreateRawImage(pORoot, "Door lock",
			new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), false);
		UWPixelArtUI.Apply(mOLockIcon);
		mOLockIcon.enabled = false;
		mOHoldBar = UWUiKit.CreateImage(pORoot, "Hold ring",
			new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
			UWModernPalette.WithAlpha(UWModernPalette.Accent, 0.9f));
		mOHoldBar.enabled = false;
		Texture2D oRing = UWModernActionBar.BuildRing(128, 60f, 7f);
		mOHoldBar.sprite = Sprite.Create(oRing,
			new Rect(0f, 0f, oRing.width, oRing.height), new Vector2(0.5f, 0.5f));
		mOHoldBar.color = Color.white;
		// A top-origin, clockwise Radial360 fill means fillAmount 0.25 draws a quarter arc from
		// twelve to three o'clock.
		mOHoldBar.type = Image.Type.Filled;
		mOHoldBar.fillMethod = Image.FillMethod.Radial360;
		mOHoldBar.fillOrigin = (int)Image.Origin360.Top;
		mOHoldBar.fillClockwise = true;
	}

	public override void OnPixelScale(float pfPixelScale)
	{
		base.OnPixelScale(pfPixelScale);
		float fScale = pfPixelScale;
		int iSize = FontSize;
		mOTarget.fontSize = iSize;
		// The dot is at least 4 units wide: scale 1 gives max(2,1)*2 = 4, and scale 3 gives 6.
		float f = Mathf.Max(2f, fScale);
		mOCrosshair.rectTransform.sizeDelta = new Vector2(f * 2, f * 2);
		mOTarget.rectTransform.anchoredPosition = new Vector2(0, -4 * fScale);
		mOTarget.rectTransform.sizeDelta = new Vector2(600, iSize * 2);
	}

	protected override void fUpdate()
	{
		// True only when neither the HUD nor a scheme modal is open; a null scheme counts as no
		// modal.
		bool bOpen = !mOHud.IsOpen && (mOScheme == null || !mOScheme.IsUIModalOpen);
		// Every widget is anchored at the screen middle, so this centre-relative offset is used
		// directly as anchoredPosition.
		Vector2 oOffset = UWModernClassicFrame.ViewCentre -
			new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		mOCrosshair.rectTransform.anchoredPosition = oOffset;
		mOTarget.rectTransform.anchoredPosition = oOffset + new Vector2(0, -4 * miPixelScale);
		bool bFree = UWModernPointer.IsFree;
		// The cursor is shown only while the pointer is not free.
		bool bCursor = bOpen && !bFree;
		Texture2D oCursor = mOSession.Art.Crosshair(bCursor);
		mOTargetCursor.enabled = oCursor != null;
		// The plain dot is only a fallback for when the art supplies no cursor texture.
		mOCrosshair.enabled = bCursor && oCursor == null;
		if (oCursor != null)
		{
			mOTargetCursor.texture = oCursor;
			mOTargetCursor.rectTransform.anchoredPosition = oOffset;
			// Width is scaled by 0.8333333 against height: a 12x12 cursor at pixel scale 3 becomes
			// 30x36.
			mOTargetCursor.rectTransform.sizeDelta = new Vector2(
				oCursor.width * miPixelScale * 0.8333333f, oCursor.height * miPixelScale);
		}
		// Hold-to-interact progress arc around the cursor.
		float fHold = mOSession.World.UseHoldProgress;
		// A negative progress hides the ring; 0 or more shows it filled to that amount.
		mOHoldBar.enabled = bOpen && fHold >= 0f;
		if (mOHoldBar.enabled)
		{
			float f = 24f * miPixelScale;
			RectTransform oRt = (RectTransform)mOHoldBar.transform;
			Vector2 oPosition = oOffset;
			// With a free pointer and a mouse, the ring follows the mouse instead, shifted into
			// centre-relative coordinates.
			if (UWModernPointer.IsFree && UWPointer.HasMouse)
			{
				oPosition = UWPointer.Position - new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
			}
			oRt.anchoredPosition = oPosition;
			oRt.sizeDelta = new Vector2(f, f);
			mOHoldBar.fillAmount = fHold;
		}
		mfTargetTimer -= Time.unscaledDeltaTime;
		if (mfTargetTimer > 0)
		{
			return;
		}
		mfTargetTimer = 0.1f;
		mOTarget.text = bOpen ? mOSession.World.TargetName ?? string.Empty : string.Empty;
		// The lock icon needs a non-empty name to sit beside, and pad prompts appear only while
		// the pointer is not free.
		fUpdateLockIcon(bOpen && mOTarget.text.Length > 0, oOffset);
		fUpdatePadPrompt(bOpen && !UWModernPointer.IsFree, oOffset);
	}

	/// <summary>
	/// Shows the pad's use and look buttons for the aimed-at interaction below
	/// the target name. A button the pad has a glyph for is drawn as that glyph;
	/// otherwise the button is named in front of its label.
	/// </summary>
	private void fUpdatePadPrompt(bool pbLocked, Vector2 poOffset)
	{
		string sVerb = pbLocked && UWUserSettings.ShowsPadHints && mOSession != null
			? mOSession.World.TargetPadVerb : null;
		// The four prompt widgets are created on the first call that has a verb; until then a null
		// verb returns before touching them.
		if (mOPadUseGlyph == null)
		{
			if (sVerb == null)
			{
				return;
			}
			Transform oRoot = mOTarget.transform.parent;
			mOPadUseGlyph = UWUiKit.CreateRawImage(oRoot, "Pad use glyph", new Vector2(0.5f, 0.5f), new Vector2(0, 1), false);
			mOPadLookGlyph = UWUiKit.CreateRawImage(oRoot, "Pad look glyph", new Vector2(0.5f, 0.5f), new Vector2(0, 1), false);
			mOPadUseText = UWUiKit.CreateText(oRoot, "Pad use", new Vector2(0.5f, 0.5f), new Vector2(0, 1), TextAnchor.MiddleLeft, UWModernPalette.HudText, UWModernUi.TextUi, UWUiKit.HudText);
			mOPadLookText = UWUiKit.CreateText(oRoot, "Pad look", new Vector2(0.5f, 0.5f), new Vector2(0, 1), TextAnchor.MiddleLeft, UWModernPalette.HudText, UWModernUi.TextUi, UWUiKit.HudText);
		}
		bool bShown = sVerb != null;
		mOPadUseGlyph.enabled = bShown;
		mOPadLookGlyph.enabled = bShown;
		mOPadUseText.enabled = bShown;
		mOPadLookText.enabled = bShown;
		if (!bShown)
		{
			return;
		}
		Texture2D oUse = UWGlyphs.ForEntry("ModernUse", 1);
		Texture2D oLook = UWGlyphs.ForEntry("ModernLook", 1);
		int iFont = mOTarget.fontSize;
		float f = Mathf.Round(iFont * 1.5f);
		float fGap = Mathf.Round(f * 0.2f);
		mOPadUseText.fontSize = iFont;
		mOPadLookText.fontSize = iFont;
		mOPadUseText.text = oUse != null
			? sVerb
			: UWBindingInfo.ButtonName(UWBindingInfo.PadPath("ModernUse", 1)) + " " + sVerb;
		mOPadLookText.text = oLook != null
			? UWText.T("hud.crosshair.look")
			: UWBindingInfo.ButtonName(UWBindingInfo.PadPath("ModernLook", 1)) + " " + UWText.T("hud.crosshair.look");
		float fUseTextWidth = mOPadUseText.preferredWidth;
		float fLookTextWidth = mOPadLookText.preferredWidth;
		// Worked row with font 20: f = 30 and gap = 6, so each glyph takes a 36-wide block. The
		// row is use block, use text, a 30 spacer, look block and look text, centred on the offset
		// x.
		float fUseBlock = (oUse != null ? f + fGap : 0f);
		float fLookBlock = (oLook != null ? f + fGap : 0f);
		float fTotal = fUseBlock + fUseTextWidth + f + fLookBlock + fLookTextWidth;
		float fX = poOffset.x - fTotal * 0.5f;
		// Sits one and a half font heights below the target text's top, so it starts under the
		// name.
		float fY = poOffset.y - 4 * miPixelScale - iFont * 1.5f;
		mOPadUseGlyph.texture = oUse;
		mOPadUseGlyph.enabled = oUse != null;
		fPlace(mOPadUseGlyph.transform, fX, fY, f, f);
		fPlace(mOPadUseText.transform, fX + fUseBlock, fY, fUseTextWidth + 2, f);
		fX += fUseBlock + fUseTextWidth + f;
		mOPadLookGlyph.texture = oLook;
		mOPadLookGlyph.enabled = oLook != null;
		fPlace(mOPadLookGlyph.transform, fX, fY, f, f);
		fPlace(mOPadLookText.transform, fX + fLookBlock, fY, fLookTextWidth + 2, f);
	}

	private static void fPlace(Transform poTransform, float pfX, float pfY, float pfWidth, float pfHeight)
	{
		RectTransform oRect = (RectTransform)poTransform;
		oRect.anchoredPosition = new Vector2(pfX, pfY);
		oRect.sizeDelta = new Vector2(pfWidth, pfHeight);
	}

	/// <summary>
	/// Shows an icon beside the target name when the target is locked: the
	/// picture of its key when the lock has one, otherwise the no-key icon.
	/// </summary>
	private void fUpdateLockIcon(bool pbShown, Vector2 poOffset)
	{
		int iKeyId = -1;
		// A negative key id picks the no-key icon. A false TryGetTargetLock, a hidden state or a
		// null picture all leave the icon disabled.
		Texture2D oTexture = pbShown && mOSession.World.TryGetTargetLock(out iKeyId)
			? (iKeyId >= 0 ? fKeyPicture(iKeyId) : fNoKeyIcon()) : null;
		mOLockIcon.enabled = oTexture != null;
		if (oTexture == null)
		{
			return;
		}
		// Integer zoom from font size: font 20 gives round(20*1.2/9) = round(2.67) = 3, and small
		// fonts still give 1.
		int iZoom = Mathf.Max(1, Mathf.RoundToInt(mOTarget.fontSize * 1.2f / 9f));
		float fHeight = oTexture.height * iZoom;
		float fWidth = oTexture.width * iZoom * 0.8333333f;
		float fCap = -4 * miPixelScale - mOTarget.fontSize * 0.6f;
		mOLockIcon.texture = oTexture;
		mOLockIcon.rectTransform.sizeDelta = new Vector2(fWidth, fHeight);
		// Placed right of the centred name: half the name's width, then a 2-unit scaled gap, then
		// half the icon's width.
		mOLockIcon.rectTransform.anchoredPosition = poOffset
			+ new Vector2(mOTarget.preferredWidth * 0.5f + 2 * miPixelScale + fWidth * 0.5f, fCap);
	}

	private readonly System.Collections.Generic.Dictionary<int, Texture2D> mOKeyPictures
		= new System.Collections.Generic.Dictionary<int, Texture2D>();
	private int miKeyPicturesColours = -1;

	/// <summary>
	/// The key's object picture, cropped. Cached per colour-vision version under
	/// the key's id.
	/// </summary>
	private Texture2D fKeyPicture(int piKeyId)
	{
		Texture2D oCached;
		// After a colour-vision change, every cached texture is destroyed before the dictionary is
		// cleared, so no pictures drawn for the old setting are kept.
		if (miKeyPicturesColours != UWColourVision.Version)
		{
			foreach (Texture2D oIcon in mOKeyPictures.Values)
			{
				Object.Destroy(oIcon);
			}
			mOKeyPictures.Clear();
			miKeyPicturesColours = UWColourVision.Version;
		}
		if (mOKeyPictures.TryGetValue(piKeyId, out oCached))
		{
			return oCached;
		}
		UWTexture oObjectTexture = fObjectTexture(piKeyId);
		oCached = oObjectTexture == null ? null : UWTextureFactory.FromPicture(
			UWKeyIconBuilder.Crop(UWPicture.FromOwnClear(oObjectTexture)), FilterMode.Point, "Key " + piKeyId);
		// Null results are cached too, so an id without an object texture is not looked up again
		// until the version changes.
		mOKeyPictures[piKeyId] = oCached;
		return oCached;
	}

	private Texture2D fNoKeyIcon()
	{
		if (mONoKeyIcon != null && miNoKeyIconColours == UWColourVision.Version)
		{
			return mONoKeyIcon;
		}
		if (mONoKeyIcon != null)
		{
			Object.Destroy(mONoKeyIcon);
		}
		mONoKeyIcon = null;
		// The version is recorded before building. If no palette exists, the method returns null,
		// and the next call tries again because the cache check needs a non-null icon.
		miNoKeyIconColours = UWColourVision.Version;
		UWPalette oPalette = UWModernUi.Data != null && UWModernUi.Data.Palettes != null
			? UWModernUi.Data.Palettes.GetPalette(0) : null;
		if (oPalette == null)
		{
			return null;
		}
		UWPicture oPicture = UWKeyIconBuilder.BuildNoKey(
			UWKeyIconBuilder.Nearest(oPalette, UWKeyIconBuilder.InkWanted),
			UWKeyIconBuilder.Nearest(oPalette, UWKeyIconBuilder.StrokeWanted),
			UWKeyIconBuilder.Nearest(oPalette, UWKeyIconBuilder.DarkWanted));
		mONoKeyIcon = UWTextureFactory.FromPicture(oPicture, FilterMode.Point, "No key");
		return mONoKeyIcon;
	}

	private UWTexture fObjectTexture(int piObjectId)
	{
		try
		{
			// Any exception from the lookup is treated as no texture; fKeyPicture then caches null
			// for that id.
			return UWModernUi.Data == null ? null : UWModernUi.Data.Textures.GetTextureByType(UWTexture.TextureTypes.Objects, piObjectId);
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Created on demand by fUpdatePadPrompt, and null until a target first offers a pad verb.
	/// </summary>
	private RawImage mOPadUseGlyph;
	private RawImage mOPadLookGlyph;
	private Text mOPadUseText;
	private Text mOPadLookText;

	private RawImage mOLockIcon;
	private Texture2D mONoKeyIcon;
	private int miNoKeyIconColours = -1;
}
