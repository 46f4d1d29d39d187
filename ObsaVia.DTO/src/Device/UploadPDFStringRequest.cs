/*
 * Declares two PDF upload requests, both answered by an empty response. One sends the document
 * inline as a string, and the other points at a blob location. The file also pairs a genre
 * selection request, made of genre ids and a user id, with a response listing UserGenreDTO
 * records.
 */
using System.Collections.Generic;

namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/SongLibrary/UploadPDFString", typeof(PDFUploadResponse))]
    public class PDFUploadRequest : Message
    {
        public string PdfString { get; set; }
        public string Email { get; set; }
        public string FileName { get; set; }
        public string SongName { get; set; }
        public int InitialTempo { get; set; }
    }

    [ApiCall(true, "/api/SongLibrary/UploadPDFViaBlob", typeof(PDFUploadResponse))]
    public class PDFUploadRequest_Blob : Message
    {
        /// <summary>
        /// Unlike PDFUploadRequest, this variant has no FileName and adds a SongbookID alongside
        /// the blob location.
        /// </summary>
        public string BlobLocation { get; set; }
        public string Email { get; set; }
        public string SongName { get; set; }
        public int InitialTempo { get; set; }
        public string SongbookID { get; set; }
    }

    public class PDFUploadResponse : Message
    {
    }

    [ApiCall(false, "/api/Account/CreateUserSelectedGenres", typeof(UserGenreResponse))]
    public class UserGenreRequest : Message
    {
        public List<int> GenreIds { get; set; }
        public string UserId { get; set; }
    }

    public class UserGenreResponse : Message
    {
        public List<SongLibrary.UserGenreDTO> UserGenreDTOs { get; set; }
    }
}
