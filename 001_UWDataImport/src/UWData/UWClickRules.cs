using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The click arithmetic of the classic screens, free of the engine: which command a click
    /// chooses, what a press, drag and release over the world do in each command mode, where the
    /// first game's inventory spots and compass arrows lie, the second game's command icons and
    /// flasks, and who answers when talked to. Screen areas count y up from the bottom of the
    /// 200-row screen, as the original hit tables do. The command modes are the game's own
    /// (UWCommandMode).
    /// </summary>
    public static class UWClickRules
    {
        /// <summary>An inclusive screen rectangle, y counted up from the bottom.</summary>
        public readonly struct Area
        {
            public readonly int X0;
            public readonly int Y0;
            public readonly int X1;
            public readonly int Y1;

            public Area(int piX0, int piY0, int piX1, int piY1)
            {
                X0 = piX0;
                Y0 = piY0;
                X1 = piX1;
                Y1 = piY1;
            }

            public bool Contains(int piX, int piY)
            {
                return piX >= X0 && piX <= X1 && piY >= Y0 && piY <= Y1;
            }
        }

        /// <summary>
        /// A spot of the inventory panel. The body spots carry the body slot's number and the
        /// backpack cells and the controls the second game's display numbers, so a display can be
        /// cast to its spot.
        /// </summary>
        public enum InventorySpot
        {
            None = -1,
            Helmet = 0,
            Chest,
            Gloves,
            Legs,
            Boots,
            RightShoulder,
            LeftShoulder,
            RightHand,
            LeftHand,
            LeftRing,
            RightRing,
            /// <summary>The figure itself: a spot with no body slot of its own.</summary>
            CrownAmulet,
            Backpack0 = 12,
            Backpack1,
            Backpack2,
            Backpack3,
            Backpack4,
            Backpack5,
            Backpack6,
            Backpack7,
            ContainerIcon = 20,
            ScrollLeft = 21,
            ScrollRight = 22,
        }

        /// <summary>
        /// A part of the flasks. The second game's screen says Vitality, the modern flasks name
        /// the health flask's brim and the mana flask's column: each pair is one part.
        /// </summary>
        public enum FlaskPart
        {
            None,
            Chain,
            VitalityFlask,
            ManaFlask,
            Vitality = VitalityFlask,
            Brim = VitalityFlask,
            Column = ManaFlask,
        }

        /// <summary>What talking to a thing that is not a creature gets.</summary>
        public enum ThingTalkAnswer
        {
            /// <summary>Nothing to talk to.</summary>
            None,
            /// <summary>The shrine asks for a mantra.</summary>
            Prompt,
            /// <summary>The chained one cannot come.</summary>
            Chained,
            /// <summary>No response.</summary>
            Refuse,
        }

        /// <summary>What a world press is on.</summary>
        public enum TargetKind
        {
            Empty,
            Chunk,
            Pickable,
            Creature,
            NonCreature,
        }

        /// <summary>What a world press, drag or release does now.</summary>
        public enum ActionKind
        {
            None,
            Look,
            Refuse,
            ConversationBlock,
            Take,
            Open,
            Talk,
            TalkToThing,
            Use,
        }

        /// <summary>What a press still waits for: none, a drag (or a release), or the release
        /// after a drag that armed a use or a talk.</summary>
        public enum GestureKind
        {
            None,
            Pending,
            UseOnRelease,
            TalkOnRelease,
        }

        /// <summary>One step's outcome: what to do, the message it shows, and what the press
        /// goes on waiting for.</summary>
        public readonly struct Decision
        {
            public readonly ActionKind Action;
            public readonly GestureKind Gesture;
            public readonly int MessageIndex;

            public Decision(ActionKind peAction, GestureKind peGesture, int piMessageIndex = -1)
            {
                Action = peAction;
                Gesture = peGesture;
                MessageIndex = piMessageIndex;
            }
        }

        /// <summary>Game pixels a press travels before it is a drag.</summary>
        public const int DragPixels = 3;
        /// <summary>General message: that cannot be used.</summary>
        public const int CannotUseMessage = 153;
        /// <summary>Conversation-block line: no response.</summary>
        public const int NoResponseLine = 2;

        private const int ShrineObjectId = 343;
        private const int PlayerIndex = 1;
        private const int HostileAttitude = 0;

        // The first game's compass arrows over its disc: turn left, walk forward, turn right.
        public static readonly Area[] EasyArrows =
        {
            new Area(106, 47, 117, 60),
            new Area(129, 61, 144, 68),
            new Area(156, 47, 167, 60),
        };

        // The first game's body spots, tried in the order of the second game's displays (legs
        // before the helmet and chest, the rings before the gloves they lie over).
        private static readonly InventorySpot[] msBodyOrder =
        {
            InventorySpot.Legs, InventorySpot.Helmet, InventorySpot.Chest, InventorySpot.RightShoulder,
            InventorySpot.LeftShoulder, InventorySpot.RightHand, InventorySpot.LeftHand,
            InventorySpot.LeftRing, InventorySpot.RightRing, InventorySpot.Gloves, InventorySpot.Boots,
        };

        private static readonly Area[] msBodyAreas =
        {
            new Area(269, 131, 285, 144),
            new Area(269, 175, 286, 191),
            new Area(263, 158, 291, 174),
            new Area(244, 170, 261, 187),
            new Area(293, 170, 310, 187),
            new Area(241, 148, 258, 165),
            new Area(295, 148, 312, 165),
            new Area(287, 136, 299, 147),
            new Area(256, 136, 268, 147),
            new Area(263, 145, 291, 157),
            new Area(263, 119, 291, 130),
        };

        private static readonly Area msContainerIcon = new Area(241, 119, 256, 134);
        private static readonly Area msScrollUp = new Area(295, 119, 302, 126);
        private static readonly Area msScrollDown = new Area(306, 119, 313, 126);

        // ---- commands --------------------------------------------------------------------

        /// <summary>A chosen command toggles: the one already in force goes back to none.</summary>
        public static UWCommandMode NextMode(UWCommandMode pePrevious, UWCommandMode peChosen)
        {
            return pePrevious == peChosen ? UWCommandMode.None : peChosen;
        }

        /// <summary>
        /// Whether a classic inventory click uses what it is on rather than looking at it. The
        /// right button uses, the left looks; the Look command makes every click a look and the
        /// Use command every click a use, except in a conversation, where the buttons keep their
        /// own meaning.
        /// </summary>
        public static bool IsUseClick(bool pbRightButton, UWCommandMode peMode, bool pbConversationOpen)
        {
            if (peMode == UWCommandMode.Look) return false;
            if (peMode == UWCommandMode.Use && !pbConversationOpen) return true;
            return pbRightButton;
        }

        /// <summary>Whether a travel in game pixels is a drag rather than a click.</summary>
        public static bool IsDrag(float pfDx, float pfDy)
        {
            return Math.Abs(pfDx) >= DragPixels || Math.Abs(pfDy) >= DragPixels;
        }

        /// <summary>Whether clicking this thing in the weapon hand toggles fighting: any hand
        /// weapon does.</summary>
        public static bool WeaponHandTogglesFight(int piObjectId)
        {
            return piObjectId >= 0 && UWObjectIds.IsHandWeapon(piObjectId);
        }

        // ---- the classic world gesture ---------------------------------------------------

        /// <summary>
        /// A press over the world in a command mode. Look looks, Talk talks, Get takes, Use uses;
        /// with no command the press looks and waits: a drag takes or arms a use.
        /// </summary>
        public static Decision OnPress(UWCommandMode peMode, TargetKind peTarget, bool pbOnWorld)
        {
            if (!pbOnWorld) return new Decision(ActionKind.None, GestureKind.None);
            switch (peMode)
            {
                case UWCommandMode.Look:
                    return new Decision(ActionKind.Look, GestureKind.None);
                case UWCommandMode.Talk:
                    switch (peTarget)
                    {
                        case TargetKind.Creature: return new Decision(ActionKind.Talk, GestureKind.None);
                        case TargetKind.Pickable:
                        case TargetKind.NonCreature: return new Decision(ActionKind.TalkToThing, GestureKind.None);
                        case TargetKind.Chunk: return new Decision(ActionKind.ConversationBlock, GestureKind.None, NoResponseLine);
                        default: return new Decision(ActionKind.None, GestureKind.None);
                    }
                case UWCommandMode.Grab:
                    return new Decision(peTarget == TargetKind.Pickable ? ActionKind.Take : ActionKind.None, GestureKind.None);
                case UWCommandMode.Use:
                    switch (peTarget)
                    {
                        case TargetKind.Empty: return new Decision(ActionKind.None, GestureKind.None);
                        case TargetKind.Chunk: return new Decision(ActionKind.Refuse, GestureKind.None, CannotUseMessage);
                        case TargetKind.Creature: return new Decision(ActionKind.Talk, GestureKind.None);
                        default: return new Decision(ActionKind.Use, GestureKind.None);
                    }
                default:
                    // The other modes (none, and the inspection ones) look at the press.
                    if (peTarget == TargetKind.Empty) return new Decision(ActionKind.None, GestureKind.None);
                    return new Decision(ActionKind.Look, GestureKind.Pending);
            }
        }

        /// <summary>A waiting press dragged past the threshold: a pickable is taken, a creature
        /// armed for a talk and another thing for a use on release.</summary>
        public static Decision OnDragThreshold(GestureKind peGesture, TargetKind peTarget)
        {
            if (peGesture != GestureKind.Pending) return new Decision(ActionKind.None, peGesture);
            switch (peTarget)
            {
                case TargetKind.Pickable: return new Decision(ActionKind.Take, GestureKind.None);
                case TargetKind.Creature: return new Decision(ActionKind.None, GestureKind.TalkOnRelease);
                case TargetKind.NonCreature: return new Decision(ActionKind.None, GestureKind.UseOnRelease);
                default: return new Decision(ActionKind.None, GestureKind.None);
            }
        }

        /// <summary>The release: an armed talk or use runs unless the drag already took
        /// something; a plain click has done its look at the press.</summary>
        public static Decision OnRelease(GestureKind peGesture, bool pbDragged, bool pbDragConsumed)
        {
            if (pbDragConsumed || !pbDragged) return new Decision(ActionKind.None, GestureKind.None);
            switch (peGesture)
            {
                case GestureKind.TalkOnRelease: return new Decision(ActionKind.Talk, GestureKind.None);
                case GestureKind.UseOnRelease: return new Decision(ActionKind.Use, GestureKind.None);
                default: return new Decision(ActionKind.None, GestureKind.None);
            }
        }

        // ---- talking ---------------------------------------------------------------------

        /// <summary>Whether a creature is set against the player: hostile, or attacking him.
        /// An ally never is.</summary>
        public static bool IsAgainstThePlayer(int piGoal, int piGTarg, int piAttitude, bool pbAlly)
        {
            if (pbAlly) return false;
            return piAttitude == HostileAttitude
                || (piGoal == UWCritterBrain.GoalAttack && piGTarg == PlayerIndex);
        }

        /// <summary>Whether a creature answers when talked to: one the game names always does,
        /// the rest while not set against the player. Without a game's rules the first game's
        /// are used.</summary>
        public static bool CreatureAnswers(int piWhoami, int piGoal, int piGTarg, int piAttitude, bool pbAlly,
            IUWConversationVariant pIVariant)
        {
            IUWConversationVariant lIVariant = pIVariant ?? msFirstGame;
            if (lIVariant.AlwaysAnswers(piWhoami)) return true;
            return !IsAgainstThePlayer(piGoal, piGTarg, piAttitude, pbAlly);
        }

        private static readonly IUWConversationVariant msFirstGame = new UWConversationVariantUw1();

        /// <summary>What talking to a thing gets: the shrine asks for its mantra, the chained one
        /// says so, creatures are talked to as creatures, anything else gives no response.</summary>
        public static ThingTalkAnswer TalkToThing(int piObjectId, bool pbChained)
        {
            if (piObjectId < 0) return ThingTalkAnswer.None;
            if (pbChained) return ThingTalkAnswer.Chained;
            if (piObjectId == ShrineObjectId) return ThingTalkAnswer.Prompt;
            if (UWObjectIds.IsCreature(piObjectId)) return ThingTalkAnswer.None;
            return ThingTalkAnswer.Refuse;
        }

        /// <summary>Whether the thing has something to say back: the prompt and the chained line
        /// do, no response does not.</summary>
        public static bool ThingAnswers(ThingTalkAnswer peAnswer)
        {
            return peAnswer == ThingTalkAnswer.Prompt || peAnswer == ThingTalkAnswer.Chained;
        }

        // ---- the first game's inventory panel --------------------------------------------

        /// <summary>The spot of the first game's panel at a screen point (y up).</summary>
        public static InventorySpot InventorySpotAt(int piX, int piY)
        {
            for (int i = 0; i < msBodyOrder.Length; i++)
            {
                if (msBodyAreas[i].Contains(piX, piY)) return msBodyOrder[i];
            }
            for (int liCell = 0; liCell < 8; liCell++)
            {
                if (BackpackArea(liCell).Contains(piX, piY)) return InventorySpot.Backpack0 + liCell;
            }
            if (msContainerIcon.Contains(piX, piY)) return InventorySpot.ContainerIcon;
            if (msScrollUp.Contains(piX, piY)) return InventorySpot.ScrollLeft;
            if (msScrollDown.Contains(piX, piY)) return InventorySpot.ScrollRight;
            return InventorySpot.None;
        }

        /// <summary>The body slot a spot stands for; null for the backpack, the controls, the
        /// figure and none.</summary>
        public static UWArmorItemMap.BodySlot? BodySlotOf(InventorySpot peSpot)
        {
            if (peSpot < InventorySpot.Helmet || peSpot > InventorySpot.RightRing) return null;
            return (UWArmorItemMap.BodySlot)(int)peSpot;
        }

        /// <summary>One of the eight backpack cells, four across and two down, 18 pixels square
        /// at a pitch of 19 across and 18 down.</summary>
        public static Area BackpackArea(int piCell)
        {
            int liX0 = 240 + 19 * (piCell % 4);
            int liY1 = 117 - 18 * (piCell / 4);
            return new Area(liX0, liY1 - 17, liX0 + 17, liY1);
        }

        // ---- the second game's screen ----------------------------------------------------

        /// <summary>The command icon under a point of the second game's screen (y counted down
        /// from the top): 0 to 5, three across and two down, or -1.</summary>
        public static int CommandIconAtUw2(float pfX, float pfY)
        {
            if (pfX < UWClassicLayoutUw2.Commands.AreaLeft || pfX > UWClassicLayoutUw2.Commands.AreaRight
                || pfY < UWClassicLayoutUw2.Commands.AreaTop || pfY >= UWClassicLayout.Screen.Height)
            {
                return -1;
            }
            int liColumn = Math.Min(2, (int)((pfX - UWClassicLayoutUw2.Commands.AreaLeft) / UWClassicLayoutUw2.Commands.IconWidth));
            int liRow = Math.Min(1, (int)((pfY - UWClassicLayoutUw2.Commands.AreaTop) / UWClassicLayoutUw2.Commands.IconHeight));
            return liRow * 3 + liColumn;
        }

        /// <summary>Whether a point (y up) lies in the second game's flask area.</summary>
        public static bool IsInFlasksUw2(int piX, int piY)
        {
            return piX >= UWClassicLayoutUw2.FlaskClicks.Left && piX <= UWClassicLayoutUw2.FlaskClicks.Right
                && piY >= UWClassicLayoutUw2.FlaskClicks.BottomY && piY <= UWClassicLayoutUw2.FlaskClicks.TopY;
        }

        /// <summary>The flask part at a point inside the flask area, relative to its corner: the
        /// chain between the flasks, then the flasks below their necks, the vitality left.</summary>
        public static FlaskPart FlaskAtUw2(int piX, int piY)
        {
            if (piX > UWClassicLayoutUw2.FlaskClicks.ChainFrom && piX < UWClassicLayoutUw2.FlaskClicks.ChainTo
                && piY > UWClassicLayoutUw2.FlaskClicks.ChainAbove)
            {
                return FlaskPart.Chain;
            }
            if (piY > UWClassicLayoutUw2.FlaskClicks.InfoUpTo) return FlaskPart.None;
            return piX < UWClassicLayoutUw2.FlaskClicks.ManaFrom ? FlaskPart.VitalityFlask : FlaskPart.ManaFlask;
        }
    }
}
