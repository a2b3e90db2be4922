/*
 * Declares the contract each render mode implements: activation and teardown, per-frame and
 * late-frame hooks, callbacks after level build and object spawn, material substitution, and flags
 * for the scene colour, depth, post-processing and occlusion the mode wants. A smaller contract
 * covers optional remaster features that tick with the settings.
 */
using UnityEngine;

public interface IUWRenderPath
{
    UnderworldRevisited.UWSettings.RenderModeEnum Mode { get; }
    bool IsApplied { get; }
    void Activate();
    void Deactivate();
    void Tick();
    void LateTick();
    void OnLevelBuilt();
    void OnObjectSpawned(GameObject pOSpawned);
    Material GetMaterial(Material pOSource);
    bool WantsSceneColour { get; }
    bool WantsSceneDepth { get; }
    bool WantsPostProcessing { get; }
    bool WantsOcclusion { get; }
    void Dispose();
}
public interface IUWRemasterFeature
{
    void Tick(UnderworldRevisited.UWSettings pOSettings);
    void Clear();
    void Dispose();
}
