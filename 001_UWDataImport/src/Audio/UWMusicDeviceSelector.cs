/*
 * Keeps one music device per slot in an array indexed by UWMusicDeviceId: the AdLib device comes
 * from the constructor, while General MIDI and MT-32 are created on the first Resolve that asks
 * for them. Resolve reports which device can actually be used, falling back to AdLib. SetCurrent
 * then selects it, again falling back to AdLib if that slot is still empty. Dispose releases every
 * created device and resets the selection. Static helpers scan a folder for MT-32 ROMs, caching
 * the result and any problem text in fields shared by all instances.
 */
using System;
using UWDataImport.UWData;

namespace UWDataImport.Audio
{
  public sealed class UWMusicDeviceSelector : IDisposable
  {
    private readonly int miOutputRate;
    private readonly string msSoundFontPath;
    private readonly Func<string> mFRomFolder;
    private readonly Action<string> mFLog;
    private readonly Action<string> mFWarn;
    /// <summary>
    /// Set after the first failed General MIDI construction, so later requests return false at once
    /// without retrying or warning again.
    /// </summary>
    private bool mbGmFailed;
    /// <summary>
    /// Cache key from the last ROM scan; its result and problem text are stored in the next two
    /// fields.
    /// </summary>
    private static string msMt32CheckedFor;
    private static UWMt32MusicDriver.RomSet msOMt32Roms;
    private static string msMt32Problem;

    /// <summary>
    /// An empty slot means that device has not been created yet.
    /// </summary>
    private readonly IUWMusicDevice[] mIDevices = new IUWMusicDevice[3];

    public UWMusicDeviceSelector(UWAdlibMusicDevice pOAdlib,
                                 int piOutputRate, string psSoundFontPath,
                                 Func<string> pFRomFolder,
                                 Action<string> pFLog, Action<string> pFWarn)
    {
      mIDevices[(int)UWMusicDeviceId.AdLib] = pOAdlib;
      Adlib = pOAdlib;
      miOutputRate = piOutputRate;
      msSoundFontPath = psSoundFontPath;
      mFRomFolder = pFRomFolder;
      mFLog = pFLog;
      mFWarn = pFWarn;
    }

    public UWAdlibMusicDevice Adlib { get; }

    public UWMusicDeviceId Current { get; private set; } = UWMusicDeviceId.AdLib;
    public IUWMusicDevice CurrentDevice => mIDevices[(int)Current];
    public int SlotCount => mIDevices.Length;
    public IUWMusicDevice GetDevice(int piSlot) { return mIDevices[piSlot]; }

    public UWMusicDeviceId Resolve(UWMusicDeviceId peWanted)
    {
      if(peWanted == UWMusicDeviceId.GeneralMidi && fEnsureGm())
        return UWMusicDeviceId.GeneralMidi;
      if(peWanted == UWMusicDeviceId.Mt32 && fEnsureMt32())
        return UWMusicDeviceId.Mt32;
      return UWMusicDeviceId.AdLib;
    }

    public void SetCurrent(UWMusicDeviceId peDevice)
    {
      // An empty slot falls back to AdLib, e.g. SetCurrent(Mt32) before any successful
      // Resolve(Mt32) selects AdLib.
      Current = mIDevices[(int)peDevice] != null
                  ? peDevice
                  : UWMusicDeviceId.AdLib;
    }

    private bool fEnsureGm()
    {
      if(mIDevices[(int)UWMusicDeviceId.GeneralMidi] != null) return true;
      if(mbGmFailed) return false;
      try
      {
        mIDevices[(int)UWMusicDeviceId.GeneralMidi] =
            new UWGmMusicDevice(msSoundFontPath, miOutputRate);
        return true;
      }
      catch(Exception lOException)
      {
        mbGmFailed = true;
        mFWarn?.Invoke("General MIDI not available ("
                       + msSoundFontPath + "): " + lOException.Message);
        return false;
      }
    }

    private bool fEnsureMt32()
    {
      // MT-32 has no failure flag, so each request for it calls TryCreate and warns again until it
      // succeeds.
      if(mIDevices[(int)UWMusicDeviceId.Mt32] != null) return true;
      string lsSource;
      UWMt32MusicDevice lOMt32 =
          UWMt32MusicDevice.TryCreate(mFRomFolder?.Invoke(), miOutputRate,
                                      out lsSource);
      if(lOMt32 == null)
      {
        mFWarn?.Invoke("MT-32 not available: " + lsSource);
        return false;
      }
      mFLog?.Invoke("MT-32 emulation with " + lOMt32.Description);
      mIDevices[(int)UWMusicDeviceId.Mt32] = lOMt32;
      return true;
    }

    public void Dispose()
    {
      // The AdLib device is disposed here too, but its slot is kept.
      for(int liSlot = 0; liSlot < mIDevices.Length; liSlot++)
        if(mIDevices[liSlot] != null)
          mIDevices[liSlot].Dispose();
      // Clearing these slots lets a later Resolve create General MIDI or MT-32 again.
      mIDevices[(int)UWMusicDeviceId.GeneralMidi] = null;
      mIDevices[(int)UWMusicDeviceId.Mt32] = null;
      Current = UWMusicDeviceId.AdLib;
    }

    // Both methods share one folder scan and can re-scan only when the
    // folder's write time changed - call them from the UI thread.
    public static UWMt32MusicDriver.RomSet GetMt32Roms(string psFolder)
    {
      // A missing folder gives the key suffix "-", so a folder that later appears produces a new
      // key and a rescan.
      string lsKey = psFolder + "|"
                     + (System.IO.Directory.Exists(psFolder)
                          ? System.IO.Directory.GetLastWriteTimeUtc(psFolder)
                                .Ticks.ToString()
                          : "-");
      if(lsKey == msMt32CheckedFor) return msOMt32Roms;
      msMt32CheckedFor = lsKey;
      // Both cached values are cleared before the scan so that a failure cannot leave the previous
      // folder's ROMs or message in place.
      msOMt32Roms = null;
      msMt32Problem = null;
      try
      {
        msOMt32Roms = UWMt32MusicDriver.FindRoms(psFolder);
        if(msOMt32Roms == null)
          msMt32Problem = UWText.T("setup.sound.mt32_no_roms");
      }
      catch(Exception lOException)
      {
        msMt32Problem = UWText.F("setup.sound.mt32_missing",
                                 lOException.GetType().Name);
      }
      return msOMt32Roms;
    }

    public static string GetMt32Problem(string psFolder)
    {
      // Called only to refresh the shared cache for this folder.
      GetMt32Roms(psFolder);
      return msMt32Problem;
    }
  }
}
