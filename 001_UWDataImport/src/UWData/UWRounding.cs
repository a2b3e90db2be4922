using System;

namespace UWDataImport.UWData
{
	// Conversion of measured decimal values to the int an original field holds.
	public static class UWRounding
	{
		// To the nearest int, ties to the even one.
		public static int HalfToEven(double pdValue)
		{
			// 2.5 gives 2 and 3.5 gives 4.
			return (int) Math.Round(pdValue, MidpointRounding.ToEven);
		}

		// Toward minus infinity.
		public static int Floor(double pdValue)
		{
			return (int) Math.Floor(pdValue);
		}

		// Toward zero, as a C cast does.
		public static int Truncate(double pdValue)
		{
			// -2.7 gives -2 here, where Floor gives -3.
			return (int) pdValue;
		}
	}
}
