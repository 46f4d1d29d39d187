/*
 * Carries the state of turning photographed pages into a song: chosen photos and their paths, the
 * song name, the starting tempo, the rotations applied and where the blobs are stored.
 */
using System.Collections.Generic;
using EvsaRix.Models.Enums;
using EvsaRix.Sheetmusic;

namespace EvsaRix.App.ViewModels
{
    public class PhotoScanViewModel
    {
        public List<int> PhotoList { get; set; }
        public List<string> AlbumPaths { get; set; }
        public string SongName { get; set; }
        public List<string> FromSelectionPhotos { get; set; }
        public string PhotoString { get; set; }
        public int InitialTempo { get; set; }
        /// <summary>
        /// This starts as null rather than an empty dictionary, so readers must check for null
        /// before they look up a status by index.
        /// </summary>
        public Dictionary<int,ScanAndPlayStatus> ScansReady { get; set; } = null;
        public double MaxImageHeight { get; set; }
        public List<int> RotatedImages { get; set; }
        public bool ShowScanAndPlayHelp { get; set; } = false;
        public Dictionary<int, string> BlobLocations { get; set; }
        public string songbookID { get; set; }
        public int returnToIdx { get; set; }
    }
}
