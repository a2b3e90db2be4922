// The engine's stand-in: transforms and rect transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform mOParent;
        internal readonly List<Transform> mOChildren = new List<Transform>();
        internal Vector3 mOLocalPosition;
        internal Quaternion mOLocalRotation = Quaternion.identity;
        internal Vector3 mOLocalScale = Vector3.one;

        internal Transform() { }

        internal virtual Vector3 LocalPos
        {
            get { return mOLocalPosition; }
            set { mOLocalPosition = value; }
        }
        internal virtual Vector3 LocalScale
        {
            get { return mOLocalScale; }
            set { mOLocalScale = value; }
        }

        /// <summary>A transform the screen places (a root overlay canvas), whatever its parent.</summary>
        internal virtual bool fIsScreenRoot => false;

        /// <summary>Takes the place of the transform that a rect transform replaces.</summary>
        internal void fTakeOver(Transform pOOld)
        {
            mOParent = pOOld.mOParent;
            if (mOParent != null)
            {
                int liIndex = mOParent.mOChildren.IndexOf(pOOld);
                mOParent.mOChildren[liIndex] = this;
            }
            foreach (Transform lOChild in pOOld.mOChildren)
            {
                lOChild.mOParent = this;
                mOChildren.Add(lOChild);
            }
            pOOld.mOChildren.Clear();
            mOLocalRotation = pOOld.mOLocalRotation;
            mOLocalScale = pOOld.mOLocalScale;
            LocalPos = pOOld.mOLocalPosition;
        }

        public Vector3 localPosition
        {
            get { return LocalPos; }
            set { LocalPos = value; }
        }
        public Quaternion localRotation
        {
            get { return mOLocalRotation; }
            set { mOLocalRotation = value; }
        }
        public Vector3 localScale
        {
            get { return LocalScale; }
            set { LocalScale = value; }
        }
        public Vector3 localEulerAngles
        {
            get { return mOLocalRotation.eulerAngles; }
            set { mOLocalRotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// The world and inverse matrices are internal in this stub, so code outside the assembly
        /// cannot read them, unlike Unity's public localToWorldMatrix and worldToLocalMatrix.
        /// </summary>
        internal Matrix4x4 localToWorldMatrix
        {
            get
            {
                if (fIsScreenRoot) return Matrix4x4.TRS(LocalPos, Quaternion.identity, LocalScale);
                Matrix4x4 lOLocal = Matrix4x4.TRS(LocalPos, mOLocalRotation, LocalScale);
                return mOParent == null ? lOLocal : mOParent.localToWorldMatrix * lOLocal;
            }
        }
        internal Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get { return mOParent == null || fIsScreenRoot ? LocalPos : mOParent.localToWorldMatrix.MultiplyPoint3x4(LocalPos); }
            set { LocalPos = mOParent == null ? value : mOParent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }
        public Quaternion rotation
        {
            get { return fIsScreenRoot ? Quaternion.identity : mOParent == null ? mOLocalRotation : mOParent.rotation * mOLocalRotation; }
            set { mOLocalRotation = mOParent == null ? value : Quaternion.Inverse(mOParent.rotation) * value; }
        }
        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }
        public Vector3 lossyScale
        {
            get { return mOParent == null || fIsScreenRoot ? LocalScale : Vector3.Scale(mOParent.lossyScale, LocalScale); }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public Transform parent
        {
            get { return mOParent; }
            set { SetParent(value, true); }
        }
        public Transform root
        {
            get
            {
                Transform lT = this;
                while (lT.mOParent != null) lT = lT.mOParent;
                return lT;
            }
        }
        public int childCount => mOChildren.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException in this stub, where
        /// Unity throws a UnityException about the child index being out of bounds.
        /// </summary>
        public Transform GetChild(int index) => mOChildren[index];

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == mOParent) return;
            for (Transform lT = parent; lT != null; lT = lT.mOParent)
            {
                if (lT == this)
                {
                    Debug.LogError("SetParent: a transform cannot be a child of itself or of its own child.");
                    return;
                }
            }
            Vector3 lOPosition = position;
            Quaternion lORotation = rotation;
            Vector3 lOScale = lossyScale;
            bool lbWasActive = mOGameObject.activeInHierarchy;
            if (mOParent != null) mOParent.mOChildren.Remove(this);
            else Engine.fRemoveRoot(mOGameObject);
            mOParent = parent;
            if (parent != null) parent.mOChildren.Add(this);
            else Engine.fAddRoot(mOGameObject);
            if (parent != null) mOGameObject.mbKept = false;
            if (worldPositionStays)
            {
                rotation = lORotation;
                Vector3 lOParentScale = parent != null ? parent.lossyScale : Vector3.one;
                LocalScale = new Vector3(
                    lOParentScale.x != 0f ? lOScale.x / lOParentScale.x : lOScale.x,
                    lOParentScale.y != 0f ? lOScale.y / lOParentScale.y : lOScale.y,
                    lOParentScale.z != 0f ? lOScale.z / lOParentScale.z : lOScale.z);
                position = lOPosition;
            }
            bool lbNowActive = mOGameObject.activeInHierarchy;
            if (lbWasActive != lbNowActive) Engine.fHierarchyActiveChanged(mOGameObject, lbNowActive);
        }

        IList fSiblings() => mOParent != null ? (IList)mOParent.mOChildren : Engine.fRoots();

        public int GetSiblingIndex() => mOParent != null ? mOParent.mOChildren.IndexOf(this) : Engine.fRoots().IndexOf(mOGameObject);

        public void SetSiblingIndex(int index)
        {
            if (mOParent != null)
            {
                List<Transform> lOList = mOParent.mOChildren;
                lOList.Remove(this);
                lOList.Insert(Math.Clamp(index, 0, lOList.Count), this);
            }
            else
            {
                List<GameObject> lOList = Engine.fRoots();
                lOList.Remove(mOGameObject);
                lOList.Insert(Math.Clamp(index, 0, lOList.Count), mOGameObject);
            }
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public bool IsChildOf(Transform parent)
        {
            for (Transform lT = this; lT != null; lT = lT.mOParent)
                if (lT == parent) return true;
            return false;
        }

        /// <summary>A child by name, or by a path of names joined with '/'.</summary>
        public Transform Find(string n)
        {
            Transform lOAt = this;
            foreach (string lsPart in n.Split('/'))
            {
                if (lsPart.Length == 0) continue;
                Transform lONext = null;
                foreach (Transform lOChild in lOAt.mOChildren)
                {
                    if (lOChild.name == lsPart) { lONext = lOChild; break; }
                }
                if (lONext == null) return null;
                lOAt = lONext;
            }
            return lOAt;
        }
    }

    /// <summary>
    /// A transform placed by anchors within its parent's rect. Its local position follows from the
    /// anchors, the anchored position and the pivot; a root canvas drives its own to the screen.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        Vector2 mOAnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 mOAnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 mOAnchoredPosition;
        Vector2 mOSizeDelta = new Vector2(100f, 100f);
        Vector2 mOPivot = new Vector2(0.5f, 0.5f);
        float mfZ;

        internal RectTransform() { }

        /// <summary>The scale of the root canvas this transform is, or 0 when it is not one.</summary>
        float fRootCanvasScale()
        {
            Canvas lOCanvas = mOGameObject != null ? mOGameObject.GetComponent<Canvas>() : null;
            if (lOCanvas == null || !lOCanvas.isRootCanvas || lOCanvas.renderMode == RenderMode.WorldSpace) return 0f;
            float lfScale = lOCanvas.scaleFactor;
            return lfScale > 0f ? lfScale : 1f;
        }

        internal override bool fIsScreenRoot => fRootCanvasScale() > 0f;

        Rect fParentRect() => mOParent is RectTransform lOParent ? lOParent.rect : new Rect(0f, 0f, 0f, 0f);

        Vector2 fReference(out Vector2 pOAnchorSize)
        {
            Rect lOParent = fParentRect();
            Vector2 lOMin = lOParent.min + Vector2.Scale(lOParent.size, mOAnchorMin);
            Vector2 lOMax = lOParent.min + Vector2.Scale(lOParent.size, mOAnchorMax);
            pOAnchorSize = lOMax - lOMin;
            return lOMin + Vector2.Scale(pOAnchorSize, mOPivot);
        }

        internal override Vector3 LocalPos
        {
            get
            {
                float lfScale = fRootCanvasScale();
                if (lfScale > 0f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                Vector2 lORef = fReference(out _);
                return new Vector3(lORef.x + mOAnchoredPosition.x, lORef.y + mOAnchoredPosition.y, mfZ);
            }
            set
            {
                if (fRootCanvasScale() > 0f) return;
                Vector2 lORef = fReference(out _);
                mOAnchoredPosition = new Vector2(value.x - lORef.x, value.y - lORef.y);
                mfZ = value.z;
            }
        }

        internal override Vector3 LocalScale
        {
            get
            {
                float lfScale = fRootCanvasScale();
                return lfScale > 0f ? new Vector3(lfScale, lfScale, lfScale) : base.LocalScale;
            }
            set { base.LocalScale = value; }
        }

        public Rect rect
        {
            get
            {
                float lfScale = fRootCanvasScale();
                Vector2 lOSize;
                Vector2 lOPivot = mOPivot;
                if (lfScale > 0f)
                {
                    lOSize = new Vector2(Screen.width / lfScale, Screen.height / lfScale);
                    lOPivot = new Vector2(0.5f, 0.5f);
                }
                else
                {
                    fReference(out Vector2 lOAnchorSize);
                    lOSize = lOAnchorSize + mOSizeDelta;
                }
                return new Rect(-lOPivot.x * lOSize.x, -lOPivot.y * lOSize.y, lOSize.x, lOSize.y);
            }
        }

        public Vector2 anchorMin { get { return mOAnchorMin; } set { mOAnchorMin = value; } }
        public Vector2 anchorMax { get { return mOAnchorMax; } set { mOAnchorMax = value; } }
        public Vector2 anchoredPosition { get { return mOAnchoredPosition; } set { mOAnchoredPosition = value; } }
        public Vector2 sizeDelta { get { return mOSizeDelta; } set { mOSizeDelta = value; } }
        public Vector2 pivot { get { return mOPivot; } set { mOPivot = value; } }

        public Vector2 offsetMin
        {
            get { return mOAnchoredPosition - Vector2.Scale(mOSizeDelta, mOPivot); }
            set
            {
                Vector2 lOMax = offsetMax;
                mOSizeDelta = lOMax - value;
                mOAnchoredPosition = value + Vector2.Scale(mOSizeDelta, mOPivot);
            }
        }
        public Vector2 offsetMax
        {
            get { return mOAnchoredPosition + Vector2.Scale(mOSizeDelta, Vector2.one - mOPivot); }
            set
            {
                Vector2 lOMin = offsetMin;
                mOSizeDelta = value - lOMin;
                mOAnchoredPosition = lOMin + Vector2.Scale(mOSizeDelta, mOPivot);
            }
        }

        /// <summary>Bottom left, top left, top right, bottom right, in the transform's own space.</summary>
        internal void GetLocalCorners(Vector3[] fourCornersArray)
        {
            // GetLocalCorners is internal in this stub, unlike Unity's public method. A null
            // array, or one shorter than four, throws here, where Unity logs an error and returns
            // without filling anything.
            Rect lORect = rect;
            fourCornersArray[0] = new Vector3(lORect.xMin, lORect.yMin, 0f);
            fourCornersArray[1] = new Vector3(lORect.xMin, lORect.yMax, 0f);
            fourCornersArray[2] = new Vector3(lORect.xMax, lORect.yMax, 0f);
            fourCornersArray[3] = new Vector3(lORect.xMax, lORect.yMin, 0f);
        }

        /// <summary>The corners in world space; for an overlay canvas that is screen pixels.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // A null array, or one shorter than four, throws from GetLocalCorners in this stub,
            // where Unity logs an error and leaves the array as it was.
            GetLocalCorners(fourCornersArray);
            Matrix4x4 lOToWorld = localToWorldMatrix;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = lOToWorld.MultiplyPoint3x4(fourCornersArray[i]);
        }
    }
}
