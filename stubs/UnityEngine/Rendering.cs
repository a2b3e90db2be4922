// The engine's stand-in: cameras, shaders, materials, meshes, volumes.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> msOAll = new List<Camera>();
        float mfAspect = -1f;
        bool mbProjectionSet;
        Matrix4x4 mOProjection;

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main
        {
            get
            {
                msOAll.RemoveAll(lO => lO.mbDestroyed);
                foreach (Camera lO in msOAll)
                    if (lO.enabled && lO.gameObject.activeInHierarchy && lO.CompareTag("MainCamera")) return lO;
                return null;
            }
        }

        Camera() { msOAll.Add(this); }

        public float fieldOfView { get; set; } = 60f;
        /// <summary>Cameras draw in order of depth, the highest last.</summary>
        public float depth { get; set; }
        /// <summary>
        /// These are fixed at Unity's default clip distances and are internal. In Unity,
        /// nearClipPlane and farClipPlane are public and can be set, and the default projection
        /// follows them.
        /// </summary>
        internal float nearClipPlane => 0.3f;
        internal float farClipPlane => 1000f;

        /// <summary>The viewport rect, from 0 to 1.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect
        {
            get
            {
                Rect lO = rect;
                return new Rect(lO.x * Screen.width, lO.y * Screen.height, lO.width * Screen.width, lO.height * Screen.height);
            }
        }

        public float aspect
        {
            get
            {
                if (mfAspect > 0f) return mfAspect;
                Rect lO = pixelRect;
                return lO.height > 0f ? lO.width / lO.height : 1f;
            }
            set { mfAspect = value; }
        }
        public void ResetAspect() { mfAspect = -1f; }

        public Matrix4x4 projectionMatrix
        {
            get { return mbProjectionSet ? mOProjection : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
            set { mOProjection = value; mbProjectionSet = true; }
        }
        public void ResetProjectionMatrix() { mbProjectionSet = false; }

        /// <summary>World to camera space, which looks down its negative z.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 lO = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                lO.m20 = -lO.m20; lO.m21 = -lO.m21; lO.m22 = -lO.m22; lO.m23 = -lO.m23;
                return lO;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 lOCamera = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 lOClip = projectionMatrix * new Vector4(lOCamera.x, lOCamera.y, lOCamera.z, 1f);
            float lfW = lOClip.w != 0f ? lOClip.w : 1e-6f;
            Rect lOPixels = pixelRect;
            return new Vector3(
                lOPixels.x + (lOClip.x / lfW + 1f) * 0.5f * lOPixels.width,
                lOPixels.y + (lOClip.y / lfW + 1f) * 0.5f * lOPixels.height,
                -lOCamera.z);
        }

        public Ray ViewportPointToRay(Vector3 pos)
        {
            Matrix4x4 lOToWorld = worldToCameraMatrix.inverse;
            Matrix4x4 lOUnproject = projectionMatrix.inverse;
            float lfX = pos.x * 2f - 1f, lfY = pos.y * 2f - 1f;
            Vector3 lONear = lOUnproject.MultiplyPoint(new Vector3(lfX, lfY, -1f));
            Vector3 lOFar = lOUnproject.MultiplyPoint(new Vector3(lfX, lfY, 1f));
            Vector3 lOStart = lOToWorld.MultiplyPoint3x4(lONear);
            Vector3 lOEnd = lOToWorld.MultiplyPoint3x4(lOFar);
            return new Ray(lOStart, lOEnd - lOStart);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Rect lOPixels = pixelRect;
            return ViewportPointToRay(new Vector3(
                lOPixels.width > 0f ? (pos.x - lOPixels.x) / lOPixels.width : 0f,
                lOPixels.height > 0f ? (pos.y - lOPixels.y) / lOPixels.height : 0f, pos.z));
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> msOIds = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> msOShaders = new Dictionary<string, Shader>();
        static readonly Dictionary<int, float> msOFloats = new Dictionary<int, float>();
        static readonly Dictionary<int, Vector4> msOVectors = new Dictionary<int, Vector4>();
        static readonly Dictionary<int, Texture> msOTextures = new Dictionary<int, Texture>();
        static readonly Dictionary<int, Vector4[]> msOVectorArrays = new Dictionary<int, Vector4[]>();
        static readonly Dictionary<int, float[]> msOFloatArrays = new Dictionary<int, float[]>();

        Shader() { }

        /// <summary>A shader by name; the stand-in has every shader that is asked for.</summary>
        public static Shader Find(string name)
        {
            // A name that no shader has still gets a new shader here, cached under that name.
            // Unity's Shader.Find returns null for such a name.
            if (string.IsNullOrEmpty(name)) return null;
            if (!msOShaders.TryGetValue(name, out Shader lO) || lO == null)
            {
                lO = new Shader { name = name };
                msOShaders[name] = lO;
            }
            return lO;
        }

        public static int PropertyToID(string name)
        {
            if (!msOIds.TryGetValue(name, out int liId))
            {
                liId = msOIds.Count + 1;
                msOIds[name] = liId;
            }
            return liId;
        }

        public static void SetGlobalFloat(int nameID, float value) { msOFloats[nameID] = value; }
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
        public static Vector4 GetGlobalVector(string name) => GetGlobalVector(PropertyToID(name));
        public static Texture GetGlobalTexture(string name) => GetGlobalTexture(PropertyToID(name));
        public static Vector4[] GetGlobalVectorArray(string name) => GetGlobalVectorArray(PropertyToID(name));
        public static float[] GetGlobalFloatArray(string name) => GetGlobalFloatArray(PropertyToID(name));
        public static float GetGlobalFloat(int nameID) => msOFloats.TryGetValue(nameID, out float lf) ? lf : 0f;
        public static void SetGlobalVector(int nameID, Vector4 value) { msOVectors[nameID] = value; }
        public static Vector4 GetGlobalVector(int nameID) => msOVectors.TryGetValue(nameID, out Vector4 lO) ? lO : Vector4.zero;
        public static void SetGlobalTexture(int nameID, Texture value) { msOTextures[nameID] = value; }
        public static Texture GetGlobalTexture(int nameID) => msOTextures.TryGetValue(nameID, out Texture lO) ? lO : null;
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) { msOVectorArrays[nameID] = (Vector4[])values.Clone(); }
        public static void SetGlobalVectorArray(int nameID, List<Vector4> values) { msOVectorArrays[nameID] = values.ToArray(); }
        public static Vector4[] GetGlobalVectorArray(int nameID) => msOVectorArrays.TryGetValue(nameID, out Vector4[] la) ? (Vector4[])la.Clone() : null;
        public static float[] GetGlobalFloatArray(int nameID) => msOFloatArrays.TryGetValue(nameID, out float[] la) ? (float[])la.Clone() : null;
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> mOFloats = new Dictionary<int, float>();
        readonly Dictionary<int, Texture> mOTextures = new Dictionary<int, Texture>();
        readonly HashSet<string> mOKeywords = new HashSet<string>();
        static readonly int msiMainTex = Shader.PropertyToID("_MainTex");

        public Material(Shader shader) { this.shader = shader; }
        /// <summary>A copy of another material: its shader, values, textures and keywords.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            foreach (KeyValuePair<int, float> lO in source.mOFloats) mOFloats[lO.Key] = lO.Value;
            foreach (KeyValuePair<int, Texture> lO in source.mOTextures) mOTextures[lO.Key] = lO.Value;
            mOKeywords.UnionWith(source.mOKeywords);
        }

        public Shader shader { get; set; }
        public Texture mainTexture
        {
            get { return GetTexture(msiMainTex); }
            set { SetTexture(msiMainTex, value); }
        }

        /// <summary>
        /// This is true once a value has been set on this material. Unity's HasProperty asks
        /// whether the material's shader declares the property, whatever has been set.
        /// </summary>
        public bool HasProperty(int nameID) => mOFloats.ContainsKey(nameID) || mOTextures.ContainsKey(nameID);
        public void SetFloat(int nameID, float value) { mOFloats[nameID] = value; }
        public float GetFloat(int nameID) => mOFloats.TryGetValue(nameID, out float lf) ? lf : 0f;
        public void SetTexture(int nameID, Texture value) { mOTextures[nameID] = value; }
        public Texture GetTexture(int nameID) => mOTextures.TryGetValue(nameID, out Texture lO) ? lO : null;
        public void EnableKeyword(string keyword) { mOKeywords.Add(keyword); }
        public void DisableKeyword(string keyword) { mOKeywords.Remove(keyword); }
    }

    public sealed class Mesh : Object
    {
        Vector3[] maVertices = new Vector3[0];
        Vector2[] maUv = new Vector2[0];
        readonly List<int[]> mOTriangles = new List<int[]> { new int[0] };
        readonly List<Color32> mOColours = new List<Color32>();
        readonly Dictionary<int, List<Vector2>> mOUvs = new Dictionary<int, List<Vector2>>();

        /// <summary>
        /// This is always true here. In Unity, a mesh whose asset has read/write access turned off
        /// reports false.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => maVertices.Length;
        public int subMeshCount => mOTriangles.Count;
        public Vector3[] vertices
        {
            get { return (Vector3[])maVertices.Clone(); }
            set { maVertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }
        public Vector2[] uv
        {
            get { return (Vector2[])maUv.Clone(); }
            set { maUv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }
        public int[] GetTriangles(int submesh) => (int[])mOTriangles[submesh].Clone();
        /// <summary>The first submesh's triangles.</summary>
        public int[] triangles
        {
            get { return (int[])mOTriangles[0].Clone(); }
            // Bounds are not updated here. In Unity, assigning triangles recalculates the mesh's
            // bounding volume.
            set { mOTriangles.Clear(); mOTriangles.Add(value != null ? (int[])value.Clone() : new int[0]); }
        }
        public void SetVertices(List<Vector3> inVertices) { maVertices = inVertices.ToArray(); }
        public void SetTriangles(List<int> triangles, int submesh)
        {
            while (mOTriangles.Count <= submesh) mOTriangles.Add(new int[0]);
            // Bounds are left as they were. Unity's SetTriangles recalculates them unless its
            // calculateBounds argument is false.
            mOTriangles[submesh] = triangles.ToArray();
        }
        /// <summary>The box around the vertices, as the last RecalculateBounds found it.</summary>
        public Bounds bounds { get; set; }
        public void RecalculateBounds()
        {
            if (maVertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds lO = new Bounds(maVertices[0], Vector3.zero);
            foreach (Vector3 lOVertex in maVertices) lO.Encapsulate(lOVertex);
            bounds = lO;
        }
        /// <summary>
        /// This does nothing here, and the mesh keeps no normals. Unity computes vertex normals
        /// from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void GetColors(List<Color32> colors)
        {
            colors.Clear();
            colors.AddRange(mOColours);
        }
        public void SetColors(List<Color32> inColors)
        {
            mOColours.Clear();
            mOColours.AddRange(inColors);
        }
        /// <summary>
        /// Channel 0 is kept apart from uv here. In Unity, channel 0 is the same data as Mesh.uv.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { mOUvs[channel] = new List<Vector2>(uvs); }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public sealed class MeshRenderer : Renderer { }

    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    /// <summary>A light in the scene: kept values only, nothing is lit.</summary>
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public bool overrideState;
        T mValue;

        public VolumeParameter(T value, bool overrideState = false) { mValue = value; this.overrideState = overrideState; }

        public virtual T value
        {
            get { return mValue; }
            set { mValue = value; }
        }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        readonly float min;
        readonly float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value
        {
            get { return base.value; }
            set { base.value = Mathf.Clamp(value, min, max); }
        }
    }

    public class MinFloatParameter : FloatParameter
    {
        readonly float min;

        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }

        public override float value
        {
            get { return base.value; }
            set { base.value = Mathf.Max(value, min); }
        }
    }

    public class Vector4Parameter : VolumeParameter<Vector4>
    {
        public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        internal readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>Adds an override; with overrides true every parameter starts overridden.</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            T lO = CreateInstance<T>();
            if (overrides)
            {
                foreach (System.Reflection.FieldInfo lOField in typeof(T).GetFields())
                {
                    object lOValue = lOField.GetValue(lO);
                    System.Reflection.FieldInfo lOState = lOValue?.GetType().GetField("overrideState");
                    lOState?.SetValue(lOValue, true);
                }
            }
            components.Add(lO);
            return lO;
        }
    }

    public sealed class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum CameraOverrideOption { Off = 0, On = 1, UsePipelineSettings = 2 }

    public enum TonemappingMode { None = 0, Neutral = 1, ACES = 2 }

    public sealed class TonemappingModeParameter : VolumeParameter<TonemappingMode>
    {
        public TonemappingModeParameter(TonemappingMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
    }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
    }

    public sealed class Tonemapping : VolumeComponent
    {
        public TonemappingModeParameter mode = new TonemappingModeParameter(TonemappingMode.None);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public sealed class LiftGammaGain : VolumeComponent
    {
        public Vector4Parameter gamma = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
    }

    public sealed class ChannelMixer : VolumeComponent
    {
        public ClampedFloatParameter redOutRedIn = new ClampedFloatParameter(100f, -200f, 200f);
        public ClampedFloatParameter redOutGreenIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter redOutBlueIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter greenOutRedIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter greenOutGreenIn = new ClampedFloatParameter(100f, -200f, 200f);
        public ClampedFloatParameter greenOutBlueIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter blueOutRedIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter blueOutGreenIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter blueOutBlueIn = new ClampedFloatParameter(100f, -200f, 200f);
    }

    /// <summary>The pipeline's ambient occlusion feature; it only keeps whether it is on.</summary>
    public sealed class ScreenSpaceAmbientOcclusion : ScriptableObject
    {
        bool mbActive = true;

        public bool isActive => mbActive;
        public void SetActive(bool active) { mbActive = active; }
    }
}
