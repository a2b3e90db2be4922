// The engine's stand-in: box colliders and physics queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider mOCollider;
        internal Vector3 mOPoint;
        internal Vector3 mONormal;
        internal float mfDistance;

        public Collider collider => mOCollider;
        public Vector3 point => mOPoint;
        public Vector3 normal => mONormal;
        public float distance => mfDistance;
        internal int miTrianglePlusOne;
        /// <summary>The mesh triangle hit; -1 for a box.</summary>
        public int triangleIndex => miTrianglePlusOne - 1;
    }

    /// <summary>A collider is tested as a box in its transform's space.</summary>
    public abstract class Collider : Component
    {
        internal static readonly List<Collider> msOAll = new List<Collider>();

        protected Collider() { msOAll.Add(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal abstract Vector3 LocalCenter { get; }
        internal abstract Vector3 LocalSize { get; }

        /// <summary>The box's world-space bounding box.</summary>
        public Bounds bounds
        {
            get
            {
                Matrix4x4 lOToWorld = transform.localToWorldMatrix;
                Vector3 lOHalf = LocalSize * 0.5f;
                Bounds lO = new Bounds(lOToWorld.MultiplyPoint3x4(LocalCenter), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 lOCorner = LocalCenter + new Vector3((i & 1) != 0 ? lOHalf.x : -lOHalf.x,
                        (i & 2) != 0 ? lOHalf.y : -lOHalf.y, (i & 4) != 0 ? lOHalf.z : -lOHalf.z);
                    lO.Encapsulate(lOToWorld.MultiplyPoint3x4(lOCorner));
                }
                return lO;
            }
        }

        /// <summary>The ray (unit direction) against the box grown by pfGrow on every side.</summary>
        internal virtual bool fRaycast(Vector3 pOOrigin, Vector3 pODirection, float pfMax, float pfGrow, out RaycastHit pOHit)
        {
            pOHit = default;
            Matrix4x4 lOToWorld = transform.localToWorldMatrix;
            Matrix4x4 lOToLocal = lOToWorld.inverse;
            Vector3 lOScale = transform.lossyScale;
            Vector3 lOGrow = new Vector3(
                pfGrow / Math.Max(1e-6f, Math.Abs(lOScale.x)),
                pfGrow / Math.Max(1e-6f, Math.Abs(lOScale.y)),
                pfGrow / Math.Max(1e-6f, Math.Abs(lOScale.z)));
            Bounds lOBox = new Bounds(LocalCenter, LocalSize + lOGrow * 2f);
            Vector3 lOLocalOrigin = lOToLocal.MultiplyPoint3x4(pOOrigin);
            Vector3 lOLocalDirection = lOToLocal.MultiplyVector(pODirection);
            if (!lOBox.IntersectRay(lOLocalOrigin, lOLocalDirection, out float lfT) || lfT > pfMax) return false;
            Vector3 lOLocalPoint = lOLocalOrigin + lOLocalDirection * lfT;
            // The face hit is the one the point lies on; from inside, the ray's opposite.
            Vector3 lOLocalNormal = -lOLocalDirection;
            float lfBest = float.MaxValue;
            Vector3 lOMin = lOBox.min, lOMax = lOBox.max;
            for (int i = 0; i < 3; i++)
            {
                float lfLow = Math.Abs(lOLocalPoint[i] - lOMin[i]), lfHigh = Math.Abs(lOLocalPoint[i] - lOMax[i]);
                if (lfLow < lfBest) { lfBest = lfLow; lOLocalNormal = Vector3.zero; lOLocalNormal[i] = -1f; }
                if (lfHigh < lfBest) { lfBest = lfHigh; lOLocalNormal = Vector3.zero; lOLocalNormal[i] = 1f; }
            }
            if (lfT <= 0f) lOLocalNormal = -lOLocalDirection;
            pOHit.mOCollider = this;
            pOHit.mfDistance = lfT;
            pOHit.mOPoint = pOOrigin + pODirection * lfT;
            pOHit.mONormal = lOToLocal.transpose3x3(lOLocalNormal).normalized;
            return true;
        }
    }

    internal static class MatrixNormals
    {
        /// <summary>A local normal to world space: the transpose of the inverse's upper 3x3.</summary>
        public static Vector3 transpose3x3(this Matrix4x4 pOToLocal, Vector3 pONormal) => new Vector3(
            pOToLocal.m00 * pONormal.x + pOToLocal.m10 * pONormal.y + pOToLocal.m20 * pONormal.z,
            pOToLocal.m01 * pONormal.x + pOToLocal.m11 * pONormal.y + pOToLocal.m21 * pONormal.z,
            pOToLocal.m02 * pONormal.x + pOToLocal.m12 * pONormal.y + pOToLocal.m22 * pONormal.z);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    /// <summary>A mesh's triangles, both faces, tested one by one (a grown cast tests its box).</summary>
    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Vector3 LocalCenter => sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero;
        internal override Vector3 LocalSize => sharedMesh != null ? sharedMesh.bounds.size : Vector3.zero;

        internal override bool fRaycast(Vector3 pOOrigin, Vector3 pODirection, float pfMax, float pfGrow, out RaycastHit pOHit)
        {
            if (pfGrow > 0f || sharedMesh == null) return base.fRaycast(pOOrigin, pODirection, pfMax, pfGrow, out pOHit);
            pOHit = default;
            // The box around the mesh first, so a ray that misses it tests no triangle.
            if (!base.fRaycast(pOOrigin, pODirection, pfMax, 0f, out RaycastHit lOBox)) return false;
            Matrix4x4 lOToWorld = transform.localToWorldMatrix;
            Vector3[] laVertices = sharedMesh.vertices;
            int[] laTriangles = sharedMesh.triangles;
            float lfBest = pfMax;
            int liBest = -1;
            Vector3 lONormal = Vector3.zero;
            for (int i = 0; i + 2 < laTriangles.Length; i += 3)
            {
                Vector3 lOA = lOToWorld.MultiplyPoint3x4(laVertices[laTriangles[i]]);
                Vector3 lOB = lOToWorld.MultiplyPoint3x4(laVertices[laTriangles[i + 1]]);
                Vector3 lOC = lOToWorld.MultiplyPoint3x4(laVertices[laTriangles[i + 2]]);
                Vector3 lOAB = lOB - lOA, lOAC = lOC - lOA;
                Vector3 lOP = Vector3.Cross(pODirection, lOAC);
                float lfDet = Vector3.Dot(lOAB, lOP);
                // Only a near-zero determinant is skipped, not a negative one, so triangles facing
                // away from the ray are hit too. Unity's queries skip back-facing mesh triangles
                // unless Physics.queriesHitBackfaces is turned on.
                if (Math.Abs(lfDet) < 1e-8f) continue;
                float lfInv = 1f / lfDet;
                Vector3 lOT = pOOrigin - lOA;
                float lfU = Vector3.Dot(lOT, lOP) * lfInv;
                if (lfU < 0f || lfU > 1f) continue;
                Vector3 lOQ = Vector3.Cross(lOT, lOAB);
                float lfV = Vector3.Dot(pODirection, lOQ) * lfInv;
                if (lfV < 0f || lfU + lfV > 1f) continue;
                float lfT = Vector3.Dot(lOAC, lOQ) * lfInv;
                if (lfT < 0f || lfT > lfBest) continue;
                lfBest = lfT;
                liBest = i / 3;
                lONormal = Vector3.Cross(lOAB, lOAC).normalized;
            }
            if (liBest < 0) return false;
            // The face the ray comes to, whichever way the triangle is wound.
            if (Vector3.Dot(lONormal, pODirection) > 0f) lONormal = -lONormal;
            pOHit.mOCollider = this;
            pOHit.mfDistance = lfBest;
            pOHit.mOPoint = pOOrigin + pODirection * lfBest;
            pOHit.mONormal = lONormal;
            pOHit.miTrianglePlusOne = liBest + 1;
            return true;
        }
    }

    /// <summary>Tested as the box around its capsule.</summary>
    public sealed class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f);
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        const int AllLayers = ~0;
        /// <summary>
        /// This is a constant here, so UseGlobal always hits triggers. In Unity the global setting
        /// is Physics.queriesHitTriggers, which starts true but can be changed at run time.
        /// </summary>
        const bool QueriesHitTriggers = true;

        static IEnumerable<Collider> fCandidates(int piMask, QueryTriggerInteraction peTriggers)
        {
            Collider.msOAll.RemoveAll(lO => lO.mbDestroyed);
            bool lbTriggers = peTriggers == QueryTriggerInteraction.Collide
                || peTriggers == QueryTriggerInteraction.UseGlobal && QueriesHitTriggers;
            foreach (Collider lO in Collider.msOAll.ToArray())
            {
                if (lO.mbDestroyed || !lO.enabled || lO.gameObject == null || !lO.gameObject.activeInHierarchy) continue;
                if (lO.isTrigger && !lbTriggers) continue;
                if (((1 << lO.gameObject.layer) & piMask) == 0) continue;
                yield return lO;
            }
        }

        /// <summary>
        /// A ray, or a single cast, does not meet a box it starts in, as the engine's do not; a cast
        /// for all reports such a box at distance 0. A mesh is met only on its triangles.
        /// </summary>
        static List<RaycastHit> fCast(Vector3 pOOrigin, Vector3 pODirection, float pfMax, float pfGrow, int piMask, QueryTriggerInteraction peTriggers,
            bool pbStartInside = false)
        {
            List<RaycastHit> lOHits = new List<RaycastHit>();
            Vector3 lODirection = pODirection.normalized;
            if (lODirection == Vector3.zero) return lOHits;
            foreach (Collider lO in fCandidates(piMask, peTriggers))
            {
                if (!lO.fRaycast(pOOrigin, lODirection, pfMax, pfGrow, out RaycastHit lOHit)) continue;
                if (lOHit.distance <= 0f && !pbStartInside && lOHit.triangleIndex < 0) continue;
                lOHits.Add(lOHit);
            }
            return lOHits;
        }

        static bool fNearest(List<RaycastHit> pOHits, out RaycastHit pOHit)
        {
            pOHit = default;
            if (pOHits.Count == 0) return false;
            pOHit = pOHits[0];
            foreach (RaycastHit lO in pOHits) if (lO.distance < pOHit.distance) pOHit = lO;
            return true;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            fNearest(fCast(ray.origin, ray.direction, maxDistance, 0f, layerMask, queryTriggerInteraction), out hitInfo);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            fCast(ray.origin, ray.direction, maxDistance, 0f, layerMask, queryTriggerInteraction).ToArray();

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            fCast(origin, direction, maxDistance, 0f, layerMask, queryTriggerInteraction).ToArray();

        /// <summary>A sphere swept along the ray, tested as the ray against boxes grown by the radius.</summary>
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            fNearest(fCast(ray.origin, ray.direction, maxDistance, radius, layerMask, queryTriggerInteraction), out hitInfo);

        /// <summary>A capsule swept along a direction, tested as its middle's ray against boxes grown by its half length and radius.</summary>
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 lOMiddle = (point1 + point2) * 0.5f;
            float lfGrow = radius + (point2 - point1).magnitude * 0.5f;
            return fCast(lOMiddle, direction, maxDistance, lfGrow, layerMask, queryTriggerInteraction, true).ToArray();
        }

        /// <summary>The colliders whose bounding boxes meet the capsule's bounding box.</summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Bounds lOCapsule = new Bounds((point0 + point1) * 0.5f, Vector3.zero);
            Vector3 lOR = new Vector3(radius, radius, radius);
            lOCapsule.Encapsulate(point0 - lOR);
            lOCapsule.Encapsulate(point0 + lOR);
            lOCapsule.Encapsulate(point1 - lOR);
            lOCapsule.Encapsulate(point1 + lOR);
            List<Collider> lOFound = new List<Collider>();
            foreach (Collider lO in fCandidates(layerMask, queryTriggerInteraction))
                if (lO.bounds.Intersects(lOCapsule)) lOFound.Add(lO);
            return lOFound.ToArray();
        }
    }
}
