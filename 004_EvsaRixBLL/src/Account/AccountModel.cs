namespace EvsaRix.BLL.Account
{
    /// <summary>
    /// Result of connecting an account to PraiseCharts: the OAuth page to open in the browser.
    /// </summary>
    public class AccountModel
    {
        public string Oauth_Url { get; set; }
    }
}
