using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The running level as the motion code sees it (IUWMotionWorld), kept on the level loader's
/// object: its tiles and the bodies in them, the creatures' motion, route and traverse for the
/// current level, and the world's side of what a mover pushes or touches.
/// </summary>
public sealed class UWMotionHost : MonoBehaviour, IUWMotionWorld
{
    // A blow's probe found no object at all, or objects but none in its height.
    public const int NoObject = -2;
    public const int NoneInHeight = -1;

    private UWLevelLoader mOLoader;
    private UWLevel mOLevel;
    private UWCreatureMotion mOCreatureMotion;
    private UWTileRoute mORoute;
    private UWTileTraverse mOTraverse;
    private readonly Dictionary<UWObject, int> mOIndices = new Dictionary<UWObject, int>();
    private List<UWObject> mOIndexedList;
    private int miIndexedCount = -1;
    private int miIndexedFrame = -1;

    /// <summary>The loader's motion host, made on first use; null without a loader.</summary>
    public static UWMotionHost Ensure(UWLevelLoader pOLoader)
    {
        if (pOLoader == null)
        {
            return null;
        }
        UWMotionHost lOHost = pOLoader.GetComponent<UWMotionHost>();
        if (lOHost == null)
        {
            lOHost = pOLoader.gameObject.AddComponent<UWMotionHost>();
        }
        lOHost.mOLoader = pOLoader;
        return lOHost;
    }

    public UWCreatureMotion CreatureMotion
    {
        get { fFollowLevel(); return mOCreatureMotion; }
    }

    public UWTileRoute TileRoute
    {
        get { fFollowLevel(); return mORoute; }
    }

    public UWTileTraverse TileTraverse
    {
        get { fFollowLevel(); return mOTraverse; }
    }

    // The object list's second part, the objects that do not move by themselves.
    public static bool IsStaticIndex(int piIndex)
    {
        return UWLevArkLayout.IsStaticSlot(piIndex);
    }

    public UWObject StaticObjectAt(int piIndex)
    {
        List<UWObject> lOList = fLevel() != null ? mOLevel.Masterlist : null;
        return IsStaticIndex(piIndex) && lOList != null && piIndex < lOList.Count ? lOList[piIndex] : null;
    }

    /// <summary>A door cannot close on a creature or the player standing in its tile.</summary>
    public bool ClosedDoorBlocked(UWObject pODoor)
    {
        UWLevel lOLevel = fLevel();
        UWTile lOTile = lOLevel != null && pODoor != null ? lOLevel.GetTile(pODoor.TileX, pODoor.TileY) : null;
        if (lOTile == null)
        {
            return false;
        }
        foreach (UWObject lOObject in lOTile.ObjectsInTile)
        {
            if (lOObject is UWNpc)
            {
                return true;
            }
        }
        UWWorld lOWorld = UWWorld.Of(mOLoader);
        UWSpot lOFeet = lOWorld != null && lOWorld.Avatar != null ? lOWorld.Avatar.FeetSpot : UWSpot.Nowhere;
        return lOFeet.Tile.X == pODoor.TileX && lOFeet.Tile.Y == pODoor.TileY;
    }

    /// <summary>
    /// What a blow at a place (eighths) strikes: the body nearest the striker among those whose
    /// square (its radius) meets the blow's and whose height meets the blow's band. Its index, or
    /// NoObject when the cells held none, or NoneInHeight when none was in the band.
    /// </summary>
    public int FindBlowTarget(int piX8, int piY8, int piZBottom, int piRadius, int piHeight, int piFromX8, int piFromY8,
        out UWObject pOStruck, out UWCritter pOCritter)
    {
        pOStruck = null;
        pOCritter = null;
        UWLevel lOLevel = fLevel();
        if (lOLevel == null)
        {
            return NoObject;
        }
        UWCommonObjectProperties lOProperties = mOLoader.UWDataImporter != null ? mOLoader.UWDataImporter.CommonObjectProperties : null;
        List<UWMotionBody> lOBodies = new List<UWMotionBody>();
        bool lbAny = false;
        int liBest = NoneInHeight;
        long llBestDistance = long.MaxValue;
        // A body in the next tile may reach into the blow's square.
        for (int liTileY = ((piY8 - piRadius) >> 3) - 1; liTileY <= ((piY8 + piRadius) >> 3) + 1; liTileY++)
        {
            for (int liTileX = ((piX8 - piRadius) >> 3) - 1; liTileX <= ((piX8 + piRadius) >> 3) + 1; liTileX++)
            {
                lOBodies.Clear();
                GetBodiesInTile(liTileX, liTileY, lOBodies);
                foreach (UWMotionBody lOBody in lOBodies)
                {
                    int liX8 = (liTileX << 3) + lOBody.XPos;
                    int liY8 = (liTileY << 3) + lOBody.YPos;
                    UWCommonObjectProperties.Entry lOEntry = default;
                    bool lbEntry = lOProperties != null && lOProperties.TryGet(lOBody.ItemId, out lOEntry);
                    int liReach = piRadius + (lbEntry ? lOEntry.Radius : 0);
                    if (System.Math.Abs(liX8 - piX8) > liReach || System.Math.Abs(liY8 - piY8) > liReach)
                    {
                        continue;
                    }
                    lbAny = true;
                    int liTop = lOBody.ZPos + (lbEntry ? System.Math.Max(1, lOEntry.Height) : 1);
                    if (liTop <= piZBottom || lOBody.ZPos >= piZBottom + piHeight)
                    {
                        continue;
                    }
                    long llDx = liX8 - piFromX8, llDy = liY8 - piFromY8;
                    if (llDx * llDx + llDy * llDy < llBestDistance)
                    {
                        llBestDistance = llDx * llDx + llDy * llDy;
                        liBest = lOBody.Index;
                    }
                }
            }
        }
        if (!lbAny)
        {
            return NoObject;
        }
        if (liBest >= 0 && liBest < lOLevel.Masterlist.Count)
        {
            pOStruck = lOLevel.Masterlist[liBest];
            pOCritter = pOStruck is UWNpc ? UWCritter.AtIndex(liBest) : null;
        }
        return liBest;
    }

    // --- IUWMotionWorld --------------------------------------------------------

    public bool TryGetTile(int piTileX, int piTileY, out int piType, out int piFloor, out int piTerrain)
    {
        UWLevel lOLevel = fLevel();
        UWTile lOTile = lOLevel != null && piTileX >= 0 && piTileY >= 0 && piTileX < 64 && piTileY < 64
            ? lOLevel.GetTile(piTileX, piTileY) : null;
        if (lOTile == null)
        {
            piType = 0;
            piFloor = 0;
            piTerrain = 0;
            return false;
        }
        piType = (int)lOTile.TileType;
        piFloor = (lOTile.FloorHeight >> 4) & 15;
        piTerrain = UWReachMeasure.TerrainClassAt(mOLoader.UWDataImporter != null ? mOLoader.UWDataImporter.Terrain : null, lOTile);
        return true;
    }

    public void GetBodiesInTile(int piTileX, int piTileY, List<UWMotionBody> pOBodies)
    {
        UWLevel lOLevel = fLevel();
        UWTile lOTile = lOLevel != null && piTileX >= 0 && piTileY >= 0 && piTileX < 64 && piTileY < 64
            ? lOLevel.GetTile(piTileX, piTileY) : null;
        if (lOTile == null)
        {
            return;
        }
        fIndex(lOLevel.Masterlist);
        foreach (UWObject lOObject in lOTile.ObjectsInTile)
        {
            int liIndex;
            if (lOObject == null || !mOIndices.TryGetValue(lOObject, out liIndex))
            {
                continue;
            }
            pOBodies.Add(new UWMotionBody
            {
                Index = liIndex,
                ItemId = lOObject.ID,
                XPos = lOObject.XPos & 7,
                YPos = lOObject.YPos & 7,
                ZPos = lOObject.ZPos & 127,
                IsMobile = UWLevArkLayout.IsMobileSlot(liIndex),
                IsCreature = lOObject is UWNpc
            });
        }
    }

    /// <summary>A shove: a creature takes the heading and speed; a thing slides an eighth along it.</summary>
    public void PushObject(int piIndex, int piHeading, int piSpeed, int piLift, int piTileX, int piTileY)
    {
        UWLevel lOLevel = fLevel();
        UWObject lOObject = lOLevel != null && piIndex >= 0 && piIndex < lOLevel.Masterlist.Count ? lOLevel.Masterlist[piIndex] : null;
        if (lOObject == null)
        {
            return;
        }
        UWCritter lOCritter = lOObject is UWNpc ? UWCritter.AtIndex(piIndex) : null;
        if (lOCritter != null && lOCritter.Actor != null)
        {
            UWCreatureMotion.Push(lOCritter.Actor.Record, piHeading >> 8, piSpeed >> 4, piLift);
            return;
        }
        int liSin, liCos;
        UWMotionTables.SinCosCoarse(16384 - piHeading, out liSin, out liCos);
        int liX = lOObject.XPos + System.Math.Sign(liCos);
        int liY = lOObject.YPos + System.Math.Sign(liSin);
        // A thing stays in its tile.
        if (liX >= 0 && liX <= 7 && liY >= 0 && liY <= 7)
        {
            lOObject.XPos = (ushort)liX;
            lOObject.YPos = (ushort)liY;
            UWWorld lOWorld = UWWorld.Of(mOLoader);
            if (lOWorld != null)
            {
                lOWorld.RedrawObject(lOObject);
            }
        }
    }

    // A thing that works when run into is worked as if used.
    public void UseOnMover(int piIndex, int piMoverIndex, int piTileX, int piTileY)
    {
        UWObject lOObject = fObjectAt(piIndex);
        if (lOObject == null)
        {
            return;
        }
        if (UWGameRun.IsSecondGameWorld)
        {
            UWTriggerSystem.CheckTrapUw2(lOObject, UWTrapRulesUw2.UseMode, piTileX, piTileY, mOLoader,
                fSetter(piMoverIndex));
            return;
        }
        UWTriggerSystem.TryFireSwitch(lOObject, mOLoader, UWScene.Interaction);
    }

    public void TriggerMove(int piMoverIndex, int piTriggerIndex, int piTileX, int piTileY)
    {
        UWObject lOTrigger = fObjectAt(piTriggerIndex);
        if (lOTrigger == null)
        {
            return;
        }
        if (UWGameRun.IsSecondGameWorld)
        {
            UWTriggerSystem.UseTriggerUw2(lOTrigger, lOTrigger, UWTrapRulesUw2.MoveMode, mOLoader, 0);
            return;
        }
        // The trigger stands for the square the mover came onto.
        UWTriggerSystem.FireTraps(lOTrigger, lOTrigger, mOLoader, UWScene.Interaction);
    }

    public int Random()
    {
        return UWRandom.Next(32768);
    }

    private static UWTrapRules.Setter fSetter(int piMoverIndex)
    {
        return piMoverIndex == UWPlayerMotion.PlayerIndex ? UWTrapRules.Setter.Player : UWTrapRules.Setter.Creature;
    }

    private UWObject fObjectAt(int piIndex)
    {
        UWLevel lOLevel = fLevel();
        return lOLevel != null && piIndex >= 0 && piIndex < lOLevel.Masterlist.Count ? lOLevel.Masterlist[piIndex] : null;
    }

    private UWLevel fLevel()
    {
        fFollowLevel();
        return mOLevel;
    }

    // A new level brings its own creature motion, route and traverse.
    private void fFollowLevel()
    {
        UWLevel lOLevel = mOLoader != null ? mOLoader.CurrentLevel : null;
        if (lOLevel == mOLevel && (lOLevel == null || mOCreatureMotion != null))
        {
            return;
        }
        mOLevel = lOLevel;
        miIndexedCount = -1;
        if (lOLevel == null)
        {
            mOCreatureMotion = null;
            mORoute = null;
            mOTraverse = null;
            return;
        }
        UWTerrain lOTerrain = mOLoader.UWDataImporter != null ? mOLoader.UWDataImporter.Terrain : null;
        mOCreatureMotion = new UWCreatureMotion(lOLevel, lOTerrain);
        mORoute = new UWTileRoute();
        mOTraverse = new UWTileTraverse(lOLevel, lOTerrain);
    }

    // Where each object stands in the list, rebuilt once a frame or when the list changes.
    private void fIndex(List<UWObject> pOList)
    {
        if (pOList == mOIndexedList && pOList.Count == miIndexedCount && Time.frameCount == miIndexedFrame)
        {
            return;
        }
        mOIndexedList = pOList;
        miIndexedCount = pOList.Count;
        miIndexedFrame = Time.frameCount;
        mOIndices.Clear();
        for (int liIndex = 0; liIndex < pOList.Count; liIndex++)
        {
            if (pOList[liIndex] != null && !mOIndices.ContainsKey(pOList[liIndex]))
            {
                mOIndices[pOList[liIndex]] = liIndex;
            }
        }
    }
}
