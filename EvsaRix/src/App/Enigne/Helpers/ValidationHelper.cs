using System.Text.RegularExpressions;

namespace EvsaRix.App.Enigne.Helpers
{
    /// <summary>
    /// Checks on user input and clean-up of names used for files and folders.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Same rule as PasswordValidationBehavior: a digit, a lowercase letter, an uppercase
        /// letter and at least six characters in total, any kind except line breaks.
        /// </summary>
        const string passwordRegex = @"^(?=.*\d)(?=.*[a-z])(?=.*[A-Z]).{6,}$";

        /// <summary>
        /// One "@" with a non-empty local part and a domain that contains a dot, no spaces.
        /// </summary>
        const string emailRegex = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

        /// <summary>
        /// Letters (any alphabet), spaces, hyphens and apostrophes, e.g. "Mary-Ann O'Neil".
        /// </summary>
        const string alphabeticalRegex = @"^[\p{L} '-]+$";

        /// <summary>
        /// Everything except letters, digits, underscores and dots; the dot is kept so that file
        /// names keep their extension.
        /// </summary>
        const string specialCharactersRegex = @"[^a-zA-Z0-9_.]+";

        public static bool IsValidEmail(string email)
        {
            return email != null && Regex.IsMatch(email, emailRegex);
        }

        public static bool ValidatePasswordIntegrity(string password)
        {
            return password != null && Regex.IsMatch(password, passwordRegex);
        }

        /// <summary>
        /// False for an empty or null value.
        /// </summary>
        public static bool ValidateAlphabeticalField(string value)
        {
            return value != null && Regex.IsMatch(value, alphabeticalRegex);
        }

        /// <summary>
        /// Strips the special characters, e.g. "Amazing Grace (v2).mid" becomes
        /// "AmazingGracev2.mid". A null or empty value is returned as it is.
        /// </summary>
        public static string RemoveSpecialCharacters(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return Regex.Replace(value, specialCharactersRegex, string.Empty);
        }
    }
}
