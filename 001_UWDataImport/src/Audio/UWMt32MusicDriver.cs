using System;
using System.IO;

namespace UWDataImport.Audio;

/// <summary>
/// The Roland MT-32 (or CM-32L) side: finding the user's ROM images, which do not come with the
/// game. An emulation of the module would play the Roland music from them; none is part of this
/// build, so <see cref="UWMt32MusicDevice.TryCreate"/> reports that it cannot play.
/// </summary>
public static class UWMt32MusicDriver
{
    public const int ControlRomSize = 64 * 1024;
    public const int ControlRomSizeV2 = 128 * 1024;
    public const int Mt32PcmRomSize = 512 * 1024;
    public const int Cm32lPcmRomSize = 1024 * 1024;

    /// <summary>
    /// The control and PCM ROM found in a folder, told apart by their sizes; the larger PCM ROM
    /// marks a CM-32L. Null when the folder lacks either, or cannot be read.
    /// </summary>
    public static RomSet FindRoms(string psFolder)
    {
        if (string.IsNullOrEmpty(psFolder) || !Directory.Exists(psFolder))
            return null;
        string[] lsFiles;
        try
        {
            lsFiles = Directory.GetFiles(psFolder);
        }
        catch (Exception lOException) when (lOException is IOException || lOException is UnauthorizedAccessException)
        {
            return null;
        }
        // Sorted, so the same folder always gives the same pair.
        Array.Sort(lsFiles, StringComparer.OrdinalIgnoreCase);
        string lsControl = null, lsPcm = null;
        long llPcmSize = 0;
        foreach (string lsFile in lsFiles)
        {
            long llSize = new FileInfo(lsFile).Length;
            if (lsControl == null && (llSize == ControlRomSize || llSize == ControlRomSizeV2))
                lsControl = lsFile;
            else if (lsPcm == null && (llSize == Mt32PcmRomSize || llSize == Cm32lPcmRomSize))
            {
                lsPcm = lsFile;
                llPcmSize = llSize;
            }
        }
        if (lsControl == null || lsPcm == null)
            return null;
        return new RomSet(llPcmSize == Cm32lPcmRomSize ? "CM-32L" : "MT-32", lsControl, lsPcm);
    }

    /// <summary>A pair of ROM images for one module.</summary>
    public sealed class RomSet
    {
        public RomSet(string psModel, string psControlRom, string psPcmRom)
        {
            Model = psModel;
            ControlRom = psControlRom;
            PcmRom = psPcmRom;
        }

        public string Model { get; }
        public string ControlRom { get; }
        public string PcmRom { get; }

        /// <summary>The model and the two files, as the setup's ROM line shows them.</summary>
        public string Description => Model + " (" + Path.GetFileName(ControlRom) + ", " + Path.GetFileName(PcmRom) + ")";
    }
}

/// <summary>
/// The MT-32 as a music device. It needs an emulation of the module besides the user's ROMs;
/// this build has none, so it is never created and the AdLib plays in its place.
/// </summary>
public sealed class UWMt32MusicDevice : UWSynthMusicDevice
{
    private readonly UWMt32MusicDriver.RomSet mORoms;
    private readonly IUWRenderingMidiDriver mIEmulation;

    private UWMt32MusicDevice(UWMt32MusicDriver.RomSet pORoms, IUWRenderingMidiDriver pIEmulation, int piSampleRate)
    {
        mORoms = pORoms;
        mIEmulation = pIEmulation;
        SampleRate = piSampleRate;
    }

    protected override IUWRenderingMidiDriver Synth => mIEmulation;

    public override string Name => "MT-32";

    public override int SampleRate { get; }

    public string Description => mORoms.Description;

    /// <summary>
    /// The device for the ROMs in the folder, or null with the reason in psSource: no ROMs there,
    /// or no emulation to play them in this build.
    /// </summary>
    public static UWMt32MusicDevice TryCreate(string psRomFolder, int piSampleRate, out string psSource)
    {
        UWMt32MusicDriver.RomSet lORoms = UWMt32MusicDriver.FindRoms(psRomFolder);
        psSource = lORoms == null
            ? "no MT-32 or CM-32L ROMs in " + (string.IsNullOrEmpty(psRomFolder) ? "(no folder)" : psRomFolder)
            : "no MT-32 emulation in this build to play " + lORoms.Description;
        return null;
    }
}
