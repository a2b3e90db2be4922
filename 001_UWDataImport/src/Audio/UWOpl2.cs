using System;

namespace UWDataImport.Audio;

/// <summary>
/// The AdLib card's FM chip (OPL2) in software: nine two-operator channels, four waveforms,
/// envelopes, key scaling, tremolo and vibrato, written to through its registers and clocked one
/// sample at a time at its native rate. The rhythm mode is not emulated.
/// </summary>
public sealed class UWOpl2
{
    public const int SampleRate = 49716;

    // Attenuation in steps of 0.1875 dB: 512 steps make 96 dB, where the chip falls silent.
    private const int Silent = 511;
    private const float StepsPerOctave = 32f;
    // A full operator gives this much; nine together still fit 16 bits once clipped.
    private const float OperatorLevel = 4096f;

    // Each channel's modulator operator (register offsets 0-2, 8-10, 16-18); its carrier is three on.
    private static readonly int[] msaChannelSlot = { 0, 1, 2, 6, 7, 8, 12, 13, 14 };
    private static readonly float[] msafMultiple = { 0.5f, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 10, 12, 12, 15, 15 };
    // Key scale attenuation of the top octave in dB, by the top four bits of the frequency number.
    private static readonly float[] msafKeyScale =
        { 0f, 9f, 12f, 13.875f, 15f, 16.125f, 16.875f, 17.625f, 18f, 18.75f, 19.125f, 19.5f, 19.875f, 20.25f, 20.625f, 21f };
    // The register's two KSL bits: off, 3, 1.5 and 6 dB an octave, as parts of the table's 6.
    private static readonly float[] msafKeyScaleShare = { 0f, 0.5f, 0.25f, 1f };

    private readonly Operator[] maOperators = new Operator[18];
    private readonly Channel[] maChannels = new Channel[9];
    private readonly byte[] mayRegisters = new byte[256];
    private double mdLfoTime;

    public UWOpl2()
    {
        for (int i = 0; i < maOperators.Length; i++)
            maOperators[i] = new Operator();
        for (int i = 0; i < maChannels.Length; i++)
            maChannels[i] = new Channel();
        Reset();
    }

    public void Reset()
    {
        Array.Clear(mayRegisters, 0, mayRegisters.Length);
        foreach (Operator lOOperator in maOperators)
            lOOperator.Clear();
        foreach (Channel lOChannel in maChannels)
            lOChannel.Clear();
        mdLfoTime = 0;
    }

    public int ReadRegister(int piRegister) => mayRegisters[piRegister & 0xFF];

    public void Write(int piRegister, int piValue)
    {
        piRegister &= 0xFF;
        piValue &= 0xFF;
        mayRegisters[piRegister] = (byte)piValue;
        int liGroup = piRegister & 0xE0;
        if (liGroup >= 0x20 && liGroup <= 0x80 || liGroup == 0xE0)
        {
            int liSlot = fSlotOf(piRegister & 0x1F);
            if (liSlot < 0)
                return;
            Operator lOOperator = maOperators[liSlot];
            switch (liGroup)
            {
                case 0x20:
                    lOOperator.Tremolo = (piValue & 0x80) != 0;
                    lOOperator.Vibrato = (piValue & 0x40) != 0;
                    lOOperator.Sustained = (piValue & 0x20) != 0;
                    lOOperator.KeyScaleRate = (piValue & 0x10) != 0;
                    lOOperator.Multiple = msafMultiple[piValue & 0x0F];
                    break;
                case 0x40:
                    lOOperator.KeyScaleLevel = piValue >> 6;
                    lOOperator.TotalLevel = piValue & 0x3F;
                    break;
                case 0x60:
                    lOOperator.AttackRate = piValue >> 4;
                    lOOperator.DecayRate = piValue & 0x0F;
                    break;
                case 0x80:
                    int liSustain = piValue >> 4;
                    // Each sustain step is 3 dB; the top one is silence.
                    lOOperator.SustainLevel = liSustain == 15 ? Silent : liSustain * 16;
                    lOOperator.ReleaseRate = piValue & 0x0F;
                    break;
                case 0xE0:
                    lOOperator.Waveform = piValue & 3;
                    break;
            }
            return;
        }
        int liChannel = piRegister & 0x0F;
        if (liChannel > 8)
            return;
        Channel lOChannel = maChannels[liChannel];
        switch (piRegister & 0xF0)
        {
            case 0xA0:
                lOChannel.FrequencyNumber = (lOChannel.FrequencyNumber & 0x300) | piValue;
                break;
            case 0xB0:
                lOChannel.FrequencyNumber = (lOChannel.FrequencyNumber & 0xFF) | (piValue & 3) << 8;
                lOChannel.Block = (piValue >> 2) & 7;
                bool lbKeyOn = (piValue & 0x20) != 0;
                if (lbKeyOn != lOChannel.KeyOn)
                {
                    lOChannel.KeyOn = lbKeyOn;
                    fKey(maOperators[msaChannelSlot[liChannel]], lbKeyOn);
                    fKey(maOperators[msaChannelSlot[liChannel] + 3], lbKeyOn);
                }
                break;
            case 0xC0:
                lOChannel.Feedback = (piValue >> 1) & 7;
                lOChannel.Additive = (piValue & 1) != 0;
                break;
        }
    }

    /// <summary>The next output sample, as a signed 16-bit value.</summary>
    public int GenerateSample()
    {
        mdLfoTime += 1.0 / SampleRate;
        int liDepth = mayRegisters[0xBD];
        // Tremolo swings 1 dB (4.8 dB with the deep bit) at 3.7 Hz; vibrato 7 (14) cents at 6.1 Hz.
        float lfTremolo = (float)((1 - Math.Cos(2 * Math.PI * 3.7 * mdLfoTime)) / 2) * ((liDepth & 0x80) != 0 ? 4.8f : 1f) / 0.1875f;
        float lfVibrato = (float)Math.Pow(2, Math.Sin(2 * Math.PI * 6.1 * mdLfoTime) * ((liDepth & 0x40) != 0 ? 14 : 7) / 1200.0);
        bool lbWaveforms = (mayRegisters[0x01] & 0x20) != 0;

        float lfSum = 0f;
        for (int liChannel = 0; liChannel < 9; liChannel++)
        {
            Channel lOChannel = maChannels[liChannel];
            Operator lOModulator = maOperators[msaChannelSlot[liChannel]];
            Operator lOCarrier = maOperators[msaChannelSlot[liChannel] + 3];
            if (lOModulator.Stage == EnvelopeStage.Off && lOCarrier.Stage == EnvelopeStage.Off)
                continue;
            // The channel's frequency in cycles a sample: fnum * 2^block / 2^20.
            double ldBase = (double)(lOChannel.FrequencyNumber << lOChannel.Block) / (1 << 20);
            int liKeyCode = lOChannel.Block << 1 | (lOChannel.FrequencyNumber >> 9);
            float lfKeyScaleDb = Math.Max(0f, msafKeyScale[lOChannel.FrequencyNumber >> 6] - 6f * (7 - lOChannel.Block));

            float lfFeedback = lOChannel.Feedback == 0 ? 0f
                : (lOChannel.LastOut0 + lOChannel.LastOut1) / 2f * (1 << (lOChannel.Feedback - 1)) / 32f;
            float lfModulator = fOperator(lOModulator, ldBase, liKeyCode, lfKeyScaleDb, lfTremolo, lfVibrato, lfFeedback, lbWaveforms);
            lOChannel.LastOut1 = lOChannel.LastOut0;
            lOChannel.LastOut0 = lfModulator;
            if (lOChannel.Additive)
            {
                lfSum += lfModulator + fOperator(lOCarrier, ldBase, liKeyCode, lfKeyScaleDb, lfTremolo, lfVibrato, 0f, lbWaveforms);
            }
            else
            {
                // The modulator's full swing moves the carrier's phase by two cycles.
                lfSum += fOperator(lOCarrier, ldBase, liKeyCode, lfKeyScaleDb, lfTremolo, lfVibrato, lfModulator * 2f, lbWaveforms);
            }
        }
        int liOut = (int)(lfSum * OperatorLevel);
        return liOut > 32767 ? 32767 : liOut < -32768 ? -32768 : liOut;
    }

    /// <summary>One operator's output for this sample, -1 to 1, its envelope stepped.</summary>
    private static float fOperator(Operator pO, double pdBase, int piKeyCode, float pfKeyScaleDb,
                                   float pfTremolo, float pfVibrato, float pfPhaseOffset, bool pbWaveforms)
    {
        fStepEnvelope(pO, piKeyCode);
        double ldStep = pdBase * pO.Multiple * (pO.Vibrato ? pfVibrato : 1f);
        pO.Phase = (pO.Phase + ldStep) % 1.0;
        if (pO.Stage == EnvelopeStage.Off)
            return 0f;
        float lfAttenuation = pO.Envelope + pO.TotalLevel * 4 + pfKeyScaleDb * msafKeyScaleShare[pO.KeyScaleLevel] / 0.1875f
                              + (pO.Tremolo ? pfTremolo : 0f);
        if (lfAttenuation >= Silent)
            return 0f;
        double ldPhase = pO.Phase + pfPhaseOffset;
        ldPhase -= Math.Floor(ldPhase);
        double ldWave = Math.Sin(2 * Math.PI * ldPhase);
        switch (pbWaveforms ? pO.Waveform : 0)
        {
            case 1:
                ldWave = ldWave < 0 ? 0 : ldWave;
                break;
            case 2:
                ldWave = Math.Abs(ldWave);
                break;
            case 3:
                // The rising quarters alone, rectified.
                ldWave = (ldPhase % 0.5) < 0.25 ? Math.Abs(ldWave) : 0;
                break;
        }
        return (float)(ldWave * Math.Pow(2, -lfAttenuation / StepsPerOctave));
    }

    private static void fKey(Operator pO, bool pbOn)
    {
        if (pbOn)
        {
            pO.Stage = EnvelopeStage.Attack;
            pO.Phase = 0;
        }
        else if (pO.Stage != EnvelopeStage.Off)
        {
            pO.Stage = EnvelopeStage.Release;
        }
    }

    private static void fStepEnvelope(Operator pO, int piKeyCode)
    {
        int liScale = pO.KeyScaleRate ? piKeyCode : piKeyCode >> 2;
        switch (pO.Stage)
        {
            case EnvelopeStage.Attack:
                if (pO.AttackRate == 0)
                    return;
                int liAttack = Math.Min(63, pO.AttackRate * 4 + liScale);
                // Rates 60 and above attack at once; the others close in exponentially.
                if (liAttack >= 60)
                    pO.Envelope = 0f;
                else
                    pO.Envelope -= (pO.Envelope + 16f) * fAttackShare(liAttack);
                if (pO.Envelope <= 0f)
                {
                    pO.Envelope = 0f;
                    pO.Stage = EnvelopeStage.Decay;
                }
                return;
            case EnvelopeStage.Decay:
                pO.Envelope += fLinearStep(pO, pO.DecayRate, liScale);
                if (pO.Envelope >= pO.SustainLevel)
                {
                    pO.Envelope = pO.SustainLevel;
                    // A sustained sound holds its level until the key is let go; a percussive
                    // one goes on at its release rate.
                    pO.Stage = pO.Sustained ? EnvelopeStage.Sustain : EnvelopeStage.Release;
                }
                return;
            case EnvelopeStage.Sustain:
                if (!pO.Sustained)
                    pO.Stage = EnvelopeStage.Release;
                return;
            case EnvelopeStage.Release:
                pO.Envelope += fLinearStep(pO, pO.ReleaseRate, liScale);
                if (pO.Envelope >= Silent)
                {
                    pO.Envelope = Silent;
                    pO.Stage = EnvelopeStage.Off;
                }
                return;
        }
    }

    /// <summary>Steps a sample for a decay or release rate: 96 dB take 39.28 s at rate 4, half as
    /// long for each four rate steps more.</summary>
    private static float fLinearStep(Operator pO, int piRate, int piScale)
    {
        if (piRate == 0)
            return 0f;
        int liRate = Math.Min(63, piRate * 4 + piScale);
        // The step is kept while the rate stays the same, which is nearly always.
        if (liRate != pO.StepRate)
        {
            double ldSeconds = 39.28 * Math.Pow(2, -(liRate - 4) / 4.0);
            pO.StepRate = liRate;
            pO.Step = (float)(Silent / (ldSeconds * SampleRate));
        }
        return pO.Step;
    }

    /// <summary>The share of the distance to full level an attack closes each sample: 2.826 s
    /// at rate 4 from silence, half as long for each four steps more.</summary>
    private static float fAttackShare(int piRate)
    {
        double ldSeconds = 2.826 * Math.Pow(2, -(piRate - 4) / 4.0);
        // Closing in exponentially, silence is left 96 dB behind after about seven time constants.
        return (float)(1 - Math.Exp(-7.0 / (ldSeconds * SampleRate)));
    }

    /// <summary>The operator slot an offset in the 0x20-0xF5 groups addresses, or -1 for the gaps.</summary>
    private static int fSlotOf(int piOffset)
    {
        if (piOffset > 0x15 || (piOffset & 7) > 5)
            return -1;
        return (piOffset >> 3) * 6 + (piOffset & 7);
    }

    private enum EnvelopeStage { Off, Attack, Decay, Sustain, Release }

    private sealed class Operator
    {
        public bool Tremolo, Vibrato, Sustained, KeyScaleRate;
        public float Multiple = 1f;
        public int KeyScaleLevel, TotalLevel, AttackRate, DecayRate, ReleaseRate, Waveform;
        public float SustainLevel;
        public EnvelopeStage Stage;
        public float Envelope = Silent;
        public double Phase;
        public int StepRate = -1;
        public float Step;

        public void Clear()
        {
            Tremolo = Vibrato = Sustained = KeyScaleRate = false;
            Multiple = 1f;
            KeyScaleLevel = TotalLevel = AttackRate = DecayRate = ReleaseRate = Waveform = 0;
            SustainLevel = 0f;
            Stage = EnvelopeStage.Off;
            Envelope = Silent;
            Phase = 0;
            StepRate = -1;
        }
    }

    private sealed class Channel
    {
        public int FrequencyNumber, Block, Feedback;
        public bool Additive, KeyOn;
        public float LastOut0, LastOut1;

        public void Clear()
        {
            FrequencyNumber = Block = Feedback = 0;
            Additive = KeyOn = false;
            LastOut0 = LastOut1 = 0f;
        }
    }
}
