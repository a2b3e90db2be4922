using System;
using System.Collections.Generic;

namespace UWDataImport.UWData;

/// <summary>The language's own typeface, and whether a language with a script the game's letters lack wants its own
/// input method. Both are set by Rule lines in the language file: grammar.rule.font names the typeface or typefaces to
/// draw with, grammar.rule.ime whether keys go through an input method.</summary>
public static class UWLanguageFont
{
		public const string FontRuleId = "grammar.rule.font";
		public const string ImeRuleId = "grammar.rule.ime";

		/// <summary>A Rule line for the classic dialogue's own typeface: original is the game's own face, modern the
		/// revival's, and no line at all leaves whatever the Options say. Only the classic dialogue reads it.</summary>
		public const string ClassicFontRuleId = "grammar.rule.classic.font";
		public const string ClassicFontOriginal = "original";
		public const string ClassicFontModern = "modern";

		/// <summary>A Rule line too: yes draws the classic dialogue in the face's bold weight, no the game's own
		/// thin-stroked face.</summary>
		public const string ClassicBoldRuleId = "grammar.rule.classic.bold";

		/// <summary>What a rule writes before an installed font's family name</summary>
		public const string OsPrefix = "os:";

		public sealed class Source
		{
				/// <summary>An installed font, by the family name it goes by - "os:", the rule said</summary>
				public bool IsOs;
				/// <summary>The file as it sits in Languages, or the family name an os: source named</summary>
				public string Name;

				/// <summary>
				/// Round-trips through Parse. The prefix is matched in any case there but always
				/// written back lowercase, so "OS:Arial" becomes "os:Arial".
				/// </summary>
				public override string ToString() { return IsOs == true ? OsPrefix + Name : Name; }
		}

		/// <summary>The typeface or typefaces the rule names now, in the order they were named; empty when no font is
		/// asked for - the rule is absent, written none, or everything it named was left out. Re-read every time, so what
		/// Reload read in shows from the next thing drawn, and one file's wrong name never stops the rest.</summary>
		public static System.Collections.Generic.List<UWLanguageFont.Source> Sources
		{
				// Parsed afresh on every read with no problem list, so HasFont parses again too.
				get { return UWLanguageFont.Parse(UWText.T(UWLanguageFont.FontRuleId), null); }
		}

		/// <summary>True when the language brings its own font at all</summary>
		public static bool HasFont { get { return UWLanguageFont.Sources.Count > 0; } }

		/// <summary>True when the language's rule says yes to its own input method</summary>
		public static bool ImeWanted
		{
				// Anything but yes, in any case and with spaces trimmed, means no input method.
				get { return UWText.T(UWLanguageFont.ImeRuleId).Trim().Equals("yes", System.StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>True when the classic dialogue's font rule says modern</summary>
		public static bool ModernClassicFontWanted
		{
				get { return UWText.T(UWLanguageFont.ClassicFontRuleId).Trim().Equals(ClassicFontModern, StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>True when the classic dialogue wants the face's bold weight</summary>
		public static bool ClassicBoldWanted
		{
				get { return UWText.T(UWLanguageFont.ClassicBoldRuleId).Trim().Equals("yes", StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>A character of the break-anywhere set (UWTextLayout) or of the Hangul syllables and jamo blocks.</summary>
		public static bool IsCjk(char pcChar)
		{
			// U+AC00 to U+D7AF covers the Hangul syllables, and U+1100 to U+11FF the Hangul jamo.
			return UWTextLayout.IsBreakAnywhere(pcChar) == true || (pcChar >= '\uAC00' && pcChar <= '\uD7AF')
					|| (pcChar >= '\u1100' && pcChar <= '\u11FF');
		}

		/// <summary>The extensions a font file a language brings may have.</summary>
		public static readonly string[] FileExtensions = { ".ttf", ".otf", ".ttc" };

		/// <summary>Whether a file name is one a language can bring: no folder to it, and the extension a font carries;
		/// null when it is, else what is wrong.</summary>
		public static string FileProblem(string psName)
		{
			// A separator, a colon or ".." in the name is refused. An os: source never reaches
			// this check, because Parse handles it first.
			if (psName.IndexOf('/') >= 0 || psName.IndexOf('\\') >= 0 || psName.IndexOf(':') >= 0 || psName.Contains("..") == true)
				return "is no file name in Languages (no folder; an installed font is written os:<family>)";
			foreach (string lSText in UWLanguageFont.FileExtensions)
				if (psName.Length > lSText.Length && psName.EndsWith(lSText, StringComparison.OrdinalIgnoreCase) == true)
					return null;
			return "is no font file (" + string.Join(" ", UWLanguageFont.FileExtensions) + ")";
		}

		/// <summary>The problems the language's font rules have, each rule read through the given text and, where that has
		/// none, through the English one.</summary>
		public static System.Collections.Generic.List<string> CheckHeader(System.Func<string, string> pText)
		{
			List<string> lOProblems = new List<string>();
			string lSFont = pText(UWLanguageFont.FontRuleId);
			// Only null counts as absent and falls back to English. An empty string from the
			// language is kept as it stands.
			if (lSFont == null)
				lSFont = UWText.English(UWLanguageFont.FontRuleId) ?? string.Empty;
			string lSIme = (pText(UWLanguageFont.ImeRuleId) ?? UWText.English(UWLanguageFont.ImeRuleId) ?? string.Empty).Trim();
			string lSClassicFont = (pText(UWLanguageFont.ClassicFontRuleId) ?? UWText.English(UWLanguageFont.ClassicFontRuleId) ?? string.Empty).Trim();
			string lSClassicBold = (pText(UWLanguageFont.ClassicBoldRuleId) ?? UWText.English(UWLanguageFont.ClassicBoldRuleId) ?? string.Empty).Trim();
			// A blank font rule means no font and is not a problem.
			if (lSFont.Trim().Length > 0)
				UWLanguageFont.Parse(lSFont, lOProblems);		// The parser tells the names it leaves out
			// A rule blank in both the language and English is reported too, because empty is
			// neither yes nor no.
			if (lSIme.Equals("yes", StringComparison.OrdinalIgnoreCase) == false && lSIme.Equals("no", StringComparison.OrdinalIgnoreCase) == false)
				lOProblems.Add(UWLanguageFont.ImeRuleId + ": " + lSIme + " is neither yes nor no");
			if (lSClassicFont.Equals(UWLanguageFont.ClassicFontOriginal, StringComparison.OrdinalIgnoreCase) == false && lSClassicFont.Equals(UWLanguageFont.ClassicFontModern, StringComparison.OrdinalIgnoreCase) == false)
				lOProblems.Add(UWLanguageFont.ClassicFontRuleId + ": " + lSClassicFont + " is neither original nor modern");
			if (lSClassicBold.Equals("yes", StringComparison.OrdinalIgnoreCase) == false && lSClassicBold.Equals("no", StringComparison.OrdinalIgnoreCase) == false)
				lOProblems.Add(UWLanguageFont.ClassicBoldRuleId + ": " + lSClassicBold + " is neither yes nor no");
			return lOProblems;
		}

		/// <summary>A rule's words in, its sources out - the comma-joined typeface rule, one source per typeface, an os:
		/// source where an installed font is asked for instead of a file; any name that is neither is left out and told.
		/// none, or nothing, is no font at all.</summary>
		public static System.Collections.Generic.List<UWLanguageFont.Source> Parse(string psRule, System.Collections.Generic.List<string> pOProblems)
		{
			List<UWLanguageFont.Source> lOSources = new List<UWLanguageFont.Source>();
			string lSRule = (psRule ?? string.Empty).Trim();
			// Only lowercase none matches. "None" goes on to the file check and is reported as no
			// font file.
			if (lSRule.Length == 0 || lSRule == "none")
				return lOSources;
			// "a.ttf, os:Noto Sans,,b" gives two sources. The empty piece is skipped and "b" is
			// reported.
			foreach (string lSRaw in lSRule.Split(','))
			{
				string lSName = lSRaw.Trim();
				if (lSName.Length == 0)
					continue;
				if (lSName.StartsWith(OsPrefix, StringComparison.OrdinalIgnoreCase) == true)
				{
					// Trimmed, so "os: Arial" names Arial.
					string lSFamily = lSName.Substring(OsPrefix.Length).Trim();
					if (lSFamily.Length == 0)
						pOProblems?.Add(UWLanguageFont.FontRuleId + ": \"" + lSName + "\" names no font family - left out");
					else
						lOSources.Add(new UWLanguageFont.Source { IsOs = true, Name = lSFamily });
					// Family names skip FileProblem, so a family may contain characters a file
					// name may not.
					continue;
				}
				string lSProblem = UWLanguageFont.FileProblem(lSName);
				if (lSProblem != null)
					pOProblems?.Add(UWLanguageFont.FontRuleId + ": \"" + lSName + "\" " + lSProblem + " - left out");
				else
					lOSources.Add(new UWLanguageFont.Source { IsOs = false, Name = lSName });
			}
			return lOSources;
		}
}
