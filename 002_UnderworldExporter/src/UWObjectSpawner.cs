using System;
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// Builds the body of each object of a level: a picture standing up to face the view (or a 3-D
/// model's box), a collider as large as the object is, and what the kind of object needs beside
/// it - a creature's critter and damageable, a door's leaf, a switch's look, an animation, a
/// bridge's deck. Traps and triggers have no body. Each body is one new child of the root.
/// </summary>
public sealed class UWObjectSpawner
{
    /// <summary>World units per pixel of an object's picture.</summary>
    public const float WorldPerPixel = 1f;

    /// <summary>How thick a door's leaf is, in world units.</summary>
    public const float DoorThickness = 4f;

    private readonly UWLevelLoader mOLoader;
    private readonly Dictionary<UWTexture, Texture2D> mOPictures = new Dictionary<UWTexture, Texture2D>();
    private Material mOBillboard;

    public UWObjectSpawner(UWLevelLoader pOLoader)
    {
        mOLoader = pOLoader;
    }

    private DataImport fData => mOLoader != null ? mOLoader.UWDataImporter : null;

    /// <summary>Where an object stands in the world: its tile, its eighths in it, its height.</summary>
    public static Vector3 GetObjectWorldPosition(int piTileX, int piTileY, UWObject pOObject)
    {
        return UWViewpoint.SubTileToWorld(piTileX, piTileY, pOObject);
    }

    /// <summary>The body of an object the tile lists.</summary>
    public void SpawnSingleObject(int piTileX, int piTileZ, UWTile pOTile, UWObject pOObject, Transform pORoot)
    {
        fSpawn(piTileX, piTileZ, pOObject, pORoot);
    }

    /// <summary>The body of an object not on a tile's list (a flying thing, an effect's object).</summary>
    public void SpawnUnlistedObject(int piTileX, int piTileZ, UWTile pOTile, UWObject pOObject, Transform pORoot)
    {
        fSpawn(piTileX, piTileZ, pOObject, pORoot);
    }

    /// <summary>A picture of the game's art as a texture, made once per picture.</summary>
    public Texture2D PictureOf(UWTexture pOTexture)
    {
        if (pOTexture == null)
        {
            return null;
        }
        Texture2D lOPicture;
        if (!mOPictures.TryGetValue(pOTexture, out lOPicture) || lOPicture == null)
        {
            lOPicture = UnderworldRevisited.Build.UWSpriteXbr.FromTexture(pOTexture, FilterMode.Point, "Object " + pOTexture.Index, UWLevelLoader.SpriteScalePasses);
            mOPictures[pOTexture] = lOPicture;
        }
        return lOPicture;
    }

    /// <summary>Drops the pictures made, so the next bodies take them in the look now in force.</summary>
    public void ForgetPictures()
    {
        mOPictures.Clear();
    }

    private void fSpawn(int piTileX, int piTileZ, UWObject pOObject, Transform pORoot)
    {
        int liId = pOObject.ID;
        // Traps and triggers work unseen; nothing of them stands in the level.
        if (UWObjectIds.IsTrap(liId) || UWObjectIds.IsTrigger(liId))
        {
            return;
        }
        DataImport lOData = fData;
        UWCommonObjectProperties.Entry lOEntry = default;
        bool lbEntry = lOData != null && lOData.CommonObjectProperties != null && lOData.CommonObjectProperties.TryGet(liId, out lOEntry);

        GameObject lOBody = new GameObject(string.Format("{0} {1} ({2}/{3})", liId, fName(lOData, pOObject), piTileX, piTileZ));
        lOBody.transform.SetParent(pORoot, false);
        lOBody.transform.position = GetObjectWorldPosition(piTileX, piTileZ, pOObject);

        UWEntityInfo lOInfo = lOBody.AddComponent<UWEntityInfo>();
        lOInfo.ObjectData = pOObject;
        lOInfo.Description = fName(lOData, pOObject);
        lOInfo.IsDoor = UWObjectIds.IsDoor(liId);
        lOInfo.IsModel = lbEntry && lOEntry.Is3DModel;
        lOInfo.CanBePickedUp = liId < UWObjectIds.FirstDoor && !UWObjectIds.IsCreature(liId) && (!lbEntry || lOEntry.MassTenthStones > 0);
        fNameByTexture(lOData, pOObject, lOInfo);

        Texture2D lOPicture = PictureOf(pOObject.Texture);
        float lfRadius = UWUnits.EighthWorldSize * Mathf.Max(1, lbEntry ? lOEntry.Radius : 1);
        float lfHeight = UWUnits.ZPosToWorld(Mathf.Max(1, lbEntry ? lOEntry.Height : 4));
        if (lOInfo.IsDoor)
        {
            fBuildDoor(lOBody, pOObject, lOPicture, lfHeight);
        }
        else
        {
            if (lOPicture != null && !lOInfo.IsModel)
            {
                float lfScale = WorldPerPixel / (1 << UWLevelLoader.SpriteScalePasses);
                fBuildBillboard(lOBody, lOPicture, lOPicture.width * lfScale, lOPicture.height * lfScale);
                lfHeight = Mathf.Max(lfHeight, lOPicture.height * lfScale);
                lfRadius = Mathf.Max(lfRadius, lOPicture.width * lfScale * 0.5f);
            }
            BoxCollider lOBox = lOBody.AddComponent<BoxCollider>();
            lOBox.size = new Vector3(lfRadius * 2f, lfHeight, lfRadius * 2f);
            lOBox.center = new Vector3(0f, lfHeight * 0.5f, 0f);
            // Effects are seen through; what lies on the floor is walked over.
            lOBox.isTrigger = UWWorldPicker.IsPassThroughEffect(liId) || (lOInfo.CanBePickedUp && !(lbEntry && lOEntry.IsSolid));
        }

        if (pOObject is UWNpc lONpc && UWObjectIds.IsCreature(liId))
        {
            fBuildCritter(lOBody, lONpc, lOData);
        }
        else if (pOObject.GetCategory() == UWObject.ObjectCategoryEnum.Button || pOObject.GetCategory() == UWObject.ObjectCategoryEnum.Switch
            || pOObject.GetCategory() == UWObject.ObjectCategoryEnum.Lever)
        {
            lOBody.AddComponent<UWSwitchVisual>();
        }
        else if (liId == UWObjectIds.Bridge)
        {
            UWBridgePlane lOPlane = lOBody.AddComponent<UWBridgePlane>();
            lOPlane.Set(piTileX, piTileZ);
            UWOwnTile.RegisterBridge(piTileX, piTileZ, lOBody.transform.position.y);
        }
        else if (!lOInfo.CanBePickedUp && !lOInfo.IsDoor && (UWObjectIds.IsBoulder(liId) || (lbEntry && lOEntry.IsSolid)))
        {
            // Barrels, boxes and boulders can be struck to pieces.
            lOBody.AddComponent<UWDamageable>();
        }

        if (UWObjectIds.IsAnimated(liId))
        {
            fAnimate(lOBody, pOObject, lOPicture);
        }
        if (pOObject.IsHidden && !(pOObject is UWNpc))
        {
            lOBody.SetActive(false);
        }
    }

    /// <summary>The name the look gives: the object's own name from the strings.</summary>
    private static string fName(DataImport pOData, UWObject pOObject)
    {
        return pOData != null ? UWText.ObjectName(pOData, pOObject.ID, UWStackRules.IsStack(pOObject), false) : pOObject.ID.ToString();
    }

    /// <summary>A sign or a wall panel shows a wall picture, and is named by that picture's description.</summary>
    private void fNameByTexture(DataImport pOData, UWObject pOObject, UWEntityInfo pOInfo)
    {
        int liId = pOObject.ID;
        UWLevel lOLevel = mOLoader != null ? mOLoader.CurrentLevel : null;
        if (pOData == null || lOLevel == null || lOLevel.TextureInfos == null || (liId < 365 || liId > 367))
        {
            return;
        }
        int liSlot = pOObject.Owner;
        if (liSlot < 0 || liSlot >= lOLevel.TextureInfos.Length)
        {
            return;
        }
        string lsDescription = pOData.GetTextureDescription(lOLevel.TextureInfos[liSlot]);
        if (!string.IsNullOrEmpty(lsDescription))
        {
            pOInfo.Description = lsDescription;
            pOInfo.NamedByTexture = true;
        }
    }

    /// <summary>A picture on a quad of the size given that stands on the object's place; the renderer turns it to the view.</summary>
    private void fBuildBillboard(GameObject pOBody, Texture2D pOPicture, float pfWidth, float pfHeight)
    {
        float lfHalf = pfWidth * 0.5f;
        float lfTop = pfHeight;
        Mesh lOQuad = new Mesh { name = "Billboard" };
        lOQuad.vertices = new[] { new Vector3(-lfHalf, 0f, 0f), new Vector3(lfHalf, 0f, 0f), new Vector3(lfHalf, lfTop, 0f), new Vector3(-lfHalf, lfTop, 0f) };
        lOQuad.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };
        lOQuad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        lOQuad.RecalculateBounds();
        pOBody.AddComponent<MeshFilter>().sharedMesh = lOQuad;
        if (mOBillboard == null)
        {
            mOBillboard = new Material(Shader.Find(UWGroundShadowCasters.BillboardShaderName)) { name = "UW Billboard" };
        }
        Material lOMaterial = new Material(mOBillboard) { mainTexture = pOPicture };
        pOBody.AddComponent<MeshRenderer>().sharedMaterial = lOMaterial;
    }

    /// <summary>A creature: its body takes blows, its critter runs its record on the level.</summary>
    private void fBuildCritter(GameObject pOBody, UWNpc pONpc, DataImport pOData)
    {
        pOBody.AddComponent<UWDamageable>();
        UWCritter lOCritter = pOBody.AddComponent<UWCritter>();
        pOBody.AddComponent<UWCritterAnimator>();
        pOBody.AddComponent<UWCritterRemains>();
        UWObjectClassProperties.Critter lOStats = default;
        bool lbStats = pOData != null && pOData.ObjectClassProperties != null && pOData.ObjectClassProperties.TryGetCritter(pONpc.ID, out lOStats);
        lOCritter.Initialise(pONpc, lOStats, lbStats, mOLoader);
    }

    /// <summary>
    /// A door: a leaf across its tile that swings open (a portcullis rises) and takes blows. The
    /// leaf is as tall as the door's object or its picture, as every body is, and never less than
    /// three quarters of a tile; its picture covers it.
    /// </summary>
    private void fBuildDoor(GameObject pOBody, UWObject pOObject, Texture2D pOPicture, float pfHeight)
    {
        // A door stands across the middle of its tile; its heading says which way it faces.
        pOBody.transform.position = new Vector3(UWUnits.TileCentreToWorldAxis(pOObject.TileX), UWUnits.ZPosToWorld(pOObject.ZPos),
            UWUnits.TileCentreToWorldAxis(pOObject.TileY));
        pOBody.transform.rotation = Quaternion.Euler(0f, (pOObject.Heading & 7) * UWHeadings.DegreesPerEighth, 0f);
        float lfWidth = UWUnits.TileWorldSize * 0.5f;
        float lfHeight = Mathf.Max(UWUnits.TileWorldSize * 0.75f, pfHeight);
        if (pOPicture != null)
        {
            lfHeight = Mathf.Max(lfHeight, pOPicture.height * WorldPerPixel / (1 << UWLevelLoader.SpriteScalePasses));
        }
        BoxCollider lOBox = pOBody.AddComponent<BoxCollider>();
        lOBox.size = new Vector3(lfWidth, lfHeight, DoorThickness);
        lOBox.center = new Vector3(0f, lfHeight * 0.5f, 0f);
        if (pOPicture != null)
        {
            fBuildBillboard(pOBody, pOPicture, lfWidth, lfHeight);
        }
        DoorLeaf lOMover = pOBody.AddComponent<DoorLeaf>();
        lOMover.Height = lfHeight;
        lOMover.Rises = UWObjectIds.IsPortcullis(pOObject.ID) || UWObjectIds.IsPortcullis(pOObject.ID - UWObjectIds.OpenDoorOffset);
        lOMover.StartsOpen = UWObjectIds.IsOpenDoor(pOObject.ID);
        pOBody.AddComponent<UWDamageable>();
        pOBody.AddComponent<UWDoor>();
    }

    /// <summary>An animated object runs its pictures; one the level lists with a length ends when that is over.</summary>
    private void fAnimate(GameObject pOBody, UWObject pOObject, Texture2D pOPicture)
    {
        UWAnimatedBillboard lOBillboard = pOBody.AddComponent<UWAnimatedBillboard>();
        lOBillboard.SetFrames(fFramesOf(pOObject), UWAnimatedBillboard.DefaultFramesPerSecond);
        UWLevel lOLevel = mOLoader != null ? mOLoader.CurrentLevel : null;
        if (lOLevel == null)
        {
            return;
        }
        UWAnimationOverlay.Fate leFate = lOLevel.Animations.GetFate(pOObject, true, 0, out int liTicks);
        if (leFate == UWAnimationOverlay.Fate.ExpiresAndGoes || leFate == UWAnimationOverlay.Fate.ExpiresAndStops)
        {
            pOBody.AddComponent<UWAnimationExpiry>().Initialise(mOLoader, pOObject, liTicks / (float)UWCritterClock.TicksPerSecond,
                leFate == UWAnimationOverlay.Fate.ExpiresAndGoes);
        }
    }

    /// <summary>The pictures an animation steps through: its frames in the animation art, else its own picture.</summary>
    private List<Texture2D> fFramesOf(UWObject pOObject)
    {
        List<Texture2D> lOFrames = new List<Texture2D>();
        DataImport lOData = fData;
        List<UWTexture> lOArt = lOData != null && lOData.Textures != null ? lOData.Textures.GetTexturesByType(UWTexture.TextureTypes.ANIMO) : null;
        int liAnimation = pOObject.ID - UWObjectIds.FirstAnimated;
        int liFirst = liAnimation * UWAnimatedBillboard.FramesPerAnimation;
        for (int liFrame = 0; lOArt != null && liFrame < UWAnimatedBillboard.FramesPerAnimation && liFirst + liFrame < lOArt.Count; liFrame++)
        {
            Texture2D lOPicture = PictureOf(lOArt[liFirst + liFrame]);
            if (lOPicture != null) lOFrames.Add(lOPicture);
        }
        if (lOFrames.Count == 0 && PictureOf(pOObject.Texture) != null)
        {
            lOFrames.Add(PictureOf(pOObject.Texture));
        }
        return lOFrames;
    }

    /// <summary>
    /// A door's leaf: it swings a quarter turn (a portcullis rises into the ceiling) over a
    /// second, and tells its door when it has come to rest open or shut.
    /// </summary>
    public sealed class DoorLeaf : MonoBehaviour, IUsableDoor
    {
        public const float MoveSeconds = 1f;

        public bool Rises;
        public bool StartsOpen;
        /// <summary>How tall the leaf is; a portcullis rises by as much.</summary>
        public float Height = UWUnits.TileWorldSize * 0.75f;

        private readonly List<Collider> mOCoupled = new List<Collider>();
        private BoxCollider mOBlocker;
        private float mfOpen;
        private bool mbHeadingOpen;
        private Vector3 mOClosedPosition;
        private Quaternion mOClosedRotation;

        public event Action StateChanged;

        public Func<bool> ClosingBlocked { get; set; }

        public bool IsClosed => mfOpen <= 0f;
        public bool IsMoving => mbHeadingOpen ? mfOpen < 1f : mfOpen > 0f;
        public bool IsHeadingClosed => !mbHeadingOpen;

        private void Awake()
        {
            mOClosedPosition = transform.localPosition;
            mOClosedRotation = transform.localRotation;
            mbHeadingOpen = StartsOpen;
            mfOpen = StartsOpen ? 1f : 0f;
        }

        private void Start()
        {
            // The flags are set after the leaf is added, so its first place is taken here.
            mbHeadingOpen = StartsOpen;
            mfOpen = StartsOpen ? 1f : 0f;
            fShow();
        }

        public void StartUsingDoor()
        {
            // A door about to shut on something standing in its way stays open.
            if (mbHeadingOpen && ClosingBlocked != null && ClosingBlocked())
            {
                return;
            }
            mbHeadingOpen = !mbHeadingOpen;
        }

        public void AddCoupledCollider(Collider pOCollider)
        {
            if (pOCollider != null && !mOCoupled.Contains(pOCollider)) mOCoupled.Add(pOCollider);
        }

        public void SetTileBlocker(BoxCollider pOBlocker)
        {
            mOBlocker = pOBlocker;
            fShow();
        }

        private void Update()
        {
            float lfTarget = mbHeadingOpen ? 1f : 0f;
            if (Mathf.Approximately(mfOpen, lfTarget))
            {
                return;
            }
            mfOpen = Mathf.MoveTowards(mfOpen, lfTarget, Time.deltaTime / MoveSeconds);
            fShow();
            if (Mathf.Approximately(mfOpen, lfTarget))
            {
                mfOpen = lfTarget;
                StateChanged?.Invoke();
            }
        }

        private void fShow()
        {
            if (Rises)
            {
                transform.localPosition = mOClosedPosition + Vector3.up * (Height * mfOpen);
            }
            else
            {
                transform.localRotation = mOClosedRotation * Quaternion.Euler(0f, -90f * mfOpen, 0f);
            }
            // What closes the way is there only while the door is shut.
            bool lbBlocks = mfOpen <= 0f;
            foreach (Collider lOCollider in mOCoupled)
            {
                if (lOCollider != null) lOCollider.enabled = lbBlocks;
            }
            if (mOBlocker != null) mOBlocker.enabled = lbBlocks;
        }
    }
}
