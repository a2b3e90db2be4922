using System;
using UnityEngine;
using UnderworldExporter;

namespace UnderworldExporter
{
    /// <summary>
    /// Services the modern interface reaches for: one session point, one pixel scale.
    /// </summary>
    public static class UWModernUi
    {
        /// <summary>
        /// What lets this layer reach the world; see <see cref="IUWModernSession"/>.
        /// </summary>
        private static IUWModernSession msSession;

        public static IUWModernSession Session
        {
            get { return msSession; }
            set
            {
                msSession = value;
                // A new non-null session, set while a game session exists, switches the layout
                // settings to that game's. Setting null leaves them as they are.
                if (value != null && UWDataImport.UWData.UWGameSession.Current != null)
                    UWUserSettings.UseLayoutOf(UWDataImport.UWData.UWGameSession.Current.Game.Game);
            }
        }

        /// <summary>Null outside a running game.</summary>
        public static UWDataImport.UWData.UWInventoryModel Inventory
        {
            get { return Session == null || Session.Inventory == null ? null : Session.Inventory.Model; }
        }
        public static UWDataImport.DataImport Data { get { return Session == null ? null : Session.Data; } }
        public static FilterMode Filter { get { return Session == null ? FilterMode.Point : Session.Filter; } }
        public static UWGameUI TextUi { get { return Session == null ? null : Session.TextUi; } }
        public static bool Has(UWModernPartEnum pePart) { return Session != null && Session.Has(pePart); }

        /// <summary>
        /// All three are false while there is no session.
        /// </summary>
        public static bool IsMapOpen { get { return Session != null && Session.World.IsMapOpen; } }
        public static bool IsConversationOpen { get { return Session != null && Session.World.IsConversationOpen; } }
        public static bool IsSpellWaiting { get { return Session != null && Session.World.IsSpellAiming; } }

        /// <summary>
        /// The size the interface fits the screen at by itself: the smaller of the height fit
        /// and the bottom-row width fit, never below 1.
        /// </summary>
        public static float AutoPixelScale
        {
            // Example: at 1920x1080 the height fit is 4 and the width fit is about 4.52, giving 4.
            // At 800x600 the fits are 2.22 and 1.88, giving 1.88. Under 425 wide the result is 1.
            get { return Mathf.Max(1.0f, Mathf.Min(Screen.height / PixelScaleRows, Screen.width / BottomRowWidth)); }
        }

        /// <summary>
        /// The auto scale times the user's interface percentage.
        /// </summary>
        public static float PixelScale
        {
            // This can be fractional: 150% on an auto scale of 4 gives 6.
            get { return AutoPixelScale * (UiPercent / 100.0f); }
        }

        /// <summary>The user's interface percentage, 100 when unset.</summary>
        public static int UiPercent
        {
            get
            {
                int liPercent = UWUserSettings.ModernUiPercent;
                // A saved value outside 50..200 is clamped on read. Zero or less counts as unset.
                return liPercent > 0 ? Mathf.Clamp(liPercent, MinUiPercent, MaxUiPercent) : 100;
            }
        }

        public const int MinUiPercent = 50;
        public const int MaxUiPercent = 200;
        public const int UiPercentStep = 10;

        /// <summary>
        /// The height in original pixels the interface needs, and the width of the bottom row.
        /// </summary>
        private const float PixelScaleRows = 270.0f;
        private const float BottomRowWidth = 425.0f;

        public static void SetUiPercent(int piPercent)
        {
            // The value is clamped before saving, so the stored percentage is always in range.
            UWUserSettings.ModernUiPercent = Mathf.Clamp(piPercent, MinUiPercent, MaxUiPercent);
            UWUserSettings.Save();
        }

        public static int FontSize
        {
            // Five per unit of pixel scale, never below 10. Scale 4 gives 20; scale 1 would give 5
            // and is raised to 10.
            get { return Mathf.Max(UiPercentStep, Mathf.RoundToInt(5.0f * PixelScale)); }
        }

        public static bool IsActive { get { return UWControlScheme.IsModern; } }

        public static bool IsShowing { get { return UWModernHud.Instance != null && UWModernHud.Instance.IsShowing; } }
        public static bool IsTalking { get { return UWModernHud.Instance != null && UWModernHud.Instance.IsTalking; } }
        public static bool IsShowingOrTalking
        {
            get { return UWModernHud.Instance != null
                         && (UWModernHud.Instance.IsShowing || UWModernHud.Instance.IsTalking); }
        }

        /// <summary>The system menu, while it is open.</summary>
        public static bool IsMenuOpen { get { return UWModernHud.Instance != null && UWModernHud.Instance.IsOpen; } }

        /// <summary>Null when the interface is not up.</summary>
        public static UWModernGameMenu Menu
        {
            get { return UWModernHud.Instance == null ? null : UWModernHud.Instance.Menu; }
        }

        /// <summary>
        /// The interface takes input while it is showing, the menu is shut and no text is being typed.
        /// </summary>
        public static bool HudTakesInput { get { return IsShowing && !IsMenuOpen && !UWControls.IsTextEntryActive; } }

        /// <summary>
        /// Whether the showing interface may take the free mouse pointer; gives the pointer
        /// position and the controls when it may.
        /// </summary>
        public static bool HudTakesPointer(UWModernHud pOHud, out Vector2 pOPointer,
            out UWControls pOControls)
        {
            // The outputs are cleared first, so every false return leaves a zero pointer and null
            // controls.
            pOPointer = Vector2.zero;
            pOControls = null;

            UWModernHud loHud = pOHud;
            // Open help under the pointer refuses the pointer just as an open menu or active text
            // entry does.
            if (loHud == null || !loHud.IsShowing || loHud.IsOpen || UWControls.IsTextEntryActive ||
                !UWModernPointer.IsFree || !UWPointer.HasMouse ||
                loHud.Scheme == null || loHud.Scheme.Controls == null ||
                IsHelpUnderPointer)
                return false;

            pOPointer = UWPointer.Position;
            pOControls = loHud.Scheme.Controls;
            return true;
        }

        /// <summary>
        /// A window may take the pointer while there is a mouse and the look does not hold it.
        /// </summary>
        public static bool WindowTakesPointer(out Vector2 pOPointer)
        {
            pOPointer = Vector2.zero;
            if (!UWPointer.HasMouse || UWPointer.IsLookLocked)
                return false;

            pOPointer = UWPointer.Position;
            return true;
        }

        /// <summary>Help blocks the buttons, or the open help sits in the panel under the pointer.</summary>
        public static bool IsHelpUnderPointer
        {
            get
            {
                return UWMouseButtons.IsBlockedByHelp ||
                       (UWHelpLayout.IsOpen && UWModernPanel.HoldsHelp && UWPointer.HasMouse &&
                        UWModernPanel.Instance.Contains(UWPointer.Position));
            }
        }

        /// <summary>
        /// Whether the pointer is over any part of the modern interface: the bags, the panels,
        /// the question, the interface parts, the minimap, the action bar or the frame.
        /// </summary>
        public static bool IsOverUi(Vector2 pOPointer)
        {
            // One hit is enough. Each window is tested only when its instance exists; the frame is
            // tested last.
            if (UWMouseButtons.IsBlockedByHelp ||
                (UWModernBags.Instance != null && UWModernBags.Instance.IsOverWindow(pOPointer)) ||
                (UWModernPanel.Instance != null && UWModernPanel.Instance.Contains(pOPointer)) ||
                (UWModernRunePanel.Instance != null && UWModernRunePanel.Instance.Contains(pOPointer)) ||
                (UWModernQuestion.Instance != null && UWModernQuestion.Instance.Contains(pOPointer)) ||
                (UWModernHud.Instance != null && UWModernHud.Instance.IsOverParts(pOPointer)) ||
                (UWModernMinimap.Instance != null && UWModernMinimap.Instance.Contains(pOPointer)) ||
                (UWModernActionBar.Instance != null && UWModernActionBar.Instance.ScreenRect.Contains(pOPointer)))
                return true;

            var loFrame = UWModernClassicFrame.Instance;
            return loFrame != null && loFrame.IsOverFrame(pOPointer);
        }

        /// <summary>Null when the entry is a destroyed Unity object.</summary>
        private static IUWModernClosable fLink(Func<IUWModernClosable> pOEntry)
        {
            IUWModernClosable loLink = pOEntry();
            UnityEngine.Object loObject = loLink as UnityEngine.Object;
            // Unity's == reports a destroyed object as null while the C# reference is still set.
            // The object cast tests the real reference, so only destroyed Unity objects are
            // dropped. Plain C# links pass through.
            if ((object)loObject != null && loObject == null)
                return null;
            return loLink;
        }
        public static bool HasClosable
        {
            get
            {
                // This walks the same list in the same order as CloseNext. When this is true,
                // CloseNext will close something.
                foreach (Func<IUWModernClosable> loEntry in msClosables)
                {
                    IUWModernClosable loLink = fLink(loEntry);
                    if (loLink != null && loLink.IsClosable) return true;
                }
                return false;
            }
        }

        /// <summary>Close one front-most target; false when there is nothing to close.</summary>
        public static bool CloseNext()
        {
            // Only the first closable target is closed per call, so repeated calls peel one layer
            // at a time, front-most first.
            foreach (Func<IUWModernClosable> loEntry in msClosables)
            {
                IUWModernClosable loLink = fLink(loEntry);
                if (loLink != null && loLink.IsClosable)
                {
                    loLink.Close();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The targets, closest first: a held spell, the use in the bags, the bags, the panel,
        /// the rune panel.
        /// </summary>
        private static readonly IUWModernClosable msPendingSpell = new Closable(
            () => Session != null && Session.World.IsSpellAiming, () => Session.World.CancelSpellAim());

        /// <summary>
        /// Each close action dereferences without a check. It runs only after its IsClosable test
        /// passed in CloseNext.
        /// </summary>
        private static readonly IUWModernClosable msBagsUse = new Closable(
            () => UWModernBags.Instance != null && UWModernBags.Instance.IsUsing, () => UWModernBags.Instance.CancelUse());
        /// <summary>
        /// Pairs a test and an action so conditions that are not windows can sit in the close list.
        /// </summary>
        private sealed class Closable : IUWModernClosable
        {
            private readonly Func<bool> mOIsClosable;
            private readonly Action mOClose;
            public Closable(Func<bool> pOIsClosable, Action pOClose)
            {
                mOIsClosable = pOIsClosable;
                mOClose = pOClose;
            }
            public bool IsClosable { get { return mOIsClosable(); } }
            public void Close() { mOClose(); }
        }
        /// <summary>
        /// The order is the close priority. Entries are functions, so each Instance is read when
        /// walked, not captured at static start-up.
        /// </summary>
        private static readonly Func<IUWModernClosable>[] msClosables = new Func<IUWModernClosable>[]
        {
            () => msPendingSpell,
            () => msBagsUse,
            () => UWModernBags.Instance,
            () => UWModernPanel.Instance,
            () => UWModernRunePanel.Instance
        };
    }
}
