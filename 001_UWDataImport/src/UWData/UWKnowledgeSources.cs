using System;
using System.Collections.Generic;
using UWDataImport.Audio;

namespace UWDataImport.UWData;

/// <summary>Where a mantra or a spell is learnt: the block and the index of the string that teaches it. Kept here, as a
/// table, because the game's idea of which number is which mantra or which spell is this game's - the source and the one
/// it came with live in the save state.</summary>
public static class UWKnowledgeSources
{
		public const int BookBlock = 3;
		public const int FanloBook = 172;		// The page that teaches the ruins mantra
		public const int WritingBlock = 8;
		public const int CurseSpell = 6;		// The spell the Cursed Life page tells half of
		public const int SummonMonsterSpell = 38;
		public const int SheetLightningSpell = 31;
		public const int ThickSkinSpell = 17;
		public const int DoorStringBlock = 3609;		// The door's strings
		public const string DoorWho = "door";
		public const string FolanaeFlag = "folanae";		// What lets mantra 21 be learnt from the book
		public const string CurseReadFlag = "curse";		// Learnt from the book's Cursed Life page (rule 5)

		/// <summary>The mantras the mantra game can't say - 0 to 21</summary>
		public static bool IsHiddenMantra(int piMantra)
		{
			// Both ends inclusive: 0 and 21 are hidden, and 22 is not.
			return piMantra >= 0 && piMantra < 22;
		}

		/// <summary>The runes a written half of a spell shows</summary>
		public static string HalfRunes(int piSpell)
		{
			// Only the summon-monster half shows a known rune; every other half shows just a
			// question mark.
			return piSpell == UWKnowledgeSources.SummonMonsterSpell ? "Kal ...?" : "?";
		}

		public enum KindEnum { Mantra, Spell, HalfSpell, Flag }

		public struct Source
		{
				public UWKnowledgeSources.KindEnum Kind;
				public int Id;
				public string Flag;
		}

		/// <summary>The spells that are learnt by hearing or reading only, listed by number.</summary>
		public static readonly int[] HiddenSpells = { 5, 6, 17, 18, 25, 31, 38, 47 };

		/// <summary>
		/// Built once, when the type is first used.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<long, Source[]> msSources = fBuild();
		private static readonly Source[] msNone = new Source[0];

		/// <summary>
		/// The block sits above bit 16 and the index in the low 16 bits, so an index must lie in
		/// 0..65535 to stay clear of the block bits. Block 3, index 172 gives 3 * 65536 + 172 =
		/// 196780.
		/// </summary>
		private static long fKey(int piBlock, int piIndex) => ((long)piBlock << 16) | (uint)piIndex;

		/// <summary>The sources a string learns of, keeping the order it comes up in; none as an empty list</summary>
		public static Source[] Of(int piBlock, int piIndex)
		{
			// Hands back the table's own array, or one shared empty array; callers must not write
			// into either.
			return msSources.TryGetValue(fKey(piBlock, piIndex), out Source[] lODone) == true ? lODone : msNone;
		}

		/// <summary>A cutscene number back into the piece it's part of, or null</summary>
		public static string PieceOf(int piCutscene)
		{
			switch (piCutscene)
			{
					// Only cutscenes 11, 12 and 13 are pieces. Any other number is refused by
					// SawCutscene and Import alike.
					case 11: return "IN";
					case 12: return "SA";
					case 13: return "HN";
					default: return null;
			}
		}

		private static System.Collections.Generic.Dictionary<long, Source[]> fBuild()
		{
			System.Collections.Generic.Dictionary<long, Source[]> lOTable = new System.Collections.Generic.Dictionary<long, Source[]>();

			void fMantra(int piBlock, int piIndex, int piMantra)
			{
				fAdd(lOTable, piBlock, piIndex, new Source { Kind = UWKnowledgeSources.KindEnum.Mantra, Id = piMantra });
			}
			void fSpell(int piBlock, int piIndex, int piSpell)
			{
				fAdd(lOTable, piBlock, piIndex, new Source { Kind = UWKnowledgeSources.KindEnum.Spell, Id = piSpell });
			}

			/*
			 * The mantras the writings in block 8 teach.
			 */
			fMantra(8,  71, 23);
			fMantra(8,  72, 24);
			fMantra(8,  73, 25);
			fMantra(8, 140, 2);
			fMantra(8, 141, 1);

			/*
			 * The mantras the books in block 3 teach.
			 */
			fMantra(3,  34,  0);
			fMantra(3,  35, 11);
			fMantra(3,  36, 15);
			fMantra(3,  37, 18);
			fMantra(3,  69, 12);
			fMantra(3,  71, UWKnowledgeSources.ThickSkinSpell);
			fMantra(3,  72, 19);
			fMantra(3, 129, 16);
			fMantra(3, 130, 13);
			fMantra(3, 132, 10);
			fMantra(3, 134,  8);
			fMantra(3, UWKnowledgeSources.FanloBook, 21);	// Learnt only once the folanae is read, see SawString
			fMantra(3, 175,  7);
			fMantra(3, 176,  9);
			// Blocks 3730 to 3733 inclusive, each teaching mantras 3 to 6 at indices 34 to 37.
			for (int lIBlock = 3730; lIBlock <= 3733; ++lIBlock)		// The same four mantras in each of these blocks
			{
				fMantra(lIBlock,  34,  3);
				fMantra(lIBlock,  35,  4);
				fMantra(lIBlock,  36,  5);
				fMantra(lIBlock,  37,  6);
			}

			/*
			 * The mantra taught in block 3586.
			 */
			fMantra(3586, 9, 14);

			/*
			 * The spells the pages and conversations teach whole.
			 */
			fSpell(3, 5, 5);
			// A second page for spell 5. Whichever is read later changes nothing.
			fSpell(3, 197, 5);
			fSpell(3, 70, 18);
			fSpell(3, 133, 25);
			fSpell(3898, 11, 47);

			/*
			 * The half spells, and the door's strings.
			 */
			fAdd(lOTable, 3, 171, new Source { Kind = UWKnowledgeSources.KindEnum.HalfSpell, Id = UWKnowledgeSources.SummonMonsterSpell });
			// Door string 13 gives only the half. Strings 16 and 38 give the whole spell, which
			// clears the half.
			fAdd(lOTable, UWKnowledgeSources.DoorStringBlock, 13, new Source { Kind = UWKnowledgeSources.KindEnum.HalfSpell, Id = UWKnowledgeSources.SheetLightningSpell });
			fSpell(UWKnowledgeSources.DoorStringBlock, 16, UWKnowledgeSources.SheetLightningSpell);
			fSpell(UWKnowledgeSources.DoorStringBlock, 38, UWKnowledgeSources.SheetLightningSpell);

			/*
			 * Half of Thick Skin, and the Cursed Life page that tells half of the curse spell (rule 5).
			 */
			fAdd(lOTable, 3, UWKnowledgeSources.SummonMonsterSpell, new Source { Kind = UWKnowledgeSources.KindEnum.HalfSpell, Id = UWKnowledgeSources.ThickSkinSpell });
			// Sets the flag SpellState needs for the curse spell; the spell itself is never stored
			// from here.
			fAdd(lOTable, 3, 112, new Source { Kind = UWKnowledgeSources.KindEnum.Flag, Flag = UWKnowledgeSources.CurseReadFlag });

			/*
			 * The flags: the folanae strings, and the lizard words.
			 */
			fAdd(lOTable, 3801, 8, new Source { Kind = UWKnowledgeSources.KindEnum.Flag, Flag = UWKnowledgeSources.FolanaeFlag });
			fAdd(lOTable, 3801, 9, new Source { Kind = UWKnowledgeSources.KindEnum.Flag, Flag = UWKnowledgeSources.FolanaeFlag });
			// Words with a MimeIndex of 0 or below teach no flag.
			foreach (UWLizardWords.Word lOWord in UWLizardWords.Words)
				if (lOWord.MimeIndex > 0)
					fAdd(lOTable, 3608, lOWord.MimeIndex, new Source { Kind = UWKnowledgeSources.KindEnum.Flag, Flag = lOWord.Flag });
			// fAdd appends, so if a lizard word also uses index 28, both flags are learnt from
			// that string.
			fAdd(lOTable, 3608, 28, new Source { Kind = UWKnowledgeSources.KindEnum.Flag, Flag = "lizard:urgo" });

			return lOTable;
		}

		private static void fAdd(System.Collections.Generic.Dictionary<long, Source[]> pOTable, int piBlock, int piIndex, Source pOSource)
		{
			long lLKey = fKey(piBlock, piIndex);
			if (pOTable.TryGetValue(lLKey, out Source[] lOOld) == false)
			{
				pOTable[lLKey] = new Source[] { pOSource };
				return;
			}
			// Copy-on-add keeps every source for a string in the order it was added, and SawString
			// applies them in that order.
			Source[] lONew = new Source[lOOld.Length + 1];
			lOOld.CopyTo(lONew, 0);
			lONew[lOOld.Length] = pOSource;
			pOTable[lLKey] = lONew;
		}
}
