/*
 * Shows a title label centered vertically, taking its text and the view's background colour from
 * the "Title" and "Background" properties of the binding context.
 */
using Xamarin.Forms;
namespace EvsaRix.App
{
    public class HomeView : ContentView
    {
        public HomeView()
        {
            BackgroundColor = Color.Transparent;
            var titleLabel = new Label() {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
   
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            // Once this binding resolves, its value replaces the transparent background set above.
            this.SetBinding(VisualElement.BackgroundColorProperty, "Background");
            Content = new StackLayout() {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { titleLabel }
            };
        }
    }
}
