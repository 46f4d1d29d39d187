// Stand-in for PanCardView's CarouselView (a swipeable card carousel). The items are views; the one
// at SelectedIndex is shown in the grid under any overlay views the caller adds to Children (such as
// the indicators), so a walker of Children sees the current card.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    public class CarouselView : Grid
    {
        private IEnumerable itemsSource;
        private int selectedIndex;
        private View shownCard;

        public bool IsCyclical { get; set; }
        public bool IsAutoNavigatingAnimationEnabled { get; set; }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                itemsSource = value;
                ShowSelectedCard();
            }
        }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                selectedIndex = value;
                ShowSelectedCard();
            }
        }

        public int ItemsCount => itemsSource?.Cast<object>().Count() ?? 0;

        private void ShowSelectedCard()
        {
            if (shownCard != null)
            {
                Children.Remove(shownCard);
            }
            shownCard = itemsSource?.Cast<object>().ElementAtOrDefault(selectedIndex) as View;
            if (shownCard != null)
            {
                Children.Insert(0, shownCard);
            }
        }
    }
}
