using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UWDataImport.Localization;
using UWDataImport.UWData;

/// <summary>
/// The language the game speaks, switched at run time: the program's texts, the game's strings,
/// the grammar, the typed letters, the fonts' extra glyphs and the translated pictures. English is
/// built in and has the empty code.
/// </summary>
public static class UWLanguage
{
    /// <summary>The folder beside the program, which holds the Languages folder.</summary>
    public static string GameFolder
    {
        get { return Path.GetDirectoryName(Application.dataPath) ?? string.Empty; }
    }

    /// <summary>The code in force; empty for English.</summary>
    public static string Current { get; private set; } = string.Empty;

    private static string fLanguagesFolder => Path.Combine(GameFolder, UWLanguageFiles.FolderName);

    /// <summary>The game whose packs count: the one played, else the one chosen to start.</summary>
    private static UWGame fGame()
    {
        UWGameData loData = UWGameSession.Current.Data;
        return loData != null ? loData.Profile.Game : UWGameSwitch.Chosen().Game;
    }

    public static bool IsCode(string psCode)
    {
        return UWLanguageFiles.IsCode(psCode);
    }

    /// <summary>The codes the Languages folder holds for this game, English not among them.</summary>
    public static List<string> Available()
    {
        return UWLanguageFiles.Codes(fLanguagesFolder, fGame());
    }

    public static string DisplayName(string psCode)
    {
        return UWLanguageFiles.DisplayName(fLanguagesFolder, fGame(), psCode);
    }

    /// <summary>
    /// Speaks another language from now on; an empty or unknown code goes back to English. Lines
    /// already shown stay as they were.
    /// </summary>
    public static void Switch(string psCode)
    {
        string lsCode = IsCode(psCode) ? psCode : string.Empty;
        UWGame leGame = fGame();
        string lsTexts = UWLanguageFiles.TextsOf(fLanguagesFolder, leGame, lsCode);
        if (lsTexts == null)
        {
            UWText.UseEnglish();
        }
        else
        {
            UWTextLanguageFile loFile = UWText.LoadLanguage(lsCode, lsTexts);
            if (loFile == null)
            {
                Debug.LogWarning("[Language] " + lsTexts + " could not be read; the program's texts stay English.");
            }
            else if (loFile.Problems.Count > 0)
            {
                Debug.LogWarning("[Language] " + lsTexts + ": " + loFile.Problems.Count + " lines not taken, the first: " + loFile.Problems[0]);
            }
        }

        // The game's strings are reread only where a game is loaded; a game loaded later takes
        // its pack when it is made.
        UWGameData loData = UWGameSession.Current.Data;
        if (loData != null)
        {
            string lsPack = UWLanguageFiles.GameTextOf(fLanguagesFolder, leGame, lsCode);
            if (!loData.UseGameText(lsPack, out UWGameTextPack loPack))
            {
                Debug.LogWarning("[Language] STRINGS.PAK could not be read again; the game's strings stay as they were.");
            }
            else if (loPack != null && loPack.Problems.Count > 0)
            {
                Debug.LogWarning("[Language] " + lsPack + ": " + loPack.Problems.Count + " lines not taken, the first: " + loPack.Problems[0]);
            }
            UWText.MarkGameTextChanged();
        }

        UWTextLine.UseLanguage(UWGrammar.For(lsCode));
        UWFallbackFont.Apply();
        UWPictureFiles.Apply(lsCode);
        Current = lsCode;
        Debug.Log("[Language] " + (lsCode.Length == 0 ? "English" : lsCode) + " in force.");
    }

    /// <summary>
    /// The saved language is put in force before the first scene draws a word, and the lizard
    /// words follow their setting.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void fApplySaved()
    {
        UWLizardWords.ModeSource = () => (UWLizardWordsEnum)UWUserSettingsTable.LizardWords.Read(UWUserSettings.Data);
        if (!string.IsNullOrEmpty(UWUserSettings.Language))
        {
            Switch(UWUserSettings.Language);
        }
    }
}
