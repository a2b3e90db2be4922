/*
 * Every frame LateUpdate first decides whether the minimap may show at all. If it may not, the
 * rect it reports and its canvas are cleared. If it may, the canvas and its children are built
 * once and the frame is placed through the shared layout, with the level label strip under it. The
 * leather back is rebuilt only when its art stamp changes. While a map is carried, fUpdateMap
 * crops the automap picture around the player. fUpdateInput then turns the wheel into a zoom saved
 * in the user settings, which fUpdateMap reads back, and turns a left click into opening the map.
 */
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The modern interface's minimap: the automap round the player in a leather frame at the top right,
/// north up or turning with the player, the level under it. The wheel zooms it, a click opens the
/// map. The second game shows it only while a map is carried.
/// </summary>
[DefaultExecutionOrder(UWUpdateOrder.ModernMinimap)]
public sealed class UWModernMinimap : MonoBehaviour
{
    /// <summary>
    /// In texels, before scaling: the frame is 64 square, the map window sits 4 in from each edge,
    /// and the margin is 4 from the screen's top and right. The tile picture is rebuilt at most
    /// every quarter second, and the zoom runs from 0 to 3.
    /// </summary>
    private const int FrameTexels = 64;
    private const int Border = 4;
    private const float Margin = 4f;
    private const float RefreshSeconds = 0.25f;
    private const int MostZoom = 3;

    public static UWModernMinimap Instance { get; private set; }

    private Canvas mOCanvas;
    private RawImage mOBack;
    private RectTransform mOWindow;
    private RawImage mOMap;
    private Text mOLevel;
    private readonly UWVersionedTexture mOBackArt = new UWVersionedTexture();
    private Texture2D mOTiles;
    private float mfNextRefresh;

    /// <summary>Where the minimap stands; empty while hidden.</summary>
    public Rect ScreenRect { get; private set; }

    public bool Contains(Vector2 pOPointer)
    {
        // A zero width marks the minimap as hidden, so no pointer ever hits it then.
        return ScreenRect.width > 0f && ScreenRect.Contains(pOPointer);
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        // Only clears the shared instance if it is still this one, so an older copy going away
        // cannot wipe a newer one.
        if (Instance == this) Instance = null;
        mOBackArt.Release();
    }

    private void LateUpdate()
    {
        IUWModernSession lOSession = UWModernUi.Session;
        bool lbShown = UWModernUi.IsShowing && lOSession != null && UWModernUi.Data != null
            && UWModernUi.Has(UWModernPartEnum.Minimap) && !UWModernClassicFrame.IsActive && !UWInterfaceHide.IsHidden
            && !UWUserSettingsTable.MinimapHidden.Read(UWUserSettings.Data);
        if (!lbShown)
        {
            // The empty rect makes Contains false for every caller while the minimap is hidden.
            ScreenRect = Rect.zero;
            if (mOCanvas != null) mOCanvas.enabled = false;
            return;
        }
        // fBuild creates every child, so all the fields used below are set from the first shown
        // frame on.
        if (mOCanvas == null) fBuild();
        mOCanvas.enabled = true;

        // Interface pixel scale times the placed scale: a pixel scale of 3 at 150% gives 4.5, so
        // the frame is 288 pixels across.
        float lfScale = UWModernUi.PixelScale * UWModernLayout.Scale(UWModernLayout.ElementEnum.Minimap);
        float lfSize = FrameTexels * lfScale;
        float lfLabel = Mathf.Max(9, UWModernUi.FontSize) * 1.4f;
        // The default stands in the top right corner, with the margin scaled by the pixel scale
        // alone. On a 1920x1080 screen at scale 3 with font 10, the frame is 192 and the label 14.
        // That gives x 1716, y 862 and height 206.
        Rect lORect = UWModernLayout.Place(UWModernLayout.ElementEnum.Minimap,
            new Rect(Screen.width - Margin * UWModernUi.PixelScale - lfSize, Screen.height - Margin * UWModernUi.PixelScale - lfSize - lfLabel,
                lfSize, lfSize + lfLabel));
        UWModernLayout.Report(UWModernLayout.ElementEnum.Minimap, lORect);
        ScreenRect = lORect;

        UWArtStamp lOStamp = UWVersionedTexture.Backs(FrameTexels, FrameTexels, 1);
        if (!mOBackArt.IsCurrent(lOStamp))
        {
            mOBack.texture = mOBackArt.Set(lOStamp, UWModernHudArt.BuildPartLeather(UWModernLayout.ElementEnum.Minimap,
                UWModernUi.Data.Textures, FrameTexels, FrameTexels, UWModernUi.Filter, 0));
        }
        // The frame takes the top lfSize of the rect, and the label strip fills what is left below
        // it.
        Rect lOFrame = new Rect(lORect.x, lORect.yMax - lfSize, lfSize, lfSize);
        UWUiKit.SetRect(mOBack.rectTransform, lOFrame.x, lOFrame.y, lOFrame.width, lOFrame.height);
        // The window is inset by the border on every side: at scale 3 that is 12 pixels, leaving
        // 168 of 192.
        UWUiKit.SetRect(mOWindow, lOFrame.x + Border * lfScale, lOFrame.y + Border * lfScale,
            lOFrame.width - 2f * Border * lfScale, lOFrame.height - 2f * Border * lfScale);

        UWLevelLoader lOLoader = UWScene.LevelLoader;
        // The loader's index counts from 0, and the label shows it plus one.
        int liLevel = lOLoader != null ? lOLoader.CurrentLevelIndex : 0;
        bool lbMap = lOSession.World.CarriesMap;
        mOLevel.fontSize = Mathf.Max(9, UWModernUi.FontSize);
        mOLevel.text = lbMap ? UWText.F("hud.minimap.level", liLevel + 1) : UWText.T("hud.minimap.no_map");
        UWUiKit.SetRect(mOLevel.rectTransform, lORect.x, lORect.y, lORect.width, lfLabel);

        mOMap.enabled = lbMap;
        if (lbMap)
        {
            fUpdateMap(lOSession, mOWindow.sizeDelta.x);
        }
        fUpdateInput(lOSession, lbMap);
    }

    private void fUpdateMap(IUWModernSession pOSession, float pfInner)
    {
        IUWMinimapPictures lOPictures = pOSession.World.Automap;
        if (lOPictures == null)
        {
            mOMap.enabled = false;
            return;
        }
        // Unscaled time keeps the refresh going while game time is slowed or stopped.
        if (mOTiles == null || Time.unscaledTime >= mfNextRefresh)
        {
            // The pictures keep and repaint one texture, so the old one is not ours to let go.
            mOTiles = lOPictures.BuildTiles(true);
            mfNextRefresh = Time.unscaledTime + RefreshSeconds;
        }
        // Without a tile picture or a known player pixel, nothing can be centred, so the map image
        // is hidden.
        if (mOTiles == null || !lOPictures.TryGetPlayerPixel(out Vector2 lOPlayer))
        {
            mOMap.enabled = false;
            return;
        }
        // The setting is clamped on every read, so an out-of-range stored value still draws at
        // zoom 0 to 3.
        int liZoom = Mathf.Clamp(UWUserSettingsTable.MinimapZoom.Read(UWUserSettings.Data), 0, MostZoom);
        // Zoom 0 shows 96 of the tile picture's pixels across, each step half as many.
        float lfSpan = 96f / (1 << liZoom);
        bool lbTurns = UWUserSettingsTable.MinimapTurns.Read(UWUserSettings.Data);
        // A turning map is drawn larger, so its corners stay filled as it turns; the window clips it.
        float lfGrow = lbTurns ? 1.4142f : 1f;
        float lfShown = lfSpan * lfGrow;
        float lfWidth = mOTiles.width, lfHeight = mOTiles.height;
        // The player pixel counts from the picture's top; the texture's rows from its bottom.
        mOMap.uvRect = new Rect((lOPlayer.x - lfShown * 0.5f) / lfWidth, (lfHeight - lOPlayer.y - lfShown * 0.5f) / lfHeight,
            lfShown / lfWidth, lfShown / lfHeight);
        mOMap.texture = mOTiles;
        RectTransform lOMap = mOMap.rectTransform;
        lOMap.anchorMin = lOMap.anchorMax = lOMap.pivot = new Vector2(0.5f, 0.5f);
        lOMap.anchoredPosition = Vector2.zero;
        // The image grows by the same factor as the UV span, so each texel keeps its size on
        // screen.
        lOMap.sizeDelta = new Vector2(pfInner * lfGrow, pfInner * lfGrow);
        // The compass steps clockwise from north; the map turns the other way to keep ahead up.
        lOMap.localRotation = Quaternion.Euler(0f, 0f, lbTurns ? pOSession.World.CompassStep * 22.5f : 0f);
    }

    private void fUpdateInput(IUWModernSession pOSession, bool pbMap)
    {
        if (!UWModernUi.HudTakesInput || !UWModernPointer.IsFree || !UWPointer.HasMouse || UWModernUi.IsHelpUnderPointer)
        {
            return;
        }
        Vector2 lOPointer = UWPointer.Position;
        if (!Contains(lOPointer))
        {
            return;
        }
        float lfWheel = UWPointer.Scroll.y;
        if (lfWheel != 0f && pbMap)
        {
            int liZoom = UWUserSettingsTable.MinimapZoom.Read(UWUserSettings.Data);
            // Wheel up zooms in. At zoom 3, wheel up leaves the value unchanged and nothing is
            // saved.
            int liNew = Mathf.Clamp(liZoom + (lfWheel > 0f ? 1 : -1), 0, MostZoom);
            if (liNew != liZoom)
            {
                UWUserSettingsTable.MinimapZoom.Write(UWUserSettings.Data, liNew);
                UWUserSettings.Save();
            }
        }
        // Without a map, clicks do nothing.
        if (UWMouseButtons.LeftPressed && pbMap)
        {
            pOSession.World.OpenMap();
        }
    }

    private void fBuild()
    {
        mOCanvas = UWUiKit.CreateOverlayCanvas(transform, "Modern minimap", UWUiSorting.ModernMinimap);
        Transform lORoot = mOCanvas.transform;
        mOBack = UWUiKit.CreateRawImage(lORoot, "Minimap frame", true);
        UWPixelArtUI.Apply(mOBack);
        mOWindow = UWUiKit.CreateGroup(lORoot, "Minimap window", Vector2.zero);
        // The mask clips the enlarged, turning map image to the window.
        mOWindow.gameObject.AddComponent<RectMask2D>();
        mOMap = UWUiKit.CreateRawImage(mOWindow, "Minimap tiles", false);
        UWPixelArtUI.Apply(mOMap);
        // Created last, so the label draws over the frame and the map.
        mOLevel = UWUiKit.CreateText(lORoot, "Minimap level", TextAnchor.MiddleCenter, UWModernPalette.HudText, UWModernUi.TextUi, UWUiKit.HudText);
    }
}
