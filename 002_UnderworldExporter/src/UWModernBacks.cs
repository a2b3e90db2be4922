using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// What each modern part stands on. The ModernBacks setting holds the parts the player changed in
/// the layout editor, each "element:shape" or "element:shape:RRGGBB" (a tint) ended by ';'; every
/// other part keeps its default back.
/// </summary>
public static class UWModernBacks
{
    public struct Back
    {
        /// <summary>Changes whenever the art would: a back with another key is built again.</summary>
        public int Key;
        public UWBackdropArt.ShapeEnum Shape;
        public Color32? Colour;
    }

    private static string msParsed;
    private static readonly Dictionary<UWModernLayout.ElementEnum, Back> msOSet = new Dictionary<UWModernLayout.ElementEnum, Back>();

    /// <summary>The back the part stands on: the player's choice, else its default.</summary>
    public static Back Get(UWModernLayout.ElementEnum peElement)
    {
        fParse();
        return msOSet.TryGetValue(peElement, out Back lOBack) ? lOBack : Default(peElement);
    }

    /// <summary>The message well and the spells on leather, the flasks, gem and hollow on stone,
    /// the conversation on its stone ramp; the heading strip is leather itself.</summary>
    public static Back Default(UWModernLayout.ElementEnum peElement)
    {
        switch (peElement)
        {
            case UWModernLayout.ElementEnum.Messages:
            case UWModernLayout.ElementEnum.Spells:
                return fBack(peElement, UWBackdropArt.ShapeEnum.Leather, null);
            case UWModernLayout.ElementEnum.Vitals:
            case UWModernLayout.ElementEnum.PowerGem:
            case UWModernLayout.ElementEnum.HealthFlask:
            case UWModernLayout.ElementEnum.ManaFlask:
            case UWModernLayout.ElementEnum.RuneHollow:
            case UWModernLayout.ElementEnum.Conversation:
                return fBack(peElement, UWBackdropArt.ShapeEnum.Stone, null);
            default:
                return fBack(peElement, UWBackdropArt.ShapeEnum.None, null);
        }
    }

    /// <summary>Sets a part's back; its default takes the part's entry out of the setting.</summary>
    public static void Set(UWModernLayout.ElementEnum peElement, UWBackdropArt.ShapeEnum peShape, Color32? pOColour)
    {
        fParse();
        Back lODefault = Default(peElement);
        if (peShape == lODefault.Shape && !pOColour.HasValue)
        {
            msOSet.Remove(peElement);
        }
        else
        {
            msOSet[peElement] = fBack(peElement, peShape, pOColour);
        }
        msParsed = Format(msOSet);
        UWUserSettingsTable.ModernBacks.Write(UWUserSettings.Data, msParsed);
    }

    public static Dictionary<UWModernLayout.ElementEnum, Back> Parse(string psText)
    {
        Dictionary<UWModernLayout.ElementEnum, Back> lOResult = new Dictionary<UWModernLayout.ElementEnum, Back>();
        if (string.IsNullOrEmpty(psText))
        {
            return lOResult;
        }
        foreach (string lsEntry in psText.Split(';'))
        {
            string[] lsParts = lsEntry.Split(':');
            if (lsParts.Length < 2 || !int.TryParse(lsParts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int liElement)
                || !System.Enum.IsDefined(typeof(UWModernLayout.ElementEnum), liElement)
                || !int.TryParse(lsParts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int liShape)
                || !System.Enum.IsDefined(typeof(UWBackdropArt.ShapeEnum), liShape))
            {
                continue;
            }
            Color32? lOColour = null;
            if (lsParts.Length > 2 && lsParts[2].Length == 6
                && int.TryParse(lsParts[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int liRgb))
            {
                lOColour = new Color32((byte)(liRgb >> 16), (byte)(liRgb >> 8), (byte)liRgb, 255);
            }
            UWModernLayout.ElementEnum leElement = (UWModernLayout.ElementEnum)liElement;
            lOResult[leElement] = fBack(leElement, (UWBackdropArt.ShapeEnum)liShape, lOColour);
        }
        return lOResult;
    }

    public static string Format(Dictionary<UWModernLayout.ElementEnum, Back> pOSet)
    {
        List<UWModernLayout.ElementEnum> lOElements = new List<UWModernLayout.ElementEnum>(pOSet.Keys);
        lOElements.Sort();
        System.Text.StringBuilder lOText = new System.Text.StringBuilder();
        foreach (UWModernLayout.ElementEnum leElement in lOElements)
        {
            Back lOBack = pOSet[leElement];
            lOText.Append((int)leElement).Append(':').Append((int)lOBack.Shape);
            if (lOBack.Colour.HasValue)
            {
                Color32 lO = lOBack.Colour.Value;
                lOText.Append(':').Append(((lO.r << 16) | (lO.g << 8) | lO.b).ToString("X6", CultureInfo.InvariantCulture));
            }
            lOText.Append(';');
        }
        return lOText.ToString();
    }

    private static Back fBack(UWModernLayout.ElementEnum peElement, UWBackdropArt.ShapeEnum peShape, Color32? pOColour)
    {
        int liColour = pOColour.HasValue ? (pOColour.Value.r << 16) | (pOColour.Value.g << 8) | pOColour.Value.b : -1;
        // The shape and tint make the key; a tint of -1 is none.
        return new Back { Key = ((int)peShape * 31 + (int)peElement) * 16777259 + liColour, Shape = peShape, Colour = pOColour };
    }

    private static void fParse()
    {
        string lsText = UWUserSettingsTable.ModernBacks.Read(UWUserSettings.Data) ?? string.Empty;
        if (lsText == msParsed)
        {
            return;
        }
        msParsed = lsText;
        msOSet.Clear();
        foreach (KeyValuePair<UWModernLayout.ElementEnum, Back> lOPair in Parse(lsText))
        {
            msOSet[lOPair.Key] = lOPair.Value;
        }
    }
}
