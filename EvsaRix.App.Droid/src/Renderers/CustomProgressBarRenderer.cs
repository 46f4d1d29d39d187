/*
 * Replaces the progress drawable of Xamarin.Forms ProgressBars on Android with the app's
 * progressBarStyle drawable, applied through the renderer registered by the assembly-level
 * ExportRenderer attribute.
 */
using Android.Content;
using Android.Graphics.Drawables;
using EvsaRix.App.Droid.PlatformImplementations.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ProgressBar), typeof(CustomProgressBarRenderer))]
namespace EvsaRix.App.Droid.PlatformImplementations.Renderers
{
    public class CustomProgressBarRenderer : ProgressBarRenderer
    {
        public CustomProgressBarRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            // The base call runs first so the native control is set up before its drawable is
            // swapped on each element change.
            base.OnElementChanged(e);
            Drawable drawable = Context.GetDrawable(Resource.Drawable.progressBarStyle);
            Control.ProgressDrawable = drawable;
        }
    }
}
