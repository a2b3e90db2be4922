using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Sounds of shutting doors, gathered each frame and played in start order:
/// the rules pick which sound now, and the rest wait a short delay before
/// they get their turn.
/// </summary>
public sealed class UWDoorShutSounds : MonoBehaviour
{
    /// <summary>The next start order for a shutting door.</summary>
    public static int NextStartOrder() => ++msStarted;

    /// <summary>Queue a shutting door's sound; it is played from LateUpdate.</summary>
    public static void Request(int piEffect, Vector3 pOAt, int piStartOrder)
    {
        // The null test uses Unity's overloaded equality, so a destroyed instance is replaced on
        // the next request.
        if (msInstance == null)
        {
            msInstance = new GameObject("UW Door Shut Sounds").AddComponent<UWDoorShutSounds>();
        }

        msInstance.mOAsked.Add(new Shut
        {
            Effect = piEffect,
            At = pOAt,
            Order = piStartOrder
        });
    }

    private void LateUpdate()
    {
        if (mOWaiting.Count > 0 && Time.time >= mfWaitUntil)
        {
            // The list is swapped out first because fStep appends its leftovers to mOWaiting.
            List<Shut> lOAgain = mOWaiting;
            mOWaiting = new List<Shut>();
            fStep(lOAgain);
        }

        if (mOAsked.Count == 0) { return; }

        List<Shut> lORequests = new List<Shut>(mOAsked);
        mOAsked.Clear();
        // Only fresh requests are sorted by start order. Waiting ones are stepped again in the
        // order they were queued.
        lORequests.Sort((pOA, pOB) => pOA.Order.CompareTo(pOB.Order));
        fStep(lORequests);
    }

    /// <summary>One pass over the gathered shuts: the ones the rules pick play
    /// now and the others wait.</summary>
    private void fStep(List<Shut> pOStep)
    {
        // mONow and mOLeft hold indices into pOStep.
        UWAnimListRules.EndInOneStep(pOStep.Count, mONow, mOLeft);

        foreach (int liLeader in mONow)
        {
            UWAudioService.PlayEffectAt(pOStep[liLeader].Effect, pOStep[liLeader].At);
        }

        if (mOLeft.Count == 0) { return; }

        foreach (int liWaiting in mOLeft) { mOWaiting.Add(pOStep[liWaiting]); }

        // 250 ms before the waiting ones get their turn.
        mfWaitUntil = Time.time + 0.25f;
    }

    private static int msStarted;
    private static UWDoorShutSounds msInstance;

    private float mfWaitUntil;
    private readonly List<Shut> mOAsked = new List<Shut>();
    private List<Shut> mOWaiting = new List<Shut>();
    private readonly List<int> mONow = new List<int>();
    private readonly List<int> mOLeft = new List<int>();

    private struct Shut
    {
        public int Effect;
        public Vector3 At;
        public int Order;
    }
}
