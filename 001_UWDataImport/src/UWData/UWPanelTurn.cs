using System;

namespace UWDataImport.UWData;

/// <summary>
/// The side panel turning between the inventory, the stats and the runes, one frame at a time.
/// </summary>
public sealed class UWPanelTurn
{
    /// <summary>The frames of a turn when the panel does not slide.</summary>
    public const int Steps = 8;

    /// <summary>The edge frame: the step where Scale is zero and the side changes.</summary>
    public const int EdgeStep = 4;

    /// <summary>Whether the panel slides instead of turning.</summary>
    public bool Slides { get; set; }

    /// <summary>The frames of one pass: twenty when the panel slides, eight otherwise.</summary>
    public int StepCount => Slides ? 20 : Steps;

    /// <summary>The side the panel shows.</summary>
    public SideEnum Side { get; private set; }

    /// <summary>The side the current turn is towards; only valid while <see cref="IsTurning"/> is true.</summary>
    public SideEnum Target { get; private set; }

    /// <summary>The step of the current turn, or -1 when there is no turn.</summary>
    public int Step { get; private set; } = -1;

    /// <summary>Whether a turn is under way.</summary>
    public bool IsTurning => Step >= 0;

    /// <returns>Whether the panel shows the side and is not turning.</returns>
    public bool IsAtRestOn(SideEnum peSide) => Side == peSide && !IsTurning;

    // Side1 to Side3 are the same sides in the order the chain and the rune bag reach them.
    public enum SideEnum { Inventory, Stats, Runes, Side1 = Inventory, Side2 = Stats, Side3 = Runes }

    /// <summary>From the inventory to the stats, from anything else to the inventory.</summary>
    public SideEnum ChainTarget => Side == SideEnum.Inventory ? SideEnum.Stats : SideEnum.Inventory;

    /// <summary>From the runes to the inventory, from anything else to the runes.</summary>
    public SideEnum RuneBagTarget => Side == SideEnum.Runes ? SideEnum.Inventory : SideEnum.Runes;

    /// <summary>
    /// Start a turn towards the side: false when one is already under way or the side is
    /// already shown.
    /// </summary>
    public bool Begin(SideEnum peTarget)
    {
        // A running turn is refused, not redirected. The caller must Cancel first to change its
        // target.
        if (this.IsTurning || peTarget == Side) return false;
        Target = peTarget;
        Step = 0;
        return true;
    }

    /// <summary>
    /// One frame forward.
    /// </summary>
    /// <returns>
    /// The frame to draw, or a finished frame when the turn is over or there is none.
    /// </returns>
    public Frame Advance()
    {
        // Outside a turn Scale stays at its default of zero, unlike the full-width frame that ends
        // a turn.
        if (!this.IsTurning) return new Frame { Finished = true };
        // Step reaches StepCount only after the last drawn frame. A turn therefore takes StepCount
        // drawn frames plus this one closing call, which resets Step.
        if (Step >= StepCount)
        {
            Step = -1;
            return new Frame { Finished = true, Scale = 1f };
        }

        if (Slides) return fAdvanceSlide();

        // The angle runs from 0 towards π over eight steps. |cos| gives widths 1, 0.92, 0.71,
        // 0.38, 0, 0.38, 0.71, 0.92 for steps 0 to 7.
        float lfAngle = Step / (float)Steps * (float)Math.PI;
        // The edge is forced to exactly zero because the float cosine near π/2 is not exactly
        // zero.
        bool lbEdge = Step == EdgeStep;
        Frame lrNext = new()
        {
            Step = Step,
            Scale = lbEdge ? 0f : (float)Math.Abs(Math.Cos(lfAngle)),
            OnEdge = lbEdge,
            ChainFrame = Step,
            Flipped = lbEdge
        };
        // The side changes once the edge frame is built. Steps 5 to 7 widen the new side.
        if (lbEdge) Side = Target;
        Step++;
        return lrNext;
    }

    /// <summary>
    /// One frame of a sliding panel: twenty frames eight pixels apart, ten out and ten back.
    /// </summary>
    Frame fAdvanceSlide()
    {
        int lnFrame = Step + 1;                              // a frame counts from one
        // Here "edge" means the outward half: frames 1 to 10 move out and frames 11 to 20 come
        // back.
        bool lbEdge = lnFrame <= 10;
        // The side swaps only on frame 11, the first frame of the return. Side != Target stops
        // later frames from flagging it again.
        bool lbFlipped = !lbEdge && Side != Target;
        if (lbFlipped) Side = Target;

        Frame lrNext = new()
        {
            Step = Step,
            Scale = 1f,                                      // a panel that slides never squashes
            Offset = (lbEdge ? lnFrame : 20 - lnFrame) * 8,
            ChainFrame = Array.IndexOf(UWClassicLayoutUw2.PanelSlide.ChainFrames, lnFrame),
            Flipped = lbFlipped
        };
        // Offsets run 8 to 80 on frames 1 to 10, then 72 on frame 11 down to 0 on frame 20.
        // Array.IndexOf gives -1 for a frame missing from ChainFrames.
        Step++;
        return lrNext;
    }

    /// <summary>Cut the turn short.</summary>
    /// <returns>Whether there was a turn under way at all.</returns>
    public bool Cancel()
    {
        if (!this.IsTurning) return false;
        // Side is not restored. A turn cut before the edge keeps the old side, and one cut after
        // it keeps the target.
        Step = -1;
        return true;
    }

    /// <summary>Put the panel on a side, cutting any turn short.</summary>
    public void Show(SideEnum peSide)
    {
        this.Cancel();
        Side = peSide;
    }

    /// <summary>
    /// Shows the inventory for a conversation and remembers the side to come back to.
    /// </summary>
    /// <returns>What was changed: whether a turn was cut and whether the side changed.</returns>
    public ConversationChange HoldForConversation()
    {
        ConversationChange lrChange = new();
        // A second hold changes nothing and keeps the side remembered by the first.
        if (this.SideBeforeConversation != null) return lrChange;  // already held

        // During a turn, the side being turned to is remembered, not the side shown.
        SideBeforeConversation = this.IsTurning ? (SideEnum?)Target : Side;
        // The turn is cut before the inventory is forced, so a later Advance cannot move the panel
        // off the inventory at the edge.
        lrChange.TurnCut = this.Cancel();

        if (Side != SideEnum.Inventory)
        {
            Side = SideEnum.Inventory;
            lrChange.SideChanged = true;
        }
        return lrChange;
    }

    /// <summary>Returns the panel to the side remembered before the conversation.</summary>
    /// <returns>Whether the side changed.</returns>
    public bool ReleaseAfterConversation()
    {
        if (SideBeforeConversation is not SideEnum lrSide) return false;

        // The hold is cleared even when the remembered side is already shown.
        SideBeforeConversation = null;
        if (lrSide == Side) return false;

        Side = lrSide;
        return true;
    }

    /// <summary>What <see cref="HoldForConversation"/> did.</summary>
    public struct ConversationChange
    {
        public bool TurnCut;
        public bool SideChanged;
    }

    /// <summary>The side to return to after a conversation, or null when none is held.</summary>
    public SideEnum? SideBeforeConversation { get; private set; }

    /// <summary>
    /// One step of the panel turn.
    /// </summary>
    public struct Frame
    {
        public bool Finished;

        /// <summary>The step of the turn.</summary>
        public int Step;

        /// <summary>The panel's width scale: zero on the edge.</summary>
        public float Scale;

        /// <summary>
        /// The turn's step, or for a sliding panel the index of its frame in
        /// <see cref="UWClassicLayoutUw2.PanelSlide.ChainFrames"/>.
        /// </summary>
        public int ChainFrame;

        /// <summary>The panel on its edge frame.</summary>
        public bool OnEdge;

        /// <summary>The panel has changed the side it shows on this frame.</summary>
        public bool Flipped;

        /// <summary>The sliding panel's offset in pixels: zero at rest.</summary>
        public int Offset;
    }
}
