/*
 * Extends the Xamarin.Forms button with bindable border color, border radius, padding, left
 * padding, right padding and left-text-alignment values, each stored through its own
 * BindableProperty so styles, XAML and bindings can set them.
 */
using Xamarin.Forms;

namespace EvsaRix.App.CustomControls
{
    public class HomeScreenCustomButton : Button
    {
        /// <summary>
        /// Registered under nameof(CustomBorderColor), so bindings and styles use the name
        /// CustomBorderColor; Color.Default is the value until one is set.
        /// </summary>
        public static readonly BindableProperty CustomBorderColorPorperty = BindableProperty.Create(nameof(CustomBorderColor), typeof(Color), typeof(HomeScreenCustomButton), Color.Default);

        public Color CustomBorderColor
        {
            get { return (Color)GetValue(CustomBorderColorPorperty); }
            set { SetValue(CustomBorderColorPorperty, value); }
        }

        /// <summary>
        /// Defaults to a radius of 4 when not set.
        /// </summary>
        public static readonly BindableProperty CustomBorderRadiusProperty = BindableProperty.Create(nameof(CustomBorderRadius), typeof(int), typeof(HomeScreenCustomButton), 4);

        public int CustomBorderRadius
        {
            get { return (int)GetValue(CustomBorderRadiusProperty); }
            set { SetValue(CustomBorderRadiusProperty, value); }
        }

        /// <summary>
        /// The registered name is CustomPadding, not the field's name; unset it stays 5.
        /// </summary>
        public static readonly BindableProperty CustomButtonPaddingProperty = BindableProperty.Create(nameof(CustomPadding), typeof(int), typeof(HomeScreenCustomButton), 5);
        public int CustomPadding
        {
            get { return (int)GetValue(CustomButtonPaddingProperty); }
            set { SetValue(CustomButtonPaddingProperty, value); }
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly BindableProperty SetTextAlignmentLeftProperty = BindableProperty.Create(nameof(SetTextAlignmentLeft), typeof(bool), typeof(HomeScreenCustomButton), false);
        public bool SetTextAlignmentLeft
        {
            get { return (bool)GetValue(SetTextAlignmentLeftProperty); }
            set { SetValue(SetTextAlignmentLeftProperty, value); }
        }


        /// <summary>
        /// Left and right padding both default to 0 and register under CustomPaddingLeft and
        /// CustomPaddingRight.
        /// </summary>
        public static readonly BindableProperty CustomButtonLeftPaddingProperty = BindableProperty.Create(nameof(CustomPaddingLeft), typeof(int), typeof(HomeScreenCustomButton), 0);
        public int CustomPaddingLeft
        {
            get { return (int)GetValue(CustomButtonLeftPaddingProperty); }
            set { SetValue(CustomButtonLeftPaddingProperty, value); }
        }

        public static readonly BindableProperty CustomButtonRightPaddingProperty = BindableProperty.Create(nameof(CustomPaddingRight), typeof(int), typeof(HomeScreenCustomButton), 0);
        public int CustomPaddingRight
        {
            get { return (int)GetValue(CustomButtonRightPaddingProperty); }
            set { SetValue(CustomButtonRightPaddingProperty, value); }
        }
    }
}
