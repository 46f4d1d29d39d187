namespace ObsaVia.DTO.Praisecharts
{
    /// <summary>
    /// names is one display string of all artists.
    /// </summary>
    public class PraisechartsArtists
    {
        public string names { get; set; }
    }
}
