/*
 * Holds a Uri, a zoom level defaulting to 70 and a single string callback; InvokeAction hands data
 * to that callback, and InjectJavascript publishes script through MessagingCenter for whoever
 * subscribes.
 */
using System;
using Xamarin.Forms;

namespace EvsaRix.App.CustomControls
{
    public class HybridWebView : View
    {
        Action<string> action;

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public int ZoomInLevel
        {
            get { return (int)GetValue(ZoomInLevelProperty); }
            set { SetValue(ZoomInLevelProperty, value); }
        }

        /// <summary>
        /// Only one callback is kept; registering again replaces the earlier one.
        /// </summary>
        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        /// <summary>
        /// After this, InvokeAction does nothing until RegisterAction is called again.
        /// </summary>
        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // Null data and a missing callback are both dropped silently.
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }

        public static readonly BindableProperty ZoomInLevelProperty =
         BindableProperty.Create(propertyName: "ZoomInLevel",
             returnType: typeof(int),
             declaringType: typeof(HybridWebView),
             defaultValue: 70,
             defaultBindingMode: BindingMode.OneWay,
             propertyChanged: OnZoomInLevelPropertyChanged);

        public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: "Uri", returnType: typeof(string), declaringType: typeof(HybridWebView), defaultValue: default(string), propertyChanged: null);

        public static void OnZoomInLevelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        public void LoadUrl(string url)
        {
        }

        public void InjectJavascript(string javascript)
        {
            // Subscribers must listen for sender type HybridWebView and the message
            // "JavascriptInjectionRequest" with a string argument to receive the script.
            MessagingCenter.Send(this, "JavascriptInjectionRequest", javascript);
        }
    }
}
