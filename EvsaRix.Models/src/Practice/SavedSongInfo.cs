/*
 * Pairs a part name with the volume saved for that part.
 */
namespace EvsaRix.Models.Practice
{
    public class SavedSongInfo
    {
        public string PartName { get; set; }
        public double PartVolume { get; set; }
    }
}
