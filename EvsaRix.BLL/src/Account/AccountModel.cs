using ObsaVia.DTO.Account;

namespace EvsaRix.BLL.Account
{
    /// <summary>
    /// What Account.ConnectPraisecharts answers: the PraiseCharts sign-in address.
    /// </summary>
    public class AccountModel : PraiseChartsOauthDTO
    {
    }
}
