using System.Text;

namespace UWDataImport.UWData
{
    /// <summary>
    /// A typed single line the way Ultima Underworld's string boxes type it: printable
    /// keys add at the caret, backspace and delete remove around it, and left, right,
    /// home and end move it. The input belongs to the callers - the class only keeps
    /// the line and the caret inside it, so a console and a game dialogue can share
    /// the editing.
    /// </summary>
    public sealed class UWTextLine
    {
        public string Text { get; private set; } = string.Empty;
        public int Caret { get; private set; }
        public int MaxLength { get; private set; }

        public static bool IsTypeable(char pcChar)
        {
            // Printable ASCII only, from space (32) to tilde (126).
            return pcChar >= 32 && pcChar <= 126;
        }

        /// <summary>
        /// The letters past plain ASCII the chosen language types straight. Empty rejects
        /// them.
        /// </summary>
        public static string LanguageLetters { get; set; }

        public static bool IsLanguageLetter(char pcChar)
        {
            // Letters from the language list count only past plain ASCII, which IsTypeable already
            // covers.
            return pcChar > 126 && !string.IsNullOrEmpty(LanguageLetters) && LanguageLetters.IndexOf(pcChar) >= 0;
        }

        public static bool IsTypeableInLanguage(char pcChar)
        {
            // Characters for the input method count only while ImeOn is set.
            return IsTypeable(pcChar) || IsLanguageLetter(pcChar) || (ImeOn && IsImeCharacter(pcChar));
        }

        /// <summary>
        /// On while the chosen language wants an input method, so that any printable
        /// character past plain ASCII may be typed.
        /// </summary>
        public static bool ImeOn { get; set; }

        /// <summary>
        /// Whether the character is a printable one past plain ASCII - no control character
        /// and no surrogate.
        /// </summary>
        public static bool IsImeCharacter(char pcChar)
        {
            return pcChar > 126 && !char.IsControl(pcChar) && !char.IsSurrogate(pcChar);
        }

        public static string Alphabet { get; private set; } = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public static string AlphabetLower { get; private set; } = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToLowerInvariant();

        /// <summary>
        /// Take the language's alphabet and the letters it types straight, its alphabet's
        /// letters past plain ASCII included; no language falls back to English.
        /// </summary>
        public static void UseLanguage(IUWGrammar pIGrammar)
        {
            if (pIGrammar == null)
            {
                UseEnglish();
                return;
            }
            string sAlphabet = pIGrammar.Alphabet;
            string sLower = pIGrammar.AlphabetLower;
            // Starts from the letters the language names. A null list counts as none.
            var oLetters = new StringBuilder(pIGrammar.TypeableLetters ?? string.Empty);
            string sAll = sAlphabet + sLower;
            for (int i = 0; i < sAll.Length; i++)
            {
                char cLetter = sAll[i];
                // The alphabet's own non-ASCII letters are added once each, so they can be typed
                // even when TypeableLetters leaves them out.
                if (cLetter > 126 && oLetters.ToString().IndexOf(cLetter) < 0)
                    oLetters.Append(cLetter);
            }
            // These are static, so every line is edited by the language chosen last.
            Alphabet = sAlphabet;
            AlphabetLower = sLower;
            LanguageLetters = oLetters.ToString();
            ImeOn = UWLanguageFont.ImeWanted;
        }

        public static void UseEnglish()
        {
            Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            AlphabetLower = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToLowerInvariant();
            LanguageLetters = string.Empty;
            ImeOn = false;
        }

        public static bool IsStorable(char pcChar)
        {
            // Storable means printable ASCII or a Latin-1 letter. A character typed through the
            // input method outside those passes IsTypeableInLanguage but not
            // IsTypeableAndStorable.
            return IsTypeable(pcChar) || UWLevel.IsLatin1Letter(pcChar);
        }

        public static bool IsTypeableAndStorable(char pcChar)
        {
            return IsTypeableInLanguage(pcChar) && IsStorable(pcChar);
        }

        public void Set(string psText, int piMaxLength)
        {
            // A MaxLength of 0 means no limit, and a negative one is treated as 0. A longer text
            // is cut and the caret goes to its end.
            MaxLength = piMaxLength < 0 ? 0 : piMaxLength;
            string sText = psText ?? string.Empty;
            if (MaxLength > 0 && sText.Length > MaxLength)
                sText = sText.Substring(0, MaxLength);
            Text = sText;
            Caret = sText.Length;
        }

        public bool Insert(char pcChar)
        {
            // A full line rejects the character; it never overwrites.
            if (!Takes(pcChar) || (MaxLength > 0 && Text.Length >= MaxLength))
                return false;
            Text = Text.Insert(Caret, pcChar.ToString());
            Caret++;
            return true;
        }

        public bool Backspace()
        {
            if (Caret <= 0)
                return false;
            Text = Text.Remove(Caret - 1, 1);
            Caret--;
            return true;
        }

        public bool Delete()
        {
            // The caret stays where it is, and the next character moves up under it.
            if (Caret >= Text.Length)
                return false;
            Text = Text.Remove(Caret, 1);
            return true;
        }

        public void Left()
        {
            if (Caret > 0) Caret--;
        }

        public void Right()
        {
            if (Caret < Text.Length) Caret++;
        }

        public void Home()
        {
            Caret = 0;
        }

        public void End()
        {
            Caret = Text.Length;
        }

        /// <summary>
        /// An unrestricted line takes any character that is not a control character.
        /// </summary>
        public bool AnyText { get; set; }

        public bool Takes(char pcChar)
        {
            // AnyText skips the language rules but still refuses control characters, line ends
            // included.
            return AnyText ? !char.IsControl(pcChar) : IsTypeableInLanguage(pcChar);
        }

        /// <summary>
        /// Types a text at the caret the same way typing each character does - characters
        /// the line doesn't take, or that don't fit its length, are skipped. Returns how many
        /// went in.
        /// </summary>
        public int InsertText(string psText)
        {
            int iInserted = 0;
            if (psText == null)
                return iInserted;
            foreach (char cChar in psText)
            {
                // Each accepted character moves the caret, so the text goes in in order. A
                // rejected character doesn't stop the rest, but once the line is full every
                // further one fails.
                if (Insert(cChar))
                    iInserted++;
            }
            return iInserted;
        }
    }
}
