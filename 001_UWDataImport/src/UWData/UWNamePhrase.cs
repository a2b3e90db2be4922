using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The words a generated name line is drawn from.
    /// </summary>
    /// <remarks>
    /// Gender, case, count and tags are optional. A phrase without a gender yields no selection keys.
    /// </remarks>
    public sealed class UWNamePhrase
    {

        #region Constructors

        /// <summary>
        /// Creates a phrase with its inflection and animacy tags.
        /// </summary>
        /// <param name="psText">The words. <see langword="null"/> is taken as empty.</param>
        /// <param name="psGender">Grammatical gender. <see langword="null"/> or empty leaves it unset.</param>
        /// <param name="psCase">Grammatical case. <see langword="null"/> or empty leaves it unset.</param>
        /// <param name="piCount">Grammatical number. <c>1</c> is singular and <c>2</c> is plural.</param>
        /// <param name="psTags">
        /// The phrase's animacy tags. The vocabulary is developer-defined; what matters is only that phrase and fragment agree.
        /// </param>
        public UWNamePhrase(
            string psText,
            string psGender,
            string psCase = null,
            int piCount = 1,
            string[] psTags = null)
        {
            Text = psText ?? string.Empty;
            // Empty becomes null, so SelectKeys needs to test only for null.
            Gender = string.IsNullOrEmpty(psGender) ? null : psGender;
            Case = string.IsNullOrEmpty(psCase) ? null : psCase;
            Count = piCount;
            // A null tag list becomes empty, which skips both tag loops.
            Tags = psTags ?? new string[0];
        }

        #endregion

        #region Public Properties

        public readonly string Text;
        public readonly string Gender;
        public readonly string Case;
        public readonly int Count;
        public readonly string[] Tags;

        #endregion

        #region Public Methods

        /// <summary>
        /// Every key this phrase qualifies for, from most demanding to universal.
        /// </summary>
        /// <remarks>
        /// Keys combine gender, tag and case, then tag and case, then gender and case, and finally gender alone. Evaluated lazily, so a caller can stop at its
        /// first hit rather than materialising every key.
        /// </remarks>
        public IEnumerable<string> SelectKeys()
        {
            // Without a gender no key is produced, not even the tag-only ones.
            if (Gender == null) yield break;

            // Gender "f", tags {"a"} and case "acc" give "f.a.acc", "f.a", "a.acc", "a", "f.acc",
            // "f"; without a case, "f.a", "a", "f".
            foreach (string lsTag in Tags)
            {
                if (Case != null) yield return Gender + "." + lsTag + "." + Case;
                yield return Gender + "." + lsTag;
            }

            // Tag keys without gender come before gender-and-case keys, so a tag match wins over a
            // case match.
            foreach (string lsTag in Tags)
            {
                if (Case != null) yield return lsTag + "." + Case;
                yield return lsTag;
            }

            if (Case != null) yield return Gender + "." + Case;
            yield return Gender;
        }

        public override string ToString()
        {
            return Text;
        }

        #endregion

    }
}
