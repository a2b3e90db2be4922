using UnityEngine;

namespace UnderworldExporter
{
    /// <summary>
    /// The modern interface's answers to the rest of the game's code.
    /// </summary>
    public sealed class UWModernUiScheme : IUWUiScheme
    {
        /// <summary>
        /// Private so that the single shared Instance is the only one.
        /// </summary>
        private UWModernUiScheme()
        {
        }

        public UWDataImport.UWData.UWUiSchemePolicy Policy
        {
            get { return UWDataImport.UWData.UWUiSchemePolicy.Modern; }
        }

        public int ShownLogLines
        {
            // With the scroll shown, the row count comes from the scroll; otherwise it is the
            // message log's modern count.
            get { return UWModernLayout.IsScrollShown ? UWModernScroll.Rows : UWMessageLog.ModernShownCount; }
        }

        public int ShownLogWidth(int piClassicWidth)
        {
            return UWModernLayout.IsScrollShown ? UWModernScroll.ShownTextWidth : piClassicWidth;
        }

        public System.Collections.Generic.List<string> WrapShownLog(UWDataImport.UWData.UWFont pOFont,
            string psText, int piClassicWidth)
        {
            // Without the scroll, message-box wrapping is tried first. A null result falls back to
            // paging at the classic width.
            if (!UWModernLayout.IsScrollShown)
            {
                System.Collections.Generic.List<string> loBoxLines = UWModernMessageBox.WrapForBox(psText);
                if (loBoxLines != null)
                    return loBoxLines;
            }
            return UWDataImport.UWData.UWMessageLogModel.WrapForPaging(pOFont, psText, ShownLogWidth(piClassicWidth));
        }

        /// <summary>
        /// The pointer the game may use: only while the control scheme has it free.
        /// </summary>
        public bool IsPointerUnlocked
        {
            get { UWControlScheme loScheme = UWScene.ControlScheme; return loScheme != null && loScheme.IsPointerFree; }
        }

        /// <summary>
        /// On the modern interface this is exactly "over any part of it".
        /// </summary>
        public bool IsPointerOverInterface(Vector2 pOAt)
        {
            return UWModernUi.IsOverUi(pOAt);
        }

        /// <summary>
        /// Nothing extends past the game view on the modern interface.
        /// </summary>
        public bool IsPointerOutsideView(Vector2 pOAt)
        {
            // Always false here, whatever the position.
            return false;
        }

        /// <summary>
        /// Where a use press aims: a pad press always aims at the world; a mouse press only
        /// while the mouse is in the world.
        /// </summary>
        public bool PressAimsAtWorld(bool pbFromPad)
        {
            return pbFromPad || (UWModernUi.Session != null && UWModernUi.Session.World.IsMouseInWorld);
        }

        /// <summary>A free mouse pointer makes the mouse the source; otherwise keyboard and pad.</summary>
        public UWDataImport.UWData.UWAttackKindSource AttackKindSource
        {
            get
            {
                // The mouse is the source only when the pointer is free and a mouse exists. A free
                // pointer without a mouse falls to keyboard and pad.
                return UWModernUi.Session != null &&
                       UWModernUi.Session.World.IsPointerFree && UWPointer.HasMouse
                    ? UWDataImport.UWData.UWAttackKindSource.Mouse
                    : UWDataImport.UWData.UWAttackKindSource.KeyboardPack;
            }
        }

        /// <summary>
        /// Modern spell aiming: only a left press names a target (mouse: the pointer, unless it
        /// is over this interface; pad/keyboard: the middle of the view).
        /// </summary>
        public bool TryGetSpellTargetPoint(bool pbRightPressed, bool pbLeftPressed, out Vector2 pOAt)
        {
            pOAt = default(Vector2);
            // A right press never names a target here; only the left press is read.
            if (!pbLeftPressed)
                return false;

            bool lbMouse = UWModernUi.Session != null && UWModernUi.Session.World.IsPointerFree && UWPointer.HasMouse;
            // A pad or keyboard aim uses the view centre, which is never tested against the
            // interface.
            pOAt = lbMouse ? UWPointer.Position : UWModernClassicFrame.ViewCentre;
            // A mouse over the interface returns false, though the out point is still set.
            return !lbMouse || !UWModernUi.IsOverUi(pOAt);
        }

        public IUWConversationChoiceRows ConversationChoiceRows
        {
            get { return UWModernConversation.Instance; }
        }

        /// <summary>The conversation history's screen rect; zero rect without a conversation window.</summary>
        public Rect ConversationHistoryRect
        {
            get { return UWModernConversation.Instance == null
                ? default(Rect)
                : UWModernConversation.Instance.HistoryScreenRect; }
        }

        public bool TryBeginUseFromWorld(UWDataImport.UWData.UWObject pOItem)
        {
            // False only when there are no bags. Otherwise the use always begins and the result is
            // true.
            if (UWModernBags.Instance == null)
                return false;

            UWModernBags.Instance.BeginUse(pOItem, true);
            return true;
        }

        public static readonly UWModernUiScheme Instance = new UWModernUiScheme();
    }
}
