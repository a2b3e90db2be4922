using System;
using System.Collections.Generic;
using UWDataImport.Audio;

namespace UWDataImport.UWData;

/// <summary>What you know, written in what you've read, heard and chanted - the Papers, the Journal keeps them in hand.
/// Saved with the save state. What it stores are mantra and spell numbers and the way of knowing, and the manifest says
/// what each one learns to - so a mod put on it changes what empty walls read out as and what pages get read, without a
/// game file being rebuilt. The table stays in the game: which hidden file a piece hides in is too fixed to be changed
/// in place.</summary>
public sealed class UWKnowledge
{
		/// <summary>The one the door chants, that alone on the list grants the runes';
		/// held back only until the Fanlo Cutscene tells what it is</summary>
		public const string FanloChantedFlag = "fanlo-chanted";

		/// <summary>The current game's knowledge; starts empty and is told anew with each load, each New Game and each
		/// restart, and the rune work tables shank is seen through reads it</summary>
		public static UWKnowledge Current { get; set; } = new UWKnowledge();

		/// <summary>
		/// Who stays null for learning by chant or cast. Export writes it only when non-empty, so
		/// it comes back null.
		/// </summary>
		public struct Entry { public UWKnowledge.SourceEnum Source; public string Who; }

		/// <summary>One conversation number met, in the one it was heard with, the day it was heard; the Transcriber
		/// keeps them per place, and restores each the way the conversation last stood with the slot offered back -
		/// 0 until the day is told</summary>
		public struct Met { public int Level; public string Who; }

		/// <summary>
		/// Keyed by mantra number. The first source recorded wins: fLearnMantra never overwrites,
		/// and only Import can replace an entry.
		/// </summary>
		private readonly Dictionary<int, UWKnowledge.Entry> mOMantras = new Dictionary<int, UWKnowledge.Entry>();
		private readonly Dictionary<int, UWKnowledge.Entry> mOSpells = new Dictionary<int, UWKnowledge.Entry>();

		/// <summary>Half of a spell is known - its runes, not which two of them that are, so passing this makes a tablet only up
		/// to the two question marks it already shows; clears out again when the full spell turns up</summary>
		private readonly HashSet<int> mOHalfSpells = new HashSet<int>();
		/// <summary>
		/// A list rather than a set so Pieces keeps the order of learning. The Contains checks
		/// before each Add keep it free of duplicates.
		/// </summary>
		private readonly List<int> mOPieces = new List<int>();
		private readonly HashSet<string> mOFlags = new HashSet<string>();
		private readonly Dictionary<int, UWKnowledge.Met> mOMet = new Dictionary<int, UWKnowledge.Met>();

		/// <summary>Goes on every time something is learnt, so a screen over it knows it is time to be told again</summary>
		public int Version { get; private set; }

		/// <summary>One conversation slot has been met - its level and the one it was heard with the day it was; what the
		/// Transcriber writes and restores the way the conversation last stood by. A slot already there keeps the day it was
		/// first met, so the marks come back the way they stood.</summary>
		public void MetTeacher(int piSlot, int piLevel, string psWho)
		{
			// Negative slots are ignored. A slot already met keeps its first level and who, and
			// Version does not move.
			if (piSlot < 0 || mOMet.ContainsKey(piSlot) == true)
				return;
			mOMet[piSlot] = new UWKnowledge.Met { Level = piLevel, Who = psWho };
			Version = Version + 1;
		}

		/// <summary>This conversation slot has been met - level and who, or false</summary>
		public bool HasMetTeacher(int piSlot, out UWKnowledge.Met pOMet) { return mOMet.TryGetValue(piSlot, out pOMet); }

		/// <summary>A place a mantra or a piece is read at, asked by its kind and numbers; each match keeps the source and
		/// the one it came with. Each piece called here once learnt changes nothing, so whatever manifest calls for the
		/// same one immediately after does nothing too.</summary>
		public void SawString(int piBlock, int piIndex, string psWho)
		{
			// Every block other than the book and writing blocks counts as talk, the door and
			// lizard blocks included.
			var lESource = piBlock == UWKnowledgeSources.BookBlock ? UWKnowledge.SourceEnum.Book
					: piBlock == UWKnowledgeSources.WritingBlock ? UWKnowledge.SourceEnum.Writing
					: UWKnowledge.SourceEnum.Talk;
			foreach (UWKnowledgeSources.Source lOWhat in UWKnowledgeSources.Of(piBlock, piIndex))
				switch (lOWhat.Kind)
				{
						case UWKnowledgeSources.KindEnum.Mantra:
							// Reading the page before the folanae flag is set learns nothing, and
							// reading it again afterwards does. Chanting mantra 21 skips this
							// check.
							if (lOWhat.Id == 21 && mOFlags.Contains(UWKnowledgeSources.FolanaeFlag) == false)
								break;					// Not learnt until the folanae is read
							fLearnMantra(lOWhat.Id, lESource, psWho);
							break;
						case UWKnowledgeSources.KindEnum.Spell:
							fLearnSpell(lOWhat.Id, lESource, psWho);
							break;
						case UWKnowledgeSources.KindEnum.HalfSpell:
							// Recorded only while the whole spell is unknown. A repeat Add returns
							// false, so Version only moves on a real change.
							if (mOSpells.ContainsKey(lOWhat.Id) == false && mOHalfSpells.Add(lOWhat.Id) == true)
								Version = Version + 1;
							break;
						case UWKnowledgeSources.KindEnum.Flag:
							if (mOFlags.Add(lOWhat.Flag) == true)
								Version = Version + 1;
							break;
				}
		}

		/// <summary>A Knowledge Cutscene already seen, by the number the Lady chants it with</summary>
		public void SawCutscene(int piCutscene)
		{
			// Only cutscene numbers PieceOf knows (11 to 13) are kept, each once.
			if (UWKnowledgeSources.PieceOf(piCutscene) == null || mOPieces.Contains(piCutscene) == true)
				return;
			mOPieces.Add(piCutscene);
			Version = Version + 1;
		}

		/// <summary>A mantra spoken once the lips can shape one, by its number</summary>
		public void Chanted(int piMantra)
		{
			// Negative numbers and mantra 22 are dropped before anything is recorded.
			if (piMantra < 0 || piMantra == 22)			// The watery ruin mantra, never learnt this way
				return;
			fLearnMantra(piMantra, UWKnowledge.SourceEnum.Chant, null);
			// The flag is set even when mantra 21 was already known from the book. One call can
			// raise Version by two.
			if (piMantra == 21 && mOFlags.Add(FanloChantedFlag) == true)
				Version = Version + 1;
		}

		public bool ChantedFanlo { get { return mOFlags.Contains(FanloChantedFlag); } }

		/// <summary>True once the named own flag has been said - the Daemons' Speak learns both parties alike, the
		/// NPC's end here and the player's end through Met / MetTeacher (stage 2, rule 4)</summary>
		public bool HasFlag(string psFlag) { return psFlag != null && mOFlags.Contains(psFlag); }

		/// <summary>A spell cast, kept for the day it works</summary>
		public void Cast(int piSpell) { fLearnSpell(piSpell, UWKnowledge.SourceEnum.Cast, null); }

		private void fLearnMantra(int piMantra, UWKnowledge.SourceEnum peSource, string psWho)
		{
			if (mOMantras.ContainsKey(piMantra) == true)
				return;
			mOMantras[piMantra] = new UWKnowledge.Entry { Source = peSource, Who = psWho };
			Version = Version + 1;
		}

		private void fLearnSpell(int piSpell, UWKnowledge.SourceEnum peSource, string psWho)
		{
			if (mOSpells.ContainsKey(piSpell) == true)
				return;
			mOSpells[piSpell] = new UWKnowledge.Entry { Source = peSource, Who = psWho };
			// The whole spell replaces any half knowledge of it.
			mOHalfSpells.Remove(piSpell);
			Version = Version + 1;
		}

		public enum SourceEnum { None, Book, Writing, Talk, Chant, Cast, Vision }
		public enum SpellStateEnum { Unknown, Half, Known }

		/// <summary>The source and the one that came with it, or false</summary>
		public bool KnowsMantra(int piMantra, out UWKnowledge.Entry pOEntry) { return mOMantras.TryGetValue(piMantra, out pOEntry); }

		/// <summary>The page marking, each Cursed Life saying meaning what it always has and says, the one spell met in
		/// one of them half as the puzzle's Cursed Life says, and the two the Scribe writes an utter's labour with,
		/// by the runes: An and Sanct, the denial's already in the Golem Man Trap run (stage 2, rule 5)</summary>
		public UWKnowledge.SpellStateEnum SpellState(int piSpell, UWPlayerData pOBag, out UWKnowledge.Entry pOEntry)
		{
			// A stored spell wins over the curse rule and over half knowledge.
			if (mOSpells.TryGetValue(piSpell, out pOEntry) == true)
				return UWKnowledge.SpellStateEnum.Known;
			// Once the curse page is read, the curse spell is Known only while the bag holds both
			// An and Sanct. With a null bag it stays Half. The Book entry returned here is never
			// stored.
			if (piSpell == UWKnowledgeSources.CurseSpell && mOFlags.Contains(UWKnowledgeSources.CurseReadFlag) == true)
			{
				pOEntry = new UWKnowledge.Entry { Source = UWKnowledge.SourceEnum.Book };
				return pOBag != null && pOBag.HasRune(UWPlayerData.Rune.An) == true && pOBag.HasRune(UWPlayerData.Rune.Sanct) == true
						? UWKnowledge.SpellStateEnum.Known : UWKnowledge.SpellStateEnum.Half;
			}
			// Source None and Who null when the spell is not stored.
			pOEntry = default(UWKnowledge.Entry);
			return mOHalfSpells.Contains(piSpell) == true ? UWKnowledge.SpellStateEnum.Half : UWKnowledge.SpellStateEnum.Unknown;
		}

		/// <summary>The story titles of the pieces already seen, in the order they were learnt</summary>
		public List<string> Pieces()
		{
			// Never null: only numbers PieceOf accepts get into the list.
			List<string> lOPieces = new List<string>();
			foreach (int lICutscene in mOPieces)
				lOPieces.Add(UWKnowledgeSources.PieceOf(lICutscene));
			return lOPieces;
		}

		/// <summary>Out for the save state</summary>
		public string[] Export()
		{
			// One line per item, with the kind letter first and space-separated fields: "m 11
			// Book", "s 31 Talk door", "h 38", "p 12", "f folanae", "t 5 2 who". Who is always
			// last, so it may hold spaces. A flag must hold none, because Import keeps only its
			// second field.
			List<string> lOLines = new List<string>();
			foreach (KeyValuePair<int, UWKnowledge.Entry> lKvp in mOMantras)
				lOLines.Add(fLine("m", lKvp.Key, lKvp.Value));
			foreach (KeyValuePair<int, UWKnowledge.Entry> lKvp in mOSpells)
				lOLines.Add(fLine("s", lKvp.Key, lKvp.Value));
			foreach (int lIHalfSpell in mOHalfSpells)
				lOLines.Add("h " + lIHalfSpell);
			foreach (int lICutscene in mOPieces)
				lOLines.Add("p " + lICutscene);
			foreach (string lFlag in mOFlags)
				lOLines.Add("f " + lFlag);
			foreach (KeyValuePair<int, UWKnowledge.Met> lKvp in mOMet)
				lOLines.Add("t " + lKvp.Key + " " + lKvp.Value.Level + (string.IsNullOrEmpty(lKvp.Value.Who) == true ? "" : " " + lKvp.Value.Who));
			return lOLines.ToArray();
		}

		private static string fLine(string psKind, int piId, UWKnowledge.Entry pOEntry)
		{
			// The source is written by enum name, which Import's Enum.TryParse reads back.
			return psKind + " " + piId + " " + pOEntry.Source + (string.IsNullOrEmpty(pOEntry.Who) == true ? "" : " " + pOEntry.Who);
		}

		/// <summary>Back in from the save state</summary>
		public static UWKnowledge Import(string[] psLines)
		{
			// A null array gives empty knowledge.
			UWKnowledge lOKnowledge = new UWKnowledge();
			if (psLines == null)
				return lOKnowledge;
			foreach (string lLine in psLines)
			{
				if (string.IsNullOrEmpty(lLine) == true)
					continue;
				// The limit of 4 leaves everything after the third space in the Who field.
				string[] lOFields = lLine.Split(' ', 4);
				// Lines with a single field are skipped.
				if (lOFields.Length < 2)
					continue;
				if (lOFields[0] == "f")
					lOKnowledge.mOFlags.Add(lOFields[1]);
				else if (int.TryParse(lOFields[1], out int lIId) == true)
				{
					// An unknown kind letter or a non-numeric id drops the line silently.
					if (lOFields[0] == "h")
						lOKnowledge.mOHalfSpells.Add(lIId);
					else if (lOFields[0] == "t")
						lOKnowledge.mOMet[lIId] = new UWKnowledge.Met
								{
										Level = lOFields.Length > 2 && int.TryParse(lOFields[2], out int lILevel) == true ? lILevel : 0,
										Who = lOFields.Length > 3 ? lOFields[3] : null,
								};
					else if (lOFields[0] == "p")
					{
						// The same checks as SawCutscene: unknown numbers and repeats are left
						// out.
						if (UWKnowledgeSources.PieceOf(lIId) != null && lOKnowledge.mOPieces.Contains(lIId) == false)
							lOKnowledge.mOPieces.Add(lIId);
					}
					else if (lOFields[0] == "m" || lOFields[0] == "s")
					{
						// A name that does not parse leaves the source at None.
						UWKnowledge.SourceEnum lESource = UWKnowledge.SourceEnum.None;
						if (lOFields.Length > 2)
							Enum.TryParse(lOFields[2], out lESource);
						// Unlike fLearnMantra and fLearnSpell, a later line for the same id
						// replaces the earlier one.
						UWKnowledge.Entry lOEntry = new UWKnowledge.Entry { Source = lESource, Who = lOFields.Length > 3 ? lOFields[3] : null };
						if (lOFields[0] == "m")
							lOKnowledge.mOMantras[lIId] = lOEntry;
						else
							lOKnowledge.mOSpells[lIId] = lOEntry;
					}
				}
			}
			// Version starts at 0 on the imported object.
			return lOKnowledge;
		}
}
