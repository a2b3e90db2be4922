using UnityEngine;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// Base for a side panel that slides out from a grab bar, peeks when the pointer nears it, pins,
/// and switches between two tabs. Subclasses supply the side, element and pin setting.
/// </summary>
public abstract class UWModernDockedPanel : MonoBehaviour, IUWModernClosable
{
	// --- fixed geometry, scaled: panel frame + a top row of tabs --------

	protected const int TopMargin = 14;
	protected const int HandleWidth = 9;
	protected const int HandleHeight = 40;
	protected const int HandleTop = 104;
	protected const int PeekWidth = 15;
	protected const int PeekReach = 14;
	/// <summary>The tab headers are generated leather flaps with the tab's name
	/// drawn over them; the brighter one is in front.</summary>
	protected const int TabHeaderWidth = 30;
	protected const int TabHeaderHeight = 9;
	/// <summary>The pin's face width.</summary>
	protected const int PinWidth = 11;
	/// <summary>The inner pad of the window, every edge.</summary>
	protected const int ContentPad = 6;

	protected const float SlideRate = 14f;

	protected UWControlScheme mOScheme;
	protected Canvas mOCanvas;
	protected RectTransform mORoot;
	protected RawImage mOBack;
	protected RawImage mOHandle;
	protected Text mOHandleText;
	protected RawImage[] mOTabBacks;
	protected Text[] mOTabTexts;
	protected RawImage mOPin;
	protected RawImage mOPinIcon;
	protected Texture2D mOTabTexture;
	protected Texture2D mOPinTexture;
	protected Texture2D mOPinIconTexture;

	protected bool mbOpen;
	/// <summary>Pulled out to its peek sliver while the pointer nears the grab bar.</summary>
	protected bool mbPeek;
	protected float mfShown;
	protected float mfRows;
	protected float miScale = 1f;
	protected readonly UWVersionedTexture mOBackArt = new UWVersionedTexture();
	protected readonly Rect[] mOTabRects = new Rect[2];
	protected Rect mOPanelRect;
	protected Rect mOHandleRect;
	protected Rect mOPinRect;
	int miChromeLanguage = -1;
	/// <summary>
	/// When set, the next layout pass jumps straight to its targets.
	/// </summary>
	private bool mbSnapNext;
	private string[] msTabIds;
	private string msHandleId;

	public abstract bool IsClosable { get; }
	public abstract void Close();

	// --- supplied per side --------------------------------------------------

	protected abstract bool DockedLeft { get; }
	protected abstract UWModernLayout.ElementEnum Element { get; }
	protected abstract bool IsPinned { get; }
	protected abstract void fSetPinnedSetting(bool pbPinned);
	protected abstract bool fIsShown();
	protected abstract void fOpenByClick();

	// --- queries ------------------------------------------------------------

	public bool IsOpen
	{
		get { return mbOpen; }
	}

	/// <summary>The highest this window's outer top can be placed: a margin below
	/// the screen top, or below the action bar where it sits in the upper half
	/// over this window's columns.</summary>
	protected float fTopLimit(float pfLeft, float pfRight, float pfScale)
	{
		// The default limit is SlideRate scaled px below the screen top: 1080 high at scale 3
		// gives 1038.
		float fLimit = Screen.height - SlideRate * pfScale;
		UWModernActionBar oActionBar = UWModernActionBar.Instance;
		if (oActionBar == null)
		{
			return fLimit;
		}
		Rect oBar = oActionBar.ScreenRect;
		// The bar is ignored when it is empty, misses this window's columns, or sits in the lower
		// half.
		if (oBar.width <= 0 || oBar.xMax <= pfLeft || oBar.xMin >= pfRight || oBar.center.y < Screen.height * 0.5f)
		{
			return fLimit;
		}
		// 9 scaled px below the bar's bottom, rounded to whole pixels.
		return Mathf.Round(Mathf.Min(fLimit, oBar.yMin - 9f * pfScale));
	}

	/// <summary>The grab bar's screen rect in pixels (origin bottom-left).</summary>
	public Rect HandleRect
	{
		get { return mOHandleRect; }
	}

	/// <summary>True while the window is shown and the pointer is over it, its
	/// grab bar, its tabs or its pin.</summary>
	public bool Contains(Vector2 pOPointer)
	{
		return fIsShown() && (mOPanelRect.Contains(pOPointer) || mOHandleRect.Contains(pOPointer)
			|| mOTabRects[0].Contains(pOPointer) || mOTabRects[1].Contains(pOPointer)
			|| mOPinRect.Contains(pOPointer));
	}

	/// <summary>Pulls the closed window out when the pointer nears its grab bar,
	/// except while the pointer is over a bags window or the element has been
	/// placed in the layout.</summary>
	protected void fUpdatePeek(Vector2 pOPointer)
	{
		if (fUnderBags(pOPointer))
		{
			mbPeek = false;
			return;
		}
		// The trigger zone reaches SlideRate scaled px past the bar toward the screen's inside and
		// 4 scaled px above and below it.
		float fReach = DockedLeft ? mOHandleRect.xMin : mOHandleRect.xMin - SlideRate * miScale;
		Rect oZone = new Rect(fReach, mOHandleRect.yMin - 4 * miScale,
			mOHandleRect.width + SlideRate * miScale, mOHandleRect.height + 8 * miScale);
		// Keeping the peek while the pointer is over the sliver stops it flickering shut.
		mbPeek = !mbOpen && !UWModernLayout.IsPlaced(Element) && (oZone.Contains(pOPointer) || mOPanelRect.Contains(pOPointer));
	}

	protected static bool fUnderBags(Vector2 pOPointer)
	{
		return UWModernBags.Instance != null && UWModernBags.Instance.IsOverWindow(pOPointer);
	}

	/// <summary>Handles a click on the chrome: the pin toggles pinning, the grab
	/// bar opens or closes the window, and a click on a closed window opens it.
	/// Returns whether the click was taken.</summary>
	protected bool fClickChrome(Vector2 pOPointer)
	{
		// Order matters: pin, then grab bar, then body. Hidden chrome has Rect.zero, which
		// contains no point.
		if (mOPinRect.Contains(pOPointer))
		{
			fSetPinnedSetting(!IsPinned);
			return true;
		}
		if (mOHandleRect.Contains(pOPointer))
		{
			if (mbOpen)
			{
				Close();
			}
			else
			{
				fOpenByClick();
			}
			return true;
		}
		// An open window leaves clicks in its body to its content; it closes only
		// through the handle.
		if (!mbOpen && mOPanelRect.Contains(pOPointer))
		{
			fOpenByClick();
			return true;
		}
		return false;
	}

	protected int fTabAt(Vector2 pOPointer)
	{
		for (int i = 0; i < mOTabRects.Length; i++)
		{
			if (mOTabRects[i].Contains(pOPointer))
			{
				return i;
			}
		}
		return -1;
	}

	protected static float fSlideStep()
	{
		// Exponential smoothing independent of frame rate: at 60 fps the step is about 0.21.
		// Unscaled time keeps it moving while paused.
		return 1f - Mathf.Exp(-SlideRate * Time.unscaledDeltaTime);
	}

	public void SnapNextLayout()
	{
		mbSnapNext = true;
	}

	/// <summary>The step this layout pass glides by; a snap request applies to this
	/// pass only.</summary>
	protected float fTakeSlideStep()
	{
		if (!mbSnapNext)
		{
			return fSlideStep();
		}
		// Cleared here so only this one pass snaps.
		mbSnapNext = false;
		return 1f;
	}

	protected static float fGlide(float pfValue, float pfTarget, float pfStep, float pfSnap)
	{
		// Within pfSnap it lands exactly on the target, so the glide ends instead of creeping.
		return Mathf.Abs(pfValue - pfTarget) < pfSnap ? pfTarget : Mathf.Lerp(pfValue, pfTarget, pfStep);
	}

	/// <summary>The window's shown width target: the open width, the peek sliver
	/// while peeking and not free, or nothing.</summary>
	protected float fTargetShown(float pfOpenWidth, bool pbFree)
	{
		if (!mbOpen)
		{
			// The peek is a 15 scaled px sliver, and nothing shows while the pointer is free.
			return mbPeek && !pbFree ? PeekWidth * miScale : 0;
		}
		return pfOpenWidth;
	}

	protected void fLayoutBack(int piWidth, int piHeight, float pfLeft, float pfBottom)
	{
		UWArtStamp oStamp = UWVersionedTexture.Backs(piWidth, piHeight, 0);
		// The back is rebuilt only when its size stamp changes.
		if (!mOBackArt.IsCurrent(oStamp))
		{
			mOBack.texture = mOBackArt.Set(oStamp, UWModernHudArt.BuildPartLeather(Element, UWModernUi.Data.Textures,
				piWidth, piHeight, UWModernUi.Filter, 0));
		}
		// The back stays hidden until more than half a pixel is out.
		mOBack.enabled = mfShown > 0.5f;
		UWUiKit.SetRect(mOBack.rectTransform, pfLeft, pfBottom, piWidth * miScale, piHeight * miScale);
	}

	/// <summary>Lays out the grab bar and its caption, both hidden while pinned or
	/// free. The caption is rotated to run along the bar, turned per side.</summary>
	protected void fLayoutHandle(Rect pOHandle, bool pbPinned, bool pbFree)
	{
		float s = miScale;
		fRelabelChrome();
		// A hidden bar gets Rect.zero so it takes no clicks or peeks.
		mOHandleRect = pbPinned || pbFree ? Rect.zero : pOHandle;
		mOHandle.enabled = !pbPinned && !pbFree;
		mOHandleText.enabled = !pbPinned && !pbFree;
		// The 13 scaled px bar image starts 4 scaled px further out when docked left.
		UWUiKit.SetRect(mOHandle.rectTransform, DockedLeft ? pOHandle.x - 4 * s : pOHandle.x, pOHandle.y, 13 * s, pOHandle.height);
		RectTransform oText = mOHandleText.rectTransform;
		oText.pivot = new Vector2(0.5f, 0.5f);
		oText.anchoredPosition = pOHandle.center;
		// Width and height are swapped because the caption is turned a quarter turn.
		oText.sizeDelta = new Vector2(pOHandle.height, pOHandle.width);
		oText.localRotation = Quaternion.Euler(0, 0, DockedLeft ? -90 : 90);
		mOHandleText.fontSize = Mathf.Max(9, Mathf.RoundToInt(4 * s));
	}

	/// <summary>The top row of the window, shown while open: two tabs left, the
	/// pin right. Returns whether the row is shown.</summary>
	protected bool fLayoutTabRow(float pfLeft, float pfTop, int piWidth, int piTab, bool pbPinned)
	{
		float s = miScale;
		// The row waits until the window is wider than the peek sliver, so it never shows while
		// only peeking.
		bool bShown = mbOpen && mfShown > PeekWidth * s;
		for (int i = 0; i < mOTabBacks.Length; i++)
		{
			// Tabs run left to right after ContentPad, 30 wide with 2 between: at scale 2 the
			// second starts at left + 76.
			Rect oTab = new Rect(pfLeft + (ContentPad + i * (TabHeaderWidth + 2)) * s,
				pfTop - 2 * s, TabHeaderWidth * s, TabHeaderHeight * s);
			mOTabRects[i] = bShown ? oTab : Rect.zero;
			mOTabBacks[i].enabled = bShown;
			mOTabTexts[i].enabled = bShown;
			mOTabBacks[i].color = piTab == i ? Color.white : new Color(0.68f, 0.68f, 0.68f, 1f);
			mOTabTexts[i].color = piTab == i ? UWModernPalette.Text : UWModernPalette.Dim;
			mOTabTexts[i].fontSize = Mathf.Max(9, Mathf.RoundToInt(4.2f * s));
			UWUiKit.SetRect(mOTabBacks[i].rectTransform, oTab.x, oTab.y, oTab.width, oTab.height);
			UWUiKit.SetRect(mOTabTexts[i].rectTransform, oTab.x, oTab.y + s, oTab.width, oTab.height);
		}
		// The pin is right-aligned, ContentPad in from the window's right edge.
		Rect oPin = new Rect(pfLeft + (piWidth - ContentPad - PinWidth) * s,
			pfTop - 2 * s, PinWidth * s, TabHeaderHeight * s);
		mOPinRect = bShown ? oPin : Rect.zero;
		mOPin.enabled = bShown;
		mOPinIcon.enabled = bShown;
		mOPin.color = pbPinned ? Color.white : new Color(0.68f, 0.68f, 0.68f, 1f);
		mOPinIcon.color = pbPinned ? Color.white : new Color(0.78f, 0.78f, 0.78f, 1f);
		UWUiKit.SetRect(mOPin.rectTransform, oPin.x, oPin.y, oPin.width, oPin.height);
		RectTransform oPinIcon = mOPinIcon.rectTransform;
		oPinIcon.pivot = new Vector2(0.5f, 0.5f);
		oPinIcon.anchoredPosition = oPin.center + new Vector2(0, 0.5f * s);
		oPinIcon.sizeDelta = new Vector2(7 * s, 7 * s);
		// An unpinned pin tilts 35 degrees, mirrored per side.
		oPinIcon.localRotation = Quaternion.Euler(0, 0, pbPinned ? 0 : (DockedLeft ? -35 : 35));
		return bShown;
	}

	protected void fBuildChrome(Transform pORoot, string[] psTabIds, string psHandleId)
	{
		// Exactly two tabs, so psTabIds needs at least two ids.
		mOTabBacks = new RawImage[2];
		mOTabTexts = new Text[2];
		msTabIds = psTabIds;
		msHandleId = psHandleId;
		for (int i = 0; i < 2; i++)
		{
			mOTabBacks[i] = UWUiKit.CreateRawImage(pORoot, "Tab " + psTabIds[i], false);
			UWPixelArtUI.Apply(mOTabBacks[i]);
			mOTabTexts[i] = UWUiKit.CreateText(pORoot, psTabIds[i],
				TextAnchor.MiddleCenter, UWModernPalette.Text, UWModernUi.TextUi);
		}
		mOPin = UWUiKit.CreateRawImage(pORoot, "Pin", false);
		UWPixelArtUI.Apply(mOPin);
		mOPinIcon = UWUiKit.CreateRawImage(pORoot, "Pin icon", false);
		mOBack = UWUiKit.CreateRawImage(pORoot, "Leather", false);
		UWPixelArtUI.Apply(mOBack);
		mOHandle = UWUiKit.CreateRawImage(pORoot, "Handle", false);
		UWPixelArtUI.Apply(mOHandle);
		// The handle is mirrored on the left side.
		if (DockedLeft)
		{
			// A negative UV width flips the texture horizontally.
			mOHandle.uvRect = new Rect(1, 0, -1, 1);
		}
		mOHandleText = UWUiKit.CreateText(pORoot, "Handle label",
			TextAnchor.MiddleCenter, UWModernPalette.Text, UWModernUi.TextUi);
		// Resetting the language version forces the first labelling even if the language is
		// unchanged.
		miChromeLanguage = -1;
		fRelabelChrome();
	}

	/// <summary>Labels follow the active language (swapped at runtime); cheap no-op
	/// unless the language changed since the labels were last cut.</summary>
	protected void fRelabelChrome()
	{
		// Returns early until the chrome is built.
		if (miChromeLanguage == UWText.LanguageVersion || mOTabTexts == null || msTabIds == null)
		{
			return;
		}
		miChromeLanguage = UWText.LanguageVersion;
		for (int i = 0; i < mOTabTexts.Length && i < msTabIds.Length; i++)
		{
			mOTabTexts[i].text = UWText.T(msTabIds[i]);
		}
		if (mOHandleText != null)
		{
			mOHandleText.text = UWText.T(msHandleId);
		}
	}

	protected void fBuildChromeArt(UWTextures pOTextures, FilterMode peFilter)
	{
		mOTabTexture = UWModernHudArt.BuildPartLeather(Element, pOTextures,
			TabHeaderWidth, TabHeaderHeight, peFilter, 0);
		mOPinTexture = UWModernHudArt.BuildPartLeather(Element, pOTextures,
			PinWidth, TabHeaderHeight, peFilter, 0);
		mOPinIconTexture = UWModernPanel.BuildPinIcon(48);
		mOPin.texture = mOPinTexture;
		mOPinIcon.texture = mOPinIconTexture;
		foreach (RawImage oTab in mOTabBacks)
		{
			oTab.texture = mOTabTexture;
		}
	}

	protected void fDestroyChromeArt()
	{
		mOBackArt.Release();
		foreach (Texture2D oTexture in new[] { mOTabTexture, mOPinTexture, mOPinIconTexture })
		{
			if (oTexture != null)
			{
				Object.Destroy(oTexture);
			}
		}
		// Nulled so later layout or destroy calls do not reach textures already destroyed.
		mOTabTexture = null;
		mOPinTexture = null;
		mOPinIconTexture = null;
	}
}
