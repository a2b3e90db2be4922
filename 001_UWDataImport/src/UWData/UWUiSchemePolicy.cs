namespace UWDataImport.UWData
{
    /// <summary>
    ///   The UI-scheme fork.  One engine; every difference between the schemes is a policy field.
    /// </summary>
    public sealed class UWUiSchemePolicy
    {
        /// <summary>
        ///   Whether mantra lines go into the in-play scroll.
        /// </summary>
        public bool MantraLineInScroll { get; private set; }

        /// <summary>
        ///   Whether the pointer is hidden while a prompt shows.
        /// </summary>
        public bool PromptHidesPointer { get; private set; }

        /// <summary>
        ///   Whether a mouse button also ends a mantra.
        /// </summary>
        public bool MouseButtonEndsMantra { get; private set; }

        public bool CancelledMantraChantsDash { get; private set; }

        /// <summary>
        ///   Whether gamepad buttons answer a yes/no prompt.
        /// </summary>
        public bool PadButtonsAnswerYesNo { get; private set; }

        /// <summary>
        ///   Whether mouse buttons answer a yes/no prompt.
        /// </summary>
        public bool MouseButtonsAnswerYesNo { get; private set; }

        /// <summary>
        ///   How many conversation choices the keyboard names digits for.
        /// </summary>
        public int ConversationChoiceKeys { get; private set; }

        /// <summary>
        ///   Whether a conversation stops at a full scroll and waits for a key.
        /// </summary>
        public bool ConversationPausesForMore { get; private set; }

        public bool ConversationRightClickChooses { get; private set; }

        public bool ConversationOnFrame { get; private set; }

        public bool AnswerTypedOnScroll { get; private set; }

        /// <summary>
        ///   How the playfield takes its input.
        /// </summary>
        public UWWorldInputKind WorldInput { get; private set; }

        public bool RightButtonAttacks { get; private set; }

        public bool WorldDragPicksUp { get; private set; }

        public bool InventoryOnFrame { get; private set; }

        /// <summary>
        ///   Whether a picked-up item goes into a bag with room.
        /// </summary>
        public bool PickupGoesToBags { get; private set; }

        /// <summary>
        ///   Whether a lock is opened with a carried key automatically.
        /// </summary>
        public bool KeyUsedAutomatically { get; private set; }

        /// <summary>
        ///   Whether the trap search needs the look mode.
        /// </summary>
        public bool TrapSearchNeedsLookMode { get; private set; }

        /// <summary>
        ///   What a projectile's direction is aimed from.
        /// </summary>
        public UWAimSource AimSource { get; private set; }

        public bool MeleeByHitArea { get; private set; }

        public bool ProjectileFliesWhenPointerLocked { get; private set; }

        /// <summary>
        ///   Whether Escape ends a free look.
        /// </summary>
        public bool RoamingSightEndsOnEscape { get; private set; }

        public bool PointerThirdsSteerSight { get; private set; }

        public bool ClassicScreenOnlyUnderMap { get; private set; }

        public bool EyesInHeadingStrip { get; private set; }

        public bool FlashFillsScreen { get; private set; }

        public bool CutsceneInLeatherFrame { get; private set; }

        public bool HelpOverPicture { get; private set; }

        /// <summary>
        /// The constructor and setters are private, so Classic and Modern are the only instances
        /// and stay fixed after their initialisers run. A property left out of a preset's
        /// initialiser silently stays false or 0, so each new property must be set in both presets.
        /// In the two presets every boolean takes opposite values, ConversationChoiceKeys is 4
        /// against 9, and both enum fields differ.
        /// </summary>
        private UWUiSchemePolicy()
        {
        }

        /// <summary>
        ///   The original interface.
        /// </summary>
        public static readonly UWUiSchemePolicy Classic = new UWUiSchemePolicy
        {
            MantraLineInScroll = true,
            PromptHidesPointer = true,
            MouseButtonEndsMantra = true,
            CancelledMantraChantsDash = true,
            PadButtonsAnswerYesNo = true,
            MouseButtonsAnswerYesNo = true,
            ConversationChoiceKeys = 4,
            ConversationPausesForMore = true,
            ConversationRightClickChooses = true,
            ConversationOnFrame = true,
            AnswerTypedOnScroll = true,
            WorldInput = UWWorldInputKind.RightButtonGesture,
            RightButtonAttacks = true,
            WorldDragPicksUp = true,
            InventoryOnFrame = true,
            PickupGoesToBags = false,
            KeyUsedAutomatically = false,
            TrapSearchNeedsLookMode = true,
            AimSource = UWAimSource.PointerInView,
            MeleeByHitArea = true,
            ProjectileFliesWhenPointerLocked = false,
            RoamingSightEndsOnEscape = false,
            PointerThirdsSteerSight = true,
            ClassicScreenOnlyUnderMap = false,
            EyesInHeadingStrip = false,
            FlashFillsScreen = false,
            CutsceneInLeatherFrame = false,
            HelpOverPicture = false
        };

        /// <summary>
        ///   The modernised interface.
        /// </summary>
        public static readonly UWUiSchemePolicy Modern = new UWUiSchemePolicy
        {
            MantraLineInScroll = false,
            PromptHidesPointer = false,
            MouseButtonEndsMantra = false,
            CancelledMantraChantsDash = false,
            PadButtonsAnswerYesNo = false,
            MouseButtonsAnswerYesNo = false,
            ConversationChoiceKeys = 9,
            ConversationPausesForMore = false,
            ConversationRightClickChooses = false,
            ConversationOnFrame = false,
            AnswerTypedOnScroll = false,
            WorldInput = UWWorldInputKind.KeysAndFreePointer,
            RightButtonAttacks = false,
            WorldDragPicksUp = false,
            InventoryOnFrame = false,
            PickupGoesToBags = true,
            KeyUsedAutomatically = true,
            TrapSearchNeedsLookMode = false,
            AimSource = UWAimSource.AimRay,
            MeleeByHitArea = false,
            ProjectileFliesWhenPointerLocked = true,
            RoamingSightEndsOnEscape = true,
            PointerThirdsSteerSight = false,
            ClassicScreenOnlyUnderMap = true,
            EyesInHeadingStrip = true,
            FlashFillsScreen = true,
            CutsceneInLeatherFrame = true,
            HelpOverPicture = true
        };
    }
}
