using Xamarin.Forms;

namespace EvsaRix.App.CustomControls
{
    /// <summary>
    /// ScrollView styled by a platform renderer; the control itself adds nothing to ScrollView.
    /// </summary>
    public class CustomScrollView : ScrollView
    {
    }
}
