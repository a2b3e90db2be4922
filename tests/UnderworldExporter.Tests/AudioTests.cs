/*
 * Tests for the music and sound code. Each test builds its input in memory: XMI songs and timbre
 * banks written chunk by chunk, a one-preset soundfont, a SOUNDS.DAT table and a VOC file. Files
 * go into a temporary folder with DATA and SOUND subfolders, one folder per test, which Dispose
 * deletes. Songs play through a fake driver that stamps each event with the sample it fell on, and
 * through the AdLib and General MIDI devices, whose rendered samples are checked for silence or
 * sound. The music directors run against a fake output, whose IsPlaying the test clears to end a
 * piece, and a host frame whose clock, level and music switch the test moves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UWDataImport.Audio;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // Music and sound: the music files played in time, the themes the play asks for, the music
    // device, the FM chip and the effect table.
    public class AudioTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a folder of its own, and
        /// the GUID keeps it apart from any other run's folder.
        /// </summary>
        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-audio-" + Guid.NewGuid().ToString("N"));

        public AudioTests()
        {
            Directory.CreateDirectory(Path.Combine(msRoot, "DATA"));
            // UWSound is given only the DATA path, and the files it reads are put in SOUND beside
            // it; the General MIDI test reaches one of them through DATA/../SOUND.
            Directory.CreateDirectory(Path.Combine(msRoot, "SOUND"));
        }

        public void Dispose()
        {
            // Recursive, so everything PutSound wrote goes with the folder.
            Directory.Delete(msRoot, true);
        }

        private string DataPath => Path.Combine(msRoot, "DATA");

        private void PutSound(string psName, byte[] pyBytes)
        {
            File.WriteAllBytes(Path.Combine(msRoot, "SOUND", psName), pyBytes);
        }

        /// <summary>
        /// Builds an IFF chunk: four-letter id, a 32-bit length written high byte first, the body,
        /// and one zero pad byte when the body is odd. The length counts the body without the pad,
        /// so a 3-byte body gives the length bytes 00 00 00 03 and a 12-byte chunk.
        /// </summary>
        private static byte[] Chunk(string psId, params byte[][] payaParts)
        {
            byte[] lyBody = payaParts.SelectMany(py => py).ToArray();
            byte[] lyHead = Encoding.ASCII.GetBytes(psId).Concat(new[] { (byte)(lyBody.Length >> 24), (byte)(lyBody.Length >> 16), (byte)(lyBody.Length >> 8), (byte)lyBody.Length }).ToArray();
            return lyHead.Concat(lyBody).Concat(lyBody.Length % 2 == 1 ? new byte[] { 0 } : new byte[0]).ToArray();
        }

        // A one-song XMI in its directory form: program 0 on channel 1, then after 12 ticks
        // (two delay bytes) middle A for 24 ticks, and the end of the track at tick 60.
        private static byte[] TinyXmi()
        {
            // 0x05 and 0x07 add up to the 12-tick delay. The note-on carries its own length, 24,
            // after velocity 100, so no note-off is stored. 0x30 waits 48 more ticks, reaching
            // tick 60 before the end-of-track meta event.
            byte[] lyEvents =
            {
                0xC0, 0x00,
                0x05, 0x07,
                0x90, 69, 100, 24,
                0x30,
                0xFF, 0x2F, 0x00,
            };
            // An XDIR form whose INFO word gives the song count 1, then a CAT holding one XMID
            // form with the timbre list and the events. TIMB names program 0 of bank 0, which
            // TinyBank supplies; the broken-file test sets the INFO count to 0.
            return Chunk("FORM", Encoding.ASCII.GetBytes("XDIR"), Chunk("INFO", new byte[] { 1, 0 }))
                .Concat(Chunk("CAT ", Encoding.ASCII.GetBytes("XMID"),
                    Chunk("FORM", Encoding.ASCII.GetBytes("XMID"), Chunk("TIMB", new byte[] { 1, 0, 0, 0 }), Chunk("EVNT", lyEvents))))
                .ToArray();
        }

        // A timbre library with program 0 of bank 0: a sustained sine on the carrier.
        private static byte[] TinyBank()
        {
            // An index of one entry: program 0, bank 0 and a little-endian 32-bit offset of 8,
            // which points just past this 8-byte table, closed by 0xFF 0xFF. The broken-file test
            // moves the offset to 200, past the file, and also cuts the file before the end mark.
            List<byte> lyFile = new List<byte> { 0, 0, 8, 0, 0, 0, 0xFF, 0xFF };
            // The timbre: size 14, then the modulator and carrier settings. The modulator level
            // 0x3F, the connection 0x01 and the carrier's 0x21, 0x00, 0xF0 and 0x0F are the same
            // values the OPL2 test writes by hand for a sustained tone.
            lyFile.AddRange(new byte[] { 14, 0, 0, 0x21, 0x3F, 0xF0, 0x0F, 0, 0x01, 0x21, 0x00, 0xF0, 0x0F, 0 });
            return lyFile.ToArray();
        }

        /// <summary>
        /// Acts as the MIDI driver and records each event with the sample count in Now, which the
        /// caller advances. The second data byte is dropped, so only the status and the key are
        /// compared.
        /// </summary>
        private sealed class Recorder : IUWMidiDriver
        {
            public readonly List<(long At, int Status, int Key)> Events = new List<(long, int, int)>();
            public long Now;
            public void Handle(int piStatus, int piData1, int piData2) { Events.Add((Now, piStatus, piData1)); }
            public void AllNotesOff() { }
            public void Reset() { }
        }

        [Fact]
        public void MusicFileIsReadAndPlayedInTimeToItsNoteEvents()
        {
            UWXmi.Sequence lOSong = new UWXmi(TinyXmi()).Sequences.Single();
            // LengthTicks reaches the end-of-track event: 12 + 48 = 60.
            Assert.Equal(60, lOSong.LengthTicks);

            // 1200 samples a second make ten samples a tick.
            UWXmiSequencer lOSequencer = new UWXmiSequencer(lOSong, 1200);
            Recorder lORecorder = new Recorder();
            // The loop advances one sample per step, so each event is stamped with the exact
            // sample it fires on. The 2000 cap ends the loop if the song never finishes.
            while (!lOSequencer.IsFinished && lORecorder.Now < 2000)
            {
                lOSequencer.Advance(1, lORecorder);
                lORecorder.Now++;
            }

            // Ticks times ten give the samples. The program change comes at tick 0, the note-on at
            // tick 12 is sample 120, and the note-off, which the sequencer makes itself, comes at
            // tick 12 + 24 = 36, sample 360.
            Assert.Equal(new[] { (0L, 0xC0, 0), (120L, 0x90, 69), (360L, 0x80, 69) }, lORecorder.Events);
            // Position counts samples: tick 60 times ten.
            Assert.Equal(600, lOSequencer.Position);
        }

        [Fact]
        public void LoopedSongStartsAgainAfterItsLength()
        {
            UWXmiSequencer lOSequencer = new UWXmiSequencer(new UWXmi(TinyXmi()).Sequences[0], 1200) { Loop = true };
            Recorder lORecorder = new Recorder();
            // 700 samples play the 600-sample song once and then 100 samples, tick 10, into the
            // next pass. The program change at tick 0 fires again, but the note-on at tick 12 has
            // not come yet.
            lOSequencer.Advance(700, lORecorder);

            Assert.False(lOSequencer.IsFinished);
            Assert.Equal(new[] { 0xC0, 0x90, 0x80, 0xC0 }, lORecorder.Events.Select(pO => pO.Status));
        }

        [Fact]
        public void BrokenMusicAndBankFilesAreRefused()
        {
            // Dropping six bytes cuts the end off the EVNT events, so the chunk lengths claim more
            // bytes than remain.
            byte[] lyCut = TinyXmi();
            Array.Resize(ref lyCut, lyCut.Length - 6);
            Assert.Throws<InvalidDataException>(() => new UWXmi(lyCut));
            // An INFO count of 0 means a directory with no song.
            Assert.Throws<InvalidDataException>(() => new UWXmi(Chunk("FORM", Encoding.ASCII.GetBytes("XDIR"), Chunk("INFO", new byte[] { 0, 0 }))));
            Assert.Throws<InvalidDataException>(() => new UWAdlibBank(new byte[] { 0, 0, 200, 0, 0, 0, 0xFF, 0xFF }));
            Assert.Throws<InvalidDataException>(() => new UWAdlibBank(TinyBank().Take(6).ToArray()));
        }

        [Fact]
        public void AdlibDevicePlaysTheGamesMusicFileUntilItEnds()
        {
            PutSound("AW11.XMI", TinyXmi());
            PutSound("uw.ad", TinyBank());
            // AW11.XMI and uw.ad sit in SOUND. With the AdLib version the first game's music is
            // read from the AW-named file, while the General MIDI test below reads UW11.XMI for
            // the MT-32 version.
            UWSound lOSound = new UWSound(DataPath, UWGame.Uw1);
            UWAdlibMusicDevice lODevice = new UWAdlibMusicDevice(lOSound.AdlibBank);

            // Theme 11 is the file ending in "11".
            lODevice.Prepare(lOSound.GetMusic(UWMusicSelector.GetFileNumber(11), lODevice.XmiVersion).Sequences[0], false);
            // Each buffer is a twelfth of a second. At 120 ticks a second, the rate the first test
            // shows for 1200 samples at ten a tick, the note starts at tick 12, which is 0.1 s.
            // That is after the first buffer and within the second. The song ends at tick 60, 0.5
            // s, inside the half second rendered next.
            float[] lafBefore = new float[lODevice.SampleRate / 12];
            float[] lafDuring = new float[lODevice.SampleRate / 12];
            lODevice.Render(lafBefore, null, lafBefore.Length);
            lODevice.Render(lafDuring, null, lafDuring.Length);

            // The bank holds the one timbre from TinyBank.
            Assert.Equal(1, lOSound.AdlibBank.Count);
            Assert.True(lODevice.IsPlaying);
            Assert.All(lafBefore, pf => Assert.Equal(0f, pf));
            Assert.Contains(lafDuring, pf => Math.Abs(pf) > 0.01f);

            lODevice.Render(new float[lODevice.SampleRate / 2], null, lODevice.SampleRate / 2);
            Assert.False(lODevice.IsPlaying);
            // No file for theme 12 exists, and GetMusic returns null instead of throwing.
            Assert.Null(lOSound.GetMusic(UWMusicSelector.GetFileNumber(12), UWXmiVersion.AdLib));
        }

        /// <summary>
        /// Builds a RIFF chunk: four-letter id, then the body length through BitConverter
        /// (little-endian on the usual platforms), with no pad byte. Every body built here has an
        /// even length.
        /// </summary>
        private static byte[] Riff(string psId, params byte[][] payaParts)
        {
            byte[] lyBody = payaParts.SelectMany(py => py).ToArray();
            return Encoding.ASCII.GetBytes(psId).Concat(BitConverter.GetBytes(lyBody.Length)).Concat(lyBody).ToArray();
        }

        /// <summary>
        /// Packs each value as a 16-bit unsigned word, the unit of most soundfont records.
        /// </summary>
        private static byte[] Words(params int[] paiValues)
        {
            return paiValues.SelectMany(pi => BitConverter.GetBytes((ushort)pi)).ToArray();
        }

        /// <summary>
        /// Soundfont names are 20-byte fields, padded with zeros.
        /// </summary>
        private static byte[] Named(string psName, byte[] pyRest)
        {
            return Encoding.ASCII.GetBytes(psName.PadRight(20, '\0')).Concat(pyRest).ToArray();
        }

        // A soundfont of one preset whose one zone loops a sine at middle A, with the chunks every soundfont has.
        private static byte[] TinySoundFont()
        {
            // 146 samples. The first 100 hold a 50-sample sine period twice over, and the last 46
            // are zeros, the silence the soundfont format expects after each sample. At 22000
            // samples a second, a 50-sample period is 440 Hz, middle A.
            byte[] lySamples = Enumerable.Range(0, 146).SelectMany(i => BitConverter.GetBytes((short)(i < 100 ? Math.Sin(2 * Math.PI * i / 50) * 16000 : 0))).ToArray();
            // Sample header: start 0, end 100, loop from 0 to 100, rate 22000, original key 69
            // with no pitch correction, sample link 0 and type 1, a mono sample.
            byte[] lyHeader = BitConverter.GetBytes(0).Concat(BitConverter.GetBytes(100)).Concat(BitConverter.GetBytes(0))
                .Concat(BitConverter.GetBytes(100)).Concat(BitConverter.GetBytes(22000)).Concat(new byte[] { 69, 0 }).Concat(Words(0, 1)).ToArray();
            // Preset "Piece" is program 0 of bank 0 and starts at bag 0; the EOP record points at
            // bag 1, which closes that one bag, and the 12 zero bytes fill the library, genre and
            // morphology fields. pgen gives generator 41, instrument 0. igen gives 54, sample mode
            // 1 (looping), then 53, sample 0. Each bag and generator list ends with a terminal
            // record, as does each 10-byte modulator list.
            return Riff("RIFF", Encoding.ASCII.GetBytes("sfbk"),
                Riff("LIST", Encoding.ASCII.GetBytes("INFO"), Riff("ifil", Words(2, 1))),
                Riff("LIST", Encoding.ASCII.GetBytes("sdta"), Riff("smpl", lySamples)),
                Riff("LIST", Encoding.ASCII.GetBytes("pdta"),
                    Riff("phdr", Named("Piece", Words(0, 0, 0).Concat(new byte[12]).ToArray()), Named("EOP", Words(0, 0, 1).Concat(new byte[12]).ToArray())),
                    Riff("pbag", Words(0, 0, 1, 0)),
                    Riff("pmod", new byte[10]),
                    Riff("pgen", Words(41, 0, 0, 0)),
                    Riff("inst", Named("Sine", Words(0)), Named("EOI", Words(1))),
                    Riff("ibag", Words(0, 0, 2, 0)),
                    Riff("imod", new byte[10]),
                    Riff("igen", Words(54, 1, 53, 0, 0, 0)),
                    Riff("shdr", Named("Sine", lyHeader), Named("EOS", new byte[26]))));
        }

        [Fact]
        public void GeneralMidiDevicePlaysTheRolandVersionOnTheSoundfontAndAllNotesOffSilencesAHeldPedal()
        {
            string lsFont = Path.Combine(msRoot, "tiny.sf2");
            File.WriteAllBytes(lsFont, TinySoundFont());
            PutSound("UW11.XMI", TinyXmi());
            // At 22050 samples a second, a 2205-sample buffer is a tenth of a second.
            UWGmMusicDevice lODevice = new UWGmMusicDevice(lsFont, 22050);
            float[] lafLeft = new float[2205], lafRight = new float[2205];

            Assert.Equal(UWXmiVersion.Mt32, lODevice.XmiVersion);
            // File number 9 is written 11 in digits zero to seven, which names UW11.XMI.
            lODevice.Prepare(new UWSound(DataPath, UWGame.Uw1).GetMusic(9, lODevice.XmiVersion).Sequences[0], false);
            lODevice.Render(lafLeft, lafRight, 2205);
            lODevice.Render(lafLeft, lafRight, 2205);
            // The note begins at tick 12, so it sounds in the second tenth of a second, which the
            // right buffer now holds.
            Assert.Contains(lafRight, pf => Math.Abs(pf) > 0.01f);

            // The held pedal keeps a released key sounding, until every note is let go.
            lODevice.Handle(0xB0, 64, 127);
            // Controller 64 at 127 holds the MIDI sustain pedal down. The key is pressed and let
            // go at once, so only the pedal can keep it sounding.
            lODevice.Handle(0x90, 69, 100);
            lODevice.Handle(0x80, 69, 0);
            lODevice.Render(lafLeft, lafRight, 2205);
            // The last 205 of the 2205 samples show the released note still sounding.
            float lfHeld = lafLeft.Skip(2000).Max(Math.Abs);
            Assert.True(lfHeld > 0.01f);
            lODevice.AllNotesOff();
            // Six more tenths of a second let the released voice fade, and the loudest sample must
            // drop below a tenth of the held level.
            for (int i = 0; i < 6; i++) lODevice.Render(lafLeft, lafRight, 2205);
            Assert.True(lafLeft.Max(Math.Abs) < lfHeld / 10);

            // A file that is no soundfont is refused, so the selector falls back to AdLib.
            Assert.Throws<InvalidDataException>(() => new UWGmMusicDevice(Path.Combine(DataPath, "..", "SOUND", "UW11.XMI"), 22050));
        }

        [Fact]
        public void Opl2SoundsAKeyedNoteAtItsPitchAndFallsSilentAfterRelease()
        {
            UWOpl2 lOChip = new UWOpl2();
            // Channel 0, carrier only: full level, fastest attack, sustained, quick release.
            lOChip.Write(0x23, 0x21);
            // 0x23 is register 0x20 plus operator 3, the carrier of channel 0, and 0x21 there sets
            // sustain with multiplier 1. Level 0 is the loudest, 0xF0 gives attack 15 and decay 0,
            // and 0x0F gives sustain level 0 and release 15.
            lOChip.Write(0x43, 0x00);
            lOChip.Write(0x63, 0xF0);
            lOChip.Write(0x83, 0x0F);
            // Level 0x3F mutes operator 0, the modulator. Connection bit 0x01 in 0xC0 adds the two
            // operators instead of chaining them, so the carrier's plain sine is what sounds.
            lOChip.Write(0x40, 0x3F);
            lOChip.Write(0xC0, 0x01);
            // 440 Hz: block 4, frequency number 580.
            lOChip.Write(0xA0, 580 & 0xFF);
            // 0x20 is key-on, block 4 goes into bits 2 to 4, and the top two bits of 580 come
            // last. At the OPL2's 49716 Hz, 580 × 49716 / 2^(20 − 4) ≈ 440 Hz.
            lOChip.Write(0xB0, 0x20 | 4 << 2 | 580 >> 8);

            // Each step from a negative to a non-negative sample is one cycle, so the count over
            // one second of samples is the frequency. The range 435 to 445 allows for a pitch that
            // is only near 440.
            int liCrossings = 0, liPeak = 0, liLast = 0;
            for (int i = 0; i < UWOpl2.SampleRate; i++)
            {
                int liSample = lOChip.GenerateSample();
                if (liLast < 0 && liSample >= 0) liCrossings++;
                liLast = liSample;
                liPeak = Math.Max(liPeak, Math.Abs(liSample));
            }
            Assert.InRange(liCrossings, 435, 445);
            Assert.True(liPeak > 2000);

            // The same frequency without the 0x20 bit releases the key. With release rate 15, half
            // a second is enough to reach exact zero.
            lOChip.Write(0xB0, 4 << 2 | 580 >> 8);
            for (int i = 0; i < UWOpl2.SampleRate / 2; i++) lOChip.GenerateSample();
            Assert.Equal(0, lOChip.GenerateSample());
        }

        [Fact]
        public void EffectTableAndDigitalVoicesAreReadFromTheSoundFolder()
        {
            // Two second-game entries: patch, note, volume, length (high byte first), digital,
            // priority (low byte, then high byte times 200).
            PutSound("SOUNDS.DAT", new byte[] { 2, 10, 60, 100, 1, 44, 1, 10, 2, 11, 62, 90, 0, 5, 0, 0, 0 });
            // The VOC file: the 20-byte signature, header size 26, version 0x010A with its check
            // word 0x1129, then a block of type 1 with a 3-byte length of 6. That block holds the
            // rate divisor 156 (256 − 156 = 100), codec 0 and four unsigned 8-bit samples, and a 0
            // block ends the file.
            byte[] lyVoc = Encoding.ASCII.GetBytes("Creative Voice File\x1A").Concat(new byte[] { 26, 0, 0x0A, 0x01, 0x29, 0x11 })
                .Concat(new byte[] { 1, 6, 0, 0, 156, 0, 128, 255, 0, 128, 0 }).ToArray();
            PutSound("sp01.voc", lyVoc);

            UWSound lOSound = new UWSound(DataPath, UWGame.Uw2);

            Assert.Equal(2, lOSound.Effects.Count);
            // The count byte 2 comes first, then two 8-byte entries. Entry one's length bytes 1
            // and 44 give 256 + 44 = 300.
            Assert.Equal((10, 60, 100, 300), (lOSound.Effects[0].Patch, lOSound.Effects[0].Note, lOSound.Effects[0].Velocity, lOSound.Effects[0].Length));
            // Its priority bytes 10 and 2 give 10 + 2 × 200 = 410.
            Assert.Equal(410, lOSound.SoundsDat.Effects[0].Priority);
            Assert.Equal(0, lOSound.SoundsDat.Effects[1].Digital);

            UWSound.Voc lOVoc = lOSound.GetEffectVoc(1);
            Assert.True(lOVoc.IsLoaded);
            // Divisor 156: 1000000 / 100.
            Assert.Equal(10000, lOVoc.SampleRate);
            // Unsigned 8-bit samples map as (v − 128) / 128: 128 gives 0, 255 gives 127/128 and 0
            // gives −1.
            Assert.Equal(new[] { 0f, 127 / 128f, -1f, 0f }, lOVoc.Samples);
            // No sp02.voc exists; the result is a Voc that is not loaded, not null.
            Assert.False(lOSound.GetEffectVoc(2).IsLoaded);
            // For the first game, GetEffectVoc returns null itself.
            Assert.Null(new UWSound(DataPath, UWGame.Uw1).GetEffectVoc(1));
        }

        [Fact]
        public void ThemesNameTheirFilesByTwoDigitsFromZeroToSeven()
        {
            // Theme numbers are read as digits zero to seven: 11 is file 9 and 17 is file 15.
            // FileDigits writes a file number back as the same two digits.
            Assert.Equal("UW11", UWSoundsDat.MusicName(UWGame.Uw1, UWMusicSelector.GetFileNumber(11), true));
            Assert.Equal("UWA17", UWSoundsDat.MusicName(UWGame.Uw2, UWMusicSelector.GetFileNumber(17), false));
            Assert.Equal("15", UWMusicSelector.FileDigits(UWMusicSelector.GetFileNumber(15)));
            // 18 holds an 8, which is no digit from zero to seven, so it maps to no file; theme 0
            // maps to none either.
            Assert.Equal(-1, UWMusicSelector.GetFileNumber(18));
            Assert.Equal(-1, UWMusicSelector.GetFileNumber(0));
        }

        /// <summary>
        /// Records every theme started and sets IsPlaying, which a test clears to stand for the end
        /// of a piece.
        /// </summary>
        private sealed class Output : IUWMusicOutput
        {
            public readonly List<int> Played = new List<int>();
            public bool IsReady => true;
            public bool IsPlaying { get; set; }
            public void Play(int piTheme) { Played.Add(piTheme); IsPlaying = true; }
            public void Stop() { IsPlaying = false; }
        }

        private sealed class Host : IUWMusicHost
        {
            /// <summary>
            /// Music on, a loader and a world present, level 1. The tests move Now and Level and
            /// switch MusicEnabled on this one frame.
            /// </summary>
            public UWMusicFrame Frame { get; } = new UWMusicFrame { MusicEnabled = true, HasLoader = true, HasWorld = true, Level = 1 };
        }

        [Fact]
        public void FirstGameMusicFollowsTheWeaponTheFightAndItsEnd()
        {
            Output lOOutput = new Output();
            Host lOHost = new Host();
            UWMusicDirectorUw1 lODirector = new UWMusicDirectorUw1(lOOutput, lOHost);

            lODirector.PickLevelTheme();
            lODirector.Tick();
            Assert.InRange(lOOutput.Played.Last(), UWMusicDirectorUw1.FirstLevelTheme, UWMusicDirectorUw1.LastLevelTheme);

            lODirector.WeaponDrawn(true);
            lODirector.Tick();
            Assert.Equal(UWMusicDirectorUw1.Armed, lOOutput.Played.Last());

            // A creature attacks: its fight theme, and more fight music while blows fall.
            lODirector.Request(6);
            lODirector.MarkCombat();
            lODirector.Tick();
            // Clearing IsPlaying ends theme 6, and with combat still marked the next Tick starts
            // 7.
            lOOutput.IsPlaying = false;
            lODirector.Tick();
            // Skip(2) passes the level theme and Armed, and the exact match shows nothing else
            // started.
            Assert.Equal(new[] { 6, 7 }, lOOutput.Played.Skip(2));

            // The fight is over and the weapon put away: back to a level theme.
            lOHost.Frame.Now += UWMusicDirector.CombatSeconds;
            // Moving Now on by exactly CombatSeconds is enough for the fight to count as over.
            lODirector.WeaponDrawn(false);
            lODirector.Tick();
            Assert.True(UWMusicDirectorUw1.IsLevelTheme(lOOutput.Played.Last()));

            // Asking for the theme that plays does not start it again; music off stops it.
            lODirector.PickLevelTheme();
            lODirector.Tick();
            // Five plays: a level theme, Armed, 6, 7 and the level theme after the fight. The
            // second PickLevelTheme added none.
            Assert.Equal(5, lOOutput.Played.Count);
            lOHost.Frame.MusicEnabled = false;
            lODirector.Tick();
            Assert.False(lOOutput.IsPlaying);
            // A CurrentTheme of 0 means nothing plays.
            Assert.Equal(0, lODirector.CurrentTheme);
        }

        [Fact]
        public void SecondGameMusicWalksEachWorldAndFightsByHealth()
        {
            Output lOOutput = new Output();
            Host lOHost = new Host();
            UWMusicDirectorUw2 lODirector = new UWMusicDirectorUw2(lOOutput, lOHost);

            // Level 9 is the second world: the second walking theme.
            lOHost.Frame.Level = 9;
            lODirector.Walking(0, false);
            lODirector.Tick();
            Assert.Equal(11, lODirector.CurrentTheme);
            Assert.True(UWMusicSelectorUw2.IsWalking(lODirector.CurrentTheme));

            // Hurt to a quarter: the last combat piece. Held by a conversation, nothing changes.
            lODirector.PlayerDamaged(10, 40, false);
            lODirector.Tick();
            Assert.Equal(UWMusicSelectorUw2.LastCombat, lOOutput.Played.Last());
            lODirector.Walking(0, true);
            lODirector.Tick();
            lODirector.PlayerDamaged(5, 40, false);
            lODirector.WeaponDrawn(true);
            lODirector.Tick();
            // After LastCombat, 11 is the last theme started, so the damage and drawn weapon that
            // came during the hold started no combat music.
            Assert.Equal(11, lOOutput.Played.Last());

            // Death plays out before the wake's walking theme follows.
            lODirector.Walking(-1, false);
            lODirector.Load(UWMusicSelectorUw2.Death);
            lODirector.Request(10);
            lODirector.Tick();
            Assert.Equal(UWMusicSelectorUw2.Death, lOOutput.Played.Last());
            // Clearing IsPlaying ends Death, and the walking theme of level 9, 11, follows.
            lOOutput.IsPlaying = false;
            lODirector.Tick();
            Assert.Equal(11, lOOutput.Played.Last());
        }

        [Fact]
        public void DeviceChoiceFallsBackToAdlibAndTellsWhyTheOthersCannotPlay()
        {
            string lsRoms = Path.Combine(msRoot, "MT32");
            Directory.CreateDirectory(lsRoms);
            List<string> lOWarnings = new List<string>();
            // The fallback is an AdLib device on an empty bank, the soundfont path names no file,
            // and the ROM folder is empty; warnings are collected in the list.
            UWMusicDeviceSelector lOSelector = new UWMusicDeviceSelector(new UWAdlibMusicDevice(new UWAdlibBank()), 48000,
                Path.Combine(msRoot, "none.sf2"), () => lsRoms, null, lOWarnings.Add);

            // Asked twice for General MIDI, the selector falls back both times, yet the warning
            // count below shows only one warning.
            Assert.Equal(UWMusicDeviceId.AdLib, lOSelector.Resolve(UWMusicDeviceId.GeneralMidi));
            Assert.Equal(UWMusicDeviceId.AdLib, lOSelector.Resolve(UWMusicDeviceId.GeneralMidi));
            Assert.Null(UWMt32MusicDriver.FindRoms(lsRoms));

            // Files of the control ROM size and the CM-32L PCM ROM size are enough for FindRoms to
            // name them. The device still does not play, so Resolve and SetCurrent fall back to
            // AdLib.
            File.WriteAllBytes(Path.Combine(lsRoms, "CM32L_CONTROL.ROM"), new byte[UWMt32MusicDriver.ControlRomSize]);
            File.WriteAllBytes(Path.Combine(lsRoms, "CM32L_PCM.ROM"), new byte[UWMt32MusicDriver.Cm32lPcmRomSize]);
            Assert.Equal("CM-32L (CM32L_CONTROL.ROM, CM32L_PCM.ROM)", UWMt32MusicDriver.FindRoms(lsRoms).Description);
            Assert.Equal(UWMusicDeviceId.AdLib, lOSelector.Resolve(UWMusicDeviceId.Mt32));
            lOSelector.SetCurrent(UWMusicDeviceId.Mt32);

            Assert.Equal(UWMusicDeviceId.AdLib, lOSelector.Current);
            Assert.Equal("AdLib", lOSelector.CurrentDevice.Name);
            // General MIDI warns once; the MT-32 names the ROMs it found and cannot play.
            Assert.Equal(2, lOWarnings.Count);
            // One warning for each device, though the MT-32 was asked for twice.
            Assert.Contains("none.sf2", lOWarnings[0]);
            Assert.Contains("CM-32L", lOWarnings[1]);
        }
    }
}
