using System;
using System.Collections.Generic;
using System.IO;

//NON-PLATFORM
namespace UWDataImport.UWData;

/// <summary>
/// Registry of the grammars this build can speak. A grammar for any other
/// code is made once and cached.
/// </summary>
public static class UWGrammar
{
  /// <summary>
  /// The grammar for a code: <see cref="English"/> for none, German or
  /// English by language, otherwise a generic grammar for the code.
  /// </summary>
  public static IUWGrammar For(string psCode)
  {
    // A whitespace-only code counts as none.
    if (string.IsNullOrEmpty(psCode) || psCode.Trim().Length == 0)
    {
      return English;
    }

    string lsCode = psCode.Trim();

    // German is tested before English, by its two-letter code or a regional form of it.
    if (fIsLanguage(lsCode, "de"))
    {
      return German;
    }

    if (fIsLanguage(lsCode, English.Code))
    {
      return English;
    }

    // The cache is shared static state, so it is locked.
    lock (msGeneric)
    {
      // Keyed in lower case, so "FR" and "fr" share one grammar, made with the first caller's
      // spelling.
      string lsKey = lsCode.ToLowerInvariant();
      if (!msGeneric.TryGetValue(lsKey, out IUWGrammar loGeneric))
      {
        loGeneric = new UWGrammarGeneric(lsCode);
        msGeneric[lsKey] = loGeneric;
      }

      return loGeneric;
    }
  }

  /// <summary>
  /// Whether a code speaks a two-letter language: the code itself, or a
  /// regional code of it. "de" and "de-CH" are one language.
  /// </summary>
  private static bool fIsLanguage(string psCode, string psLanguage)
  {
    // Regional forms are recognised only for two-letter languages: "de-CH" and "de_AT" match "de",
    // "deu" does not.
    return string.Equals(psCode, psLanguage, StringComparison.OrdinalIgnoreCase) ||
           psCode.Length > 2 &&
           psCode.StartsWith(psLanguage, StringComparison.OrdinalIgnoreCase) &&
           (psCode[2] == '-' || psCode[2] == '_');
  }

  /// <summary>
  /// The code in a language pack file's name: "de.strings.tsv" is "de". Null
  /// for any other name.
  /// </summary>
  public static string CodeOfPackFile(string psPath)
  {
    if (string.IsNullOrEmpty(psPath))
    {
      return null;
    }
    string lsName = Path.GetFileName(psPath);
    const string SUFFIX = ".strings.tsv";

    // The code keeps its case: "DE.strings.tsv" gives "DE"; a name that is only the suffix gives
    // an empty code.
    return lsName.EndsWith(SUFFIX, StringComparison.OrdinalIgnoreCase)
           ? lsName[..^SUFFIX.Length] : null;
  }

  /// <summary>
  /// The grammar of an import, defaulting to English.
  /// </summary>
  public static IUWGrammar Of(DataImport pOData)
  {
    // Null data and a null grammar both give English.
    return pOData?.Grammar ?? English;
  }

  public static readonly IUWGrammar English = new UWGrammarEnglish();
  public static readonly IUWGrammar German = new UWGrammarGerman();

  private static readonly Dictionary<string, IUWGrammar> msGeneric = new Dictionary<string, IUWGrammar>();
}
