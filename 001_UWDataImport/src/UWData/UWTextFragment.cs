namespace UWDataImport.UWData
{
    /// <summary>
    /// A fixed piece of prose that generated words are poured into.
    /// </summary>
    /// <remarks>
    /// <c>{Name}</c> marks where a generated phrase belongs; the text out of which it came supplies everything else.
    /// </remarks>
    public sealed class UWTextFragment
    {

        #region Constructors

        /// <param name="psText">
        /// The surrounding prose, with <c>{Name}</c> where the word is to go. <see langword="null"/> is taken as empty.
        /// </param>
        public UWTextFragment(
            string psText)
        {
            // Null becomes empty so HasSlots and ToString need no null check.
            Text = psText ?? string.Empty;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Never null. HasSlots treats any opening brace as a slot, not only {Name}.
        /// </summary>
        public readonly string Text;

        /// <summary>Whether anything will actually be generated into the prose.</summary>
        public bool HasSlots => Text.IndexOf('{') >= 0;

        #endregion

        #region Public Methods

        public override string ToString()
        {
            return Text;
        }

        #endregion

    }
}
