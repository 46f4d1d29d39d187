using System.Collections.Generic;

namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// BlobLocations maps page index to the uploaded photo's blob name.
    /// </summary>
    [ApiCall(true, "/api/SongLibrary/ConfirmImagesViaBlob", typeof(ConfirmImagesResponse))]
    public class ConfirmImagesBlobRequest : Message
    {
        public string SongName { get; set; }
        public string Email { get; set; }
        public int InitialTempo { get; set; }
        public Dictionary<int, string> BlobLocations { get; set; }
        public string SongBookID { get; set; }
    }
}
