namespace ObsaVia.DTO.Praisecharts
{
    /// <summary>
    /// download is the URL the backend fetches the MIDI file from.
    /// </summary>
    public class PraisechartsLinks
    {
        public string download { get; set; }
    }
}
