using UnityEngine;

/// <summary>
/// One press on the world, from the press to its release: what it aimed at when it went down,
/// whether it has been dragged past the drag distance, and whether something already used the
/// drag. Poll reports the moment the drag starts and how the press ended.
/// </summary>
public sealed class UWWorldPointer
{
    /// <summary>What a press aimed at as it went down.</summary>
    public sealed class Aim
    {
        public Vector2 PressPosition;
        /// <summary>The first thing the ray met; null for geometry or nothing.</summary>
        public UWEntityInfo Frontmost;
        /// <summary>The thing that can be picked up there, also behind the frontmost.</summary>
        public UWEntityInfo Pickable;
        /// <summary>The words for the wall or floor met, when no thing was.</summary>
        public string ChunkDescription;
    }

    public enum EventKind
    {
        None,
        /// <summary>The pointer went past the drag distance (once a press).</summary>
        DragStarted,
        ReleasedAsClick,
        ReleasedAfterDrag,
    }

    private bool mbDragging;

    public bool IsPressed { get; private set; }

    /// <summary>The aim of the press in hand; null between presses.</summary>
    public Aim Current { get; private set; }

    /// <summary>Set when the press's drag was used (a pick-up), so its release does nothing more.</summary>
    public bool DragConsumed { get; set; }

    public void Begin(Aim pOAim)
    {
        Current = pOAim;
        IsPressed = true;
        mbDragging = false;
        DragConsumed = false;
    }

    public void Cancel()
    {
        IsPressed = false;
        mbDragging = false;
        Current = null;
    }

    /// <summary>
    /// Follows the press to the pointer's place. A drag that starts in the poll that also
    /// releases reports DragStarted with the press already ended.
    /// </summary>
    public EventKind Poll(Vector2 pOPointer, bool pbReleased)
    {
        if (!IsPressed)
        {
            return EventKind.None;
        }
        bool lbStarted = false;
        if (!mbDragging && Current != null && UWDragDistance.Crossed(Current.PressPosition, pOPointer))
        {
            mbDragging = true;
            lbStarted = true;
        }
        if (pbReleased)
        {
            IsPressed = false;
        }
        if (lbStarted)
        {
            return EventKind.DragStarted;
        }
        if (pbReleased)
        {
            return mbDragging ? EventKind.ReleasedAfterDrag : EventKind.ReleasedAsClick;
        }
        return EventKind.None;
    }
}
