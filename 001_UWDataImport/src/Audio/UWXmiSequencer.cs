using System;

namespace UWDataImport.Audio;

/// <summary>
/// Plays a sequence against a sample clock: each call advances the clock and hands the driver
/// every event that falls due within the samples advanced.
/// </summary>
public sealed class UWXmiSequencer
{
    private readonly UWXmi.Sequence mOSequence;
    private readonly int miSampleRate;
    private readonly long mlLengthSamples;
    private long mlSample;
    private long mlLoopStart;
    private int miNext;

    public UWXmiSequencer(UWXmi.Sequence pOSequence, int piSampleRate)
    {
        mOSequence = pOSequence ?? throw new ArgumentNullException(nameof(pOSequence));
        miSampleRate = piSampleRate;
        mlLengthSamples = fSampleOf(pOSequence.LengthTicks);
    }

    /// <summary>Whether the song starts again once it has played to its end.</summary>
    public bool Loop { get; set; }

    /// <summary>Whether every event was handed on and the song's length has passed; never while
    /// looping a song that has a length.</summary>
    public bool IsFinished => miNext >= mOSequence.Events.Count && mlSample >= mlLoopStart + mlLengthSamples
                              && (!Loop || mlLengthSamples == 0);

    /// <summary>The samples played so far.</summary>
    public long Position => mlSample;

    public void Advance(int piSamples, IUWMidiDriver pIDriver)
    {
        long llUntil = mlSample + piSamples;
        while (true)
        {
            while (miNext < mOSequence.Events.Count)
            {
                UWXmi.Event lOEvent = mOSequence.Events[miNext];
                if (mlLoopStart + fSampleOf(lOEvent.Tick) >= llUntil)
                    break;
                pIDriver.Handle(lOEvent.Status, lOEvent.Data1, lOEvent.Data2);
                miNext++;
            }
            // A looped song starts again where its length ends, within the same advance if due.
            if (!Loop || mlLengthSamples == 0 || miNext < mOSequence.Events.Count
                || mlLoopStart + mlLengthSamples >= llUntil)
                break;
            mlLoopStart += mlLengthSamples;
            miNext = 0;
        }
        mlSample = llUntil;
    }

    private long fSampleOf(int piTick)
    {
        return (long)piTick * miSampleRate / UWXmi.TicksPerSecond;
    }
}
