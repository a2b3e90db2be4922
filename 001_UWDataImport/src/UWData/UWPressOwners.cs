/*
 * Decides which modal owner gets the pad buttons pressed in a frame, plus whether the pad moves
 * the pointer and which input context it asks for. PadOwner walks the ordered PadRows table and
 * skips rows whose state is not among the active states. The first row that takes one of the
 * presses, or whose back owner the callback accepts, wins; if none does, the pointer owns the
 * presses. Row order therefore sets priority whenever several modal states are active together.
 */
using System;
using System.Text;
namespace UWDataImport.UWData {
    // Pad-button owner table: each row is the owner, the state in which it is active, which
    // presses it takes, and which back owner a B press hands to.
    public sealed class UWPadPressRow {
        public readonly UWPadPressOwner Owner;
        public readonly UWPadPressState State;
        public readonly UWPadPress Takes;
        /// <summary>
        /// When HasBack is false this holds the enum's default value.
        /// </summary>
        public readonly UWBackOwner BackOwner;        // meaningful only when HasBack
        public readonly bool HasBack;
        /// <summary>
        /// Leaves HasBack false, so PadOwner never consults the back callback for this row.
        /// </summary>
        public UWPadPressRow(UWPadPressOwner peOwner, UWPadPressState peState, UWPadPress peTakes) {
            Owner = peOwner; State = peState; Takes = peTakes;
        }

        public UWPadPressRow(UWPadPressOwner peOwner, UWPadPressState peState, UWPadPress peTakes, UWBackOwner peBackOwner)
            : this(peOwner, peState, peTakes) { BackOwner = peBackOwner; HasBack = true; }
    }
    public static class UWPressOwners {
        /// <summary>
        /// Order is priority: the first matching row wins, so YesNo outranks every later row when
        /// its state is active.
        /// </summary>
        public static readonly UWPadPressRow[] PadRows = {
            new UWPadPressRow(UWPadPressOwner.YesNo,          UWPadPressState.YesNo,          UWPadPress.Click, UWBackOwner.YesNo),
            new UWPadPressRow(UWPadPressOwner.Paging,         UWPadPressState.Paging,         UWPadPress.Button),
            new UWPadPressRow(UWPadPressOwner.WindowPicture,  UWPadPressState.WindowPicture,  UWPadPress.Button),
            new UWPadPressRow(UWPadPressOwner.ConversationMore, UWPadPressState.ConversationMore, UWPadPress.Button),
            new UWPadPressRow(UWPadPressOwner.ConversationEnd,  UWPadPressState.ConversationEnd,  UWPadPress.Button),
            new UWPadPressRow(UWPadPressOwner.CountPrompt,    UWPadPressState.CountPrompt,    UWPadPress.Click | UWPadPress.Context | UWPadPress.Triggers, UWBackOwner.CountPrompt),
            new UWPadPressRow(UWPadPressOwner.BagSplit,       UWPadPressState.BagSplit,       UWPadPress.Click, UWBackOwner.BagSplit),
        };

        // Which modal owner, if any, the frame's pressed buttons reach -- the pointer when none do.
        public static UWPadPressOwner PadOwner(UWPadPress pePresses, UWPadPressState peStates,
                Func<UWBackOwner, bool> pOBackTakes) {
            foreach (UWPadPressRow loRow in PadRows) {
                // States are bit flags, so peStates may carry several active states at once.
                if ((peStates & loRow.State) == 0) continue;
                // Takes is a flag set too: CountPrompt claims any of a click, a context press or
                // the triggers.
                if ((pePresses & loRow.Takes) != 0) return loRow.Owner;
                // A null callback means the B press claims no row. The callback runs once per
                // active row with a back owner, in table order, until one accepts.
                if (loRow.HasBack && pOBackTakes != null && pOBackTakes.Invoke(loRow.BackOwner)) return loRow.Owner;
            }
            return UWPadPressOwner.Pointer;
        }

        // Whether the pointer owns them.
        public static bool PointerClicks(UWPadPress pePresses, UWPadPressState peStates,
                Func<UWBackOwner, bool> pOBackTakes) {
            return PadOwner(pePresses, peStates, pOBackTakes) == UWPadPressOwner.Pointer;
        }

        /// <summary>
        /// One line per row, built from the enum values' string forms, with the back owner added
        /// only when the row has one.
        /// </summary>
        public static string DescribePadRows() {
            StringBuilder loOut = new StringBuilder();
            foreach (UWPadPressRow loRow in PadRows) {
                loOut.Append(loRow.Owner).Append(": when ").Append(loRow.State)
                     .Append(", takes ").Append(loRow.Takes);
                if (loRow.HasBack) loOut.Append(" and B for ").Append(loRow.BackOwner);
                loOut.Append('\n');
            }
            return loOut.ToString();
        }

        // Whether the pad drives the pointer; pbFree reports whether no modal state holds it.
        public static bool PadPointerDrives(bool pbLookLocked, bool pbLetterGrid, bool pbAskingCount,
                bool pbYesNoOnPad, bool pbOn, bool pbModernFree, bool pbHeldByWindow,
                out bool pbFree) {
            // pbFree stays false on the early return, so a blocked pad is never reported as free.
            pbFree = false;
            // Any one of these four states stops the pad from driving the pointer.
            if (pbLookLocked || pbLetterGrid || pbAskingCount || pbYesNoOnPad) return false;
            pbFree = true;
            // Once free, any one of the three reasons is enough to drive it.
            return pbOn || pbModernFree || pbHeldByWindow;
        }

        // The input context the pad pointer requests.
        public static UWInputContext PadPointerContext(bool pbDrives,
                bool pbFree, bool pbScheme, bool pbModern) {
            // Asks for PadPointer when the pad drives, or when it is free with the scheme on and
            // not modern; otherwise it asks for None.
            return pbDrives || (pbFree && pbScheme && !pbModern)
                ? UWInputContext.PadPointer : UWInputContext.None;
        }
    }
}
