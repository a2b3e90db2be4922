/*
 * Tracks which debug-report rows changed value so they can be drawn red for a moment. Each `Note`
 * call keys every row by section id and row key. It compares each row with the previous report and
 * records when it last changed. `Strength` then turns that time into a fade from 1 to 0. `Reset`
 * makes the next `Note` a silent baseline again.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData {
    /// <summary>
    /// Value-change flash state for the debug report.  Keys are section/row
    /// ids; the first report after a reset is the baseline and flashes
    /// nothing.
    /// </summary>
    public sealed class UWDebugFlash {
        public const float FadeSeconds = 1.0f;

        /// <summary>
        /// Rows missing from the latest report are dropped, because `Note` swaps in a freshly built
        /// dictionary.
        /// </summary>
        private Dictionary<string, Seen> mOSeen = new Dictionary<string, Seen>(StringComparer.Ordinal);
        private Dictionary<string, Seen> mONext = new Dictionary<string, Seen>(StringComparer.Ordinal);
        private readonly HashSet<string> mOSections = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> mONextSections = new HashSet<string>(StringComparer.Ordinal);
        private bool mbPrimed;

        public void Reset() {
            mOSeen.Clear();
            mOSections.Clear();
            mbPrimed = false;
        }

        private static string fKey(UWDebugSection pOSection, UWDebugRow pORow) {
            return pOSection.Id + "/" + pORow.Key;
        }

        /// <summary>
        /// Before the first `Note` after a reset, `mbPrimed` is false, so every row keeps a change
        /// time of negative infinity and later reads 0 strength.
        /// </summary>
        public void Note(UWDebugReport pOReport, float pfNow) {
            mONext.Clear();
            mONextSections.Clear();
            foreach (UWDebugSection pOSection in pOReport.Sections) {
                bool bSectionKnown = mOSections.Contains(pOSection.Id);
                mONextSections.Add(pOSection.Id);
                foreach (UWDebugRow pORow in pOSection.Rows) {
                    string psKey = fKey(pOSection, pORow);
                    bool bSeen = mOSeen.TryGetValue(psKey, out Seen pOPrior);
                    float fChangedAt = bSeen ? pOPrior.ChangedAt : float.NegativeInfinity;
                    // Live and Sub rows never start a flash, but they still carry over any earlier
                    // change time. Log rows flash only when they are new, not when their value
                    // changes. A row in a section that was absent last time does not flash.
                    if (mbPrimed && !pORow.Is(UWDebugRowFlags.Live) && !pORow.Is(UWDebugRowFlags.Sub)) {
                        // A row new to a known section flashes, as does a
                        // changed value; live rows are exempt.
                        bool bNewSection = !bSeen && bSectionKnown;
                        if (bNewSection ||
                            (bSeen && !pORow.Is(UWDebugRowFlags.Log) && pOPrior.Value != pORow.Value)) {
                            fChangedAt = pfNow;
                        }
                    }
                    mONext[psKey] = new Seen { Value = pORow.Value, ChangedAt = fChangedAt };
                }
            }
            // The old dictionary becomes the scratch map that the next `Note` clears and refills.
            Dictionary<string, Seen> pOSwap = mOSeen;
            mOSeen = mONext;
            mONext = pOSwap;
            mOSections.Clear();
            mOSections.UnionWith(mONextSections);
            mbPrimed = true;
        }

        /// <summary>
        /// 1 when the row should render red, decaying to 0 over FadeSeconds.
        /// </summary>
        public float Strength(UWDebugSection pOSection, UWDebugRow pORow, float pfNow) {
            if (!mOSeen.TryGetValue(fKey(pOSection, pORow), out Seen pOSeen) || float.IsNegativeInfinity(pOSeen.ChangedAt)) {
                return 0f;
            }
            // A change at 2.0 read at 2.25 is 0.25 old, which gives a strength of 1 - 0.25/1.0 =
            // 0.75. A negative age, meaning the clock went backwards, reads as full strength.
            float fAge = pfNow - pOSeen.ChangedAt;
            if (fAge < 0f || fAge >= FadeSeconds) {
                return fAge < 0f ? 1f : 0f;
            }
            return 1f - fAge / FadeSeconds;
        }

        private struct Seen {
            public string Value;
            public float ChangedAt;
        }
    }
}
