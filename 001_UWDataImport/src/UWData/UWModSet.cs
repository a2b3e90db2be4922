using System;
using System.Collections.Generic;
using System.Text;

namespace UWDataImport.UWData
{
  // The mods a conversion is about to run under, gathered into one value.
  //
  // It carries its ORDER as well as its members, because the order matters:
  // mods changing the same data are applied in turn, so the same set in another
  // order gives a different result. A converter that takes "no mods" takes
  // UWModSet.Empty.
  public sealed class UWModSet
  {
    /// <summary>
    /// One shared instance; its Mods list is empty.
    /// </summary>
    public static readonly UWModSet Empty = new UWModSet(new List<UWModCatalog.Entry>());
    // The mods, in the order they are applied.
    public IReadOnlyList<UWModCatalog.Entry> Mods { get; }
    /// <summary>
    /// The given list itself is stored, so later changes to it show through in Mods and Key.
    /// </summary>
    public UWModSet(List<UWModCatalog.Entry> pOMods) { Mods = pOMods; }
    // A key for caching converted output against which mods, and which version
    // of each, produced it. Order-sensitive, so a re-ordered set is a new entry.
    public string Key
    {
      get
      {
        StringBuilder oKey = new StringBuilder();
        foreach (UWModCatalog.Entry b in Mods) oKey.Append(b.Id).Append('@')
          .Append(b.Manifest.Version ?? string.Empty).Append(';');
        return oKey.ToString();
      }
    }
  }
}
