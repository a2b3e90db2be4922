using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UWDataImport.UWData;

// The automap: a book page with the shown level's map, the level's numeral and the notes written
// on it, which can be written, erased and paged between levels.
public sealed class UWHudMap
{
    internal UWHudMap(UWGameUI pOUi)
    {
        mOUi = pOUi;

        // The notes model is handed the lookups rather than asking for the data itself.
        mONotes = new UWMapNotesModel(level =>
        {
            // The data is looked up on every call, so data loaded after construction is picked up.
            // Before then there are no notes.
            if (mOUi.mOUWData == null)
                return null;
            return mOUi.mOUWData.GetMapNotes(level);
        }, fMeasureNote);

        // The shared text entry; typed characters go into the note being written.
        mOTextEntry = new UWTextEntry(fOnMapTextInput);
    }

    private readonly UWGameUI mOUi;

    // The notes of the shown level, laid out by UWMapNotesModel.
    private readonly UWMapNotesModel mONotes;

    // The shared text entry used while a note is written.
    private readonly UWTextEntry mOTextEntry;

    private static readonly Rect mOMapCloseRect = fRect(UWClassicLayout.Map.Close);

    // The ink the notes and the numeral are drawn in.
    private static readonly Color32 msNoteColour = UWAutomapPictures.NoteColour;

    // Where the automap sits on the page, and its size.
    private const float MapLeft = 7f;
    private const float MapTop = 4f;
    private const int MapTilesSize = 192;

    // The book page; the automap, the numeral, the notes and the quill are its children.
    internal RawImage mMapBackgroundImage;

    // The shown level's automap, on the page at (MapLeft, MapTop).
    private RawImage mMapTilesImage;

    // The numeral that marks the shown level.
    private const float MapLevelNumberCentre = 289f;
    private const float MapLevelNumberTop = 7f;
    private RawImage mMapLevelImage;

    // The word the numeral follows; a translation that words it wider moves the numeral along.
    private const string LevelWordId = "picture.map.level";
    private List<RawImage> mOMapNoteImages;

    // The level the numeral was last set to, so that showing the same level again leaves it untouched.
    private int miMapLevelShown = -1;

    // The composed automap, 192 by 192 texels of four bytes each.
    private byte[] myMapTiles;

    // The texture the automap is uploaded to - built once, and reuploaded each time it is composed.
    private Texture2D mMapTilesTexture;

    // The level loader, adopted from the scene when it is not wired in (fEnsureLevelLoader).
    internal UWLevelLoader mOLevelLoader;

    // Indexes into the pointer cursor pictures; the write cursor is the quill shown where a note
    // is being written.
    internal const int MapQuillCursor = 12;
    internal const int MapEraseCursor = 13;
    private const int MapWriteCursor = 14;

    // The note being written - the quill on the page, which shows where the next letter will go
    private RawImage mMapWriteQuillImage;

    // The loader's current level, or 0 without a loader
    public int CurrentMapLevelIndex => fEnsureLevelLoader() ? mOLevelLoader.CurrentLevelIndex : 0;

    // Whether the book is open - the page and its map are built once and only reappear afterwards.
    public bool IsMapVisible => mMapBackgroundImage != null && mMapBackgroundImage.gameObject.activeSelf;

    // Opens the book on one level's map (typically the player's current level). The page and its
    // map are built the first time round; switching to another level, and back, reuses them
    public bool ShowMap(int piLevelIndex)
    {
        // The notes model is switched to the level before anything is built, because
        // fRefreshMapNotes lays out whichever level the model holds.
        mONotes.Show(piLevelIndex);

        fBuildMapScreen();
        // Without a game frame, game data or a map picture there is no page, and the book stays
        // shut.
        if (mMapBackgroundImage == null)
            return false;

        if (!fBuildMapTiles(piLevelIndex))
            return false;

        fRefreshMapLevelNumber(piLevelIndex);

        fRefreshMapNotes();
        mMapBackgroundImage.gameObject.SetActive(true);
        // Made the last child of the game frame so the book is drawn over the rest of the hud.
        mMapBackgroundImage.transform.SetAsLastSibling();
        fSetMapModal(true);
        UWAudioService.MusicUw1?.Request(UWMusicDirectorUw1.Interruption);
        return true;
    }

    // Puts the book away - a plain hide, since the page and its map are kept for the next opening.
    // A note still being written is ended.
    public void HideMap()
    {
        // Before the page has been built there is nothing to hide. The music and the modal state
        // are still released.
        if (mMapBackgroundImage != null)
            mMapBackgroundImage.gameObject.SetActive(false);

        // The music resumes, in its combat flavour while combat mode is on.
        UWAudioService.MusicUw1?.ResumeAfterInterruption(mOUi.mOInteraction != null && mOUi.mOInteraction.IsCombatModeActive);

        // Close reports whether a note was in hand; only then are the pointer and typing given
        // back.
        if (mONotes.Close())
            fAfterNoteEnded();

        fSetMapModal(false);
    }

    // The automap opened or closed: the control scheme is told the map is (or is no longer) modal.
    private void fSetMapModal(bool pbOpen)
    {
        // The control scheme is adopted from the scene the first time it is needed. Without one,
        // the modal state is not passed on.
        if (mOUi.mOControlScheme == null)
            mOUi.mOControlScheme = UWScene.ControlScheme;
        if (mOUi.mOControlScheme != null)
            mOUi.mOControlScheme.SetUiModal("map", pbOpen);
    }

    // Where the numeral is centred: MapLevelNumberCentre, moved right by however much wider the
    // translated level word is than the English one.
    private float fLevelNumberCentre()
    {
        var oWords = mOUi.mOUWData?.Textures?.Words;
        var aoBoxes = oWords?.BoxesOf(UWTexture.TextureTypes.BLNKMAP, 0);
        // The numeral moves only when the first word box of the map picture is the level word.
        if (aoBoxes == null || aoBoxes.Length == 0 || aoBoxes[0].TextId != LevelWordId)
            return MapLevelNumberCentre;

        string sWord = UWText.T(LevelWordId);
        var oFont = oWords.FontOf(aoBoxes[0]);
        // The same wording, or a box without a font, leaves the numeral where it is.
        if (sWord == UWText.English(LevelWordId) || oFont == null)
            return MapLevelNumberCentre;

        int iMeasured = aoBoxes[0].X + UWPictureWords.LineWidth(oFont, UWText.English(LevelWordId), aoBoxes[0].Spacing);
        int iAdded = aoBoxes[0].X + UWPictureWords.LineWidth(oFont, sWord, aoBoxes[0].Spacing);
        // A narrower translation never moves the numeral left. For example, an English word 40
        // wide and a translation 52 wide move the centre from 289 to 301.
        return MapLevelNumberCentre + Mathf.Max(0, iAdded - iMeasured);
    }

    // Sets the numeral that marks the map's level, centred on fLevelNumberCentre, in the book font
    // and the note ink
    private void fRefreshMapLevelNumber(int piLevelIndex)
    {
        // A repeat of the level already shown returns here. miMapLevelShown changes only once the
        // book font is found, so a missing font leaves it unset and the numeral is tried again
        // next time.
        if (mMapBackgroundImage == null || mOUi.mOUWData == null || piLevelIndex == miMapLevelShown)
            return;
        if (mOUi.mOUWData.Fonts.Get(UWFonts.FontType.Book) is not {} oFont)
            return;

        miMapLevelShown = piLevelIndex;
        // Levels are numbered from one on the page, so level index 0 shows "1".
        string sNumber = (piLevelIndex + 1).ToString();

        if (mMapLevelImage == null)
        {
            var oImageObject = new GameObject("MapLevelNumber",
                typeof(RectTransform), typeof(RawImage));
            oImageObject.transform.SetParent(mMapBackgroundImage.transform, false);
            var oRect = (RectTransform)oImageObject.transform;
            oRect.anchorMin = new Vector2(0f, 1f);
            oRect.anchorMax = new Vector2(0f, 1f);
            oRect.pivot = new Vector2(0f, 1f);
            mMapLevelImage = oImageObject.GetComponent<RawImage>();
            mMapLevelImage.raycastTarget = false;
        }

        // The numeral's left edge is its centre minus half its measured width. For example, centre
        // 289 and a width of 10 give a left edge of 284.
        int iLeft = Mathf.RoundToInt(fLevelNumberCentre()) - oFont.MeasureText(sNumber) / 2;
        ((RectTransform)mMapLevelImage.transform).anchoredPosition = new Vector2(iLeft, -MapLevelNumberTop);
        UWTextLabel.Get(mMapLevelImage).SetLine(oFont, sNumber, UWTextRaster.TightWidth(oFont, sNumber),
            msNoteColour, false, mOUi.TextureFilterMode, FontStyle.Normal, -0.5f, 0f);
    }

    // Lays the shown level's notes out on the page, one image per note, and moves the quill to
    // the note being written
    private void fRefreshMapNotes()
    {
        if (mMapBackgroundImage == null || mOUi.mOUWData == null)
            return;

        mOMapNoteImages ??= new List<RawImage>();
        // Every note image is hidden first, and only the notes laid out now are drawn again.
        // Images are kept and reused by note index, never destroyed.
        foreach (var oImage in mOMapNoteImages)
            UWTextLabel.Hide(oImage);

        var oFont = mOUi.mOUWData.Fonts.Get(UWFonts.FontType.Normal);
        if (oFont == null)
            return;

        foreach (var oNote in mONotes.Layout())
        {
            // Note indexes may skip numbers, so the list is padded with nulls until the index can
            // be addressed.
            while (mOMapNoteImages.Count <= oNote.Index)
                mOMapNoteImages.Add(null);

            if (mOMapNoteImages[oNote.Index] == null)
            {
                var oImageObject = new GameObject("MapNote" + oNote.Index,
                    typeof(RectTransform), typeof(RawImage));
                oImageObject.transform.SetParent(mMapBackgroundImage.transform, false);
                var oRect = (RectTransform)oImageObject.transform;
                oRect.anchorMin = new Vector2(0f, 1f);
                oRect.anchorMax = new Vector2(0f, 1f);
                oRect.pivot = new Vector2(0f, 1f);
                mOMapNoteImages[oNote.Index] = oImageObject.GetComponent<RawImage>();
                mOMapNoteImages[oNote.Index].raycastTarget = false;
            }

            var oNoteImage = mOMapNoteImages[oNote.Index];
            var oLabel = UWTextLabel.Get(oNoteImage);
            oLabel.SetLine(oFont, oNote.Text, oNote.Width, msNoteColour, false, mOUi.TextureFilterMode,
                FontStyle.Normal, -0.5f, 0f);
            // A label that produced no picture is left unplaced.
            if (oLabel.Picture != null)
                ((RectTransform)oNoteImage.transform).anchoredPosition = new Vector2(oNote.Left, -oNote.Top);
        }

        // The quill moves only while the model reports one. Otherwise it stays as fAfterNoteEnded
        // left it.
        if (mONotes.TryGetQuill(out int iQuillLeft, out int iQuillTop))
            fRefreshMapWriteQuill(iQuillLeft, iQuillTop);
    }

    // Builds the book's page and the automap image on it, once, hidden.
    private void fBuildMapScreen()
    {
        // Built only once. A missing frame, missing data or a missing map picture leaves it
        // unbuilt, and the next ShowMap tries again.
        if (mMapBackgroundImage != null || mOUi.mGameFrame == null || mOUi.mOUWData == null)
            return;

        // The 320 by 200 book screen
        UWTexture oMapTexture = mOUi.mOUWData.Textures.BitmapFiles.ContainsKey(UWTexture.TextureTypes.Map)
            ? mOUi.mOUWData.Textures.GetTextureByType(UWTexture.TextureTypes.Map)
            : null;
        if (oMapTexture == null)
            return;

        var oImageObject = new GameObject("MapScreen", typeof(RectTransform), typeof(RawImage));
        oImageObject.transform.SetParent(mOUi.mGameFrame, false);
        var oRect = (RectTransform)oImageObject.transform;
        oRect.anchorMin = new Vector2(0f, 1f);
        oRect.anchorMax = new Vector2(0f, 1f);
        oRect.pivot = new Vector2(0f, 1f);
        oRect.anchoredPosition = Vector2.zero;
        // The page is anchored at the frame's top-left, so positions below the top are negative y.
        oRect.sizeDelta = new Vector2(320f, 200f);

        var oMapTilesTexture = UWTextureFactory.FromTexture(oMapTexture, mOUi.TextureFilterMode,
            "UWHudMap map screen", TextureWrapMode.Clamp);
        mMapBackgroundImage = oImageObject.GetComponent<RawImage>();
        mMapBackgroundImage.texture = oMapTilesTexture;
        mMapBackgroundImage.raycastTarget = false;

        // The shown level's automap, MapTilesSize pixels square from (MapLeft, MapTop)
        var oTilesObject = new GameObject("MapTiles", typeof(RectTransform), typeof(RawImage));
        oTilesObject.transform.SetParent(oImageObject.transform, false);
        var oTilesRect = (RectTransform)oTilesObject.transform;
        oTilesRect.anchorMin = new Vector2(0f, 1f);
        oTilesRect.anchorMax = new Vector2(0f, 1f);
        oTilesRect.pivot = new Vector2(0f, 1f);
        oTilesRect.anchoredPosition = new Vector2(MapLeft, -MapTop);
        oTilesRect.sizeDelta = new Vector2(MapTilesSize, MapTilesSize);
        mMapTilesImage = oTilesObject.GetComponent<RawImage>();
        mMapTilesImage.raycastTarget = false;

        // Hidden until the book is shown.
        oImageObject.SetActive(false);
    }

    // Composes the level's automap and uploads it - false without a level loader, or when there
    // is nothing to compose
    private bool fBuildMapTiles(int piLevelIndex)
    {
        if (mMapTilesImage == null)
            return false;

        if (!fEnsureLevelLoader())
            return false;

        // One buffer is reused for every level: 192 × 192 × 4 = 147,456 bytes.
        myMapTiles ??= new byte[MapTilesSize * MapTilesSize * 4];

        // On false, the image keeps whatever map was uploaded last.
        bool bLoaded = mOUi.AutomapPictures.Compose(myMapTiles, piLevelIndex, true);
        if (!bLoaded)
            return false;

        // The texture is built once and reuploaded each time the map is recomposed
        if (mMapTilesTexture == null)
            mMapTilesTexture = UWTextureFactory.Upload(myMapTiles,
                MapTilesSize, MapTilesSize, mOUi.TextureFilterMode, TextureWrapMode.Clamp,
                "UWHudMap map tiles");
        else
            UWTextureFactory.Reupload(mMapTilesTexture, myMapTiles);
        mMapTilesImage.texture = mMapTilesTexture;
        return true;
    }

    // Ensures the level loader is in place - adopted lazily from the scene when not wired in.
    internal bool fEnsureLevelLoader()
    {
        if (mOLevelLoader != null)
            return true;

        // While the scene has no loader, every call looks again.
        mOLevelLoader = UWScene.LevelLoader;
        return mOLevelLoader != null;
    }

    private static Rect fRect(UWRectInt pORect) =>
        new(pORect.X, pORect.Y, pORect.Width, pORect.Height);

    // The width a note would take, in the notes' font - the layout wraps a line when it gets there
    private int fMeasureNote(string psText) =>
        UWAutomapPictures.MeasureNote(mOUi.mOUWData?.Fonts.Get(UWFonts.FontType.Normal), psText);

    // Moves the quill to where the note being written will continue
    private void fRefreshMapWriteQuill(float pfLeft, float pfTop)
    {
        if (mMapBackgroundImage == null || mOUi.PointerCursor.Pictures == null ||
            MapWriteCursor >= mOUi.PointerCursor.Pictures.Count)
        {
            return;
        }

        if (mMapWriteQuillImage == null)
        {
            var oImageObject = new GameObject("MapWriteQuill",
                typeof(RectTransform), typeof(RawImage));
            oImageObject.transform.SetParent(mMapBackgroundImage.transform, false);
            var oRect = (RectTransform)oImageObject.transform;
            oRect.anchorMin = new Vector2(0f, 1f);
            oRect.anchorMax = new Vector2(0f, 1f);
            // With a bottom-left pivot, the position is the quill's lower edge. At -(top + 4), the
            // quill rises from 4 units below the note's top.
            oRect.pivot = new Vector2(0f, 0f);
            mMapWriteQuillImage = oImageObject.GetComponent<RawImage>();
            mMapWriteQuillImage.raycastTarget = false;

            // The quill picture, drawn at its own size.
            mMapWriteQuillImage.texture = mOUi.PointerCursor.Pictures[MapWriteCursor];
            // The quill picture and its size are set only when the image is first made.
            mMapWriteQuillImage.SetNativeSize();
        }

        // The quill sits above the point where the next letter goes.
        ((RectTransform)mMapWriteQuillImage.transform).anchoredPosition = new Vector2(pfLeft, -(pfTop + 4f));
        mMapWriteQuillImage.enabled = true;
        // Made the last child so the quill is drawn over the notes.
        mMapWriteQuillImage.transform.SetAsLastSibling();
    }

    // A note is being written
    internal bool IsWritingNote => mONotes.IsWriting;

    // Notes are being erased
    internal bool IsErasing => mONotes.IsErasing;

    // Takes a note in hand: the pointer is hidden and what gets typed goes on the paper
    private void fAfterNoteStarted()
    {
        // The pointer stays hidden until fAfterNoteEnded brings it back.
        UWPointer.IsShown = false;
        mOTextEntry.Begin();
        fRefreshMapNotes();
    }

    // Ends the note being written, kept or not
    private void fEndMapNote(bool pbKeep)
    {
        if (mONotes.End(pbKeep))
            fAfterNoteEnded();
    }

    // Brings the pointer back, puts the quill away and stops the typing
    private void fAfterNoteEnded()
    {
        UWPointer.IsShown = true;

        if (mMapWriteQuillImage != null)
            mMapWriteQuillImage.enabled = false;

        mOTextEntry.End();
        fRefreshMapNotes();
    }

    // A typed character goes into the note being written
    private void fOnMapTextInput(char pcChar)
    {
        if (mONotes.Type(pcChar))
            fRefreshMapNotes();
    }

    // While a note is being written the keyboard belongs to it. Returns whether a note is being
    // written.
    private bool fUpdateMapWriting()
    {
        if (!mONotes.IsWriting)
            return false;

        // Without a keyboard, a note still counts as being written, so a click ends it.
        if (Keyboard.current == null)
            return true;

        // Back keeps the note and then closes the book.
        if (UWBack.Takes(UWBackOwner.MapNote))
        {
            fEndMapNote(true);
            HideMap();
            return true;
        }

        // Enter keeps the note and returns before ReadKeys, so the key is not read as typing.
        if (UWTextEntry.EnterPressed)
        {
            fEndMapNote(true);
            return true;
        }

        // The page is redrawn only when the backspace removed something.
        if (UWTextEntry.BackspacePressed && mONotes.Backspace())
            fRefreshMapNotes();

        mOTextEntry.ReadKeys();
        return true;
    }

    // Each frame while the book is open: the keys of the note being written, then a mouse click
    // on the page, which the notes model turns into what it does.
    internal void Update()
    {
        if (!IsMapVisible)
            return;

        // The keys of a note are handled each frame, even when there is no mouse.
        bool bWritingNow = fUpdateMapWriting();

        if (!UWPointer.HasMouse)
            return;

        bool bLeft = UWMouseButtons.LeftPressed;
        bool bRight = UWMouseButtons.RightPressed;
        if (!bLeft && !bRight)
            return;

        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
            (RectTransform)mMapBackgroundImage.transform, UWPointer.Position, null,
            out Vector2 oLocal))
            return;

        // A click while a note is being written ends the note.
        if (bWritingNow)
        {
            fEndMapNote(true);
            return;
        }

        // The local point is measured from the page's top-left pivot, with y negative below the
        // top. Negating it gives the model y growing downward, so a click 50 below the top arrives
        // as 50.
        switch (mONotes.Click(oLocal.x, -oLocal.y))
        {
            case UWMapNotesModel.ClickEnum.TookNote:
                fAfterNoteEnded();
                break;
            case UWMapNotesModel.ClickEnum.NearNote:
                fRefreshMapNotes();
                break;
            case UWMapNotesModel.ClickEnum.Paged:

                // The shown level's map and the numeral that names it, then its notes.
                fBuildMapTiles(mONotes.ShownLevel);
                fRefreshMapLevelNumber(mONotes.ShownLevel);
                fRefreshMapNotes();
                break;
            case UWMapNotesModel.ClickEnum.Closed:
                HideMap();
                return;
            case UWMapNotesModel.ClickEnum.StartedNote:
                fAfterNoteStarted();
                break;
        }
    }
}
