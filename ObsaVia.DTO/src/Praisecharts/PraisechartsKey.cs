namespace ObsaVia.DTO.Praisecharts
{
    /// <summary>
    /// key_name is the musical key, e.g. "Bb".
    /// </summary>
    public class PraisechartsKey
    {
        public string key_name { get; set; }
        public PraisechartsLinks links { get; set; }
    }
}
