namespace UWDataImport.Audio;

/// <summary>
/// Takes MIDI channel events: a status byte with its channel, and up to two data bytes.
/// </summary>
public interface IUWMidiDriver
{
    void Handle(int piStatus, int piData1, int piData2);

    /// <summary>Every sounding note is released.</summary>
    void AllNotesOff();

    /// <summary>Programs, controllers and voices go back to their power-on state.</summary>
    void Reset();
}

/// <summary>
/// A MIDI driver that is its own synthesizer: it renders what it was told into samples.
/// </summary>
public interface IUWRenderingMidiDriver : IUWMidiDriver
{
    /// <summary>Writes piCount samples to each channel; a null right channel gives mono.</summary>
    void Render(float[] pfLeft, float[] pfRight, int piCount);
}
