using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.Audio;

/// <summary>
/// The AdLib voices of a global timbre library (.AD): a directory of (patch, bank, offset)
/// entries ended by 0xFF 0xFF, and at each offset a timbre: its size word, a transposition and
/// the two operators' and the channel's register values.
/// </summary>
public sealed class UWAdlibBank
{
    /// <summary>The bank that holds the percussion timbres, one per key.</summary>
    public const int PercussionBank = 127;

    private readonly Dictionary<int, Timbre> mOTimbres = new Dictionary<int, Timbre>();

    /// <summary>An empty bank: every program sounds with the driver's plain voice.</summary>
    public UWAdlibBank() { }

    /// <summary>Reads a library; a directory entry outside the file throws InvalidDataException.</summary>
    public UWAdlibBank(byte[] pyFile)
    {
        if (pyFile == null)
            return;
        for (int liAt = 0; liAt + 2 <= pyFile.Length; liAt += 6)
        {
            int liPatch = pyFile[liAt];
            int liBank = pyFile[liAt + 1];
            if (liPatch == 0xFF && liBank == 0xFF)
                return;
            if (liAt + 6 > pyFile.Length)
                break;
            int liOffset = BitConverter.ToInt32(pyFile, liAt + 2);
            // A timbre is its size word and 12 bytes of values.
            if (liOffset < 0 || liOffset + 14 > pyFile.Length)
                throw new InvalidDataException("timbre " + liBank + ":" + liPatch + " lies outside the library");
            mOTimbres[liBank << 8 | liPatch] = new Timbre(pyFile, liOffset + 2);
        }
        throw new InvalidDataException("timbre library without its end mark");
    }

    public static UWAdlibBank Load(string psPath)
    {
        return new UWAdlibBank(File.ReadAllBytes(psPath));
    }

    public int Count => mOTimbres.Count;

    public bool TryGet(int piBank, int piPatch, out Timbre pOTimbre)
    {
        return mOTimbres.TryGetValue(piBank << 8 | piPatch, out pOTimbre);
    }

    /// <summary>The timbre of the bank and patch, else the patch of bank 0, else the patch in the
    /// lowest bank that has it; null when no bank does.</summary>
    public Timbre Find(int piBank, int piPatch)
    {
        if (TryGet(piBank, piPatch, out Timbre lOTimbre) || TryGet(0, piPatch, out lOTimbre))
            return lOTimbre;
        for (int liBank = 1; liBank < 256; liBank++)
            if (TryGet(liBank, piPatch, out lOTimbre))
                return lOTimbre;
        return null;
    }

    /// <summary>One voice: the register values for the modulator (operator 1), the carrier
    /// (operator 2) and the channel's feedback and connection.</summary>
    public sealed class Timbre
    {
        public readonly int Transpose;
        public readonly int ModulatorCharacter, ModulatorLevel, ModulatorAttackDecay, ModulatorSustainRelease, ModulatorWave;
        public readonly int FeedbackConnection;
        public readonly int CarrierCharacter, CarrierLevel, CarrierAttackDecay, CarrierSustainRelease, CarrierWave;

        public Timbre(int piTranspose, int[] paiModulator, int piFeedbackConnection, int[] paiCarrier)
        {
            Transpose = piTranspose;
            ModulatorCharacter = paiModulator[0];
            ModulatorLevel = paiModulator[1];
            ModulatorAttackDecay = paiModulator[2];
            ModulatorSustainRelease = paiModulator[3];
            ModulatorWave = paiModulator[4];
            FeedbackConnection = piFeedbackConnection;
            CarrierCharacter = paiCarrier[0];
            CarrierLevel = paiCarrier[1];
            CarrierAttackDecay = paiCarrier[2];
            CarrierSustainRelease = paiCarrier[3];
            CarrierWave = paiCarrier[4];
        }

        internal Timbre(byte[] py, int piAt)
            : this((sbyte)py[piAt],
                   new int[] { py[piAt + 1], py[piAt + 2], py[piAt + 3], py[piAt + 4], py[piAt + 5] },
                   py[piAt + 6],
                   new int[] { py[piAt + 7], py[piAt + 8], py[piAt + 9], py[piAt + 10], py[piAt + 11] })
        {
        }
    }
}
