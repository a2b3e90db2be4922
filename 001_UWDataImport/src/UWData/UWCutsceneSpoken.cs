using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The cutscene voice lines whose printed text is not what the voice says.
    /// </summary>
    public static class UWCutsceneSpoken
    {
        /// <summary>An empty first edit, which replaces the whole line.</summary>
        public const string WholeLine = "";

        /// <summary>
        /// One cutscene voice line the printed text misreads. The check is <see cref="Check"/>
        /// of the line as written.
        /// </summary>
        public sealed class Change
        {
            /// <summary>
            /// Defaults to Uw1, which is what fChange relies on.
            /// </summary>
            public UWGame Game = UWGame.Uw1;
            public int Cutscene;
            public int Index;
            /// <summary>
            /// The line is changed only when Check of its text equals this value, so differently
            /// written text stays as it is.
            /// </summary>
            public uint WrittenCheck;

            /// <summary>Pairs of text to find and the text to put in its place. An empty first edit alone replaces the whole line with the second.</summary>
            public string[] Edits;
        }

        /// <summary>The verified changes.</summary>
        private static readonly Change[] msChanges = {
            fChange( 0, 1, 3711447868, "to sleep", "to rest" ),
            fChange( 0, 5, 4068136966, " upon us", "" ),
            fChange( 0, 9, 444496692, "visitor from", "visitor, and from" ),
            fChange( 0, 10, 1506123090, "I'd suspect", "Were he not dead, I'd suspect", ", were he alive", "" ),
            fChange( 0, 11, 1901819095, "Still,", "No matter,", "shalt draw", "shalt serve to draw" ),

            fChange( 0, 25, 4098183496, "piercing blue", "hard gray" ),
            fChange( 0, 33, 1006217392, "the comings of", "the coming of" ),
            fChange( 0, 38, 1782727095, "thy lies", "then thy lies" ),
            fChange( 0, 40, 3475697144, "until Arial's voice do I hear", "till I hear Arial's voice" ),

            fChangeUw2( 24, 1, 2899460469, "friends", "associates" ),
            fChangeUw2( 24, 2, 3159801230, "near Cove", "on Cove" ),
            fChangeUw2( 24, 3, 3634041111, "Wish thou", "As it is said on your world, wish thou" ),

            fChangeUw2( 27, 0, 2423140531, "I shall", "Patience, Avatar, I shall", ", Avatar.", "." ),
            fChangeUw2( 27, 1, 1608797698, "", string.Empty )
        };

        /// <summary>How long a cutscene line is held for its voice.</summary>
        public sealed class Timing
        {
            public UWGame Game;
            public int Cutscene;
            public int Index;
            public float Seconds;
        }

        /// <summary>The lines held longer for the voice.</summary>
        private static readonly Timing[] msTimings = {
            new Timing { Game = UWGame.Uw2, Cutscene = 24, Index = 1, Seconds = 1.70f },

            new Timing { Game = UWGame.Uw2, Cutscene = 24, Index = 2, Seconds = 5.25f },

            new Timing { Game = UWGame.Uw2, Cutscene = 24, Index = 3, Seconds = 8.70f },

            new Timing { Game = UWGame.Uw2, Cutscene = 25, Index = 1, Seconds = 3.60f }
        };

        /// <summary>Every place a cutscene line is held back for the voice.</summary>
        public static IEnumerable<Timing> TimingsOf( UWGame peGame, int piCutscene )
        {
            // Yields the timings of one game and cutscene, in table order.
            foreach (Timing lxTiming in msTimings) {
                if (lxTiming.Game == peGame && lxTiming.Cutscene == piCutscene) {
                    yield return lxTiming;
                }
            }
        }

        /// <summary>The subtitle a game's voice says for a written line.</summary>
        public static string Subtitle( UWGame peGame, int piCutscene, int piIndex, string psText )
        {
            if (string.IsNullOrEmpty( psText )) return psText;

            foreach (Change lxChange in msChanges) {
                if (lxChange.Game != peGame || lxChange.Cutscene != piCutscene || lxChange.Index != piIndex) {
                    continue;
                }
                // The first entry for a game, cutscene and index decides. A check mismatch ends
                // the search with the text untouched.
                if (Check( psText ) != lxChange.WrittenCheck) return psText;

                // Edits work on the trimmed text, but every unchanged return gives the text
                // untrimmed.
                string lsText = psText.Trim();

                // An empty first edit replaces the whole line
                if (lxChange.Edits.Length == 2 && lxChange.Edits[0] == WholeLine) return lxChange.Edits[1];

                // Edits apply in order to the already edited text, each replacing only its first
                // occurrence.
                for (int i = 0; i + 1 < lxChange.Edits.Length; i += 2) {
                    int lnAt = lsText.IndexOf( lxChange.Edits[i], StringComparison.Ordinal );
                    // If any edit's text is missing, the original is returned rather than a partly
                    // edited line.
                    if (lnAt < 0) return psText;
                    lsText = lsText.Substring( 0, lnAt ) + lxChange.Edits[i + 1]
                        + lsText.Substring( lnAt + lxChange.Edits[i].Length );
                }
                return lsText;
            }
            return psText;
        }

        /// <summary>The check a line's written form is taken with, FNV-1a over its characters, quotes skipped and runs of white space joined into one space.</summary>
        public static uint Check( string psText )
        {
            // The 32-bit FNV-1a offset basis. The multiplier below is its prime.
            uint luHash = 2166136261;
            void lMix( int piByte ) {
                luHash ^= (uint)(piByte & 0xFF);
                luHash *= 16777619;
            }
            bool lvSpace = false, lvStarted = false;
            string ls = psText ?? string.Empty;
            for (int i = 0; i < ls.Length; i++) {
                char lc = ls [i];
                // Quote marks are ignored, so lines differing only in them share a check.
                if (lc == '`' || lc == '\'' || lc == '"') continue;
                if (char.IsWhiteSpace( lc )) {
                    // White space before the first character, or after the last, never reaches the
                    // hash. A run between words is mixed once as a space.
                    lvSpace = lvStarted;
                    continue;
                }
                if (lvSpace) {
                    lMix( ' ' );
                    lMix( 0 );
                    lvSpace = false;
                }
                // Each character is mixed as two bytes, low first, the same way the joining space
                // is.
                lMix( lc );
                lMix( lc >> 8 );
                lvStarted = true;
            }
            return luHash;
        }

        /// <summary>The verified changes.</summary>
        public static IEnumerable<Change> Changes
        {
            get { return msChanges; }
        }

        private static Change fChange( int piCutscene, int piIndex, uint puCheck, params string[] psEdits )
        {
            return new Change { Cutscene = piCutscene, Index = piIndex, WrittenCheck = puCheck, Edits = psEdits };
        }

        private static Change fChangeUw2( int piCutscene, int piIndex, uint puCheck, params string[] psEdits )
        {
            return new Change { Game = UWGame.Uw2, Cutscene = piCutscene, Index = piIndex, WrittenCheck = puCheck,
                Edits = psEdits };
        }
    }
}
