/*
 * Draws a scrolling note view with CocosSharp and, on a background thread, moves it in step with
 * the SoundMixer playback clock while plotting the sung pitch. The constructor builds a
 * background, a beat_layer that holds the beat lines, the drawn track notes (part1) and the
 * feedback draw node, and a non-scrolling pitch-label layer with a centerline at x=500.
 * RenderTracks moves the selected track to the end and stores its note spans last in
 * noteCollection, which GameLoop reads to find the expected MIDI note under counter. Start runs
 * GameLoop or PreviewLoop until Stop clears MainScreenOpen. Both loops advance counter at 100
 * units per beat, scroll beat_layer by it, push progress to the slider and label on the main
 * thread, and call ResetScreen when playback wraps or ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using EvsaRix.App.CustomControls;
using static EvsaRix.App.Enigne.Manager;
using ObsaVia.DTO.Device;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvsaRix.App.CocosSharp_Elements
{

    public class GameScene : CCScene
    {
        const bool VIZ_DEBUG = false;
        public IDictionary<int, int> midi_map;
        public double final_pos;
        private CustomSlider songScroller;
        private CustomLabelMedium lbl;

        /// <summary>
        /// Spacing between beat lines, set by setBeatLines: one beat of 100 units divided into
        /// mixerDenomiator/4 parts.
        /// </summary>
        private float horizStep;
        private CCDrawNode real_time;
        private CCLayer feedback_layer;
        private SongScreenDTO dto;
        private CCLayer beat_layer;
        private CCLayer part1;
        private CCLabel debugLabel;
        /// <summary>
        /// One dictionary per rendered track, mapping a note's (start, end) span in scroll units to
        /// its MIDI number; RenderTracks always adds the selected track's dictionary last.
        /// </summary>
        private List<Dictionary<Tuple<double, double>, int>> noteCollection;

        /// <summary>
        /// Preview pacing target of one sixtieth of a second; GameLoop instead sleeps
        /// MILLISECONDS_PER_FRAME (16 ms) while practice is paused.
        /// </summary>
        private const double SECONDS_PER_FRAME = 1.0 / 60;
        private const int MILLISECONDS_PER_FRAME = 16;

        /// <summary>
        /// Scroll position in layer units, 100 per beat; the playback loops and ResetScreen write
        /// it, and queued main-thread callbacks read it.
        /// </summary>
        public float counter;
        public int mapNote = 10;
        /// <summary>
        /// Track palette indexed by track position in RenderTracks, so at most eight tracks can be
        /// coloured; MutedColors is a darker set in the same order.
        /// </summary>
        private List<CCColor4B> colors = new List<CCColor4B>() {
            new CCColor4B(23, 116, 255),
            new CCColor4B(19, 255, 223),
            new CCColor4B(164, 42, 255),
            new CCColor4B(255, 125, 125),
            new CCColor4B(64, 157, 168),
            new CCColor4B(255, 145, 0),
            new CCColor4B(0, 228, 255),
            new CCColor4B(55, 235, 86)
        };

        private List<CCColor4B> MutedColors = new List<CCColor4B>() {
            new CCColor4B(25, 62, 137),
            new CCColor4B(24, 118, 124),
            new CCColor4B(82, 33, 137),
            new CCColor4B(119, 66, 84),
            new CCColor4B(42, 79, 102),
            new CCColor4B(119, 74, 34),
            new CCColor4B(16, 107, 137),
            new CCColor4B(38, 110, 69)
        };

        public bool MainScreenOpen = true;

        /// <summary>
        /// Confidence samples taken while a note is expected (singing) or not (quiet); each list
        /// starts with one value so the median lookups in GameLoop never index an empty list.
        /// </summary>
        private List<double> volumeSinging = new List<double> { 30 };
        private List<double> volumeQuiet = new List<double> { 0 };

        /// <summary>
        /// Colour of the unmatched feedback trail, kept between RealtimeDraw calls so that it fades
        /// one step per call.
        /// </summary>
        public float realtimedraw_r = 0.4f;
        public float realtimedraw_g = 0.4f;
        public float realtimedraw_b = 0.4f;
        public float realtimedraw_a = 1.0f;

        /// <summary>
        /// Build order matters: beat_layer must exist before setBeatLines adds to it, part1 before
        /// RenderTracks fills it, and songScroller must be stored before RenderTracks sets its
        /// Maximum.
        /// </summary>
        public GameScene(ref CustomSlider songScroller, SongScreenDTO dto, CCGameView gameView) : base(gameView)
        {
            this.dto = dto;

            this.midi_map = createMidiDictionary();
            var bg = new CCLayerColor(new CCColor4B { A = 100, B = 71, G = 51, R = 35 });
            var bgsprite = new CCSprite("background_sprite_sheet")
            {
                PositionX = 0,
                PositionY = 0,
                Scale = 3.0f,
            };

            bg.Opacity = 255;
            bg.AddChild(bgsprite);
            AddChild(bg);

            beat_layer = new CCLayer();
            part1 = new CCLayer();

            beat_layer.AddChild(part1);


            setBeatLines(dto);

            real_time = new CCDrawNode();
            feedback_layer = new CCLayer();
            feedback_layer.AddChild(real_time);

            beat_layer.AddChild(feedback_layer);

            AddChild(beat_layer);
            // Added to the scene rather than to beat_layer, so the labels and centerline stay
            // fixed while the notes scroll beneath them.
            AddChild(PitchLabelsAndCenterlineLayer());
            this.songScroller = songScroller;

            RenderTracks(dto);
        }

        /// <summary>
        /// Swaps in a fresh draw node; because real_time is reassigned, later Draw calls target the
        /// new node rather than the removed one.
        /// </summary>
        public void ClearFeedback()
        {
            feedback_layer.Children.Clear();
            real_time = new CCDrawNode();
            feedback_layer.AddChild(real_time);
        }

        public CCLayer PitchLabelsAndCenterlineLayer()
        {
            CCLayer layer = new CCLayer();
            // Only the first 42 entries get a label, placed 30 units apart from y=20 to y=1250;
            // row i sits 2 units above midi_map key 40+i (key 40 maps to 18).
            string[] notes = { "E2", "F2", "#/b", "G2", "#/b", "A2", "#/b", "B2", "C3", "#/b", "D3", "#/b", "E3", "F3", "#/b", "G3", "#/b", "A3", "#/b", "B3", "C4", "#/b", "D4", "#/b", "E4", "F4", "#/b", "G4", "#/b", "A4", "#/b", "B4", "C5", "#/b", "D5", "#/b", "E5", "F5", "#/b", "G5", "#/b", "A5", "#/b", "B5", "C6", "#/b", "D6" };
            for (int i = 0; i < 42; i++)
            {
                CCLabel pitchLabel = new CCLabel(notes[i], "arial", 29)
                {
                    Color = new CCColor3B(181, 181, 181),
                    PositionX = 40,
                    PositionY = 20 + 30 * i,
                };
                layer.AddChild(pitchLabel);
            }
            CCDrawNode verticalLine = new CCDrawNode();
            // Fixed playback line: content at x=500+counter in beat_layer lines up here once
            // beat_layer is shifted by -counter.
            verticalLine.DrawLine(new CCPoint(500, 0), new CCPoint(500, 1400), 1f, new CCColor4B(255, 228, 0));
            layer.AddChild(verticalLine);

            return layer;
        }

        /// <summary>
        /// Returns a layer holding one label and keeps that label in debugLabel; this method does
        /// not add the layer to the scene.
        /// </summary>
        public CCLayer DebugLayer()
        {
            CCLayer layer = new CCLayer();
            debugLabel = new CCLabel("Debug Information...", "monospace", 29)
            {
                Color = new CCColor3B(255, 255, 255),
                PositionX = 200,
                PositionY = 1200
            };
            layer.AddChild(debugLabel);

            return layer;
        }

        public void setBeatLines(SongScreenDTO dto)
        {
            float pos = 500;
            // With mixerDenomiator 4 the step is 100 (one beat); with 8 it is 50.
            horizStep = 100 / (SoundMixer.mixerDenomiator / 4.0f);
            // Sets the scale that the note spans share and that caps the bpm lookups at
            // worldLength * beat_width.
            dto.beat_width = 100f;

            // Draws round(worldLength*mixerDenomiator/4)+15 lines starting at x=500; for example,
            // worldLength 10 with denominator 4 runs i from 30 down to 6, giving 25 lines that
            // reach past the song end.
            for (int i = Convert.ToInt32((float)dto.worldLength * (SoundMixer.mixerDenomiator / 4.0f)) + 20; i > 5; i--)
            {
                CCDrawNode verticalLine = new CCDrawNode();
                verticalLine.DrawLine(new CCPoint(pos, 0), new CCPoint(pos, 1400), 1.5f, new CCColor4B(255, 255, 255));
                pos += horizStep;
                beat_layer.AddChild(verticalLine);
            }
        }

        public void scrollLayer(float pos)
        {
            // Shifting left by pos places content at x=500+pos on the fixed centerline.
            beat_layer.PositionX = -pos;
        }

        /// <summary>
        /// Stores the slider and label that the loop updates, then starts and returns a background
        /// thread that runs PreviewLoop or GameLoop until Stop clears MainScreenOpen.
        /// </summary>
        public System.Threading.Thread Start(CustomSlider songScrollController, CustomLabelMedium label, bool isPreview = false)
        {
            songScroller = songScrollController;
            lbl = label;
            MainScreenOpen = true;
            System.Threading.Thread thread;
            if (isPreview)
            {
                thread = new System.Threading.Thread(new System.Threading.ThreadStart(PreviewLoop))
                {
                    IsBackground = true
                };
            }
            else
            {
                thread = new System.Threading.Thread(new System.Threading.ThreadStart(GameLoop))
                {
                    IsBackground = true
                };
            }
            
            thread.Start();
            return thread;
        }

        public void Stop()
        {
            // The loops check this flag once per iteration, so the thread exits after its current
            // step; queued main-thread updates also check it before touching the controls.
            MainScreenOpen = false;
        }

        public float getScrollConstant()
        {
            // Scroll speed in units per second at 100 units per beat: 120 bpm gives 100 / 0.5 =
            // 200. With bpm 0 the float division gives infinity and the result is 0, so scrolling
            // stops.
            return (100f / (60f / dto.bpm));
        }

        private void GameLoop()
        {

            // Half the recording delay divided by 1000, so a delay of 200 gives 0.1; every clock
            // reading is moved back by this amount and clamped at 0.
            float timeShift = SoundMixer.GetRecordingDelay() / 2.0f / 1000.0f;
            float timestamp = Math.Max(0, SoundMixer.GetCurrentTimeStamp() - timeShift);
            float currTimestamp = timestamp;
            float prevTimestamp = currTimestamp;
            float playbackCounterShift;
            // The selected track's note spans are read once here, so a later RenderTracks call
            // does not change what this loop compares against.
            var last = noteCollection.Last();
            float bleedFactor = 1.25f;
            bool didStart = false;
            double prevNote;
            double prevProb = 0;


            while (MainScreenOpen)
            {
                // While practice is paused, the loop polls at about frame rate without advancing
                // counter.
                if (!SoundMixer.practicing)
                {
                    System.Threading.Thread.Sleep(MILLISECONDS_PER_FRAME);
                    continue;
                }
                float nowTimestamp = Math.Max(0, SoundMixer.GetCurrentTimeStamp() - timeShift);
                // Iterations where the clock has not moved are skipped, so counter only advances
                // on new readings.
                if (nowTimestamp == prevTimestamp)
                {
                    System.Threading.Thread.Sleep(1);
                    continue;
                }
                prevTimestamp = currTimestamp;
                currTimestamp = nowTimestamp;
                // Tempo at the current position comes from the last bpmChanges entry whose key is
                // at or before counter, capped at the song width; the same value is pushed to the
                // mixer.
                dto.bpm = dto.bpmChanges.LastOrDefault(x => x.Key <= Math.Min(counter, dto.worldLength * dto.beat_width)).Value;
                SoundMixer.mixerBpm = dto.bpm;
                // Example: at 120 bpm with 1/60 s between readings, counter moves 200/60 ≈ 3.33
                // units; the clamp keeps counter at 0 or above if the clock steps back.
                playbackCounterShift = (currTimestamp - prevTimestamp) * getScrollConstant();
                counter = Math.Max(0, counter + playbackCounterShift);
                scrollLayer(counter);
                // Main-thread updates are queued only when counter is more than 0.1 ahead of the
                // slider, and the callback rechecks MainScreenOpen because it may run after Stop.
                if (counter - songScroller.Value > 0.1) {
                    Device.BeginInvokeOnMainThread(() => {
                        if (MainScreenOpen)
                        {
                            songScroller.Value = counter;
                            lbl.Text = convertToTime(currTimestamp);
                        }
                    });
                }

                // Once playback has started, a reading of 0, a return to the starting time, or
                // nearing song_length ends the pass. The end test equals raw clock + timeShift ≥
                // song_length, so with timeShift 0.1 and length 60 it fires at a raw time of 59.9.
                if (didStart && (currTimestamp == 0 || currTimestamp == timestamp || currTimestamp + (2 * timeShift) >= dto.song_length))
                {
                    MessagingCenter.Send(this, "RestartTrack");
                    ResetScreen();
                    didStart = false;
                    continue;
                }
                
                if (currTimestamp > 0 && !didStart)
                {
                    didStart = true;
                }

                // Expected MIDI note: the span in the selected track that strictly contains
                // counter; between notes, FirstOrDefault gives a default pair whose Value is 0.
                int index = last.FirstOrDefault(e => e.Key.Item1 < counter && e.Key.Item2 > counter).Value;

                string debugColor = "";
                double confidence = 0;
                var pitch = SoundMixer.GetPitch(index, out prevNote, out confidence, out debugColor);

                if (index > 0)
                {
                    volumeSinging.Add(confidence);
                    volumeSinging.Sort();
                    // The lists stay sorted; past 256 samples only the middle 128 remain (at 257
                    // the 64 lowest and 65 highest are dropped), which trims outliers at both
                    // ends.
                    if (volumeSinging.Count > 256)
                    {
                        volumeSinging = volumeSinging.Skip(64).Take(128).ToList();
                    }
                }
                else
                {
                    volumeQuiet.Add(confidence);
                    volumeQuiet.Sort();
                    if (volumeQuiet.Count > 256)
                    {
                        volumeQuiet = volumeQuiet.Skip(64).Take(128).ToList();
                    }
                }
                // Medians of the sorted lists set the threshold: the quiet median plus a fifth of
                // the singing median; with the starting values it begins at 0 + 0.2*30 = 6.
                double quietMid = volumeQuiet[(volumeQuiet.Count - 1) / 2];
                double loudMid = volumeSinging[(volumeSinging.Count - 1) / 2] * .2 + quietMid;
                if (confidence >= loudMid && pitch != 0)
                {
                    // The sung pitch matches within 1.25 semitones of the expected note, and the
                    // values shifted by an octave (12 semitones) either way are tested too.
                    bool match = pitch > index - bleedFactor && pitch < index + bleedFactor;
                    bool octave_down_match = (pitch - 12) > index - bleedFactor && (pitch - 12) < index + bleedFactor;
                    bool octave_up_match = (pitch + 12) > index - bleedFactor && (pitch + 12) < index + bleedFactor;

                    if (match || octave_down_match || octave_up_match)
                    {
                        Draw(index, (int)counter, true, prevNote, debugColor);
                    }
                    else if (pitch > 0 && pitch / prevProb < 1.05 && pitch / prevProb > .95)
                    {
                        // A pitch that misses the expected note is still plotted in the trail
                        // colour if it lies within 5% of the running pitch average, which filters
                        // out jumps; while prevProb is 0 the ratio is infinite, so nothing is
                        // drawn.
                        Draw(pitch, (int)counter, false, prevNote, debugColor);
                    }
                    // Running average that halves the weight of older pitches at each update; for
                    // example, 0 followed by 220 gives 110.
                    prevProb = (prevProb + pitch) / 2;
                }
            }
        }

        private void PreviewLoop()
        {
            // Unlike GameLoop, the preview has no practicing check and no recording-delay shift,
            // and counter is not clamped at 0.
            float prevTimestamp = 0;
            float currTimestamp = SoundMixer.GetCurrentTimeStamp();
            float originalTimestamp = currTimestamp;
            bool didStart = false;
            float prevActual = currTimestamp;

            while (MainScreenOpen)
            {
                float playbackCounterShift;

                // Sleeps off the rest of the frame: a delta of 0.005 s gives a sleep of
                // round(1000*(1/60 - 0.005)) = 12 ms.
                float delta = Math.Max(0, SoundMixer.GetCurrentTimeStamp() - prevTimestamp);
                if (delta < SECONDS_PER_FRAME)
                {
                    System.Threading.Thread.Sleep((int)Math.Round(1000 * (SECONDS_PER_FRAME - delta)));
                }
                dto.bpm = dto.bpmChanges.LastOrDefault(x => x.Key <= Math.Min(counter, dto.worldLength * dto.beat_width)).Value;
                SoundMixer.mixerBpm = dto.bpm;
                prevTimestamp = currTimestamp;
                currTimestamp = SoundMixer.GetCurrentTimeStamp();
                // The advance is measured from prevActual, the reading taken in the previous
                // iteration.
                playbackCounterShift = (currTimestamp - prevActual) * getScrollConstant();
                counter += playbackCounterShift;
                scrollLayer(counter);

                if (currTimestamp > 0 && !didStart)
                {
                    didStart = true;
                }
                if (counter - songScroller.Value > 0.1)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        if (MainScreenOpen)
                        {
                            songScroller.Value = counter;
                            lbl.Text = convertToTime(currTimestamp);
                        }
                    });
                }

                // The prevActual test stops a restart from repeating while the clock sits still,
                // for example when paused at the starting time; unlike GameLoop, the iteration
                // carries on so prevActual is still updated.
                if (didStart && prevActual != currTimestamp && (currTimestamp == 0 || currTimestamp == originalTimestamp || currTimestamp >= dto.song_length))
                {
                    MessagingCenter.Send(this, "RestartPreview");
                    ResetScreen();
                    didStart = false;
                }
                prevActual = currTimestamp;
            }
        }
        
		public void Draw(double input_line, int counter, bool matched, double confidence, string debugColor="") {

			// The integer part picks the MIDI row (capped at the map's last key, 107) and the
			// fraction adds up to one 30-unit row: 60.5 gives 61*30-1212 + 15 = 633.
			int key = Math.Min(Convert.ToInt32(Math.Truncate(input_line)), this.midi_map.Last().Key);
			double decimalPart = input_line - Math.Truncate(input_line);

			double pos = this.midi_map[key] + (30 * decimalPart);

			// counter becomes the mark's x position in beat_layer coordinates.
			RealtimeDraw(real_time, pos, counter, matched, confidence, debugColor);
        }

        public void RealtimeDraw(CCDrawNode note, double Yaxis, float pos, bool matched, double confidence, string debugColor = "")
        {
            // A match resets the trail colour to red; each unmatched call moves every channel 10%
            // toward 0.407 (the fixed point of 0.9x + 0.0407), so 0.918 becomes about 0.867.
            if (matched)
            {
                realtimedraw_r = 0.918f;
                realtimedraw_g = 0.318f;
                realtimedraw_b = 0.318f;
                realtimedraw_a = 1.0f;
            }
            else {
                realtimedraw_r = 0.9f * realtimedraw_r + 0.0407f;
                realtimedraw_g = 0.9f * realtimedraw_g + 0.0407f;
                realtimedraw_b = 0.9f * realtimedraw_b + 0.0407f;
                realtimedraw_a = 0.5f;
            }

            // Named debug colours from GetPitch override the trail colour. Each mark is a 2-unit
            // segment, 10 wide with round caps, at x = pos + 493, just left of the centerline
            // after scrolling.
            if (debugColor == "green")
            {
                note.DrawLine(new CCPoint(pos + 493, (float)Yaxis), new CCPoint(pos + 495, (float)Yaxis), 10, new CCColor4F(0.3f, 1.0f, 0.3f, 1.0f), CCLineCap.Round);
            }
            else if (debugColor == "blue")
            {
                note.DrawLine(new CCPoint(pos + 493, (float)Yaxis), new CCPoint(pos + 495, (float)Yaxis), 10, new CCColor4F(0.3f, 0.3f, 1.0f, 1.0f), CCLineCap.Round);
            }
            else if (debugColor == "yellow")
            {
                note.DrawLine(new CCPoint(pos + 493, (float)Yaxis), new CCPoint(pos + 495, (float)Yaxis), 10, new CCColor4F(1.0f, 1.0f, 0.3f, 1.0f), CCLineCap.Round);
            }
            else if (debugColor == "purple")
            {
                note.DrawLine(new CCPoint(pos + 493, (float)Yaxis), new CCPoint(pos + 495, (float)Yaxis), 10, new CCColor4F(1.0f, 0.3f, 1.0f, 1.0f), CCLineCap.Round);
            }
            else if (debugColor == "orange")
            {
                note.DrawLine(new CCPoint(pos + 493, (float)Yaxis), new CCPoint(pos + 495, (float)Yaxis), 10, new CCColor4F(1.0f, 0.7f, 0.3f, 1.0f), CCLineCap.Round);
            }
            else
            {
                note.DrawLine(new CCPoint(pos + 493, (float)Yaxis), new CCPoint(pos + 495, (float)Yaxis), 10, new CCColor4F(realtimedraw_r, realtimedraw_g, realtimedraw_b, 1.0f), CCLineCap.Round);
            }
        }

        /// <summary>
        /// Rewinds the mixer, the scroll and counter; drawn feedback stays until ClearFeedback is
        /// called. lbl is null-checked because only Start sets it.
        /// </summary>
        public void ResetScreen()
        {
            SoundMixer.SeekToTimeStamp(0);
            beat_layer.PositionX = 0;
            counter = 0;
            Device.BeginInvokeOnMainThread(() => {
                songScroller.Value = 0;
                if (lbl != null)
                {
                    lbl.Text = convertToTime(0);
                }
            });
        }

        public void RenderTracks(SongScreenDTO dto, bool shift = true)
        {
            // Removes previously drawn notes so that a repeat call does not stack copies in part1.
            if (part1.Children != null && part1.Children.Count > 0)
            {
                part1.RemoveAllChildren(true);
            }


            var track_colors = new List<CCColor4B>();
            for (int i = 0; i < dto.VisualTracks.Count; i++)
            {
                // A muted track takes the darker palette entry at the same index.
                track_colors.Add(dto.VisualTracks[i].IsMuted ? MutedColors[i]: colors[i]);
            }

            // The selected track (dto.index) moves to the end of both lists and is drawn white:
            // tracks [A, B, C] with index 0 become [B, C, A] with colours [B, C, white]. Drawing
            // it last puts it on top, and its dictionary ends up last for GameLoop.
            track_colors.RemoveAt(dto.index);
            track_colors.Add(new CCColor4B(255,255,255));
            var trackshift = dto.VisualTracks.ToList();

            trackshift.Add(trackshift[dto.index]);
            trackshift.RemoveAt(dto.index);

            noteCollection = new List<Dictionary<Tuple<double, double>, int>>();

            for (int j = 0; j < trackshift.Count; j++)
            {
                var track = trackshift[j];
                var track_color = track_colors[j];
                double pos = 500;
                var dict = new Dictionary<Tuple<double,double>, int>();
                for (int i = 0; i < track.Notes.Count; i++)
                {
                    foreach (Note note in track.Notes[i])
                    {
                        // Offsets and lengths are in beats at 100 units each, measured from the
                        // x=500 line.
                        pos = 500 + note.NoteOffset * 100;
                        if (note.IsRestNote == false){
                            try
                            {
                                // Only the selected (last) track is transposed, by 12 semitones
                                // per shiftAmount and capped at 107; the shifted number is written
                                // back onto the Note object.
                                if (shift && j == trackshift.Count - 1)
                                {
                                    note.MidiNoteNumber = (Math.Min(note.MidiNoteNumber + (12 * dto.shiftAmount), 107));
                                }

                                // Both ends are pulled in 15 units so that consecutive notes show
                                // a gap; a MIDI number outside 0–107 throws here, before anything
                                // is added.
                                CCPoint start = new CCPoint((float)pos + 15, (float)midi_map[note.MidiNoteNumber]);
                                CCPoint end = new CCPoint((float)(pos + note.Length * 100 - 15), (float)midi_map[note.MidiNoteNumber]);
                                CCDrawNode note_cc = new CCDrawNode();
                                note_cc.DrawLine(start, end, 10, track_color, CCLineCap.Round);
                                part1.AddChild(note_cc);
                                // Spans are stored relative to x=500 so they compare directly with
                                // counter; a repeated span keeps its first MIDI number, which
                                // avoids the ArgumentException that Add throws for an equal Tuple
                                // key.
                                if (!dict.Any(e => e.Key.Item1 == (pos - 500) && e.Key.Item2 == (pos - 500) + note.Length * 100))
                                {
                                    dict.Add(new Tuple<double, double>((pos - 500), (pos - 500) + (note.Length * 100)), note.MidiNoteNumber);
                                }
                            }
                            catch (KeyNotFoundException)
                            {
                                // Notes outside the MIDI map are not drawn.
                            }
                        }                        
                    }
                }
                noteCollection.Add(dict);
            }
            // Uses the same 100 units per beat as counter, so the slider value and the scroll
            // position share one scale.
            songScroller.Maximum = dto.worldLength * 100;
        }

        /// <summary>
        /// Keys 0–107 map to y = (key+1)*30 - 1212, one 30-unit row per semitone; key 40 gives 18
        /// and key 60 gives 618, while low keys land below y=0.
        /// </summary>
        private IDictionary<int, int> createMidiDictionary()
        {
            IDictionary<int, int> midi_map = new Dictionary<int, int>();
            int pos = 0;
            int midi = 1;
            for (int i = 0; i < 108; i++)
            {
                midi_map.Add(pos, midi * 30 - 1212);
                pos++;
                midi++;
            }

            return midi_map;
        }

        private string convertToTime(float time)
        {
            // Seconds are floored, but Convert.ToInt16 rounds the minutes to the nearest value:
            // 125.7 gives 5 s and (125.7-5)/60 ≈ 2.01, so the result is "02:05".
            int secs = Convert.ToInt16(Math.Floor(time % 60));
            int minutes = Convert.ToInt16((time - secs) / 60);
            string pad_secs = "";
            string pad_minutes = "";

            if (secs < 10)
            {
                pad_secs = "0" + secs.ToString();
            }
            else
            {
                pad_secs = secs.ToString();
            }

            if (minutes < 10)
            {
                pad_minutes = "0" + minutes.ToString();
            }
            else
            {
                pad_minutes = minutes.ToString();
            }

            return pad_minutes + ":" + pad_secs;
        }
    }
}
