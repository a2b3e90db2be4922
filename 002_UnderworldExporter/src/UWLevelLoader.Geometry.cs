using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The level loader's walls, floors and ceilings: one mesh for each block of 8 x 8 tiles, each
/// with its collider, and with each triangle bound to the tile it belongs to (UWLevelChunk), so a
/// look at a wall or a floor names its texture.
/// </summary>
public partial class UWLevelLoader
{
    /// <summary>Tiles along each side of a block of geometry.</summary>
    public const int BlockTiles = 8;

    /// <summary>Rebuilds the walls and floors after the tiles changed (a trap raised a floor, opened a wall).</summary>
    public void RebuildGeometry()
    {
        if (HasWorld)
        {
            fBuildGeometry();
        }
    }

    private void fBuildGeometry()
    {
        for (int liChild = mOGeometryRoot.childCount - 1; liChild >= 0; liChild--)
        {
            Transform lOOld = mOGeometryRoot.GetChild(liChild);
            lOOld.SetParent(null, false);
            Destroy(lOOld.gameObject);
        }
        UWLevel lOLevel = CurrentLevel;
        if (lOLevel == null || lOLevel.TileData == null)
        {
            return;
        }
        for (int liBlockY = 0; liBlockY < 64; liBlockY += BlockTiles)
        {
            for (int liBlockX = 0; liBlockX < 64; liBlockX += BlockTiles)
            {
                Block lOBlock = new Block();
                for (int liY = liBlockY; liY < liBlockY + BlockTiles; liY++)
                {
                    for (int liX = liBlockX; liX < liBlockX + BlockTiles; liX++)
                    {
                        fBuildTile(lOLevel, liX, liY, lOBlock);
                    }
                }
                if (lOBlock.Tiles.Count > 0)
                {
                    fMakeBlock(lOBlock, liBlockX, liBlockY);
                }
            }
        }
    }

    /// <summary>One block's mesh on its own object, with its collider and its triangles' tiles.</summary>
    private void fMakeBlock(Block pOBlock, int piBlockX, int piBlockY)
    {
        GameObject lOChunk = new GameObject("Chunk " + piBlockX / BlockTiles + "/" + piBlockY / BlockTiles);
        lOChunk.transform.SetParent(mOGeometryRoot, false);
        Mesh lOMesh = new Mesh { name = lOChunk.name };
        lOMesh.SetVertices(pOBlock.Vertices);
        lOMesh.SetUVs(0, pOBlock.Uvs);
        lOMesh.SetUVs(1, pOBlock.Textures);
        lOMesh.SetTriangles(pOBlock.Triangles, 0);
        lOMesh.RecalculateNormals();
        lOMesh.RecalculateBounds();
        lOChunk.AddComponent<MeshFilter>().sharedMesh = lOMesh;
        lOChunk.AddComponent<MeshRenderer>().sharedMaterial = mODungeon;
        lOChunk.AddComponent<MeshCollider>().sharedMesh = lOMesh;
        lOChunk.AddComponent<UWLevelChunk>().Bind(CurrentLevelIndex, pOBlock.Tiles.ToArray());
    }

    /// <summary>A tile's floor and ceiling, and the walls that face into it.</summary>
    private static void fBuildTile(UWLevel pOLevel, int piX, int piY, Block pOBlock)
    {
        UWTile lOTile = pOLevel.GetTile(piX, piY);
        if (lOTile == null || lOTile.TileType == UWTile.TileTypeEnum.solid)
        {
            return;
        }
        int liIndex = new UWTilePos(piX, piY).Index;
        float lfX0 = piX * UWUnits.TileWorldSize, lfX1 = lfX0 + UWUnits.TileWorldSize;
        float lfZ0 = piY * UWUnits.TileWorldSize, lfZ1 = lfZ0 + UWUnits.TileWorldSize;
        float lfCeiling = UWUnits.ZPosToWorld(UWMotionCore.CeilingZ);
        // The floor's four corners: south-west, south-east, north-east, north-west.
        Vector3[] laFloor =
        {
            new Vector3(lfX0, fCornerHeight(lOTile, 0, 0), lfZ0), new Vector3(lfX1, fCornerHeight(lOTile, 1, 0), lfZ0),
            new Vector3(lfX1, fCornerHeight(lOTile, 1, 1), lfZ1), new Vector3(lfX0, fCornerHeight(lOTile, 0, 1), lfZ1),
        };
        Vector3[] laCeiling =
        {
            new Vector3(lfX0, lfCeiling, lfZ0), new Vector3(lfX1, lfCeiling, lfZ0), new Vector3(lfX1, lfCeiling, lfZ1), new Vector3(lfX0, lfCeiling, lfZ1),
        };
        int[] laOpen = fOpenCorners(lOTile.TileType);
        pOBlock.AddFlat(laFloor, laOpen, lOTile.TextureFloor, liIndex, false);
        pOBlock.AddFlat(laCeiling, laOpen, lOTile.TextureFloor, liIndex, true);

        // The four sides: south, east, north, west, each from its first corner to its second.
        for (int liSide = 0; liSide < 4; liSide++)
        {
            if (fIsClosedSide(lOTile.TileType, liSide))
            {
                continue;
            }
            int liA = liSide, liB = (liSide + 1) & 3;
            UWTile lONeighbour = pOLevel.GetTile(piX + msaSideX[liSide], piY + msaSideY[liSide]);
            bool lbWall = lONeighbour == null || lONeighbour.TileType == UWTile.TileTypeEnum.solid
                || fIsClosedSide(lONeighbour.TileType, (liSide + 2) & 3);
            UWTile lOOwner = lONeighbour ?? lOTile;
            int liOwner = lONeighbour != null ? new UWTilePos(lONeighbour.X, lONeighbour.Z).Index : liIndex;
            if (lbWall)
            {
                pOBlock.AddWall(laFloor[liA], laFloor[liB], lfCeiling, lfCeiling, lOOwner.TextureWall, liOwner);
                continue;
            }
            // A higher floor beyond shows its step: from this floor up to that one along the side.
            float lfStepA = fCornerHeight(lONeighbour, msaCornerX[liA], msaCornerY[liA]);
            float lfStepB = fCornerHeight(lONeighbour, msaCornerX[liB], msaCornerY[liB]);
            if (lfStepA > laFloor[liA].y + 0.01f || lfStepB > laFloor[liB].y + 0.01f)
            {
                pOBlock.AddWall(laFloor[liA], laFloor[liB], Mathf.Max(lfStepA, laFloor[liA].y), Mathf.Max(lfStepB, laFloor[liB].y),
                    lONeighbour.TextureWall, liOwner);
            }
        }
        // A diagonal's own wall across the tile, between its two closed corners' neighbours.
        if (laOpen.Length == 3)
        {
            int liFirst = -1, liSecond = -1;
            for (int liCorner = 0; liCorner < 4; liCorner++)
            {
                if (System.Array.IndexOf(laOpen, liCorner) < 0) continue;
                if (System.Array.IndexOf(laOpen, (liCorner + 1) & 3) < 0) liFirst = liCorner;
                if (System.Array.IndexOf(laOpen, (liCorner + 3) & 3) < 0) liSecond = liCorner;
            }
            pOBlock.AddWall(laFloor[liFirst], laFloor[liSecond], lfCeiling, lfCeiling, lOTile.TextureWall, liIndex);
        }
    }

    // The sides' steps to the neighbour, and the corners' places in the tile (0 or 1 on each axis).
    private static readonly int[] msaSideX = { 0, 1, 0, -1 };
    private static readonly int[] msaSideY = { -1, 0, 1, 0 };
    private static readonly int[] msaCornerX = { 0, 1, 1, 0 };
    private static readonly int[] msaCornerY = { 0, 0, 1, 1 };

    /// <summary>The floor's height at a corner of the tile: its step, raised on a slope's high side.</summary>
    private static float fCornerHeight(UWTile pOTile, int piCornerX, int piCornerY)
    {
        // The corner as a point of a tile laid at the origin.
        return UWTileQueries.FloorHeightAt(pOTile, piCornerX * UWUnits.TileWorldSize, piCornerY * UWUnits.TileWorldSize, 0, 0);
    }

    /// <summary>The corners (south-west 0 round to north-west 3) of a tile's open floor.</summary>
    private static int[] fOpenCorners(UWTile.TileTypeEnum peType)
    {
        switch (peType)
        {
            case UWTile.TileTypeEnum.diagonal_se: return new[] { 0, 1, 2 };
            case UWTile.TileTypeEnum.diagonal_sw: return new[] { 0, 1, 3 };
            case UWTile.TileTypeEnum.diagonal_ne: return new[] { 1, 2, 3 };
            case UWTile.TileTypeEnum.diagonal_nw: return new[] { 0, 2, 3 };
            default: return new[] { 0, 1, 2, 3 };
        }
    }

    /// <summary>Whether a side (south 0, east 1, north 2, west 3) of a diagonal tile lies on its closed half.</summary>
    private static bool fIsClosedSide(UWTile.TileTypeEnum peType, int piSide)
    {
        int[] laOpen = fOpenCorners(peType);
        return laOpen.Length == 3
            && (System.Array.IndexOf(laOpen, piSide) < 0 || System.Array.IndexOf(laOpen, (piSide + 1) & 3) < 0);
    }

    /// <summary>One block's mesh as it is built: its vertices, their uvs and textures, the triangles and their tiles.</summary>
    private sealed class Block
    {
        public readonly List<Vector3> Vertices = new List<Vector3>();
        public readonly List<Vector2> Uvs = new List<Vector2>();
        public readonly List<Vector2> Textures = new List<Vector2>();
        public readonly List<int> Triangles = new List<int>();
        public readonly List<int> Tiles = new List<int>();

        /// <summary>A floor or a ceiling over the open corners, as a fan from the first.</summary>
        public void AddFlat(Vector3[] paCorners, int[] paOpen, int piTexture, int piTile, bool pbFacesDown)
        {
            int liFirst = Vertices.Count;
            foreach (int liCorner in paOpen)
            {
                Vector3 lOAt = paCorners[liCorner];
                Vertices.Add(lOAt);
                Uvs.Add(new Vector2(lOAt.x / UWUnits.TileWorldSize, lOAt.z / UWUnits.TileWorldSize));
                Textures.Add(new Vector2(piTexture, pbFacesDown ? 1f : 0f));
            }
            for (int liAt = 1; liAt + 1 < paOpen.Length; liAt++)
            {
                fTriangle(liFirst, liFirst + liAt, liFirst + liAt + 1, pbFacesDown, piTile);
            }
        }

        /// <summary>A wall along an edge, from its floor points up to the heights given.</summary>
        public void AddWall(Vector3 pOA, Vector3 pOB, float pfTopA, float pfTopB, int piTexture, int piTile)
        {
            int liFirst = Vertices.Count;
            float lfLength = Vector3.Distance(new Vector3(pOA.x, 0f, pOA.z), new Vector3(pOB.x, 0f, pOB.z)) / UWUnits.TileWorldSize;
            Vertices.Add(pOA);
            Vertices.Add(pOB);
            Vertices.Add(new Vector3(pOB.x, pfTopB, pOB.z));
            Vertices.Add(new Vector3(pOA.x, pfTopA, pOA.z));
            Uvs.Add(new Vector2(0f, pOA.y / UWUnits.TileWorldSize));
            Uvs.Add(new Vector2(lfLength, pOB.y / UWUnits.TileWorldSize));
            Uvs.Add(new Vector2(lfLength, pfTopB / UWUnits.TileWorldSize));
            Uvs.Add(new Vector2(0f, pfTopA / UWUnits.TileWorldSize));
            for (int liAt = 0; liAt < 4; liAt++)
            {
                Textures.Add(new Vector2(piTexture, 2f));
            }
            fTriangle(liFirst, liFirst + 1, liFirst + 2, false, piTile);
            fTriangle(liFirst, liFirst + 2, liFirst + 3, false, piTile);
        }

        private void fTriangle(int piA, int piB, int piC, bool pbReversed, int piTile)
        {
            Triangles.Add(piA);
            Triangles.Add(pbReversed ? piC : piB);
            Triangles.Add(pbReversed ? piB : piC);
            Tiles.Add(piTile);
        }
    }
}
