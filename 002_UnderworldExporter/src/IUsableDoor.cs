/*
 * Contract for a usable door that reports whether it is closed, moving or heading closed, raises
 * StateChanged, and accepts coupled colliders, a tile blocker and a settable ClosingBlocked check.
 */
using System;
using UnityEngine;

public interface IUsableDoor
{
    void StartUsingDoor();
    bool IsClosed { get; }
    bool IsMoving { get; }
    bool IsHeadingClosed { get; }
    event Action StateChanged;
    void AddCoupledCollider(Collider pOCollider);
    void SetTileBlocker(BoxCollider pOBlocker);
    Func<bool> ClosingBlocked { get; set; }
}
