using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UWDataImport.UWData;

namespace UWDataImport.Audio;

/// <summary>
/// A game's sound files, from the SOUND folder beside its data folder: the effect table
/// (SOUNDS.DAT), the music in both versions (XMI), the AdLib timbre library (.AD) and, for the
/// second game, the digital effects (VOC). Files are read when first asked for and kept; a
/// missing folder or file gives no effects and no music, never an error.
/// </summary>
public sealed class UWSound
{
    public const string FolderName = "SOUND";
    public const string EffectTableName = "SOUNDS.DAT";
    public const string AdlibBankName = "UW.AD";

    private readonly Dictionary<string, UWXmi> mOMusic = new Dictionary<string, UWXmi>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<int, Voc> mOVocs = new Dictionary<int, Voc>();
    private UWAdlibBank mOAdlibBank;

    public UWSound(string psDataPath, UWGame peGame)
    {
        Game = peGame;
        Folder = fFindFolder(psDataPath);
        string lsTable = FindFile(EffectTableName);
        if (lsTable != null)
            SoundsDat = new UWSoundsDat(File.ReadAllBytes(lsTable), peGame);
        if (SoundsDat != null)
            foreach (UWSoundsDat.Effect lOEntry in SoundsDat.Effects)
                Effects.Add(new Effect(lOEntry.Patch, lOEntry.Note, lOEntry.Volume, lOEntry.Length));
    }

    public UWGame Game { get; }

    /// <summary>The SOUND folder, or null when the game has none.</summary>
    public string Folder { get; }

    /// <summary>The effect table as read, or null without SOUNDS.DAT.</summary>
    public UWSoundsDat SoundsDat { get; }

    /// <summary>The effects a synthesizer plays: one for each entry of the table.</summary>
    public readonly List<Effect> Effects = new List<Effect>();

    /// <summary>The timbre library for the AdLib music and effects; empty when the folder has none.</summary>
    public UWAdlibBank AdlibBank
    {
        get
        {
            if (mOAdlibBank == null)
            {
                string lsBank = FindFile(AdlibBankName) ?? fFirstOfExtension(".AD");
                try
                {
                    mOAdlibBank = lsBank != null ? UWAdlibBank.Load(lsBank) : new UWAdlibBank();
                }
                catch (InvalidDataException)
                {
                    mOAdlibBank = new UWAdlibBank();
                }
            }
            return mOAdlibBank;
        }
    }

    /// <summary>The music file of a file number in the version a device plays (see
    /// <see cref="UWSoundsDat.MusicName"/>); null when it is missing or unreadable.</summary>
    public UWXmi GetMusic(int piFileNumber, UWXmiVersion peVersion)
    {
        if (piFileNumber < 0)
            return null;
        string lsName = UWSoundsDat.MusicName(Game, piFileNumber, peVersion == UWXmiVersion.Mt32) + ".XMI";
        if (mOMusic.TryGetValue(lsName, out UWXmi lOKnown))
            return lOKnown;
        UWXmi lOMusic = null;
        string lsPath = FindFile(lsName);
        try
        {
            if (lsPath != null)
                lOMusic = UWXmi.Load(lsPath);
        }
        catch (InvalidDataException)
        {
            lOMusic = null;
        }
        // A missing file is kept as null too, so it is not looked for again.
        mOMusic[lsName] = lOMusic;
        return lOMusic;
    }

    /// <summary>The second game's digital voice for an effect (SPnn.VOC, UWnn.VOC); null for the
    /// first game, which has none. A missing file gives a voice that is not loaded.</summary>
    public Voc GetEffectVoc(int piEffect)
    {
        if (Game != UWGame.Uw2 || piEffect < 0)
            return null;
        if (!mOVocs.TryGetValue(piEffect, out Voc lOVoc))
        {
            string lsPath = FindFile(UWSoundsDat.Uw2VocName(piEffect) + ".VOC");
            lOVoc = lsPath != null ? Voc.Read(File.ReadAllBytes(lsPath)) : new Voc(null, 0);
            mOVocs[piEffect] = lOVoc;
        }
        return lOVoc;
    }

    /// <summary>A file of the SOUND folder by its name in any case, or null.</summary>
    public string FindFile(string psName)
    {
        if (Folder == null)
            return null;
        string lsExact = Path.Combine(Folder, psName);
        if (File.Exists(lsExact))
            return lsExact;
        foreach (string lsFile in Directory.GetFiles(Folder))
            if (string.Equals(Path.GetFileName(lsFile), psName, StringComparison.OrdinalIgnoreCase))
                return lsFile;
        return null;
    }

    private string fFirstOfExtension(string psExtension)
    {
        if (Folder == null)
            return null;
        string[] lsFiles = Directory.GetFiles(Folder);
        Array.Sort(lsFiles, StringComparer.OrdinalIgnoreCase);
        foreach (string lsFile in lsFiles)
            if (string.Equals(Path.GetExtension(lsFile), psExtension, StringComparison.OrdinalIgnoreCase))
                return lsFile;
        return null;
    }

    /// <summary>SOUND beside the data folder (in the game folder), in any case.</summary>
    private static string fFindFolder(string psDataPath)
    {
        if (string.IsNullOrEmpty(psDataPath))
            return null;
        string lsGame = Path.GetDirectoryName(psDataPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        if (string.IsNullOrEmpty(lsGame) || !Directory.Exists(lsGame))
            return null;
        foreach (string lsFolder in Directory.GetDirectories(lsGame))
            if (string.Equals(Path.GetFileName(lsFolder), FolderName, StringComparison.OrdinalIgnoreCase))
                return lsFolder;
        return null;
    }

    /// <summary>A synthesized effect: a note of a patch, its velocity, and how long it is held
    /// in ticks of 1/120 second.</summary>
    public sealed class Effect
    {
        public readonly int Patch;
        public readonly int Note;
        public readonly int Velocity;
        public readonly int Length;

        public Effect(int piPatch, int piNote, int piVelocity, int piLength)
        {
            Patch = piPatch;
            Note = piNote;
            Velocity = piVelocity;
            Length = piLength;
        }
    }

    /// <summary>
    /// A digital voice from a Creative Voice File: its samples (-1 to 1, mono) and rate.
    /// </summary>
    public sealed class Voc
    {
        private const string Signature = "Creative Voice File\x1A";

        public Voc(float[] pafSamples, int piSampleRate)
        {
            Samples = pafSamples;
            SampleRate = piSampleRate;
        }

        public float[] Samples { get; }
        public int SampleRate { get; }
        public bool IsLoaded => Samples != null && Samples.Length > 0 && SampleRate > 0;

        /// <summary>Reads the sound blocks (8-bit, and 16-bit in the newer block), silence
        /// included; anything that is no voice file gives a voice that is not loaded.</summary>
        public static Voc Read(byte[] py)
        {
            if (py == null || py.Length < 26 || Encoding.ASCII.GetString(py, 0, 20) != Signature)
                return new Voc(null, 0);
            List<float> lOSamples = new List<float>();
            int liRate = 0;
            int liAt = BitConverter.ToUInt16(py, 20);
            while (liAt + 4 <= py.Length && py[liAt] != 0)
            {
                int liType = py[liAt];
                int liSize = py[liAt + 1] | py[liAt + 2] << 8 | py[liAt + 3] << 16;
                int liData = liAt + 4;
                int liEnd = Math.Min(py.Length, liData + liSize);
                if (liType == 1 && liSize >= 2)
                {
                    // The rate is kept as a divisor: 1000000 / (256 - divisor). Only unsigned
                    // 8-bit samples are plain PCM.
                    liRate = 1000000 / (256 - py[liData]);
                    if (py[liData + 1] == 0)
                        fAdd8(py, liData + 2, liEnd, lOSamples);
                }
                else if (liType == 2)
                {
                    fAdd8(py, liData, liEnd, lOSamples);
                }
                else if (liType == 3 && liSize >= 3)
                {
                    int liLength = BitConverter.ToUInt16(py, liData) + 1;
                    if (liRate == 0)
                        liRate = 1000000 / (256 - py[liData + 2]);
                    for (int i = 0; i < liLength; i++)
                        lOSamples.Add(0f);
                }
                else if (liType == 9 && liSize >= 12)
                {
                    liRate = BitConverter.ToInt32(py, liData);
                    int liBits = py[liData + 4];
                    int liChannels = py[liData + 5];
                    // Mono PCM only: 8-bit unsigned or 16-bit signed.
                    if (liChannels == 1 && liBits == 8)
                        fAdd8(py, liData + 12, liEnd, lOSamples);
                    else if (liChannels == 1 && liBits == 16)
                        for (int i = liData + 12; i + 1 < liEnd; i += 2)
                            lOSamples.Add(BitConverter.ToInt16(py, i) / 32768f);
                }
                liAt = liData + liSize;
            }
            return new Voc(lOSamples.ToArray(), liRate);
        }

        private static void fAdd8(byte[] py, int piFrom, int piEnd, List<float> pOSamples)
        {
            for (int i = piFrom; i < piEnd; i++)
                pOSamples.Add((py[i] - 128) / 128f);
        }
    }
}
