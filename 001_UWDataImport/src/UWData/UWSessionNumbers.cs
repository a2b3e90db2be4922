/*
 * Stores game variables by number in one dictionary; Set masks each value with the constructor's
 * mask, and Get reads 0 for numbers never set or since cleared.
 */
using System.Collections.Generic;

namespace UWDataImport.UWData
{
  /// <summary>
  /// The world's game variables, each stored under the session's mask; unset numbers read 0.
  /// </summary>
  public sealed class UWSessionNumbers
  {
    public const int NoMask = -1;

    private readonly int miMask;
    private readonly Dictionary<int, int> mOValues = new Dictionary<int, int>();

    public UWSessionNumbers (int piMask)
    {
      miMask = piMask;
    }

    public int Get (int piNumber)
    {
      int iValue;
      return mOValues.TryGetValue (piNumber, out iValue) ? iValue : 0;
    }

    public void Set (int piNumber, int piValue)
    {
      // A bitwise AND, so NoMask (-1) keeps every bit; with mask 0xFF, storing 300 keeps 44.
      mOValues[piNumber] = piValue & miMask;
    }

    public IReadOnlyDictionary<int, int> All
    {
      get { return mOValues; }
    }

    public void Clear ()
    {
      mOValues.Clear();
    }
  }
}
