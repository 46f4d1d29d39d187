/*
 * Declares a contract that exposes one readable and writable ImageSource string.
 */
using Xamarin.Forms;

namespace EvsaRix.App
{
    public interface ITabProvider
    {
        string ImageSource { get; set; }
    }
}
