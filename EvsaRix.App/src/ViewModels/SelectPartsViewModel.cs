/*
 * Describes one selectable part row: its label, image, track index, current and previous volume,
 * and two ownership flags.
 */
namespace EvsaRix.App.ViewModels
{
    public class SelectPartsViewModel
    {
        public string NoteImage { get; set; }
        public string Title { get; set; }
        public int VisualTracksIndex { get; set; }
        public double Volume { get; set; }
        public double PreviousVolume { get; set; }
        public bool isMyPart { get; set; } = false;
        public bool isMyRecording { get; set; } = false;
    }
}
