using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// A live door as the rules see it: its object, its leaf's state and its lock (UWDoor).
    /// </summary>
    public interface IUWDoor
    {
        UWObject Data { get; }
        bool IsClosed { get; }
        bool IsMoving { get; }
        bool IsHeadingClosed { get; }
        UWLockState LockState { get; }
        void Toggle(UWTrapRules.Setter peOpener);
        void ReplaceLock(UWObject pOTemplate);
    }

    /// <summary>
    /// The live doors of the level, found by their objects.
    /// </summary>
    public interface IUWDoors
    {
        IReadOnlyList<IUWDoor> All { get; }
        /// <summary>Null when the object has no live door.</summary>
        IUWDoor Find(UWObject pODoorData);
    }
}
