using System;
using System.IO;
using System.Linq;
using SoundFont = MeltySynth.SoundFont;

namespace EvsaRix.Sound.FluidSynth
{
    /// <summary>
    /// Renders a whole MIDI file to PCM in one call (the phone did this with native FluidSynth; here
    /// MeltySynth does it).
    /// </summary>
    public static class API
    {
        /// <summary>
        /// All tracks of the MIDI mixed to 16-bit mono PCM at the mixer's rate (each value a
        /// signed sample's bits), for Mixer.AddPartAndPrepare. A tempo above 0 replaces the file's
        /// tempos.
        /// </summary>
        public static ushort[] SingleLoad(byte[] midi, string soundFontPath, int tempo)
        {
            MidiSong song = MidiSong.Read(new MemoryStream(midi), tempo);
            float[] samples = song.Render(new SoundFont(soundFontPath), song.Parts.SelectMany(p => p.Events), 0, Mixer.SampleRate);
            var pcm = new ushort[samples.Length];
            for (int i = 0; i < samples.Length; i++)
                pcm[i] = (ushort)(short)(Math.Max(-1f, Math.Min(1f, samples[i])) * 32767);
            return pcm;
        }
    }
}
