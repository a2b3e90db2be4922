namespace UWDataImport.UWData
{
    /// <summary>What the running language and the mods make of the game's pictures.</summary>
    public sealed partial class UWTextures
    {
        /// <summary>The captions painted over pictures in the language that runs; null for none.</summary>
        public UWPictureWords Words { get; set; }

        /// <summary>What the mods add to the pictures; null while no mod does.</summary>
        public UWPictureExtensions Extensions { get; set; }

        /// <summary>The extensions a set of mods makes, over the pictures as the game has them.</summary>
        public UWPictureExtensions MakeExtensions(UWModSet pOSet)
        {
            return new UWPictureExtensions(pOSet, Game, fOriginal);
        }

        /// <summary>A picture with what the mods add to it, or null when they add nothing.</summary>
        public UWExtendedPicture GetExtendedByType(UWTexture.TextureTypes peType, int piIndex)
        {
            return Extensions?.Get(Canonical(peType), piIndex);
        }

        partial void fLocalize(ref UWTexture pOPicture, UWTexture.TextureTypes peType, int piIndex)
        {
            if (Words != null) pOPicture = Words.Localize(pOPicture, peType, piIndex);
        }
    }
}
