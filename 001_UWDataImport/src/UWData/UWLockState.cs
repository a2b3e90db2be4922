using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// A door's lock as the door holds it: the lock object among the door's contents, found once
    /// the level's records can be read, and the changes made to it. Changed tells the door to
    /// write its state back into its object.
    /// </summary>
    public sealed class UWLockState
    {
        private UWObject mODoor;
        private List<UWObject> mOMasterlist;

        public event Action Changed;

        /// <summary>False until a door and the level's records were at hand to look for the lock.</summary>
        public bool IsResolved { get; private set; }

        /// <summary>The lock object; null when the door has none.</summary>
        public UWObject LockObject { get; private set; }

        public bool HasLock
        {
            get { return LockObject != null; }
        }

        public bool IsLocked
        {
            get { return LockObject != null && UWLockRules.IsLockLocked(LockObject); }
        }

        /// <summary>The number a fitting key carries; -1 without a lock.</summary>
        public int LockId
        {
            get { return LockObject != null ? UWLockRules.KeyIdOf(LockObject) : -1; }
        }

        /// <summary>How hard the lock is to pick, 0..15; 15 cannot be picked.</summary>
        public int Difficulty
        {
            get { return LockObject != null ? UWLockRules.DifficultyOf(LockObject) : 0; }
        }

        /// <summary>Finds the door's lock once; without a door or records it stays unresolved and is tried again.</summary>
        public void EnsureResolved(UWObject pODoor, List<UWObject> pOMasterlist)
        {
            if (IsResolved || pODoor == null || pOMasterlist == null)
            {
                return;
            }

            mODoor = pODoor;
            mOMasterlist = pOMasterlist;
            pODoor.EnsureContentsLoaded(pOMasterlist);
            LockObject = UWLockRules.FindLoadedLock(pODoor);
            IsResolved = true;
        }

        public void Unlock()
        {
            if (!IsLocked)
            {
                return;
            }

            UWLockRules.SetLocked(LockObject, false);
            fChanged();
        }

        /// <summary>Turns an open lock shut again, as a fitting key does.</summary>
        public void Relock()
        {
            if (LockObject == null || IsLocked)
            {
                return;
            }

            UWLockRules.SetLocked(LockObject, true);
            fChanged();
        }

        /// <summary>Takes the lock off the door altogether.</summary>
        public void RemoveLock()
        {
            if (LockObject == null)
            {
                return;
            }

            if (mODoor != null && mODoor.Contents != null)
            {
                mODoor.Contents.Remove(LockObject);
            }

            LockObject = null;
            fChanged();
        }

        /// <summary>Puts a copy of the template on the door as its lock; a null template puts none.</summary>
        public void ApplyLock(UWObject pOTemplate)
        {
            if (pOTemplate == null || mODoor == null)
            {
                return;
            }

            UWObject lOLock = UWObject.Clone(pOTemplate, mOMasterlist);
            if (mODoor.Contents == null)
            {
                mODoor.SetContents(new List<UWObject>());
            }

            mODoor.Contents.Add(lOLock);
            LockObject = lOLock;
            fChanged();
        }

        private void fChanged()
        {
            Changed?.Invoke();
        }
    }
}
