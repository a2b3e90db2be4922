// The engine's stand-in: canvases, UI graphics, text, screenshots.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.Host;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }

        /// <summary>A canvas with no canvas above it.</summary>
        internal bool isRootCanvas
        {
            get
            {
                for (Transform lT = transform.parent; lT != null; lT = lT.parent)
                    if (lT.gameObject.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        /// <summary>Set by the canvas scaler on the same object when there is one.</summary>
        internal float scaleFactor
        {
            get
            {
                CanvasScaler lOScaler = gameObject.GetComponent<CanvasScaler>();
                return lOScaler != null && lOScaler.enabled ? lOScaler.fScale : 1f;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public bool updateBounds;
        public bool generateOutOfBounds;
    }

    /// <summary>Lays text out with every character as wide as half the font size, lines 1.15 font sizes apart.</summary>
    public sealed class TextGenerator
    {
        readonly List<UILineInfo> mOLines = new List<UILineInfo>();
        readonly List<UICharInfo> mOCharacters = new List<UICharInfo>();
        readonly List<UIVertex> mOVerts = new List<UIVertex>();

        public IList<UILineInfo> lines => mOLines;
        public IList<UICharInfo> characters => mOCharacters;
        public IList<UIVertex> verts => mOVerts;
        public int vertexCount => mOVerts.Count;

        internal static float fCharWidth(TextGenerationSettings pO) => Math.Max(1, pO.fontSize) * 0.5f * fScale(pO);
        internal static float fLineHeight(TextGenerationSettings pO) =>
            Math.Max(1, pO.fontSize) * 1.15f * (pO.lineSpacing > 0f ? pO.lineSpacing : 1f) * fScale(pO);
        static float fScale(TextGenerationSettings pO) => pO.scaleFactor > 0f ? pO.scaleFactor : 1f;

        /// <summary>The start of each line: wrapped at spaces (or anywhere in a long word) when wrapping within a width.</summary>
        static List<int> fBreak(string psText, TextGenerationSettings pO)
        {
            List<int> lOStarts = new List<int> { 0 };
            float lfWidth = pO.generationExtents.x;
            int liPerLine = pO.horizontalOverflow == HorizontalWrapMode.Wrap && lfWidth > 0f
                ? Math.Max(1, (int)(lfWidth / fCharWidth(pO))) : int.MaxValue;
            int liLineStart = 0;
            for (int i = 0; i < psText.Length; i++)
            {
                if (psText[i] == '\n')
                {
                    liLineStart = i + 1;
                    lOStarts.Add(liLineStart);
                    continue;
                }
                if (i - liLineStart + 1 > liPerLine && psText[i] != ' ')
                {
                    int liBreak = psText.LastIndexOf(' ', i - 1, i - liLineStart);
                    liLineStart = liBreak >= liLineStart ? liBreak + 1 : i;
                    lOStarts.Add(liLineStart);
                }
            }
            return lOStarts;
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            mOLines.Clear();
            mOCharacters.Clear();
            mOVerts.Clear();
            str ??= string.Empty;
            // Rich-text tags get a width and vertices like any other character even when richText
            // is set, unlike Unity, which draws no glyphs for them.
            List<int> lOStarts = fBreak(str, settings);
            float lfCharWidth = fCharWidth(settings), lfLineHeight = fLineHeight(settings);
            Vector2 lOExtents = settings.generationExtents;
            float lfTop = lOExtents.y * (1f - settings.pivot.y);
            float lfLeft = -lOExtents.x * settings.pivot.x;
            // textAnchor is ignored: every line starts at the rect's left and top edge. With
            // Truncate, lines below the rect are still kept. Unity aligns each line by the anchor
            // and drops lines that do not fit.
            for (int liLine = 0; liLine < lOStarts.Count; liLine++)
            {
                mOLines.Add(new UILineInfo
                {
                    startCharIdx = lOStarts[liLine],
                    height = (int)Math.Ceiling(lfLineHeight),
                    topY = lfTop - liLine * lfLineHeight,
                });
            }
            int liLineAt = 0;
            for (int i = 0; i < str.Length; i++)
            {
                while (liLineAt + 1 < lOStarts.Count && i >= lOStarts[liLineAt + 1]) liLineAt++;
                float lfX = lfLeft + (i - lOStarts[liLineAt]) * lfCharWidth;
                float lfY = lfTop - liLineAt * lfLineHeight;
                mOCharacters.Add(new UICharInfo { cursorPos = new Vector2(lfX, lfY) });
                if (char.IsWhiteSpace(str[i])) continue;
                Color32 lOColour = settings.color;
                mOVerts.Add(new UIVertex { position = new Vector3(lfX, lfY), color = lOColour });
                mOVerts.Add(new UIVertex { position = new Vector3(lfX + lfCharWidth, lfY), color = lOColour });
                mOVerts.Add(new UIVertex { position = new Vector3(lfX + lfCharWidth, lfY - lfLineHeight), color = lOColour });
                mOVerts.Add(new UIVertex { position = new Vector3(lfX, lfY - lfLineHeight), color = lOColour });
            }
            return true;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            int liLongest = 0;
            foreach (string lsLine in (str ?? string.Empty).Split('\n')) liLongest = Math.Max(liLongest, lsLine.Length);
            return liLongest * fCharWidth(settings) / fScale(settings);
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings) =>
            fBreak(str ?? string.Empty, settings).Count * fLineHeight(settings) / fScale(settings);
    }

    public sealed class Font : Object
    {
        public Font(string name) { this.name = name; }

        /// <summary>
        /// This stub always reports true, while Unity reports whether the font asset is dynamic.
        /// </summary>
        public bool dynamic => true;
        public string[] fontNames { get; set; } = new string[0];
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        /// <summary>Without a camera the canvas is in screen pixels; with one, the point's ray meets the rect's plane.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            Vector3 lOWorld = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            if (cam != null)
            {
                Ray lORay = cam.ScreenPointToRay(screenPoint);
                Vector3 lONormal = rect.rotation * new Vector3(0f, 0f, -1f);
                float lfDenominator = Vector3.Dot(lORay.direction, lONormal);
                if (Math.Abs(lfDenominator) < 1e-6f) return false;
                float lfT = Vector3.Dot(rect.position - lORay.origin, lONormal) / lfDenominator;
                lOWorld = lORay.GetPoint(lfT);
            }
            localPoint = rect.InverseTransformPoint(lOWorld);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 lOLocal)) return false;
            Rect lORect = rect.rect;
            return lOLocal.x >= lORect.xMin && lOLocal.x <= lORect.xMax && lOLocal.y >= lORect.yMin && lOLocal.y <= lORect.yMax;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
    }

    /// <summary>
    /// Writes a PNG of the 2D interface at the end of the frame: each visible raw image and image at its screen rect.
    /// Beside it, FILE.png.txt: a line for each visible text, its screen box from the top left (x y width height) and its text.
    /// </summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) { Engine.fQueueShot(filename); }

        sealed class Item
        {
            public Graphic Graphic;
            public int Order;
            public int Sequence;
            public float Alpha;
            public Rect Clip;
        }

        internal static void fWrite(string psPath)
        {
            int liWidth = Screen.width, liHeight = Screen.height;
            // The picture starts black and holds only the interface. Unity's capture is the whole
            // rendered frame, including the 3D view and drawn text.
            float[] laPixels = new float[liWidth * liHeight * 3];
            List<Item> lOItems = new List<Item>();
            int liSequence = 0;
            Rect lOScreen = new Rect(0f, 0f, liWidth, liHeight);
            foreach (GameObject lORoot in Engine.fRoots().ToArray())
                fCollect(lORoot.transform, 0, 1f, false, lOScreen, lOItems, ref liSequence);
            lOItems.Sort((a, b) => a.Order != b.Order ? a.Order.CompareTo(b.Order) : a.Sequence.CompareTo(b.Sequence));
            StringBuilder lOTexts = new StringBuilder();
            foreach (Item lO in lOItems)
            {
                if (lO.Graphic is Text lOText) fListText(lOText, lO, liHeight, lOTexts);
                else fDraw(lO, laPixels, liWidth, liHeight);
            }
            byte[] laRgba = new byte[liWidth * liHeight * 4];
            for (int y = 0; y < liHeight; y++)
                for (int x = 0; x < liWidth; x++)
                {
                    int liFrom = ((liHeight - 1 - y) * liWidth + x) * 3, liTo = (y * liWidth + x) * 4;
                    laRgba[liTo] = (byte)Math.Round(Mathf.Clamp01(laPixels[liFrom]) * 255f);
                    laRgba[liTo + 1] = (byte)Math.Round(Mathf.Clamp01(laPixels[liFrom + 1]) * 255f);
                    laRgba[liTo + 2] = (byte)Math.Round(Mathf.Clamp01(laPixels[liFrom + 2]) * 255f);
                    laRgba[liTo + 3] = 255;
                }
            try
            {
                string lsFolder = Path.GetDirectoryName(Path.GetFullPath(psPath));
                if (!string.IsNullOrEmpty(lsFolder)) Directory.CreateDirectory(lsFolder);
                File.WriteAllBytes(psPath, Png.Encode(liWidth, liHeight, laRgba));
                File.WriteAllText(psPath + ".txt", lOTexts.ToString());
            }
            catch (Exception lOException)
            {
                Debug.LogError("ScreenCapture: " + psPath + " not written (" + lOException.Message + ")");
            }
        }

        /// <summary>A visible text's line: its box from the top left and its text without rich-text tags, on one line.</summary>
        static void fListText(Text pO, Item pOItem, int piHeight, StringBuilder pOLines)
        {
            string lsText = pO.supportRichText ? Regex.Replace(pO.text ?? string.Empty, "</?(b|i|color|size)(=[^>]*)?>", string.Empty) : pO.text;
            Rect lOBox = fIntersect(fScreenBox(pO.rectTransform), pOItem.Clip);
            if (string.IsNullOrWhiteSpace(lsText) || pO.color.a * pOItem.Alpha <= 0f || lOBox.width <= 0f || lOBox.height <= 0f) return;
            pOLines.Append(FormattableString.Invariant($"{lOBox.xMin:0} {piHeight - lOBox.yMax:0} {lOBox.width:0} {lOBox.height:0} "))
                .AppendLine(lsText.Replace("\r", string.Empty).Replace("\n", " / "));
        }

        /// <summary>The screen box around a rect transform.</summary>
        static Rect fScreenBox(RectTransform pO)
        {
            Vector3[] laCorners = new Vector3[4];
            pO.GetWorldCorners(laCorners);
            float lfMinX = float.MaxValue, lfMinY = float.MaxValue, lfMaxX = float.MinValue, lfMaxY = float.MinValue;
            foreach (Vector3 lO in laCorners)
            {
                lfMinX = Math.Min(lfMinX, lO.x); lfMaxX = Math.Max(lfMaxX, lO.x);
                lfMinY = Math.Min(lfMinY, lO.y); lfMaxY = Math.Max(lfMaxY, lO.y);
            }
            return Rect.MinMaxRect(lfMinX, lfMinY, lfMaxX, lfMaxY);
        }

        static Rect fIntersect(Rect a, Rect b) =>
            Rect.MinMaxRect(Math.Max(a.xMin, b.xMin), Math.Max(a.yMin, b.yMin), Math.Max(Math.Max(a.xMin, b.xMin), Math.Min(a.xMax, b.xMax)),
                Math.Max(Math.Max(a.yMin, b.yMin), Math.Min(a.yMax, b.yMax)));

        static void fCollect(Transform pT, int piOrder, float pfAlpha, bool pbInCanvas, Rect pOClip, List<Item> pOItems, ref int piSequence)
        {
            GameObject lOObject = pT.gameObject;
            if (!lOObject.activeSelf) return;
            Canvas lOCanvas = lOObject.GetComponent<Canvas>();
            if (lOCanvas != null)
            {
                if (!lOCanvas.enabled) return;
                if (!pbInCanvas || lOCanvas.overrideSorting) piOrder = lOCanvas.sortingOrder;
                pbInCanvas = true;
            }
            CanvasGroup lOGroup = lOObject.GetComponent<CanvasGroup>();
            if (lOGroup != null && lOGroup.enabled) pfAlpha *= lOGroup.alpha;
            if (pfAlpha <= 0f) return;
            if (pbInCanvas)
            {
                foreach (Graphic lOGraphic in lOObject.GetComponents<Graphic>())
                {
                    if ((lOGraphic is RawImage || lOGraphic is Image || lOGraphic is Text) && lOGraphic.enabled)
                        pOItems.Add(new Item { Graphic = lOGraphic, Order = piOrder, Sequence = piSequence++, Alpha = pfAlpha, Clip = pOClip });
                }
                RectMask2D lOMask = lOObject.GetComponent<RectMask2D>();
                if (lOMask != null && lOMask.enabled && pT is RectTransform lORect) pOClip = fIntersect(pOClip, fScreenBox(lORect));
            }
            foreach (Transform lOChild in pT.mOChildren.ToArray())
                fCollect(lOChild, piOrder, pfAlpha, pbInCanvas, pOClip, pOItems, ref piSequence);
        }

        static void fDraw(Item pO, float[] paPixels, int piWidth, int piHeight)
        {
            Graphic lOGraphic = pO.Graphic;
            RectTransform lORectTransform = lOGraphic.rectTransform;
            Rect lORect = lORectTransform.rect;
            if (lORect.width <= 0f || lORect.height <= 0f) return;
            Color lOTint = lOGraphic.color;
            float lfAlpha = lOTint.a * pO.Alpha;
            if (lfAlpha <= 0f) return;
            Texture2D lOTexture = null;
            Rect lOUv = new Rect(0f, 0f, 1f, 1f);
            if (lOGraphic is RawImage lORaw)
            {
                lOTexture = lORaw.texture as Texture2D;
                if (lORaw.texture != null && lOTexture == null) return;
                lOUv = lORaw.uvRect;
            }
            Image lOImage = lOGraphic as Image;
            if (lOImage != null && lOImage.sprite != null)
            {
                lOTexture = lOImage.sprite.texture;
                if (lOTexture == null) return;
                Rect lOSprite = lOImage.sprite.rect;
                lOUv = new Rect(lOSprite.x / lOTexture.width, lOSprite.y / lOTexture.height,
                    lOSprite.width / lOTexture.width, lOSprite.height / lOTexture.height);
            }
            Rect lOBox = fIntersect(fScreenBox(lORectTransform), pO.Clip);
            if (lOBox.width <= 0f || lOBox.height <= 0f) return;
            int liX0 = Math.Max(0, (int)Math.Floor(lOBox.xMin)), liX1 = Math.Min(piWidth - 1, (int)Math.Ceiling(lOBox.xMax) - 1);
            int liY0 = Math.Max(0, (int)Math.Floor(lOBox.yMin)), liY1 = Math.Min(piHeight - 1, (int)Math.Ceiling(lOBox.yMax) - 1);
            Matrix4x4 lOToLocal = lORectTransform.worldToLocalMatrix;
            float lfZ = lORectTransform.position.z;
            for (int y = liY0; y <= liY1; y++)
            {
                for (int x = liX0; x <= liX1; x++)
                {
                    if (!pO.Clip.Contains(new Vector2(x + 0.5f, y + 0.5f))) continue;
                    Vector3 lOLocal = lOToLocal.MultiplyPoint3x4(new Vector3(x + 0.5f, y + 0.5f, lfZ));
                    float u = (lOLocal.x - lORect.xMin) / lORect.width, v = (lOLocal.y - lORect.yMin) / lORect.height;
                    if (u < 0f || u >= 1f || v < 0f || v >= 1f) continue;
                    // Sliced and Tiled images are stretched across the rect like Simple ones here.
                    // Unity keeps a sliced sprite's borders unscaled and repeats a tiled sprite.
                    if (lOImage != null && lOImage.type == Image.Type.Filled && !fFilled(lOImage, u, v)) continue;
                    Color lOSource = lOTexture != null ? (Color)lOTexture.fSample(lOUv.x + u * lOUv.width, lOUv.y + v * lOUv.height) : Color.white;
                    lOSource *= lOTint;
                    float a = lOSource.a * pO.Alpha;
                    if (a <= 0f) continue;
                    int liAt = (y * piWidth + x) * 3;
                    paPixels[liAt] = lOSource.r * a + paPixels[liAt] * (1f - a);
                    paPixels[liAt + 1] = lOSource.g * a + paPixels[liAt + 1] * (1f - a);
                    paPixels[liAt + 2] = lOSource.b * a + paPixels[liAt + 2] * (1f - a);
                }
            }
        }

        /// <summary>Whether a spot of a filled image is inside its fill.</summary>
        static bool fFilled(Image pO, float u, float v)
        {
            float lfFill = Mathf.Clamp01(pO.fillAmount);
            switch (pO.fillMethod)
            {
                case Image.FillMethod.Horizontal:
                    return pO.fillOrigin == 1 ? u >= 1f - lfFill : u <= lfFill;
                case Image.FillMethod.Vertical:
                    return pO.fillOrigin == 1 ? v >= 1f - lfFill : v <= lfFill;
                // Radial90 and Radial180 also land here and fill as a full circle about the
                // centre. Unity sweeps Radial90 about a corner and Radial180 about the middle of
                // an edge.
                default:
                    {
                        // Angle from the origin's side of the centre, going the fill's way round.
                        float lfStart = pO.fillOrigin switch { 1 => 0f, 2 => MathF.PI / 2f, 3 => MathF.PI, _ => -MathF.PI / 2f };
                        float lfAngle = MathF.Atan2(v - 0.5f, u - 0.5f) - lfStart;
                        if (pO.fillClockwise) lfAngle = -lfAngle;
                        lfAngle = ((lfAngle % (2f * MathF.PI)) + 2f * MathF.PI) % (2f * MathF.PI);
                        return lfAngle <= lfFill * 2f * MathF.PI;
                    }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }

        float mfScaleFactor = 1f;

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float scaleFactor
        {
            get { return mfScaleFactor; }
            set { mfScaleFactor = Math.Max(0.01f, value); }
        }

        /// <summary>
        /// ScaleWithScreenSize and ConstantPhysicalSize always give a scale of 1 in this stub.
        /// Unity derives them from the reference resolution and the screen size, or from the
        /// screen's DPI.
        /// </summary>
        internal float fScale => uiScaleMode == ScaleMode.ConstantPixelSize ? mfScaleFactor : 1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>The nearest canvas above (or on) the graphic.</summary>
        internal Canvas canvas => GetComponentInParent<Canvas>(true);
    }

    /// <summary>Cuts the drawing of the children to its rect.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour { }

    public class Image : Graphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public enum Origin360 { Bottom = 0, Right = 1, Top = 2, Left = 3 }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public float fillAmount { get; set; } = 1f;
        public bool fillClockwise { get; set; } = true;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>Sizes the rect to the texture's pixels within the UV rect.</summary>
        public void SetNativeSize()
        {
            if (texture == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // The size is left unrounded here, unlike Unity, which rounds each side to whole
            // pixels.
            rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
        }
    }

    public class Text : Graphic
    {
        TextGenerator mOCached;

        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;

        /// <summary>The root canvas's scale.</summary>
        public float pixelsPerUnit
        {
            get
            {
                Canvas lOCanvas = canvas;
                while (lOCanvas != null && !lOCanvas.isRootCanvas) lOCanvas = lOCanvas.transform.parent.GetComponentInParent<Canvas>(true);
                return lOCanvas != null ? lOCanvas.scaleFactor : 1f;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            font = font,
            color = color,
            fontSize = fontSize,
            lineSpacing = lineSpacing,
            richText = supportRichText,
            scaleFactor = pixelsPerUnit,
            fontStyle = fontStyle,
            textAnchor = alignment,
            horizontalOverflow = horizontalOverflow,
            verticalOverflow = verticalOverflow,
            generationExtents = extents,
            pivot = rectTransform.pivot,
        };

        /// <summary>The text laid out in the rect, in pixels.</summary>
        public TextGenerator cachedTextGenerator
        {
            get
            {
                mOCached ??= new TextGenerator();
                // The text is laid out again on every read, so it always matches the current text
                // and rect. Unity fills this generator when the graphic's mesh is rebuilt.
                mOCached.Populate(text, GetGenerationSettings(rectTransform.rect.size * pixelsPerUnit));
                return mOCached;
            }
        }

        public float preferredWidth => new TextGenerator().GetPreferredWidth(text, GetGenerationSettings(Vector2.zero));
        public float preferredHeight => new TextGenerator().GetPreferredHeight(text, GetGenerationSettings(new Vector2(rectTransform.rect.width, 0f)));
    }

    public class VertexHelper
    {
        readonly List<UIVertex> mOVertices = new List<UIVertex>();

        public int currentVertCount => mOVertices.Count;
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = mOVertices[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { mOVertices[i] = vertex; }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        /// <summary>
        /// The mesh is left unchanged here, and Outline inherits the same empty body. Unity's
        /// Shadow adds an offset copy of the vertices in effectColor, and its Outline adds four.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class Outline : Shadow { }
}
