/*
 * Holds the details of a PDF song upload. InitialTempo is zero until it is set.
 */
namespace EvsaRix.App.ViewModels
{
    public class UploadPDFViewModel
    {
        public string StringArray { get; set; }
        public string SongName { get; set; }
        public string FileName { get; set; }
        public int InitialTempo { get; set; } = 0;
        public string SongBookID { get; set; }
    }
}
