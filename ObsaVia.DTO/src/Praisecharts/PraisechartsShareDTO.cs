namespace ObsaVia.DTO.Praisecharts
{
    /// <summary>
    /// A PraiseCharts share between two accounts; the app reads none of its fields.
    /// </summary>
    public class PraisechartsShareDTO
    {
    }
}
