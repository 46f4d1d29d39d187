// Stand-in for the Android pieces the Android part (EvsaRix.App.Droid) calls: Bundle, Context, Drawable, the
// native progress bar, and Xamarin.Forms' Android renderer base. Plain holders with no device behind
// them; nothing here draws.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void PutString(string key, string value) => values[key] = value;

        public override string ToString() => "Bundle[{" + string.Join(", ", values.Select(v => v.Key + "=" + v.Value)) + "}]";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public int Id { get; }

        public Drawable(int id) => Id = id;
    }
}

namespace Android.Content
{
    public class Context
    {
        /// <summary>
        /// Any id gives a new Drawable here, whereas Android throws Resources.NotFoundException for
        /// an id with no resource behind it.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable(id);
    }
}

namespace Android.Widget
{
    public class ProgressBar
    {
        public Android.Graphics.Drawables.Drawable ProgressDrawable { get; set; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        /// <summary>
        /// Both types are dropped here; Xamarin.Forms keeps them to register the renderer for the
        /// element type.
        /// </summary>
        public ExportRendererAttribute(Type handler, Type target)
        {
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class ProgressBarRenderer
    {
        public ProgressBarRenderer(global::Android.Content.Context context) => Context = context;

        protected global::Android.Content.Context Context { get; }

        public global::Android.Widget.ProgressBar Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ProgressBar> e)
        {
            Control = Control ?? new global::Android.Widget.ProgressBar();
        }
    }
}
