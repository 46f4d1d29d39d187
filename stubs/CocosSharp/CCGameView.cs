// Stand-in for CocosSharp's CCGameView and CocosSharp.Forms' CocosSharpView. Nothing is rendered:
// the Forms view raises ViewCreated with a CCGameView once its page is on screen, as the native
// view does once it exists, and the game view keeps the scene it was asked to run.
using System;
using Xamarin.Forms;

namespace CocosSharp
{
    public class CCGameView
    {
        public CCSizeI DesignResolution { get; set; }
        public CCViewResolutionPolicy ResolutionPolicy { get; set; }
        public bool ShowFPS { get; set; }
        public CCScene Scene { get; private set; }

        public void RunWithScene(CCScene scene)
        {
            Scene = scene;
        }
    }

    public class CocosSharpView : View
    {
        private bool created;

        /// <summary>Called with the new CCGameView as sender.</summary>
        public EventHandler ViewCreated { get; set; }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            Element page = Parent;
            while (page != null && !(page is Page))
            {
                page = page.Parent;
            }
            if (page == null || created)
            {
                return;
            }
            created = true;
            // The native view comes into being when its page is on screen: after the page's
            // Appearing (a view placed during OnAppearing comes with that same appearance), and
            // after the code that placed it has finished, so the event is raised from the UI
            // thread's queue; a view removed meanwhile raises nothing.
            EventHandler appearing = null;
            appearing = (sender, e) =>
            {
                ((Page)page).Appearing -= appearing;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Parent != null)
                    {
                        ViewCreated?.Invoke(new CCGameView(), EventArgs.Empty);
                    }
                });
            };
            ((Page)page).Appearing += appearing;
        }
    }
}
