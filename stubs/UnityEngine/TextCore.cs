// The engine's stand-in: text core font assets (no rasterizer).
using System.Collections.Generic;
using UnityEngine.TextCore.LowLevel;

namespace UnityEngine.TextCore
{
    /// <summary>
    /// The font assets hold only what is set on them. Both CreateFontAsset forms give null,
    /// TryAddCharacters adds nothing and reports every character as missing, and GetSystemFontNames
    /// is empty, whereas Unity reads font files and lists installed fonts.
    /// </summary>
    public struct FaceInfo
    {
        public float pointSize;
        public float capLine;
    }

    public struct GlyphRect
    {
        public int x;
        public int y;
        public int width;
        public int height;
    }

    public struct GlyphMetrics
    {
        public float horizontalBearingX;
        public float horizontalBearingY;
        public float horizontalAdvance;
    }

    public class Glyph
    {
        public GlyphRect glyphRect { get; set; }
        public GlyphMetrics metrics { get; set; }
        public int atlasIndex { get; set; }
    }
}

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SMOOTH_HINTED = 4121, SMOOTH = 4117, RASTER_HINTED = 4105, RASTER = 4101 }

    public static class FontEngine
    {
        /// <summary>No system fonts are known.</summary>
        public static string[] GetSystemFontNames() => new string[0];
    }
}

namespace UnityEngine.TextCore.Text
{
    public class Character
    {
        public Glyph glyph { get; set; }
    }

    public class FontAsset : ScriptableObject
    {
        public FaceInfo faceInfo { get; set; }
        public Texture2D atlasTexture => atlasTextures != null && atlasTextures.Length > 0 ? atlasTextures[0] : null;
        public Texture2D[] atlasTextures { get; set; } = new Texture2D[0];
        public Dictionary<uint, Character> characterLookupTable { get; } = new Dictionary<uint, Character>();

        /// <summary>Without a rasterizer no font can be read: null.</summary>
        public static FontAsset CreateFontAsset(string familyName, string styleName, int pointSize, int padding, GlyphRenderMode renderMode) => null;

        /// <summary>Without a rasterizer no font can be read: null.</summary>
        public static FontAsset CreateFontAsset(string fontFilePath, int faceIndex, int samplingPointSize, int atlasPadding,
            GlyphRenderMode renderMode, int atlasWidth, int atlasHeight) => null;

        public bool TryAddCharacters(string characters, out string missingCharacters, bool includeFontFeatures)
        {
            missingCharacters = characters;
            return false;
        }
    }
}
