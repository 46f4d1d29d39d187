// Stand-in for MidiReader's TrackData (parsed MIDI track data). The app only names the type
// (SongScreenDTO.Tracks) and never reads or writes it.
namespace MidiReader.Classes
{
    public class TrackData
    {
    }
}
