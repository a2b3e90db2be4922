namespace UWDataImport.UWData
{
  /// <summary>What a save slot holds besides the game files: its name (DESC) and the player's place at saving.</summary>
  public static class UWSavegameStore
  {
    /// <summary>The name of the file that holds a slot's name.</summary>
    public const string DescriptionFile = "DESC";

    /// <summary>Where the player stands, and what the player is, at the moment of saving.</summary>
    public sealed class Snapshot
    {
      /// <summary>The level, from 0.</summary>
      public int LevelIndex;
      public int PositionX;
      public int PositionY;
      public int PositionZ;
      public int Heading;
      /// <summary>The player's live vitals, written into PLAYER.DAT with the place.</summary>
      public UWPlayerVitals State;
    }

    /// <summary>
    /// A slot's name as DESC keeps it: one byte a character, Latin-1 (what the name line lets
    /// through), a character outside it as '?'; no terminator.
    /// </summary>
    public static byte[] EncodeDescription(string psDescription)
    {
      string lsText = psDescription ?? string.Empty;
      byte[] lyBytes = new byte[lsText.Length];
      for (int i = 0; i < lsText.Length; i++)
        lyBytes[i] = lsText[i] <= 0xFF ? (byte) lsText[i] : (byte) '?';
      return lyBytes;
    }

    /// <summary>The name back from DESC's bytes: up to a first 0, line ends and spaces trimmed.</summary>
    public static string DecodeDescription(byte[] pyBytes)
    {
      if (pyBytes == null) return string.Empty;
      char[] lcText = new char[pyBytes.Length];
      int liLength = 0;
      while (liLength < pyBytes.Length && pyBytes[liLength] != 0)
      {
        lcText[liLength] = (char) pyBytes[liLength];
        liLength++;
      }
      return new string(lcText, 0, liLength).Trim();
    }
  }
}
