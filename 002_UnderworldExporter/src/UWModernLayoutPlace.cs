using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Where the modern interface's parts stand. The layout setting holds the parts the player (or a
/// preset) placed, each "element:anchorX:anchorY:offsetX:offsetY:scale%;": the part's own anchor
/// point sits on that share of the screen (0 left or bottom, 1 right or top), moved by the offset
/// in interface pixels. A part not placed keeps the place it works out itself. Rects are screen
/// pixels, y up.
/// </summary>
public static class UWModernLayout
{
    /// <summary>The parts, numbered as the layout texts number them.</summary>
    public enum ElementEnum
    {
        ActionBar = 0,
        Spells = 1,
        Heading = 2,
        Messages = 3,
        Minimap = 4,
        Vitals = 5,
        Bags = 6,
        CharacterPanel = 7,
        RunePanel = 8,
        Conversation = 9,
        Compass = 10,
        PowerGem = 11,
        StoneShelf = 12,
        MovementArrows = 13,
        HealthFlask = 14,
        ManaFlask = 15,
        RuneHollow = 16,
        RuneTablet = 17,
        StatsPanel = 18,
        CharacterPage = 19,
    }

    /// <summary>The presets, as the InterfacePreset setting numbers them: an unset one with no
    /// layout text is 0, one with a layout is 1.</summary>
    public enum PresetEnum
    {
        Modern = 0,
        Custom = 1,
        ClassicPlus = 2,
        Classic = 3,
    }

    /// <summary>One placed part.</summary>
    public struct Placement
    {
        public Vector2 Anchor;
        public Vector2 Offset;
        public int ScalePercent;
    }

    private static string msParsed;
    private static readonly Dictionary<ElementEnum, Placement> msOPlaced = new Dictionary<ElementEnum, Placement>();
    private static readonly Dictionary<ElementEnum, Rect> msOReported = new Dictionary<ElementEnum, Rect>();
    private static readonly Dictionary<ElementEnum, int> msOReportedFrame = new Dictionary<ElementEnum, int>();

    public static PresetEnum Preset
    {
        get
        {
            int liPreset = UWUserSettings.InterfacePreset;
            return liPreset >= 0 && liPreset <= (int)PresetEnum.Classic ? (PresetEnum)liPreset : PresetEnum.Modern;
        }
    }

    /// <summary>
    /// Makes a preset the one in use: Modern and Classic Plus put their settings in, Custom keeps
    /// the layout as the player left it, and Classic shows the classic frame over it all.
    /// </summary>
    public static void ChoosePreset(PresetEnum pePreset)
    {
        UWGame leGame = UWGameSession.Current != null ? UWGameSession.Current.Game.Game : UWGame.Uw1;
        switch (pePreset)
        {
            case PresetEnum.Modern:
                UWLayoutPresets.Apply(UWLayoutStart.Modern, UWUserSettings.Data, leGame);
                break;
            case PresetEnum.ClassicPlus:
                UWLayoutPresets.Apply(UWLayoutStart.ClassicModular, UWUserSettings.Data, leGame);
                break;
        }
        UWUserSettings.InterfacePreset = (int)pePreset;
        UWUserSettings.Save();
        msParsed = null;
    }

    public static bool IsEditing
    {
        get { return UWModernLayoutEditor.Instance != null && UWModernLayoutEditor.Instance.IsEditing; }
    }

    public static bool IsScrollShown => fRead(UWUserSettingsTable.ModernScroll);
    public static bool IsFlasksApart => fRead(UWUserSettingsTable.ModernFlasksApart);
    public static bool IsGemApart => fRead(UWUserSettingsTable.ModernGemApart);
    /// <summary>The gem stands in the plain compass's middle: apart, with the compass shown without
    /// its disc (the disc has the classic screen's own place for the gem beside it).</summary>
    public static bool IsGemInCompass => IsGemApart && fRead(UWUserSettingsTable.ModernCompass) && !fRead(UWUserSettingsTable.ModernCompassDisc);
    public static bool IsRuneHollowShown => fRead(UWUserSettingsTable.ModernRuneHollow);
    public static bool IsSpellHollowShown => fRead(UWUserSettingsTable.ModernSpellHollow) && UWModernUi.Has(UWModernPartEnum.SpellHollow);
    public static bool IsStoneShelfShown => fRead(UWUserSettingsTable.ModernStoneShelf);

    /// <summary>Whether the layout places the part (else it stands where it works out).</summary>
    public static bool IsPlaced(ElementEnum peElement)
    {
        fParse();
        return msOPlaced.ContainsKey(peElement);
    }

    /// <summary>The part's size factor: its placed scale, else 1.</summary>
    public static float Scale(ElementEnum peElement)
    {
        fParse();
        return msOPlaced.TryGetValue(peElement, out Placement lOPlaced) && lOPlaced.ScalePercent > 0
            ? lOPlaced.ScalePercent / 100f
            : 1f;
    }

    /// <summary>The part's rect: pODefault moved to its placed anchor, kept on the screen. The
    /// size stays the caller's, who has already scaled it.</summary>
    public static Rect Place(ElementEnum peElement, Rect pODefault)
    {
        fParse();
        if (!msOPlaced.TryGetValue(peElement, out Placement lOPlaced))
        {
            return pODefault;
        }
        float lfPixel = UWModernUi.PixelScale;
        float lfX = lOPlaced.Anchor.x * Screen.width + lOPlaced.Offset.x * lfPixel - lOPlaced.Anchor.x * pODefault.width;
        float lfY = lOPlaced.Anchor.y * Screen.height + lOPlaced.Offset.y * lfPixel - lOPlaced.Anchor.y * pODefault.height;
        lfX = Mathf.Clamp(lfX, 0f, Mathf.Max(0f, Screen.width - pODefault.width));
        lfY = Mathf.Clamp(lfY, 0f, Mathf.Max(0f, Screen.height - pODefault.height));
        // Whole pixels keep the pixel art crisp.
        return new Rect(Mathf.Round(lfX), Mathf.Round(lfY), pODefault.width, pODefault.height);
    }

    /// <summary>Where the part was drawn this frame; the backs and the editor read it.</summary>
    public static void Report(ElementEnum peElement, Rect pORect)
    {
        msOReported[peElement] = pORect;
        msOReportedFrame[peElement] = Time.frameCount;
    }

    /// <summary>The part's rect as drawn this frame or the last; false when it was not drawn.</summary>
    public static bool TryGetRect(ElementEnum peElement, out Rect pORect)
    {
        pORect = Rect.zero;
        if (!msOReported.TryGetValue(peElement, out Rect lORect) || lORect.width <= 0f || lORect.height <= 0f)
        {
            return false;
        }
        if (Time.frameCount - msOReportedFrame[peElement] > 1)
        {
            return false;
        }
        pORect = lORect;
        return true;
    }

    /// <summary>Places a part so that it stands at pORect, anchored to the screen's nearest third.</summary>
    public static void PlaceAt(ElementEnum peElement, Rect pORect, int piScalePercent)
    {
        float lfPixel = Mathf.Max(0.01f, UWModernUi.PixelScale);
        Vector2 lOAnchor = new Vector2(fThird(pORect.center.x, Screen.width), fThird(pORect.center.y, Screen.height));
        Vector2 lOAt = new Vector2(pORect.x + lOAnchor.x * pORect.width, pORect.y + lOAnchor.y * pORect.height);
        Vector2 lOOffset = new Vector2((lOAt.x - lOAnchor.x * Screen.width) / lfPixel, (lOAt.y - lOAnchor.y * Screen.height) / lfPixel);
        fParse();
        msOPlaced[peElement] = new Placement { Anchor = lOAnchor, Offset = lOOffset, ScalePercent = piScalePercent };
        fWrite();
    }

    /// <summary>Lets a part stand where it works out again.</summary>
    public static void Unplace(ElementEnum peElement)
    {
        fParse();
        if (msOPlaced.Remove(peElement))
        {
            fWrite();
        }
    }

    /// <summary>Parses a layout text; bad entries are skipped.</summary>
    public static Dictionary<ElementEnum, Placement> Parse(string psLayout)
    {
        Dictionary<ElementEnum, Placement> lOResult = new Dictionary<ElementEnum, Placement>();
        if (string.IsNullOrEmpty(psLayout))
        {
            return lOResult;
        }
        foreach (string lsEntry in psLayout.Split(';'))
        {
            string[] lsParts = lsEntry.Split(':');
            if (lsParts.Length != 6 || !int.TryParse(lsParts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int liElement))
            {
                continue;
            }
            float[] lfValues = new float[5];
            bool lbGood = true;
            for (int i = 0; i < 5 && lbGood; i++)
            {
                lbGood = float.TryParse(lsParts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out lfValues[i]);
            }
            if (!lbGood || !System.Enum.IsDefined(typeof(ElementEnum), liElement))
            {
                continue;
            }
            lOResult[(ElementEnum)liElement] = new Placement
            {
                Anchor = new Vector2(Mathf.Clamp01(lfValues[0]), Mathf.Clamp01(lfValues[1])),
                Offset = new Vector2(lfValues[2], lfValues[3]),
                ScalePercent = Mathf.RoundToInt(lfValues[4]),
            };
        }
        return lOResult;
    }

    /// <summary>The layout text of placed parts, in element order.</summary>
    public static string Format(Dictionary<ElementEnum, Placement> pOPlaced)
    {
        List<ElementEnum> lOElements = new List<ElementEnum>(pOPlaced.Keys);
        lOElements.Sort();
        System.Text.StringBuilder lOText = new System.Text.StringBuilder();
        foreach (ElementEnum leElement in lOElements)
        {
            Placement lOPlaced = pOPlaced[leElement];
            lOText.Append(((int)leElement).ToString(CultureInfo.InvariantCulture)).Append(':')
                .Append(fNumber(lOPlaced.Anchor.x)).Append(':').Append(fNumber(lOPlaced.Anchor.y)).Append(':')
                .Append(fNumber(lOPlaced.Offset.x)).Append(':').Append(fNumber(lOPlaced.Offset.y)).Append(':')
                .Append(lOPlaced.ScalePercent.ToString(CultureInfo.InvariantCulture)).Append(';');
        }
        return lOText.ToString();
    }

    private static string fNumber(float pfValue)
    {
        // Two decimals are finer than an interface pixel.
        return System.Math.Round(pfValue, 2).ToString(CultureInfo.InvariantCulture);
    }

    private static float fThird(float pfAt, float pfSpan)
    {
        if (pfSpan <= 0f || pfAt < pfSpan / 3f)
        {
            return 0f;
        }
        return pfAt > pfSpan * 2f / 3f ? 1f : 0.5f;
    }

    private static void fParse()
    {
        string lsLayout = UWUserSettingsTable.ModernLayout.Read(UWUserSettings.Data) ?? string.Empty;
        if (lsLayout == msParsed)
        {
            return;
        }
        msParsed = lsLayout;
        msOPlaced.Clear();
        foreach (KeyValuePair<ElementEnum, Placement> lOPair in Parse(lsLayout))
        {
            msOPlaced[lOPair.Key] = lOPair.Value;
        }
    }

    private static void fWrite()
    {
        msParsed = Format(msOPlaced);
        UWUserSettingsTable.ModernLayout.Write(UWUserSettings.Data, msParsed);
        // A moved part makes the layout the player's own.
        UWUserSettings.InterfacePreset = (int)PresetEnum.Custom;
    }

    private static bool fRead(UWBoolSettingDef pODef)
    {
        return pODef.Read(UWUserSettings.Data);
    }
}
