/*
 * Holds a single email string and has no behaviour of its own.
 */
namespace EvsaRix.App.ViewModels
{
    public class AcceptTermsViewModel
    {
        public string Email { get; set; }
    }
}
