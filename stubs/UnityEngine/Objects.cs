// The engine's stand-in: objects, components, behaviours, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Host;

namespace UnityEngine
{
    public class Object
    {
        static int msiNextId;
        static readonly LinkedList<Object> msOLive = new LinkedList<Object>();

        readonly int miId;
        readonly LinkedListNode<Object> mONode;
        string msName = string.Empty;
        internal bool mbDestroyed;
        internal bool mbDying;

        public Object()
        {
            miId = ++msiNextId;
            mONode = msOLive.AddLast(this);
        }

        public string name
        {
            get { return fGetName(); }
            set { fSetName(value); }
        }
        internal virtual string fGetName() => msName;
        internal virtual void fSetName(string value) { msName = value ?? string.Empty; }

        /// <summary>Ends the object at the end of the frame (or after t seconds).</summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.mbDestroyed) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            Engine.QueueDestroy(obj, t);
        }
        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        /// <summary>Ends the object at once.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.mbDestroyed) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            obj.fDestroyNow();
        }

        internal virtual void fDestroyNow() { fMarkDestroyed(); }

        internal void fMarkDestroyed()
        {
            if (mbDestroyed) return;
            mbDestroyed = true;
            if (mONode.List != null) msOLive.Remove(mONode);
        }

        /// <summary>Keeps a root object (or a component's root object) across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject lOObject = target as GameObject ?? (target as Component)?.gameObject;
            if (lOObject == null) return;
            if (lOObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            lOObject.mbKept = true;
        }

        internal static IEnumerable<Object> fLive()
        {
            Object[] laSnapshot = new Object[msOLive.Count];
            msOLive.CopyTo(laSnapshot, 0);
            return laSnapshot;
        }

        internal static T[] fFindAll<T>(bool pbActiveOnly) where T : Object
        {
            List<T> lOFound = new List<T>();
            foreach (Object lO in fLive())
            {
                if (!(lO is T lOT) || lO.mbDestroyed) continue;
                if (pbActiveOnly)
                {
                    if (lO is Component lOComponent && (lOComponent.gameObject == null || !lOComponent.gameObject.activeInHierarchy)) continue;
                    if (lO is GameObject lOGo && !lOGo.activeInHierarchy) continue;
                }
                lOFound.Add(lOT);
            }
            return lOFound.ToArray();
        }

        public static T[] FindObjectsByType<T>() where T : Object => fFindAll<T>(true);
        public static T FindFirstObjectByType<T>() where T : Object
        {
            T[] la = fFindAll<T>(true);
            return la.Length > 0 ? la[0] : null;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool lbXNull = x is null || x.mbDestroyed;
            bool lbYNull = y is null || y.mbDestroyed;
            if (lbXNull || lbYNull) return lbXNull && lbYNull;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !(exists is null) && !exists.mbDestroyed;

        public override bool Equals(object other)
        {
            if (other is null) return mbDestroyed;
            return other is Object lO && this == lO;
        }
        public override int GetHashCode() => miId;
        public override string ToString() => (mbDestroyed ? "null" : name) + " (" + GetType().FullName + ")";
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public sealed class GameObject : Object
    {
        internal Transform mOTransform;
        internal readonly List<Component> mOComponents = new List<Component>();
        internal bool mbActiveSelf = true;
        internal bool mbKept;
        string msTag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            base.fSetName(name);
            mOTransform = new Transform();
            mOTransform.fAttach(this);
            mOComponents.Add(mOTransform);
            Engine.fAddRoot(this);
            if (components == null) return;
            foreach (Type lType in components)
            {
                if (lType == typeof(Transform)) continue;
                AddComponent(lType);
            }
        }

        public Transform transform => mOTransform;
        /// <summary>
        /// Any integer is accepted as a layer here. Unity allows only layers 0 through 31 and logs
        /// an error for anything outside that range.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, and null or empty becomes "Untagged".
        /// Unity throws when the tag is not defined in the project's tag manager.
        /// </summary>
        public string tag
        {
            get { return msTag; }
            set { msTag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }
        internal bool CompareTag(string tag) => msTag == tag;

        public bool activeSelf => mbActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (mbDestroyed) return false;
                for (Transform lT = mOTransform; lT != null; lT = lT.mOParent)
                    if (!lT.mOGameObject.mbActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (mbActiveSelf == value || mbDestroyed) return;
            bool lbWas = activeInHierarchy;
            mbActiveSelf = value;
            bool lbNow = activeInHierarchy;
            if (lbWas != lbNow) Engine.fHierarchyActiveChanged(this, lbNow);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (mbDestroyed) throw new InvalidOperationException("The GameObject has been destroyed.");
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a component that can be added.");
                return null;
            }
            if (componentType == typeof(RectTransform))
            {
                return fEnsureRectTransform();
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return mOTransform;
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                foreach (Component lOExisting in mOComponents)
                {
                    if (lOExisting.GetType() == componentType)
                    {
                        Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added.");
                        return null;
                    }
                }
            }
            foreach (RequireComponent lORequire in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type lTRequired in new[] { lORequire.m_Type0, lORequire.m_Type1, lORequire.m_Type2 })
                {
                    if (lTRequired == null) continue;
                    if (lTRequired == typeof(RectTransform)) { fEnsureRectTransform(); continue; }
                    if (GetComponent(lTRequired) == null) AddComponent(lTRequired);
                }
            }
            Component lOComponent = (Component)Activator.CreateInstance(componentType, true);
            lOComponent.fAttach(this);
            mOComponents.Add(lOComponent);
            if (lOComponent is MonoBehaviour lOBehaviour) Engine.fAdded(lOBehaviour);
            return lOComponent;
        }

        RectTransform fEnsureRectTransform()
        {
            if (mOTransform is RectTransform lORect) return lORect;
            RectTransform lONew = new RectTransform();
            lONew.fAttach(this);
            lONew.fTakeOver(mOTransform);
            int liIndex = mOComponents.IndexOf(mOTransform);
            mOComponents[liIndex] = lONew;
            Transform lOOld = mOTransform;
            mOTransform = lONew;
            lOOld.fMarkDestroyed();
            return lONew;
        }

        public T GetComponent<T>()
        {
            foreach (Component lO in mOComponents)
                if (!lO.mbDestroyed && lO is T lOT) return lOT;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component lO in mOComponents)
                if (!lO.mbDestroyed && type.IsInstanceOfType(lO)) return lO;
            return null;
        }

        internal T[] GetComponents<T>()
        {
            List<T> lO = new List<T>();
            foreach (Component lOC in mOComponents)
                if (!lOC.mbDestroyed && lOC is T lOT) lO.Add(lOT);
            return lO.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            T lOFound = GetComponent<T>();
            if (lOFound != null) return lOFound;
            foreach (Transform lOChild in mOTransform.mOChildren.ToArray())
            {
                lOFound = lOChild.mOGameObject.GetComponentInChildren<T>(includeInactive);
                if (lOFound != null) return lOFound;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> lOFound = new List<T>();
            fCollectInChildren(lOFound, includeInactive);
            return lOFound.ToArray();
        }

        void fCollectInChildren<T>(List<T> pOFound, bool pbIncludeInactive)
        {
            if (!pbIncludeInactive && !activeInHierarchy) return;
            pOFound.AddRange(GetComponents<T>());
            foreach (Transform lOChild in mOTransform.mOChildren.ToArray())
                lOChild.mOGameObject.fCollectInChildren(pOFound, pbIncludeInactive);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform lT = mOTransform; lT != null; lT = lT.mOParent)
            {
                GameObject lOGo = lT.mOGameObject;
                if (!includeInactive && !lOGo.activeInHierarchy) continue;
                T lOFound = lOGo.GetComponent<T>();
                if (lOFound != null) return lOFound;
            }
            return default;
        }

        /// <summary>
        /// Only an exact match of the whole name is found here. Unity also takes a path with '/'
        /// separators and walks down the hierarchy to the named child.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (Object lO in fLive())
                if (lO is GameObject lOGo && !lOGo.mbDestroyed && lOGo.activeInHierarchy && lOGo.name == name) return lOGo;
            return null;
        }

        internal override void fDestroyNow() { Engine.fDestroyGameObject(this); }
    }

    public class Component : Object
    {
        internal GameObject mOGameObject;

        internal virtual void fAttach(GameObject pOGameObject) { mOGameObject = pOGameObject; }

        public GameObject gameObject => mOGameObject;
        public Transform transform => mOGameObject?.mOTransform;
        public string tag
        {
            get { return mOGameObject.tag; }
            set { mOGameObject.tag = value; }
        }
        internal bool CompareTag(string tag) => mOGameObject.CompareTag(tag);

        internal override string fGetName() => mOGameObject != null ? mOGameObject.name : base.fGetName();
        internal override void fSetName(string value)
        {
            if (mOGameObject != null) mOGameObject.name = value; else base.fSetName(value);
        }

        public T GetComponent<T>() => mOGameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => mOGameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => mOGameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => mOGameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => mOGameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => mOGameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => mOGameObject.GetComponentInParent<T>(includeInactive);

        internal override void fDestroyNow() { Engine.fDestroyComponent(this); }
    }

    public class Behaviour : Component
    {
        bool mbEnabled = true;

        public bool enabled
        {
            get { return mbEnabled; }
            set
            {
                if (mbEnabled == value) return;
                mbEnabled = value;
                if (this is MonoBehaviour lOBehaviour) Engine.fEnabledChanged(lOBehaviour);
            }
        }

        public bool isActiveAndEnabled => !mbDestroyed && mbEnabled && mOGameObject != null && mOGameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mbAwoken;
        internal bool mbStarted;
        internal bool mbEnableCalled;
        internal int miOrder;
        internal Engine.Messages mOMessages;
        internal readonly List<Coroutine> mOCoroutines = new List<Coroutine>();

        public bool didStart => mbStarted;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (mbDestroyed || mOGameObject == null || !mOGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine lO = new Coroutine(this, routine);
            mOCoroutines.Add(lO);
            Engine.fStartCoroutine(lO);
            return lO;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.fStop();
            mOCoroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine lO in mOCoroutines.ToArray())
                if (lO.mORoot == routine) StopCoroutine(lO);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine lO in mOCoroutines.ToArray()) lO.fStop();
            mOCoroutines.Clear();
        }
    }

    /// <summary>Base of what a coroutine yields.</summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour mOOwner;
        internal readonly IEnumerator mORoot;
        internal readonly Stack<IEnumerator> mOStack = new Stack<IEnumerator>();
        internal object mOWait;
        internal double mdWaitUntil;
        internal int miYieldFrame;
        internal bool mbDone;

        internal Coroutine(MonoBehaviour pOOwner, IEnumerator pORoutine)
        {
            mOOwner = pOOwner;
            mORoot = pORoutine;
            mOStack.Push(pORoutine);
        }

        internal void fStop()
        {
            mbDone = true;
            mOStack.Clear();
            mOWait = null;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mfSeconds;
        public WaitForSeconds(float seconds) { mfSeconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float mfSeconds;
        public WaitForSecondsRealtime(float time) { mfSeconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Something a coroutine waits on that can be awaited too.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal Action<AsyncOperation> mFCompleted;
        internal bool mbDone;

        internal bool isDone => mbDone;

        public event Action<AsyncOperation> completed
        {
            add { if (mbDone) value?.Invoke(this); else mFCompleted += value; }
            remove { mFCompleted -= value; }
        }

        internal void fFinish()
        {
            if (mbDone) return;
            mbDone = true;
            Action<AsyncOperation> lF = mFCompleted;
            mFCompleted = null;
            lF?.Invoke(this);
        }
    }
}
