/*
 * Subclasses the Xamarin.Forms BoxView, adding no members or behavior of its own.
 */
using Xamarin.Forms;

namespace EvsaRix.App.CustomControls
{
    public class GestureRecognizerBoxView : BoxView
    {
        public GestureRecognizerBoxView()
        {

        }

    }
}
