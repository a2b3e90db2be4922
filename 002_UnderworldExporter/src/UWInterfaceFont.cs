using UnityEngine;

/// <summary>
/// The typefaces of the interface's own text (not the game's bitmap fonts). Font is the
/// engine's built-in face; ModernOrInterface is the face the running language names for itself
/// (its installed families first), or Font when it names none. Both fall back on the language's
/// families for the characters they lack (UWFallbackFont.Follow).
/// </summary>
public static class UWInterfaceFont
{
    public const string BuiltinFace = "LegacyRuntime.ttf";

    private static Font msOFont;
    private static Font msOLanguageFont;
    private static string msLanguageFamilies;

    public static Font Font
    {
        get
        {
            if (msOFont == null)
            {
                msOFont = Resources.GetBuiltinResource<Font>(BuiltinFace);
                UWFallbackFont.Follow(msOFont);
            }
            return msOFont;
        }
    }

    public static Font ModernOrInterface
    {
        get
        {
            System.Collections.Generic.List<string> lOFamilies = new System.Collections.Generic.List<string>();
            foreach (UWDataImport.UWData.UWLanguageFont.Source lOSource in UWDataImport.UWData.UWLanguageFont.Sources)
            {
                if (lOSource.IsOs) lOFamilies.Add(lOSource.Name);
            }
            if (lOFamilies.Count == 0) return Font;
            string lsFamilies = string.Join(",", lOFamilies);
            // A language naming other families gets a face of its own.
            if (msOLanguageFont == null || msLanguageFamilies != lsFamilies)
            {
                msOLanguageFont = new Font(lOFamilies[0]) { fontNames = lOFamilies.ToArray() };
                msLanguageFamilies = lsFamilies;
            }
            return msOLanguageFont;
        }
    }
}
