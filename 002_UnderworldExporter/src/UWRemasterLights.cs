/*
 * Each Tick rebuilds a list of candidate sources: the carried light at the main camera, lit lights
 * and fires among the level's entities, and lava tiles around the player. It drops any source too
 * far to matter, sorts the rest nearest first, and maps them in that order onto a pool of at most
 * MaxLights point lights. The pool lives under one root object and is reused from tick to tick.
 * Clear only switches the lights off; Dispose destroys the root and forgets the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The remastered look's lights: the light the player carries, the lit lights and fires lying
/// in the level and the lava near the player each shine as a point light (UWLightSourceTable
/// gives reach, brightness, flicker and shadows), as the effects settings allow. Only the
/// nearest few shine at once; the nearest of those with shadows cast them.
/// </summary>
public sealed class UWRemasterLights : IUWRemasterFeature
{
    /// <summary>The most lights that shine at once.</summary>
    private const int MaxLights = 8;

    /// <summary>Lava is looked for this many tiles around the player.</summary>
    private const int LavaReach = 4;

    /// <summary>How fast a flame wavers, in cycles a second.</summary>
    private const float FlickerSpeed = 6f;

    private readonly UWRenderPathHost mOHost;
    /// <summary>
    /// Slot i of this pool shows source i of the sorted list; slots are added up to MaxLights and
    /// are never removed short of Dispose.
    /// </summary>
    private readonly List<Light> mOLights = new List<Light>();
    /// <summary>
    /// Rebuilt from nothing each Tick, then sorted so the nearest source comes first.
    /// </summary>
    private readonly List<Source> mOSources = new List<Source>();
    private GameObject mORoot;

    /// <summary>
    /// Distance is the straight-line distance to the player, used only for sorting; Seed offsets
    /// the flicker phase so separate fires do not waver in step.
    /// </summary>
    private struct Source
    {
        public Vector3 Position;
        public UWLightSourceTable.Row Row;
        public Color Colour;
        public float Distance;
        public int Seed;
    }

    public UWRemasterLights(UWRenderPathHost pOHost)
    {
        mOHost = pOHost;
    }

    public void Tick(UnderworldRevisited.UWSettings pOSettings)
    {
        UWLevelLoader lOLoader = mOHost.LevelLoader;
        UWGraphicsDetail.EffectValues lOValues = UWGraphicsDetail.Current;
        Transform lOPlayer = UWScene.Player != null ? UWScene.Player.transform : null;
        // With no level or player, or with both torch and lava lights switched off, the pooled
        // lights are disabled but kept for the next tick.
        if (lOLoader == null || lOLoader.CurrentLevel == null || lOPlayer == null || (!lOValues.TorchLights && !lOValues.LavaLights))
        {
            Clear();
            return;
        }
        Material lOMaterial = lOLoader.DungeonMaterial;
        if (lOMaterial != null)
        {
            // Written every tick, so a brightness change in the settings reaches the dungeon
            // shader at once.
            lOMaterial.SetFloat(UWShaderIds.PointLightCap, lOValues.LightBrightness);
        }

        mOSources.Clear();
        if (lOValues.TorchLights)
        {
            fGatherCarried(lOPlayer.position);
            fGatherLying(lOLoader, lOPlayer.position);
        }
        if (lOValues.LavaLights)
        {
            fGatherLava(lOLoader, lOPlayer.position);
        }
        // List.Sort is not stable, so two sources at equal distance may swap slots between ticks.
        mOSources.Sort((pOA, pOB) => pOA.Distance.CompareTo(pOB.Distance));
        fShine(lOValues);
    }

    public void Clear()
    {
        foreach (Light lOLight in mOLights)
        {
            if (lOLight != null) lOLight.enabled = false;
        }
    }

    public void Dispose()
    {
        if (mORoot != null)
        {
            Object.Destroy(mORoot);
        }
        mORoot = null;
        mOLights.Clear();
    }

    private void fAdd(Vector3 pOPosition, UWLightSourceTable.Row pORow, Color pOColour, Vector3 pOPlayer, int piSeed)
    {
        float lfReach = pORow.Tiles * UWUnits.TileWorldSize;
        // LavaReach doubles as a margin here. A row with Tiles 3 is kept while the player stands
        // within 3 + 4 = 7 tiles' world size of it.
        float lfDistance = Vector3.Distance(pOPosition, pOPlayer);
        // A light whose reach ends well short of the player lights nothing the player sees near.
        if (lfDistance > lfReach + UWUnits.TileWorldSize * LavaReach)
        {
            return;
        }
        mOSources.Add(new Source { Position = pOPosition, Row = pORow, Colour = pOColour, Distance = lfDistance, Seed = piSeed });
    }

    private static Color Fallback => new Color(UWLightSourceTable.FallbackRed, UWLightSourceTable.FallbackGreen, UWLightSourceTable.FallbackBlue);

    private void fGatherCarried(Vector3 pOPlayer)
    {
        UWLighting lOLighting = UWScene.Lighting;
        if (lOLighting == null || lOLighting.CarriedLightId < 0 || !UWLightSourceTable.TryGet(lOLighting.CarriedLightId, out UWLightSourceTable.Row lORow))
        {
            return;
        }
        Camera lOCamera = Camera.main;
        // The carried light sits at the camera, or at the player's position when there is no main
        // camera; its seed is always 0.
        Vector3 lOAt = lOCamera != null ? lOCamera.transform.position : pOPlayer;
        fAdd(lOAt, lORow, Fallback, pOPlayer, 0);
    }

    /// <summary>The lit lights and the fires of the level: a lit light shines as its unlit self is listed.</summary>
    private void fGatherLying(UWLevelLoader pOLoader, Vector3 pOPlayer)
    {
        foreach (UWEntityInfo lOEntity in pOLoader.GetWorldEntities())
        {
            if (lOEntity == null || lOEntity.ObjectData == null)
            {
                continue;
            }
            int liId = lOEntity.ObjectData.ID;
            // Lit ids are the unlit range shifted up by LitLightOffset and are mapped back to the
            // unlit id for the table lookup. Unlit lights are skipped. Any other id is looked up
            // as it stands.
            if (liId >= UWObjectIds.FirstUnlitLight + UWObjectIds.LitLightOffset && liId <= UWObjectIds.LastUnlitLight + UWObjectIds.LitLightOffset)
            {
                liId -= UWObjectIds.LitLightOffset;
            }
            else if (liId >= UWObjectIds.FirstUnlitLight && liId <= UWObjectIds.LastUnlitLight)
            {
                continue;
            }
            if (UWLightSourceTable.TryGet(liId, out UWLightSourceTable.Row lORow))
            {
                // The seed comes from the tile, X * 64 + Y, so tile (3, 5) gives 197, and all
                // things lying on one tile flicker together.
                fAdd(lOEntity.transform.position + Vector3.up * UWUnits.EighthWorldSize, lORow, Fallback, pOPlayer, lOEntity.ObjectData.TileX * 64 + lOEntity.ObjectData.TileY);
            }
        }
    }

    private void fGatherLava(UWLevelLoader pOLoader, Vector3 pOPlayer)
    {
        DataImport lOData = pOLoader.UWDataImporter;
        UWLevel lOLevel = pOLoader.CurrentLevel;
        // The scan covers a 9 by 9 square of tiles centred on the player's tile, LavaReach on each
        // side.
        UWTilePos lOCentre = pOLoader.WorldPositionToTile(pOPlayer);
        UWLightSourceTable.Row lORow = new UWLightSourceTable.Row
        {
            Tiles = UWLightSourceTable.LavaTiles,
            Brightness = UWLightSourceTable.LavaBrightness,
            Flicker = UWLightSourceTable.LavaFlicker,
            PaletteLightLevel = UWLightSourceTable.LavaPaletteLightLevel,
        };
        Color lOLava = new Color(UWLightSourceTable.LavaRed, UWLightSourceTable.LavaGreen, UWLightSourceTable.LavaBlue);
        for (int liX = lOCentre.X - LavaReach; liX <= lOCentre.X + LavaReach; liX++)
        {
            for (int liY = lOCentre.Y - LavaReach; liY <= lOCentre.Y + LavaReach; liY++)
            {
                UWTile lOTile = lOLevel.GetTile(liX, liY);
                if (lOTile == null || UWReachMeasure.TerrainClassAt(lOData != null ? lOData.Terrain : null, lOTile) != UWReachRules.LavaClass)
                {
                    continue;
                }
                // The floor height is halved before conversion, and the light is raised an eighth
                // above that floor.
                Vector3 lOAt = new Vector3(UWUnits.TileCentreToWorldAxis(liX), UWUnits.ZPosToWorld(lOTile.FloorHeight >> 1) + UWUnits.EighthWorldSize, UWUnits.TileCentreToWorldAxis(liY));
                fAdd(lOAt, lORow, lOLava, pOPlayer, liX * 64 + liY);
            }
        }
    }

    private void fShine(UWGraphicsDetail.EffectValues pOValues)
    {
        // The root is made on the first shine and parented to the host, so the lights move with
        // it.
        if (mORoot == null)
        {
            mORoot = new GameObject("UW Remastered Lights");
            mORoot.transform.SetParent(mOHost.transform, false);
        }
        int liShadows = 0;
        for (int liLight = 0; liLight < MaxLights; liLight++)
        {
            if (liLight >= mOLights.Count)
            {
                GameObject lOObject = new GameObject("Light " + liLight);
                lOObject.transform.SetParent(mORoot.transform, false);
                Light lONew = lOObject.AddComponent<Light>();
                lONew.type = LightType.Point;
                mOLights.Add(lONew);
            }
            Light lOLight = mOLights[liLight];
            // Slots past the last source are switched off rather than destroyed.
            if (liLight >= mOSources.Count)
            {
                lOLight.enabled = false;
                continue;
            }
            Source lOSource = mOSources[liLight];
            // Fires waver by their own flicker, as far as the settings let them.
            float lfPhase = Time.time * FlickerSpeed + lOSource.Seed;
            // Two sines at different rates give a waver between -1 and 1. With Flicker 0.2,
            // FireFlicker 1 and a waver of -1, the multiplier is 0.8.
            float lfWaver = Mathf.Sin(lfPhase) * Mathf.Sin(lfPhase * 1.7f + lOSource.Seed * 0.3f);
            float lfFlicker = 1f + lfWaver * lOSource.Row.Flicker * pOValues.FireFlicker;
            lOLight.transform.position = lOSource.Position;
            lOLight.color = lOSource.Colour;
            lOLight.range = lOSource.Row.Tiles * UWUnits.TileWorldSize;
            // The clamp keeps a strong flicker from driving the intensity below zero.
            lOLight.intensity = Mathf.Max(0f, lOSource.Row.Brightness * pOValues.LightBrightness * lfFlicker);
            // The shadow budget is spent in nearest-first order, so the nearest sources that allow
            // shadows get them until MaxShadowLights is reached.
            bool lbShadows = pOValues.TorchShadows && lOSource.Row.Shadows && liShadows < pOValues.MaxShadowLights;
            if (lbShadows) liShadows++;
            lOLight.shadows = lbShadows ? LightShadows.Soft : LightShadows.None;
            // ShadowBrightness 0 gives shadow strength 1, the darkest shadows; ShadowBrightness 1
            // removes them.
            lOLight.shadowStrength = 1f - pOValues.ShadowBrightness;
            lOLight.enabled = true;
        }
    }
}
