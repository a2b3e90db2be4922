using System;

namespace UWDataImport.Audio;

/// <summary>
/// A music device that takes up an XMI sequence, advances it against its own sample clock and
/// passes every event to its driver.
/// </summary>
public abstract class UWMusicDevice : IUWMusicDevice, IUWMidiDriver, IDisposable
{
    protected UWXmiSequencer mOSequencer;

    protected abstract IUWMidiDriver Driver { get; }
    public abstract string Name { get; }
    public abstract UWXmiVersion XmiVersion { get; }
    public abstract int SampleRate { get; }

    public abstract void Render(float[] pfLeft, float[] pfRight, int piCount);

    /// <summary>The device's headroom, 1.0 unless the renderer attenuates its own output.</summary>
    public virtual float Gain => 1f;

    /// <summary>Whether a sequence is loaded and has not yet run to its end.</summary>
    public bool IsPlaying => mOSequencer is not null && !mOSequencer.IsFinished;

    public void Prepare(UWXmi.Sequence pOSequence, bool pbLoop)
    {
        // Each call builds a fresh sequencer, so a song always starts from its beginning. Its
        // clock runs at this device's SampleRate.
        mOSequencer = pOSequence == null ? null : new UWXmiSequencer(pOSequence, SampleRate) { Loop = pbLoop };
    }

    public void Handle(int piStatus, int piData1, int piData2) { Driver.Handle(piStatus, piData1, piData2); }

    public void AllNotesOff() { Driver.AllNotesOff(); }

    /// <summary>The renderer is reset; any prepared sequence is dropped until the next song brings
    /// one.</summary>
    public virtual void Reset()
    {
        // The sequence is dropped first, so no further event reaches the driver. Notes are
        // released before the driver reset.
        mOSequencer = null;
        Driver.AllNotesOff();
        Driver.Reset();
    }

    /// <summary>The played-out stop: the sequence is dropped and all notes released.</summary>
    public void Stop()
    {
        // Unlike Reset, the driver is not reset here.
        mOSequencer = null;
        Driver.AllNotesOff();
    }

    /// <summary>A device switch: the sequence is dropped and all notes released.</summary>
    public virtual void OnDeviceSwitch()
    {
        mOSequencer = null;
        Driver.AllNotesOff();
    }

    /// <summary>Nothing by default.</summary>
    public virtual void ReleaseInstrumentChannel() { }

    public virtual void Dispose() { }
}

/// <summary>
/// A <see cref="UWMusicDevice"/> whose renderer is its own <see cref="IUWRenderingMidiDriver"/>.
/// </summary>
public abstract class UWSynthMusicDevice : UWMusicDevice
{
    protected abstract IUWRenderingMidiDriver Synth { get; }

    protected override IUWMidiDriver Driver => Synth;

    public override UWXmiVersion XmiVersion => UWXmiVersion.Mt32;

    public override void Render(float[] pfLeft, float[] pfRight, int piCount)
    {
        // Every event due within these piCount samples is handed to the synth before any of the
        // block is rendered.
        if (mOSequencer is not null)
        {
            mOSequencer.Advance(piCount, Synth);
        }
        Synth.Render(pfLeft, pfRight, piCount);
    }
}

/// <summary>
/// The AdLib machine: an OPL2 chip driven through an AdLib music driver with a voice bank.
/// </summary>
public sealed class UWAdlibMusicDevice : UWMusicDevice
{
    private readonly UWOpl2 mOChip;
    private UWAdlibMusicDriver mODriver;

    public UWAdlibMusicDevice(UWAdlibBank pOBank)
    {
        mOChip = new UWOpl2();
        mODriver = new UWAdlibMusicDriver(mOChip, pOBank);
    }

    /// <summary>Switches the voice bank before a song. The chip is kept; any loaded sequence is
    /// dropped.</summary>
    public void UseBank(UWAdlibBank pOBank)
    {
        // A new bank starts with no song sounding.
        mOSequencer = null;
        // The chip and its state carry over; only the driver and its bank are new.
        mODriver = new UWAdlibMusicDriver(mOChip, pOBank);
    }

    protected override IUWMidiDriver Driver => mODriver;

    public override string Name => "AdLib";
    public override UWXmiVersion XmiVersion => UWXmiVersion.AdLib;
    /// <summary>The chip's native sample rate.</summary>
    public override int SampleRate => 49716;

    /// <summary>The next sample of the output: the sequencer advanced one sample's span through the
    /// driver, then the chip clocked.</summary>
    public int NextSample()
    {
        if (mOSequencer is not null)
        {
            // Stepping one sample at a time places each event on its exact sample.
            mOSequencer.Advance(1, mODriver);
        }
        return mOChip.GenerateSample();
    }

    public override void Render(float[] pfLeft, float[] pfRight, int piCount)
    {
        for (int i = 0; i < piCount; i++)
        {
            // A chip value of 16384 becomes 0.5, and -32768 becomes -1.0.
            float lfSample = NextSample() / 32768f;
            pfLeft[i] = lfSample;
            // A null right channel gives mono output; the left channel is always written.
            if (pfRight != null)
            {
                pfRight[i] = lfSample;
            }
        }
    }
}
