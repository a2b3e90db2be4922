/*
 * Builds Unity UI pieces in code: canvases, frames, groups, clip areas, images and texts, each
 * made as a new GameObject parented under a given transform. A Create method adds its components,
 * sets anchors and pivot, and turns off raycasting on images and texts. Text creation reads a
 * TextStyle to choose an outline or shadow component, the font, font registration, wrapping and
 * whether the text starts disabled. Most overloads without an anchor fall back to the bottom-left
 * corner. Sizes are mostly left at zero for the caller to set through SetRect.
 */
using UWDataImport.UWData;
using UnityEngine;
using UnityEngine.UI;

public static class UWUiKit
{
    /// <summary>
    /// Anchor and pivot points in normalized units of the parent rect, where (0,0) is the
    /// bottom-left corner and (1,1) the top-right.
    /// </summary>
    public static readonly Vector2 BottomLeft = Vector2.zero;
    public static readonly Vector2 TopLeft = new Vector2(0.0f, 1f);
    public static readonly Vector2 Centre = new Vector2(0.5f, 0.5f);

    /// <summary>How far the outline of a text is moved. Every font outline made here uses this
    /// one value.</summary>
    public const float OutlineDistance = 1.5f;

    /// <summary>
    /// Outline is the first member, so a TextStyle that sets no Effect gets an outline: PageText
    /// sets none and is outlined.
    /// </summary>
    public enum TextEffectEnum
    {
        Outline,
        Shadow,
        None,
    }

    public enum TextFontEnum
    {
        Modern,
        Interface,
    }

    /// <summary>
    /// A zeroed TextStyle means the Modern font, an outline, no wrapping, font registration and a
    /// text shown from the start.
    /// </summary>
    public struct TextStyle
    {
        public TextFontEnum Font;
        public TextEffectEnum Effect;
        public bool Wraps;
        /// <summary>
        /// When true, CreateText does not pass the text to UWUiFonts.Register.
        /// </summary>
        public bool KeepsItsFont;
        /// <summary>
        /// When true, only the Text component is disabled and its GameObject stays active.
        /// </summary>
        public bool StartsHidden;
    }

    /// <summary>An ordinary black outline around the text, with the modern font and no wrapping.</summary>
    public static readonly TextStyle PartText = new() { Font = TextFontEnum.Modern, Effect = TextEffectEnum.Outline };

    /// <summary>A soft dark shadow, with no outline, for the text of the HUD.</summary>
    public static readonly TextStyle HudText = new() { Font = TextFontEnum.Modern, Effect = TextEffectEnum.Shadow, Wraps = true };

    /// <summary>The level editor and what writes to it: the modern font with an outline, kept
    /// out of the font registration.</summary>
    public static readonly TextStyle EditorText = new()
    {
        Font = TextFontEnum.Modern,
        Effect = TextEffectEnum.Outline,
        KeepsItsFont = true,
    };

    /// <summary>The pages of a book - the interface font with an outline and no wrapping, and
    /// turned off until its screen shows it.</summary>
    public static readonly TextStyle PageText = new()
    {
        Font = TextFontEnum.Interface,
        StartsHidden = true,
    };

    /// <summary>The statistics: the interface font with no outline and no shadow, and turned off
    /// until their screen shows them.</summary>
    public static readonly TextStyle StatsText = new()
    {
        Font = TextFontEnum.Interface,
        Effect = TextEffectEnum.None,
        StartsHidden = true,
    };

    /// <summary>A button hint - the modern font, no outline and no wrapping (a hint is one line).</summary>
    public static readonly TextStyle PadHintText = new()
    {
        Font = TextFontEnum.Modern,
        Effect = TextEffectEnum.None,
        Wraps = false,
        KeepsItsFont = true,
    };

    /// <summary>The colour of the dark shadow behind the HUD text.</summary>
    public static readonly Color HudShadow = new Color(0, 0, 0, 0.8f);

    /// <summary>
    /// Copies the four channels one for one into a Unity Color32.
    /// </summary>
    public static Color32 Colour(UWColor32 pOColour)
    {
        return new(pOColour.R, pOColour.G, pOColour.B, pOColour.A);
    }

    /// <summary>
    /// A Screen Space Overlay canvas at constant pixel size with a scale factor of 1, so one UI
    /// unit is one screen pixel; a higher sorting order draws above lower ones.
    /// </summary>
    public static Canvas CreateOverlayCanvas(Transform pOParent, string psName, int piSortingOrder)
    {
        GameObject canvasObject = new(psName, typeof(Canvas), typeof(CanvasScaler));
        // worldPositionStays is false, so the new object keeps its local values under the parent
        // instead of being moved to hold its world position.
        canvasObject.transform.SetParent(pOParent, false);

        Canvas canvas = canvasObject.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = piSortingOrder;

        CanvasScaler scaler = canvasObject.GetComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        scaler.scaleFactor = 1.0f;

        return canvas;
    }

    /// <summary>A Screen Space Overlay canvas scaled by UWUiFit, with a UWFitCanvas on it.</summary>
    public static Canvas CreateClassicCanvas(Transform pOParent, string psName, int piSortingOrder)
    {
        GameObject canvasObject = new(psName, typeof(Canvas), typeof(CanvasScaler));
        canvasObject.transform.SetParent(pOParent, false);

        Canvas canvas = canvasObject.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = piSortingOrder;

        // Scaling is left entirely to UWUiFit, unlike CreateOverlayCanvas, which fixes the scaler
        // itself.
        UWUiFit.Apply(canvasObject.GetComponent<CanvasScaler>());

        canvasObject.AddComponent<UWFitCanvas>();

        return canvas;
    }

    /// <summary>A nested canvas for a drawing layer, with its own sorting order.</summary>
    public static Canvas CreateLayerCanvas(Transform pOParent, string psName, int piSortingOrder)
    {
        // A RectTransform is asked for explicitly because, unlike the root canvases, this one gets
        // no CanvasScaler; overrideSorting makes the nested canvas draw by its own sorting order
        // rather than its parent's.
        GameObject canvasObject = new(psName, typeof(RectTransform), typeof(Canvas));
        canvasObject.transform.SetParent(pOParent, false);

        Canvas canvas = canvasObject.GetComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingOrder = piSortingOrder;

        return canvas;
    }

    /// <summary>A fixed 320 x 200 frame at the centre of the canvas, with a UWPixelAspectFrame on it.</summary>
    public static RectTransform CreateClassicFrame(Transform pOCanvas, string psName)
    {
        // With anchors, pivot and position all at the centre, the frame stays 320 x 200 units at
        // the middle of the canvas whatever size the canvas has.
        GameObject frameObject = new(psName, typeof(RectTransform));
        frameObject.transform.SetParent(pOCanvas, false);

        RectTransform frame = (RectTransform)frameObject.transform;
        frameObject.AddComponent<UWPixelAspectFrame>();
        frame.anchorMin = Centre;
        frame.anchorMax = Centre;
        frame.pivot = Centre;
        frame.sizeDelta = new Vector2(320, 200);
        frame.anchoredPosition = Vector2.zero;

        return frame;
    }

    /// <summary>
    /// The backdrop is stretched over its whole parent and does not take raycasts, so clicks pass
    /// through to what lies beneath.
    /// </summary>
    public static Image CreateBackdrop(Transform pOParent, string psName, Color pOColour)
    {
        GameObject imageObject = new(psName, typeof(RectTransform), typeof(Image));
        imageObject.transform.SetParent(pOParent, false);

        Stretch((RectTransform)imageObject.transform);

        Image image = imageObject.GetComponent<Image>();
        image.color = pOColour;
        image.raycastTarget = false;

        return image;
    }

    /// <summary>
    /// Anchors and pivot share one corner, so anchoredPosition is measured from that corner of the
    /// parent; the size stays zero until the caller sets it.
    /// </summary>
    public static RectTransform CreateGroup(Transform pOParent, string psName, Vector2 pOCorner)
    {
        GameObject groupObject = new(psName, typeof(RectTransform));
        groupObject.transform.SetParent(pOParent, false);

        RectTransform group = (RectTransform)groupObject.transform;
        group.anchorMin = pOCorner;
        group.anchorMax = pOCorner;
        group.pivot = pOCorner;

        return group;
    }

    public static RectTransform CreateGroup(Transform pOParent, string psName)
    {
        return CreateGroup(pOParent, psName, BottomLeft);
    }

    public static RectTransform CreateStretchedGroup(Transform pOParent, string psName)
    {
        GameObject groupObject = new(psName, typeof(RectTransform));
        groupObject.transform.SetParent(pOParent, false);

        RectTransform group = (RectTransform)groupObject.transform;
        Stretch(group);

        return group;
    }

    /// <summary>
    /// The RectMask2D clips children to this rect, and the rect starts with zero size, so children
    /// show nothing until a size is given.
    /// </summary>
    public static RectTransform CreateClipArea(Transform pOParent, string psName, Vector2 pOCorner)
    {
        GameObject clipObject = new(psName, typeof(RectTransform), typeof(RectMask2D));
        clipObject.transform.SetParent(pOParent, false);

        RectTransform clip = (RectTransform)clipObject.transform;
        clip.anchorMin = pOCorner;
        clip.anchorMax = pOCorner;
        clip.pivot = pOCorner;

        return clip;
    }

    public static RectTransform CreateClipArea(Transform pOParent, string psName)
    {
        return CreateClipArea(pOParent, psName, BottomLeft);
    }

    /// <summary>
    /// The image starts disabled unless pbStartsShown is true; anchor and pivot are set separately,
    /// so the image can hang from one point of the parent by another point of itself.
    /// </summary>
    public static RawImage CreateRawImage(Transform pOParent, string psName, Vector2 pOAnchor, Vector2 pOPivot, bool pbStartsShown = false)
    {
        GameObject imageObject = new(psName, typeof(RectTransform), typeof(RawImage));
        imageObject.transform.SetParent(pOParent, false);

        RectTransform rect = (RectTransform)imageObject.transform;
        rect.anchorMin = pOAnchor;
        rect.anchorMax = pOAnchor;
        rect.pivot = pOPivot;

        RawImage image = imageObject.GetComponent<RawImage>();
        image.raycastTarget = false;
        image.enabled = pbStartsShown;

        return image;
    }

    public static RawImage CreateRawImage(Transform pOParent, string psName, bool pbStartsShown = false)
    {
        return CreateRawImage(pOParent, psName, BottomLeft, BottomLeft, pbStartsShown);
    }

    /// <summary>
    /// Takes a position from the parent's top-left corner with y growing downwards; Unity's y grows
    /// upwards, so the top is negated: left 10, top 20 gives anchoredPosition (10, -20).
    /// </summary>
    public static RawImage CreateRawImageAt(Transform pOParent, string psName, int piLeft, int piTop)
    {
        RawImage image = CreateRawImage(pOParent, psName, TopLeft, TopLeft);

        image.rectTransform.anchoredPosition = new Vector2(piLeft, -piTop);

        return image;
    }

    public static Image CreateImage(Transform pOParent, string psName, Vector2 pOAnchor, Vector2 pOPivot, Color pOColour)
    {
        GameObject imageObject = new(psName, typeof(RectTransform), typeof(Image));
        imageObject.transform.SetParent(pOParent, false);

        RectTransform rect = (RectTransform)imageObject.transform;
        rect.anchorMin = pOAnchor;
        rect.anchorMax = pOAnchor;
        rect.pivot = pOPivot;

        Image image = imageObject.GetComponent<Image>();
        image.color = pOColour;
        image.raycastTarget = false;

        return image;
    }

    public static Image CreateImage(Transform pOParent, string psName, Color pOColour)
    {
        return CreateImage(pOParent, psName, BottomLeft, BottomLeft, pOColour);
    }

    /// <summary>
    /// Positioned like CreateRawImageAt, but the image is white and starts disabled.
    /// </summary>
    public static Image CreateImageAt(Transform pOParent, string psName, int piLeft, int piTop)
    {
        Image image = CreateImage(pOParent, psName, TopLeft, TopLeft, Color.white);

        image.rectTransform.anchoredPosition = new Vector2(piLeft, -piTop);
        image.enabled = false;

        return image;
    }

    /// <summary>A frame image at its corner, white and sizeless until its sprite gives it a size.</summary>
    public static Image CreateFrameImage(Transform pOParent, string psName, float pfX, float pfY)
    {
        return CreateFrameImage(pOParent, psName, pfX, pfY, 0f, 0f, Color.white);
    }

    /// <summary>A UI object's transform as the RectTransform it is.</summary>
    public static RectTransform AsRect(this Transform pOTransform)
    {
        // A plain cast: a Transform that is not a RectTransform throws InvalidCastException.
        return (RectTransform)pOTransform;
    }

    /// <summary>
    /// pfY goes into anchoredPosition unchanged from the top-left anchor, so a point 20 units below
    /// the top needs pfY = -20, unlike the top argument of CreateImageAt.
    /// </summary>
    public static Image CreateFrameImage(Transform pOParent, string psName, float pfX, float pfY, float pfWidth, float pfHeight, Color pOColour)
    {
        Image image = CreateImage(pOParent, psName, TopLeft, TopLeft, pOColour);

        SetRect(image.rectTransform, pfX, pfY, pfWidth, pfHeight);

        return image;
    }

    public static Text CreateText(Transform pOParent, string psName, Vector2 pOAnchor, Vector2 pOPivot, TextAnchor peAlignment, Color pOColour, UWGameUI pOUi, TextStyle pOStyle)
    {
        // The effect component has to be chosen when the object is created; a style with Effect
        // None gets neither Outline nor Shadow.
        GameObject textObject = pOStyle.Effect == TextEffectEnum.Outline
            ? new GameObject(psName, typeof(RectTransform), typeof(Text), typeof(Outline))
            : pOStyle.Effect == TextEffectEnum.Shadow
                ? new GameObject(psName, typeof(RectTransform), typeof(Text), typeof(Shadow))
                : new GameObject(psName, typeof(RectTransform), typeof(Text));
        textObject.transform.SetParent(pOParent, false);

        RectTransform rect = (RectTransform)textObject.transform;
        rect.anchorMin = pOAnchor;
        rect.anchorMax = pOAnchor;
        rect.pivot = pOPivot;

        Text text = textObject.GetComponent<Text>();
        // The Interface font uses UWInterfaceFont.Font; Modern uses
        // UWInterfaceFont.ModernOrInterface.
        text.font = pOStyle.Font == TextFontEnum.Interface
            ? UWInterfaceFont.Font
            : UWInterfaceFont.ModernOrInterface;
        if (!pOStyle.KeepsItsFont)
        {
            UWUiFonts.Register(text);
        }
        text.alignment = peAlignment;
        text.color = pOColour;
        text.raycastTarget = false;

        // Only horizontal wrapping follows the style; vertical overflow is always allowed, so a
        // text is never cut off at the bottom of its rect.
        text.horizontalOverflow = pOStyle.Wraps ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow;
        text.verticalOverflow = VerticalWrapMode.Overflow;

        if (pOStyle.StartsHidden)
        {
            text.enabled = false;
        }

        if (pOStyle.Effect == TextEffectEnum.Outline)
        {
            Outline outline = textObject.GetComponent<Outline>();

            outline.effectColor = UWModernPalette.Outline;
            // The same distance goes right and down: with 1.5 the outline is offset by (1.5,
            // -1.5).
            outline.effectDistance = new Vector2(OutlineDistance, -OutlineDistance);
        }
        else if (pOStyle.Effect == TextEffectEnum.Shadow)
        {
            // Only the shadow colour is set; the Shadow component keeps its default offset.
            textObject.GetComponent<Shadow>().effectColor = HudShadow;
        }

        return text;
    }

    public static Text CreateText(Transform pOParent, string psName, TextAnchor peAlignment, Color pOColour, UWGameUI pOUi, TextStyle pOStyle)
    {
        return CreateText(pOParent, psName, BottomLeft, BottomLeft, peAlignment, pOColour, pOUi, pOStyle);
    }

    /// <summary>
    /// The overload without a style uses PartText.
    /// </summary>
    public static Text CreateText(Transform pOParent, string psName, TextAnchor peAlignment, Color pOColour, UWGameUI pOUi)
    {
        return CreateText(pOParent, psName, BottomLeft, BottomLeft, peAlignment, pOColour, pOUi, PartText);
    }

    /// <summary>
    /// The position is taken relative to the anchors and pivot; sizeDelta is the true size only
    /// when the two anchors coincide, as they do in the Create methods here.
    /// </summary>
    public static void SetRect(RectTransform pORect, float pfX, float pfY, float pfWidth, float pfHeight)
    {
        pORect.anchoredPosition = new Vector2(pfX, pfY);
        pORect.sizeDelta = new Vector2(pfWidth, pfHeight);
    }

    /// <summary>
    /// With anchors at the parent's corners and zero offsets, the rect covers its parent exactly
    /// and follows its size.
    /// </summary>
    public static void Stretch(RectTransform pORect)
    {
        pORect.anchorMin = Vector2.zero;
        pORect.anchorMax = Vector2.one;
        pORect.offsetMin = Vector2.zero;
        pORect.offsetMax = Vector2.zero;
    }
}
