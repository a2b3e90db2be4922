/*
 * Adapts the UW2 help map to the minimap picture interface. Each BuildTiles call fetches the
 * current data through a delegate, rebuilds the help map for the loaded level and returns its
 * picture. Notes are read from that same help map, and no parchment is ever given.
 */
namespace UnderworldExporter
{
    /// <summary>
    /// UW2 automap for the modern UI.  There is no parchment; the map picture and its notes
    /// come from the help map.
    /// </summary>
    public sealed class UWAutomapPicturesUw2 : IUWMinimapPictures
    {
        /// <summary>
        /// Invoked on every use rather than read once, so each call sees whatever data the delegate
        /// returns at that moment.
        /// </summary>
        private readonly System.Func<UWDataImport.DataImport> mFData;

        private readonly UWHelpMapUw2 mOMap = new UWHelpMapUw2();

        public UWAutomapPicturesUw2(System.Func<UWDataImport.DataImport> pFData)
        {
            mFData = pFData;
        }

        public UnityEngine.Rect TilesRect
        {
            // A fixed 320 by 200 rectangle, built fresh on each read.
            get { return new UnityEngine.Rect(0.0f, 0.0f, 320.0f, 200.0f); }
        }

        public bool TryGetPlayerPixel(out UnityEngine.Vector2 pOPixel)
        {
            return UWMapScreenUw2.PlayerPixelNow(mFData(), out pOPixel);
        }

        public UnityEngine.Texture2D BuildTiles(bool pbPlayerMark)
        {
            UWDataImport.DataImport data = mFData();
            UWLevelLoader loader = UWScene.LevelLoader;

            // Null data, no level loader or a failed build each give null instead of a picture.
            // The level passed to the build is the loader's index plus one.
            if (data == null || loader == null ||
                !mOMap.Build(data, loader.CurrentLevelIndex + 1, pbPlayerMark))
                return null;

            return mOMap.Picture;
        }

        public UnityEngine.Texture2D GetParchment()
        {
            return null;
        }

        public System.Collections.Generic.List<UWAutomapPictures.Note> GetNotes()
        {
            return mOMap.Notes;
        }
    }
}
