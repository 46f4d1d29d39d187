using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Midi;
using SoundFont = MeltySynth.SoundFont;
using Synthesizer = MeltySynth.Synthesizer;
using SynthesizerSettings = MeltySynth.SynthesizerSettings;

namespace EvsaRix.Sound
{
    /// <summary>
    /// A standard MIDI file read with NAudio.Midi: its tracks that hold notes, the tempo map and the
    /// time signature, and the rendering of tracks to mono PCM with MeltySynth.
    /// </summary>
    internal class MidiSong
    {
        internal class Part
        {
            public string Name;
            public List<MidiEvent> Events;
            public List<NoteOnEvent> Notes;
        }

        public int Ppqn;
        public long TotalTicks;
        public int Numerator = 4;
        public int Denominator = 4;
        public List<Part> Parts = new List<Part>();

        // Tempo map: tick where each tempo starts, the seconds at that tick, seconds per tick.
        private readonly List<long> tempoTicks = new List<long>();
        private readonly List<double> tempoSeconds = new List<double>();
        private readonly List<double> secondsPerTick = new List<double>();

        /// <summary>
        /// A bpmOverride above 0 replaces every tempo of the file by that one tempo (quarter notes per
        /// minute).
        /// </summary>
        public static MidiSong Read(Stream stream, int bpmOverride)
        {
            var file = new MidiFile(stream, false);
            var song = new MidiSong { Ppqn = file.DeltaTicksPerQuarterNote };

            var tempos = new SortedDictionary<long, int>();
            bool timeSignatureSeen = false;
            for (int t = 0; t < file.Tracks; t++)
            {
                string name = null;
                var notes = new List<NoteOnEvent>();
                var channelEvents = new List<MidiEvent>();
                foreach (MidiEvent ev in file.Events[t])
                {
                    song.TotalTicks = Math.Max(song.TotalTicks, ev.AbsoluteTime);
                    if (ev is TempoEvent tempo)
                        tempos[ev.AbsoluteTime] = tempo.MicrosecondsPerQuarterNote;
                    else if (ev is TimeSignatureEvent signature && !timeSignatureSeen)
                    {
                        song.Numerator = signature.Numerator;
                        song.Denominator = 1 << signature.Denominator;
                        timeSignatureSeen = true;
                    }
                    else if (ev is TextEvent text && text.MetaEventType == MetaEventType.SequenceTrackName && name == null)
                        name = text.Text;
                    else if ((int)ev.CommandCode < 0xF0)
                    {
                        channelEvents.Add(ev);
                        if (MidiEvent.IsNoteOn(ev))
                            notes.Add((NoteOnEvent)ev);
                    }
                }
                if (notes.Count > 0)
                    song.Parts.Add(new Part { Name = string.IsNullOrWhiteSpace(name) ? "Track " + (t + 1) : name.Trim(), Events = channelEvents, Notes = notes });
            }

            if (bpmOverride > 0)
            {
                tempos.Clear();
                tempos[0] = 60000000 / bpmOverride;
            }
            else if (!tempos.ContainsKey(0))
            {
                // A file without a tempo at its start plays at the MIDI default of 120 bpm there.
                tempos[0] = 500000;
            }

            double seconds = 0;
            foreach (var tempo in tempos)
            {
                if (song.tempoTicks.Count > 0)
                    seconds += (tempo.Key - song.tempoTicks.Last()) * song.secondsPerTick.Last();
                song.tempoTicks.Add(tempo.Key);
                song.tempoSeconds.Add(seconds);
                song.secondsPerTick.Add(tempo.Value / 1000000.0 / song.Ppqn);
            }
            return song;
        }

        /// <summary>Each tempo of the map: its tick and its quarter notes per minute.</summary>
        public IEnumerable<KeyValuePair<long, float>> Tempos()
        {
            for (int i = 0; i < tempoTicks.Count; i++)
                yield return new KeyValuePair<long, float>(tempoTicks[i], (float)(60.0 / (secondsPerTick[i] * Ppqn)));
        }

        public double TicksToSeconds(double tick)
        {
            int i = tempoTicks.Count - 1;
            while (i > 0 && tempoTicks[i] > tick)
                i--;
            return tempoSeconds[i] + (tick - tempoTicks[i]) * secondsPerTick[i];
        }

        /// <summary>
        /// Renders the channel events to mono samples at sampleRate, note numbers moved by transpose
        /// semitones. The result covers the song to its last tick plus one second of release.
        /// </summary>
        public float[] Render(SoundFont soundFont, IEnumerable<MidiEvent> events, int transpose, int sampleRate)
        {
            var synthesizer = new Synthesizer(soundFont, new SynthesizerSettings(sampleRate) { EnableReverbAndChorus = false });
            int length = (int)Math.Ceiling((TicksToSeconds(TotalTicks) + 1.0) * sampleRate);
            var left = new float[length];
            var right = new float[length];
            int position = 0;

            foreach (MidiEvent ev in events.OrderBy(e => e.AbsoluteTime))
            {
                int at = Math.Min(length, (int)Math.Round(TicksToSeconds(ev.AbsoluteTime) * sampleRate));
                if (at > position)
                {
                    synthesizer.Render(left.AsSpan(position, at - position), right.AsSpan(position, at - position));
                    position = at;
                }
                int message = ev.GetAsShortMessage();
                int command = message & 0xF0;
                int data1 = (message >> 8) & 0x7F;
                int data2 = (message >> 16) & 0x7F;
                if (command == 0x80 || command == 0x90)
                    data1 = Math.Max(0, Math.Min(127, data1 + transpose));
                synthesizer.ProcessMidiMessage(message & 0x0F, command, data1, data2);
            }
            if (length > position)
                synthesizer.Render(left.AsSpan(position), right.AsSpan(position));

            var mono = new float[length];
            for (int i = 0; i < length; i++)
                mono[i] = (left[i] + right[i]) * 0.5f;
            return mono;
        }
    }
}
