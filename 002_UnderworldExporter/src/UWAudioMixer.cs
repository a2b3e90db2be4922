using System;
using System.Collections.Generic;
using System.IO;
using UnderworldRevisited;
using UnityEngine;
using UWDataImport;
using UWDataImport.Audio;
using UWDataImport.UWData;

/// <summary>
/// The playback behind UWAudioService: the chosen music device renders its song each frame into
/// a streamed clip, a second AdLib chip renders the synthesized effects, one source plays the
/// digital effects, and the user's recordings play in place of a piece when they are switched on.
/// </summary>
public sealed class UWAudioMixer : MonoBehaviour
{
    /// <summary>The General MIDI soundfont, shipped beside the player.</summary>
    public const string SoundFontName = "GeneralMidi.sf2";

    /// <summary>The MIDI channel instruments are played on, beside the song.</summary>
    public const int InstrumentChannel = 15;

    /// <summary>Effects take the AdLib's nine channels in turn.</summary>
    private const int EffectChannels = 9;

    /// <summary>Rendered ahead when a stream starts, so the clip never runs dry.</summary>
    private const float LeadSeconds = 0.1f;

    public static UWAudioMixer Instance { get; private set; }

    /// <summary>Makes the mixer once (it outlives scene loads) and hands it the game's sound files.</summary>
    public static void Ensure(DataImport pOData)
    {
        if (Instance == null)
        {
            GameObject lOObject = new GameObject("UW Audio Mixer");
            DontDestroyOnLoad(lOObject);
            Instance = lOObject.AddComponent<UWAudioMixer>();
        }
        Instance.fUse(pOData != null ? pOData.Sound : null);
    }

    public static string SoundFontPath => Path.Combine(Application.streamingAssetsPath, SoundFontName);

    public static bool IsGeneralMidiAvailable => File.Exists(SoundFontPath);

    /// <summary>The folder named in the settings, else MT32 in the user folder.</summary>
    public static string Mt32RomFolder
    {
        get
        {
            string lsPath = UWUserSettingsTable.Mt32RomPath.Read(UWUserSettings.Data);
            return string.IsNullOrEmpty(lsPath) ? UWUserFolder.Combine("MT32") : UWUserFolder.ResolvePath(lsPath);
        }
    }

    public static UWMt32MusicDriver.RomSet Mt32Roms => UWMusicDeviceSelector.GetMt32Roms(Mt32RomFolder);

    public static string Mt32Problem => UWMusicDeviceSelector.GetMt32Problem(Mt32RomFolder);

    /// <summary>Music in the chosen game's folder of the user folder (UW1/Music, UW2/Music).</summary>
    public static string RecordingFolder => Path.Combine(UWGameFolder.Under(UWUserFolder.Path, UWSettings.Game), UWMusicRecordings.FolderName);

    public static int RecordingCount => UWMusicRecordings.Count(RecordingFolder);

    private UWSound mOSound;
    private UWMusicDeviceSelector mOSelector;
    private UWAdlibMusicDevice mOEffects;
    private Stream mOMusicStream;
    private Stream mOEffectStream;
    private AudioSource mODigital;
    private UWMusicRecordingPlayer mORecordings;
    private UWMusicDeviceId meWanted = (UWMusicDeviceId)(-1);
    private int miPieceFile = -1;
    private int miPiece;
    private int miDigitalPriority;
    private float mfDigitalLevel;
    private int miNextEffectChannel;
    private long mlEffectClock;
    private int miNextHeld;
    private int miInstrumentProgram = -1;
    private readonly List<KeyValuePair<long, int>> mOEffectOffs = new List<KeyValuePair<long, int>>();
    // Held effects by their number, each with its channel and note.
    private readonly Dictionary<int, KeyValuePair<int, int>> mOHeld = new Dictionary<int, KeyValuePair<int, int>>();
    private readonly HashSet<string> mOMissingReported = new HashSet<string>();

    /// <summary>Whether the game's sound files are in and a device can play.</summary>
    public bool IsReady => mOSelector != null && mOSound != null;

    /// <summary>Whether a piece plays: on the device, or as a recording that loads or plays.</summary>
    public bool IsMusicPlaying => (mOSelector != null && mOSelector.CurrentDevice.IsPlaying) || (mORecordings != null && mORecordings.IsBusy);

    /// <summary>Goes up by one with each digital effect started.</summary>
    public int DigitalToken { get; private set; }

    private void Awake()
    {
        mORecordings = gameObject.AddComponent<UWMusicRecordingPlayer>();
        mODigital = gameObject.AddComponent<AudioSource>();
        mODigital.playOnAwake = false;
        mODigital.loop = false;
        mODigital.spatialBlend = 0f;
    }

    private void OnDestroy()
    {
        if (mOSelector != null)
        {
            mOSelector.Dispose();
        }
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void fUse(UWSound pOSound)
    {
        if (pOSound == mOSound)
        {
            return;
        }
        StopMusic();
        mOSound = pOSound;
        UWAdlibBank lOBank = pOSound != null ? pOSound.AdlibBank : new UWAdlibBank();
        if (mOSelector == null)
        {
            int liRate = AudioSettings.outputSampleRate;
            mOSelector = new UWMusicDeviceSelector(new UWAdlibMusicDevice(lOBank), liRate, SoundFontPath, () => Mt32RomFolder,
                (string psLine) => Debug.Log("[Music] " + psLine), (string psLine) => Debug.LogWarning("[Music] " + psLine));
            mOEffects = new UWAdlibMusicDevice(lOBank);
            mOEffectStream = new Stream(gameObject, "UW Effects", mOEffects.SampleRate, 1);
        }
        else
        {
            // The chips carry over from game to game; only the voices change.
            mOSelector.Adlib.UseBank(lOBank);
            mOEffects.UseBank(lOBank);
        }
        mOHeld.Clear();
        mOEffectOffs.Clear();
        fFollowDeviceSetting();
    }

    private void Update()
    {
        if (mOSelector == null)
        {
            return;
        }
        fFollowDeviceSetting();
        float lfSeconds = Time.unscaledDeltaTime;
        IUWMusicDevice lIDevice = mOSelector.CurrentDevice;

        mOMusicStream.Volume = UWUserSettings.MusicVolume * lIDevice.Gain;
        mORecordings.Volume = UWUserSettings.MusicVolume;
        mOMusicStream.Feed(lfSeconds, lIDevice.Render);

        mOEffectStream.Volume = UWUserSettings.SoundVolume;
        mOEffectStream.Feed(lfSeconds, fRenderEffects);
        mODigital.volume = mfDigitalLevel * UWUserSettings.SoundVolume;
    }

    /// <summary>Switches the device when the setting names another; a device that cannot be had
    /// leaves the AdLib playing.</summary>
    private void fFollowDeviceSetting()
    {
        UWMusicDeviceId leWanted = (UWMusicDeviceId)UWUserSettingsTable.MusicDevice.Read(UWUserSettings.Data);
        if (leWanted == meWanted && mOMusicStream != null)
        {
            return;
        }
        meWanted = leWanted;
        UWMusicDeviceId leGot = mOSelector.Resolve(leWanted);
        if (leGot == mOSelector.Current && mOMusicStream != null)
        {
            return;
        }
        mOSelector.CurrentDevice.OnDeviceSwitch();
        mOSelector.SetCurrent(leGot);
        IUWMusicDevice lIDevice = mOSelector.CurrentDevice;
        if (mOMusicStream == null)
        {
            mOMusicStream = new Stream(gameObject, "UW Music", lIDevice.SampleRate, 2);
        }
        else
        {
            mOMusicStream.Retune(lIDevice.SampleRate);
        }
        if (miInstrumentProgram >= 0)
        {
            lIDevice.Handle(0xC0 | InstrumentChannel, miInstrumentProgram, 0);
        }
        // A piece that played on the old device starts again on the new one.
        if (miPieceFile >= 0 && mOSound != null && !mORecordings.IsBusy)
        {
            fPlayOnDevice(mOSound, miPieceFile);
        }
    }

    /// <summary>Plays a music file once from its start: the user's recording of it when they are
    /// switched on and a mod did not change the piece, else the device's version.</summary>
    public void PlayPiece(UWSound pOSound, int piFileNumber)
    {
        StopMusic();
        if (pOSound == null || piFileNumber < 0 || mOSelector == null)
        {
            return;
        }
        miPieceFile = piFileNumber;
        int liPiece = miPiece;
        string lsRecording = fRecordingOf(pOSound, piFileNumber);
        if (lsRecording != null)
        {
            // A recording that cannot be read gives way to the device, unless another piece
            // started meanwhile.
            mORecordings.Play(lsRecording, () => { if (liPiece == miPiece) fPlayOnDevice(pOSound, piFileNumber); });
            return;
        }
        fPlayOnDevice(pOSound, piFileNumber);
    }

    public void StopMusic()
    {
        miPiece++;
        miPieceFile = -1;
        if (mORecordings != null)
        {
            mORecordings.Stop();
        }
        if (mOSelector != null)
        {
            mOSelector.CurrentDevice.Stop();
        }
    }

    private void fPlayOnDevice(UWSound pOSound, int piFileNumber)
    {
        IUWMusicDevice lIDevice = mOSelector.CurrentDevice;
        UWXmi lOMusic = pOSound.GetMusic(piFileNumber, lIDevice.XmiVersion);
        if (lOMusic == null)
        {
            string lsName = UWSoundsDat.MusicName(pOSound.Game, piFileNumber, lIDevice.XmiVersion == UWXmiVersion.Mt32);
            if (mOMissingReported.Add(lsName))
            {
                Debug.LogWarning("[Music] " + lsName + ".XMI is missing or unreadable in " + (pOSound.Folder ?? "the game (no SOUND folder)") + ".");
            }
            return;
        }
        lIDevice.Prepare(lOMusic.Sequences[0], false);
    }

    private string fRecordingOf(UWSound pOSound, int piFileNumber)
    {
        if (!UWUserSettingsTable.MusicRecordings.Read(UWUserSettings.Data))
        {
            return null;
        }
        string lsNumber = UWMusicSelector.FileDigits(piFileNumber);
        UWModGameFiles lOMods = UWMods.GameFiles(UWSettings.Game);
        if (UWMusicRecordings.IsChangedByMods(lOMods != null ? lOMods.Changed : null, pOSound.Game, lsNumber))
        {
            return null;
        }
        return UWMusicRecordings.Find(RecordingFolder, lsNumber);
    }

    // ------------------------------------------------------------------
    // Effects
    // ------------------------------------------------------------------

    /// <summary>A synthesized effect: its patch's note on the effects chip, held for its length.</summary>
    public void PlayEffect(UWSound.Effect pOEffect, int piVelocityOffset)
    {
        if (pOEffect == null || mOEffects == null || !UWUserSettings.SoundEnabled)
        {
            return;
        }
        int liChannel = fNoteOn(pOEffect, piVelocityOffset);
        // At least one tick, so a zero length still sounds.
        long llLength = Math.Max(1, pOEffect.Length) * (long)mOEffects.SampleRate / UWXmi.TicksPerSecond;
        mOEffectOffs.Add(new KeyValuePair<long, int>(mlEffectClock + llLength, liChannel << 8 | pOEffect.Note));
    }

    /// <summary>An effect held until it is stopped (the water loop); its number, for the stop.</summary>
    public int StartHeldEffect(UWSound.Effect pOEffect, int piVelocityOffset)
    {
        if (pOEffect == null || mOEffects == null)
        {
            return -1;
        }
        int liChannel = fNoteOn(pOEffect, piVelocityOffset);
        int liHeld = miNextHeld++;
        mOHeld[liHeld] = new KeyValuePair<int, int>(liChannel, pOEffect.Note);
        return liHeld;
    }

    public bool IsHeldEffectPlaying(int piHeld)
    {
        return mOHeld.ContainsKey(piHeld);
    }

    public void StopHeldEffect(int piHeld)
    {
        if (mOHeld.TryGetValue(piHeld, out KeyValuePair<int, int> lOHeld))
        {
            mOEffects.Handle(0x80 | lOHeld.Key, lOHeld.Value, 0);
            mOHeld.Remove(piHeld);
        }
    }

    /// <summary>The next effect channel that no held effect keeps: the patch, then the note.</summary>
    private int fNoteOn(UWSound.Effect pOEffect, int piVelocityOffset)
    {
        int liChannel = miNextEffectChannel;
        for (int i = 0; i < EffectChannels; i++)
        {
            liChannel = (miNextEffectChannel + i) % EffectChannels;
            if (!fIsHeld(liChannel))
            {
                break;
            }
        }
        miNextEffectChannel = (liChannel + 1) % EffectChannels;
        int liVelocity = Mathf.Clamp(pOEffect.Velocity + piVelocityOffset, 1, 127);
        mOEffects.Handle(0xC0 | liChannel, pOEffect.Patch, 0);
        mOEffects.Handle(0x90 | liChannel, pOEffect.Note, liVelocity);
        return liChannel;
    }

    private bool fIsHeld(int piChannel)
    {
        foreach (KeyValuePair<int, int> lOHeld in mOHeld.Values)
        {
            if (lOHeld.Key == piChannel)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>The effects chip for one block: the notes due to end first, then its samples.</summary>
    private void fRenderEffects(float[] pfLeft, float[] pfRight, int piCount)
    {
        for (int i = mOEffectOffs.Count - 1; i >= 0; i--)
        {
            if (mOEffectOffs[i].Key <= mlEffectClock)
            {
                mOEffects.Handle(0x80 | mOEffectOffs[i].Value >> 8, mOEffectOffs[i].Value & 0xFF, 0);
                mOEffectOffs.RemoveAt(i);
            }
        }
        mOEffects.Render(pfLeft, pfRight, piCount);
        mlEffectClock += piCount;
    }

    /// <summary>
    /// A digital effect at a level from 0 to 1. One plays at a time: a new one takes its place
    /// unless the one playing has the higher priority. True when it started.
    /// </summary>
    public bool PlayDigitalEffect(float[] pafSamples, int piSampleRate, float pfLevel, int piPriority)
    {
        if (!UWUserSettings.SoundEnabled || pafSamples == null || pafSamples.Length == 0 || piSampleRate <= 0)
        {
            return false;
        }
        if (mODigital.isPlaying && piPriority < miDigitalPriority)
        {
            return false;
        }
        AudioClip lOOld = mODigital.clip;
        mODigital.Stop();
        AudioClip lOClip = AudioClip.Create("UW Effect", pafSamples.Length, 1, piSampleRate, false);
        lOClip.SetData(pafSamples, 0);
        mODigital.clip = lOClip;
        if (lOOld != null)
        {
            Destroy(lOOld);
        }
        mfDigitalLevel = Mathf.Clamp01(pfLevel);
        mODigital.volume = mfDigitalLevel * UWUserSettings.SoundVolume;
        mODigital.Play();
        miDigitalPriority = piPriority;
        DigitalToken++;
        return true;
    }

    /// <summary>Sets the level of the digital effect the token started; false once another took
    /// its place or it has ended.</summary>
    public bool SetDigitalVolume(int piToken, float pfLevel)
    {
        if (piToken != DigitalToken || !mODigital.isPlaying)
        {
            return false;
        }
        mfDigitalLevel = Mathf.Clamp01(pfLevel);
        mODigital.volume = mfDigitalLevel * UWUserSettings.SoundVolume;
        return true;
    }

    // ------------------------------------------------------------------
    // Instruments, played on the music device's spare channel
    // ------------------------------------------------------------------

    public void BeginInstrument(int piProgram)
    {
        if (mOSelector == null)
        {
            return;
        }
        miInstrumentProgram = piProgram;
        IUWMusicDevice lIDevice = mOSelector.CurrentDevice;
        lIDevice.Handle(0xB0 | InstrumentChannel, 7, 127);
        lIDevice.Handle(0xC0 | InstrumentChannel, piProgram, 0);
    }

    public void PlayInstrumentNote(int piNote)
    {
        if (mOSelector != null && miInstrumentProgram >= 0)
        {
            mOSelector.CurrentDevice.Handle(0x90 | InstrumentChannel, piNote, 100);
        }
    }

    public void StopInstrumentNote(int piNote)
    {
        if (mOSelector != null && miInstrumentProgram >= 0)
        {
            mOSelector.CurrentDevice.Handle(0x80 | InstrumentChannel, piNote, 0);
        }
    }

    public void EndInstrument()
    {
        if (mOSelector == null || miInstrumentProgram < 0)
        {
            return;
        }
        miInstrumentProgram = -1;
        mOSelector.CurrentDevice.Handle(0xB0 | InstrumentChannel, 123, 0);
        mOSelector.CurrentDevice.ReleaseInstrumentChannel();
    }

    /// <summary>
    /// A looping clip written ahead of its playing: each frame, the samples for the time passed
    /// are rendered and set after the last ones.
    /// </summary>
    private sealed class Stream
    {
        private readonly AudioSource mOSource;
        private readonly string msName;
        private readonly int miChannels;
        private AudioClip mOClip;
        private int miRate;
        private int miWrite;
        private double mdOwed;
        private float[] mafLeft = new float[0], mafRight = new float[0];

        public Stream(GameObject pOOwner, string psName, int piRate, int piChannels)
        {
            msName = psName;
            miChannels = piChannels;
            mOSource = pOOwner.AddComponent<AudioSource>();
            mOSource.playOnAwake = false;
            mOSource.loop = true;
            mOSource.spatialBlend = 0f;
            Retune(piRate);
        }

        public float Volume
        {
            set { mOSource.volume = Mathf.Clamp01(value); }
        }

        /// <summary>A new clip of one second at the rate, started afresh.</summary>
        public void Retune(int piRate)
        {
            mOSource.Stop();
            if (mOClip != null)
            {
                Destroy(mOClip);
            }
            miRate = piRate;
            mOClip = AudioClip.Create(msName, piRate, miChannels, piRate, false);
            mOSource.clip = mOClip;
            miWrite = 0;
            mdOwed = LeadSeconds * piRate;
        }

        public void Feed(float pfSeconds, Action<float[], float[], int> pFRender)
        {
            mdOwed += pfSeconds * miRate;
            // A long stall is not caught up beyond a quarter second.
            int liCount = (int)Math.Min(mdOwed, miRate / 4);
            mdOwed = Math.Min(mdOwed - liCount, miRate / 4);
            if (liCount <= 0)
            {
                return;
            }
            if (mafLeft.Length < liCount)
            {
                mafLeft = new float[liCount];
                mafRight = new float[liCount];
            }
            pFRender(mafLeft, miChannels > 1 ? mafRight : null, liCount);
            float[] lafBlock = new float[liCount * miChannels];
            for (int i = 0; i < liCount; i++)
            {
                lafBlock[i * miChannels] = mafLeft[i];
                if (miChannels > 1)
                {
                    lafBlock[i * miChannels + 1] = mafRight[i];
                }
            }
            mOClip.SetData(lafBlock, miWrite);
            miWrite = (miWrite + liCount) % miRate;
            if (!mOSource.isPlaying)
            {
                mOSource.Play();
            }
        }
    }
}
