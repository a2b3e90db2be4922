using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The remastered look's ground shadows: a soft dark disc on the floor under each creature and
/// thing that casts one (UWGroundShadowCasters), as wide as its hit-box times the settings'
/// ground shadow, as dark as that value says.
/// </summary>
public sealed class UWRemasterGroundShadows : IUWRemasterFeature
{
    public const string ShaderName = "UW/GroundShadow";

    /// <summary>The disc's edge fades over this share of its radius.</summary>
    private const float Softness = 0.5f;

    /// <summary>The disc floats this far over the floor, so it never sinks into it.</summary>
    private const float Lift = 0.02f;

    private readonly UWRenderPathHost mOHost;
    private readonly Dictionary<UWEntityInfo, GameObject> mODiscs = new Dictionary<UWEntityInfo, GameObject>();
    private readonly List<UWEntityInfo> mOGone = new List<UWEntityInfo>();
    private Material mOMaterial;
    private Mesh mODisc;

    public UWRemasterGroundShadows(UWRenderPathHost pOHost)
    {
        mOHost = pOHost;
    }

    public void Tick(UnderworldRevisited.UWSettings pOSettings)
    {
        UWLevelLoader lOLoader = mOHost.LevelLoader;
        float lfStrength = UWGraphicsDetail.Current.GroundShadow;
        if (lOLoader == null || lOLoader.CurrentLevel == null || lfStrength <= 0f)
        {
            Clear();
            return;
        }
        fEnsureParts();
        mOMaterial.SetFloat(UWShaderIds.Strength, lfStrength);
        mOMaterial.SetFloat(UWShaderIds.Softness, Softness);

        HashSet<UWEntityInfo> lOSeen = new HashSet<UWEntityInfo>();
        foreach (UWEntityInfo lOEntity in lOLoader.GetWorldEntities())
        {
            if (lOEntity == null || !UWGroundShadowCasters.TryGetWidth(lOEntity, false, out float lfWidth))
            {
                continue;
            }
            lOSeen.Add(lOEntity);
            if (!mODiscs.TryGetValue(lOEntity, out GameObject lODisc) || lODisc == null)
            {
                lODisc = new GameObject("Ground shadow");
                lODisc.AddComponent<MeshFilter>().sharedMesh = mODisc;
                lODisc.AddComponent<MeshRenderer>().sharedMaterial = mOMaterial;
                mODiscs[lOEntity] = lODisc;
            }
            Vector3 lOAt = lOEntity.transform.position;
            lOAt.y = lOLoader.GetFloorHeightAt(lOAt) + Lift;
            float lfDiameter = UWGroundShadowRule.RemasterDiameter(lfWidth, lfStrength);
            lODisc.transform.position = lOAt;
            lODisc.transform.localScale = new Vector3(lfDiameter, 1f, lfDiameter);
            lODisc.SetActive(true);
        }

        // The things gone from the level take their discs with them.
        mOGone.Clear();
        foreach (KeyValuePair<UWEntityInfo, GameObject> lOPair in mODiscs)
        {
            if (lOPair.Key == null || !lOSeen.Contains(lOPair.Key)) mOGone.Add(lOPair.Key);
        }
        foreach (UWEntityInfo lOEntity in mOGone)
        {
            if (mODiscs[lOEntity] != null) Object.Destroy(mODiscs[lOEntity]);
            mODiscs.Remove(lOEntity);
        }
    }

    public void Clear()
    {
        foreach (GameObject lODisc in mODiscs.Values)
        {
            if (lODisc != null) lODisc.SetActive(false);
        }
    }

    public void Dispose()
    {
        foreach (GameObject lODisc in mODiscs.Values)
        {
            if (lODisc != null) Object.Destroy(lODisc);
        }
        mODiscs.Clear();
        if (mOMaterial != null) Object.Destroy(mOMaterial);
        mOMaterial = null;
    }

    /// <summary>One flat unit square lying on the floor, its texture coordinates the disc's: the shader draws the round fade.</summary>
    private void fEnsureParts()
    {
        if (mOMaterial == null)
        {
            mOMaterial = new Material(Shader.Find(ShaderName)) { name = "UW Ground Shadow" };
        }
        if (mODisc == null)
        {
            mODisc = new Mesh { name = "Ground shadow" };
            mODisc.vertices = new[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, 0.5f), new Vector3(-0.5f, 0f, 0.5f) };
            mODisc.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };
            mODisc.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            mODisc.RecalculateBounds();
        }
    }
}
