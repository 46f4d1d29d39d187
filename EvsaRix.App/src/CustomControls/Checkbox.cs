/*
 * Draws a text tick box ("[x]" or "[ ]") beside a label. A tap anywhere on the view flips Checked,
 * and the Checked change callback updates the box and raises CheckedChanged, so taps and bindings
 * take the same path. The Text and TextColor callbacks copy their values into the two labels.
 */
using System;
using Xamarin.Forms;

namespace EvsaRix.App.CustomControls
{
    /// <summary>
    /// A tick box followed by its text; tapping anywhere on it toggles Checked and raises
    /// CheckedChanged.
    /// </summary>
    public class Checkbox : ContentView
    {
        /// <summary>
        /// Checked is nullable and starts as false. It binds TwoWay, so a tap writes back to the
        /// bound source. The callback runs only when the value actually changes.
        /// </summary>
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool?), typeof(Checkbox), (bool?)false, BindingMode.TwoWay, propertyChanged: OnCheckedChanged);

        public bool? Checked
        {
            get { return (bool?)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Checkbox), string.Empty, propertyChanged: (b, o, n) => ((Checkbox)b).textLabel.Text = (string)n);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Checkbox), Color.Default, propertyChanged: OnTextColorChanged);

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>
        /// Raised after Checked changes, from a tap or a binding.
        /// </summary>
        public event EventHandler CheckedChanged;

        readonly Label boxLabel;
        readonly Label textLabel;

        public Checkbox()
        {
            // The default value never runs the change callback, so the box text is set here from
            // the starting false, giving "[ ]".
            boxLabel = new Label { Text = BoxText(Checked), VerticalOptions = LayoutOptions.Center };
            textLabel = new Label { Text = Text, VerticalOptions = LayoutOptions.Center };

            var tap = new TapGestureRecognizer();
            // A null Checked counts as unchecked, so tapping it sets true.
            tap.Tapped += (s, e) => Checked = !(Checked ?? false);
            GestureRecognizers.Add(tap);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { boxLabel, textLabel }
            };
        }

        static string BoxText(bool? isChecked)
        {
            // Both null and false show the empty box.
            return isChecked == true ? "[x]" : "[ ]";
        }

        static void OnCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var checkbox = (Checkbox)bindable;
            checkbox.boxLabel.Text = BoxText((bool?)newValue);
            // Raised after the box text is updated, so handlers see the new state.
            checkbox.CheckedChanged?.Invoke(checkbox, EventArgs.Empty);
        }

        static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var checkbox = (Checkbox)bindable;
            // A single colour applies to both the box and the text.
            checkbox.boxLabel.TextColor = (Color)newValue;
            checkbox.textLabel.TextColor = (Color)newValue;
        }
    }
}
