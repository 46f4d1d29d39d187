// Stand-in for CocosSharp's CCGameView and CocosSharp.Forms' CocosSharpView. Nothing is rendered:
// the Forms view raises ViewCreated with a CCGameView once it has been placed on a page, as the
// native view does once it exists, and the game view keeps the scene it was asked to run.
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
            if (Parent == null || created)
            {
                return;
            }
            created = true;
            // The native view comes into being after the code that placed this view has finished,
            // so the event is raised from the UI thread's queue; a view removed meanwhile raises
            // nothing.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Parent != null)
                {
                    ViewCreated?.Invoke(new CCGameView(), EventArgs.Empty);
                }
            });
        }
    }
}
