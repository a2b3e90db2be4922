/*
 * Builds the UW2 automap as a 320x200 buffer of palette indices and shows it as a texture on its
 * own canvas. The buffer is made from a background picture, painted automap tiles, gem facets and
 * a player arrow. Open creates the canvas once and shows a level. While the map is open, Update
 * converts the pointer position into 320x200 coordinates and sends clicks to note writing,
 * erasing, level changes or closing. Note text and layout belong to a notes model; this class
 * draws the laid-out notes and the quill. Pointer cursor textures are cached for each scale and
 * released when the scale changes or the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;
using UWDataImport;

public sealed class UWMapScreenUw2 : MonoBehaviour
{
    /// <summary>
    /// Static, so other code can read the map state without a reference to the component; OnDestroy
    /// clears it.
    /// </summary>
    public static bool IsOpen      { get; private set; }
    public static bool IsWriting { get; private set; }
    public bool IsErasing { get; private set; }

    public void Open(DataImport pOData)
    {
        mOData = pOData;
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        // Returns before any canvas is built or state changes when there is no data or level
        // loader.
        if (mOData == null || lOLoader == null) return;

        fEnsureCanvas();
        // Drops the cached pointer textures so the next PointerTexture call rebuilds them.
        fReleasePointers();
        mOCanvas.gameObject.SetActive(true);

        UWMusicDirectorUw2 lOMusicUw2 = UWAudioService.MusicUw2;
        // Switches music only when the current theme is not already a walking theme.
        if (lOMusicUw2 != null && !UWMusicSelectorUw2.IsWalking(lOMusicUw2.CurrentTheme)) lOMusicUw2.Walking();
        IsOpen = true;
        // CurrentLevelIndex is 0-based, and map levels are 1-based, so index 0 asks for level 1;
        // OpeningLevel chooses the level actually shown.
        fShow(UWAutomapStateUw2.OpeningLevel(fPlayerFile(), lOLoader.CurrentLevelIndex + 1));
    }

    public void Close()
    {
        if (!IsOpen) return;
        // Commits any note being typed before the map records that it was left, so the text is not
        // dropped.
        fEndNote();
        UWAutomapStateUw2.LeaveMap(fPlayerFile(), miLevel);
        IsErasing = false;
        IsOpen     = false;
        if (mOCanvas != null) mOCanvas.gameObject.SetActive(false);
        if (UWGameScreenUw2.Command == UWGameScreenUw2.CommandEnum.None) UWAudioService.MusicUw2?.RequestNow(5);
    }

    void OnDestroy()
    {
        IsOpen = false;
        IsWriting = false;
        fReleasePointers();
    }

    public Texture2D PointerTexture(int piScale)
    {
        // A new scale invalidates both cached cursors; for example, a call with scale 2 after
        // scale 3 destroys both slots.
        if (miPointerScale != piScale) { fReleasePointers(); miPointerScale = piScale; }
        // Slot 0 holds the normal pointer built from cursor 12, and slot 1 holds the erasing
        // pointer built from cursor 13.
        int liIndex = IsErasing ? 1 : 0;
        if (mOPointers[liIndex] == null)
        {
            Texture2D lOFull = fInMapPalette(IsErasing ? 13 : 12);
            if (lOFull == null) return null;
            mOPointers[liIndex] = UWGameScreenUw2.ScaledCopy(lOFull, piScale, "UW2 map pointer");
            // Only the scaled copy is kept in the cache, so the full-size intermediate texture is
            // destroyed here.
            Destroy(lOFull);
        }
        return mOPointers[liIndex];
    }

    void fReleasePointers()
    {
        for (int liSet = 0; liSet < mOPointers.Length; liSet++)
        {
            if (mOPointers[liSet] != null) Destroy(mOPointers[liSet]);
            mOPointers[liSet] = null;
        }
    }

    /// <summary>
    /// Converts a cursor picture into colours from the automap palette; palette index 0 becomes
    /// fully transparent and every other index is opaque.
    /// </summary>
    Texture2D fInMapPalette(int piCursor)
    {
        UWTexture lOCursor = fPicture(UWTexture.TextureTypes.Cursors, piCursor);
        if (lOCursor == null) return null;
        byte[] lyIndices = lOCursor.GetMainPaletteIndices();
        int liWidth = lOCursor.Width, liHeight = lOCursor.Height;
        int liPalette = UWScreensUw2.PaletteOf(UWScreensUw2.ScreenEnum.Automap);
        Color32[] lOPixels = new Color32[liWidth * liHeight];
        for (int liY = 0; liY < liHeight; liY++)
            for (int liX = 0; liX < liWidth; liX++)
            {
                byte lyIndex = lyIndices[liY * liWidth + liX];
                Color32 lOColour = UWColourVision.Apply(UWScreenUi.GetColour(mOData.Palettes, liPalette, lyIndex));
                lOColour.a = lyIndex == 0 ? (byte)0 : (byte)255;
                // Rows are flipped on write; with height 16, source row 0 lands in texture row 15.
                lOPixels[(liHeight - 1 - liY) * liWidth + liX] = lOColour;
            }
        return UWTextureFactory.FromColours(lOPixels, liWidth, liHeight, FilterMode.Point, TextureWrapMode.Clamp,
            "UW2 map cursor " + piCursor);
    }

    void Update()
    {
        if (!IsOpen) return;

        Rect lORect = UWScreenUi.ScreenRectOf(mOPicture);
        if (lORect.width <= 0f || lORect.height <= 0f) return;

        if (IsWriting) { fUpdateWriting(); return; }

        Vector2 lOCursor = UWPointer.Position;
        // Scales the pointer's offset inside the picture rect to 320 columns; with a rect 640 wide
        // starting at 0, pointer x 321 gives floor(160.5) = 160.
        int liX = Mathf.FloorToInt((lOCursor.x - lORect.xMin) / lORect.width * 320f);
        int liY = Mathf.FloorToInt((lOCursor.y - lORect.yMin) / lORect.height * 200f);

        // The back input that counts depends on the control scheme.
        bool lbDone = UWGameScreenUw2.IsModernScheme
            ? UWBack.Takes(UWBackOwner.AutomapUw2)
            : UWBack.Takes(UWBackOwner.AutomapClassicUw2, UWBackKey.AutomapReturn);
        if (lbDone) { Close(); return; }
        // Left and right presses are handled the same way.
        if (UWPointer.LeftPressed || UWPointer.RightPressed) fClick(liX, liY);
    }

    void fUpdateWriting()
    {
        // Back while typing closes the whole map, and Close ends the note first.
        if (UWBack.Takes(UWBackOwner.AutomapNoteUw2)) { Close(); return; }
        // A click that ends a note is not also handled as a map click, because Update returns
        // after this method.
        if (UWTextEntry.EnterPressed || UWPointer.LeftPressed || UWPointer.RightPressed)
        {
            fEndNote();
            return;
        }
        // The view is redrawn only when the model reports that a character was removed.
        if (UWTextEntry.BackspacePressed && mONotes.Backspace()) fShowNotes();
        // Typed characters reach fOnTyped, the callback given to this entry when the canvas was
        // built.
        mOTextEntry.ReadKeys();
    }

    void fOnTyped(char pcTyped)
    {
        if (mONotes.Type(pcTyped)) fShowNotes();
    }

    void fEndNote()
    {
        // When the model reports that no note was ended, the writing state and pointer are left as
        // they are.
        if (!mONotes.End(true)) return;
        IsWriting = false;
        UWPointer.IsShown = true;
        mOTextEntry.End();
        fShowNotes();
    }

    void fClick(int piX, int piY)
    {
        // Erase mode lasts for one click and is cleared before the search. A click at (100,50)
        // tests (100,45), (99,45) and so on down to (92,45), stopping at the first note erased.
        if (IsErasing)
        {
            IsErasing = false;
            for (int liTake = 0; liTake <= 8; liTake++)
                if (mONotes.EraseAt(piX - liTake, piY - 5)) { fShowNotes(); break; }
            return;
        }
        int liWorld;
        // liWorld is set by ClickAt and used only by the Gem case.
        switch (UWAutomapScreenUw2.ClickAt(piX, piY, out liWorld))
        {
        case UWAutomapScreenUw2.ClickEnum.Note:
            // The note starts 2 pixels right of and below the click, and writing begins only if
            // the model accepts it.
            if (mONotes.Begin(piX + 2, piY + 2))
            {
                IsWriting      = true;
                UWPointer.IsShown = false;
                mOTextEntry.Begin();
                fShowNotes();
            }
            break;
        case UWAutomapScreenUw2.ClickEnum.Erase:
            IsErasing = true;
            break;
        case UWAutomapScreenUw2.ClickEnum.Close:
            Close();
            break;
        case UWAutomapScreenUw2.ClickEnum.PreviousLevel:
            fShow(UWAutomapScreenUw2.Previous(miLevel));
            break;
        case UWAutomapScreenUw2.ClickEnum.NextLevel:
            fShow(UWAutomapScreenUw2.Next(miLevel));
            break;
        case UWAutomapScreenUw2.ClickEnum.Gem:
            fShow(UWAutomapScreenUw2.InWorld(miLevel, liWorld));
            break;
        }
    }

    void fShow(int piLevel)
    {
        // The level and the notes model switch before composing; if ComposeScreen returns null,
        // the previous picture stays up.
        miLevel = piLevel;
        // The notes model counts levels from 0.
        mONotes.Show(piLevel - 1);
        Vector2 lOPlayer;
        byte[] lyMap = ComposeScreen(mOData, piLevel, out lOPlayer);
        if (lyMap == null) return;
        fUpload(lyMap);
        fShowNotes();
        fShowLevelNumber(piLevel);
    }

    /// <summary>
    /// Static, so the same map buffer can be composed without an open screen. The buffer is 320x200
    /// and buffer row 0 is the top row once uploaded. pOPlayer defaults to the screen centre
    /// (160,100) unless the arrow is placed.
    /// </summary>
    public static byte[] ComposeScreen(DataImport pOData, int piLevel, out Vector2 pOPlayer, bool pbPlayerMark = true)
    {
        pOPlayer = new Vector2(160f, 100f);
        UWTexture lOBackground = fPictureOf(pOData, UWTexture.TextureTypes.Pictures320, 0);
        if (lOBackground == null || lOBackground.PaletteIndices == null) return null;
        // Cloned so that painting does not alter the background texture's own index array.
        byte[] lyScreen = (byte[])lOBackground.PaletteIndices.Clone();

        UWLevelLoader lOLoader = UWScene.LevelLoader;
        UWLevel       lOAuto  = fLevel(piLevel);
        if (lOAuto != null && lOAuto.AutomapTiles != null)
        {
            int liShown = piLevel - 1;
            // Every tile gets the same process-wide seed together with the shown level and the
            // tile position.
            UWAutomapPainter.Paint(lyScreen, lOAuto.AutomapTiles,
                (piX, piY, peUse) => UWAutomapView.Random(msSeed, liShown, piX, piY, peUse), UWGame.UW2);
        }
        fShowGem(pOData, lyScreen, piLevel);

        UWTexture lOArrow;
        int liLeft, liTop;
        // The arrow position is computed only when the shown level is the loaded one.
        if (lOLoader != null && piLevel == lOLoader.CurrentLevelIndex + 1 &&
            fArrowPlace(pOData, out lOArrow, out liLeft, out liTop))
        {
            if (lOArrow != null)
                pOPlayer = new Vector2(liLeft + lOArrow.Width / 2f,
                                       199 - liTop + lOArrow.Height / 2f);
            // pOPlayer is still set when the mark is hidden or turned off, so callers get a
            // position either way.
            if (pbPlayerMark && UWAutomapStateUw2.IsOn(fPlayerFile()))
                fOverlay(lyScreen, lOArrow, liLeft, liTop);
        }
        return lyScreen;
    }

    static bool fArrowPlace(DataImport pOData, out UWTexture pOArrow, out int piLeft, out int piTop)
    {
        Camera lOCamera = Camera.main;
        pOArrow = null;
        piLeft = 0;
        piTop  = 0;
        if (lOCamera == null) return false;
        UWTilePos lOTile = UWTileQueries.WorldToTile(lOCamera.transform.position.x, lOCamera.transform.position.z);
        pOArrow = fPictureOf(pOData, UWTexture.TextureTypes.Paper320, 63);
        // Three pixels per tile from a fixed origin; tile (1,1) gives left 9, top 12, and tile
        // (10,20) gives left 36, top 69.
        piLeft  = (lOTile.X - 1) * 3 + 9;
        piTop   = (lOTile.Y - 1) * 3 + 12;
        return true;
    }

    public static bool PlayerPixelNow(DataImport pOData, out Vector2 pOPixel)
    {
        pOPixel = Vector2.zero;
        UWTexture lOArrow;
        int liLeft, liTop;
        // Fails when there is no data or main camera, or when the arrow picture is missing.
        if (pOData == null || !fArrowPlace(pOData, out lOArrow, out liLeft, out liTop) || lOArrow == null) return false;
        // Centre of the arrow in buffer rows, using the same 199 - top flip that fOverlay uses.
        pOPixel = new Vector2(liLeft + lOArrow.Width / 2f, 199 - liTop + lOArrow.Height / 2f);
        return true;
    }

    public static Texture2D UploadScreen(DataImport pOData, byte[] pyScreen, Texture2D pOOld, string psName)
    {
        // pyScreen must hold at least 320*200 = 64000 indices.
        int liWidth = 320, liHeight = 200;
        byte[] lyRgba = new byte[liWidth * liHeight * 4];

        int liPalette = UWScreensUw2.PaletteOf(UWScreensUw2.ScreenEnum.Automap);
        for (int liY = 0; liY < liHeight; liY++)
        {
            for (int liX = 0; liX < liWidth; liX++)
            {
                Color32 lOColour = UWColourVision.Apply(UWScreenUi.GetColour(pOData.Palettes, liPalette, pyScreen[liY * liWidth + liX]));
                // Flips rows so that buffer row 0 becomes the texture's top row; every pixel is
                // made opaque.
                int liOut = ((liHeight - 1 - liY) * liWidth + liX) * 4;
                lyRgba[liOut    ] = lOColour.r;
                lyRgba[liOut + 1] = lOColour.g;
                lyRgba[liOut + 2] = lOColour.b;
                lyRgba[liOut + 3] = 255;
            }
        }
        // The old texture is destroyed here, so the caller must keep the returned texture in its
        // place.
        if (pOOld != null) Destroy(pOOld);
        return UWTextureFactory.Upload(lyRgba, liWidth, liHeight, FilterMode.Point,
                                       TextureWrapMode.Clamp, psName, false);
    }

    public static Color32 InkOf(DataImport pOData)
    {
        return UWColourVision.Apply(
            UWScreenUi.GetColour(pOData.Palettes, UWScreensUw2.PaletteOf(UWScreensUw2.ScreenEnum.Automap), 78));
    }

    void fShowNotes()
    {
        // Hides every note image first so that notes no longer laid out disappear; the images are
        // kept for reuse.
        foreach (RawImage lOImage in mONoteImages) UWTextLabel.Hide(lOImage);

        UWFont lOFont = fFont(UWFonts.FontType.Book08);
        if (lOFont != null)
        {
            foreach (UWMapNotesModel.ShownNote lONote in mONotes.Layout())
            {
                while (mONoteImages.Count <= lONote.Index) mONoteImages.Add(null);
                if (mONoteImages[lONote.Index] == null) mONoteImages[lONote.Index] = fImage("Note" + lONote.Index);
                RawImage lOImage = mONoteImages[lONote.Index];
                UWTextLabel.Get(lOImage).SetLine(lOFont, lONote.Text, lONote.Width, fInk(), false,
                    FilterMode.Point, FontStyle.Normal, -0.5f);
                UWScreenUi.Place(lOImage, lONote.Left, lONote.Top);
            }
        }

        if (mOQuill == null) return;
        int liQuillX, liQuillY;
        mOQuill.enabled = mONotes.TryGetQuill(out liQuillX, out liQuillY);
        if (mOQuill.enabled)
        {
            // Centres the quill on the point 9 right of and 13 above the model's quill position.
            UWScreenUi.Place(mOQuill, liQuillX + 9 - mOQuill.texture.width / 2, liQuillY + 2 - 15 - mOQuill.texture.height / 2);
            // Moved to last sibling so the quill draws over the notes.
            mOQuill.transform.SetAsLastSibling();
        }
    }

    void fShowLevelNumber(int piLevel)
    {
        UWFont lOFont = fFont(UWFonts.FontType.Gold12);
        if (lOFont == null) return;
        // Shows the level's number within its world rather than the raw level number.
        string lsNumber = UWAutomapScreenUw2.NumberInWorld(piLevel).ToString();
        UWTextLabel.Get(mOLevelNumber).SetLine(lOFont, lsNumber, UWTextRaster.TightWidth(lOFont, lsNumber),
            fInk(), false, FilterMode.Point, FontStyle.Normal, -0.5f);
        UWScreenUi.Place(mOLevelNumber, 277, 9);
    }

    UWFont fFont(UWFonts.FontType peType) { return mOData.Fonts == null ? null : mOData.Fonts.Get(peType); }
    Color32 fInk() { return InkOf(mOData); }

    static UWPlayerFile fPlayerFile()
    {
        return UWGameSession.Current == null ? null : UWGameSession.Current.PlayerFileUw2;
    }

    static UWLevel fLevel(int piLevel)
    {
        UWGameSession lOSession = UWGameSession.Current;
        // Returns null without a session, world or level list, for a level with no map, or for a
        // level past the end of the list; otherwise it indexes from 1.
        return lOSession != null && lOSession.World != null && lOSession.World.Levels != null &&
               UWAutomapScreenUw2.HasMap(piLevel) && piLevel <= lOSession.World.Levels.Count
            ? lOSession.World.Levels[piLevel - 1] : null;
    }

    static void fShowGem(DataImport pOData, byte[] pyScreen, int piLevel)
    {
        UWGameSession lOSession = UWGameSession.Current;
        byte[] lyRecord = lOSession != null && lOSession.PlayerFileUw2 != null ? lOSession.PlayerFileUw2.Record : null;
        // Byte 243 of the player record is a facet bitmask: a value of 5 (bits 0 and 2) draws
        // facets 0 and 2. A missing record draws none.
        int liMaps = lyRecord == null ? 0 : lyRecord[243];
        for (int liFacet = 0; liFacet < 8; liFacet++)
            if ((liMaps & (1 << liFacet)) != 0)
                fFacet(pOData, pyScreen, liFacet, liFacet);
        int liOwn = UWAutomapScreenUw2.FacetOf(piLevel);
        // The current level's facet is drawn again using picture number facet + 8.
        fFacet(pOData, pyScreen, liOwn, liOwn + 8);
    }

    static void fFacet(DataImport pOData, byte[] pyScreen, int piFacet, int piPicture)
    {
        // Facet X positions are offsets from column 257.
        fOverlay(pyScreen, fPictureOf(pOData, UWTexture.TextureTypes.MapFacets, piPicture),
            UWClassicLayoutUw2.Map.FacetX[piFacet] + 257,
            UWClassicLayoutUw2.Map.FacetY[piFacet]);
    }

    /// <summary>
    /// Copies a picture into the buffer, skipping index 0 so it stays transparent and clipping to
    /// the 320x200 bounds. piTop is measured upward: top 12 with height 5 fills rows 187 to 191.
    /// </summary>
    static void fOverlay(byte[] pyScreen, UWTexture pOPicture, int piLeft, int piTop)
    {
        if (pOPicture == null) return;
        byte[] lyIndices = pOPicture.GetMainPaletteIndices();
        for (int liY = 0; liY < pOPicture.Height; liY++)
        {
            int liScreenY = 199 - piTop + liY;
            if (liScreenY < 0 || liScreenY >= 200) continue;
            for (int liX = 0; liX < pOPicture.Width; liX++)
            {
                int liScreenX = piLeft + liX;
                byte lyIndex = lyIndices[liY * pOPicture.Width + liX];
                if (lyIndex == 0 || liScreenX < 0 || liScreenX >= 320) continue;
                pyScreen[liScreenY * 320 + liScreenX] = lyIndex;
            }
        }
    }

    UWTexture fPicture(UWTexture.TextureTypes peType, int piIndex) { return fPictureOf(mOData, peType, piIndex); }

    static UWTexture fPictureOf(DataImport pOData, UWTexture.TextureTypes peType, int piIndex)
    {
        return pOData == null || pOData.Textures == null ? null : pOData.Textures.Find(peType, piIndex);
    }

    void fUpload(byte[] pyScreen)
    {
        mOTexture = UploadScreen(mOData, pyScreen, mOTexture, "UW2 map");
        UWScreenUi.SetTexture(mOPicture, mOTexture);
    }

    void fEnsureCanvas()
    {
        // Built only once; later Open calls reuse the canvas, notes model and images.
        if (mOCanvas != null) return;
        mOCanvas = UWScreenUi.CreateCanvas(transform, "UW2 Map", 96, out mOFrame);

        GameObject lOMapObject = new GameObject("Map", typeof(RectTransform));
        lOMapObject.transform.SetParent(mOFrame, false);
        mOPicture = lOMapObject.AddComponent<RawImage>();
        mOPicture.raycastTarget = false;
        UWScreenUi.Place(mOPicture, 0, 0);

        // The notes model gets each level's notes from the data and measures text with the Book08
        // font used to draw it.
        mONotes = new UWMapNotesModel(piLevel => mOData.GetMapNotes(piLevel),
            psText => UWAutomapPictures.MeasureNote(fFont(UWFonts.FontType.Book08), psText));
        mOTextEntry = new UWTextEntry(fOnTyped);
        mOLevelNumber = fImage("Level");
        // Without a quill cursor picture, mOQuill stays null and fShowNotes skips the quill.
        Texture2D lOQuill = fInMapPalette(14);
        if (lOQuill != null)
        {
            mOQuill = fImage("Quill");
            UWScreenUi.SetTexture(mOQuill, lOQuill);
            mOQuill.enabled = false;
        }
        // Left hidden after building; Open activates it.
        mOCanvas.gameObject.SetActive(false);
    }

    RawImage fImage(string psName)
    {
        GameObject lOObject = new GameObject(psName, typeof(RectTransform));
        lOObject.transform.SetParent(mOFrame, false);
        RawImage lOImage = lOObject.AddComponent<RawImage>();
        RectTransform lORectT = (RectTransform)lOObject.transform;
        // Top-left anchor and pivot so that Place coordinates count from the frame's top-left
        // corner.
        lORectT.anchorMin = new Vector2(0f, 1f);
        lORectT.anchorMax = new Vector2(0f, 1f);
        lORectT.pivot     = new Vector2(0f, 1f);
        lOImage.raycastTarget = false;
        return lOImage;
    }

    DataImport mOData;
    Canvas mOCanvas;
    RectTransform mOFrame;
    RawImage mOPicture, mOQuill, mOLevelNumber;
    UWMapNotesModel mONotes;
    UWTextEntry mOTextEntry;
    /// <summary>
    /// Indexed by each laid-out note's Index and may contain null slots.
    /// </summary>
    readonly System.Collections.Generic.List<RawImage> mONoteImages = new System.Collections.Generic.List<RawImage>();
    Texture2D mOTexture;
    /// <summary>
    /// Slot 0 is the normal pointer and slot 1 the erasing pointer, both at miPointerScale.
    /// </summary>
    readonly Texture2D[] mOPointers = new Texture2D[2];
    int miPointerScale;
    int miLevel;

    /// <summary>
    /// Taken once from the tick count when the class is first used, so the seed is fixed for the
    /// process.
    /// </summary>
    static readonly uint msSeed = UWAutomapView.SeedFrom(System.Environment.TickCount);
}
