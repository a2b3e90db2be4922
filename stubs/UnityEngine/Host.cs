// The engine's stand-in: the frame loop and scene the player drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine.Host
{
    /// <summary>
    /// What the host calls: it builds the scene between BeginSceneBuild and EndSceneBuild, runs
    /// frames with RunFrame, reloads the scene when SceneLoadRequested, and stops on QuitRequested.
    /// </summary>
    public static class Engine
    {
        static readonly List<GameObject> msORoots = new List<GameObject>();
        static readonly List<MonoBehaviour> msOBehaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> msOPendingAwake = new List<MonoBehaviour>();
        static readonly List<Coroutine> msOCoroutines = new List<Coroutine>();
        static readonly List<(Object Target, double At)> msODestroyQueue = new List<(Object, double)>();
        static readonly List<(AsyncOperation Operation, Func<bool> IsDone)> msOOperations = new List<(AsyncOperation, Func<bool>)>();
        static readonly List<string> msOShots = new List<string>();
        static readonly Dictionary<Type, MethodInfo[]> msOMessageMethods = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<Type, int> msOOrders = new Dictionary<Type, int>();
        internal static readonly Stopwatch msORealtime = Stopwatch.StartNew();
        static bool msbBuilding;
        static bool msbQuit;
        static int msiRequestedScene = -1;

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested => msbQuit;

        /// <summary>True when SceneManager.LoadScene asked for the scene to be loaded again.</summary>
        public static bool SceneLoadRequested => msiRequestedScene >= 0;

        /// <summary>The screen size in pixels.</summary>
        public static void SetScreenSize(int width, int height)
        {
            Screen.msiWidth = Math.Max(1, width);
            Screen.msiHeight = Math.Max(1, height);
        }

        /// <summary>Whether the window has the focus; raises Application.focusChanged on a change.</summary>
        public static void SetFocus(bool focused)
        {
            if (Application.msbFocused == focused) return;
            Application.msbFocused = focused;
            Application.fRaiseFocus(focused);
            fSend(lO => lO.mOMessages.OnApplicationFocus, false, lF => ((Action<bool>)lF)(focused));
        }

        /// <summary>Until EndSceneBuild, added behaviours wait for their Awake, as objects loaded from a scene do.</summary>
        public static void BeginSceneBuild() { msbBuilding = true; }

        /// <summary>Awakes and enables what was added since BeginSceneBuild, in execution order.</summary>
        public static void EndSceneBuild()
        {
            msbBuilding = false;
            // Grouped by execution order; within one order, in the order of creation.
            SortedDictionary<int, List<MonoBehaviour>> lOByOrder = new SortedDictionary<int, List<MonoBehaviour>>();
            foreach (MonoBehaviour lO in msOPendingAwake)
            {
                if (!lOByOrder.TryGetValue(lO.miOrder, out List<MonoBehaviour> lOGroup)) lOByOrder[lO.miOrder] = lOGroup = new List<MonoBehaviour>();
                lOGroup.Add(lO);
            }
            msOPendingAwake.Clear();
            foreach (List<MonoBehaviour> lOGroup in lOByOrder.Values)
            {
                foreach (MonoBehaviour lO in lOGroup)
                {
                    if (lO.mbDestroyed || lO.mbAwoken || !lO.gameObject.activeInHierarchy) continue;
                    fAwake(lO);
                    if (lO.enabled && !lO.mbDestroyed && lO.gameObject.activeInHierarchy) fEnable(lO);
                }
            }
        }

        /// <summary>One frame: time, input, Start, Update, coroutines, LateUpdate, destruction, end of frame.</summary>
        public static void RunFrame(float deltaSeconds)
        {
            Time.fAdvance(deltaSeconds);
            Application.msiMainThread = Environment.CurrentManagedThreadId;
            Application.fRaiseOtherThreadLogs();
            UnityEngine.InputSystem.InputSystem.fUpdate();
            fPollOperations();
            fRunStarts();
            // FixedUpdate goes out exactly once per frame, just before Update, with no fixed time
            // step. Unity instead runs FixedUpdate on its fixed timestep, so it can run zero, one
            // or several times in a frame.
            fSend(lO => lO.mOMessages.FixedUpdate, true, lF => ((Action)lF)());
            fSend(lO => lO.mOMessages.Update, true, lF => ((Action)lF)());
            fResumeCoroutines(false);
            fSend(lO => lO.mOMessages.LateUpdate, true, lF => ((Action)lF)());
            fProcessDestroyQueue();
            if (msOShots.Count > 0)
            {
                string[] laShots = msOShots.ToArray();
                msOShots.Clear();
                foreach (string lsShot in laShots) ScreenCapture.fWrite(lsShot);
            }
            // Coroutines waiting on WaitForEndOfFrame resume here, after LateUpdate, the destroy
            // queue and the screenshot writes, with no rendering before them. In Unity they resume
            // only after every camera and the GUI have rendered the frame.
            fResumeCoroutines(true);
            fProcessDestroyQueue();
            fCompact();
        }

        /// <summary>Ends every object that DontDestroyOnLoad does not keep and clears the request.</summary>
        public static void UnloadScene()
        {
            msiRequestedScene = -1;
            foreach (GameObject lO in msORoots.ToArray())
            {
                if (!lO.mbKept && !lO.mbDestroyed) fDestroyGameObject(lO);
            }
            msODestroyQueue.RemoveAll(lE => lE.Target.mbDestroyed);
        }

        /// <summary>Raises Application.quitting and OnApplicationQuit, then ends every object.</summary>
        public static void Shutdown()
        {
            fSend(lO => lO.mOMessages.OnApplicationQuit, false, lF => ((Action)lF)());
            Application.fRaiseQuitting();
            foreach (GameObject lO in msORoots.ToArray())
            {
                if (!lO.mbDestroyed) fDestroyGameObject(lO);
            }
        }

        internal static void fRequestQuit() { msbQuit = true; }
        internal static void fRequestScene(int piIndex) { msiRequestedScene = Math.Max(0, piIndex); }
        internal static void fQueueShot(string psPath) { msOShots.Add(psPath); }

        internal static List<GameObject> fRoots() => msORoots;
        internal static void fAddRoot(GameObject pO) { msORoots.Add(pO); }
        internal static void fRemoveRoot(GameObject pO)
        {
            // Searched from the end: the root just made is the one most often parented.
            int liAt = msORoots.LastIndexOf(pO);
            if (liAt >= 0) msORoots.RemoveAt(liAt);
        }

        internal static void fLogException(Exception pOException)
        {
            Debug.fWrite(LogType.Exception, pOException.GetType().Name + ": " + pOException.Message, pOException.StackTrace ?? string.Empty);
        }

        // ---- messages ----

        internal sealed class Messages
        {
            public Delegate Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationFocus;
        }

        static readonly string[] msaMessageNames =
        {
            "Awake", "OnEnable", "Start", "Update", "LateUpdate", "FixedUpdate", "OnDisable", "OnDestroy", "OnApplicationQuit", "OnApplicationFocus"
        };

        static MethodInfo[] fMessageMethods(Type pType)
        {
            if (msOMessageMethods.TryGetValue(pType, out MethodInfo[] laFound)) return laFound;
            laFound = new MethodInfo[msaMessageNames.Length];
            for (int i = 0; i < msaMessageNames.Length; i++)
            {
                Type[] laArgs = msaMessageNames[i] == "OnApplicationFocus" ? new[] { typeof(bool) } : Type.EmptyTypes;
                for (Type lT = pType; lT != null && lT != typeof(MonoBehaviour); lT = lT.BaseType)
                {
                    MethodInfo lOMethod = lT.GetMethod(msaMessageNames[i],
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, laArgs, null);
                    if (lOMethod != null && !lOMethod.IsAbstract && !lOMethod.ContainsGenericParameters)
                    {
                        laFound[i] = lOMethod;
                        break;
                    }
                }
            }
            msOMessageMethods[pType] = laFound;
            return laFound;
        }

        static Delegate fBind(MonoBehaviour pO, MethodInfo pOMethod)
        {
            if (pOMethod == null) return null;
            ParameterInfo[] laParams = pOMethod.GetParameters();
            if (laParams.Length == 1) return Delegate.CreateDelegate(typeof(Action<bool>), pO, pOMethod);
            if (pOMethod.ReturnType == typeof(IEnumerator)) return Delegate.CreateDelegate(typeof(Func<IEnumerator>), pO, pOMethod);
            if (pOMethod.ReturnType != typeof(void)) return null;
            return Delegate.CreateDelegate(typeof(Action), pO, pOMethod);
        }

        static int fOrderOf(Type pType)
        {
            if (msOOrders.TryGetValue(pType, out int liOrder)) return liOrder;
            DefaultExecutionOrder lOAttribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(pType, typeof(DefaultExecutionOrder), true);
            liOrder = lOAttribute != null ? lOAttribute.order : 0;
            msOOrders[pType] = liOrder;
            return liOrder;
        }

        static void fCall(MonoBehaviour pO, Delegate pF)
        {
            if (pF == null) return;
            try
            {
                if (pF is Action lF) lF();
                else if (pF is Func<IEnumerator> lFRoutine)
                {
                    IEnumerator lORoutine = lFRoutine();
                    if (lORoutine != null) pO.StartCoroutine(lORoutine);
                }
            }
            catch (Exception lOException)
            {
                fLogException(lOException);
            }
        }

        static void fSend(Func<MonoBehaviour, Delegate> pFPick, bool pbNeedsStart, Action<Delegate> pFCall)
        {
            foreach (MonoBehaviour lO in msOBehaviours.ToArray())
            {
                if (lO.mbDestroyed || !lO.mbAwoken || pbNeedsStart && !lO.mbStarted) continue;
                Delegate lF = pFPick(lO);
                if (lF == null || !lO.enabled || !lO.gameObject.activeInHierarchy) continue;
                try { pFCall(lF); }
                catch (Exception lOException) { fLogException(lOException); }
            }
        }

        internal static void fAdded(MonoBehaviour pO)
        {
            MethodInfo[] laMethods = fMessageMethods(pO.GetType());
            pO.mOMessages = new Messages
            {
                Awake = fBind(pO, laMethods[0]),
                OnEnable = fBind(pO, laMethods[1]),
                Start = fBind(pO, laMethods[2]),
                Update = fBind(pO, laMethods[3]),
                LateUpdate = fBind(pO, laMethods[4]),
                FixedUpdate = fBind(pO, laMethods[5]),
                OnDisable = fBind(pO, laMethods[6]),
                OnDestroy = fBind(pO, laMethods[7]),
                OnApplicationQuit = fBind(pO, laMethods[8]),
                OnApplicationFocus = fBind(pO, laMethods[9]),
            };
            pO.miOrder = fOrderOf(pO.GetType());
            // Inserted after every behaviour of the same or a lower order.
            int liLow = 0, liHigh = msOBehaviours.Count;
            while (liLow < liHigh)
            {
                int liMid = (liLow + liHigh) / 2;
                if (msOBehaviours[liMid].miOrder <= pO.miOrder) liLow = liMid + 1; else liHigh = liMid;
            }
            msOBehaviours.Insert(liLow, pO);
            if (msbBuilding)
            {
                msOPendingAwake.Add(pO);
                return;
            }
            if (!pO.gameObject.activeInHierarchy) return;
            fAwake(pO);
            if (pO.enabled && !pO.mbDestroyed && pO.gameObject.activeInHierarchy) fEnable(pO);
        }

        static void fAwake(MonoBehaviour pO)
        {
            if (pO.mbAwoken) return;
            pO.mbAwoken = true;
            fCall(pO, pO.mOMessages.Awake);
        }

        static void fEnable(MonoBehaviour pO)
        {
            if (pO.mbEnableCalled || pO.mbDestroyed) return;
            pO.mbEnableCalled = true;
            fCall(pO, pO.mOMessages.OnEnable);
        }

        static void fDisable(MonoBehaviour pO)
        {
            if (!pO.mbEnableCalled) return;
            pO.mbEnableCalled = false;
            fCall(pO, pO.mOMessages.OnDisable);
        }

        internal static void fEnabledChanged(MonoBehaviour pO)
        {
            if (!pO.mbAwoken || pO.mbDestroyed || pO.gameObject == null || !pO.gameObject.activeInHierarchy) return;
            if (pO.enabled) fEnable(pO); else fDisable(pO);
        }

        /// <summary>The objects of a subtree, parents first; a child that is itself off is left out with its subtree.</summary>
        static List<GameObject> fSubtree(GameObject pORoot, bool pbSkipInactiveChildren)
        {
            List<GameObject> lOList = new List<GameObject>();
            Stack<Transform> lOStack = new Stack<Transform>();
            lOStack.Push(pORoot.transform);
            while (lOStack.Count > 0)
            {
                Transform lT = lOStack.Pop();
                if (pbSkipInactiveChildren && lT.gameObject != pORoot && !lT.gameObject.mbActiveSelf) continue;
                lOList.Add(lT.gameObject);
                for (int i = lT.mOChildren.Count - 1; i >= 0; i--) lOStack.Push(lT.mOChildren[i]);
            }
            return lOList;
        }

        internal static void fHierarchyActiveChanged(GameObject pO, bool pbActive)
        {
            foreach (GameObject lOObject in fSubtree(pO, true))
            {
                foreach (Component lOComponent in lOObject.mOComponents.ToArray())
                {
                    if (!(lOComponent is MonoBehaviour lO) || lO.mbDestroyed) continue;
                    if (msbBuilding && msOPendingAwake.Contains(lO)) continue;
                    if (pbActive)
                    {
                        if (!lOObject.activeInHierarchy) break;
                        fAwake(lO);
                        if (lO.enabled && lOObject.activeInHierarchy) fEnable(lO);
                    }
                    else
                    {
                        fDisable(lO);
                        lO.StopAllCoroutines();
                    }
                }
            }
        }

        internal static void fDestroyGameObject(GameObject pO)
        {
            if (pO.mbDestroyed || pO.mbDying) return;
            pO.mbDying = true;
            List<GameObject> lOAll = fSubtree(pO, false);
            foreach (GameObject lOObject in lOAll)
            {
                foreach (Component lOComponent in lOObject.mOComponents.ToArray())
                {
                    if (lOComponent is MonoBehaviour lO && !lO.mbDestroyed)
                    {
                        fDisable(lO);
                        lO.StopAllCoroutines();
                    }
                }
            }
            foreach (GameObject lOObject in lOAll)
            {
                foreach (Component lOComponent in lOObject.mOComponents.ToArray())
                {
                    if (lOComponent is MonoBehaviour lO && !lO.mbDestroyed && lO.mbAwoken)
                        fCall(lO, lO.mOMessages.OnDestroy);
                }
            }
            Transform lOParent = pO.transform.mOParent;
            if (lOParent != null) lOParent.mOChildren.Remove(pO.transform);
            else fRemoveRoot(pO);
            foreach (GameObject lOObject in lOAll)
            {
                foreach (Component lOComponent in lOObject.mOComponents) lOComponent.fMarkDestroyed();
                lOObject.fMarkDestroyed();
            }
        }

        internal static void fDestroyComponent(Component pO)
        {
            if (pO.mbDestroyed || pO.mbDying) return;
            pO.mbDying = true;
            if (pO is MonoBehaviour lO)
            {
                fDisable(lO);
                lO.StopAllCoroutines();
                if (lO.mbAwoken) fCall(lO, lO.mOMessages.OnDestroy);
            }
            pO.gameObject?.mOComponents.Remove(pO);
            pO.fMarkDestroyed();
        }

        internal static void QueueDestroy(Object pO, float pfDelay)
        {
            msODestroyQueue.Add((pO, Time.timeAsDouble + Math.Max(0f, pfDelay)));
        }

        static void fProcessDestroyQueue()
        {
            if (msODestroyQueue.Count == 0) return;
            double ldNow = Time.timeAsDouble;
            List<Object> lODue = new List<Object>();
            for (int i = 0; i < msODestroyQueue.Count; i++)
            {
                if (msODestroyQueue[i].At <= ldNow)
                {
                    lODue.Add(msODestroyQueue[i].Target);
                    msODestroyQueue.RemoveAt(i);
                    i--;
                }
            }
            foreach (Object lO in lODue)
            {
                if (!lO.mbDestroyed) lO.fDestroyNow();
            }
        }

        static void fRunStarts()
        {
            // Starts can add behaviours that start in the same pass; a few passes settle it.
            for (int liPass = 0; liPass < 8; liPass++)
            {
                bool lbAny = false;
                foreach (MonoBehaviour lO in msOBehaviours.ToArray())
                {
                    if (lO.mbStarted || lO.mbDestroyed || !lO.mbAwoken || !lO.enabled || !lO.gameObject.activeInHierarchy) continue;
                    lO.mbStarted = true;
                    lbAny = true;
                    fCall(lO, lO.mOMessages.Start);
                }
                if (!lbAny) break;
            }
        }

        static void fCompact()
        {
            msOBehaviours.RemoveAll(lO => lO.mbDestroyed);
            msOCoroutines.RemoveAll(lO => lO.mbDone);
        }

        // ---- coroutines ----

        internal static void fStartCoroutine(Coroutine pO)
        {
            msOCoroutines.Add(pO);
            fStep(pO);
        }

        static void fStep(Coroutine pO)
        {
            while (!pO.mbDone)
            {
                IEnumerator lOTop = pO.mOStack.Peek();
                bool lbMore;
                try
                {
                    lbMore = lOTop.MoveNext();
                }
                catch (Exception lOException)
                {
                    fLogException(lOException);
                    fFinish(pO);
                    return;
                }
                if (pO.mbDone) return;
                if (!lbMore)
                {
                    pO.mOStack.Pop();
                    if (pO.mOStack.Count == 0)
                    {
                        fFinish(pO);
                        return;
                    }
                    continue;
                }
                object lOCurrent = lOTop.Current;
                if (lOCurrent is IEnumerator lONested)
                {
                    pO.mOStack.Push(lONested);
                    continue;
                }
                pO.mOWait = lOCurrent;
                pO.miYieldFrame = Time.frameCount;
                if (lOCurrent is WaitForSeconds lOSeconds) pO.mdWaitUntil = Time.timeAsDouble + lOSeconds.mfSeconds;
                else if (lOCurrent is WaitForSecondsRealtime lOReal) pO.mdWaitUntil = Time.realtimeSinceStartupAsDouble + lOReal.mfSeconds;
                return;
            }
        }

        static void fFinish(Coroutine pO)
        {
            pO.fStop();
            pO.mOOwner.mOCoroutines.Remove(pO);
        }

        static bool fReady(Coroutine pO, bool pbEndOfFrame)
        {
            object lOWait = pO.mOWait;
            if (lOWait is WaitForEndOfFrame) return pbEndOfFrame;
            if (pbEndOfFrame) return false;
            if (lOWait is Coroutine lOOther) return lOOther.mbDone;
            if (lOWait is AsyncOperation lOOperation) return lOOperation.isDone;
            if (pO.miYieldFrame >= Time.frameCount) return false;
            if (lOWait is WaitForSeconds) return Time.timeAsDouble >= pO.mdWaitUntil;
            if (lOWait is WaitForSecondsRealtime) return Time.realtimeSinceStartupAsDouble >= pO.mdWaitUntil;
            return true;
        }

        static void fResumeCoroutines(bool pbEndOfFrame)
        {
            foreach (Coroutine lO in msOCoroutines.ToArray())
            {
                if (lO.mbDone) continue;
                if (lO.mOOwner.mbDestroyed)
                {
                    fFinish(lO);
                    continue;
                }
                if (fReady(lO, pbEndOfFrame)) fStep(lO);
            }
        }

        // ---- operations that finish on another thread and report on the frame ----

        internal static void fTrack(AsyncOperation pO, Func<bool> pFIsDone) { msOOperations.Add((pO, pFIsDone)); }

        static void fPollOperations()
        {
            for (int i = 0; i < msOOperations.Count; i++)
            {
                if (!msOOperations[i].IsDone()) continue;
                AsyncOperation lO = msOOperations[i].Operation;
                msOOperations.RemoveAt(i);
                i--;
                try { lO.fFinish(); }
                catch (Exception lOException) { fLogException(lOException); }
            }
        }
    }
}
