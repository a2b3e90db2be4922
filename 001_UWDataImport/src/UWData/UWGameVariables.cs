using System.Collections.Generic;

namespace UWDataImport.UWData
	{
	/// <summary>
	/// The game variables of the current session: a variable keeps six bits (ValueMask).
	/// </summary>
	public static class UWGameVariables
		{
		/// <summary>
		/// 0x3F is 63: six bits, values 0 to 63.
		/// </summary>
		public const int ValueMask = 0x3F;

		/// <summary>
		/// A game variable of the current session.
		/// </summary>
		public static int Get( int piVariable )
			{
			// Each member goes through Current on every call, so after Begin or MakeCurrent it
			// addresses the new session.
			return UWGameSession.Current.Variables.Get( piVariable );
			}

		/// <summary>
		/// Sets a game variable of the current session.
		/// </summary>
		public static void Set( int piVariable, int piValue )
			{
			UWGameSession.Current.Variables.Set( piVariable, piValue );
			}

		public static IReadOnlyDictionary<int, int> All
			{
			get { return UWGameSession.Current.Variables.All; }
			}

		/// <summary>
		/// Clears the current session's game variables.
		/// </summary>
		public static void Clear( )
			{
			UWGameSession.Current.Variables.Clear( );
			}
		}
	}
