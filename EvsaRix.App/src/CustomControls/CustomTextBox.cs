using Xamarin.Forms;

namespace EvsaRix.App.CustomControls
{
    /// <summary>
    /// Entry styled by a platform renderer (no underline); the control itself adds nothing to
    /// Entry.
    /// </summary>
    public class CustomTextBox : Entry
    {
    }
}
