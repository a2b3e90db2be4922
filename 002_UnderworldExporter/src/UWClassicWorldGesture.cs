/*
 * Turns presses of the interact button over the view into look, take, open, talk and use actions
 * by way of UWClickRules. Begin measures what lies under the press, classifies it into a target
 * kind and lets OnPress decide. fApply carries out each decision and stores the gesture it leaves
 * pending in meGesture. Each frame, UpdatePointer polls the world pointer and feeds drag-threshold
 * and release events back through the rules with that stored gesture, so one press can act again
 * on drag or release. Helpers for the compass, the rune shelf and an item in use over the world
 * sit beside it.
 */
using UnityEngine;

/// <summary>
/// The one mouse button's gesture over the world: looking, taking,
/// opening, talking, and the kind of attack chosen, classic.
/// </summary>
public sealed class UWClassicWorldGesture
{
    private readonly Interaction mOInteraction;
    /// <summary>
    /// Holds the press position, the aim taken at the press, and DragConsumed, which fApply sets
    /// and the release decision reads.
    /// </summary>
    private readonly UWWorldPointer mOPointer = new UWWorldPointer();
    /// <summary>
    /// The gesture the last decision left pending; None means the press needs no further events.
    /// </summary>
    private UWDataImport.UWData.UWClickRules.GestureKind meGesture = UWDataImport.UWData.UWClickRules.GestureKind.None;

    public UWClassicWorldGesture(Interaction pOInteraction)
    {
        mOInteraction = pOInteraction;
    }

    private UWInventory fInventory()
    {
        return mOInteraction.Inventory;
    }

    private UWGameUI fUi()
    {
        return mOInteraction.GameUi;
    }

    // -- Lifecycle ------------------------------------------------------

    public void CancelPointer()
    {
        // Drops the press but keeps meGesture, unlike Cancel.
        mOPointer.Cancel();
    }

    public void Cancel()
    {
        mOPointer.Cancel();
        meGesture = UWDataImport.UWData.UWClickRules.GestureKind.None;
    }

    public void Begin()
    {
        Vector2 lOPress = UWPointer.Position;
        UWWorldPointer.Aim lOAim = new UWWorldPointer.Aim { PressPosition = lOPress };
        // The world is measured only when the press lies inside the view.
        bool lbInWindow = UWControlScheme.Ui.IsPointerOutsideView(lOPress);
        if (!lbInWindow)
        {
            UWWorldPicker.Measurement lOMeasurement = UWWorldPicker.Measure(mOInteraction.InteractionRay());
            // A hit beyond sight also leaves the aim empty.
            if (lOMeasurement.HasFrontmost && mOInteraction.IsWithinSight(lOMeasurement.FrontmostHit))
            {
                lOAim.Frontmost = lOMeasurement.Frontmost;
                // A chunk description is made only when the hit has no entity, so fClassify can
                // tell Chunk from Empty.
                lOAim.ChunkDescription = lOAim.Frontmost == null ? mOInteraction.DescribeChunkHit(lOMeasurement.FrontmostHit) : null;
                lOAim.Pickable = lOMeasurement.Pickable;
            }
        }

        // The pointer starts before fApply, so that a None gesture's Cancel and any DragConsumed
        // flag act on this press.
        mOPointer.Begin(lOAim);
        fApply(UWDataImport.UWData.UWClickRules.OnPress(mOInteraction.CommandMode, fClassify(lOAim), !lbInWindow), lOAim);
    }

    private static UWDataImport.UWData.UWClickRules.TargetKind fClassify(UWWorldPointer.Aim pOAim)
    {
        // Order matters: a pickable wins over whatever entity is frontmost, and geometry entities
        // count as chunks before creatures are checked.
        if (pOAim.Pickable != null)
        {
            return UWDataImport.UWData.UWClickRules.TargetKind.Pickable;
        }
        if (pOAim.Frontmost == null)
        {
            return pOAim.ChunkDescription != null ? UWDataImport.UWData.UWClickRules.TargetKind.Chunk : UWDataImport.UWData.UWClickRules.TargetKind.Empty;
        }
        if (Interaction.IsGeometryEntity(pOAim.Frontmost))
        {
            return UWDataImport.UWData.UWClickRules.TargetKind.Chunk;
        }
        if (Interaction.IsCreatureEntity(pOAim.Frontmost))
        {
            return UWDataImport.UWData.UWClickRules.TargetKind.Creature;
        }
        return UWDataImport.UWData.UWClickRules.TargetKind.NonCreature;
    }

    private void fApply(UWDataImport.UWData.UWClickRules.Decision pODecision, UWWorldPointer.Aim pOAim)
    {
        switch (pODecision.Action)
        {
            case UWDataImport.UWData.UWClickRules.ActionKind.Look:
                mOInteraction.LookAtTarget(pOAim.Frontmost, pOAim.ChunkDescription);
                break;
            case UWDataImport.UWData.UWClickRules.ActionKind.Refuse:
                mOInteraction.AddGeneralMessage(pODecision.MessageIndex);
                break;
            case UWDataImport.UWData.UWClickRules.ActionKind.ConversationBlock:
                mOInteraction.AddConversationBlockMessage(pODecision.MessageIndex);
                break;
            case UWDataImport.UWData.UWClickRules.ActionKind.Take:
            case UWDataImport.UWData.UWClickRules.ActionKind.Open:
                // Take and Open both try to pick the item up. A failed reach also marks the drag
                // as consumed, so the release does not act on it again; a failed world drag leaves
                // the flag as it was.
                if (pOAim.Pickable != null && UWScene.ItemDrag != null)
                {
                    if (!mOInteraction.TryReachForPickup(pOAim.Pickable))
                    {
                        mOPointer.DragConsumed = true;
                    }
                    else if (UWScene.ItemDrag.TryBeginWorldDrag(pOAim.Pickable))
                    {
                        mOPointer.DragConsumed = true;
                    }
                }
                break;
            case UWDataImport.UWData.UWClickRules.ActionKind.Talk:
                mOInteraction.TalkTo(pOAim.Frontmost);
                break;
            case UWDataImport.UWData.UWClickRules.ActionKind.TalkToThing:
                // Falls back to the pickable when no entity was in front.
                mOInteraction.TalkToThing(pOAim.Frontmost ?? pOAim.Pickable);
                break;
            case UWDataImport.UWData.UWClickRules.ActionKind.Use:
                mOInteraction.UseTarget(pOAim.Frontmost);
                break;
        }

        // Action kinds not listed do nothing, but their gesture is still stored.
        meGesture = pODecision.Gesture;
        if (meGesture == UWDataImport.UWData.UWClickRules.GestureKind.None)
        {
            mOPointer.Cancel();
        }
    }

    // -- Pointer update -------------------------------------------------

    public void UpdatePointer()
    {
        if (!mOPointer.IsPressed)
        {
            return;
        }

        if (mOInteraction.IsCombatModeActive || (fInventory() != null && fInventory().CursorItem != null))
        {
            // Combat mode or an item on the cursor clears the pending
            // gesture.
            mOPointer.Cancel();
            meGesture = UWDataImport.UWData.UWClickRules.GestureKind.None;
            return;
        }

        // The aim is the one taken at the press and is read before polling, so drag and release
        // decisions act on what lay under the press, not under the current position.
        UWWorldPointer.Aim lOAim = mOPointer.Current;
        UWWorldPointer.EventKind lODown = mOPointer.Poll(UWPointer.Position, mOInteraction.Input.Interact.WasReleasedThisFrame());
        // A drag past the threshold is decided again only when the scheme's policy lets world
        // drags pick things up.
        if (lODown == UWWorldPointer.EventKind.DragStarted && UWControlScheme.Ui.Policy.WorldDragPicksUp)
        {
            fApply(UWDataImport.UWData.UWClickRules.OnDragThreshold(meGesture, fClassify(lOAim)), lOAim);
        }

        // Any release ends the gesture; OnRelease's second argument is true unless it was a plain
        // click. A DragStarted poll also counts as a release when the pointer is no longer pressed
        // after the drag step, which covers a button let go in the same frame the drag began.
        if (lODown == UWWorldPointer.EventKind.ReleasedAsClick
            || lODown == UWWorldPointer.EventKind.ReleasedAfterDrag
            || (lODown == UWWorldPointer.EventKind.DragStarted && !mOPointer.IsPressed))
        {
            fApply(UWDataImport.UWData.UWClickRules.OnRelease(
                meGesture, lODown != UWWorldPointer.EventKind.ReleasedAsClick, mOPointer.DragConsumed), lOAim);
        }
    }

    /// <summary>A free press over the view while an item is in use applies
    /// the item to the world at the pointer.</summary>
    public void UpdateUseModeInWorld()
    {
        // Needs a free interact press, no right click claimed elsewhere, and an item drag handler.
        // With no game UI, the position check below is skipped and the item is applied anyway.
        if (UWPlayerInput.ConsumesRightClick() || !UWMouseButtons.PressedFree(mOInteraction.Input.Interact) || UWScene.ItemDrag == null)
        {
            return;
        }
        Vector2 lOScreenPosition = UWPointer.Position;
        if (fUi() != null && !fUi().ClassicScreen.IsScreenPositionInGameArea(lOScreenPosition))
        {
            return;
        }
        UWScene.ItemDrag.ApplyUseModeItemInWorld(lOScreenPosition);
    }

    // -- Extra mouse commands --------------------------------------------

    /// <summary>A click on the compass starts easy movement in the mode it
    /// names.</summary>
    public bool TryEasyMovement(Vector2 pOScreenPos)
    {
        int liMode;
        if (fUi() == null || !fUi().Compass.TryGetEasyMovementCommand(pOScreenPos, out liMode))
        {
            return false;
        }
        var lOMovement = UWScene.PlayerMovement;
        if (lOMovement != null)
        {
            // Returns true once the compass names a mode, even if there is no player movement to
            // hold it.
            lOMovement.Input.HoldEasyMovement(liMode);
        }
        return true;
    }

    public bool TryReportStatus(Vector2 pOScreenPos)
    {
        if (fUi() == null || !fUi().Compass.IsScreenPositionOnCompass(pOScreenPos))
        {
            return false;
        }
        fUi().Actions.ReportStatus();
        return true;
    }

    // The hollow under the view that holds the shelf's runes, in rows counted from the bottom.
    private static readonly UWDataImport.UWData.UWRectInt msORuneHollow = UWDataImport.Presentation.UWFrameCutBuilder.RuneHollowUw1;
    /// <summary>
    /// Turns the hollow's rows, counted from the bottom, into inclusive top-down rows of a 200-row
    /// screen. Example: Y 10 and Height 20 give rows 170 to 189; the columns run from X to X +
    /// Width - 1.
    /// </summary>
    private static readonly UWDataImport.UWData.UWClickRules.Area msORuneShelf = new UWDataImport.UWData.UWClickRules.Area(
        msORuneHollow.X, 199 - (msORuneHollow.Y + msORuneHollow.Height - 1), msORuneHollow.X + msORuneHollow.Width - 1, 199 - msORuneHollow.Y);

    /// <summary>
    /// A left click on the rune shelf casts its runes as the button is let go, so the press is not
    /// also taken as the click that a target spell waits for; false leaves the click to others.
    /// </summary>
    public bool TryCastShelf(Vector2 pOScreenPos)
    {
        // Acts only on the frame the left button is released, and only inside the shelf area; the
        // two outputs of the area test are not used.
        if (fUi() == null || !UWMouseButtons.LeftReleased
            || !fUi().ClassicScreen.IsPointerInOriginalArea(pOScreenPos, msORuneShelf, out _, out _))
        {
            return false;
        }
        fUi().Actions.CastShelf();
        return true;
    }
}
