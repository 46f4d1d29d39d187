/*
 * Carries raw MIDI bytes and a blob location with a success flag.
 */
using System;

namespace EvsaRix.Models.SongLibrary
{
    public class UploadImageMidiViewModel
    {
        public Boolean MidiSuccess { get; set; }
        public byte[] MidiData { get; set; }
        public string BlobLocation { get; set; }
    }
}
