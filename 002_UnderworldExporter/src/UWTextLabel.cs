using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// A text shown by a RawImage: the lines rastered in the game's font to a texture the image shows
/// at its pixel size, or, with the modern font on, the same lines in the modern font laid over the
/// image, which keeps the size the game's font gives. One label lives on each image's object.
/// </summary>
public static class UWTextLabel
{
    private static readonly List<Label> msLive = new List<Label>();

    /// <summary>
    /// The game's texts in the modern font; switching it saves the setting and redraws every
    /// label on screen.
    /// </summary>
    public static bool UseModernFont
    {
        get { return UWUserSettingsTable.ModernFont.Read(UWUserSettings.Data); }
        set
        {
            if (value == UseModernFont) return;
            UWUserSettingsTable.ModernFont.Write(UWUserSettings.Data, value);
            UWUserSettings.Save();
            foreach (Label loLabel in msLive.ToArray())
            {
                if (loLabel != null) loLabel.fApplyLook();
            }
        }
    }

    /// <summary>The image's label, made the first time it is asked for.</summary>
    public static Label Get(RawImage pOImage)
    {
        Label loLabel = pOImage.GetComponent<Label>();
        return loLabel != null ? loLabel : pOImage.gameObject.AddComponent<Label>();
    }

    /// <summary>Hides the image's text; the label stays for the next one.</summary>
    public static void Hide(RawImage pOImage)
    {
        if (pOImage == null) return;
        Label loLabel = pOImage.GetComponent<Label>();
        if (loLabel != null) loLabel.Hide();
        else pOImage.enabled = false;
    }

    public sealed class Label : MonoBehaviour
    {
        private readonly UWTextTextures.Slot mOSlot = new UWTextTextures.Slot();
        private RawImage mOImage;
        private Text mOModern;
        private FontStyle meStyle;
        private float mfNudgeX;
        private float mfNudgeY;
        private int miFontHeight;
        private bool mbCentred;

        private RawImage fImage => mOImage != null ? mOImage : (mOImage = GetComponent<RawImage>());

        /// <summary>The rastered text; null when the last text gave none.</summary>
        public Texture2D Picture => mOSlot.Current != null ? mOSlot.Current.Texture : null;

        public bool IsShown => fImage != null && fImage.enabled && Picture != null;

        private void OnEnable()
        {
            if (!msLive.Contains(this)) msLive.Add(this);
        }

        private void OnDestroy()
        {
            msLive.Remove(this);
            mOSlot.Release();
        }

        /// <summary>
        /// Lines drawn into the image and shown. The nudge moves the modern font's text by
        /// fractions of a pixel so it sits where the game's font would.
        /// </summary>
        public void SetText(UWFont pOFont, IReadOnlyList<string> pOLines, int piWidth, Color32[] pyColours,
            UWTextRaster.ColoursEnum peColours, bool pbCentred, FilterMode peFilter, bool pbCursor,
            FontStyle peStyle, float pfNudgeX, float pfNudgeY)
        {
            if (!msLive.Contains(this)) msLive.Add(this);
            meStyle = peStyle;
            mfNudgeX = pfNudgeX;
            mfNudgeY = pfNudgeY;
            mbCentred = pbCentred;
            miFontHeight = pOFont != null ? pOFont.Height : 0;
            mOSlot.Set(pOFont, pOLines, piWidth, pyColours, peColours, pbCentred, peFilter, pbCursor, out bool lbChanged);
            if (Picture == null)
            {
                Hide();
                return;
            }
            fApplyLook();
            Show();
        }

        /// <summary>One line in one colour.</summary>
        public void SetLine(UWFont pOFont, string psText, int piWidth, Color32 pOColour, bool pbCentred, FilterMode peFilter,
            FontStyle peStyle, float pfNudgeX, float pfNudgeY = 0f)
        {
            SetText(pOFont, new[] { psText ?? string.Empty }, piWidth, new[] { pOColour }, UWTextRaster.ColoursEnum.PerLine,
                pbCentred, peFilter, false, peStyle, pfNudgeX, pfNudgeY);
        }

        /// <summary>Shows the last text again, when there is one.</summary>
        public void Show()
        {
            if (fImage == null || Picture == null) return;
            fImage.enabled = true;
            if (mOModern != null) mOModern.enabled = UseModernFont;
        }

        internal void Hide()
        {
            if (fImage != null) fImage.enabled = false;
            if (mOModern != null) mOModern.enabled = false;
        }

        /// <summary>The image takes the picture's size; the modern text, when on, covers it.</summary>
        internal void fApplyLook()
        {
            Texture2D loPicture = Picture;
            if (fImage == null || loPicture == null) return;
            fImage.texture = loPicture;
            fImage.rectTransform.sizeDelta = new Vector2(loPicture.width, loPicture.height);
            bool lbModern = UseModernFont;
            // The image keeps its size and place, and only its pixels give way to the modern text.
            fImage.color = lbModern ? new Color(1f, 1f, 1f, 0f) : Color.white;
            if (!lbModern)
            {
                if (mOModern != null) mOModern.enabled = false;
                return;
            }
            if (mOModern == null)
            {
                GameObject loObject = new GameObject("Modern text", typeof(RectTransform), typeof(Text));
                loObject.transform.SetParent(transform, false);
                RectTransform loRect = (RectTransform)loObject.transform;
                loRect.anchorMin = Vector2.zero;
                loRect.anchorMax = Vector2.one;
                loRect.sizeDelta = Vector2.zero;
                mOModern = loObject.GetComponent<Text>();
                mOModern.raycastTarget = false;
                mOModern.supportRichText = true;
                mOModern.horizontalOverflow = HorizontalWrapMode.Overflow;
                mOModern.verticalOverflow = VerticalWrapMode.Overflow;
            }
            mOModern.rectTransform.anchoredPosition = new Vector2(mfNudgeX, mfNudgeY);
            mOModern.font = UWInterfaceFont.ModernOrInterface;
            mOModern.fontStyle = meStyle;
            mOModern.fontSize = Mathf.Max(1, miFontHeight);
            mOModern.lineSpacing = 1f;
            mOModern.alignment = mbCentred ? TextAnchor.UpperCenter : TextAnchor.UpperLeft;
            mOModern.text = fRichText(mOSlot.Current);
            mOModern.enabled = fImage.enabled;
        }

        // The lines without the game's colour codes, each in the colour it starts with.
        private static string fRichText(UWTextTextures.Handle pOHandle)
        {
            StringBuilder loText = new StringBuilder();
            IReadOnlyList<string> loLines = pOHandle.Lines;
            for (int liLine = 0; liLine < loLines.Count; liLine++)
            {
                if (liLine > 0) loText.Append('\n');
                Color32 loColour = liLine < pOHandle.LineColours.Count ? pOHandle.LineColours[liLine] : new Color32(255, 255, 255, 255);
                loText.Append("<color=#").Append(ColorUtility.ToHtmlStringRGBA(loColour)).Append('>');
                string lsLine = loLines[liLine];
                for (int liAt = 0; liAt < lsLine.Length; liAt++)
                {
                    if (UWFont.IsColourCode(lsLine, liAt))
                    {
                        liAt++;
                        continue;
                    }
                    loText.Append(lsLine[liAt]);
                }
                loText.Append("</color>");
            }
            return loText.ToString();
        }
    }
}
