using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
  /// <summary>
  /// One user setting, self-describing: key, kind, store, normalization, labels and the accessors to its value.
  /// </summary>
  public abstract class UWSettingDef
  {
    public readonly string Key;
    public readonly UWSettingKind Kind;

    public UWSettingStore Store;

    /// <summary>The clamp applied at every read-through.</summary>
    public UWSettingNormalize Normalize;

    /// <summary>The language key of the value's selector label.</summary>
    public string LabelId;
    public string HintId;                       // the control's explanatory line

    /// <summary>The language keys of the choices; their labels follow the active language.</summary>
    public string[] ChoiceIds;

    private string[] msChoiceLabels;

    public string[] ChoiceLabels
    {
      get
      {
        if (ChoiceIds == null) return null;
        // The labels are rebuilt only when UWText.LanguageVersion changes, so a ChoiceIds
        // reassigned after the first read shows up only after a language change.
        if (msChoiceLabels == null || miChoiceLabelsOf != UWText.LanguageVersion)
        {
          msChoiceLabels = Array.ConvertAll (ChoiceIds, UWText.T);
          miChoiceLabelsOf = UWText.LanguageVersion;
        }
        return msChoiceLabels;
      }
    }

    public bool Invert;                         // the storage value is the choice's mirror
    public UWSettingFormat Format;              // any other mapping between selector and storage

    public Func<UWUserData, bool> EnabledWhen;  // enabled/disabled, never hidden
    public Func<UWUserData, bool> VisibleWhen;  // visibility of the row

    /// <summary>Called when a settings surface changes this value.</summary>
    public Action<UWUserData> OnChange;

    /// <summary>The ini's write value for this setting.</summary>
    public abstract object RawOf (UWUserData pOData);

    /// <summary>The ini's read value.</summary>
    public abstract void SetRaw (UWUserData pOData, object pOValue);

    public string Label { get { return LabelId == null ? null : UWText.T (LabelId); } }
    public string Hint { get { return HintId == null ? null : UWText.T (HintId); } }

    public bool IsEnabled (UWUserData pOData) { return EnabledWhen == null || EnabledWhen (pOData); }
    public bool IsVisible (UWUserData pOData) { return VisibleWhen == null || VisibleWhen (pOData); }

    private int miChoiceLabelsOf = -1;

    protected UWSettingDef (string psKey, UWSettingKind peKind)
    {
      Key = psKey;
      Kind = peKind;
    }

    /// <summary>The value a fresh UWUserData would ini-write - probed from the accessor's own default.</summary>
    public object Default { get { return RawOf (new UWUserData()); } }

    /// <summary>
    /// Comparisons with NaN are false, so NaN passes through unclamped.
    /// </summary>
    public static float Clamp (float pfValue, float pfMin, float pfMax)
    {
      return pfValue < pfMin ? pfMin : (pfValue > pfMax ? pfMax : pfValue);
    }

    public static int Clamp (int piValue, int piMin, int piMax)
    {
      return piValue < piMin ? piMin : (piValue > piMax ? piMax : piValue);
    }

    public override string ToString()
    {
      return Key;
    }
  }

  public sealed class UWFloatSettingDef : UWSettingDef
  {
    public float Min;
    public float Max;

    /// <summary>The value's notch.</summary>
    public float Step;

    /// <summary>The read answer when the stored value is not positive.</summary>
    public float Fallback;

    readonly Func<UWUserData, float> accessGet;
    readonly Action<UWUserData, float> accessSet;

    public UWFloatSettingDef (string psKey,
                              Func<UWUserData, float> pFGet,
                              Action<UWUserData, float> pFSet) : base (psKey, UWSettingKind.Float)
    {
      accessGet = pFGet;
      accessSet = pFSet;
    }

    /// <summary>The normalized read-through.</summary>
    public float Read (UWUserData pOData)
    {
      return ReadValue (accessGet (pOData));
    }

    public void Write (UWUserData pOData, float pfValue)
    {
      accessSet (pOData, WriteValue (pfValue));
    }

    /// <summary>The def's normalize over a stored value.</summary>
    public float ReadValue (float pfStored)
    {
      switch (Normalize)
      {
        case UWSettingNormalize.Clamp:
        {
          return Clamp (pfStored, Min, Max);
        }

        case UWSettingNormalize.NotPositiveIsFallback:
        {
          // The fallback is clamped too: stored 0, Fallback 1.5, Min 0.5, Max 2 reads 1.5.
          return Clamp (pfStored <= 0f ? Fallback : pfStored, Min, Max);
        }
      }

      return pfStored;
    }

    public float WriteValue (float pfValue)
    {
      // Any normalize other than None clamps on write, NotPositiveIsFallback included: with Min
      // 0.5, writing 0 stores 0.5, so the fallback is reached only when Min is at most 0.
      return Normalize != UWSettingNormalize.None ? Clamp (pfValue, Min, Max) : pfValue;
    }

    /// <summary>
    /// Raw accessor value, bypassing normalization, so the ini keeps what was stored.
    /// </summary>
    public override object RawOf (UWUserData pOData) { return accessGet (pOData); }
    /// <summary>
    /// Unboxing needs a boxed float exactly; a boxed double or int throws InvalidCastException.
    /// </summary>
    public override void SetRaw (UWUserData pOData, object pOValue) { accessSet (pOData, (float) pOValue); }
  }

  /// <summary>
  /// The int shapes: clamped, one of a set, in range, or computed when unset - the selector's index maps back through <see cref="IndexOf"/>/<see cref="ValueAt"/>.
  /// </summary>
  public sealed class UWIntSettingDef : UWSettingDef
  {
    public int Min;
    public int Max;
    public int Fallback;
    public int[] Choices;               // the game's own value set
    public int? Unset;                  // the stored value meaning "compute later"
    public Func<UWUserData, int> WhenUnset;

    readonly Func<UWUserData, int> accessGet;
    readonly Action<UWUserData, int> accessSet;

    public UWIntSettingDef (string psKey,
                            UWSettingKind peKind,
                            Func<UWUserData, int> pFGet,
                            Action<UWUserData, int> pFSet) : base (psKey, peKind)
    {
      accessGet = pFGet;
      accessSet = pFSet;
    }

    /// <summary>The normalized read-through - never the raw accessor.</summary>
    public int Read (UWUserData pOData)
    {
      int iStored = accessGet (pOData);
      switch (Normalize)
      {
        case UWSettingNormalize.Clamp:
        {
          return Clamp (iStored, Min, Max);
        }

        case UWSettingNormalize.OneOfOrFallback:
        {
          // Choices must be set for this shape; Fallback itself is not checked against the set.
          return Array.IndexOf (Choices, iStored) < 0 ? Fallback : iStored;
        }

        case UWSettingNormalize.InRangeOrFallback:
        {
          // The fallback is returned as is, not checked against Min and Max.
          return iStored < Min || iStored > Max ? Fallback : iStored;
        }

        case UWSettingNormalize.UnsetIsComputed:
        {
          // Any negative value, not only Unset, calls WhenUnset, which must be set for this shape.
          return iStored < 0 ? WhenUnset (pOData) : iStored;
        }
      }

      return iStored;
    }

    public void Write (UWUserData pOData, int piValue)
    {
      // Only the Clamp shape is clamped on write; the other shapes store the value as given and
      // normalize on read.
      accessSet (pOData, Normalize == UWSettingNormalize.Clamp ? Clamp (piValue, Min, Max) : piValue);
    }

    /// <summary>The toggle shape: on iff not 0.</summary>
    public bool ReadOn (UWUserData pOData) { return accessGet (pOData) != 0; }
    public void WriteOn (UWUserData pOData, bool pbOn) { accessSet (pOData, pbOn ? 1 : 0); }

    /// <summary>The read-through's selector index: the value itself without a set, -1 when it is off the set.</summary>
    public int IndexOf (UWUserData pOData)
    {
      int iValue = Read (pOData);
      return Choices == null ? iValue : Array.IndexOf (Choices, iValue);
    }

    /// <summary>The value at a selector index: the index itself without a set, the set's own value otherwise.</summary>
    public int ValueAt (int piIndex)
    {
      // An index outside Choices throws IndexOutOfRangeException; -1 from IndexOf must not be
      // passed back.
      return Choices == null ? piIndex : Choices[piIndex];
    }

    public override object RawOf (UWUserData pOData) { return accessGet (pOData); }
    public override void SetRaw (UWUserData pOData, object pOValue) { accessSet (pOData, (int) pOValue); }
  }

  public sealed class UWBoolSettingDef : UWSettingDef
  {
    readonly Func<UWUserData, bool> accessGet;
    readonly Action<UWUserData, bool> accessSet;

    public UWBoolSettingDef (string psKey,
                             Func<UWUserData, bool> pFGet,
                             Action<UWUserData, bool> pFSet) : base (psKey, UWSettingKind.Bool)
    {
      accessGet = pFGet;
      accessSet = pFSet;
    }

    public bool Read (UWUserData pOData) { return accessGet (pOData); }
    public void Write (UWUserData pOData, bool pbValue) { accessSet (pOData, pbValue); }

    public override object RawOf (UWUserData pOData) { return accessGet (pOData); }
    public override void SetRaw (UWUserData pOData, object pOValue) { accessSet (pOData, (bool) pOValue); }
  }

  public sealed class UWTextSettingDef : UWSettingDef
  {
    readonly Func<UWUserData, string> accessGet;
    readonly Action<UWUserData, string> accessSet;

    public UWTextSettingDef (string psKey,
                             Func<UWUserData, string> pFGet,
                             Action<UWUserData, string> pFSet) : base (psKey, UWSettingKind.Text)
    {
      accessGet = pFGet;
      accessSet = pFSet;
    }

    /// <summary>The normalized read: <see cref="UWSettingNormalize.NullIsEmpty"/> answers "" for unset.</summary>
    public string Read (UWUserData pOData)
    {
      string sValue = accessGet (pOData);
      // Without NullIsEmpty a null stored value reads as null.
      return Normalize == UWSettingNormalize.NullIsEmpty ? sValue ?? string.Empty : sValue;
    }

    public void Write (UWUserData pOData, string psValue)
    {
      accessSet (pOData, Normalize == UWSettingNormalize.NullIsEmpty ? psValue ?? string.Empty : psValue);
    }

    public override object RawOf (UWUserData pOData) { return accessGet (pOData); }
    public override void SetRaw (UWUserData pOData, object pOValue) { accessSet (pOData, (string) pOValue); }
  }

  public sealed class UWListSettingDef : UWSettingDef
  {
    readonly Func<UWUserData, List<string>> accessGet;
    readonly Action<UWUserData, List<string>> accessSet;

    public UWListSettingDef (string psKey,
                             Func<UWUserData, List<string>> pFGet,
                             Action<UWUserData, List<string>> pFSet) : base (psKey, UWSettingKind.List)
    {
      accessGet = pFGet;
      accessSet = pFSet;
    }

    /// <summary>Lazy-allocating read (<see cref="UWSettingNormalize.NullIsNewList"/>) - the lines stay appendable on a fresh value set.</summary>
    public List<string> Read (UWUserData pOData)
    {
      List<string> oValue = accessGet (pOData);
      // The new list is written back, so later reads return this same instance; without
      // NullIsNewList a null is returned as is.
      if (oValue == null && Normalize == UWSettingNormalize.NullIsNewList)
      {
        oValue = new List<string>();
        accessSet (pOData, oValue);
      }
      return oValue;
    }

    public override object RawOf (UWUserData pOData) { return accessGet (pOData); }
    public override void SetRaw (UWUserData pOData, object pOValue) { accessSet (pOData, (List<string>) pOValue); }
  }
}
