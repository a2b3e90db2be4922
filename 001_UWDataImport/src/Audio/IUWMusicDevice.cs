using System;

namespace UWDataImport.Audio;

/// <summary>
/// One way of playing the music (AdLib, General MIDI, MT-32): it takes a song, plays it against
/// its own sample clock and renders it.
/// </summary>
public interface IUWMusicDevice : IDisposable
{
    string Name { get; }

    /// <summary>Which of the game's two music versions this device plays.</summary>
    UWXmiVersion XmiVersion { get; }

    int SampleRate { get; }

    float Gain { get; }

    bool IsPlaying { get; }

    void Prepare(UWXmi.Sequence pOSequence, bool pbLoop);

    void Render(float[] pfLeft, float[] pfRight, int piCount);

    /// <summary>A MIDI event sent straight to the device, beside the song.</summary>
    void Handle(int piStatus, int piData1, int piData2);

    void AllNotesOff();

    void Reset();

    void Stop();

    void OnDeviceSwitch();

    void ReleaseInstrumentChannel();
}

/// <summary>
/// The devices the user can choose, by the MusicDevice setting's value.
/// </summary>
public enum UWMusicDeviceId
{
    AdLib = 0,
    GeneralMidi = 1,
    Mt32 = 2
}

/// <summary>
/// The two versions of each piece: for the AdLib card, and for the Roland MT-32.
/// </summary>
public enum UWXmiVersion
{
    AdLib,
    Mt32
}
