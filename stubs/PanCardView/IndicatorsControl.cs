// Stand-in for PanCardView's IndicatorsControl (the dots under a carousel). Nothing is drawn; it
// keeps the styles it is given.
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public class IndicatorsControl : View
    {
        public Style SelectedIndicatorStyle { get; set; }
        public Style UnselectedIndicatorStyle { get; set; }
    }
}
