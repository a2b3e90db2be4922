/*
 * Holds the named functions a conversation script can call. Each entry ties a name to a provider
 * and to a delegate that takes the session and a Call, and the Call bundles the name, function id,
 * arguments, addresses and VM. CreateDefault and CreateUw2 fill a fresh table from the session and
 * trade registration methods and then seal it. After that Register throws, so every function must
 * be added before Seal. Lookup is by exact ordinal name through TryGet or Contains, and both treat
 * a null name as absent.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
  /// <summary>
  /// The calls a conversation script can make, drawn from a function list.
  /// Version selects the table.
  /// </summary>
  public sealed class UWConversationFunctionTable
  {
    public enum Provider
    {
      Session,
      Trade
    }

    public sealed class Call
    {
      public readonly string Name;
      public readonly int FunctionId;
      public readonly IReadOnlyList<int> Arguments;
      public readonly IReadOnlyList<int> Addresses;
      public readonly UWConversationVM Vm;

      public Call(string psName, int piFunctionId, IReadOnlyList<int> pOArguments, IReadOnlyList<int> pOAddresses,
        UWConversationVM pOVm)
      {
        Name = psName;
        FunctionId = piFunctionId;
        Arguments = pOArguments;
        Addresses = pOAddresses;
        Vm = pOVm;
      }

      /// <summary>
      /// Leaves index checking, and any default for a missing argument, to
      /// UWConversationVM.Argument over this call's argument list.
      /// </summary>
      public int Argument(int piIndex)
      {
        return UWConversationVM.Argument(Arguments, piIndex);
      }
    }

    public readonly struct Entry
    {
      public readonly string Name;
      public readonly Provider Provider;
      public readonly Function Function;

      public Entry(string psName, Provider peProvider, Function pOFunction)
      {
        Name = psName;
        Provider = peProvider;
        Function = pOFunction;
      }
    }

    public delegate int Function(UWConversationSession pOSession, Call pOCall);

    readonly Dictionary<string, Entry> mOEntries =
      new Dictionary<string, Entry>(StringComparer.Ordinal);
    bool mbSealed;

    /// <summary>
    /// Checks run in this order: sealed, empty name, duplicate name, then null delegate, so a
    /// duplicate name with a null delegate reports the duplicate. Returns the table so
    /// registrations can be chained.
    /// </summary>
    public UWConversationFunctionTable Register(string psName, Provider peProvider, Function pOFunction)
    {
      if (mbSealed)
      {
        throw new InvalidOperationException("The table is sealed.");
      }

      if (string.IsNullOrEmpty(psName))
      {
        throw new ArgumentException("A function needs a name.", nameof(psName));
      }

      if (mOEntries.ContainsKey(psName))
      {
        throw new InvalidOperationException(psName + " is registered twice.");
      }

      mOEntries.Add(psName, new Entry(psName, peProvider, pOFunction ?? throw new ArgumentNullException(nameof(pOFunction))));
      return this;
    }

    public void Seal()
    {
      mbSealed = true;
    }

    public bool TryGet(string psName, out Entry pOEntry)
    {
      if (psName == null)
      {
        pOEntry = default;
        return false;
      }

      return mOEntries.TryGetValue(psName, out pOEntry);
    }

    public bool Contains(string psName)
    {
      return psName != null && mOEntries.ContainsKey(psName);
    }

    /// <summary>
    /// Builds a new ordinal-sorted copy on each read, so callers can't alter the table through it.
    /// </summary>
    public IReadOnlyList<string> Names
    {
      get
      {
        List<string> aOList = new List<string>(mOEntries.Keys);
        aOList.Sort(StringComparer.Ordinal);
        return aOList;
      }
    }

    /// <summary>
    /// The order of these calls doesn't change the finished table. Any name registered by two of
    /// them makes Register throw, so the UW2 sets must add only new names.
    /// </summary>
    public static UWConversationFunctionTable CreateUw2()
    {
      UWConversationFunctionTable aOTable = new UWConversationFunctionTable();
      UWConversationSession.RegisterFunctions(aOTable);
      UWConversationSession.RegisterFunctionsUw2(aOTable);
      UWConversationTrade.RegisterFunctions(aOTable);
      UWConversationTrade.RegisterFunctionsUw2(aOTable);
      aOTable.Seal();
      return aOTable;
    }

    public static UWConversationFunctionTable CreateDefault()
    {
      UWConversationFunctionTable aOTable = new UWConversationFunctionTable();
      UWConversationSession.RegisterFunctions(aOTable);
      UWConversationTrade.RegisterFunctions(aOTable);
      aOTable.Seal();
      return aOTable;
    }
  }
}
