using System.Collections.Generic;
using System.Text;

namespace UWDataImport.UWData
{
	/// <summary>
	/// The on-screen letter keyboard's grid, as plain arithmetic over its size.
	/// The first rows hold the alphabet, each key with its upper and lower case, followed by the signs,
	/// wrapped at <see cref="Columns"/> keys a row. The language's letters not already on the board
	/// follow, then the digits. A bottom row of <see cref="BottomKeys"/> keys, each
	/// <see cref="BottomSpan"/> columns wide, ends the grid.
	/// </summary>
	public sealed class UWLetterGridLayout
	{
		/// <summary>
		/// The keys a full row holds.
		/// </summary>
		public const int Columns = 10;

		/// <summary>
		/// The sign keys following the alphabet.
		/// </summary>
		public const string Signs = "'-.,";

		/// <summary>
		/// The digit keys.
		/// </summary>
		public const string Digits = "1234567890";

		/// <summary>
		/// The key count of the bottom row.
		/// </summary>
		public const int BottomKeys = 0x05;

		/// <summary>
		/// The columns each key of the bottom row takes.
		/// </summary>
		public const int BottomSpan = 2;

		/// <summary>
		/// The alphabet the layout was built for.
		/// </summary>
		private readonly string msAlphabet;

		/// <summary>
		/// The alphabet's lower case, in the alphabet's own order.
		/// </summary>
		private readonly string msAlphabetLower;

		/// <summary>
		/// The language's letter repertoire the layout was built for.
		/// </summary>
		private readonly string msLetters;

		/// <summary>
		/// Rows of keys in screen order, each at most Columns keys. The bottom row is never stored
		/// here, so BottomRow equals this list's count.
		/// </summary>
		private readonly List<Key[]> mOKeyRows =
			new List<Key[]>();

		/// <summary>
		/// Cached layout for the strings last seen by Current.
		/// </summary>
		private static UWLetterGridLayout msCurrent;

		/// <summary>
		/// Three groups are each wrapped separately, so each starts on a new row: alphabet with
		/// signs, then extra letters, then digits.
		/// </summary>
		private UWLetterGridLayout(
			string psAlphabet,
			string psAlphabetLower,
			string psLetters)
		{
			// Null strings count as empty, so a null alphabet yields no alphabet keys.
			msAlphabet =
				psAlphabet
					?? string.Empty;
			msAlphabetLower =
				psAlphabetLower
					?? string.Empty;
			msLetters =
				psLetters
					?? string.Empty;
			List<Key> oKeys =
				new List<Key>();

			for (int liIndex = 0; liIndex < msAlphabet.Length; liIndex++)
			{
				char lcCharacterUpper =
					msAlphabet[liIndex];
				// A lower-case string shorter than the alphabet falls back to invariant lower
				// case. With "ABC" and "ab", the C key gets 'c'.
				char lcCharacterLower =
					liIndex < msAlphabetLower.Length
						? msAlphabetLower[liIndex]
						: char.ToLowerInvariant(lcCharacterUpper);

				oKeys.Add(
					new Key
					{
						Upper = lcCharacterUpper,
						Lower = lcCharacterLower
					});
			}
			foreach (
				char lcSign
				in Signs)
			{
				oKeys.Add(
					new Key
					{
						Upper = lcSign,
						Lower = lcSign
					});
			}
			// With 26 letters and 4 signs, the 30 keys fill exactly three rows of 10.
			fAddRows(
				oKeys);

			// The repertoire's letters not already on the board, each key pairing the letter
			// with its other case where the repertoire holds that case too.
			List<Key> oExtra =
				new List<Key>();
			// Seeded with both cases of the alphabet, so repertoire letters already on the board
			// are skipped. Each added key appends both its cases, so a letter's other case later
			// in the repertoire is skipped too.
			StringBuilder oHeld =
				new StringBuilder(msAlphabet + msAlphabetLower);

			foreach (
				char lcCharacter
				in msLetters)
			{
				// For repertoire "éÉ", 'é' becomes key É/é. Then 'É' finds 'é' already held and
				// adds nothing.
				char lcToLower =
					char.ToLowerInvariant(lcCharacter);
				char lcToUpper =
					char.ToUpperInvariant(lcCharacter);

				// A case the repertoire lacks keeps the letter itself.
				if (lcToLower != lcCharacter
					&& msLetters.IndexOf(lcToLower) < 0)
				{
					lcToLower =
						lcCharacter;
				}
				if (lcToUpper != lcCharacter
					&& msLetters.IndexOf(lcToUpper) < 0)
				{
					lcToUpper =
						lcCharacter;
				}
				if (oHeld.ToString().IndexOf(lcToLower) < 0
					&& oHeld.ToString().IndexOf(lcToUpper) < 0)
				{
					oExtra.Add(
						new Key
						{
							Upper = lcToUpper,
							Lower = lcToLower
						});
					oHeld.Append(lcToUpper)
						.Append(lcToLower);
				}
			}

			// The row count before the extras, so LetterRows counts only the extra-letter rows. It
			// is zero when nothing is extra, since an empty list adds no row.
			int liPageFirstRow =
				mOKeyRows.Count;

			fAddRows(
				oExtra);

			LetterRows =
				mOKeyRows.Count - liPageFirstRow;

			// The digits follow as rows of their own.
			List<Key> oDigits =
				new List<Key>();

			// Ten digits fill exactly one full row.
			foreach (char lcDigit in Digits)
				oDigits.Add(new Key { Upper = lcDigit, Lower = lcDigit });
			fAddRows (oDigits);
		}

		/// <summary>
		/// Slices keys into rows of Columns; the last row may be shorter. An empty list adds no
		/// row, so every stored row has at least one key.
		/// </summary>
		private void fAddRows(
			List<Key> pOKeys)
		{
			for (int liStart = 0; liStart < pOKeys.Count; liStart += Columns)
				mOKeyRows.Add(
					pOKeys.GetRange(liStart, System.Math.Min(Columns, pOKeys.Count - liStart)).ToArray ());
		}

		/// <summary>
		/// Builds the layout for an alphabet, its lower case, and the language's letters.
		/// </summary>
		public static UWLetterGridLayout Build(
			string psAlphabet,
			string psAlphabetLower,
			string psLetters)
		{
			return new UWLetterGridLayout(
				psAlphabet,
				psAlphabetLower,
				psLetters);
		}

		/// <summary>
		/// The layout for the current alphabet and letters - built again when they change.
		/// </summary>
		public static UWLetterGridLayout Current
		{
			// Rebuilt whenever any of the three strings differs by value from UWTextLine's current
			// ones. The cached reference is read once into a local, so one consistent instance is
			// returned.
			get
			{
				UWLetterGridLayout loCurrent =
					msCurrent;

				if (loCurrent == null
					|| loCurrent.msAlphabet != UWTextLine.Alphabet
					|| loCurrent.msAlphabetLower != UWTextLine.AlphabetLower
					|| loCurrent.msLetters != UWTextLine.LanguageLetters)
				{
					loCurrent =
						UWLetterGridLayout.Build(
							UWTextLine.Alphabet,
							UWTextLine.AlphabetLower,
							UWTextLine.LanguageLetters);
					msCurrent =
						loCurrent;
				}

				return loCurrent;
			}
		}

		/// <summary>
		/// One key: what it shows in each case.
		/// </summary>
		public struct Key
		{
			/// <summary>
			/// What the key shows in the upper case.
			/// </summary>
			public char Upper;

			/// <summary>
			/// What the key shows in the lower case.
			/// </summary>
			public char Lower;

			/// <summary>
			/// What the key shows in the chosen case.
			/// </summary>
			public char Shown(bool pbUpper) {
			
				if (!pbUpper)
				{
					return Lower;
				}
				return Upper;
			}
		}

		/// <summary>
		/// The rows of keys, in screen order, not counting the bottom row.
		/// </summary>
		public int KeyRows => mOKeyRows.Count;

		/// <summary>
		/// The bottom row's index - the row after the key rows.
		/// </summary>
		public int BottomRow => mOKeyRows.Count;

		/// <summary>
		/// How many rows the grid has, the bottom row one among them.
		/// </summary>
		public int Rows =>
			mOKeyRows.Count + 1;

		/// <summary>
		/// The rows holding the repertoire's extra letters.
		/// </summary>
		public int LetterRows { get; private set; }

		/// <summary>
		/// How many keys the row holds - none for a row outside the grid.
		/// </summary>
		public int KeysIn(int piRow)
		{
			// Checked before the range test, since BottomRow lies one past the stored rows.
			if (piRow == BottomRow)
			{
				return BottomKeys;
			}
			if (piRow < 0 || piRow >= mOKeyRows.Count)
			{
				return 0;
			}
			return mOKeyRows[piRow].Length;
		}

		/// <summary>
		/// The columns each of the row's keys takes - more than one on the bottom row.
		/// </summary>
		public int SpanOf(int piRow)
		{
			if (piRow == BottomRow)
			{
				return BottomSpan;
			}
			return 1;
		}

		/// <summary>
		/// One key on the board.
		/// </summary>
		public Key KeyAt(int piRow, int piKey)
		{
			// Only stored rows hold keys; BottomRow or any other out-of-range row throws here.
			return mOKeyRows[piRow][piKey];
		}

		/// <summary>
		/// The key a column of the row falls on.
		/// </summary>
		public int KeyOfColumn(
			int piRow,
			int piColumn)
		{
			// On the bottom row column 7 falls on key 3.
			return piColumn / SpanOf(piRow);
		}

		/// <summary>
		/// The starting column of the row's key nearest a wanted column - the row's last key's at most.
		/// </summary>
		public int ClampColumn(
			int piRow,
			int piColumn)
		{
			int liSpan =
				SpanOf(piRow);

			// Bottom row, wanted 9: 9/2=4, capped at key 4, giving column 8. A 3-key row with
			// wanted 7 gives column 2. A row with no keys caps at -1, which Max lifts to 0.
			return System.Math.Max(
					0,
					System.Math.Min(
						piColumn / liSpan,
						KeysIn(piRow) - 1))
				* liSpan;
		}

		/// <summary>
		/// Moves the cursor one key left or right, wrapping within the row, and one row up or down,
		/// wrapping over the rows. A vertical move aims at <paramref name="piWanted"/>; a row as wide as
		/// the grid takes the column reached as the new wanted one.
		/// </summary>
		public void Move(
			ref int piRow,
			ref int piColumn,
			ref int piWanted,
			int piDx,
			int piDy)
		{
			if (piDx != 0)
			{
				// piRow must lie in the grid; a row outside it has no keys, and the modulo below
				// would divide by zero.
				int liKeys =
					KeysIn(piRow);
				int liSpan =
					SpanOf(piRow);
				int liKey =
					KeyOfColumn(
							piRow,
							piColumn)
						+ piDx;
				// The double modulo wraps negatives too: key -1 on a 10-key row gives 9.
				int liKeyWrapped =
					((liKey % liKeys) + liKeys) % liKeys;

				piColumn =
					liKeyWrapped * liSpan;
				// A horizontal move makes the column reached the new target for later vertical
				// moves.
				piWanted =
					piColumn;
			}
			if (piDy != 0)
			{
				// Wraps over the bottom row as well: with 6 rows, moving up from row 0 lands on
				// row 5.
				piRow =
					((piRow + piDy) % Rows + Rows) % Rows;
				piColumn =
					ClampColumn(
						piRow,
						piWanted);
				// Only rows as wide as the grid (10 keys, or the bottom row's 5×2) reset the
				// target. Passing a short row keeps it: wanted 8 on a 3-key row gives column 2,
				// and the next full row returns to 8.
				if (KeysIn(piRow) * SpanOf(piRow) >= Columns)
				{
					piWanted =
						piColumn;
				}
			}
		}

		/// <summary>
		/// The grid's keys as text in the chosen case - a '/' after each row, then the bottom row's
		/// key count and span in brackets.
		/// </summary>
		public string Describe(
			bool pbUpper)
		{
			// With a full alphabet and signs this reads like "ABCDEFGHIJ/…/1234567890/[5x2]".
			StringBuilder oDescription =
				new StringBuilder();

			foreach(Key[] oRow in mOKeyRows)
			{
				foreach(Key oKey in oRow)
					oDescription.Append(
						oKey.Shown(pbUpper));
				oDescription.Append(
					'/');
			}

			return oDescription
				.Append('[')
				.Append(BottomKeys)
				.Append('x')
				.Append(BottomSpan)
				.Append(']')
				.ToString();
		}
	}
}
