using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using EvsaRix.App.CocosSharp_Elements;
using CocosSharp;
using NAudio.Midi;
using ObsaVia.DTO.Device;
using Xunit;

namespace EvsaRix.Tests
{
    public class PracticeTests : PracticeTest
    {
        public PracticeTests(PhoneFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void OpenSongListsItsPartsThenHelpThenSongPage()
        {
            SaveDelay(10);
            // Clearing "overlaySeen" makes the PracticeHelp page appear after Select Part, so that
            // step can be asserted here.
            Phone.Ui.Invoke(() => { Akavache.BlobCache.UserAccount.InvalidateObject<bool>("overlaySeen").Wait(); return 0; });
            var screen = OpenSong("Morning Round");
            Assert.StartsWith("=== SelectPartPage", screen);
            Assert.Contains("Which part do you want to practice?", screen);
            Assert.Contains("\"Voice 1\"", screen);
            Assert.Contains("\"Voice 2\"", screen);
            Assert.Contains("\"Voice 3\"", screen);

            Tap("Voice 2");
            Assert.StartsWith("=== PracticeHelp", Tap("Select Part"));
            screen = Tap("Let's do this");
            Assert.StartsWith("=== SongPage", screen);
            Assert.Contains("\"Morning Round\"", screen);
            // The index is the position of the chosen part in VisualTracks: Voice 2 gives 1.
            Assert.Equal(1, SongDto.index);
            Assert.Equal(new[] { "Voice 1", "Voice 2", "Voice 3" }, SongDto.VisualTracks.Select(t => t.Name));
        }

        [Fact]
        public void PlayAdvancesStopStopsAndTheSliderSeeks()
        {
            Practise("Morning Round", "Voice 1");
            // The same button starts and stops playback, so its element number is looked up once
            // and tapped twice.
            int play = Phone.Find("hh_practice_play.png");
            TapNumber(play);
            Phone.Run("wait 1");
            TapNumber(play);
            float stoppedAt = Mixer.GetCurrentTimeStamp();
            // The range is wide because "wait 1" is the only timing; the check 0.5 s later shows
            // that stopped playback does not advance.
            Assert.InRange(stoppedAt, 1f, 5f);
            Assert.Contains("Label \"00:0", Screen);
            // The slider value is the first quoted text on the first rendered line that mentions a
            // Slider.
            var slider = double.Parse(Screen.Split('\n').First(l => l.Contains("Slider")).Split('"')[1]);
            Assert.True(slider > 100, "slider at " + slider);
            Phone.Run("wait 0.5");
            Assert.Equal(stoppedAt, Mixer.GetCurrentTimeStamp());

            // 96 bpm: 800 scroll units are 8 beats, 5 seconds.
            Phone.Run($"type {Numbers("Slider")[0]} 800");
            // 800 units are 5 seconds of playback, so the mixer's timestamp must land within 0.1 s
            // of 5.
            Assert.InRange(Mixer.GetCurrentTimeStamp(), 4.9f, 5.1f);
        }

        [Fact]
        public void RecordingTheSungPartDrawsMatchesThenMyVocalsAndRecordAgainAsks()
        {
            Practise("Morning Round", "Voice 1");
            var dto = SongDto;
            // For example, 96 bpm gives 0.625 s per beat.
            double secondsPerBeat = 60.0 / dto.bpm;
            var sung = new float[(int)(6 * Rate)];
            foreach (var note in dto.VisualTracks[0].Notes.SelectMany(n => n))
            {
                // 440 * 2^((n - 69) / 12) is the equal-tempered frequency, so note 60 becomes
                // about 261.6 Hz; the length in beats is converted to seconds.
                var tone = Tone(440 * Math.Pow(2, (note.MidiNoteNumber - 69) / 12.0), note.Length * secondsPerBeat);
                // NoteOffset is in beats; the loop bound below drops any samples past the 6-second
                // buffer.
                int at = (int)(note.NoteOffset * secondsPerBeat * Rate);
                for (int i = 0; i < tone.Length && at + i < sung.Length; i++)
                    sung[at + i] = tone[i];
            }
            // Headphones are on so that tapping record starts recording instead of showing the
            // popup.
            Microphone(sung, headphones: true);

            int record = Phone.Find("hh_record.png");
            TapNumber(record);
            Phone.Run("wait 3");
            TapNumber(record);

            // The feedback marks are the lines of the real_time draw node, and matched counts
            // those whose red component is within 0.001 of 0.918.
            var feedback = Field<CCDrawNode>(Field<GameScene>(TopPage, "gameScene"), "real_time").Lines;
            int matched = feedback.Count(l => Math.Abs(l.Color.R - 0.918f) < 0.001f);
            Assert.True(matched > 20, $"{matched} of {feedback.Count} marks matched");
            Assert.True(Mixer.HasRecording());

            var parts = Tap("hh_parts_logo.png");
            Assert.StartsWith("=== SongPartsPopup", parts);
            Assert.Contains("\"My Vocals\"", parts);
            Phone.Run("back");

            // With a recording present, tapping record asks before erasing it.
            Assert.Contains("Do you want to erase your recording and try again?", Tap("hh_record.png"));
        }

        [Fact]
        public void RecordWithoutHeadphonesShowsTheHeadphonePopup()
        {
            Practise("Morning Round", "Voice 1");
            Microphone(null, headphones: false);
            var screen = Tap("hh_record.png");
            Assert.StartsWith("=== UniversalPopup", screen);
            Assert.Contains("Make sure your headphones are plugged in", screen);
            // practicing stays false, so the popup is shown instead of recording starting.
            Assert.False(Mixer.practicing);
        }

        [Fact]
        public void PartsPopupStepsVolumesAndMutesAndSoloMutes()
        {
            Practise("Morning Round", "Voice 1");
            Tap("hh_parts_logo.png");
            var sliders = Numbers("Slider");
            Assert.Equal(100f, Mixer.GetTrackVolume("Voice 2"));
            Phone.Run($"type {sliders[1]} 60");
            // Typing 60 into the second slider gives Voice 2 a volume of 50, so the slider value
            // is not passed to the mixer unchanged.
            Assert.Equal(50f, Mixer.GetTrackVolume("Voice 2"));
            TapNumber(Phone.Find("hh_mute_part_3.png"));
            Assert.Equal(0f, Mixer.GetTrackVolume("Voice 3"));
            Phone.Run("back");
            // The mute also reaches the song's track list, not just the mixer.
            Assert.True(SongDto.VisualTracks[2].IsMuted);

            Tap("hh_solomute_inactive.png");
            // Solo on Voice 1 silences the other parts while Voice 1 keeps a non-zero volume.
            Assert.Equal(0f, Mixer.GetTrackVolume("Voice 2"));
            Assert.True(Mixer.GetTrackVolume("Voice 1") > 0);
            Tap("hh_solomute_active.png");
            // Turning solo off restores Voice 2 to its earlier 50, not to 100.
            Assert.Equal(50f, Mixer.GetTrackVolume("Voice 2"));
        }

        [Fact]
        public void MetronomeVolumeAndTempoChangeReloadTheSong()
        {
            Practise("Morning Round", "Voice 1");
            var popup = Tap("hh_bpm.png");
            Assert.Contains("\"Metronome\"", popup);
            Phone.Run($"type {Numbers("Slider")[0]} 50");
            // The metronome slider's 50 becomes a mixer volume of 0.5.
            Assert.Equal(0.5f, Mixer.GetCurrentMetronomeVolume());

            var tempo = Tap("Change Tempo");
            Assert.Contains("Change the Tempo", tempo);
            Phone.Run($"type {Numbers("Entry")[0]} 120");
            var song = Tap("Save Tempo");
            Assert.StartsWith("=== SongPage", song);
            Assert.Contains("\"00:16\"", song);
            Assert.Equal(120, SongDto.BpmOverride);
            // bpmChanges is a dictionary, so [0] looks up the change at key 0, which the override
            // replaced with 120.
            Assert.Equal(120f, SongDto.bpmChanges[0]);
            // The metronome volume set before the tempo change survives the reload.
            Assert.Equal(0.5f, Mixer.GetCurrentMetronomeVolume());
        }

        [Fact]
        public void OctaveUpShiftsTheChosenPart()
        {
            Practise("Morning Round", "Voice 1");
            Tap("hh_parts_logo.png");
            Tap("Adjust Octave");
            Tap("hh_octave_plus.png");
            Assert.Contains("Label \"1\"", Screen);
            Assert.StartsWith("=== SongPage", Tap("Set"));
            var dto = SongDto;
            Assert.Equal(1, dto.shiftAmount);
            // A shift of 1 raises the chosen part by 12 semitones: Voice 1 starts at 72 while
            // Voice 2 keeps 60.
            Assert.Equal(72, dto.VisualTracks[0].Notes[0][0].MidiNoteNumber);
            Assert.Equal(60, dto.VisualTracks[1].Notes[0][0].MidiNoteNumber);
        }

        [Fact]
        public void FiveStepsGuideSetsTheVolumesOfStepTwo()
        {
            Practise("Morning Round", "Voice 1");
            Assert.Contains("5 Steps to Learning and Holding Harmonies", Tap("hh_practice_steps.png"));
            Tap("Get Started");
            Assert.Contains("LISTEN to the complete harmony.", Screen);
            Assert.Contains("FOCUS on your part alone.", Tap("Next Step"));
            Assert.StartsWith("=== SongPage", Tap("Try It"));
            // Step two leaves only the chosen part audible: Voice 1 at 100, the others at 0.
            Assert.Equal(100f, Mixer.GetTrackVolume("Voice 1"));
            Assert.Equal(0f, Mixer.GetTrackVolume("Voice 2"));
            Assert.Equal(0f, Mixer.GetTrackVolume("Voice 3"));
        }

        [Fact]
        public void QuickTipsOverlayFromTheSupportMenu()
        {
            Practise("Morning Round", "Voice 1");
            Assert.Contains("Need Help?", Tap("hh_help_icon.png"));
            Assert.Contains("Welcome to your Practice Session", Tap("View Quick Tips"));
            Assert.Contains("Practice now", Tap("Got it"));
            Assert.StartsWith("=== SongPage", Tap("Practice now"));
        }

        // The engine rules the screens rest on.

        static MemoryStream Midi(params (string name, int[] notes)[] parts)
        {
            // The first track holds only timing, at 480 ticks per quarter note. It sets 500000 µs
            // per quarter (120 bpm) at tick 0 and 1000000 (60 bpm) at tick 960. The time signature
            // has numerator 3 and denominator 2^3 = 8, and the track ends at tick 1920.
            var events = new MidiEventCollection(1, 480);
            events.AddTrack(new List<MidiEvent>
            {
                new TempoEvent(500000, 0),
                new TimeSignatureEvent(0, 3, 3, 24, 8),
                new TempoEvent(1000000, 960),
                new MetaEvent(MetaEventType.EndTrack, 0, 1920),
            });
            // Each part gets its own MIDI channel, counting up from 1.
            int channel = 1;
            foreach (var (name, notes) in parts)
            {
                var track = new List<MidiEvent> { new TextEvent(name, MetaEventType.SequenceTrackName, 0) };
                for (int i = 0; i < notes.Length; i++)
                {
                    // Each note starts 480 ticks after the previous one and lasts 480 ticks, so
                    // the notes are back to back, one beat each.
                    var on = new NoteOnEvent(i * 480, channel, notes[i], 100, 480);
                    track.Add(on);
                    track.Add(on.OffEvent);
                }
                track.Add(new MetaEvent(MetaEventType.EndTrack, 0, notes.Length * 480));
                events.AddTrack(track);
                channel++;
            }
            // MidiFile.Export writes to a path, so the bytes are copied into memory and the
            // temporary file is deleted.
            var path = Path.GetTempFileName();
            MidiFile.Export(path, events);
            var stream = new MemoryStream(File.ReadAllBytes(path));
            File.Delete(path);
            return stream;
        }

        static double PitchOf(Sound.Mixer.AudioTrack track, double atSeconds)
        {
            // Takes 4096 rendered samples starting at atSeconds and feeds them to a fresh mixer as
            // microphone input, whose GetPitch then names the note.
            var samples = Field<float[]>(track, "samples").Skip((int)(atSeconds * Rate)).Take(4096);
            var mixer = new Sound.Mixer();
            mixer.RecordingBufferRecieve(samples.Select(s => (short)(s * short.MaxValue)).ToArray(), Rate);
            return mixer.GetPitch(0, out _, out _, out _);
        }

        [Fact]
        public void LoadMidiFillsTheSongFromTheFileWithOverridesAndOctaveShift()
        {
            var mixer = new Sound.Mixer();
            var dto = new SongScreenDTO { partNameOverides = new Dictionary<string, string> { { "Alto", "Second" } } };
            // partNameOverides renames the track "Alto" to "Second", and the soundfont asset
            // renders the audio tracks.
            dto = mixer.LoadMidi(Midi(("Soprano", new[] { 72, 74, 76, 77 }), ("Alto", new[] { 60, 62, 64, 65 })), dto, Asset("roland.sf2"));

            Assert.Equal(new[] { "Soprano", "Second" }, dto.VisualTracks.Select(t => t.Name));
            Assert.Equal(new[] { 0.0, 1, 2, 3 }, dto.VisualTracks[1].Notes.Select(n => n[0].NoteOffset));
            Assert.All(dto.VisualTracks[1].Notes, n => Assert.Equal(1.0, n[0].Length));
            // Keys are in scroll units at 100 per beat: tick 960 is 2 beats, so the change to 60
            // bpm sits at 200.
            Assert.Equal(new Dictionary<float, float> { { 0f, 120f }, { 200f, 60f } }, dto.bpmChanges);
            Assert.Equal(480f, dto.ppqn);
            Assert.Equal(1920, dto.totalTicks);
            // 2 beats at 120 bpm take 1 s and the remaining 2 beats at 60 bpm take 2 s, 3 s in
            // all.
            Assert.Equal(3.0, dto.song_length, 3);
            // The time signature's 3 is a power of two, so the denominator is 2^3 = 8.
            Assert.Equal(8, mixer.mixerDenomiator);
            Assert.Equal(new[] { "Soprano", "Second" }, mixer.audioTracks.Select(t => t.name));
            // At 0.2 s Soprano plays its first note, which spans 0 to 0.5 s at 120 bpm.
            Assert.Equal(72, PitchOf(mixer.audioTracks.First(), 0.2), 0);

            dto.BpmOverride = 60;
            dto.shiftAmount = 1;
            dto = mixer.LoadMidi(Midi(("Soprano", new[] { 72, 74, 76, 77 }), ("Alto", new[] { 60, 62, 64, 65 })), dto, Asset("roland.sf2"));
            // BpmOverride replaces both tempo events with one 60 bpm entry, so 4 beats last 4 s.
            Assert.Equal(new Dictionary<float, float> { { 0f, 60f } }, dto.bpmChanges);
            Assert.Equal(4.0, dto.song_length, 3);
            // At 60 bpm, 0.4 s is still Soprano's first note, raised from 72 to 84, while at 1.4 s
            // Alto plays its second note, 62, unshifted.
            Assert.Equal(84, PitchOf(mixer.audioTracks.First(), 0.4), 0);
            Assert.Equal(62, PitchOf(mixer.audioTracks.Last(), 1.4), 0);
        }

        [Fact]
        public void MixingFollowsTrackAndAccompanimentVolumes()
        {
            var speaker = TempFile();
            // The variable is set only around prePlay and cleared right after, so later mixers do
            // not write to this file.
            Environment.SetEnvironmentVariable("EVSARIX_SPEAKER", speaker);
            var mixer = new Sound.Mixer();
            mixer.prePlay();
            Environment.SetEnvironmentVariable("EVSARIX_SPEAKER", null);
            mixer.AddPartAndPrepare("low", File.OpenRead(Wav(Tone(440, 0.3))));
            mixer.AddPartAndPrepare("high", File.OpenRead(Wav(Tone(660, 0.3))), 0f);
            mixer.AddPartAndPrepare("Piano", File.OpenRead(Wav(Tone(880, 0.3))), 1f, isAccompaniment: true);
            // high starts at volume 0, and Piano is accompaniment at 1 but silenced by the
            // accompaniment volume of 0, so only 440 Hz should be heard.
            mixer.AdjustAccompanimentVolume(0f);

            float[] PlayOnce()
            {
                // The speaker file keeps growing, so only the samples appended by this play are
                // returned.
                int before = ReadWav(speaker).Length;
                mixer.SeekToTimeStamp(0);
                mixer.Play();
                // 700 ms covers the 0.3 s tones with room for output to be written.
                System.Threading.Thread.Sleep(700);
                return ReadWav(speaker).Skip(before).ToArray();
            }

            var heard = PlayOnce();
            // A power ratio of 100 is 20 dB, so the other tones must be at least that far down.
            Assert.True(Power(heard, 440) > 100 * Power(heard, 660));
            Assert.True(Power(heard, 440) > 100 * Power(heard, 880));

            mixer.AdjustTrackVolume("low", 0f);
            mixer.AdjustTrackVolume("high", 1f);
            mixer.AdjustAccompanimentVolume(0.5f);
            heard = PlayOnce();
            Assert.True(Power(heard, 660) > 100 * Power(heard, 440));
            // Accompaniment at 0.5 against a track at 1 gives a power ratio near 0.5^2 = 0.25,
            // hence the range 0.2 to 0.3.
            Assert.InRange(Power(heard, 880) / Power(heard, 660), 0.2, 0.3);
            Assert.Equal(50f, mixer.GetAccompanimentVolume());
        }

        [Fact]
        public void TheRecordingIsShiftedByTheDelay()
        {
            var mixer = new Sound.Mixer();
            mixer.SetDelay(100);
            string name = "evsarix-delay-" + Guid.NewGuid().ToString("N");
            mixer.PrepareRecord(name);
            mixer.StartRecord();
            mixer.RecordingBufferRecieve(Join(Silence(0.1), Tone(440, 0.2)).Select(s => (short)(s * short.MaxValue)).ToArray(), Rate);
            mixer.Stop();
            // The recording is written under the MyDocuments folder with the given name.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), name);
            try
            {
                // Before the shift, about the first 91 ms (2000 samples) are the leading silence.
                Assert.Equal(0f, ReadWav(path).Take(2000).Max());
                // Removing the 100 ms delay leaves 0.3 - 0.1 = 0.2 s, that is 4410 samples
                // starting with the tone.
                mixer.ApplyDelayOnRecording();
                var shifted = ReadWav(path);
                Assert.Equal((int)(0.2 * Rate), shifted.Length);
                Assert.True(shifted.Take(20).Max() > 0.1f);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(220.0, 57.0)]
        [InlineData(440.0, 69.0)]
        [InlineData(523.25, 72.0)]
        [InlineData(0.0, 0.0)]
        public void PitchOfTheSungInput(double hz, double midi)
        {
            var mixer = new Sound.Mixer();
            mixer.RecordingBufferRecieve(Tone(hz, 0.2).Select(s => (short)(s * short.MaxValue)).ToArray(), Rate);
            // For example, 220 Hz rounds to note 57 and 523.25 Hz to 72; a 0 Hz tone is silence,
            // which gives 0.
            Assert.Equal(midi, mixer.GetPitch(0, out _, out double confidence, out _), 0);
            // Confidence above 1 must come exactly with a real tone, never with silence.
            Assert.Equal(hz > 0, confidence > 1);
        }

        [Fact]
        public void ExpectedNoteTableHoldsTheChosenPartLast()
        {
            Practise("Morning Round", "Voice 2");
            var scene = Field<GameScene>(TopPage, "gameScene");
            // noteCollection holds one dictionary per track, mapping a (start, end) span in scroll
            // units to a MIDI note.
            var table = Field<List<Dictionary<Tuple<double, double>, int>>>(scene, "noteCollection");
            // The count is 3 because Morning Round has three parts, with the chosen part's table
            // last.
            Assert.Equal(3, table.Count);
            // Voice 2 enters after 8 beats (800 scroll units) on C4, a beat long.
            Assert.Equal(60, table.Last()[Tuple.Create(800.0, 900.0)]);
            // 100 scroll units per beat is what makes 8 beats equal 800 in the spans above.
            Assert.Equal(100f, SongDto.beat_width);
        }
    }
}
