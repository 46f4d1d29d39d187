using Xamarin.Forms;

namespace EvsaRix.App.CustomControls.UIHelper
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Keeps a view that is built inline inside a layout in a field, and returns it.
        /// </summary>
        public static T Assign<T>(this T view, out T variable) where T : BindableObject
        {
            variable = view;
            return view;
        }
    }
}
