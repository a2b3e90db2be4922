using UWDataImport.UWData;
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Presentation state for one conversation: what has been shown so far, what
    /// is waiting behind a [MORE] or a pause, and what the player is typing. It
    /// holds no widgets and draws nothing.
    ///
    /// While a session is alive it reads the lines from the session - the
    /// session is the store, and the view is another reader of it. Without a
    /// session, Preview() supplies the lines.
    /// </summary>
    public sealed class UWConversationView
    {
        /// <summary>
        /// Null between sessions. While it is set, Lines, Choices, Trade and PartnerName read
        /// through to the session, and the preview fields below are ignored.
        /// </summary>
        private UWConversationSession mOSession;

        public UWConversationSession Session
        {
            get { return mOSession; }
        }

        public IReadOnlyList<UWConversationSession.Line> Lines
        {
            get { return mOSession == null ? mOLines : mOSession.Lines; }
        }

        public IReadOnlyList<string> Choices
        {
            get { return mOSession == null ? mOChoices : mOSession.Choices; }
        }

        public UWConversationTrade Trade
        {
            get { return mOSession == null ? null : mOSession.Trade; }
        }

        public string PartnerName
        {
            get { return mOSession == null ? msPreviewPartnerName : mOSession.PartnerName; }
        }

        /// <summary>
        /// Used only when there is no session. After End() a begun view falls back to these, which
        /// stay empty unless Preview filled them.
        /// </summary>
        private IReadOnlyList<UWConversationSession.Line> mOLines = new UWConversationSession.Line[0];
        private IReadOnlyList<string> mOChoices = new string[0];
        private string msPreviewPartnerName = string.Empty;

        // --- The faces on screen ---------------------------------------------
        //
        // Two portraits, the NPC one and the player one. Kept as a type and an
        // index rather than one UWTexture: the view says which face to show and
        // PortraitTexture asks UWTextures for it.

        /// <summary>
        /// The player's name, or empty when there is none.
        /// </summary>
        public string PlayerName
        {
            get;
            private set;
        } = string.Empty;

        public UWTexture.TextureTypes PartnerPortraitType { get; private set; } = UWTexture.TextureTypes.GENHEAD;

        public int PartnerPortraitIndex
        {
            get;
            private set;
        }

        public int PlayerPortraitIndex
        {
            get;
            private set;
        }

        // --- Ending one conversation and starting the next -------------------

        /// <summary>
        /// One conversation begins: the session, the player's name, both faces,
        /// and the history wiped.
        /// </summary>
        public void Begin(UWConversationSession pOSession, UWNpc pONpc, int piSlot, UWPlayerData pOPlayer)
        {
            mOSession = pOSession;
            // Empty both when there is no player and when the player has no name.
            PlayerName = pOPlayer != null && !string.IsNullOrEmpty(pOPlayer.Name)
                ? pOPlayer.Name
                : string.Empty;

            UWConversationLayout.PartnerPortrait(piSlot, pONpc, out UWTexture.TextureTypes lePortraitType, out int liPortraitIndex);
            this.PartnerPortraitType = lePortraitType;
            this.PartnerPortraitIndex = liPortraitIndex;
            this.PlayerPortraitIndex = UWConversationLayout.PlayerPortrait(pOPlayer);

            // Runs last, so the new session's lines are consumed from index 0 and nothing from the
            // previous conversation stays shown or queued.
            ResetHistory();
        }

        /// <summary>
        /// The session is over and nothing is reading the store any more. Drop
        /// the reference so there is exactly one place that owns the dialogue.
        /// </summary>
        public void End()
        {
            mOSession = null;
        }

        /// <summary>
        /// A view of a conversation that is not running: the same surface,
        /// filled from the given lines and choices, standing in for a session.
        /// All given lines count as revealed.
        /// </summary>
        public static UWConversationView Preview(
            IReadOnlyList<UWConversationSession.Line> pOLines,
            IReadOnlyList<string> pOChoices,
            string psPartnerName,
            string psPlayerName,
            UWTexture.TextureTypes pePartnerType,
            int piPartnerIndex,
            int piPlayerIndex)
        {
            UWConversationView loView = new UWConversationView();
            // A null list reads as empty and leaves LinesRevealed at 0.
            loView.mOLines = pOLines ?? new UWConversationSession.Line[0];
            loView.LinesRevealed = pOLines == null ? 0 : pOLines.Count;
            loView.mOChoices = pOChoices ?? new string[0];
            loView.msPreviewPartnerName = psPartnerName ?? string.Empty;
            loView.PlayerName = psPlayerName ?? string.Empty;
            loView.PartnerPortraitType = pePartnerType;
            loView.PartnerPortraitIndex = piPartnerIndex;
            loView.PlayerPortraitIndex = piPlayerIndex;
            return loView;
        }

        /// <summary>
        /// The face on screen, asked fresh every time. A view never holds a texture:
        /// UWTextures caches, and cloning on demand would mean owning copies to
        /// dispose that the cache did not make.
        ///
        /// Null when the texture cannot be read.
        /// </summary>
        public UWTexture PortraitTexture(UWTextures pOTextures, bool pbPlayer)
        {
            // With no texture source the caller gets null, the same as for an unreadable texture.
            if (pOTextures == null)
            {
                return null;
            }

            try
            {
                // The player's face always comes from HEADS. Only the partner's type varies.
                return pbPlayer
                    ? pOTextures.GetTextureByType(UWTexture.TextureTypes.HEADS, PlayerPortraitIndex)
                    : pOTextures.GetTextureByType(PartnerPortraitType, PartnerPortraitIndex);
            }
            catch
            {
                // Any failure to read the texture is reported as null, not thrown.
                return null;
            }
        }

        // --- What waits between screens --------------------------------------

        /// <summary>
        /// True while another screen is waiting: the prompt has been shown and the
        /// next line is queued behind it.
        /// </summary>
        public bool MorePending
        {
            get;
            private set;
        }

        /// <summary>
        /// A picture that has arrived and is waiting to be shown.
        /// </summary>
        public int PendingPicture
        {
            get;
            private set;
        }

        /// <summary>
        /// A pause is on screen. The host waits HoldSeconds and then calls HoldOver.
        /// </summary>
        public bool HoldPending
        {
            get;
            private set;
        }

        /// <summary>
        /// How long the current pause lasts, in seconds.
        /// </summary>
        public float HoldSeconds
        {
            // Starts at 200 ticks of 1/256 s, about 0.78 s. This is the same fallback fRevealLines
            // uses when a hold gives no length.
            get;
            private set;
        } = 200 / 256f;

        /// <summary>
        /// The pause is over.
        /// </summary>
        public void HoldOver()
        {
            HoldPending = false;
        }

        /// <summary>
        /// The window has shown the pending picture.
        /// </summary>
        public void PictureShown()
        {
            PendingPicture = 0;
        }

        /// <summary>
        /// How many script lines have been revealed so far.
        /// </summary>
        public int LinesRevealed
        {
            get;
            private set;
        }

        /// <summary>
        /// Queue the script lines that arrived since the last call and reveal as
        /// many as the policy allows.
        /// </summary>
        public void Refresh(UWFont pOFont, Policy pyPolicy)
        {
            // Queue first, then reveal. Lines that arrived in this call can be shown in the same
            // call, up to the next [MORE], pause or picture.
            fQueueNewLines(pOFont, pyPolicy.WrapWidth, pyPolicy.HoldBeforePartner);
            fRevealLines(pyPolicy);
        }

        public bool IsTextWaiting
        {
            // The queue counts too, so lines queued but not yet revealed keep this true.
            get { return MorePending || HoldPending || PendingPicture != 0 || mOPendingLines.Count > 0; }
        }

        /// <summary>
        /// Expand the script strings into physical lines and tag the speaker on
        /// each, the way each one will be drawn. Nothing is revealed here.
        /// </summary>
        private void fQueueNewLines(UWFont pOFont, int piWidth, bool pbHold)
        {
            // miLinesConsumed only moves forward until ResetHistory, so each script line is queued
            // exactly once.
            while (miLinesConsumed < Lines.Count)
            {
                UWConversationSession.Line loLine = Lines[miLinesConsumed];
                // A count starting at 1, so showing any entry of this line raises LinesRevealed to
                // include it.
                int liSeen = miLinesConsumed + 1;

                // A picture line carries no text, and its Text is not read.
                if (loLine.Picture != 0)
                {
                    // Not text, and no speaker: it is shown when its turn comes.
                    mOPendingLines.Enqueue(new PendingLine { Picture = loLine.Picture, LinesUpTo = liSeen });
                    miLinesConsumed = miLinesConsumed + 1;
                    continue;
                }

                UWConversationLayout.RoleEnum leRole = UWConversationLayout.RoleOf(loLine);

                // This hold has no LinesUpTo, so it leaves LinesRevealed as it is. It lasts 200
                // ticks, about 0.78 s.
                if (pbHold)
                {
                    if (leRole == UWConversationLayout.RoleEnum.Npc || loLine.IsReprint)
                    {
                        mOPendingLines.Enqueue(new PendingLine { Hold = true, HoldTicks = 200 });
                    }
                }

                // Each page mark starts a segment. No segment is dropped, so lbTimed[i] stays
                // lined up with the break after segment i.
                string[] laSegments = (loLine.Text ?? string.Empty).Split(UWConversationLayout.PageBreaks, StringSplitOptions.None);
                List<bool> lbTimed = UWConversationLayout.TimedBreaks(loLine.Text ?? string.Empty);

                for (int liIndex = 0; liIndex < laSegments.Length; liIndex++)
                {
                    List<string> laWrapped = UWConversationLayout.WrapWithBreaks(pOFont, laSegments[liIndex].Trim(new char[] { ' ', '\t', '\r' }), piWidth);

                    bool lbLast = liIndex == laSegments.Length - 1;
                    // The last segment has no break after it. A timing list shorter than the
                    // segments counts as untimed.
                    bool lbTimedBreak = !lbLast && liIndex < lbTimed.Count && lbTimed[liIndex];

                    for (int lineIndex = 0; lineIndex < laWrapped.Count; lineIndex++)
                    {
                        mOPendingLines.Enqueue(new PendingLine
                        {
                            Text = laWrapped[lineIndex],
                            Role = leRole,
                            // Only the wrap that ends the segment ends the page.
                            BreakAfter = lineIndex == laWrapped.Count - 1 && !lbLast && !lbTimedBreak,
                            LinesUpTo = liSeen,
                        });
                    }

                    // 600 ticks of 1/256 s is about 2.34 s.
                    if (lbTimedBreak)
                    {
                        // A timed break pauses instead of asking for [MORE].
                        mOPendingLines.Enqueue(new PendingLine
                        {
                            Hold = true,
                            HoldTicks = 600,
                            LinesUpTo = liSeen,
                        });
                    }
                }

                // A reprint with no text still takes an empty row, so it stays visible as a line.
                if (loLine.IsReprint && string.IsNullOrEmpty(loLine.Text))
                {
                    mOPendingLines.Enqueue(new PendingLine { Text = string.Empty, Role = leRole });
                }

                // Only the first page mark is tested, after trailing whitespace is trimmed.
                if ((loLine.Text ?? string.Empty).TrimEnd().EndsWith(UWConversationLayout.PageBreaks[0]))
                {
                    // A page of its own, even when nothing follows on this line.
                    mOPendingLines.Enqueue(new PendingLine { Text = string.Empty, Role = leRole });
                }

                // This entry marks the end of a script line. Its null Text is never drawn;
                // revealing it resets the count of lines since the last pause and raises
                // LinesRevealed.
                mOPendingLines.Enqueue(new PendingLine { Text = null, LinesUpTo = liSeen });

                miLinesConsumed = miLinesConsumed + 1;
            }
        }

        private void fRevealLines(Policy pyPolicy)
        {
            // Stops at the first [MORE], picture or pause. These are cleared from outside by
            // ContinueAfterMore, PictureShown and HoldOver, and the next Refresh carries on.
            while (!MorePending && PendingPicture == 0 && !HoldPending && mOPendingLines.Count > 0)
            {
                PendingLine loLine = mOPendingLines.Dequeue();
                // Uses Max, so entries without LinesUpTo (0), such as the hold before an NPC line,
                // never lower it.
                LinesRevealed = Math.Max(LinesRevealed, loLine.LinesUpTo);

                if (loLine.Hold)
                {
                    HoldPending = true;
                    // A hold with no ticks falls back to 200, about 0.78 s.
                    HoldSeconds = (loLine.HoldTicks > 0 ? loLine.HoldTicks : 200) / 256f;
                    break;
                }

                if (loLine.Picture != 0)
                {
                    PendingPicture = loLine.Picture;
                    break;
                }

                if (loLine.Text == null)
                {
                    miLinesSincePause = 0;
                    continue;
                }

                // The window ends here and the line does not fit: show the
                // prompt and wait for the player.
                if (miLinesSincePause >= pyPolicy.LinesCapacity - 1 && pyPolicy.PauseForMore)
                {
                    // LinesCapacity - 1 leaves the last row for the prompt. With a capacity of 5,
                    // four lines show and the fifth goes back to the head of the queue.
                    fRequeueFront(loLine);
                    MorePending = true;
                    break;
                }

                mOShownLines.Add(loLine.Text);
                mOShownRoles.Add(loLine.Role);
                miLinesSincePause = miLinesSincePause + 1;

                // Only the last wrapped row of a segment before an untimed page mark has
                // BreakAfter, so the prompt follows the whole segment.
                if (loLine.BreakAfter && (pyPolicy.PauseForMore || pyPolicy.PauseAtPageMarks))
                {
                    MorePending = true;
                    break;
                }
            }

            // A prompt with nothing queued behind it is dropped.
            if (MorePending && mOPendingLines.Count == 0)
            {
                MorePending = false;
            }
        }

        private void fRequeueFront(PendingLine pOLine)
        {
            // Queue<T> cannot put an item at the front, so the queue is rebuilt with this line
            // first and the rest in their old order.
            List<PendingLine> loHead = new List<PendingLine>(mOPendingLines);
            mOPendingLines.Clear();
            mOPendingLines.Enqueue(pOLine);
            foreach (PendingLine loItem in loHead)
            {
                mOPendingLines.Enqueue(loItem);
            }
        }

        /// <summary>
        /// The lines that fit the window - the most recent ones, oldest dropped
        /// when more arrive, with the [MORE] prompt appended while more text
        /// waits. pOLines and pORoles are filled to match, one entry per line.
        /// </summary>
        public void VisibleHistory(Policy pyPolicy, List<string> pOLines, List<UWConversationLayout.RoleEnum> pORoles)
        {
            // Both lists are rebuilt to the same length, so index i in one matches index i in the
            // other.
            pOLines.Clear();
            pORoles.Clear();

            pOLines.AddRange(mOShownLines);
            pORoles.AddRange(mOShownRoles);

            if (MorePending)
            {
                pOLines.Add(MoreMarker);
                pORoles.Add(UWConversationLayout.RoleEnum.Ui);
            }

            // The prompt row counts against capacity. Seven shown lines plus [MORE] with a
            // capacity of 5 drops the 3 oldest, leaving 4 lines and the prompt.
            int liOverflow = pOLines.Count - pyPolicy.LinesCapacity;
            if (liOverflow > 0)
            {
                pOLines.RemoveRange(0, liOverflow);
                pORoles.RemoveRange(0, liOverflow);
            }
        }

        /// <summary>
        /// Keep going after a [MORE].
        /// </summary>
        public void ContinueAfterMore()
        {
            MorePending = false;
            // The new window counts from zero, so a full window of lines can follow.
            miLinesSincePause = 0;
        }

        public void ResetHistory()
        {
            mOShownLines.Clear();
            mOShownRoles.Clear();
            mOPendingLines.Clear();
            miLinesConsumed = 0;
            LinesRevealed = 0;
            miLinesSincePause = 0;
            MorePending = false;
            PendingPicture = 0;
            HoldPending = false;

            // Cleared so the next RollEdges measures its scroll against an empty screen.
            mOLastShownLines.Clear();
            EdgeFrame = UWScrollEdgeRules.Advance(EdgeFrame, 6);
        }

        /// <summary>
        /// The frame the scroll edges show.
        /// </summary>
        public int EdgeFrame
        {
            get;
            private set;
        }

        /// <summary>
        /// Advance the edge frame by the number of rows the shown lines scrolled.
        /// Returns whether they scrolled.
        /// </summary>
        public bool RollEdges(IList<string> pOShownLines)
        {
            int liScrolled = UWScrollEdgeRules.GetScrollAmount(mOLastShownLines, pOShownLines);
            // Kept as a copy, so later changes to the caller's list do not alter the next
            // comparison.
            mOLastShownLines = new List<string>(pOShownLines);

            if (liScrolled <= 0)
            {
                return false;
            }

            EdgeFrame = UWScrollEdgeRules.Advance(EdgeFrame, 6, liScrolled);
            return true;
        }

        // --- Choices ---------------------------------------------------------

        public const int ClassicChoiceKeys = 4;
        public const int ModernChoiceKeys = 9;

        /// <summary>How many choices can be picked by key in each shape.</summary>
        public static int ChoiceKeys(bool pbModern)
        {
            return pbModern ? ModernChoiceKeys : ClassicChoiceKeys;
        }

        /// <summary>The choices wrapped to lines, with the first line of each choice.</summary>
        public void ChoiceLines(UWFont pOFont, List<string> pOLines, List<int> pOFirstLines)
        {
            UWConversationLayout.WrapChoices(pOFont, Choices, pOLines, pOFirstLines);
        }

        /// <summary>
        /// The typed-answer panel is open.
        /// </summary>
        public bool IsTyping
        {
            get;
            private set;
        }

        /// <summary>What has been typed so far.</summary>
        public string TypedAnswer
        {
            get;
            private set;
        } = string.Empty;

        public void BeginTyping()
        {
            IsTyping = true;
            TypedAnswer = string.Empty;
        }

        public void EndTyping()
        {
            IsTyping = false;
        }

        /// <summary>
        /// A character typed. Returns whether the answer had room for it.
        /// </summary>
        public bool TryType(char pcChar, UWFont pOFont)
        {
            // Room is checked on the answer as it stands, before the new character is added.
            if (!UWConversationLayout.CanTypeMore(pOFont, TypedAnswer))
            {
                return false;
            }

            TypedAnswer = TypedAnswer + pcChar.ToString();
            return true;
        }

        /// <summary>Backspace. Returns whether anything was removed.</summary>
        public bool Backspace()
        {
            if (TypedAnswer.Length == 0)
            {
                return false;
            }

            TypedAnswer = TypedAnswer.Substring(0, TypedAnswer.Length - 1);
            return true;
        }

        /// <summary>The panel's line showing the typed answer.</summary>
        public string TypedAnswerLine
        {
            get { return UWConversationLayout.TypedAnswerLine(TypedAnswer); }
        }

        /// <summary>
        /// LOOK's text. Shown as its own window for a fixed time, not joined into
        /// the conversation history.
        /// </summary>
        public bool IsLookTextShown
        {
            // Stays true after the time is up until EndLookText is called. IsLookTextOver only
            // reports the timeout and does not end it.
            get { return mfLookTextUntil >= 0f; }
        }

        /// <summary>How long the look's text stays, in seconds: 500 ticks of 1/256 s.</summary>
        public const float LookTextSeconds = 500f / 256f;

        private string msLookText;
        /// <summary>
        /// A negative time means no look text is shown.
        /// </summary>
        private float mfLookTextUntil = -1f;

        /// <summary>
        /// True once the look's text has been shown for its fixed time.
        /// </summary>
        public bool IsLookTextOver(float pfNow)
        {
            return mfLookTextUntil >= 0f && pfNow >= mfLookTextUntil;
        }

        public void ShowLookText(string psText, float pfNow)
        {
            msLookText = psText;
            mfLookTextUntil = pfNow + LookTextSeconds;
        }

        public void EndLookText()
        {
            mfLookTextUntil = -1f;
        }

        public string LookText
        {
            // Null whenever no look text is shown, even while an old string is still held.
            get { return mfLookTextUntil >= 0f ? msLookText : null; }
        }

        /// <summary>The lines the look's text wraps to, fitting the look window.</summary>
        public static List<string> LookLines(UWFont pOFont, string psText)
        {
            // A fixed width of 291 for the look window, independent of Policy.WrapWidth.
            return UWTextLayout.WrapText(pOFont, psText, 291);
        }

        // --- Trade -----------------------------------------------------------

        /// <summary>The trade's version, or -1 when there is no trade.</summary>
        public int TradeVersion
        {
            // -1 keeps "no trade" apart from any version a trade reports.
            get { return Trade == null ? -1 : Trade.Version; }
        }

        /// <summary>One slot of the trade, on the NPC's side or the player's.</summary>
        public TradeSlot TradeSlotOf(bool pbNpc, int piSlot)
        {
            UWConversationTrade loTrade = Trade;
            if (loTrade == null)
            {
                // With no trade the slot is empty: no item, count 0, not marked.
                return default(TradeSlot);
            }

            UWObject loItem = pbNpc ? loTrade.NpcItems[piSlot] : loTrade.PlayerItems[piSlot];
            return new TradeSlot
            {
                Item = loItem,
                Count = loItem != null ? UWStackRules.Count(loItem) : 0,
                Marked = pbNpc ? loTrade.NpcSelected[piSlot] : loTrade.PlayerSelected[piSlot],
            };
        }

        /// <summary>The prompt shown while more text waits.</summary>
        public const string MoreMarker = "[MORE]";

        private int miLinesConsumed;
        private int miLinesSincePause;

        private readonly List<string> mOShownLines = new List<string>();
        private readonly List<UWConversationLayout.RoleEnum> mOShownRoles = new List<UWConversationLayout.RoleEnum>();
        private readonly Queue<PendingLine> mOPendingLines = new Queue<PendingLine>();
        private List<string> mOLastShownLines = new List<string>();

        /// <summary>
        /// Exactly one kind per entry, tested in this order: a hold when Hold is set, a picture
        /// when Picture is nonzero, the end of a script line when Text is null, otherwise a text
        /// row.
        /// </summary>
        private struct PendingLine
        {
            public string Text;
            public UWConversationLayout.RoleEnum Role;
            public bool BreakAfter; // this physical line ends a script page
            public int Picture;
            public bool Hold;
            public int HoldTicks;
            public int LinesUpTo;   // what LinesRevealed becomes once it is shown
        }

        public struct TradeSlot
        {
            public UWObject Item;
            public int Count;
            public bool Marked;
        }

        // --- One sitting's shape ---------------------------------------------

        /// <summary>
        /// The differences between the two conversation shapes, passed in rather
        /// than branched on a flag inside the class.
        /// </summary>
        public struct Policy
        {
            /// <summary>
            /// Stop revealing text at the end of the window and show [MORE] until
            /// the player continues.
            /// </summary>
            public bool PauseForMore;

            /// <summary>
            /// Show [MORE] at a page break too.
            /// </summary>
            public bool PauseAtPageMarks;

            /// <summary>The width a script line wraps to.</summary>
            public int WrapWidth;

            /// <summary>
            /// Lines the window holds.
            /// </summary>
            public int LinesCapacity;

            /// <summary>
            /// Pause before each NPC line and each reprinted line.
            /// </summary>
            public bool HoldBeforePartner;

            /// <summary>
            /// PauseAtPageMarks stays false, so page marks stop with [MORE] only when PauseForMore
            /// is set, in the classic shape.
            /// </summary>
            public static Policy For(UWFont pOFont, bool pbModern)
            {
                return new Policy
                {
                    PauseForMore = !pbModern,
                    WrapWidth = 159,
                    LinesCapacity = UWConversationLayout.HistoryCapacity(pOFont),
                    HoldBeforePartner = true,
                };
            }

            public static Policy For(UWFont pOFont, UWUiSchemePolicy pOScheme)
            {
                // The flag is inverted twice: a scheme that pauses for more gives pbModern false,
                // and so PauseForMore true.
                return For(pOFont, !pOScheme.ConversationPausesForMore);
            }
        }
    }
}
