using Xamarin.Forms;

namespace EvsaRix.App.CustomControls
{
    /// <summary>
    /// Slider whose track colours left and right of the thumb are set separately (a platform
    /// renderer draws them); PartName tags the slider with the song part it controls.
    /// </summary>
    public class CustomSlider : Slider
    {
        public static readonly BindableProperty MinColorProperty = BindableProperty.Create(nameof(MinColor), typeof(Color), typeof(CustomSlider), Color.Default);

        /// <summary>
        /// Colour of the track between the minimum and the thumb.
        /// </summary>
        public Color MinColor
        {
            get { return (Color)GetValue(MinColorProperty); }
            set { SetValue(MinColorProperty, value); }
        }

        public static readonly BindableProperty MaxColorProperty = BindableProperty.Create(nameof(MaxColor), typeof(Color), typeof(CustomSlider), Color.Default);

        /// <summary>
        /// Colour of the track between the thumb and the maximum.
        /// </summary>
        public Color MaxColor
        {
            get { return (Color)GetValue(MaxColorProperty); }
            set { SetValue(MaxColorProperty, value); }
        }

        /// <summary>
        /// Title of the song part whose volume this slider sets.
        /// </summary>
        public string PartName { get; set; }
    }
}
