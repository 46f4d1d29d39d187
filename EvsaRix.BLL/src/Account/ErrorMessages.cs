/*
 * Holds one error message string as a settable property.
 */
namespace EvsaRix.BLL.Account
{ 
    public class ErrorMessages
    {
        public string errorMessage { get; set; }
    }
}
