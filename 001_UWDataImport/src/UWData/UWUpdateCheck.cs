using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UWDataImport.UWData
{
    /// <summary>
    ///   The daily update check: at most once a day, and never downloading.
    ///
    ///   Every decision that can be made without a network is one static test here: the parse, the
    ///   version ordering, the daily stamp, the state format.  The fetch itself is left to the host.
    /// </summary>
    public static class UWUpdateCheck
    {
        public const string LatestReleaseUrl = "https://api.github.com/repos/IxvaLia/UnderworldRevisited/releases/latest";

        // Where the user is TAKEN, never what is executed - a response that names any other page is not believed.
        public const string ReleasePagePrefix = "https://github.com/IxvaLia/UnderworldRevisited/releases/";

        public const double HoursBetweenChecks = 24.0;
        public const string StateFileName = "update-check.txt";

        /// <summary>
        ///   Reads the two fields this check needs out of the "latest release" response.  A document that is
        ///   not the expected shape is NOT an error - announcing that would be worse than silence - it is
        ///   false, and the caller keeps its cached answer.
        /// </summary>
        public static bool TryParseLatest(string psJson, out string psTag, out string psTitle, out string psUrl)
        {
            // All three outs are set first, so they hold empty strings rather than null on every
            // false return.
            psUrl = psTitle = psTag = string.Empty;
            Dictionary<string, object> oDoc =
                UWJsonReader.TryParseObject(psJson ?? string.Empty, out string _);
            if (oDoc == null)
            {
                return false;
            }

            // A field that is missing or not a string reads as empty. The fields are filled even
            // when the result below is false.
            psTag = oDoc.TryGetValue("tag_name", out object oTag) ? oTag as string ?? string.Empty : string.Empty;
            psTitle = oDoc.TryGetValue("name", out object oName) ? oName as string ?? string.Empty : string.Empty;
            psUrl = oDoc.TryGetValue("html_url", out object oUrl) ? oUrl as string ?? string.Empty : string.Empty;
            // True only when the tag parses as a version and the url lies under ReleasePagePrefix.
            return ParseVersion(psTag) != null && IsReleasePage(psUrl);
        }

        public static bool IsReleasePage(string psUrl)
        {
            // The prefix match is ordinal and case-sensitive. The character test rejects spaces,
            // quotes, angle brackets, backslashes, tabs and line breaks anywhere in the url.
            return !string.IsNullOrEmpty(psUrl)
                && psUrl.StartsWith(ReleasePagePrefix, StringComparison.Ordinal)
                && psUrl.IndexOfAny(new[] { ' ', '"', '\'', '<', '>', '\\', '\n', '\r', '\t' }) < 0;
        }

        /// <summary>
        ///   major.minor[.patch] -> three numbers, null when the text is not one of those; a leading 'v' is
        ///   allowed (the tag spelling the release pages use).
        /// </summary>
        public static int[] ParseVersion(string psVersion)
        {
            if (string.IsNullOrEmpty(psVersion))
            {
                return null;
            }

            string sText = psVersion.Trim();
            if (sText.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                sText = sText.Substring(1);
            }

            // Empty pieces fail to parse, so "1..2" and "1." return null, as does a part beyond
            // int range.
            string[] sParts = sText.Split('.');
            if (sParts.Length < 1 || sParts.Length > 3)
            {
                return null;
            }

            // Missing parts stay 0, so "v1.2" gives 1, 2, 0.
            int[] iaOut = new int[3];
            for (int i = 0; i < sParts.Length; i++)
            {
                // NumberStyles.None admits digits only: no sign, no surrounding spaces and no
                // thousands separators.
                if (!int.TryParse(sParts[i], NumberStyles.None, CultureInfo.InvariantCulture, out iaOut[i]))
                {
                    return null;
                }
            }

            return iaOut;
        }

        public static bool IsNewer(string psCurrent, string psLatest)
        {
            int[] iaCurrent = ParseVersion(psCurrent);
            int[] iaLatest = ParseVersion(psLatest);
            if (iaCurrent == null || iaLatest == null)
            {
                // An unparsable version on either side never reports an update.
                return false;
            }

            // Parts are compared from the major down, so 1.10 is newer than 1.9, and 1.2 equals
            // 1.2.0, which reads as not newer.
            for (int i = 0; i < 3; i++)
            {
                if (iaLatest[i] != iaCurrent[i])
                {
                    return iaLatest[i] > iaCurrent[i];
                }
            }

            return false;
        }

        public static bool IsDue(DateTime pOCheckedUtc, DateTime pONowUtc)
        {
            // The check is due when it was never made, when the stamp lies in the future, or when
            // 24 hours have passed.
            return pOCheckedUtc == DateTime.MinValue || pOCheckedUtc > pONowUtc
                || (pONowUtc - pOCheckedUtc).TotalHours >= HoursBetweenChecks;
        }

        public static string Write(State pOState)
        {
            StringBuilder oOut = new StringBuilder();
            // The stamp is written as it stands, with a literal Z and no conversion, so CheckedUtc
            // must already be UTC. Fractions of a second are dropped.
            oOut.Append("checked=")
                .Append(pOState.CheckedUtc == DateTime.MinValue
                    ? string.Empty
                    : pOState.CheckedUtc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture))
                .Append('\n');
            // fOneLine stops a value holding line breaks from starting a new key=value line.
            oOut.Append("tag=").Append(fOneLine(pOState.Tag)).Append('\n');
            oOut.Append("title=").Append(fOneLine(pOState.Title)).Append('\n');
            oOut.Append("url=").Append(fOneLine(pOState.Url)).Append('\n');
            return oOut.ToString();
        }

        // An unreadable or missing state reads as never checked, so the check is due.
        public static State Read(string psText)
        {
            State oState = new State();
            if (string.IsNullOrEmpty(psText))
            {
                return oState;
            }

            foreach (string sLine in psText.Replace("\r", string.Empty).Split('\n'))
            {
                // The line splits at the first '=', so a value may itself hold '='. Lines without
                // a key are skipped, unknown keys are ignored, and a repeated key keeps its last
                // value.
                int iAt = sLine.IndexOf('=');
                if (iAt <= 0)
                {
                    continue;
                }

                string sKey = sLine.Substring(0, iAt);
                string sValue = sLine.Substring(iAt + 1);
                switch (sKey)
                {
                    case "checked":
                        // An unreadable stamp leaves CheckedUtc at MinValue, so the check is due.
                        if (DateTime.TryParseExact(sValue, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture,
                                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime oStamp))
                        {
                            oState.CheckedUtc = oStamp;
                        }

                        break;
                    case "tag":
                        // Tag and url are checked again on the way in, as in TryParseLatest, and a
                        // value that fails becomes empty.
                        oState.Tag = ParseVersion(sValue) == null ? string.Empty : sValue;
                        break;
                    case "title":
                        oState.Title = sValue;
                        break;
                    case "url":
                        oState.Url = IsReleasePage(sValue) ? sValue : string.Empty;
                        break;
                }
            }

            return oState;
        }

        private static string fOneLine(string psText)
        {
            return (psText ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
        }

        public sealed class State
        {
            public DateTime CheckedUtc = DateTime.MinValue;
            public string Tag = string.Empty;
            public string Title = string.Empty;
            public string Url = string.Empty;
        }
    }
}
