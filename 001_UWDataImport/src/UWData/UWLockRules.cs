using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Locks on doors and containers: the lock object a door or chest holds, keys that fit it, and
    /// picking it. A pick goes through the game's own roll (IUWObjectVariant.PickLock); a force
    /// without a game (a creature, a spell) rolls plainly against the lock.
    /// </summary>
    public static class UWLockRules
    {
        public const int LockObjectId = 271;
        /// <summary>Flag bit of a lock object that is turned.</summary>
        public const int LockedFlag = 0x01;
        /// <summary>The difficulty no pick opens.</summary>
        public const int Unpickable = 15;
        /// <summary>The skill a spell picks with; from it up an unlocked target also opens.</summary>
        public const int SpellSkill = 45;

        // General messages of a key or a pick.
        public const int WrongKeyMessage = 3;
        public const int NoLockMessage = UWLockRulesUw2.NoLockString;
        public const int LockingMessage = 5;
        public const int UnlockingMessage = 6;
        public const int OpenCannotLockMessage = 7;

        public enum Outcome
        {
            NoLock,
            NotLocked,
            Unlocked,
            /// <summary>Unlocked by a force strong enough to open the target too.</summary>
            Opened,
            Failed,
            /// <summary>The pick broke.</summary>
            Fumbled,
            /// <summary>The lock jammed: no pick opens it any more.</summary>
            Broken,
            NoEffect
        }

        /// <summary>A pick's outcome and the general message that tells it.</summary>
        public struct PickResult
        {
            public bool Unlocked;
            public bool Broke;
            public int MessageIndex;
        }

        public static bool IsLockLocked(UWObject pOLock)
        {
            return pOLock != null && (pOLock.Flags & LockedFlag) != 0;
        }

        public static void SetLocked(UWObject pOLock, bool pbLocked)
        {
            pOLock.Flags = (ushort)(pbLocked ? pOLock.Flags | LockedFlag : pOLock.Flags & ~LockedFlag);
        }

        /// <summary>The number of the key that fits: the lock's quality, six bits as a key's owner.</summary>
        public static int KeyIdOf(UWObject pOLock)
        {
            return pOLock.Quality & 0x3F;
        }

        /// <summary>The lock's difficulty, 0..15, from its height.</summary>
        public static int DifficultyOf(UWObject pOLock)
        {
            return (pOLock.ZPos >> 3) & 0x0F;
        }

        public static bool KeyFits(UWObject pOKey, UWObject pOLock)
        {
            return pOKey != null && pOLock != null && pOKey.GetCategory() == UWObject.ObjectCategoryEnum.Key
                && pOKey.ID != LockObjectId && (pOKey.Owner & 0x3F) == KeyIdOf(pOLock);
        }

        /// <summary>The lock among the object's loaded contents; null when none is loaded.</summary>
        public static UWObject FindLoadedLock(UWObject pOContainer)
        {
            if (pOContainer == null || pOContainer.Contents == null)
            {
                return null;
            }

            foreach (UWObject lOItem in pOContainer.Contents)
            {
                if (lOItem != null && lOItem.ID == LockObjectId)
                {
                    return lOItem;
                }
            }

            return null;
        }

        /// <summary>The lock of a container of the level, its contents loaded first.</summary>
        public static UWObject FindContainerLock(UWObject pOContainer, List<UWObject> pOMasterlist)
        {
            if (pOContainer == null)
            {
                return null;
            }

            pOContainer.EnsureContentsLoaded(pOMasterlist);
            return FindLoadedLock(pOContainer);
        }

        /// <summary>Whether a door or container stands open by its object: an open door, or a container's open picture.</summary>
        public static bool IsOpenForKey(UWObject pOTarget)
        {
            return pOTarget != null && (UWObjectIds.IsOpenDoor(pOTarget.ID)
                || UWObjectIds.HasOpenPicture(pOTarget.ID) && (pOTarget.ID & 1) != 0);
        }

        /// <summary>
        /// A key turned in a door's or a container's lock: it unlocks a locked lock and locks a
        /// shut target's open one. The general message to show, or -1 for none.
        /// </summary>
        public static int ToggleWithKey(UWLockState pODoorLock, UWObject pOContainer, UWObject pOContainerLock, bool pbTargetIsOpen, UWObject pOKey)
        {
            bool lbDoor = pODoorLock != null && pODoorLock.HasLock;
            UWObject lOLock = lbDoor ? pODoorLock.LockObject : pOContainerLock;
            if (lOLock == null)
            {
                return NoLockMessage;
            }

            if (!KeyFits(pOKey, lOLock))
            {
                return WrongKeyMessage;
            }

            if (IsLockLocked(lOLock))
            {
                if (lbDoor)
                {
                    pODoorLock.Unlock();
                }
                else
                {
                    SetLocked(lOLock, false);
                }

                return UnlockingMessage;
            }

            // An open door or chest cannot be locked.
            if (pbTargetIsOpen)
            {
                return OpenCannotLockMessage;
            }

            if (lbDoor)
            {
                pODoorLock.Relock();
            }
            else
            {
                SetLocked(lOLock, true);
            }

            return LockingMessage;
        }

        /// <summary>
        /// Tries the lock with a pick: piNegatedSkill is the picking skill negated. With a game
        /// the game's pick roll decides; without one, a plain check against three times the
        /// difficulty. A lock that gives turns open (Unlocked), and at SpellSkill a shut target
        /// opens as well (Opened).
        /// </summary>
        public static Outcome Unlock(UWLockState pODoorLock, UWObject pOContainer, UWObject pOContainerLock, bool pbTargetIsOpen,
            int piNegatedSkill, IUWObjectVariant pIVariant)
        {
            bool lbDoor = pODoorLock != null && pODoorLock.HasLock;
            UWObject lOLock = lbDoor ? pODoorLock.LockObject : pOContainerLock;
            if (lOLock == null)
            {
                return Outcome.NoLock;
            }

            if (!IsLockLocked(lOLock))
            {
                return Outcome.NotLocked;
            }

            int liSkill = -piNegatedSkill;
            int liDifficulty = DifficultyOf(lOLock);
            Outcome? leStopped = pIVariant != null ? pIVariant.PickLock(liSkill, liDifficulty) : fForcedPick(liSkill, liDifficulty);
            if (leStopped.HasValue)
            {
                if (leStopped.Value == Outcome.Broken)
                {
                    // A jammed lock keeps its turn for good.
                    lOLock.ZPos = (lOLock.ZPos & 7) | (Unpickable << 3);
                }

                return leStopped.Value;
            }

            if (lbDoor)
            {
                pODoorLock.Unlock();
            }
            else
            {
                SetLocked(lOLock, false);
            }

            return liSkill >= SpellSkill && !pbTargetIsOpen ? Outcome.Opened : Outcome.Unlocked;
        }

        /// <summary>The first game's pick with a lockpick, told in its general messages.</summary>
        public static PickResult PickLock(UWLockState pODoorLock, UWObject pOContainer, UWObject pOContainerLock, int piPicklockSkill)
        {
            Outcome leOutcome = Unlock(pODoorLock, pOContainer, pOContainerLock, false, -piPicklockSkill, UWGameProfiles.Uw1.Objects);
            PickResult lResult = new PickResult
            {
                Unlocked = leOutcome == Outcome.Unlocked,
                Broke = leOutcome == Outcome.Fumbled
            };
            switch (leOutcome)
            {
                case Outcome.NoLock:
                    lResult.MessageIndex = NoLockMessage;
                    break;
                case Outcome.Fumbled:
                    lResult.MessageIndex = UWLockRulesUw2.PickBrokeString;
                    break;
                case Outcome.NotLocked:
                    lResult.MessageIndex = UWLockRulesUw2.NotLockedString;
                    break;
                case Outcome.Unlocked:
                    lResult.MessageIndex = UWLockRulesUw2.PickSucceededString;
                    break;
                default:
                    lResult.MessageIndex = UWLockRulesUw2.PickFailedString;
                    break;
            }

            return lResult;
        }

        /// <summary>
        /// The first game's pick roll: an unpickable lock and a failed roll do nothing, a critical
        /// failure breaks the pick, and a pass leaves the lock to turn (null).
        /// </summary>
        public static Outcome? PlainPick(int piSkill, int piDifficulty)
        {
            if (piDifficulty >= Unpickable)
            {
                return Outcome.NoEffect;
            }

            UWSkillCheck.ResultEnum leRoll = UWGameProfiles.Uw1.Objects.PickRoll(piSkill, piDifficulty);
            if (leRoll == UWSkillCheck.ResultEnum.CriticalFailure)
            {
                return Outcome.Fumbled;
            }

            return UWSkillCheck.IsSuccess(leRoll) ? (Outcome?)null : Outcome.NoEffect;
        }

        private static Outcome? fForcedPick(int piSkill, int piDifficulty)
        {
            if (piDifficulty >= Unpickable)
            {
                return Outcome.NoEffect;
            }

            UWSkillCheck.ResultEnum leRoll = UWSkillCheck.Check(piSkill, piDifficulty * 3);
            if (leRoll == UWSkillCheck.ResultEnum.CriticalFailure)
            {
                return Outcome.Fumbled;
            }

            return UWSkillCheck.IsSuccess(leRoll) ? (Outcome?)null : Outcome.Failed;
        }
    }
}
