namespace ObsaVia.DTO.Account
{
    /// <summary>
    /// Oauth_Url is the PraiseCharts sign-in page the app opens in the browser.
    /// </summary>
    public class PraiseChartsOauthDTO
    {
        public string Oauth_Url { get; set; }
    }
}
