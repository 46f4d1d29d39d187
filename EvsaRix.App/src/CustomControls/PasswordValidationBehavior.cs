/*
 * Colors a CustomTextBox's text black when it holds a valid password and red otherwise, rechecking
 * on each text change.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace EvsaRix.App.CustomControls
{
    public class PasswordValidationBehavior : Behavior<CustomTextBox>
    {
        /// <summary>
        /// Needs at least one digit, one lowercase and one uppercase ASCII letter, and six or more
        /// characters; "Abc123" passes, "abc123" does not.
        /// </summary>
        const string passwordRegex = @"^(?=.*\d)(?=.*[a-z])(?=.*[A-Z]).{6,}$";

        protected override void OnAttachedTo(CustomTextBox bindable)
        {
            bindable.TextChanged += HandleTextChanged;
            base.OnAttachedTo(bindable);
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // Null text is matched as empty, so a cleared box turns red.
            bool isValid = Regex.IsMatch(e.NewTextValue ?? string.Empty, passwordRegex);
            ((Entry)sender).TextColor = isValid ? Color.FromHex("#000000") : Color.Red;

            Xamarin.Forms.Label errorMessageLabel =
                ((Entry)sender).FindByName<Label>("errorMessage");
        }

        protected override void OnDetachingFrom(CustomTextBox bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }
    }
}
