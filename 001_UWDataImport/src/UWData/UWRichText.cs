namespace UWDataImport.UWData
{
    /// <summary>
    /// The game's text, where angle brackets would be read as markup.
    /// </summary>
    public static class UWRichText
    {
        /// <summary>
        /// Protects the angle brackets of text, so display does not misread them as tags.
        /// </summary>
        public static string Escape(string psText)
        {
            // Null becomes empty, and text without angle brackets returns unchanged. Each bracket
            // is swapped for one character, so length and positions stay the same.
            if (string.IsNullOrEmpty(psText) || (psText.IndexOf('<') < 0 && psText.IndexOf('>') < 0))
            {
                return psText ?? string.Empty;
            }

            // U+2039 and U+203A, the single guillemets.
            return psText.Replace('<', '‹').Replace('>', '›');
        }
    }
}
