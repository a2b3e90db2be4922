using UnityEngine;
using UWDataImport;

namespace UnderworldRevisited.Graphics
{
    /// <summary>
    /// The classic look: the dungeon drawn in palette indices (the index array) through the shade
    /// and colour tables, as the original draws it. It switches the dungeon material to its
    /// palette keyword once the index array and the material are there.
    /// </summary>
    public sealed class UWPaletteRenderPath : IUWRenderPath
    {
        public const string Keyword = "_UW_PALETTE";
        public const string ShaderName = "UW/PaletteDungeon";

        private readonly UWRenderPathHost mOHost;
        private Texture2DArray mOIndexArray;
        private Material mOMaterial;
        private Material mOAppliedMaterial;
        private bool mbApplied;
        private bool mbWanted = true;

        public UWPaletteRenderPath(UWRenderPathHost pOHost)
        {
            mOHost = pOHost;
        }

        public UWSettings.RenderModeEnum Mode => UWSettings.RenderModeEnum.Palette;
        public bool IsApplied => mbApplied;
        // The see-through surfaces blend against the scene through the transfer tables.
        public bool WantsSceneColour => mbApplied && mOHost.Common.Shown.InverseLookup != null;
        public bool WantsSceneDepth => false;
        public bool WantsPostProcessing => false;
        public bool WantsOcclusion => false;

        /// <summary>The level's index array; false while there is no data.</summary>
        public bool EnsureIndexArray(DataImport pOData)
        {
            mOIndexArray = UWTextureCache.GetIndexArray(pOData);
            return mOIndexArray != null;
        }

        /// <summary>The palette material; false when its shader is missing.</summary>
        public bool EnsureMaterial()
        {
            if (mOMaterial == null)
            {
                Shader lOShader = Shader.Find(ShaderName);
                if (lOShader == null) return false;
                mOMaterial = new Material(lOShader) { name = "UW Palette Dungeon" };
            }
            if (mOIndexArray != null) mOMaterial.SetTexture(UWShaderIds.IndexArray, mOIndexArray);
            return true;
        }

        public void Activate()
        {
            mbWanted = true;
            fApply();
        }

        /// <summary>Applies the path while it is wanted and not yet applied.</summary>
        public void TryStart()
        {
            if (mbWanted && !mbApplied) fApply();
        }

        public void Deactivate()
        {
            mbWanted = false;
            if (mOAppliedMaterial != null) mOAppliedMaterial.DisableKeyword(Keyword);
            mOAppliedMaterial = null;
            mbApplied = false;
        }

        /// <summary>Follows a dungeon material the loader swapped since the path was applied.</summary>
        public void Tick()
        {
            UWLevelLoader lOLoader = mOHost.LevelLoader;
            if (mbApplied && lOLoader != null && lOLoader.DungeonMaterial != mOAppliedMaterial) fApply();
        }

        /// <summary>Keeps the applied material's index array the current one.</summary>
        public void LateTick()
        {
            if (mbApplied && mOAppliedMaterial != null && mOIndexArray != null)
                mOAppliedMaterial.SetTexture(UWShaderIds.IndexArray, mOIndexArray);
        }

        /// <summary>A new level has a new dungeon material: it is taken over at once.</summary>
        public void OnLevelBuilt()
        {
            if (mbWanted) fApply();
        }

        /// <summary>A spawned object's own materials draw in the palette too.</summary>
        public void OnObjectSpawned(GameObject pOSpawned)
        {
            if (!mbApplied || pOSpawned == null) return;
            foreach (Renderer lORenderer in pOSpawned.GetComponentsInChildren<Renderer>())
            {
                if (lORenderer.sharedMaterial != null) lORenderer.sharedMaterial.EnableKeyword(Keyword);
            }
        }

        /// <summary>None: the path switches the shared dungeon material's keyword instead.</summary>
        public Material GetMaterial(Material pOSource) => null;

        public void Dispose()
        {
            Deactivate();
            if (mOMaterial != null) Object.Destroy(mOMaterial);
            mOMaterial = null;
        }

        private void fApply()
        {
            UWLevelLoader lOLoader = mOHost.LevelLoader;
            Material lODungeon = lOLoader != null ? lOLoader.DungeonMaterial : null;
            // Nothing to apply to yet, or the tables are not there: tried again next frame.
            if (lODungeon == null || mOIndexArray == null) return;
            if (mOAppliedMaterial != null && mOAppliedMaterial != lODungeon) mOAppliedMaterial.DisableKeyword(Keyword);
            lODungeon.SetTexture(UWShaderIds.IndexArray, mOIndexArray);
            lODungeon.EnableKeyword(Keyword);
            mOAppliedMaterial = lODungeon;
            mbApplied = true;
        }
    }
}
