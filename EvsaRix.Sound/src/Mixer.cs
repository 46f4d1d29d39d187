using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaRix.Models.Enums;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using ObsaVia.DTO.Device;
using OpenAL;
using SoundFont = MeltySynth.SoundFont;
using TrackName = EvsaRix.Models.Enums.Track;

namespace EvsaRix.Sound
{
    /// <summary>
    /// The audio engine: the song's parts rendered from its MIDI, the clave metronome, the
    /// accompaniment and the singer's recordings, mixed with their volumes and played through the
    /// output device; the microphone buffers are recorded and measured for pitch.
    /// Volumes are set as fractions (0..1); GetTrackVolume and GetAccompanimentVolume answer on the
    /// 0..100 scale. Times are in seconds, delays in milliseconds, and the StartPreview and
    /// StartPractice positions in scroll units (100 per quarter note).
    /// </summary>
    public class Mixer
    {
        internal const int SampleRate = 22050;
        private const int BlockSamples = 1024;
        private const int LeadSamples = SampleRate / 10;
        private const int PitchWindow = 2048;
        // MIDI parts start at the volume the practice page shows for them (100, full);
        // ResetTrackVolumes brings them back to it.
        private const float PartDefaultVolume = 1f;

        public class AudioTrack
        {
            public string name;
            public bool isAccompaniment;
            internal bool isRecording;
            internal bool isMetronome;
            internal float volume;
            internal float defaultVolume;
            internal float[] samples;
            // Song position (in samples) where the track begins.
            internal long start;
        }

        private readonly object sync = new object();
        private readonly List<AudioTrack> tracks = new List<AudioTrack>();
        private List<AudioTrack> pingTracks;
        private OutputDevice speaker;

        // Song state from the last LoadMidi.
        private MidiSong song;
        private long[] clicks = new long[0];
        private long songSamples;

        // Transport.
        private bool playing;
        private long playStart;
        private long playedBase;
        private long feedPosition;
        private long position;
        private int generation;
        private Thread feeder;

        // Recording.
        private readonly object recordSync = new object();
        private bool recording;
        private List<float> captured = new List<float>();
        private long recordStart;
        private float[] lastRecording = new float[0];
        private long lastRecordingStart;
        private string recordPath;
        private float delayMs;
        private readonly float[] pitchRing = new float[PitchWindow];
        private long micSamples;
        private long pitchAt = -1;
        private double pitchValue;
        private double pitchConfidence;
        private double previousPitch;
        private int pitchExpected;
        private int micRate;
        private double micPhase;
        private float micLast;

        private float accompanimentVolume = 1f;

        public bool practicing;
        public float mixerBpm;
        public int mixerDenomiator = 4;

        public IEnumerable<AudioTrack> audioTracks
        {
            get { lock (sync) return tracks.ToList(); }
        }

        #region Parts

        /// <summary>Stops anything playing or recording and opens the output device.</summary>
        public void prePlay()
        {
            StopPlayback();
            lock (recordSync)
            {
                recording = false;
            }
            practicing = false;
            if (speaker == null)
                speaker = new OutputDevice(SampleRate);
        }

        /// <summary>Removes every track and the loaded song; the position goes back to 0.</summary>
        public void ClearAllParts()
        {
            StopPlayback();
            lock (sync)
            {
                tracks.Clear();
                song = null;
                clicks = new long[0];
                songSamples = 0;
                position = 0;
            }
        }

        /// <summary>
        /// Adds a part from a WAV stream (the stream is read to its end and closed). A part of the
        /// same name is replaced. A metronome part is played at every beat of the loaded song.
        /// </summary>
        public void AddPartAndPrepare(string name, Stream audio, float volume = 1f, bool isAccompaniment = false, bool isRecording = false, bool isMetronome = false)
        {
            float[] samples;
            using (audio)
            {
                samples = ReadWave(audio);
            }
            AddTrack(new AudioTrack { name = name, samples = samples, volume = volume, defaultVolume = volume, isAccompaniment = isAccompaniment, isRecording = isRecording, isMetronome = isMetronome });
        }

        /// <summary>Adds a part from 16-bit mono PCM at the mixer's rate, as API.SingleLoad gives.</summary>
        public void AddPartAndPrepare(string name, ushort[] pcm, float volume = 1f, bool isAccompaniment = false, bool isRecording = false, bool isMetronome = false)
        {
            var samples = new float[pcm.Length];
            for (int i = 0; i < pcm.Length; i++)
                samples[i] = (short)pcm[i] / 32768f;
            AddTrack(new AudioTrack { name = name, samples = samples, volume = volume, defaultVolume = volume, isAccompaniment = isAccompaniment, isRecording = isRecording, isMetronome = isMetronome });
        }

        public void RemoveAudioTrack(string name)
        {
            lock (sync)
            {
                tracks.RemoveAll(t => t.name == name);
            }
        }

        /// <summary>
        /// Reads the song's MIDI into the DTO (VisualTracks with notes in beats, tempo map, ppqn,
        /// ticks, length) and adds one rendered part per track with notes. BpmOverride above 0 sets
        /// the tempo of the whole song; partNameOverides renames tracks; the selected part
        /// (dto.index) sounds shiftAmount octaves higher or lower. Tracks named "Piano" or
        /// "Accompaniment" become the accompaniment rather than visual tracks.
        /// </summary>
        public SongScreenDTO LoadMidi(MemoryStream midi, SongScreenDTO dto, string soundFontPath)
        {
            MidiSong loaded = MidiSong.Read(midi, dto.BpmOverride);

            // The parts are rendered before the DTO is touched: a page on screen may draw from
            // the same DTO while this runs (SongPage rebuilds its scene when it appears again).
            var soundFont = new SoundFont(soundFontPath);
            var names = new HashSet<string>();
            var parts = new List<AudioTrack>();
            var visualTracks = new List<KeyValuePair<string, List<Note>>>();
            foreach (MidiSong.Part part in loaded.Parts)
            {
                bool accompaniment = part.Name == TrackName.Piano.DescriptionAttribute() || part.Name == TrackName.Accompaniment.DescriptionAttribute();
                string name = part.Name;
                if (dto.partNameOverides != null && dto.partNameOverides.TryGetValue(name, out string renamed) && !string.IsNullOrWhiteSpace(renamed))
                    name = renamed;
                // Track names are keys for the pages' volume lists, so a repeated name gets a number.
                string unique = name;
                for (int i = 2; !names.Add(unique); i++)
                    unique = name + " " + i;

                int transpose = 0;
                if (!accompaniment)
                {
                    var notes = part.Notes.Select(n => new Note
                    {
                        NoteOffset = (double)n.AbsoluteTime / loaded.Ppqn,
                        Length = n.OffEvent != null ? (double)n.NoteLength / loaded.Ppqn : 0,
                        MidiNoteNumber = n.NoteNumber,
                        IsRestNote = false
                    }).ToList();
                    if (visualTracks.Count == dto.index)
                        transpose = 12 * dto.shiftAmount;
                    visualTracks.Add(new KeyValuePair<string, List<Note>>(unique, notes));
                }

                parts.Add(new AudioTrack
                {
                    name = unique,
                    samples = loaded.Render(soundFont, part.Events, transpose, SampleRate),
                    volume = PartDefaultVolume,
                    defaultVolume = PartDefaultVolume,
                    isAccompaniment = accompaniment
                });
            }

            var bpmChanges = new Dictionary<float, float>();
            foreach (var tempo in loaded.Tempos())
                bpmChanges[tempo.Key * 100f / loaded.Ppqn] = tempo.Value;
            dto.ppqn = loaded.Ppqn;
            dto.totalTicks = (int)loaded.TotalTicks;
            dto.song_length = loaded.TicksToSeconds(loaded.TotalTicks);
            dto.numerator = loaded.Numerator;
            dto.bpmChanges = bpmChanges;
            dto.bpm = bpmChanges.First().Value;
            mixerDenomiator = loaded.Denominator;
            var visual = new TrackInfo(dto);
            foreach (var track in visualTracks)
                visual.AddVisualTrack(track.Key, track.Value);

            // The metronome sounds on every beat of the time signature, to the end of the song.
            var beats = new List<long>();
            double step = loaded.Ppqn * 4.0 / loaded.Denominator;
            for (double tick = 0; tick < loaded.TotalTicks; tick += step)
                beats.Add((long)Math.Round(loaded.TicksToSeconds(tick) * SampleRate));

            StopPlayback();
            lock (sync)
            {
                song = loaded;
                clicks = beats.ToArray();
                songSamples = (long)Math.Round(dto.song_length * SampleRate);
                position = 0;
            }
            foreach (AudioTrack track in parts)
                AddTrack(track);
            return dto;
        }

        #endregion

        #region Transport

        /// <summary>Plays the parts from the scroll position counter (100 per beat).</summary>
        public void StartPreview(float counter)
        {
            lock (recordSync)
            {
                recording = false;
            }
            practicing = false;
            StartPlayback(CounterToSample(counter));
        }

        /// <summary>Plays from the scroll position counter and records the singer for pitch and playback.</summary>
        public void StartPractice(float counter)
        {
            long from = CounterToSample(counter);
            StartPlayback(from);
            lock (recordSync)
            {
                captured = new List<float>();
                recordStart = from;
                recordPath = null;
                recording = true;
            }
            practicing = true;
        }

        /// <summary>Plays the parts from the current position.</summary>
        public void Play()
        {
            long from;
            lock (sync)
            {
                from = position;
            }
            StartPlayback(from);
        }

        /// <summary>
        /// Stops playback and recording. A recording made after PrepareRecord is written to its file.
        /// </summary>
        public void Stop()
        {
            StopPlayback();
            practicing = false;
            lock (recordSync)
            {
                if (!recording)
                    return;
                recording = false;
                lastRecording = captured.ToArray();
                lastRecordingStart = recordStart;
                captured = new List<float>();
            }
            if (recordPath != null)
                WriteWave(recordPath, lastRecording);
        }

        /// <summary>
        /// Moves the play position. When playing, playback goes on from there unless keepPlaying is
        /// false, in which case it stops there.
        /// </summary>
        public void SeekToTimeStamp(float seconds, bool keepPlaying = true)
        {
            long to = Math.Max(0, (long)Math.Round(seconds * SampleRate));
            bool wasPlaying;
            lock (sync)
            {
                wasPlaying = playing;
            }
            StopPlayback();
            lock (sync)
            {
                position = to;
            }
            if (wasPlaying && keepPlaying)
                StartPlayback(to);
        }

        /// <summary>The play position in seconds, following what the output device has played.</summary>
        public float GetCurrentTimeStamp()
        {
            lock (sync)
            {
                return (float)CurrentSample() / SampleRate;
            }
        }

        #endregion

        #region Volumes

        public void AdjustTrackVolume(string trackName, float volume)
        {
            lock (sync)
            {
                foreach (AudioTrack track in tracks.Where(t => t.name == trackName))
                    track.volume = volume;
            }
        }

        public float GetTrackVolume(string name)
        {
            lock (sync)
            {
                AudioTrack track = tracks.FirstOrDefault(t => t.name == name);
                return track == null ? 0 : track.volume * 100f;
            }
        }

        /// <summary>Puts every track back to the volume it was added with.</summary>
        public void ResetTrackVolumes()
        {
            lock (sync)
            {
                foreach (AudioTrack track in tracks)
                    track.volume = track.defaultVolume;
            }
        }

        public float GetAccompanimentVolume()
        {
            return accompanimentVolume * 100f;
        }

        public void AdjustAccompanimentVolume(float volume)
        {
            accompanimentVolume = volume;
        }

        public float GetCurrentMetronomeVolume()
        {
            lock (sync)
            {
                AudioTrack metronome = tracks.FirstOrDefault(t => t.isMetronome);
                return metronome == null ? 0 : metronome.volume;
            }
        }

        public void AdjustMetronomeVolume(float volume)
        {
            lock (sync)
            {
                foreach (AudioTrack track in tracks.Where(t => t.isMetronome))
                    track.volume = volume;
            }
        }

        #endregion

        #region Recording

        /// <summary>Receives the microphone buffers from RecorderInterface.OnBroadcast.</summary>
        public void RecordingBufferRecieve(short[] samples, int sampleRate)
        {
            float[] buffer = Resample(samples, sampleRate);
            lock (recordSync)
            {
                int keep = Math.Min(buffer.Length, PitchWindow);
                Array.Copy(pitchRing, keep, pitchRing, 0, PitchWindow - keep);
                Array.Copy(buffer, buffer.Length - keep, pitchRing, PitchWindow - keep, keep);
                micSamples += buffer.Length;
                if (recording)
                    captured.AddRange(buffer);
            }
        }

        public bool HasRecording()
        {
            lock (sync)
            {
                return tracks.Any(t => t.isRecording);
            }
        }

        public void RemoveRecordings()
        {
            lock (sync)
            {
                tracks.RemoveAll(t => t.isRecording);
            }
        }

        /// <summary>
        /// Makes the last practice recording a track, moved back by the recording delay so it lines
        /// up with the parts. The hand-off delay (seconds) was for the phone's video export; nothing
        /// here waits on it.
        /// </summary>
        public void AddRecording(double handOffDelay)
        {
            float[] samples;
            long start;
            lock (recordSync)
            {
                if (lastRecording.Length == 0)
                    return;
                samples = Delayed(lastRecording);
                start = lastRecordingStart;
            }
            AddTrack(new AudioTrack { name = TrackName.MyRecording.ExtendedDescriptionAttribute(), samples = samples, start = start, volume = 1f, defaultVolume = 1f, isRecording = true });
        }

        /// <summary>Writes the list of tracks to the console (debug builds).</summary>
        public Task DisplayAudioFilesAsync()
        {
            var list = audioTracks.ToList();
            return Task.Run(() =>
            {
                foreach (AudioTrack track in list)
                    Console.Error.WriteLine($"Mixer track {track.name}: {(double)track.samples.Length / SampleRate:0.00}s from {(double)track.start / SampleRate:0.00}s, volume {track.volume:0.00}");
            });
        }

        public void SetDelay(float ms)
        {
            delayMs = ms;
        }

        public float GetRecordingDelay()
        {
            return delayMs;
        }

        /// <summary>
        /// The next recording is written as a WAV file under this name in the Documents folder when
        /// it stops.
        /// </summary>
        public void PrepareRecord(string fileName)
        {
            recordPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
        }

        /// <summary>Starts recording at the current play position.</summary>
        public void StartRecord()
        {
            long from;
            lock (sync)
            {
                from = CurrentSample();
            }
            lock (recordSync)
            {
                captured = new List<float>();
                recordStart = from;
                recording = true;
            }
        }

        /// <summary>Moves the last recording back by the recording delay and rewrites its file.</summary>
        public void ApplyDelayOnRecording()
        {
            lock (recordSync)
            {
                lastRecording = Delayed(lastRecording);
            }
            if (recordPath != null)
                WriteWave(recordPath, lastRecording);
        }

        /// <summary>
        /// The sung pitch as a fractional MIDI note (0 when none) from the latest microphone
        /// samples, measured with the expected note (0 for none) as a guide against octave slips.
        /// prevNote is the pitch measured before this one, confidence the loudness (RMS x 100).
        /// </summary>
        public double GetPitch(int expectedMidi, out double prevNote, out double confidence, out string debugColor)
        {
            debugColor = "";
            lock (recordSync)
            {
                if (pitchAt != micSamples || pitchExpected != expectedMidi)
                {
                    previousPitch = pitchValue;
                    double rms = SignalAnalysis.Rms(pitchRing);
                    pitchConfidence = rms * 100;
                    pitchValue = rms < 0.005 ? 0 : SignalAnalysis.PitchMidi(pitchRing, SampleRate, expectedMidi);
                    pitchAt = micSamples;
                    pitchExpected = expectedMidi;
                }
                prevNote = previousPitch;
                confidence = pitchConfidence;
                return pitchValue;
            }
        }

        /// <summary>
        /// Plays the test tone and records for its length plus listenMs, then finds the tone in the
        /// recording: the delay from playback to recording in milliseconds, or NaN when the tone
        /// was not heard.
        /// </summary>
        public float TestPing(string wavPath, int listenMs)
        {
            float[] tone;
            using (var stream = File.OpenRead(wavPath))
            {
                tone = ReadWave(stream);
            }
            prePlay();
            lock (sync)
            {
                pingTracks = new List<AudioTrack> { new AudioTrack { name = "ping", samples = tone, volume = 1f } };
            }
            float[] heard;
            try
            {
                lock (recordSync)
                {
                    captured = new List<float>();
                    recording = true;
                }
                StartPlayback(0);
                Thread.Sleep((int)(1000L * tone.Length / SampleRate) + listenMs);
                StopPlayback();
                lock (recordSync)
                {
                    recording = false;
                    heard = captured.ToArray();
                    captured = new List<float>();
                }
            }
            finally
            {
                lock (sync)
                {
                    pingTracks = null;
                    position = 0;
                }
            }

            int lag = SignalAnalysis.FindLag(tone, heard, out double correlation);
            if (lag < 0 || correlation < 0.5)
                return float.NaN;
            return lag * 1000f / SampleRate;
        }

        #endregion

        #region Engine

        private void AddTrack(AudioTrack track)
        {
            lock (sync)
            {
                tracks.RemoveAll(t => t.name == track.name);
                tracks.Add(track);
            }
        }

        private float[] Delayed(float[] samples)
        {
            int skip = (int)Math.Round(delayMs / 1000.0 * SampleRate);
            if (skip <= 0)
                return samples;
            if (skip >= samples.Length)
                return new float[0];
            return samples.Skip(skip).ToArray();
        }

        private long CounterToSample(float counter)
        {
            lock (sync)
            {
                double seconds;
                if (song != null)
                    seconds = song.TicksToSeconds(counter / 100.0 * song.Ppqn);
                else
                    seconds = counter / 100.0 * 60.0 / (mixerBpm > 0 ? mixerBpm : 120);
                return Math.Max(0, (long)Math.Round(seconds * SampleRate));
            }
        }

        // Call with sync held.
        private long CurrentSample()
        {
            if (!playing)
                return position;
            return Math.Min(playStart + (speaker.PlayedSamples - playedBase), EndSample());
        }

        // Call with sync held.
        private long EndSample()
        {
            long end = pingTracks == null ? songSamples : 0;
            foreach (AudioTrack track in pingTracks ?? tracks)
            {
                if (!track.isMetronome)
                    end = Math.Max(end, track.start + track.samples.Length);
            }
            return end;
        }

        private void StartPlayback(long from)
        {
            StopPlayback();
            if (speaker == null)
                speaker = new OutputDevice(SampleRate);
            lock (sync)
            {
                speaker.Clear();
                playStart = from;
                feedPosition = from;
                playedBase = speaker.PlayedSamples;
                playing = true;
                int run = ++generation;
                feeder = new Thread(() => Feed(run)) { IsBackground = true, Name = "Mixer" };
                feeder.Start();
            }
        }

        private void StopPlayback()
        {
            Thread running;
            lock (sync)
            {
                if (!playing)
                    return;
                position = CurrentSample();
                playing = false;
                generation++;
                running = feeder;
                feeder = null;
                speaker.Clear();
            }
            if (running != null && running != Thread.CurrentThread)
                running.Join();
        }

        /// <summary>Keeps the output device about LeadSamples ahead until the end is played.</summary>
        private void Feed(int run)
        {
            var mix = new float[BlockSamples];
            var pcm = new short[BlockSamples];
            while (true)
            {
                lock (sync)
                {
                    if (run != generation)
                        return;
                    long end = EndSample();
                    if (feedPosition >= end)
                    {
                        if (speaker.QueuedSamples == 0)
                        {
                            position = end;
                            playing = false;
                            feeder = null;
                            return;
                        }
                    }
                    else if (speaker.QueuedSamples < LeadSamples)
                    {
                        int n = (int)Math.Min(BlockSamples, end - feedPosition);
                        MixBlock(feedPosition, mix, n);
                        for (int i = 0; i < n; i++)
                            pcm[i] = (short)(Math.Max(-1f, Math.Min(1f, mix[i])) * 32767);
                        speaker.Queue(pcm, n);
                        feedPosition += n;
                        continue;
                    }
                }
                Thread.Sleep(2);
            }
        }

        // Call with sync held.
        private void MixBlock(long from, float[] mix, int count)
        {
            Array.Clear(mix, 0, count);
            foreach (AudioTrack track in pingTracks ?? tracks)
            {
                float gain = track.volume * (track.isAccompaniment ? accompanimentVolume : 1f);
                if (gain == 0 || track.samples.Length == 0)
                    continue;
                if (track.isMetronome)
                {
                    if (pingTracks != null)
                        continue;
                    int first = Array.BinarySearch(clicks, from - track.samples.Length);
                    if (first < 0)
                        first = ~first;
                    for (int c = first; c < clicks.Length && clicks[c] < from + count; c++)
                        AddSamples(mix, from, count, track.samples, clicks[c], gain);
                }
                else
                {
                    AddSamples(mix, from, count, track.samples, track.start, gain);
                }
            }
        }

        private static void AddSamples(float[] mix, long from, int count, float[] samples, long start, float gain)
        {
            long begin = Math.Max(from, start);
            long end = Math.Min(from + count, start + samples.Length);
            for (long s = begin; s < end; s++)
                mix[s - from] += gain * samples[s - start];
        }

        /// <summary>Any PCM or float WAV, as mono samples at the mixer's rate.</summary>
        private static float[] ReadWave(Stream stream)
        {
            using (var reader = new WaveFileReader(stream))
            {
                ISampleProvider source = reader.ToSampleProvider();
                if (source.WaveFormat.Channels == 2)
                    source = new StereoToMonoSampleProvider(source);
                if (source.WaveFormat.SampleRate != SampleRate)
                    source = new WdlResamplingSampleProvider(source, SampleRate);
                int channels = source.WaveFormat.Channels;
                var samples = new List<float>();
                var buffer = new float[4096 * channels];
                int read;
                while ((read = source.Read(buffer.AsSpan())) > 0)
                {
                    for (int i = 0; i + channels <= read; i += channels)
                        samples.Add(buffer[i]);
                }
                return samples.ToArray();
            }
        }

        private static void WriteWave(string path, float[] samples)
        {
            using (var writer = new WaveFileWriter(path, new WaveFormat(SampleRate, 16, 1)))
            {
                writer.WriteSamples(samples, 0, samples.Length);
            }
        }

        /// <summary>Microphone samples as floats at the mixer's rate (linear, continuous across buffers).</summary>
        private float[] Resample(short[] samples, int sampleRate)
        {
            if (sampleRate == SampleRate || sampleRate <= 0)
                return samples.Select(s => s / 32768f).ToArray();
            lock (recordSync)
            {
                if (micRate != sampleRate)
                {
                    micRate = sampleRate;
                    micPhase = 0;
                    micLast = 0;
                }
                double step = (double)sampleRate / SampleRate;
                var output = new List<float>();
                // micPhase is the input position of the next output sample; -1 stands for the
                // last sample of the previous buffer.
                while (micPhase < samples.Length - 1)
                {
                    int i = (int)Math.Floor(micPhase);
                    double f = micPhase - i;
                    float a = i < 0 ? micLast : samples[i] / 32768f;
                    float b = samples[i + 1] / 32768f;
                    output.Add((float)(a + (b - a) * f));
                    micPhase += step;
                }
                micPhase -= samples.Length;
                if (samples.Length > 0)
                    micLast = samples[samples.Length - 1] / 32768f;
                return output.ToArray();
            }
        }

        #endregion
    }
}
