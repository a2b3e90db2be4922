namespace UWDataImport.UWData
{
    /// <summary>
    /// Pictures that stand in for the game's own, found by their UWPicturePack file names.
    /// </summary>
    public interface IUWPictureFiles
    {
        bool Has(string psFileName);

        /// <summary>The picture's size and pixels, top row first; false when it cannot be read.</summary>
        bool TryRead(string psFileName, out int piWidth, out int piHeight, out UWColor32[] pyPixels);
    }
}
