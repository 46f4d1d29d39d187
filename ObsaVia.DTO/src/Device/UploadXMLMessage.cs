/*
 * Sends XML text with an email, song name, library id and songbook id as strings; the response
 * adds no fields to Message.
 */
namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/SongLibrary/SendXmlToApi", typeof(XMLtoMidiResponse))]
    public class XMLtoMidiRequest : Message
    {
        public string XmlString { get; set; }
        public string Email { get; set; }
        public string SongName { get; set; }
        public string SongLibraryId { get; set; }
        public string SongbookID { get; set; }


    }

    public class XMLtoMidiResponse : Message
    {
    }
}
