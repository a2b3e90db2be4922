using UWDataImport;
using UWDataImport.UWData;
using UnityEngine;

// The level map, drawn at the player's own zoom and centred on the player.
public sealed class UWHelpMapTab : UWHelpTab
{
    public override UWHelpTabId Id => UWHelpTabId.Map;
    public override string TitleId => "help.tab.map";
    public override bool Scrolls => false;

    /// <summary>
    /// The span is the number of tiles across the pane's width. A wheel step changes it by 4,
    /// within 8 to 64.
    /// </summary>
    private const int MapSpanStep = 4;
    private const int MinMapSpan = 8;
    private const int MaxMapSpan = 64;
    private const float MapRefreshSeconds = 0.5f;

    public UWHelpMapTab()
    {
        // The stored span is clamped into range, because the saved value may lie outside it.
        miMapSpan = Mathf.Clamp(UWUserSettings.HelpMapSpan,8 ,MaxMapSpan);
    }

    /// <summary>
    /// The 20 is always replaced by the constructor, since field initialisers run before its body.
    /// </summary>
    private int miMapSpan = 20;
    private Vector2 mOMapBuiltAt = new Vector2(-1, -1);
    private float mfMapBuiltTime = -1f;
    private readonly UWHelpMapUw2 mOSecondMap = new UWHelpMapUw2();
    private Rect mOPendingMapRect;
    private Texture2D mOMapTiles;
    private UWTilePos mOSecondBuiltAt;

    /// <summary>One step of the mouse wheel, out or in; the span chosen is saved with the user's
    /// settings.</summary>
    private void fZoom(int piOut)
    {
        // Zooming out widens the span. Settings are written only on a real change, so turning the
        // wheel at a limit saves nothing.
        miMapSpan = Mathf.Clamp(miMapSpan + (piOut > 0 ? MapSpanStep : -MapSpanStep),
            MinMapSpan, MaxMapSpan);
        if (UWUserSettings.HelpMapSpan != miMapSpan)
        {
            UWUserSettings.HelpMapSpan = miMapSpan;
            UWUserSettings.Save();
        }
    }

    protected override void OnDrawKit(UWHelpKitFlow pOFlow)
    {
        if (UWGameRun.IsSecondGameWorld)
        {
            fDrawSecondGame(pOFlow);
            return;
        }

        UWGameUI loGameUI = UWScene.GameUi;
        UWLevelLoader loLevelLoader = UWScene.LevelLoader;
        if (loGameUI == null || loLevelLoader == null)
        {
            pOFlow.Line(UWText.T("help.map.title"), UWHelpLookEnum.Heading);
            pOFlow.Line(UWText.T("help.map.no_level"), UWHelpLookEnum.Dim);
            return;
        }
        if (!loGameUI.IsCarryingMap)
        {
            pOFlow.Line(UWText.T("help.map.title"), UWHelpLookEnum.Heading);
            pOFlow.Line(UWText.T("help.map.no_map"), UWHelpLookEnum.Dim);
            return;
        }
        // The level index counts from 0, and the label counts from 1.
        pOFlow.Line(UWText.F("help.map.level", loLevelLoader.CurrentLevelIndex + 1), UWHelpLookEnum.Dim);
        pOFlow.Space(6f);

        Rect loArea = pOFlow.Rest();
        if (loArea.width < 4f || loArea.height < 4f) return;

        UWKitRows loKit = pOFlow.Kit;
        // The wheel is read over the whole pane the map fills.
        float lfZoomWheel = loKit.WheelIn(loArea);
        if (lfZoomWheel != 0f)
        {
            fZoom(lfZoomWheel < 0f ? 1 : -1);
        }

        // The pane in output pixels, with both edges on whole pixels.
        float lfScale = mOContext.Scale;
        // Both edges are rounded, and then the width is taken between them. At scale 1.5, x 10.4
        // and xMax 110.4 give 16 and 166, so the width is 150.
        float lfLeft = Mathf.Round(loArea.x * lfScale);
        float lfTop = Mathf.Round(loArea.y * lfScale);
        mOPendingMapRect = new Rect(lfLeft, lfTop,
            Mathf.Round(loArea.xMax * lfScale) - lfLeft,
            Mathf.Round(loArea.yMax * lfScale) - lfTop);

        UWAutomapPictures loMap = loGameUI.AutomapPictures;
        // False when there is no player position or the pane has no visible width.
        if (!fPlaceMap(loMap, out Rect loClip, out int liScale, out float lfOriginX,
            out float lfOriginY))
        {
            return;
        }
        // Outside the clip rectangle nothing is seen.
        Rect loClipUnits = fUnits(loClip, lfScale);
        loKit.BeginClipArea(loClipUnits);
        // A backdrop first, then the parchment, scaled to the map's pixels.
        loKit.Fill(loClipUnits, UWGuiTheme.Background);
        Texture2D loParchment = loMap.GetParchment();
        if (loParchment != null)
        {
            loKit.Picture(fUnits(new Rect(
                loClip.x + lfOriginX,
                loClip.y + lfOriginY,
                loParchment.width * liScale,
                loParchment.height * liScale), lfScale), loParchment);
        }
        // The explored tiles, drawn before the notes.
        if (mOMapTiles != null)
        {
            Vector2 loTilesAt = UWAutomapPictures.TilesTopLeft;
            float lfTilesSize = 192 * liScale;
            loKit.Picture(fUnits(new Rect(
                loClip.x + lfOriginX + loTilesAt.x * liScale,
                loClip.y + lfOriginY + loTilesAt.y * liScale,
                lfTilesSize, lfTilesSize), lfScale), mOMapTiles);
        }
        foreach (UWAutomapPictures.Note loNote in loMap.GetNotes())
        {
            loKit.Picture(fUnits(new Rect(
                loClip.x + lfOriginX + loNote.TopLeft.x * liScale,
                loClip.y + lfOriginY + loNote.TopLeft.y * liScale,
                loNote.Texture.width * liScale, loNote.Texture.height * liScale), lfScale),
                loNote.Texture);
        }
        loKit.EndClipArea();
    }

    private void fDrawSecondGame(UWHelpKitFlow pOFlow)
    {
        UWLevelLoader loLevelLoader = UWScene.LevelLoader;
        DataImport loImporter = loLevelLoader != null ? loLevelLoader.UWDataImporter : null;
        if (loImporter == null || loLevelLoader.CurrentLevel == null)
        {
            pOFlow.Line(UWText.T("help.map.title"), UWHelpLookEnum.Heading);
            pOFlow.Line(UWText.T("help.map.no_level"), UWHelpLookEnum.Dim);
            return;
        }
        int liLevel = loLevelLoader.CurrentLevelIndex + 1;
        // Without the game's own map screen for this level there is nothing to draw.
        if (!UWHelpMapUw2.HasMap(liLevel))
        {
            pOFlow.Line(UWText.T("help.map.title"), UWHelpLookEnum.Heading);
            pOFlow.Line(UWText.T("help.map.no_map_uw2"), UWHelpLookEnum.Dim);
            return;
        }
        pOFlow.Line(UWText.F("help.map.level", liLevel), UWHelpLookEnum.Dim);
        pOFlow.Space(6f);

        Rect loArea = pOFlow.Rest();
        if (loArea.width < 4f || loArea.height < 4f) return;

        UWKitRows loKit = pOFlow.Kit;
        float lfZoomWheel = loKit.WheelIn(loArea);
        if (lfZoomWheel != 0f)
        {
            fZoom(lfZoomWheel < 0f ? 1 : -1);
        }

        float lfScale = mOContext.Scale;
        float lfLeft = Mathf.Round(loArea.x * lfScale);
        float lfTop = Mathf.Round(loArea.y * lfScale);
        mOPendingMapRect = new Rect(lfLeft, lfTop,
            Mathf.Round(loArea.xMax * lfScale) - lfLeft,
            Mathf.Round(loArea.yMax * lfScale) - lfTop);

        // The tile under the camera; without a camera, the tile the map was last built at.
        Camera loCamera = Camera.main;
        // Falling back to the last build tile means a missing camera alone never forces a rebuild.
        UWTilePos loPlayerTile = loCamera != null
            ? UWTileQueries.WorldToTile(loCamera.transform.position.x, loCamera.transform.position.z)
            : mOSecondBuiltAt;

        // Rebuilt every half second and, between those, whenever the tile the player is on
        // changes, so the marker moves every tile.
        if (mOSecondMap.Picture == null || mOSecondMap.Level != liLevel
            || loPlayerTile.X != mOSecondBuiltAt.X || loPlayerTile.Y != mOSecondBuiltAt.Y
            || Time.unscaledTime - mfMapBuiltTime >= MapRefreshSeconds)
        {
            // On failure the old picture and time are kept, so the build is tried again on the
            // next draw.
            if (!mOSecondMap.Build(loImporter, liLevel))
            {
                return;
            }
            mOSecondBuiltAt = loPlayerTile;
            mfMapBuiltTime = Time.unscaledTime;
        }

        if (!fPlace(mOSecondMap.PlayerPixel, UWHelpMapUw2.TilePixels, out Rect loClip, out int liStep,
            out float lfOriginX, out float lfOriginY))
        {
            return;
        }
        Rect loClipUnits = fUnits(loClip, lfScale);
        // Not null here, since either this build succeeded or an earlier one did.
        Texture2D loPicture = mOSecondMap.Picture;
        loKit.BeginClipArea(loClipUnits);
        loKit.Fill(loClipUnits, UWGuiTheme.Background);
        loKit.Picture(fUnits(new Rect(
            loClip.x + lfOriginX, loClip.y + lfOriginY,
            loPicture.width * liStep, loPicture.height * liStep), lfScale), loPicture);
        // The level's own map notes, over the map.
        foreach (UWAutomapPictures.Note loNote in mOSecondMap.Notes)
        {
            loKit.Picture(fUnits(new Rect(
                loClip.x + lfOriginX + loNote.TopLeft.x * liStep,
                loClip.y + lfOriginY + loNote.TopLeft.y * liStep,
                loNote.Texture.width * liStep, loNote.Texture.height * liStep), lfScale),
                loNote.Texture);
        }
        // No marker besides the picture's own: on this screen the marker is part of the map.
        loKit.EndClipArea();
    }

    public override void OnHidden()
    {
        base.OnHidden();
        // Freed when the tab is hidden. The null picture and level -1 make the next draw build
        // again.
        mOSecondMap.Release();
    }

    /// <summary>Converts a rectangle in output pixels to the kit's own units — the same picture at
    /// the same place, whatever the resolution it is drawn over.</summary>
    private static Rect fUnits(Rect pOPixels, float pfScale)
    {
        return new Rect(pOPixels.x / pfScale, pOPixels.y / pfScale,
            pOPixels.width / pfScale, pOPixels.height / pfScale);
    }

    /// <summary>
    /// Places the level map: parchment, then the areas explored so far, then the notes, clipped to
    /// its frame.
    /// </summary>
    private bool fPlaceMap(UWAutomapPictures pOMap, out Rect pOClip, out int piScale,
        out float pfOriginX, out float pfOriginY)
    {
        pOClip = Rect.zero;
        piScale = 1;
        pfOriginX = 0f;
        pfOriginY = 0f;
        if (!pOMap.TryGetPlayerPixel(out Vector2 loPlayerPixel))
        {
            // There is no player position to centre the map on.
            return false;
        }

        // The explored tiles are rebuilt when the player's position changes, and every half
        // second otherwise.
        if (mOMapTiles == null || loPlayerPixel != mOMapBuiltAt
            || Time.unscaledTime - mfMapBuiltTime >= MapRefreshSeconds)
        {
            mOMapTiles = pOMap.BuildTiles(true);
            mOMapBuiltAt = loPlayerPixel;
            mfMapBuiltTime = Time.unscaledTime;
        }

        return fPlace(loPlayerPixel, 3, out pOClip, out piScale,
            out pfOriginX, out pfOriginY);
    }

    /// <summary>
    /// Where a map goes inside the pane at the player's own zoom, centred on the player.
    /// </summary>
    private bool fPlace(Vector2 pOPlayer, int piTilePixels, out Rect pOClip, out int piScale,
        out float pfOriginX, out float pfOriginY)
    {
        pOClip = Rect.zero;
        piScale = 1;
        pfOriginX = 0f;
        pfOriginY = 0f;
        Vector2 loPlayerPixel = pOPlayer;

        // The clip is the pane, less anything left of the context's clip edge.
        float lfClipLeft = Mathf.Max(mOPendingMapRect.x, mOContext.ClipPixels);
        pOClip = new Rect(lfClipLeft, mOPendingMapRect.y,
            mOPendingMapRect.xMax - lfClipLeft, mOPendingMapRect.height);
        if (pOClip.width <= 0f || pOClip.height <= 0f)
        {
            return false;
        }

        // The scale at which the chosen span of tiles fits across the pane's width.
        piScale = Mathf.Max(1, Mathf.RoundToInt(
            mOPendingMapRect.width / (miMapSpan * piTilePixels)));

        // The player, not the middle of the grid, is what the view is centred on. The origin is
        // whole pixels, so the picture is not smeared by sampling at a fraction of one.
        pfOriginX = Mathf.Round(mOPendingMapRect.center.x - lfClipLeft - loPlayerPixel.x * piScale);
        pfOriginY = Mathf.Round(mOPendingMapRect.height / 2f - loPlayerPixel.y * piScale);
        return true;
    }
}
