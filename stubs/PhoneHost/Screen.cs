// Stand-in for the phone's screen: prints the top page or popup as text, one numbered line per
// visible element, and turns the typed commands into taps, text input and the back button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PhoneHost
{
    public class Screen
    {
        readonly List<View> elements = new List<View>();

        public static Page TopPage()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                return popup;
            }
            Page page = Application.Current?.MainPage;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        public string Render()
        {
            elements.Clear();
            var page = TopPage();
            var text = new StringBuilder();
            text.AppendLine($"=== {page?.GetType().Name} ===");
            if (page != null)
            {
                // The phone lays the page out on its screen; sizes the pages read (an image's
                // height) come from this.
                EnablePlatform(page);
                page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
                page.ForceLayout();
                Walk(page, text);
            }
            text.AppendLine("===");
            return text.ToString();
        }

        // Each element shown on the phone has its native view; without one Xamarin.Forms neither
        // measures nor lays it out.
        static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                EnablePlatform(child);
            }
        }

        void Walk(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is View view)
            {
                string kind = KindOf(view);
                if (kind != null)
                {
                    elements.Add(view);
                    text.AppendLine($"[{elements.Count}] {kind} \"{TextOf(view)}\"");
                    if (!(view is Layout) && !(view is ContentView))
                    {
                        return;
                    }
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, text);
            }
        }

        static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string KindOf(View view)
        {
            switch (view)
            {
                case Label _: return "Label";
                case Button _: return "Button";
                case ImageButton _: return "Button";
                case Entry _: return "Entry";
                case Editor _: return "Editor";
                case Switch _: return "Switch";
                case Slider _: return "Slider";
                case Image _: return "Image";
            }
            return Tappable(view) ? "Tap" : null;
        }

        static string TextOf(View view)
        {
            switch (view)
            {
                // Text drawn in a transparent colour is not seen (pages hide messages that way).
                case Label label: return label.TextColor == Color.Transparent ? "" : label.FormattedText?.ToString() ?? label.Text;
                case Button button: return button.Text;
                case ImageButton imageButton: return SourceName(imageButton.Source);
                case Entry entry: return string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                case Editor editor: return string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text;
                case Switch toggle: return toggle.IsToggled ? "on" : "off";
                case Slider slider: return slider.Value.ToString("0.##");
                case Image image: return SourceName(image.Source);
            }
            return "";
        }

        static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
            }
            return source?.GetType().Name ?? "";
        }

        View Element(int number)
        {
            if (number < 1 || number > elements.Count)
            {
                throw new ArgumentException($"no element {number}");
            }
            return elements[number - 1];
        }

        public void Tap(int number)
        {
            var view = Element(number);
            // A disabled view, or one inside a disabled layout, takes no taps.
            for (Element e = view; e is VisualElement v; e = e.Parent)
            {
                if (!v.IsEnabled)
                {
                    return;
                }
            }
            if (view is Button button)
            {
                ((IButtonController)button).SendClicked();
                return;
            }
            if (view is ImageButton imageButton)
            {
                ((IButtonController)imageButton).SendClicked();
                return;
            }
            if (view is Switch toggle)
            {
                toggle.IsToggled = !toggle.IsToggled;
                return;
            }
            // A tap lands on the view and bubbles to the layouts around it that listen for taps.
            for (Element target = view; target != null && !(target is Page); target = target.Parent)
            {
                var recognizers = (target as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (recognizers != null && recognizers.Count > 0)
                {
                    recognizers.ForEach(r => r.SendTapped((View)target));
                    return;
                }
            }
        }

        /// <summary>An entry or editor is focused while the text goes in and loses the focus after it, as when typed into on the phone.</summary>
        public void Type(int number, string text)
        {
            var view = Element(number);
            switch (view)
            {
                case Entry entry:
                    // The keyboard focuses the box, the text goes in, Done completes it and the
                    // focus then leaves it.
                    Focus(entry, true);
                    entry.Text = text;
                    entry.SendCompleted();
                    Focus(entry, false);
                    break;
                case Editor editor:
                    Focus(editor, true);
                    editor.Text = text;
                    Focus(editor, false);
                    break;
                case Slider slider:
                    slider.Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new ArgumentException($"element {number} takes no text");
            }
        }

        static void Focus(VisualElement view, bool focused) =>
            ((IVisualElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        public void Back()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                {
                    PopupNavigation.Instance.RemovePageAsync(popup);
                }
                return;
            }
            Application.Current?.MainPage?.SendBackButtonPressed();
        }
    }
}
