using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

// The automap's pictures for the Talisman: the 192x192 tile picture of a level,
// the parchment, the notes as text textures and the player's pixel.
public sealed class UWAutomapPictures : IUWMinimapPictures {
    private readonly UWGameUI mOUi;

    /// <summary>
    /// The tile picture is 192x192 pixels, so each RGBA buffer below holds 192*192*4 = 147456
    /// bytes.
    /// </summary>
    internal const int TilesSize = 192;
    internal const int TilePixels = 3;

    private UWLevelLoader mOLevelLoader;

    // Cached texture for the parchment - one load, shared.
    private Texture2D mOParchment;

    // The notes are rebuilt only when their key changes.
    private string msNotesKey;

    // Tile pictures and their buffers: index 0 without the player mark, 1 with it.
    private readonly Texture2D[] mOTiles = new Texture2D[2];
    private readonly byte[][] myTiles = new byte[2][];

    private readonly List<Note> mONotes = new List<Note>();
    private readonly List<UWTextTextures.Handle> mONoteTexts = new List<UWTextTextures.Handle>();
    private readonly List<UWMapNotesModel.ShownNote> mOLayout = new List<UWMapNotesModel.ShownNote>();

    internal UWAutomapPictures(UWGameUI pOUi) {
        mOUi = pOUi;
    }

    /// <summary>
    /// With this corner, TilesRect covers x 7..199 and y 4..196.
    /// </summary>
    internal static Vector2 TilesTopLeft {
        get { return new Vector2(7f, 4f); }
    }

    public UnityEngine.Rect TilesRect {
        get { return new UnityEngine.Rect(TilesTopLeft.x, TilesTopLeft.y, TilesSize, TilesSize); }
    }

    // Compose needs the level loader; it is taken from the scene once.
    private bool fEnsureLevelLoader() {
        // The scene's loader is fetched only while the field is still null, so a missing loader is
        // looked up again on every call.
        if (mOLevelLoader == null)
            mOLevelLoader = UWScene.LevelLoader;
        return mOLevelLoader != null;
    }

    // Paint the level's automap tiles into a caller buffer; the player is drawn only
    // when asked and only on the level the player is on.
    internal bool Compose(byte[] pyRgba, int piLevelIndex, bool pbPlayerMark) {
        // Returns false without writing to the buffer when there is no level loader.
        if (!fEnsureLevelLoader())
            return false;
        // The mark needs all three: it was asked for, a character exists, and the level is the
        // loaded one. Otherwise lOTile stays default and is passed only with lbMine false.
        bool lbMine = pbPlayerMark && mOUi.mCharacter != null && piLevelIndex == mOLevelLoader.CurrentLevelIndex;
        UWTilePos lOTile = lbMine ? mOLevelLoader.WorldPositionToTile(mOUi.mCharacter.transform.position) : default(UWTilePos);
        // msSeed is fixed for the whole run, so every compose in a run uses the same seed.
        UWAutomapView.Compose(pyRgba, mOUi.mOUWData, piLevelIndex, msSeed, UWColourVision.Filter,
            lbMine, lOTile.X, lOTile.Y);
        return true;
    }

    // The current level's tile picture, uploaded once and re-uploaded after.
    public Texture2D BuildTiles(bool pbPlayerMark = true) {
        if (!fEnsureLevelLoader())
            return null;
        // Each mode has its own slot, so a texture handed out for one mode is never repainted by a
        // call for the other.
        int liSlot = pbPlayerMark ? 1 : 0;
        if (myTiles[liSlot] == null)
            myTiles[liSlot] = new byte[TilesSize * TilesSize * 4];
        // Compose's result is not checked here because the loader check above has already passed.
        Compose(myTiles[liSlot], mOLevelLoader.CurrentLevelIndex, pbPlayerMark);
        // The first call creates the texture. Later calls re-upload into that same texture, so
        // references callers already hold stay valid.
        if (mOTiles[liSlot] == null)
            mOTiles[liSlot] = UWTextureFactory.Upload(myTiles[liSlot], TilesSize, TilesSize, FilterMode.Point,
                TextureWrapMode.Clamp, "UWAutomapPictures tiles", false);
        else
            UWTextureFactory.Reupload(mOTiles[liSlot], myTiles[liSlot]);
        return mOTiles[liSlot];
    }

    public Texture2D GetParchment() {
        // A missing parchment is not cached, so later calls try again.
        if (mOParchment != null || mOUi.mOUWData == null)
            return mOParchment;
        UWTexture lOTexture = mOUi.mOUWData.Textures.BitmapFiles.ContainsKey(UWTexture.TextureTypes.Parchment)
            ? mOUi.mOUWData.Textures.GetTextureByType(UWTexture.TextureTypes.Parchment, 0)
            : null;
        if (lOTexture == null)
            return null;
        mOParchment = UWTextureFactory.FromTexture(lOTexture, FilterMode.Point, "UWAutomapPictures parchment", TextureWrapMode.Clamp);
        return mOParchment;
    }

    // The current level's notes as text textures, laid out as the map shows them.
    public List<Note> GetNotes() {
        // Without a loader or data, the previous notes are returned unchanged.
        if (!fEnsureLevelLoader() || mOUi.mOUWData == null)
            return mONotes;
        int liLevel = mOLevelLoader.CurrentLevelIndex;
        List<UWLevel.MapNote> lONotes = mOUi.mOUWData.GetMapNotes(liLevel);
        string lsKey = UWMapNotesModel.Key(liLevel, lONotes);
        // Same key, same list: the textures are not rebuilt.
        if (lsKey == msNotesKey)
            return mONotes;
        // The key is stored before the null checks, so a level with no notes or no font is not
        // retried until the key changes.
        msNotesKey = lsKey;

        // Handles are released before the lists are cleared; clearing first would lose the only
        // references to them.
        foreach (UWTextTextures.Handle lOHandle in mONoteTexts)
            UWTextTextures.Release(lOHandle);
        mONoteTexts.Clear();
        mONotes.Clear();

        UWFont lOFont = mOUi.mOUWData.Fonts.Get(UWFonts.FontType.Normal);
        if (lONotes == null || lOFont == null)
            return mONotes;

        UWMapNotesModel.Layout(lONotes, psText => MeasureNote(lOFont, psText), mOLayout);
        foreach (UWMapNotesModel.ShownNote lOShown in mOLayout) {
            UWTextTextures.Handle lOHandle = UWTextTextures.Acquire(lOFont, new[] { lOShown.Text }, lOShown.Width,
                new[] { NoteColour }, UWTextRaster.ColoursEnum.PerLine, false, FilterMode.Point, false);
            // A failed acquire drops that note. mONotes and mONoteTexts then only hold notes that
            // got a texture.
            if (lOHandle == null)
                continue;
            mONoteTexts.Add(lOHandle);
            mONotes.Add(new Note {
                Texture = lOHandle.Texture,
                TopLeft = new Vector2(lOShown.Left, lOShown.Top)
            });
        }
        return mONotes;
    }

    public bool TryGetPlayerPixel(out Vector2 pOPixel) {
        pOPixel = Vector2.zero;
        if (!fEnsureLevelLoader() || mOUi.mCharacter == null)
            return false;
        UWTilePos lOTile = mOLevelLoader.WorldPositionToTile(mOUi.mCharacter.transform.position);
        UWAutomapView.PlayerPixel(lOTile.X, lOTile.Y, out float lfX, out float lfY);
        pOPixel = new Vector2(lfX, lfY);
        return true;
    }

    /// <summary>
    /// A null font measures every note as 0 wide.
    /// </summary>
    internal static int MeasureNote(UWFont pOFont, string psText) {
        if (pOFont == null)
            return 0;
        return pOFont.MeasureText(psText, 0, 0);
    }

    internal static readonly Color32 NoteColour = new Color32(UWClassicLayout.Map.NoteColour.R,
        UWClassicLayout.Map.NoteColour.G, UWClassicLayout.Map.NoteColour.B, UWClassicLayout.Map.NoteColour.A);

    /// <summary>
    /// Taken once, when the type is first initialised, from the tick count at that moment.
    /// </summary>
    private static readonly uint msSeed = UWAutomapView.SeedFrom(System.Environment.TickCount);

    public struct Note {
        public Texture2D Texture;
        public Vector2 TopLeft;
    }
}
