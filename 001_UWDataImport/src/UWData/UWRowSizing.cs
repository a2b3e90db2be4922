using System;

namespace UWDataImport.UWData
{
	// The arithmetic under the menu rows: the widths of labelled segments
	// laid out in one or more lines.
	public static class UWRowSizing
	{
		// The indent of one edge and the space either side of a line's text:
		// 10 each.
		public const float Margin = 10;
		public const float Padding = 10;

		// Every width is the text plus margin and padding, or the nominal
		// width when that is more.
		public static float Fit(float pfTextWidth, float pfNominal)
		{
			// Text 30 with nominal 40 gives 50; text 10 gives the nominal 40.
			return Math.Max(pfNominal, pfTextWidth + Margin + Padding);
		}

		// How far a segment's text starts after its left edge: the amount by
		// which the text and its padding exceed the room, never negative.
		public static float LabelShift(float pfTextWidth, float pfRoom)
		{
			// Text 50 in room 45 starts 15 in; in room 80 it starts at 0.
			return Math.Max(0, pfTextWidth + Padding - pfRoom);
		}

		// One row of direct segments: when every segment fits its equal share
		// of the area, each takes that share; otherwise each takes its text's
		// width with margin and padding plus an even share of what is left.
		// Returns the total width.
		public static float SegmentWidths(float pfArea, float[] paTextWidths, float[] paWidths)
		{
			int liCount = paTextWidths.Length;
			if (liCount == 0)
			{
				return 0;
			}

			// Whether any segment takes more than its equal share decides
			// between the even spread and the natural widths.
			float lfEven = pfArea / liCount;
			// Area 300 over three segments gives 100 each. Texts 40, 90 and 20 need 60, 110 and
			// 40, and the 110 rules out the even spread.
			float lfNatural = 0;
			bool lbFits = true;
			for (int liIndex = 0; liIndex < liCount; liIndex++)
			{
				float lfNeeded = paTextWidths[liIndex] + Margin + Padding;
				lfNatural += lfNeeded;
				if (lfNeeded > lfEven)
				{
					lbFits = false;
				}
			}

			if (lbFits)
			{
				for (int liEven = 0; liEven < liCount; liEven++)
				{
					paWidths[liEven] = lfEven;
				}
				return pfArea;
			}

			// The needed widths taken away from the area, the difference
			// spread evenly, never negative.
			float lfBonus = Math.Max(0, (pfArea - lfNatural) / liCount);
			// With those texts, 300 - 210 = 90 leaves 30 each: widths 90, 140 and 70, total 300.
			// When the needs pass the area, the total exceeds it.
			float lfTotal = 0;
			for (int liBonus = 0; liBonus < liCount; liBonus++)
			{
				paWidths[liBonus] = paTextWidths[liBonus] + Margin + Padding + lfBonus;
				lfTotal += paWidths[liBonus];
			}
			return lfTotal;
		}

		// The line each segment falls on and the lines' count when the
		// segments are drawn one after the next, each line as wide as
		// pfArea.
		public static int SegmentLines(float pfArea, float[] paTextWidths, float[] paWidths, int[] paLines)
		{
			float lfNatural = SegmentWidths(pfArea, paTextWidths, paWidths);
			// paLines must be at least as long as paTextWidths. A single line leaves every entry
			// at 0.
			Array.Clear(paLines, 0, paTextWidths.Length);
			// Half a unit of slack absorbs float error in a total that sums to the area, so such a
			// row stays on one line. No segments also give 1.
			if (lfNatural <= pfArea + 0.5f)
			{
				// Everything fits on one line.
				return 1;
			}

			int liLine = 0;
			float lfUsed = 0;
			for (int liIndex = 0; liIndex < paTextWidths.Length; liIndex++)
			{
				// A segment wider than the line still gets a line of its own, so no line is left
				// empty.
				if (lfUsed > 0 && lfUsed + paWidths[liIndex] > pfArea)
				{
					liLine++;
					lfUsed = 0;
				}
				paLines[liIndex] = liLine;
				lfUsed += paWidths[liIndex];
			}
			return liLine + 1;
		}

		// Each segment takes its text's width plus an even share of what is
		// left of the area.
		public static float SpreadWidths(float pfArea, float[] paTextWidths, float[] paWidths)
		{
			int liCount = paTextWidths.Length;
			if (liCount == 0)
			{
				return 0;
			}

			float lfWidth = 0;
			for (int liText = 0; liText < liCount; liText++)
			{
				lfWidth += paTextWidths[liText];
			}

			// Unlike SegmentWidths, this adds no margin or padding.
			float lfBonus = Math.Max(0, (pfArea - lfWidth) / liCount);
			float lfTotal = 0;
			for (int liBonus = 0; liBonus < liCount; liBonus++)
			{
				paWidths[liBonus] = paTextWidths[liBonus] + lfBonus;
				lfTotal += paWidths[liBonus];
			}
			return lfTotal;
		}

		// The width a spread row needs: every text plus its padding.
		public static float SpreadNeeded(float[] paTextWidths)
		{
			float lfNeeded = 0;
			foreach (float lfWidth in paTextWidths)
			{
				lfNeeded += lfWidth + Padding;
			}
			return lfNeeded;
		}
	}
}
