/*
 * Turns MIDI channel events into OPL2 register writes, one chip channel per sounding note. Handle
 * keeps each MIDI channel's program, bank, volume and bend. A note-on looks up a timbre, picks a
 * voice, writes the timbre's operator registers, then the levels and the pitch. Later volume and
 * bend events rewrite only the levels or pitch of voices already sounding on that channel. A
 * shared counter stamps each voice when it starts or is released, and that stamp decides which
 * voice the next note takes.
 */
using System;

namespace UWDataImport.Audio;

/// <summary>
/// Plays MIDI on the OPL2 chip: each note takes one of the nine FM channels with the timbre of
/// its MIDI channel's bank and program, its level scaled by velocity and channel volume, its pitch
/// bent by up to two semitones. MIDI channel 10 plays the percussion bank's timbre of each key.
/// </summary>
public sealed class UWAdlibMusicDriver : IUWMidiDriver
{
    private const int Voices = 9;
    private const int PercussionChannel = 9;
    private const int BankController = 114;

    /// <summary>
    /// Register offset of each chip channel's modulator operator; the carrier's registers sit three
    /// above it, as the 0x23, 0x43 and 0xE3 writes show.
    /// </summary>
    private static readonly int[] msaOperatorOffset = { 0, 1, 2, 8, 9, 10, 16, 17, 18 };

    // The voice for programs the bank lacks: a plain sustained tone.
    private static readonly UWAdlibBank.Timbre msOPlainTimbre =
        new UWAdlibBank.Timbre(0, new int[] { 0x01, 0x1C, 0xF2, 0x53, 0 }, 0x06, new int[] { 0x21, 0x00, 0xF2, 0x53, 0 });

    private readonly UWOpl2 mOChip;
    private readonly UWAdlibBank mOBank;
    private readonly int[] maiProgram = new int[16];
    private readonly int[] maiBank = new int[16];
    private readonly int[] maiVolume = new int[16];
    private readonly int[] maiBend = new int[16];
    private readonly Voice[] maVoices = new Voice[Voices];
    /// <summary>
    /// Stamp counter, raised on every note-on and release; a lower Since means an older event.
    /// </summary>
    private long mlClock;

    public UWAdlibMusicDriver(UWOpl2 pOChip, UWAdlibBank pOBank)
    {
        mOChip = pOChip;
        // With no library, every melodic note uses the plain timbre and every percussion key stays
        // silent.
        mOBank = pOBank ?? new UWAdlibBank();
        for (int i = 0; i < Voices; i++)
            maVoices[i] = new Voice();
        Reset();
    }

    public void Handle(int piStatus, int piData1, int piData2)
    {
        int liChannel = piStatus & 0x0F;
        switch (piStatus & 0xF0)
        {
            case 0x80:
                fNoteOff(liChannel, piData1);
                break;
            case 0x90:
                // By MIDI convention, a note-on with velocity 0 is a note-off.
                if (piData2 == 0)
                    fNoteOff(liChannel, piData1);
                else
                    fNoteOn(liChannel, piData1, piData2);
                break;
            case 0xB0:
                fController(liChannel, piData1, piData2);
                break;
            case 0xC0:
                maiProgram[liChannel] = piData1;
                break;
            case 0xE0:
                // 14-bit bend with 8192 as centre; sounding voices on the channel are retuned now,
                // and later notes pick it up in fSetPitch.
                maiBend[liChannel] = piData1 | piData2 << 7;
                foreach (Voice lOVoice in maVoices)
                    if (lOVoice.Channel == liChannel && lOVoice.KeyOn)
                        fSetPitch(lOVoice);
                break;
        }
    }

    public void AllNotesOff()
    {
        foreach (Voice lOVoice in maVoices)
            if (lOVoice.KeyOn)
                fRelease(lOVoice);
    }

    public void Reset()
    {
        mOChip.Reset();
        // Waveforms other than the sine need this bit.
        mOChip.Write(0x01, 0x20);
        for (int i = 0; i < 16; i++)
        {
            maiProgram[i] = 0;
            maiBank[i] = 0;
            maiVolume[i] = 127;
            maiBend[i] = 8192;
        }
        for (int i = 0; i < Voices; i++)
        {
            // Index ties the voice to chip channel i for good; Channel -1 matches no MIDI channel,
            // so no event touches an unused voice.
            maVoices[i].Index = i;
            maVoices[i].Channel = -1;
            maVoices[i].KeyOn = false;
            maVoices[i].Since = 0;
        }
    }

    private void fController(int piChannel, int piController, int piValue)
    {
        switch (piController)
        {
            case 7:
                maiVolume[piChannel] = piValue;
                foreach (Voice lOVoice in maVoices)
                    if (lOVoice.Channel == piChannel && lOVoice.KeyOn)
                        fSetLevels(lOVoice);
                break;
            case BankController:
                maiBank[piChannel] = piValue;
                break;
            // Both controllers only key the channel's voices off; their envelopes still run down
            // at the release rate.
            case 120:
            case 123:
                foreach (Voice lOVoice in maVoices)
                    if (lOVoice.Channel == piChannel && lOVoice.KeyOn)
                        fRelease(lOVoice);
                break;
            // Volume and bend go back to their defaults, but program and bank are kept.
            case 121:
                maiVolume[piChannel] = 127;
                maiBend[piChannel] = 8192;
                break;
        }
    }

    private void fNoteOn(int piChannel, int piKey, int piVelocity)
    {
        UWAdlibBank.Timbre lOTimbre;
        int liNote = piKey;
        if (piChannel == PercussionChannel)
        {
            // A percussion timbre sounds at the note its transposition names; a key without one
            // stays silent.
            if (!mOBank.TryGet(UWAdlibBank.PercussionBank, piKey, out lOTimbre))
                return;
            liNote = lOTimbre.Transpose;
        }
        else
        {
            lOTimbre = mOBank.Find(maiBank[piChannel], maiProgram[piChannel]) ?? msOPlainTimbre;
            liNote = piKey + lOTimbre.Transpose;
        }
        Voice lOVoice = fTakeVoice();
        // A stolen voice is keyed off first because the chip restarts the attack only when the key
        // bit goes from off to on, which fSetPitch then writes.
        if (lOVoice.KeyOn)
            fRelease(lOVoice);
        lOVoice.Channel = piChannel;
        // Key stays untransposed so that note-offs match what the song sent; Note is the
        // transposed pitch.
        lOVoice.Key = piKey;
        lOVoice.Note = Math.Clamp(liNote, 0, 127);
        lOVoice.Velocity = piVelocity;
        lOVoice.Timbre = lOTimbre;
        lOVoice.Since = ++mlClock;

        int liOffset = msaOperatorOffset[lOVoice.Index];
        mOChip.Write(0x20 + liOffset, lOTimbre.ModulatorCharacter);
        mOChip.Write(0x60 + liOffset, lOTimbre.ModulatorAttackDecay);
        mOChip.Write(0x80 + liOffset, lOTimbre.ModulatorSustainRelease);
        mOChip.Write(0xE0 + liOffset, lOTimbre.ModulatorWave);
        mOChip.Write(0x23 + liOffset, lOTimbre.CarrierCharacter);
        mOChip.Write(0x63 + liOffset, lOTimbre.CarrierAttackDecay);
        mOChip.Write(0x83 + liOffset, lOTimbre.CarrierSustainRelease);
        mOChip.Write(0xE3 + liOffset, lOTimbre.CarrierWave);
        mOChip.Write(0xC0 + lOVoice.Index, lOTimbre.FeedbackConnection);
        // Levels are set before KeyOn is marked, and KeyOn before fSetPitch, because fSetPitch
        // writes the key-on bit from KeyOn.
        fSetLevels(lOVoice);
        lOVoice.KeyOn = true;
        fSetPitch(lOVoice);
    }

    private void fNoteOff(int piChannel, int piKey)
    {
        foreach (Voice lOVoice in maVoices)
            if (lOVoice.KeyOn && lOVoice.Channel == piChannel && lOVoice.Key == piKey)
                fRelease(lOVoice);
    }

    /// <summary>A free voice, the one released longest ago first; else the oldest sounding one.</summary>
    private Voice fTakeVoice()
    {
        Voice lOBest = null;
        foreach (Voice lOVoice in maVoices)
            if (!lOVoice.KeyOn && (lOBest == null || lOVoice.Since < lOBest.Since))
                lOBest = lOVoice;
        if (lOBest != null)
            return lOBest;
        // When no voice is free, the one that started longest ago is taken; with nine voices this
        // never returns null.
        foreach (Voice lOVoice in maVoices)
            if (lOBest == null || lOVoice.Since < lOBest.Since)
                lOBest = lOVoice;
        return lOBest;
    }

    private void fRelease(Voice pOVoice)
    {
        pOVoice.KeyOn = false;
        pOVoice.Since = ++mlClock;
        // Only the key-on bit is cleared from the read-back value, so block and frequency number
        // stay and the release sounds at the note's pitch.
        mOChip.Write(0xB0 + pOVoice.Index, mOChip.ReadRegister(0xB0 + pOVoice.Index) & ~0x20);
    }

    /// <summary>The operators' total levels: what sounds (the carrier, and the modulator when
    /// both are heard) is scaled by velocity and channel volume.</summary>
    private void fSetLevels(Voice pOVoice)
    {
        UWAdlibBank.Timbre lOTimbre = pOVoice.Timbre;
        int liScale = pOVoice.Velocity * maiVolume[pOVoice.Channel];
        int liOffset = msaOperatorOffset[pOVoice.Index];
        // With the connection bit set, both operators are heard; otherwise the modulator only
        // shapes the carrier's tone, so its level keeps the timbre's value.
        bool lbAdditive = (lOTimbre.FeedbackConnection & 1) != 0;
        mOChip.Write(0x40 + liOffset, lbAdditive ? fScaled(lOTimbre.ModulatorLevel, liScale) : lOTimbre.ModulatorLevel);
        mOChip.Write(0x43 + liOffset, fScaled(lOTimbre.CarrierLevel, liScale));
    }

    private static int fScaled(int piLevelRegister, int piScale)
    {
        // The low six bits are attenuation, with 0 loudest; loudness is scaled by velocity times
        // volume over 127*127, and the top two key-scale bits are kept. Example: level 0x10,
        // velocity 64 and volume 127 give loudness 47*8128/16129 = 23, so attenuation 40 and value
        // 0x28.
        int liLoudness = (63 - (piLevelRegister & 0x3F)) * piScale / (127 * 127);
        return (piLevelRegister & 0xC0) | (63 - liLoudness);
    }

    private void fSetPitch(Voice pOVoice)
    {
        // Semitones from A4 (note 69); a bend from 0 to 16383 adds from -2 to just under +2
        // semitones.
        double ldSemitones = pOVoice.Note - 69 + (maiBend[pOVoice.Channel] - 8192) / 4096.0;
        double ldHertz = 440.0 * Math.Pow(2, ldSemitones / 12);
        int liBlock = 0;
        // Hz * 2^(20-block) / the chip's rate undoes the chip's fnum*2^block/2^20 cycles per
        // sample; the block rises until the number fits ten bits. Example: note 69, unbent, gives
        // 9280, 4640, 2320, 1160, then 580 at block 4.
        int liNumber = (int)Math.Round(ldHertz * (1 << 20) / UWOpl2.SampleRate);
        while (liNumber > 1023 && liBlock < 7)
        {
            liBlock++;
            liNumber = (int)Math.Round(ldHertz * (1 << (20 - liBlock)) / UWOpl2.SampleRate);
        }
        liNumber = Math.Min(liNumber, 1023);
        mOChip.Write(0xA0 + pOVoice.Index, liNumber & 0xFF);
        // For note 69 this writes 0x44 to A0 and 0x32 to B0: key bit 0x20, block 4 in bits 2-4,
        // and the number's top two bits.
        mOChip.Write(0xB0 + pOVoice.Index, (pOVoice.KeyOn ? 0x20 : 0) | liBlock << 2 | liNumber >> 8);
    }

    private sealed class Voice
    {
        public int Index;
        public int Channel;
        public int Key;
        public int Note;
        public int Velocity;
        public bool KeyOn;
        /// <summary>
        /// Stamp of the voice's last note-on or release, compared by fTakeVoice.
        /// </summary>
        public long Since;
        public UWAdlibBank.Timbre Timbre;
    }
}
