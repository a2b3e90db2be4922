// The engine's stand-in: textures, sprites, PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace Unity.Collections
{
    /// <summary>A view of a texture's bytes; writes go to the texture.</summary>
    public struct NativeArray<T> where T : struct
    {
        /// <summary>
        /// Textures keep their pixels in a byte array in memory, rows bottom up, and nothing is
        /// sent to a graphics device. Apply only sets the readable flag, and no read checks that
        /// flag. PNG is the only image format read or written, through the internal Png class.
        /// Mipmaps and the linear colour flag are not kept.
        /// </summary>
        readonly T[] maItems;

        internal NativeArray(T[] paItems) { maItems = paItems; }

        public int Length => maItems?.Length ?? 0;
        public T this[int index]
        {
            get { return maItems[index]; }
            set { maItems[index] = value; }
        }
        public T[] ToArray() => maItems == null ? new T[0] : (T[])maItems.Clone();
    }
}

namespace UnityEngine
{
    public enum TextureFormat { R8 = 63, RGBA32 = 4 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        internal int miWidth;
        internal int miHeight;

        public int width => miWidth;
        public int height => miHeight;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public bool isReadable { get; internal set; } = true;

        internal static int fBytesPerPixel(TextureFormat peFormat) => peFormat == TextureFormat.R8 ? 1 : 4;

        internal static Color32 fRead(byte[] paData, int piOffset, TextureFormat peFormat)
        {
            if (peFormat == TextureFormat.R8) return new Color32(paData[piOffset], 0, 0, 255);
            return new Color32(paData[piOffset], paData[piOffset + 1], paData[piOffset + 2], paData[piOffset + 3]);
        }

        internal static void fWrite(byte[] paData, int piOffset, TextureFormat peFormat, Color32 pOColour)
        {
            paData[piOffset] = pOColour.r;
            if (peFormat == TextureFormat.R8) return;
            paData[piOffset + 1] = pOColour.g;
            paData[piOffset + 2] = pOColour.b;
            paData[piOffset + 3] = pOColour.a;
        }

        internal static void fCopyIn<T>(T[] paSource, int piStart, byte[] paTarget) where T : struct
        {
            ReadOnlySpan<byte> lOBytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(paSource, piStart, paSource.Length - piStart));
            int liCount = Math.Min(lOBytes.Length, paTarget.Length);
            lOBytes.Slice(0, liCount).CopyTo(paTarget);
        }

        internal static NativeArray<T> fView<T>(byte[] paData) where T : struct
        {
            // A byte view shares the texture's own array. Any other element type gets a copy, so
            // writes through it never reach the texture, unlike Unity, whose returned array
            // aliases the texture's memory whatever the type.
            if (typeof(T) == typeof(byte)) return new NativeArray<T>((T[])(object)paData);
            return new NativeArray<T>(MemoryMarshal.Cast<byte, T>(paData).ToArray());
        }
    }

    /// <summary>A picture whose rows run bottom up, as the engine keeps them.</summary>
    public class Texture2D : Texture
    {
        internal byte[] maData;
        TextureFormat meFormat;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // mipChain and linear are ignored, so the texture always has a single level, unlike
            // Unity, which builds the mip levels when mipChain is true.
            fAllocate(width, height, textureFormat);
        }

        void fAllocate(int piWidth, int piHeight, TextureFormat peFormat)
        {
            miWidth = Math.Max(1, piWidth);
            miHeight = Math.Max(1, piHeight);
            meFormat = peFormat;
            maData = new byte[miWidth * miHeight * fBytesPerPixel(peFormat)];
        }

        public TextureFormat format => meFormat;

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            // Nothing is uploaded and the bytes are kept, so GetPixel and SetPixel still work here
            // afterwards, whereas Unity drops the readable copy and fails such calls.
            if (makeNoLongerReadable) isReadable = false;
        }

        int fIndex(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % miWidth) + miWidth) % miWidth;
                y = ((y % miHeight) + miHeight) % miHeight;
            }
            else
            {
                x = Math.Clamp(x, 0, miWidth - 1);
                y = Math.Clamp(y, 0, miHeight - 1);
            }
            return (y * miWidth + x) * fBytesPerPixel(meFormat);
        }

        public Color GetPixel(int x, int y) => fRead(maData, fIndex(x, y), meFormat);
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= miWidth || y >= miHeight) return;
            fWrite(maData, fIndex(x, y), meFormat, color);
        }

        /// <summary>The texel at a UV spot, nearest or bilinear as the filter mode says.</summary>
        internal Color32 fSample(float u, float v)
        {
            float lfX = u * miWidth - 0.5f, lfY = v * miHeight - 0.5f;
            if (filterMode == FilterMode.Point)
                return fRead(maData, fIndex((int)MathF.Floor(lfX + 0.5f), (int)MathF.Floor(lfY + 0.5f)), meFormat);
            int liX = (int)MathF.Floor(lfX), liY = (int)MathF.Floor(lfY);
            float lfFx = lfX - liX, lfFy = lfY - liY;
            Color lO00 = (Color)fRead(maData, fIndex(liX, liY), meFormat);
            Color lO10 = (Color)fRead(maData, fIndex(liX + 1, liY), meFormat);
            Color lO01 = (Color)fRead(maData, fIndex(liX, liY + 1), meFormat);
            Color lO11 = (Color)fRead(maData, fIndex(liX + 1, liY + 1), meFormat);
            return Color.Lerp(Color.Lerp(lO00, lO10, lfFx), Color.Lerp(lO01, lO11, lfFx), lfFy);
        }

        public Color[] GetPixels()
        {
            int liCount = miWidth * miHeight, liStep = fBytesPerPixel(meFormat);
            Color[] la = new Color[liCount];
            for (int i = 0; i < liCount; i++) la[i] = fRead(maData, i * liStep, meFormat);
            return la;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] la = new Color[Math.Max(0, blockWidth * blockHeight)];
            int liStep = fBytesPerPixel(meFormat);
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int liX = Math.Clamp(x + i, 0, miWidth - 1), liY = Math.Clamp(y + j, 0, miHeight - 1);
                    la[j * blockWidth + i] = fRead(maData, (liY * miWidth + liX) * liStep, meFormat);
                }
            return la;
        }

        public Color32[] GetPixels32()
        {
            int liCount = miWidth * miHeight, liStep = fBytesPerPixel(meFormat);
            Color32[] la = new Color32[liCount];
            for (int i = 0; i < liCount; i++) la[i] = fRead(maData, i * liStep, meFormat);
            return la;
        }

        public void SetPixels(Color[] colors)
        {
            // A short array fills only the first pixels and a long one is cut off, whereas Unity
            // rejects an array shorter than the texture.
            int liCount = Math.Min(colors.Length, miWidth * miHeight), liStep = fBytesPerPixel(meFormat);
            for (int i = 0; i < liCount; i++) fWrite(maData, i * liStep, meFormat, colors[i]);
        }

        public void SetPixels32(Color32[] colors)
        {
            int liCount = Math.Min(colors.Length, miWidth * miHeight), liStep = fBytesPerPixel(meFormat);
            for (int i = 0; i < liCount; i++) fWrite(maData, i * liStep, meFormat, colors[i]);
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            int liStep = fBytesPerPixel(meFormat);
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int liX = x + i, liY = y + j;
                    if (liX < 0 || liY < 0 || liX >= miWidth || liY >= miHeight) continue;
                    fWrite(maData, (liY * miWidth + liX) * liStep, meFormat, colors[j * blockWidth + i]);
                }
        }

        public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        {
            // Any level but 0 is ignored without error, since no mips are kept, unlike Unity,
            // which writes to the level given.
            if (mipLevel == 0) fCopyIn(data, sourceDataStartIndex, maData);
        }

        public NativeArray<T> GetRawTextureData<T>() where T : struct => fView<T>(maData);

        /// <summary>Takes the picture of a PNG file; the texture becomes RGBA32 of its size.</summary>
        internal bool fLoadPng(byte[] paPng)
        {
            if (!Png.TryDecode(paPng, out int liWidth, out int liHeight, out byte[] laRgbaTopDown)) return false;
            fAllocate(liWidth, liHeight, TextureFormat.RGBA32);
            int liRow = liWidth * 4;
            for (int y = 0; y < liHeight; y++)
                Buffer.BlockCopy(laRgbaTopDown, (liHeight - 1 - y) * liRow, maData, y * liRow, liRow);
            return true;
        }

        internal byte[] fToPng()
        {
            byte[] laRgba = new byte[miWidth * miHeight * 4];
            int liStep = fBytesPerPixel(meFormat);
            for (int y = 0; y < miHeight; y++)
                for (int x = 0; x < miWidth; x++)
                {
                    Color32 lO = fRead(maData, (y * miWidth + x) * liStep, meFormat);
                    int liAt = ((miHeight - 1 - y) * miWidth + x) * 4;
                    laRgba[liAt] = lO.r; laRgba[liAt + 1] = lO.g; laRgba[liAt + 2] = lO.b; laRgba[liAt + 3] = lO.a;
                }
            return Png.Encode(miWidth, miHeight, laRgba);
        }
    }

    public sealed class Texture2DArray : Texture
    {
        readonly TextureFormat meFormat;
        readonly int miDepth;

        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            miWidth = width;
            miHeight = height;
            miDepth = depth;
            meFormat = textureFormat;
            maData = new byte[width * height * depth * fBytesPerPixel(textureFormat)];
        }

        readonly byte[] maData;

        public int depth => miDepth;
        public TextureFormat format => meFormat;

        /// <summary>One slice's pixels, laid in as they are.</summary>
        public void SetPixelData<T>(T[] data, int mipLevel, int element, int sourceDataStartIndex = 0) where T : struct
        {
            if (mipLevel != 0 || element < 0 || element >= miDepth) return;
            byte[] laSlice = new byte[maData.Length / Math.Max(1, miDepth)];
            fCopyIn(data, sourceDataStartIndex, laSlice);
            Array.Copy(laSlice, 0, maData, element * laSlice.Length, laSlice.Length);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) isReadable = false;
        }
    }

    public sealed class Texture3D : Texture
    {
        readonly TextureFormat meFormat;
        readonly int miDepth;
        readonly byte[] maData;

        public Texture3D(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            miWidth = width;
            miHeight = height;
            miDepth = depth;
            meFormat = textureFormat;
            maData = new byte[width * height * depth * fBytesPerPixel(textureFormat)];
        }

        public int depth => miDepth;
        public TextureFormat format => meFormat;

        public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        {
            if (mipLevel == 0) fCopyIn(data, sourceDataStartIndex, maData);
        }

        /// <summary>
        /// mipLevel is ignored and the single level is always returned, unlike Unity, which reads
        /// the level asked for.
        /// </summary>
        public NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct => fView<T>(maData);

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) isReadable = false;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTextureFormat format { get; set; }
    }

    public sealed class Sprite : Object
    {
        Texture2D mOTexture;
        Rect mORect;
        float mfPixelsPerUnit;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            // The pivot is dropped, so unlike Unity's sprites this one has no pivot to read back.
            return new Sprite { mOTexture = texture, mORect = rect, mfPixelsPerUnit = pixelsPerUnit };
        }

        public Texture2D texture => mOTexture;
        public Rect rect => mORect;
        public float pixelsPerUnit => mfPixelsPerUnit;
    }

    public static class ImageConversion
    {
        /// <summary>Reads a PNG into the texture, which takes its size.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Only PNG data loads here. Anything else, JPEG included, returns false and leaves the
            // texture unchanged, though Unity's LoadImage also reads JPEG.
            if (tex == null || data == null || !tex.fLoadPng(data)) return false;
            if (markNonReadable) tex.isReadable = false;
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex) => tex.fToPng();
    }

    /// <summary>PNG reading (every colour type, bit depth and interlacing) and writing (RGBA, 8 bits).</summary>
    internal static class Png
    {
        static readonly byte[] msaSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] msaCrcTable;

        static uint fBigEndian(byte[] pa, int piAt) =>
            (uint)(pa[piAt] << 24 | pa[piAt + 1] << 16 | pa[piAt + 2] << 8 | pa[piAt + 3]);

        public static bool TryDecode(byte[] paPng, out int piWidth, out int piHeight, out byte[] paRgba)
        {
            piWidth = piHeight = 0;
            paRgba = null;
            try
            {
                return fDecode(paPng, out piWidth, out piHeight, out paRgba);
            }
            catch (Exception)
            {
                return false;
            }
        }

        static bool fDecode(byte[] paPng, out int piWidth, out int piHeight, out byte[] paRgba)
        {
            piWidth = piHeight = 0;
            paRgba = null;
            if (paPng.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (paPng[i] != msaSignature[i]) return false;
            int liAt = 8, liDepth = 0, liColourType = 0, liInterlace = 0;
            byte[] laPalette = null, laTrans = null;
            MemoryStream lOData = new MemoryStream();
            while (liAt + 8 <= paPng.Length)
            {
                int liLength = (int)fBigEndian(paPng, liAt);
                string lsType = System.Text.Encoding.ASCII.GetString(paPng, liAt + 4, 4);
                int liBody = liAt + 8;
                switch (lsType)
                {
                    case "IHDR":
                        piWidth = (int)fBigEndian(paPng, liBody);
                        piHeight = (int)fBigEndian(paPng, liBody + 4);
                        liDepth = paPng[liBody + 8];
                        liColourType = paPng[liBody + 9];
                        liInterlace = paPng[liBody + 12];
                        break;
                    case "PLTE":
                        laPalette = new byte[liLength];
                        Buffer.BlockCopy(paPng, liBody, laPalette, 0, liLength);
                        break;
                    case "tRNS":
                        laTrans = new byte[liLength];
                        Buffer.BlockCopy(paPng, liBody, laTrans, 0, liLength);
                        break;
                    case "IDAT":
                        lOData.Write(paPng, liBody, liLength);
                        break;
                }
                if (lsType == "IEND") break;
                liAt = liBody + liLength + 4;
            }
            if (piWidth <= 0 || piHeight <= 0) return false;
            int liChannels = liColourType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (liChannels == 0) return false;
            byte[] laRaw;
            lOData.Position = 0;
            using (ZLibStream lOInflate = new ZLibStream(lOData, CompressionMode.Decompress))
            using (MemoryStream lOOut = new MemoryStream())
            {
                lOInflate.CopyTo(lOOut);
                laRaw = lOOut.ToArray();
            }
            int liBitsPerPixel = liChannels * liDepth;
            int liFilterStep = Math.Max(1, liBitsPerPixel / 8);
            byte[] laRgba = new byte[piWidth * piHeight * 4];
            int liRawAt = 0;
            // Pass origin and step in x and y; one pass when not interlaced.
            int[][] laPasses = liInterlace == 1
                ? new[] { new[] { 0, 0, 8, 8 }, new[] { 4, 0, 8, 8 }, new[] { 0, 4, 4, 8 }, new[] { 2, 0, 4, 4 }, new[] { 0, 2, 2, 4 }, new[] { 1, 0, 2, 2 }, new[] { 0, 1, 1, 2 } }
                : new[] { new[] { 0, 0, 1, 1 } };
            foreach (int[] laPass in laPasses)
            {
                int liPassWidth = (piWidth - laPass[0] + laPass[2] - 1) / laPass[2];
                int liPassHeight = (piHeight - laPass[1] + laPass[3] - 1) / laPass[3];
                if (liPassWidth <= 0 || liPassHeight <= 0) continue;
                int liStride = (liPassWidth * liBitsPerPixel + 7) / 8;
                byte[] laPrevious = new byte[liStride];
                byte[] laLine = new byte[liStride];
                for (int y = 0; y < liPassHeight; y++)
                {
                    int liFilter = laRaw[liRawAt++];
                    Buffer.BlockCopy(laRaw, liRawAt, laLine, 0, liStride);
                    liRawAt += liStride;
                    fUnfilter(liFilter, laLine, laPrevious, liFilterStep);
                    for (int x = 0; x < liPassWidth; x++)
                    {
                        int liX = laPass[0] + x * laPass[2], liY = laPass[1] + y * laPass[3];
                        fPixel(laLine, x, liDepth, liColourType, laPalette, laTrans, laRgba, (liY * piWidth + liX) * 4);
                    }
                    byte[] laSwap = laPrevious; laPrevious = laLine; laLine = laSwap;
                }
            }
            paRgba = laRgba;
            return true;
        }

        static void fUnfilter(int piFilter, byte[] paLine, byte[] paPrevious, int piStep)
        {
            for (int i = 0; i < paLine.Length; i++)
            {
                int liLeft = i >= piStep ? paLine[i - piStep] : 0;
                int liUp = paPrevious[i];
                int liUpLeft = i >= piStep ? paPrevious[i - piStep] : 0;
                int liAdd = piFilter switch
                {
                    1 => liLeft,
                    2 => liUp,
                    3 => (liLeft + liUp) >> 1,
                    4 => fPaeth(liLeft, liUp, liUpLeft),
                    _ => 0,
                };
                paLine[i] = (byte)(paLine[i] + liAdd);
            }
        }

        static int fPaeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static int fSample(byte[] paLine, int piIndex, int piDepth)
        {
            switch (piDepth)
            {
                case 8: return paLine[piIndex];
                case 16: return paLine[piIndex * 2];
                default:
                    int liBit = piIndex * piDepth;
                    int liByte = paLine[liBit >> 3];
                    int liShift = 8 - piDepth - (liBit & 7);
                    return (liByte >> liShift) & ((1 << piDepth) - 1);
            }
        }

        static int fSample16(byte[] paLine, int piIndex, int piDepth) =>
            piDepth == 16 ? paLine[piIndex * 2] << 8 | paLine[piIndex * 2 + 1] : fSample(paLine, piIndex, piDepth);

        static byte fScale(int piValue, int piDepth) =>
            piDepth == 8 || piDepth == 16 ? (byte)piValue : (byte)(piValue * 255 / ((1 << piDepth) - 1));

        static void fPixel(byte[] paLine, int x, int piDepth, int piColourType, byte[] paPalette, byte[] paTrans, byte[] paOut, int piAt)
        {
            byte r, g, b, a = 255;
            switch (piColourType)
            {
                case 0:
                    {
                        int liGrey = fSample(paLine, x, piDepth);
                        r = g = b = fScale(liGrey, piDepth);
                        if (paTrans != null && paTrans.Length >= 2 && fSample16(paLine, x, piDepth) == (paTrans[0] << 8 | paTrans[1])) a = 0;
                        break;
                    }
                case 2:
                    r = (byte)fSample(paLine, x * 3, piDepth);
                    g = (byte)fSample(paLine, x * 3 + 1, piDepth);
                    b = (byte)fSample(paLine, x * 3 + 2, piDepth);
                    if (paTrans != null && paTrans.Length >= 6
                        && fSample16(paLine, x * 3, piDepth) == (paTrans[0] << 8 | paTrans[1])
                        && fSample16(paLine, x * 3 + 1, piDepth) == (paTrans[2] << 8 | paTrans[3])
                        && fSample16(paLine, x * 3 + 2, piDepth) == (paTrans[4] << 8 | paTrans[5])) a = 0;
                    break;
                case 3:
                    {
                        int liIndex = fSample(paLine, x, piDepth);
                        r = paPalette != null && liIndex * 3 + 2 < paPalette.Length ? paPalette[liIndex * 3] : (byte)0;
                        g = paPalette != null && liIndex * 3 + 2 < paPalette.Length ? paPalette[liIndex * 3 + 1] : (byte)0;
                        b = paPalette != null && liIndex * 3 + 2 < paPalette.Length ? paPalette[liIndex * 3 + 2] : (byte)0;
                        if (paTrans != null && liIndex < paTrans.Length) a = paTrans[liIndex];
                        break;
                    }
                case 4:
                    r = g = b = (byte)fSample(paLine, x * 2, piDepth);
                    a = (byte)fSample(paLine, x * 2 + 1, piDepth);
                    break;
                default:
                    r = (byte)fSample(paLine, x * 4, piDepth);
                    g = (byte)fSample(paLine, x * 4 + 1, piDepth);
                    b = (byte)fSample(paLine, x * 4 + 2, piDepth);
                    a = (byte)fSample(paLine, x * 4 + 3, piDepth);
                    break;
            }
            paOut[piAt] = r; paOut[piAt + 1] = g; paOut[piAt + 2] = b; paOut[piAt + 3] = a;
        }

        /// <summary>An RGBA picture, rows top down, as a PNG file.</summary>
        public static byte[] Encode(int piWidth, int piHeight, byte[] paRgbaTopDown)
        {
            MemoryStream lOFile = new MemoryStream();
            lOFile.Write(msaSignature, 0, 8);
            byte[] laHeader = new byte[13];
            fPut(laHeader, 0, (uint)piWidth);
            fPut(laHeader, 4, (uint)piHeight);
            laHeader[8] = 8;
            laHeader[9] = 6;
            fChunk(lOFile, "IHDR", laHeader);
            MemoryStream lOCompressed = new MemoryStream();
            using (ZLibStream lODeflate = new ZLibStream(lOCompressed, CompressionLevel.Optimal, true))
            {
                int liStride = piWidth * 4;
                byte[] laLine = new byte[liStride + 1];
                for (int y = 0; y < piHeight; y++)
                {
                    // Filter "sub": each byte minus the same channel of the pixel to its left.
                    laLine[0] = 1;
                    int liRow = y * liStride;
                    for (int i = 0; i < liStride; i++)
                        laLine[i + 1] = (byte)(paRgbaTopDown[liRow + i] - (i >= 4 ? paRgbaTopDown[liRow + i - 4] : 0));
                    lODeflate.Write(laLine, 0, laLine.Length);
                }
            }
            fChunk(lOFile, "IDAT", lOCompressed.ToArray());
            fChunk(lOFile, "IEND", new byte[0]);
            return lOFile.ToArray();
        }

        static void fPut(byte[] pa, int piAt, uint puValue)
        {
            pa[piAt] = (byte)(puValue >> 24); pa[piAt + 1] = (byte)(puValue >> 16);
            pa[piAt + 2] = (byte)(puValue >> 8); pa[piAt + 3] = (byte)puValue;
        }

        static void fChunk(Stream pOStream, string psType, byte[] paBody)
        {
            byte[] laHead = new byte[8];
            fPut(laHead, 0, (uint)paBody.Length);
            for (int i = 0; i < 4; i++) laHead[4 + i] = (byte)psType[i];
            pOStream.Write(laHead, 0, 8);
            pOStream.Write(paBody, 0, paBody.Length);
            uint luCrc = fCrc(laHead, 4, 4, 0xFFFFFFFFu);
            luCrc = fCrc(paBody, 0, paBody.Length, luCrc) ^ 0xFFFFFFFFu;
            byte[] laCrc = new byte[4];
            fPut(laCrc, 0, luCrc);
            pOStream.Write(laCrc, 0, 4);
        }

        static uint fCrc(byte[] pa, int piStart, int piLength, uint puCrc)
        {
            if (msaCrcTable == null)
            {
                uint[] laTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    laTable[n] = c;
                }
                msaCrcTable = laTable;
            }
            for (int i = piStart; i < piStart + piLength; i++) puCrc = msaCrcTable[(puCrc ^ pa[i]) & 0xFF] ^ (puCrc >> 8);
            return puCrc;
        }
    }
}
