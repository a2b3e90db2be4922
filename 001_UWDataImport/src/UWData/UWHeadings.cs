using System;

namespace UWDataImport.UWData
{
	/// <summary>Heading angle helpers.</summary>
	public static class UWHeadings
	{
		/// <summary>The headings in eighths of a turn: 360/8 degrees per step.</summary>
		public const int EighthsPerTurn = 8;
		public const float DegreesPerEighth = 360.0f / EighthsPerTurn;

		/// <summary>A heading byte: 256 steps a turn.</summary>
		public const int HeadingBytesPerTurn = 256;

		public static float EighthToDegrees(int piEighth)
		{
			return piEighth * DegreesPerEighth;
		}

		/// <summary>Converts a heading byte to degrees.</summary>
		public static float HeadingByteToDegrees(int piHeading)
		{
			// Only the low byte counts, so 256 equals 0 and -1 is 255, which is 358.59375 degrees.
			return (piHeading & 255) * 360.0f / HeadingBytesPerTurn;
		}

		/// <summary>The unit direction for a heading byte: sin and cos of its angle.</summary>
		public static (float Sin, float Cos) HeadingByteToDirection(int piHeading)
		{
			// Example: 64 is a quarter turn, which gives sin 1 and cos 0.
			float lfRadians = (piHeading & 255) * (float)(2.0 * Math.PI) / HeadingBytesPerTurn;
			return ((float)Math.Sin(lfRadians), (float)Math.Cos(lfRadians));
		}

		/// <summary>The nearest eighth of a turn for an angle in degrees.</summary>
		public static int DegreesToEighth(float pfDegrees)
		{
			// Rounding can give 8, e.g. 350 degrees divided by 45 is 7.78; the & 7 folds it back
			// to 0.
			return UWUnits.RoundToInt(UWUnits.Repeat(pfDegrees, 360.0f) / DegreesPerEighth) & (EighthsPerTurn - 1);
		}

		/// <summary>The heading byte for an angle in degrees, truncated.</summary>
		public static int DegreesToHeadingByte(float pfDegrees)
		{
			// Example: 1.5 degrees times 256/360 is 1.07, truncated to 1.
			return UWRounding.Truncate(UWUnits.Repeat(pfDegrees, 360.0f) * HeadingBytesPerTurn / 360.0f) & 255;
		}

		/// <summary>The nearest of sixteen compass steps for a heading byte.</summary>
		public static int HeadingByteToCompassStep(int piHeading)
		{
			// Adding half a step, 8, rounds to the nearest step: 248 wraps to 0 and gives step 0,
			// while 247 gives step 15.
			return ((piHeading + 8) & (HeadingBytesPerTurn - 1)) >> 4;
		}

        /// <summary>Converts degrees to angle units, 65536 a turn, rounded.</summary>
        public static int DegreesToAngleUnits(float pfDegrees)
        {
            // Rounding can reach 65536 just below 360 degrees; the & 65535 folds it back to 0.
            return UWUnits.RoundToInt(UWUnits.Repeat(pfDegrees, 360.0f) * 65536.0f / 360.0f) & 65535;
        }
    }
}
