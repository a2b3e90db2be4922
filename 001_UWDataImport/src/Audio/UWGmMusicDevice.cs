using System;
using MeltySynth;

namespace UWDataImport.Audio;

/// <summary>
/// General MIDI: the Roland version of the music played on a SoundFont (SF2) whose presets stand
/// in for the module's instruments, through the MeltySynth synthesizer.
/// </summary>
public sealed class UWGmMusicDevice : UWSynthMusicDevice
{
    private readonly SoundFontSynth mOSynth;

    /// <summary>Reads the soundfont; a file that is missing or no soundfont throws, and so does a
    /// rate the synthesizer cannot play at.</summary>
    public UWGmMusicDevice(string psSoundFontPath, int piOutputRate)
    {
        mOSynth = new SoundFontSynth(new Synthesizer(psSoundFontPath, piOutputRate));
        SampleRate = piOutputRate;
    }

    protected override IUWRenderingMidiDriver Synth => mOSynth;

    public override string Name => "General MIDI";

    public override int SampleRate { get; }

    /// <summary>The device's MIDI events handed to the synthesizer, and its output rendered.</summary>
    private sealed class SoundFontSynth : IUWRenderingMidiDriver
    {
        private const int HoldPedal = 64;

        private readonly Synthesizer mOSynth;
        // The right half of a mono render, mixed into the left.
        private float[] mafRight = Array.Empty<float>();

        public SoundFontSynth(Synthesizer pOSynth)
        {
            mOSynth = pOSynth;
        }

        public void Handle(int piStatus, int piData1, int piData2)
        {
            mOSynth.ProcessMidiMessage(piStatus & 0x0F, piStatus & 0xF0, piData1, piData2);
        }

        public void AllNotesOff()
        {
            // A held pedal would keep the notes sounding; it is let go first.
            for (int i = 0; i < mOSynth.ChannelCount; i++)
                mOSynth.ProcessMidiMessage(i, 0xB0, HoldPedal, 0);
            mOSynth.NoteOffAll(false);
        }

        public void Reset()
        {
            mOSynth.Reset();
        }

        public void Render(float[] pfLeft, float[] pfRight, int piCount)
        {
            if (pfRight != null)
            {
                mOSynth.Render(pfLeft.AsSpan(0, piCount), pfRight.AsSpan(0, piCount));
                return;
            }
            if (mafRight.Length < piCount)
                mafRight = new float[piCount];
            mOSynth.Render(pfLeft.AsSpan(0, piCount), mafRight.AsSpan(0, piCount));
            for (int i = 0; i < piCount; i++)
                pfLeft[i] = (pfLeft[i] + mafRight[i]) * 0.5f;
        }
    }
}
