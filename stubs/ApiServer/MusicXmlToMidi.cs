// Backend stand-in: the server's MusicXML-to-MIDI step. One MIDI track per MusicXML part, named by
// its part-name (the app offers the track names as the parts to sing), with the score's tempo
// marks and time signature on the first track.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NAudio.Midi;

namespace EvsaRix.ApiServer
{
    public static class MusicXmlToMidi
    {
        const int Ppqn = 480;
        static readonly Dictionary<string, int> Steps = new() { ["C"] = 0, ["D"] = 2, ["E"] = 4, ["F"] = 5, ["G"] = 7, ["A"] = 9, ["B"] = 11 };
        static readonly Dictionary<string, double> BeatUnits = new() { ["whole"] = 4, ["half"] = 2, ["quarter"] = 1, ["eighth"] = 0.5, ["16th"] = 0.25 };

        public static XDocument Parse(string xml)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using var reader = XmlReader.Create(new StringReader(xml), settings);
            return XDocument.Load(reader);
        }

        public static byte[] Convert(XDocument doc)
        {
            var names = doc.Descendants("score-part").ToDictionary(e => (string)e.Attribute("id"), e => ((string)e.Element("part-name") ?? "").Trim());
            var parts = doc.Root.Elements("part").ToList();
            if (!parts.Any()) throw new InvalidDataException("The score has no parts.");
            var events = new MidiEventCollection(1, Ppqn);
            var tempos = new SortedDictionary<long, double>();
            var timeSigs = new SortedDictionary<long, (int beats, int beatType)>();
            int channel = 0;
            foreach (var part in parts)
            {
                int track = events.Tracks;
                events.AddTrack();
                channel = channel + 1 == 10 ? 11 : channel + 1;
                if (channel > 16) channel = 1;
                names.TryGetValue((string)part.Attribute("id") ?? "", out var name);
                var list = events.GetTrackEvents(track); // added directly: AddEvent would move channel events off track 0
                list.Add(new TextEvent(string.IsNullOrEmpty(name) ? (string)part.Attribute("id") : name, MetaEventType.SequenceTrackName, 0));
                list.Add(new PatchChangeEvent(0, channel, 52));
                double divisions = 1, time = 0, lastStart = 0;
                var open = new Dictionary<int, NoteOnEvent>(); // tied notes still sounding, by key
                foreach (var measure in part.Elements("measure"))
                {
                    foreach (var el in measure.Elements())
                    {
                        long Ticks(double t) => (long)Math.Round(t * Ppqn / divisions);
                        switch (el.Name.LocalName)
                        {
                            case "attributes":
                                divisions = (double?)el.Element("divisions") ?? divisions;
                                var ts = el.Element("time");
                                if (ts?.Element("beats") != null && int.TryParse(ts.Element("beats").Value.Trim(), out var b))
                                    timeSigs[Ticks(time)] = (b, (int?)ts.Element("beat-type") ?? 4);
                                break;
                            case "backup":
                                time -= (double)el.Element("duration");
                                break;
                            case "forward":
                                time += (double)el.Element("duration");
                                break;
                            case "direction":
                            case "sound":
                                var tempo = ReadTempo(el);
                                if (tempo > 0) tempos[Ticks(time)] = tempo;
                                break;
                            case "note":
                                if (el.Element("grace") != null || el.Element("cue") != null) break;
                                double dur = double.Parse(el.Element("duration")?.Value.Trim() ?? "0", System.Globalization.CultureInfo.InvariantCulture);
                                double start = el.Element("chord") != null ? lastStart : time;
                                var pitch = el.Element("pitch");
                                if (pitch != null && el.Element("rest") == null)
                                {
                                    int key = 12 * ((int)pitch.Element("octave") + 1) + Steps[pitch.Element("step").Value.Trim().ToUpperInvariant()] + (int)Math.Round((double?)pitch.Element("alter") ?? 0);
                                    var ties = el.Elements("tie").Select(t => (string)t.Attribute("type")).ToList();
                                    if (ties.Contains("stop") && open.TryGetValue(key, out var held))
                                        held.NoteLength = (int)(Ticks(start + dur) - held.AbsoluteTime);
                                    else
                                    {
                                        var on = new NoteOnEvent(Ticks(start), channel, Math.Clamp(key, 0, 127), 90, (int)Math.Max(1, Ticks(start + dur) - Ticks(start)));
                                        list.Add(on);
                                        list.Add(on.OffEvent);
                                        held = on;
                                    }
                                    if (ties.Contains("start")) open[key] = held; else open.Remove(key);
                                }
                                lastStart = start;
                                if (el.Element("chord") == null) time += dur;
                                break;
                        }
                    }
                }
            }
            if (!tempos.Any()) tempos[0] = 120;
            foreach (var t in tempos) events[0].Add(new TempoEvent((int)(60000000 / t.Value), t.Key));
            foreach (var t in timeSigs) events[0].Add(new TimeSignatureEvent(t.Key, t.Value.beats, (int)Math.Log2(t.Value.beatType), 24, 8));
            events.PrepareForExport();
            using var ms = new MemoryStream();
            MidiFile.Export(ms, events);
            return ms.ToArray();
        }

        // Quarter notes per minute from <sound tempo> or a <metronome> mark.
        static double ReadTempo(XElement el)
        {
            var sound = el.Name.LocalName == "sound" ? el : el.Element("sound");
            if (double.TryParse((string)sound?.Attribute("tempo"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var q)) return q;
            var metronome = el.Descendants("metronome").FirstOrDefault();
            if (metronome == null || !double.TryParse(metronome.Element("per-minute")?.Value.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var perMinute)) return 0;
            BeatUnits.TryGetValue(metronome.Element("beat-unit")?.Value.Trim() ?? "quarter", out var unit);
            if (unit == 0) unit = 1;
            if (metronome.Element("beat-unit-dot") != null) unit *= 1.5;
            return perMinute * unit;
        }
    }
}
