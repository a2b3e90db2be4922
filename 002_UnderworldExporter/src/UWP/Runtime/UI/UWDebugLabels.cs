/*
 * Draws debug labels and lines in immediate-mode style on an overlay canvas. Each frame the caller
 * calls Begin, then any number of Label and Line calls, then End. Text and Image objects are
 * pooled by index, created only when a frame needs more than before, and any left unused are
 * hidden at End. The canvas is built on the first shown Begin and disabled when not shown, and
 * properties are written only when they differ.
 */
using UWDataImport.UWData;
using UnityEngine;
using UnityEngine.UI;

namespace UWP.Runtime.UI
{
    internal sealed class UWDebugLabels
    {
        const int LabelSize = 11;
        const float LabelWidth = 180f, LabelHeight = 32f, LineThickness = 2f;    // design pixels
        static readonly Color LabelColour = new Color(1f, 0.85f, 0.3f), LineColour = new Color(1f, 0.85f, 0.3f, 0.5f);

        readonly Transform mOOwner;
        readonly System.Collections.Generic.List<Text> mOLabels = new System.Collections.Generic.List<Text>();
        readonly System.Collections.Generic.List<Image> mOLines = new System.Collections.Generic.List<Image>();
        Canvas mOCanvas;
        RectTransform mOLineGroup, mOLabelGroup;
        /// <summary>
        /// How many labels and lines the current frame has used; each is the pool index for the
        /// next call.
        /// </summary>
        int miLabel, miLine;

        public UWDebugLabels(Transform pOOwner) { mOOwner = pOOwner; }

        public void Begin(bool pbShown)
        {
            miLabel = 0; miLine = 0;
            // When hidden, the counters still reset and the pooled objects are kept for later
            // frames.
            if (!pbShown) { if (mOCanvas != null && mOCanvas.enabled) mOCanvas.enabled = false; return; }

            if (mOCanvas == null)
            {
                mOCanvas = UWUiKit.CreateOverlayCanvas(mOOwner, "Debug Labels Canvas", UWUiSorting.DebugLabels);
                // Lines are created before labels, so as earlier siblings they are drawn
                // underneath them.
                mOLineGroup = UWUiKit.CreateStretchedGroup(mOCanvas.transform, "Lines");
                mOLabelGroup = UWUiKit.CreateStretchedGroup(mOCanvas.transform, "Labels");
            }
            if (!mOCanvas.enabled) mOCanvas.enabled = true;
        }

        public void Label(Vector2 pOAt, string psText)
        {
            Text lOText;

            if (miLabel < mOLabels.Count) lOText = mOLabels[miLabel];
            else
            {
                lOText = UWUiKit.CreateText(mOLabelGroup, "Label", UWUiKit.BottomLeft, UWUiKit.Centre, TextAnchor.MiddleCenter, LabelColour,
                    null, new UWUiKit.TextStyle { Font = UWUiKit.TextFontEnum.Interface, Effect = UWUiKit.TextEffectEnum.Shadow, KeepsItsFont = true });
                // Rich text is off, so markup in a label shows literally.
                lOText.supportRichText = false;
                mOLabels.Add(lOText);
            }
            miLabel++;

            // Font size follows UWGuiTheme.Scale but never drops below 11; a scale of 2 gives 22
            // and a scale of 0.5 stays at 11.
            int liSize = Mathf.Max(LabelSize, Mathf.RoundToInt(LabelSize * UWGuiTheme.Scale));
            // The box grows with scale but never shrinks: a scale of 2 gives 360 by 64.
            Vector2 lOExtent = new Vector2(LabelWidth, LabelHeight) * Mathf.Max(1f, UWGuiTheme.Scale);

            if (!lOText.gameObject.activeSelf) lOText.gameObject.SetActive(true);
            if (lOText.text != psText) lOText.text = psText;
            if (lOText.fontSize != liSize) lOText.fontSize = liSize;
            if (lOText.rectTransform.anchoredPosition != pOAt) lOText.rectTransform.anchoredPosition = pOAt;
            if (lOText.rectTransform.sizeDelta != lOExtent) lOText.rectTransform.sizeDelta = lOExtent;
        }

        public void Line(Vector2 pOFrom, Vector2 pOTo)
        {
            Vector2 lODelta = pOTo - pOFrom;

            float lfLength = lODelta.magnitude;
            // Lines shorter than one unit are skipped and take no pool slot.
            if (lfLength < 1f) return;

            Image lOBar;

            if (miLine < mOLines.Count) lOBar = mOLines[miLine];
            else
            {
                // The pivot at the left middle makes the bar start at the from point and rotate
                // about it.
                lOBar = UWUiKit.CreateImage(mOLineGroup, "Line", UWUiKit.BottomLeft, new Vector2(0f, 0.5f), LineColour);
                mOLines.Add(lOBar);
            }
            miLine++;

            if (!lOBar.gameObject.activeSelf) lOBar.gameObject.SetActive(true);

            RectTransform lORect = lOBar.rectTransform;
            lORect.anchoredPosition = pOFrom;
            lORect.sizeDelta = new Vector2(lfLength, LineThickness);
            // Width is the length and the angle comes from Atan2; a line from (0,0) to (0,10) is
            // 10 long and turned 90 degrees.
            lORect.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(lODelta.y, lODelta.x) * Mathf.Rad2Deg);
        }

        public void End()
        {
            // Pool entries past this frame's count are deactivated rather than destroyed.
            for (int a = miLabel; a < mOLabels.Count; a++) if (mOLabels[a].gameObject.activeSelf) mOLabels[a].gameObject.SetActive(false);
            for (int a = miLine; a < mOLines.Count; a++) if (mOLines[a].gameObject.activeSelf) mOLines[a].gameObject.SetActive(false);
        }
    }
}
