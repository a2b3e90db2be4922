namespace UWDataImport.UWData
{
  /// <summary>
  /// The screen-shake offsets - two independent channels, combat and tremor, each counting down a byte counter.
  /// A channel's strength is its counter over the channel's divisor, clamped by a maximum (combat 3, tremor 8).
  /// </summary>
  public sealed class UWShakeRounds
  {
    public const int CombatChannel = 0;
    public const int TremorChannel = 1;

    public const int CombatDivisor = 8;
    public const int CombatMaximum = 3;
    public const int TremorDivisor = 10;
    public const int TremorMaximum = 8;

    public const int IdleStrength = 1;  // the strength of a channel that is not running

    private readonly int[] miCounter = new int[2];
    private readonly bool[] mbRunning = new bool[2];

    public bool IsRunning (int piChannel)
    {
      // An out-of-range channel reads as not running; Start likewise ignores it.
      return piChannel >= 0 && piChannel < mbRunning.Length && mbRunning[piChannel];
    }

    public bool AnyRunning
    {
      get { return mbRunning[CombatChannel] || mbRunning[TremorChannel]; }
    }

    /// <summary>Starts a channel with the amount's low byte as its counter.</summary>
    public void Start (int piChannel, int piAmount)
    {
      if (piChannel < 0 || piChannel >= mbRunning.Length) return;
      // Only the low byte counts: an amount of 300 starts at 44.
      miCounter[piChannel] = piAmount & 0xFF;
      mbRunning[piChannel] = true;
    }

    /// <summary>The current screen round - the sum of both channel strengths; 0 when every channel has stopped.</summary>
    public int Round()
    {
      // Each call steps every running channel, so Round advances the shake and is meant to be
      // called once per screen round.
      if (!AnyRunning) return 0;

      // A stopped channel still adds 1, so a single running channel yields its strength plus one.
      int iTremor = 1;
      int iCombat = 1;
      if (mbRunning[TremorChannel])
        iTremor = System.Math.Min (fStep (TremorChannel) / TremorDivisor, TremorMaximum);
      if (mbRunning[CombatChannel])
        iCombat = System.Math.Min (fStep (CombatChannel) / CombatDivisor, CombatMaximum);

      return iTremor + iCombat;
    }

    /// <summary>One step: counter minus one, wrapped to a byte, stop flag at zero - returns the new counter.</summary>
    private int fStep (int piChannel)
    {
      // The stop flag is set before the decrement, so the stopping round wraps the counter from 0
      // to 255 and gives that round full strength.
      if (miCounter[piChannel] == 0) mbRunning[piChannel] = false;
      miCounter[piChannel] = (miCounter[piChannel] - 1) & 0xFF;
      return miCounter[piChannel];
    }
  }
}
