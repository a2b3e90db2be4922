using UnityEngine;
using System.Collections.Generic;

#region Data namespace using directives

using UWDataImport.UWData;

#endregion

/// <summary>
/// One door per object; Awake adds it to All and OnDestroy removes it. It links the mover, the
/// Damageable and the lock, and writes their state into the door's world object.
/// </summary>
[DisallowMultipleComponent]
public class UWDoor : MonoBehaviour, UWDataImport.UWData.IUWDoor
{
	public static IReadOnlyList<UWDoor> All => msAll;
	/// <summary>
	/// Taken once in Awake, so it stays where the object stood then and does not follow the moving
	/// leaf.
	/// </summary>
	public Vector3 Centre { get; private set; }

	private IUsableDoor mIMover;           // any of MoverDoor / RisingDoor / UWDoorHinged
    private MonoBehaviour mOMoverBehaviour;    // same object, typed for the didStart guard
    private UWEntityInfo mOInfo;
    private UWDamageable mODamageable;
    private UWLockState mOLock;
    /// <summary>
    /// Set only while CaptureDoor runs, so a write that triggers another write skips the nested
    /// one.
    /// </summary>
    private bool mbWriting;

    #region Events, Delegates, Native Methods

    private static readonly List<UWDoor> msAll = new List<UWDoor>();

    #endregion

    #region ObjectInteraction (Unity Message)

    private void Awake()
	{
		Centre = transform.position;
		msAll.Add(this);

        // The mover that swings or raises the leaf sits on the same object.
		mIMover = GetComponent<IUsableDoor>();

        // Kept as a behaviour too, so WriteStateToData can tell whether the
        // mover is still there to report whether it is closed.
        mOMoverBehaviour = mIMover as MonoBehaviour;
        if (mIMover != null)
        {
            // Unsubscribed in OnDestroy; the mover may be absent, so both sides check for null.
            mIMover.StateChanged += WriteStateToData;

            // Whether the leaf may close is asked of the level at the moment
            // the door would close.
            mIMover.ClosingBlocked = fClosedLeafBlocked;
        }
    }

    private bool fClosedLeafBlocked()
    {
        UWObject lOData = Data;
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        // Without level data or a loader, nothing blocks the leaf and it may close.
        if (lOData == null || lOLoader == null) { return false; }

        UWMotionHost lOHost = UWMotionHost.Ensure(lOLoader);
        return lOHost != null && lOHost.ClosedDoorBlocked(lOData);
    }

    private void Start()
	{
        // Resolve the lock once the level data can be reached.
        fEnsureLock();

        // Hits, breaking open and state writes all go through the door's Damageable.
        UWDamageable lODamageable = Damageable;
        if (lODamageable != null)
        {
            // Reading Damageable here caches mODamageable, and OnDestroy unsubscribes through that
            // field. If Start never ran, there is nothing to remove.
            lODamageable.Destroyed += fOnDestroyed;

            // Every hit rewrites the door's state into its data.
            lODamageable.Damaged += fOnDamaged;

            // A closed spiked door turns a strike away onto the spike.
            lODamageable.TakesBlowFirst = fTakeBlowOnSpike;
            lODamageable.TakesBlowsWhenBroken = true;
        }
    }

    private void OnDestroy()
	{
		msAll.Remove(this);
        if (mIMover != null) { mIMover.StateChanged -= WriteStateToData; }
        if (mODamageable != null) { mODamageable.Destroyed -= fOnDestroyed; mODamageable.Damaged -= fOnDamaged; }
    }

    #endregion

    #region ObjectInteraction (Instance) implementation

    /// <summary>
    /// The world object this door is, read from the entity info above the leaf.
    /// </summary>
    public UWObject Data
    {
        get
        {
            // Only a found component is kept; a null result is looked up again on the next read.
            if (mOInfo == null) { mOInfo = GetComponentInParent<UWEntityInfo>(); }
            return mOInfo != null ? mOInfo.ObjectData : null;
        }
    }

    /// <summary>The damageable on this door, if it has one.</summary>
    public UWDamageable Damageable
    {
        get
        {
            if (mODamageable == null) { mODamageable = GetComponent<UWDamageable>(); }
            return mODamageable;
        }
    }

	/// <summary>
	/// The lock state of this door, resolved on first use; <see cref="HasLock"/>,
	/// <see cref="IsLocked"/> and <see cref="LockId"/> all read through it.
	/// </summary>
	public UWLockState LockState
	{
		get
		{
			fEnsureLock();
			return mOLock;
		}
	}

	/// <summary>
	/// Creates the lock state once and resolves it against the current level's
	/// masterlist until it reports itself resolved.
	/// </summary>
	private void fEnsureLock()
	{
		// An unresolved lock is retried on every read. For example, before a level is loaded the
		// masterlist is null and resolution waits for a later call.
		if (mOLock != null && mOLock.IsResolved) { return; }

		UWLevelLoader lOLoader = UWScene.LevelLoader;
		List<UWObject> lOList = lOLoader != null && lOLoader.CurrentLevel != null
			? lOLoader.CurrentLevel.Masterlist : null;

		// Created once, so the Changed handler is subscribed only once however often resolution is
		// retried.
		if (mOLock == null)
		{
			mOLock = new UWLockState();
			mOLock.Changed += WriteStateToData;
		}

		mOLock.EnsureResolved(Data, lOList);
	}

	/// <summary>Whether this door carries a lock.</summary>
	public bool HasLock => LockState.HasLock;

	/// <summary>Whether the lock is still turned.</summary>
	public bool IsLocked => LockState.IsLocked;

	/// <summary>
	/// The lock id this door carries.
	/// </summary>
	public int LockId => LockState.LockId;

	/// <summary>
	/// Whether the leaf is shut; false for a door without a mover.
	/// </summary>
	public bool IsClosed => mIMover != null && mIMover.IsClosed;

	/// <summary>Whether this door is in motion — between the two stops rather
	/// than at either.</summary>
	public bool IsMoving => mIMover != null && mIMover.IsMoving;

	/// <summary>Whether the door is heading closed.</summary>
	public bool IsHeadingClosed => mIMover != null && mIMover.IsHeadingClosed;

	/// <summary>Whether the door's data marks it as spiked.</summary>
	public bool IsSpiked =>
		Data != null && UWObjectMechanics.IsDoorSpiked(Data);

    /// <summary>
    /// Use this door: start it moving from wherever it is, fire its trap trigger and,
    /// when it was closed, clear its spike and fire its open trigger.
    /// </summary>
    /// <param name="peOpener">Who opened this door.</param>
    public void Toggle(UWTrapRules.Setter peOpener)
    {
        if (mIMover == null) { return; }

        // The state before this use.
        bool lbWasClosed        = mIMover.IsClosed;
        bool lbWasMoving        = mIMover.IsMoving;
        bool lbHeadingForClosed = mIMover.IsHeadingClosed;

        // The mover decides which way the door now heads.
        mIMover.StartUsingDoor();

        // The trap trigger for the way the door was heading before this use.
        int lTrigger = UWDataImport.UWData.UWGameSession.Current.Game.Traps.
            DoorTriggerMode(lbHeadingForClosed);
        // A negative trigger mode means no trap fires. A door caught mid-motion reports PC as the
        // setter instead of the opener.
        if (lTrigger >= 0 && Data != null)
        {
            UWTriggerSystem.CheckTrapUw2(Data, lTrigger, Data.TileX, Data.TileY,
                UWScene.LevelLoader,
                lbWasMoving ? UWDataImport.UWData.UWTrapRules.Setter.PC : peOpener,
                0);
        }

        // A door opening from closed clears its spike.
        if (!lbWasClosed) { return; }

        UWObject lODoor = Data;
        UWDataImport.UWData.UWDoorRules.ClearSpike(lODoor);
        if (UWGameRun.IsSecondGame) { return; }          // only the first game fires the open trigger here

        UWTriggerSystem.TryFireOpenTrigger(lODoor, UWScene.LevelLoader, UWScene.Interaction, peOpener);
    }

    /// <summary>Open the door when its rules say an open acts on its current heading.</summary>
	public void Open(UWDataImport.UWData.UWTrapRules.Setter peOpener)
	{
		// Open and Close both go through Toggle, so they fire the same triggers and clear the
		// spike as a direct use would.
		if (UWDataImport.UWData.UWDoorRules.OpenActs(IsHeadingClosed)) { Toggle(peOpener); }
	}

	/// <summary>Close the door when its rules say a close acts on its current heading.</summary>
	public void Close()
	{
		if (UWDataImport.UWData.UWDoorRules.CloseActs(IsHeadingClosed)) { Toggle(UWDataImport.UWData.UWTrapRules.Setter.PC); }
	}

	/// <summary>
	/// Unlock the door.
	/// </summary>
	public void Unlock()
	{
		LockState.Unlock();
	}

	/// <summary>
	/// Remove this door's lock outright.
	/// </summary>
	public void RemoveLock()
	{
		LockState.RemoveLock();
	}

	/// <summary>Put a lock made from the given template on this door, removing
	/// any lock it already carries.</summary>
	public void ReplaceLock(UWObject pOTemplate)
	{
		UWLockState lOLock = LockState;
		// The old lock is removed before the template is applied, so a replaced lock never keeps
		// the previous one's state.
		if (lOLock.HasLock) { lOLock.RemoveLock(); }
		lOLock.ApplyLock(pOTemplate);
	}

	/// <summary>Break the door open when its rules allow it, and remove its lock.</summary>
	public void BurstOpen()
	{
		if (UWDataImport.UWData.UWDoorRules.BurstOpens(IsClosed)) { Toggle(UWDataImport.UWData.UWTrapRules.Setter.PC); }
		// The lock comes off even when the rules keep the door shut.
		RemoveLock();
	}

    /// <summary>
    /// Damage the door's spike; true when the spike took the hit.
    /// </summary>
    public bool TryDamageSpike(int piDamage)
    {
        UWObject lOData = Data;
        return lOData != null &&
            UWItemApplications.TryDamageDoorSpike(lOData, IsClosed, piDamage);
    }

    /// <summary>
    /// A strike on the door is taken by its spike first; returning true takes
    /// the strike for this door.
    /// </summary>
    private bool fTakeBlowOnSpike(int piDamage, int piDamageType)
    {
        return TryDamageSpike(piDamage);
    }

    /// <summary>The door is beaten all the way down: it bursts open.</summary>
    private void fOnDestroyed(UWDamageable pODamageable)
    {
        BurstOpen();
    }

    /// <summary>Every hit rewrites the door's state into its data.</summary>
    private void fOnDamaged(UWDamageable pODamageable)
    {
        WriteStateToData();
    }

    /// <summary>
    /// Write the door's open state, health and lock into its world object.
    /// </summary>
    public void WriteStateToData()
    {
        if (mbWriting) { return; }

        UWObject lOData = Data;
        if (lOData == null) { return; }

        // The lock first, so a fresh door reads as locked this pass rather than on the next one.
        fEnsureLock();

        UWLevelLoader lOLoader = UWScene.LevelLoader;
        UWDamageable lODamageable = Damageable;

        // The mover's state is only read once it exists and has started.
        bool lbMover = mIMover != null && mOMoverBehaviour != null && mOMoverBehaviour.didStart;
        mbWriting = true;
        // The finally clears the guard even if the capture throws. Otherwise every later write
        // would be skipped.
        try
        {
            UWWorldCapture.CaptureDoor(lOLoader != null ? lOLoader.CurrentLevel : null,
                                       lOData,
                                       lbMover,
                                       lbMover && !mIMover.IsClosed,
                                       lODamageable != null,
                                       lODamageable != null ? lODamageable.CurrentHealth : 0,
                                       lODamageable != null ? lODamageable.InitialHealth : 0,
                                       mOLock);
        }
        finally { mbWriting = false; }
    }

    #endregion

    /// <summary>
    /// The lock an interaction aimed at the target is aimed at: the lock of the
    /// door the target belongs to, or otherwise a container lock found in the
    /// level's masterlist.
    /// </summary>
    public static void ResolveLockTarget(UWEntityInfo pOTarget, UWLevel pOLevel,
        out UWLockState pODoorLock, out UWObject pOContainerLock)
    {
        pODoorLock = null;
        pOContainerLock = null;
        if (pOTarget == null) { return; }

        // GetComponentInParent also checks the target's own object. A door lock wins, and the
        // masterlist is searched only when no door is found.
        UWDoor lODoor = pOTarget.GetComponentInParent<UWDoor>();
        if (lODoor != null)
        {
            // The door resolves its own lock before handing it out.
            pODoorLock = lODoor.LockState;
            return;
        }

        if (pOLevel != null)
        {
            // With no level, both outputs stay null.
            pOContainerLock = UWLockRules.FindContainerLock(pOTarget.ObjectData, pOLevel.Masterlist);
        }
    }
}
