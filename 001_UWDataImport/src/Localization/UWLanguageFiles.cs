using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UWDataImport.UWData;

namespace UWDataImport.Localization;

/// <summary>
/// The languages a Languages folder holds. A language is its code's files: code.tsv for the
/// program's own texts and code.strings.tsv for the game's (UWGameTextPack.PathOf puts the
/// second game's in its own folder). English is built in and has no code.
/// </summary>
public static class UWLanguageFiles
{
    public const string FolderName = "Languages";

    // The program's texts file ends in this; the game's pack ends in UWGameTextPack.FileSuffix.
    private const string TextsSuffix = ".tsv";

    // The text a language file names itself by.
    private const string NameId = "setting.Language.name";

    /// <summary>
    /// Whether a text can be a language code: 2 to 16 ASCII letters, digits, '-' or '_', starting
    /// with a letter. Nothing else reaches a path.
    /// </summary>
    public static bool IsCode(string psCode)
    {
        if (string.IsNullOrEmpty(psCode) || psCode.Length < 2 || psCode.Length > 16 || !fIsLetter(psCode[0]))
        {
            return false;
        }
        foreach (char lcChar in psCode)
        {
            if (!fIsLetter(lcChar) && !(lcChar >= '0' && lcChar <= '9') && lcChar != '-' && lcChar != '_')
            {
                return false;
            }
        }
        return true;
    }

    private static bool fIsLetter(char pcChar)
    {
        return (pcChar >= 'a' && pcChar <= 'z') || (pcChar >= 'A' && pcChar <= 'Z');
    }

    /// <summary>
    /// The codes that have a texts file in the folder or a game pack for the game, once each
    /// whatever their case (the first spelling found), in alphabetical order.
    /// </summary>
    public static List<string> Codes(string psLanguagesFolder, UWGame peGame)
    {
        List<string> loCodes = new List<string>();
        HashSet<string> loSeen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        string lsPackFolder = Path.GetDirectoryName(UWGameTextPack.PathOf(psLanguagesFolder ?? string.Empty, peGame, "xx"));
        foreach (string lsFolder in new[] { psLanguagesFolder, lsPackFolder })
        {
            if (string.IsNullOrEmpty(lsFolder) || !Directory.Exists(lsFolder))
            {
                continue;
            }
            string[] lsFiles;
            try
            {
                lsFiles = Directory.GetFiles(lsFolder, "*" + TextsSuffix);
                // Sorted, so "the first spelling found" is the same on every file system.
                Array.Sort(lsFiles, StringComparer.Ordinal);
            }
            catch (Exception)
            {
                continue;
            }
            foreach (string lsFile in lsFiles)
            {
                string lsName = Path.GetFileName(lsFile);
                // A pack outside this game's folder belongs to the other game.
                bool lbPack = lsName.EndsWith(UWGameTextPack.FileSuffix, StringComparison.OrdinalIgnoreCase);
                if (lbPack && !string.Equals(lsFolder, lsPackFolder, StringComparison.Ordinal))
                {
                    continue;
                }
                string lsCode = lbPack ? UWGrammar.CodeOfPackFile(lsName) : lsName.Substring(0, lsName.Length - TextsSuffix.Length);
                if (IsCode(lsCode) && loSeen.Add(lsCode))
                {
                    loCodes.Add(lsCode);
                }
            }
        }
        loCodes.Sort(StringComparer.OrdinalIgnoreCase);
        return loCodes;
    }

    /// <summary>The game's strings in a language for a game, or null when it has none.</summary>
    public static string GameTextOf(string psLanguagesFolder, UWGame peGame, string psCode)
    {
        if (!IsCode(psCode) || string.IsNullOrEmpty(psLanguagesFolder))
        {
            return null;
        }
        string lsPath = UWGameTextPack.PathOf(psLanguagesFolder, peGame, psCode);
        return File.Exists(lsPath) ? lsPath : null;
    }

    /// <summary>
    /// The program's texts in a language: code.tsv in the folder, else the one the game's pack
    /// keeps beside it (UWGameTextPack.OwnTextsOf). Null when there is none.
    /// </summary>
    public static string TextsOf(string psLanguagesFolder, UWGame peGame, string psCode)
    {
        if (!IsCode(psCode) || string.IsNullOrEmpty(psLanguagesFolder))
        {
            return null;
        }
        string lsPath = Path.Combine(psLanguagesFolder, psCode + TextsSuffix);
        if (File.Exists(lsPath))
        {
            return lsPath;
        }
        string lsPack = GameTextOf(psLanguagesFolder, peGame, psCode);
        return lsPack != null ? UWGameTextPack.OwnTextsOf(lsPack) : null;
    }

    /// <summary>
    /// The name a language goes by in its own words: its texts file's name for itself, else what
    /// the system calls the culture, else the code.
    /// </summary>
    public static string DisplayName(string psLanguagesFolder, UWGame peGame, string psCode)
    {
        string lsTexts = TextsOf(psLanguagesFolder, peGame, psCode);
        if (lsTexts != null)
        {
            try
            {
                foreach (string lsLine in File.ReadLines(lsTexts))
                {
                    int liTab = lsLine.IndexOf('\t');
                    if (liTab > 0 && lsLine.Substring(0, liTab).Trim().TrimStart('\uFEFF') == NameId)
                    {
                        string lsName = UWTextLanguageFile.Unescape(lsLine.Substring(liTab + 1)).Trim();
                        if (lsName.Length > 0)
                        {
                            return lsName;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // An unreadable file names nothing; the culture's name follows.
            }
        }
        try
        {
            CultureInfo loCulture = CultureInfo.GetCultureInfo(psCode.Replace('_', '-'));
            // An unknown code can come back as a culture with no name of its own.
            if (!string.IsNullOrEmpty(loCulture.NativeName) && !string.Equals(loCulture.NativeName, psCode, StringComparison.OrdinalIgnoreCase)
                && loCulture.Name.Length > 0)
            {
                return UWText.Capitalised(loCulture.NativeName);
            }
        }
        catch (Exception)
        {
            // Not a culture the system knows.
        }
        return psCode;
    }
}
