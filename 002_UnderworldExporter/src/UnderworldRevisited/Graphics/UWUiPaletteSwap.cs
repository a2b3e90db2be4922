using UnityEngine;

namespace UnderworldRevisited.Graphics
{
    /// <summary>
    /// Whether the interface's palette pictures take the world's swapped colours while the
    /// player hallucinates: a shader global the icon shaders read, set only when it changes.
    /// </summary>
    public static class UWUiPaletteSwap
    {
        public static readonly int SwapId = Shader.PropertyToID("_UWUiPaletteSwap");

        private static bool? msbFollowing;

        public static void Follow(bool pbFollow)
        {
            if (msbFollowing == pbFollow) return;
            msbFollowing = pbFollow;
            UWShaderGlobals.SetFloat(SwapId, pbFollow ? 1f : 0f);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void fReset()
        {
            msbFollowing = null;
        }
    }
}
