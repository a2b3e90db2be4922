using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Pictures of the gamepad's buttons, read from the game folder's Glyphs folder: one PNG per
/// control, named after the last part of its path ("&lt;Gamepad&gt;/buttonSouth" is
/// buttonSouth.png). A control without a picture has none, and the screens name it in words.
/// </summary>
public static class UWGlyphs
{
    public const string FolderName = "Glyphs";

    private static readonly Dictionary<string, Texture2D> msOGlyphs = new Dictionary<string, Texture2D>();

    /// <summary>The picture of the button an action's binding is on; null when there is none.</summary>
    public static Texture2D ForEntry(string psAction, int piBinding)
    {
        return ForPath(UWBindingInfo.PadPath(psAction, piBinding));
    }

    /// <summary>The picture of a control by its path; read once, and a missing one is remembered too.</summary>
    public static Texture2D ForPath(string psPath)
    {
        if (string.IsNullOrEmpty(psPath)) return null;
        string lsName = psPath.Substring(psPath.LastIndexOf('/') + 1);
        if (lsName.Length == 0) return null;
        if (msOGlyphs.TryGetValue(lsName, out Texture2D lOGlyph))
        {
            return lOGlyph;
        }
        lOGlyph = fRead(Path.Combine(UWLanguage.GameFolder, FolderName, lsName + ".png"), lsName);
        msOGlyphs[lsName] = lOGlyph;
        return lOGlyph;
    }

    private static Texture2D fRead(string psFile, string psName)
    {
        if (!File.Exists(psFile)) return null;
        Texture2D lOTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "Glyph " + psName };
        if (ImageConversion.LoadImage(lOTexture, File.ReadAllBytes(psFile), false))
        {
            lOTexture.filterMode = FilterMode.Bilinear;
            return lOTexture;
        }
        Debug.LogWarning("UWGlyphs: " + psFile + " is no picture.");
        Object.Destroy(lOTexture);
        return null;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void fReset()
    {
        msOGlyphs.Clear();
    }
}
