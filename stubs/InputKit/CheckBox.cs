// Stand-in for Plugin.InputKit's CheckBox. It shows its state and Text as a label ("[x] text" or
// "[ ] text"); a tap toggles IsChecked and runs CheckChangedCommand. Setting IsChecked from code
// runs no command.
using System.Windows.Input;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class CheckBox : ContentView
    {
        public enum CheckType
        {
            Check
        }

        private readonly Label label = new Label();
        private bool isChecked;
        private string text;

        public CheckType Type { get; set; }
        public Color Color { get; set; }
        public Color BorderColor { get; set; }
        public double BoxSizeRequest { get; set; }
        public ICommand CheckChangedCommand { get; set; }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                UpdateLabel();
            }
        }

        public string Text
        {
            get => text;
            set
            {
                text = value;
                UpdateLabel();
            }
        }

        public CheckBox()
        {
            Content = label;
            UpdateLabel();
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                IsChecked = !IsChecked;
                CheckChangedCommand?.Execute(null);
            };
            GestureRecognizers.Add(tap);
        }

        private void UpdateLabel()
        {
            label.Text = (isChecked ? "[x] " : "[ ] ") + text;
        }
    }
}
