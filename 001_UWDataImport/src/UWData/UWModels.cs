/*
 * Holds a 3D model (vertex positions, and faces given as lists of vertex indices with optional UVs
 * and side tests), the per-game offsets in UW3DModelLayout, and the passes in UW3DModelLayering.
 * FaceCorners and FaceFronts take a face's plane from its last non-register side test, and use it
 * only when every corner lies within PlaneTolerance of that plane. FaceCorners then lifts each
 * such face over earlier parallel faces it overlaps, in face order, and returns new arrays without
 * touching the model. CloseTJunctions edits faces in place by inserting existing vertex indices
 * and blended UVs, so running it first changes the corners the other two see.
 */
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// A point or direction in a 3D model's space.
    /// </summary>
    public struct UWVector3
    {
        public float X;
        public float Y;
        public float Z;
        public UWVector3(float pfX, float pfY, float pfZ)
        {
            X = pfX;
            Y = pfY;
            Z = pfZ;
        }

        /// <summary>
        /// Adds component by component. No other operators are defined here, so the layering code
        /// writes out subtraction and scaling per component, in double.
        /// </summary>
        public static UWVector3 operator +(UWVector3 pA, UWVector3 pB)
        {
            return new UWVector3(pA.X + pB.X, pA.Y + pB.Y, pA.Z + pB.Z);
        }

        public override string ToString()
        {
            // Prints three decimals per component in the current culture's number format, e.g.
            // (1.5, 0, -2) gives (1.500, 0.000, -2.000).
            return string.Format("({0:F3}, {1:F3}, {2:F3})", X, Y, Z);
        }
    }

    public struct UWVector2
    {
        public float X;
        public float Y;
        public UWVector2(float pfX, float pfY)
        {
            X = pfX;
            Y = pfY;
        }
    }
    
    /// <summary>
    /// A 3D model as carried in the game EXE.
    /// </summary>
    public class UW3DModel
    {
        public UWVector3 Extents;
        public UWVector3 Center;
        /// <summary>
        /// Positions that faces refer to by index. CloseTJunctions adds no entries, only reuses
        /// existing indices, and FaceCorners copies positions out rather than moving them.
        /// </summary>
        public List<UWVector3> Vertices = new List<UWVector3>();
        /// <summary>
        /// Order matters: FaceCorners lifts a face only over faces that come before it here, and
        /// both FaceCorners and FaceFronts return one entry per face in this order.
        /// </summary>
        public List<UW3DModelFace> Faces = new List<UW3DModelFace>();
        public List<int> UnknownNodeIds = new List<int>();

        /// <summary>
        /// Vertices that T-junction closing neither inserts nor works on faces touching.
        /// </summary>
        public HashSet<int> CeilingVertexIndices = new HashSet<int>();

        /// <summary>
        /// The shade value read for a vertex, by vertex index.
        /// </summary>
        public Dictionary<int, byte> VertexDarkValues = new Dictionary<int, byte>();
    }
    
    /// <summary>
    /// A side test a face's display depends on: a plane, or a register comparison.
    /// </summary>
    public sealed class UW3DModelSideTest
    {
        /// <summary>
        /// Integer plane normal. fPlane reads it as (NX, NZ, NY), swapping Y and Z, and normalises
        /// it; an all-zero normal gives no plane.
        /// </summary>
        public int NX;
        /// <summary>
        /// A point on the plane, read with the same Y/Z swap and divided by 256 before use.
        /// </summary>
        public int PX;
        public int NY;
        public int PY;
        public int NZ;
        public int PZ;
        /// <summary>
        /// When set, the layering code takes the face's front as the opposite of the stored normal.
        /// </summary>
        public bool Else;
        /// <summary>
        /// Register tests are passed over by fInnermostPlane, so only a plane test can give a face
        /// a plane.
        /// </summary>
        public bool Register;
        public int Address;
        public int Value;
        public bool RunIfGreater;
    }

    /// <summary>
    /// One face of a 3D model.
    /// </summary>
    public class UW3DModelFace
    {
        /// <summary>
        /// Indices into the model's Vertices. Consecutive entries, wrapping from last to first, are
        /// the edges CloseTJunctions walks.
        /// </summary>
        public List<int> VertexIndices = new List<int>();
        public int TextureNumber = -1;
        /// <summary>
        /// One UV per vertex index in the same order; CloseTJunctions inserts at the same position
        /// when it splits an edge, to keep the two in step.
        /// </summary>
        public List<UWVector2> Uvs;
        public int ColorIndex;
        public int AltColorIndex = -1;
        /// <summary>
        /// Only the last non-register entry matters to the layering code; null means the face has
        /// no plane.
        /// </summary>
        public List<UW3DModelSideTest> SideTests;
        public int ColorRegister;
        public bool IsGouraud;
        public int ShadeLevel;
    }
    
    /// <summary>
    /// Where the 3D models lie in each game's executable.
    /// </summary>
    public sealed class UW3DModelLayout
    {
        /// <summary>
        /// Same values as the Uw1 constants below, one for one.
        /// </summary>
        public static readonly UW3DModelLayout Uw1 = new UW3DModelLayout(
            314576,  // TableStart
            314728,  // CodeBase
            10528,   // ColorRegisterBase
            385738,  // ColorRecordsStart
            4,       // ColorRecordSize
            30,      // ColorRecordCount
            385858); // ObjectModelsStart
        /// <summary>
        /// Same values as the Uw2 constants below, except Uw2ModelSegment, which has no property
        /// here.
        /// </summary>
        public static readonly UW3DModelLayout Uw2 = new UW3DModelLayout(
            347376,  // TableStart
            347540,  // CodeBase
            9856,    // ColorRegisterBase
            430218,  // ColorRecordsStart
            5,       // ColorRecordSize
            32,      // ColorRecordCount
            430378); // ObjectModelsStart
        
        public const int ModelCount = 64;

        /// <summary>
        /// The first object type that has a 3D model.
        /// </summary>
        public const int FirstObjectType = 336;

        public const int ObjectTypeCount = 32;

        public const int Uw1TableStart = 314576;
        public const int Uw1CodeBase = 314728;
        public const int Uw1ColorRegisterBase = 10528;
        public const int Uw1ColorRecordsStart = 385738;
        public const int Uw1ColorRecordSize = 4;
        public const int Uw1ColorRecordCount = 30;
        public const int Uw1ObjectModelsStart = 385858;

        public const int Uw2ModelSegment = 337648;
        public const int Uw2TableStart = 347376;
        public const int Uw2CodeBase = 347540;
        public const int Uw2ColorRegisterBase = 9856;
        public const int Uw2ColorRecordsStart = 430218;
        public const int Uw2ColorRecordSize = 5;
        public const int Uw2ColorRecordCount = 32;
        public const int Uw2ObjectModelsStart = 430378;

        /// <summary>
        /// Private, so Uw1 and Uw2 are the only instances.
        /// </summary>
        private UW3DModelLayout(
            int piTableStart,
            int piCodeBase,
            int piColorRegisterBase,
            int piColorRecordsStart,
            int piColorRecordSize,
            int piColorRecordCount,
            int piObjectModelsStart)
        {
            ObjectModelsStart = piObjectModelsStart;
            TableStart = piTableStart;
            CodeBase = piCodeBase;
            ColorRegisterBase = piColorRegisterBase;
            ColorRecordsStart = piColorRecordsStart;
            ColorRecordSize = piColorRecordSize;
            ColorRecordCount = piColorRecordCount;
        }
        public int TableStart { get; }
        public int CodeBase { get; }
        public int ColorRegisterBase { get; }
        public int ColorRecordsStart { get; }
        public int ColorRecordSize { get; }
        public int ColorRecordCount { get; }
        public int ObjectModelsStart { get; }
    }

    /// <summary>
    /// The import-time layout of a 3D model's faces, for a renderer that must keep faces sharing
    /// a plane apart.
    /// </summary>
    public static class UW3DModelLayering
    {
        /// <summary>
        /// How far a vertex may lie from a face's plane for the face to be said to be on it.
        /// </summary>
        public const float PlaneTolerance = 0.015625f;

        /// <summary>
        /// How far a face laid over another is lifted above it.
        /// </summary>
        public const float RankOffset = 0.0013671875f;

        /// <summary>
        /// How parallel two faces' normals must be for the faces to share a surface.
        /// </summary>
        public const double ParallelCosine = 0.98;

        public const float EdgeTolerance = 0.00390625f;

        /// <summary>
        /// How many sample points per axis the overlap test tries across a face.
        /// </summary>
        private const int SampleGrid = 16;

        /// <summary>
        /// How near an edge a sample point may lie and still not count as inside a face.
        /// </summary>
        public const float OverlapMargin = 0.0009765625f;

        /// <summary>
        /// Each face's corners. A face that shares a surface with an earlier face it overlaps is
        /// first brought onto its own plane and then lifted over each such earlier face.
        /// </summary>
        public static List<UWVector3[]> FaceCorners(UW3DModel pOModel)
        {
            // Index i matches pOModel.Faces[i].
            List<UWVector3[]> lOCorners = new List<UWVector3[]>(pOModel.Faces.Count);
            // Faces met so far that have a usable plane. Only these can lie under a later face, so
            // a face without one is never lifted and never lifts another.
            List<LaidFace> lOLaid = new List<LaidFace>();
            foreach (UW3DModelFace lOFace in pOModel.Faces)
            {
                // UWVector3 is a struct, so this array holds copies: moving them never changes
                // pOModel.Vertices or other faces that share a vertex.
                UWVector3[] lOOrdinary = new UWVector3[lOFace.VertexIndices.Count];
                for (int lNVertex = 0; lNVertex < lOOrdinary.Length; lNVertex++)
                {
                    lOOrdinary[lNVertex] = pOModel.Vertices[lOFace.VertexIndices[lNVertex]];
                }
                UW3DModelSideTest lOTest = UW3DModelLayering.fInnermostPlane(lOFace);
                // The face takes part only if its last plane test has a nonzero normal and every
                // corner lies within PlaneTolerance (0.015625) of that plane. Otherwise its
                // corners are returned exactly as read.
                if (lOTest != null &&
                    UW3DModelLayering.fPlane(lOTest, out double lRawNX, out double lRawNY, out double lRawNZ, out double lRawD) &&
                    UW3DModelLayering.fAllNear(lOOrdinary, lRawNX, lRawNY, lRawNZ, lRawD))
                {
                    // With Else set, the front faces away from the test's normal, so comparisons
                    // against other faces use the flipped normal.
                    double lAlignment = lOTest.Else ? -1 : 1;
                    // Kept unlifted. Later overlap tests compare original outlines, so lifting
                    // never makes faces overlap that did not.
                    UWVector3[] lOOriginal = (UWVector3[])lOOrdinary.Clone();
                    List<LaidFace> lOUnder = new List<LaidFace>();
                    foreach (LaidFace lOOther in lOLaid)
                    {
                        // An earlier face counts as under this one when their front normals agree
                        // within ParallelCosine, every corner lies within PlaneTolerance of the
                        // earlier face's fitted plane, and the outlines share an interior point.
                        // Faces facing opposite ways, or meeting only along an edge, are not
                        // layered.
                        if (fSameSurface(lOOriginal, lAlignment * lRawNX, lAlignment * lRawNY, lAlignment * lRawNZ, lOOther) &&
                            fOverlap(lOOriginal, lOOther.Original, lOOther.ONX, lOOther.ONY, lOOther.ONZ))
                        {
                            lOUnder.Add(lOOther);
                        }
                    }
                    // A face with nothing under it keeps its corners exactly as read, yet is still
                    // recorded for later faces.
                    if (lOUnder.Count > 0)
                    {
                        // Onto the face's own plane first, then over each face it lies on.
                        for (int lNVertex = 0; lNVertex < lOOrdinary.Length; lNVertex++)
                        {
                            UWVector3 lOVertex = lOOrdinary[lNVertex];
                            // Negated signed distance to the plane. The normal is unit length, so
                            // adding it times this puts the corner exactly on the plane. E.g. for
                            // plane z = 1 (normal (0,0,1), D = -1) and a corner at z = 1.01: the
                            // distance is -0.01 and the new z is 1.0.
                            double lDDistance = -(lRawNX * lOVertex.X + lRawNY * lOVertex.Y + lRawNZ * lOVertex.Z + lRawD);
                            lOOrdinary[lNVertex] = new UWVector3(
                                (float)(lOVertex.X + lRawNX * lDDistance),
                                (float)(lOVertex.Y + lRawNY * lDDistance),
                                (float)(lOVertex.Z + lRawNZ * lDDistance));
                        }
                        // In face order, and each lift only raises. E.g. with flat faces A, then B
                        // over A, then C over both: C rises to RankOffset above A, then to
                        // RankOffset above B, ending two offsets above A.
                        foreach (LaidFace lOOther in lOUnder)
                        {
                            UW3DModelLayering.fPaintOver(lOOrdinary, lOOther);
                        }
                    }
                    // Recorded with its final corners, so a later face is lifted over where this
                    // one ends up.
                    lOLaid.Add(fLay(lOOrdinary, lOOriginal, lAlignment * lRawNX, lAlignment * lRawNY, lAlignment * lRawNZ));
                }
                lOCorners.Add(lOOrdinary);
            }
            return lOCorners;
        }
        
        /// <summary>
        /// Each face's front normal, taken from its innermost plane test, or null where the face
        /// has none or does not lie on that plane.
        /// </summary>
        public static List<UWVector3?> FaceFronts(UW3DModel pOModel)
        {
            // One entry per face in face order. It uses the same plane test and tolerance as
            // FaceCorners, so non-null entries mark exactly the faces FaceCorners may layer.
            List<UWVector3?> lOFronts = new List<UWVector3?>(pOModel.Faces.Count);
            foreach (UW3DModelFace lOFace in pOModel.Faces)
            {
                UWVector3[] lOCorners = new UWVector3[lOFace.VertexIndices.Count];
                for (int lNVertex = 0; lNVertex < lOCorners.Length; lNVertex++)
                {
                    lOCorners[lNVertex] = pOModel.Vertices[lOFace.VertexIndices[lNVertex]];
                }
                UW3DModelSideTest lOTest = UW3DModelLayering.fInnermostPlane(lOFace);
                if (lOTest != null &&
                    UW3DModelLayering.fPlane(lOTest, out double lRawNX, out double lRawNY, out double lRawNZ, out double lRawD) &&
                    UW3DModelLayering.fAllNear(lOCorners, lRawNX, lRawNY, lRawNZ, lRawD))
                {
                    double lAlignment = lOTest.Else ? -1 : 1;
                    lOFronts.Add(new UWVector3(
                        (float)(lRawNX * lAlignment),
                        (float)(lRawNY * lAlignment),
                        (float)(lRawNZ * lAlignment)));
                }
                else
                {
                    lOFronts.Add(null);
                }
            }
            return lOFronts;
        }


        /// <summary>
        /// Inserts into each face's edges the vertices of other faces that lie on them, and
        /// returns how many were inserted. Faces touching a ceiling vertex are left alone.
        /// </summary>
        public static int CloseTJunctions(UW3DModel pOModel)
        {
            // A null model counts as zero insertions rather than failing.
            if (pOModel == null)
            {
                return 0;
            }
            int lNInserted = 0;
            foreach (UW3DModelFace lOFace in pOModel.Faces)
            {
                // A face that uses any ceiling vertex is skipped whole. The check below also keeps
                // ceiling vertices from being inserted into other faces.
                if (lOFace.VertexIndices.Exists(delegate(int piAt) { return pOModel.CeilingVertexIndices.Contains(piAt); }))
                {
                    continue;
                }
                // Count is read on every pass. After an insert, the loop next walks the new edge
                // from the inserted vertex to the old next corner and can split it again, so a
                // long edge gains several vertices one by one, nearest the start first.
                for (int liAt = 0; liAt < lOFace.VertexIndices.Count; liAt++)
                {
                    int lSelf = lOFace.VertexIndices[liAt];
                    int lNext = lOFace.VertexIndices[(liAt + 1) % lOFace.VertexIndices.Count];
                    UWVector3 lOOwn = pOModel.Vertices[lSelf];
                    UWVector3 lONext = pOModel.Vertices[lNext];
                    double lDCX = lONext.X - lOOwn.X;
                    double lDCY = lONext.Y - lOOwn.Y;
                    double lDCZ = lONext.Z - lOOwn.Z;
                    double lELength = lDCX * lDCX + lDCY * lDCY + lDCZ * lDCZ;
                    // Edges shorter than 1e-6 (1e-12 squared) have no usable direction and are
                    // left alone.
                    if (lELength < 0.000000000001)
                    {
                        continue;
                    }

                    // Best so far is the smallest t. It starts above any t that can pass, so the
                    // first qualifying vertex is taken.
                    int lNSplit = -1;
                    double lDBestT = 2.0;
                    for (int liVertex = 0; liVertex < pOModel.Vertices.Count; liVertex++)
                    {
                        // Vertices already in this face cannot split it, which also keeps one
                        // vertex from being inserted twice.
                        if (lOFace.VertexIndices.Contains(liVertex) || pOModel.CeilingVertexIndices.Contains(liVertex))
                        {
                            continue;
                        }
                        UWVector3 lOVertex = pOModel.Vertices[liVertex];
                        // t is where the vertex projects along the edge: 0 at this corner, 1 at
                        // the next. E.g. for edge (0,0,0) to (2,0,0) and vertex (0.5, 0.001, 0), t
                        // = 1 / 4 = 0.25.
                        double lDT = ((lOVertex.X - lOOwn.X) * lDCX + (lOVertex.Y - lOOwn.Y) * lDCY + (lOVertex.Z - lOOwn.Z) * lDCZ) / lELength;
                        // Only points strictly inside the edge count, with 0.001 < t < 0.999, so
                        // vertices at or near the corners are ignored. A t no smaller than the
                        // best one is skipped.
                        if (lDT <= 0.001 || lDT >= 0.999 || lDT >= lDBestT)
                        {
                            continue;
                        }
                        double lDX = lOOwn.X + lDT * lDCX - lOVertex.X;
                        double lDY = lOOwn.Y + lDT * lDCY - lOVertex.Y;
                        double lDZ = lOOwn.Z + lDT * lDCZ - lOVertex.Z;
                        double lDDistance = lDX * lDX + lDY * lDY + lDZ * lDZ;
                        // A squared distance above 2^-16 means farther than 0.00390625 from the
                        // edge, which rules the vertex out. The example vertex lies 0.001 off, so
                        // it passes.
                        if (lDDistance > 1.52587890625e-5)
                        {
                            continue;
                        }
                        // Only a vertex another face uses is a T-junction.
                        bool lBHasInEdge = pOModel.Faces.Exists(
                            delegate(UW3DModelFace pOOther) { return pOOther != lOFace && pOOther.VertexIndices.Contains(liVertex); });
                        // A point near an edge that no other face uses is left out.
                        if (!lBHasInEdge)
                        {
                            continue;
                        }
                        lNSplit = liVertex;
                        lDBestT = lDT;
                    }
                    if (lNSplit < 0)
                    {
                        continue;
                    }
                    // Placed right after this corner, so it becomes a new corner between the
                    // edge's ends and the winding stays the same.
                    lOFace.VertexIndices.Insert(liAt + 1, lNSplit);
                    // UVs follow only when the face has them and has one for this corner. The new
                    // UV is the straight blend at t between this corner's UV and the next one's,
                    // so t = 0.25 lands a quarter of the way along.
                    if (lOFace.Uvs != null && lOFace.Uvs.Count > liAt)
                    {
                        UWVector2 lOFrom = lOFace.Uvs[liAt];
                        UWVector2 lOTo = lOFace.Uvs[(liAt + 1) % lOFace.Uvs.Count];
                        // A fresh list is made before inserting, so the list object the face held
                        // before, which may be referenced elsewhere, stays unchanged.
                        lOFace.Uvs = new List<UWVector2>(lOFace.Uvs);
                        lOFace.Uvs.Insert(
                            liAt + 1,
                            new UWVector2(
                                (float)(lOFrom.X + (lOTo.X - lOFrom.X) * lDBestT),
                                (float)(lOFrom.Y + (lOTo.Y - lOFrom.Y) * lDBestT)));
                    }
                    lNInserted++;
                }
            }
            return lNInserted;
        }

        /// <summary>
        /// A face already laid: its corners after layering, its corners before, its plane's normal
        /// as the side test gives it, the plane through its laid corners, and how far its corners
        /// rise above that plane.
        /// </summary>
        private struct LaidFace
        {
            public UWVector3[] Corners;
            public UWVector3[] Original;
            /// <summary>
            /// Unit front normal from the side test, with Else applied; used only for the parallel
            /// check.
            /// </summary>
            public double NX;
            public double NY;
            public double NZ;
            /// <summary>
            /// Unit normal of the plane fitted through Corners, turned to agree with NX; used for
            /// distances, lifting and the overlap frame.
            /// </summary>
            public double ONX;
            public double ONY;
            public double ONZ;
            public double OD;
            /// <summary>
            /// Height of the highest corner above the fitted plane, never below zero.
            /// </summary>
            public double Above;
        }

        private static LaidFace fLay(UWVector3[] pOCorners, UWVector3[] pOOriginal, double pdNX, double pdNY, double pdNZ)
        {
            double lDOX = 0.0;
            double lDOY = 0.0;
            double lDOZ = 0.0;
            double lDCX = 0.0;
            double lDCY = 0.0;
            double lDCZ = 0.0;
            int lNCorners = pOCorners.Length;
            // Newell's method: summing over the edges gives a vector along the polygon's normal
            // with a length of twice its area, for any winding. E.g. for the unit square in z = 0
            // walked from (0,0,0) to (1,0,0), (1,1,0) and (0,1,0), only the Z sum is nonzero (2),
            // which normalises to (0,0,1).
            for (int liAt = 0; liAt < lNCorners; liAt++)
            {
                UWVector3 lOBegin = pOCorners[liAt];
                UWVector3 lOEnd = pOCorners[(liAt + 1) % lNCorners];
                lDOX += (lOBegin.Y - lOEnd.Y) * (lOBegin.Z + lOEnd.Z);
                lDOY += (lOBegin.Z - lOEnd.Z) * (lOBegin.X + lOEnd.X);
                lDOZ += (lOBegin.X - lOEnd.X) * (lOBegin.Y + lOEnd.Y);
                lDCX += lOBegin.X;
                lDCY += lOBegin.Y;
                lDCZ += lOBegin.Z;
            }
            double lDMagnitude = System.Math.Sqrt(lDOX * lDOX + lDOY * lDOY + lDOZ * lDOZ);
            // Collinear or collapsed corners give no direction, so the side test's own normal is
            // used instead.
            if (lDMagnitude < 0.000000000001)
            {
                lDOX = pdNX;
                lDOY = pdNY;
                lDOZ = pdNZ;
                lDMagnitude = 1.0;
            }
            lDOX /= lDMagnitude;
            lDOY /= lDMagnitude;
            lDOZ /= lDMagnitude;
            // Turned to face the same way as the side test's normal, so lifting along it moves
            // toward the face's front.
            if (lDOX * pdNX + lDOY * pdNY + lDOZ * pdNZ < 0.0)
            {
                lDOX = -lDOX;
                lDOY = -lDOY;
                lDOZ = -lDOZ;
            }
            // The plane passes through the corners' average point.
            double lDOD = -(lDOX * lDCX + lDOY * lDCY + lDOZ * lDCZ) / lNCorners;
            // Starts at zero, so even a face lying below its own fitted plane leaves the next face
            // at least RankOffset above that plane.
            double lDAbove = 0.0;
            foreach (UWVector3 lOCorner in pOCorners)
            {
                lDAbove = System.Math.Max(lDAbove, lDOX * lOCorner.X + lDOY * lOCorner.Y + lDOZ * lOCorner.Z + lDOD);
            }
            return new LaidFace
            {
                Corners = pOCorners,
                Original = pOOriginal,
                NX = pdNX,
                NY = pdNY,
                NZ = pdNZ,
                ONX = lDOX,
                ONY = lDOY,
                ONZ = lDOZ,
                OD = lDOD,
                Above = lDAbove
            };
        }

        private static bool fSameSurface(UWVector3[] pOCorners, double pdNX, double pdNY, double pdNZ, LaidFace pOEarlier)
        {
            // Both normals are unit length, so this is the cosine of the angle between them. A
            // value of 0.98 allows about 11.5 degrees and rejects faces that face opposite ways.
            if (pdNX * pOEarlier.NX + pdNY * pOEarlier.NY + pdNZ * pOEarlier.NZ < ParallelCosine)
            {
                return false;
            }
            foreach (UWVector3 lOCorner in pOCorners)
            {
                // Each corner must lie within PlaneTolerance of the earlier face's fitted plane,
                // not of its side-test plane.
                if (System.Math.Abs(pOEarlier.ONX * lOCorner.X + pOEarlier.ONY * lOCorner.Y + pOEarlier.ONZ * lOCorner.Z + pOEarlier.OD) > PlaneTolerance)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool fOverlap(UWVector3[] pOA, UWVector3[] pOB, double pdNX, double pdNY, double pdNZ)
        {
            // Two axes spanning the plane the polygons share, with its normal, and both faces' vertices
            // taken along those as coordinates in it.
            double lDUX, lDUY, lDUZ;
            // U is the normal crossed with the X axis, or with the Y axis when the normal lies
            // within about 26 degrees of X. This keeps U's length before normalising at least
            // sqrt(1 - 0.81), about 0.44, so the division never nears zero.
            if (System.Math.Abs(pdNX) < 0.9)
            {
                lDUX = 0.0;
                lDUY = pdNZ;
                lDUZ = -pdNY;
            }
            else
            {
                lDUX = -pdNZ;
                lDUY = 0.0;
                lDUZ = pdNX;
            }
            double lDUMagnitude = System.Math.Sqrt(lDUX * lDUX + lDUY * lDUY + lDUZ * lDUZ);
            lDUX /= lDUMagnitude;
            lDUY /= lDUMagnitude;
            lDUZ /= lDUMagnitude;
            // V is the normal crossed with U. Both are unit length and perpendicular to the
            // normal, so (U, V) are orthonormal coordinates in the plane.
            double lDVX = pdNY * lDUZ - pdNZ * lDUY;
            double lDVY = pdNZ * lDUX - pdNX * lDUZ;
            double lDVZ = pdNX * lDUY - pdNY * lDUX;
            // Both outlines are flattened in the same frame. The test then runs both ways, because
            // a small polygon can fall between the samples of a large one's grid while the large
            // one still covers samples of the small one's.
            double[] lOA = fFlat(pOA, lDUX, lDUY, lDUZ, lDVX, lDVY, lDVZ);
            double[] lOB = fFlat(pOB, lDUX, lDUY, lDUZ, lDVX, lDVY, lDVZ);
            // Whether any sample point lies inside both polygons; touching along an edge alone
            // does not count.
            return fAnySampleInside(lOA, lOB) || fAnySampleInside(lOB, lOA);
        }

        private static double[] fFlat(UWVector3[] pOCorners, double pdUX, double pdUY, double pdUZ, double pdVX, double pdVY, double pdVZ)
        {
            double[] lOFlat = new double[pOCorners.Length * 2];
            for (int liVertex = 0; liVertex < pOCorners.Length; liVertex++)
            {
                UWVector3 lOCorner = pOCorners[liVertex];
                lOFlat[liVertex * 2] = pdUX * lOCorner.X + pdUY * lOCorner.Y + pdUZ * lOCorner.Z;
                lOFlat[liVertex * 2 + 1] = pdVX * lOCorner.X + pdVY * lOCorner.Y + pdVZ * lOCorner.Z;
            }
            return lOFlat;
        }

        private static bool fAnySampleInside(double[] pPolygon, double[] pOther)
        {
            int lNVertices = pPolygon.Length / 2;
            double lLeft = double.MaxValue;
            double lBottom = double.MaxValue;
            double lRight = double.MinValue;
            double lTop = double.MinValue;
            for (int liVertex = 0; liVertex < lNVertices; liVertex++)
            {
                lLeft = System.Math.Min(lLeft, pPolygon[liVertex * 2]);
                lRight = System.Math.Max(lRight, pPolygon[liVertex * 2]);
                lBottom = System.Math.Min(lBottom, pPolygon[liVertex * 2 + 1]);
                lTop = System.Math.Max(lTop, pPolygon[liVertex * 2 + 1]);
            }
            // Uses the cell centres of a 16 by 16 grid over pPolygon's bounding box: for a box
            // from 0 to 1 the samples are 1/32, 3/32 up to 31/32, never on the box edge. Returns
            // at the first hit.
            for (int liX = 0; liX < SampleGrid; liX++)
            {
                double lDX = lLeft + (lRight - lLeft) * (liX + 0.5) / SampleGrid;
                for (int liY = 0; liY < SampleGrid; liY++)
                {
                    double lDY = lBottom + (lTop - lBottom) * (liY + 0.5) / SampleGrid;
                    if (fInside(lDX, lDY, pPolygon) && fInside(lDX, lDY, pOther))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool fInside(double pdX, double pdY, double[] pPolygon)
        {
            int lNVertices = pPolygon.Length / 2;
            bool lBInside = false;
            // Even-odd ray cast toward +X: each edge that the horizontal line through the point
            // crosses to the point's right flips the result.
            for (int liAt = 0, liPrevious = lNVertices - 1; liAt < lNVertices; liPrevious = liAt++)
            {
                double lDAtX = pPolygon[liAt * 2];
                double lDAtY = pPolygon[liAt * 2 + 1];
                double lDPreviousX = pPolygon[liPrevious * 2];
                double lDPreviousY = pPolygon[liPrevious * 2 + 1];
                // A point within OverlapMargin of any edge counts as outside, so polygons that
                // share only an edge find no common sample.
                if (fEdgeDistance(pdX, pdY, lDAtX, lDAtY, lDPreviousX, lDPreviousY) < OverlapMargin)
                {
                    return false; // on the edge
                }
                // The first half requires the edge's ends to lie on opposite sides of the point's
                // Y, so the division that follows never has a zero denominator.
                if ((lDAtY > pdY) != (lDPreviousY > pdY) &&
                    pdX < (lDPreviousX - lDAtX) * (pdY - lDAtY) / (lDPreviousY - lDAtY) + lDAtX)
                {
                    lBInside = !lBInside;
                }
            }
            return lBInside;
        }

        private static double fEdgeDistance(double pdX, double pdY, double pdXA, double pdYA, double pdXB, double pdYB)
        {
            double lDABX = pdXB - pdXA;
            double lDABY = pdYB - pdYA;
            double lDLength = lDABX * lDABX + lDABY * lDABY;
            // Projects onto the segment and clamps to its ends; a zero-length edge is measured to
            // its first point.
            double lDT = lDLength < 0.000000000000000001 ? 0.0 : System.Math.Max(0.0, System.Math.Min(1.0, ((pdX - pdXA) * lDABX + (pdY - pdYA) * lDABY) / lDLength));
            double lDDX = pdXA + lDT * lDABX - pdX;
            double lDDY = pdYA + lDT * lDABY - pdY;
            return System.Math.Sqrt(lDDX * lDDX + lDDY * lDDY);
        }

        private static void fPaintOver(UWVector3[] pOCorners, LaidFace pOEarlier)
        {
            // Lift each corner to RankOffset above the highest point of the earlier face.
            for (int liVertex = 0; liVertex < pOCorners.Length; liVertex++)
            {
                UWVector3 lOCorner = pOCorners[liVertex];
                double lDGap = RankOffset + pOEarlier.Above - (pOEarlier.ONX * lOCorner.X + pOEarlier.ONY * lOCorner.Y + pOEarlier.ONZ * lOCorner.Z + pOEarlier.OD);
                // Corners already high enough stay where they are, so a lift never lowers a
                // corner.
                if (lDGap > 0.0)
                {
                    pOCorners[liVertex] = new UWVector3(
                        (float)(lOCorner.X + pOEarlier.ONX * lDGap),
                        (float)(lOCorner.Y + pOEarlier.ONY * lDGap),
                        (float)(lOCorner.Z + pOEarlier.ONZ * lDGap));
                }
            }
        }

        /// <summary>
        /// The last of a face's side tests that is a plane rather than a register test, or null.
        /// </summary>
        private static UW3DModelSideTest fInnermostPlane(UW3DModelFace pOFace)
        {
            if (pOFace.SideTests == null)
            {
                return null;
            }
            // Scanned from the end, so the last plane test wins even when register tests follow
            // it.
            for (int liTest = pOFace.SideTests.Count - 1; liTest >= 0; liTest--)
            {
                if (!pOFace.SideTests[liTest].Register)
                {
                    return pOFace.SideTests[liTest];
                }
            }
            return null;
        }

        private static bool fPlane(UW3DModelSideTest pOTest, out double pdNX, out double pdNY, out double pdNZ, out double pdD)
        {
            // The test's normal with its Y and Z swapped, normalised, and its point scaled by 1/256.
            double lDNX = pOTest.NX;
            double lDNZ = pOTest.NZ;
            double lDNY = pOTest.NY;
            double lDMagnitude = System.Math.Sqrt(lDNX * lDNX + lDNZ * lDNZ + lDNY * lDNY);
            pdNX = pdNY = pdNZ = pdD = 0.0;
            // The components are integers, so the magnitude falls below 1 only for a zero normal,
            // which gives no plane.
            if (lDMagnitude < 1.0)
            {
                return false;
            }
            pdNX = lDNX / lDMagnitude;
            pdNY = lDNZ / lDMagnitude;
            pdNZ = lDNY / lDMagnitude;
            // The plane passes through the test's point divided by 256, with the same Y/Z swap as
            // the normal.
            pdD = -(pdNX * pOTest.PX + pdNY * pOTest.PZ + pdNZ * pOTest.PY) / 256.0;
            return true;
        }

        private static bool fAllNear(UWVector3[] pOCorners, double pdNX, double pdNY, double pdNZ, double pdD)
        {
            foreach (UWVector3 lOCorner in pOCorners)
            {
                if (System.Math.Abs(pdNX * lOCorner.X + pdNY * lOCorner.Y + pdNZ * lOCorner.Z + pdD) > PlaneTolerance)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
