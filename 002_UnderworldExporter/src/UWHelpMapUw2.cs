using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.Install;
using UWDataImport.UWData;

/// <summary>
/// The second game's level map for the help window: the level's own map screen, with the level's
/// map notes laid out over it.
/// </summary>
public sealed class UWHelpMapUw2
{
    /// <summary>The native pixels to a map cell.</summary>
    public const int TilePixels = 3;

    private Texture2D mOPicture;
    private Vector2 mOPlayer;

    /// <summary>The composed screen, or null when nothing has been built yet.</summary>
    public Texture2D Picture => mOPicture;

    /// <summary>The player, in the same pixels as the picture: where to centre the view.</summary>
    public Vector2 PlayerPixel => mOPlayer;

    /// <summary>The notes of the level last built, with their place in the picture.</summary>
    internal List<UWAutomapPictures.Note> Notes => mONotes;

    /// <summary>
    /// Whether the second game's own map screen for the level is there to compose the map from.
    /// </summary>
    public static bool HasMap(int piLevel)
    {
        return UWAutomapScreenUw2.HasMap(piLevel);
    }

    /// <summary>
    /// Composes the selected level for the second game: the level's own map screen, optionally with
    /// the player marker, and the level's notes.
    /// </summary>
    public bool Build(DataImport pOData, int piLevel, bool pbPlayerMark = true)
    {
        // On null nothing changes, and the previous picture, player and level stay as they were.
        byte[] laScreen = UWMapScreenUw2.ComposeScreen(pOData, piLevel, out Vector2 loPlayer,
            pbPlayerMark);
        if (laScreen == null)
        {
            return false;
        }
        // The previous picture is handed in and replaced by the one returned.
        mOPicture = UWMapScreenUw2.UploadScreen(pOData, laScreen, mOPicture, "UW2 help map");
        mOPlayer = loPlayer;
        miPictureLevel = piLevel;
        fBuildNotes(pOData, piLevel);
        return true;
    }

    // What the picture is of, so a rebuild only happens when it should change.
    private int miPictureLevel = -1;

    /// <summary>The level the picture was built from.</summary>
    public int Level => miPictureLevel;

    private readonly List<UWAutomapPictures.Note> mONotes = new List<UWAutomapPictures.Note>();
    private readonly List<UWTextTextures.Handle> mONoteTexts =
        new List<UWTextTextures.Handle>();
    private readonly List<UWMapNotesModel.ShownNote> mOLayout =
        new List<UWMapNotesModel.ShownNote>();

    /// <summary>
    /// The key of the notes last laid out; the notes are rebuilt only when it changes, not with the
    /// picture the player marker lives in.
    /// </summary>
    private string msNotesKey;

    /// <summary>
    /// The level's own map notes, with their place in the picture. The layout rule is
    /// UWMapNotesModel's; this is only the draw.
    /// </summary>
    private void fBuildNotes(DataImport pOData, int piLevel)
    {
        // Notes are indexed from level 0, and piLevel counts from 1.
        List<UWLevel.MapNote> loNotes = pOData.GetMapNotes(piLevel - 1);
        string lsKey = UWMapNotesModel.Key(piLevel - 1, loNotes);
        if (lsKey == msNotesKey)
        {
            return;
        }
        // The key is stored before the null checks, so a level without notes or font is not
        // retried on every build.
        msNotesKey = lsKey;
        // Old textures are released before new ones are acquired.
        fReleaseNotes();
        UWFont loFont = pOData.Fonts?.Get(UWFonts.FontType.LevelNames);
        if (loNotes == null || loFont == null)
        {
            return;
        }
        UWMapNotesModel.Layout(loNotes,
            psText => UWAutomapPictures.MeasureNote(loFont, psText), mOLayout);
        Color32 loInk = UWMapScreenUw2.InkOf(pOData);
        foreach (UWMapNotesModel.ShownNote loNote in mOLayout)
        {
            UWTextTextures.Handle lOTexture = UWTextTextures.Acquire(loFont,
                new[] { loNote.Text }, loNote.Width, new[] { loInk },
                UWTextRaster.ColoursEnum.PerLine, false,
                FilterMode.Point, false);
            // A note whose text could not be rendered is left out.
            if (lOTexture == null)
            {
                continue;
            }
            mONoteTexts.Add(lOTexture);
            mONotes.Add(new UWAutomapPictures.Note
            {
                Texture = lOTexture.Texture,
                TopLeft = new Vector2(loNote.Left, loNote.Top),
            });
        }
    }

    private void fReleaseNotes()
    {
        foreach (UWTextTextures.Handle loText in mONoteTexts)
        {
            UWTextTextures.Release(loText);
        }
        // Both lists are cleared together, so Notes never refers to a released texture.
        mONoteTexts.Clear();
        mONotes.Clear();
    }

    /// <summary>Frees the picture, and the texture of the note strings.</summary>
    public void Release()
    {
        fReleaseNotes();
        // So the next build lays the notes out again rather than finding them already built.
        msNotesKey = null;
        if (mOPicture != null)
        {
            Object.Destroy(mOPicture);
        }
        mOPicture = null;
        // -1 matches no level, so the map tab rebuilds on its next draw.
        miPictureLevel = -1;
    }
}
