/*
 * Supplies a fixed set of four tab page models and tracks which one is selected. The constructor
 * builds the list through the Pages setter, and that setter then sets CurrentPage to the first
 * entry. Both properties go through the base class, so bindings are notified when either one
 * changes. HomeViewModel is a plain holder of title, colour and image for each tab.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaRix.Sheetmusic;
using Xamarin.Forms;

namespace EvsaRix.App.ViewModels
{
    class SwitcherPageViewModel : BaseViewModel
    { 
        IEnumerable<HomeViewModel> _pages;
        HomeViewModel _currentPage;
        public SwitcherPageViewModel()
        {

            Pages = new List<HomeViewModel>{
                new HomeViewModel
                {
                    Title = "1",
                    Background = Color.White,
                    ImageSource = "icon.png"
                }, 
                new HomeViewModel
                {
                    Title = "2",
                    Background = Color.Red,
                    ImageSource = "icon.png"
                },
                new HomeViewModel
                {
                    Title = "3",
                    Background = Color.Blue,
                    ImageSource = "icon.png"
                },
                new HomeViewModel
                {
                    Title = "4",
                    Background = Color.Yellow,
                    ImageSource = "icon.png"
                }

            };

            // The Pages setter has already chosen this same page. Because the values are equal,
            // SetObservableProperty raises no second notification here.
            CurrentPage = Pages.First();
        }
        public IEnumerable<HomeViewModel> Pages
        {
            get { return this._pages; }
            set
            {
                
                this.SetObservableProperty(ref _pages, value);
                // FirstOrDefault means that an empty sequence leaves CurrentPage null instead of
                // throwing.
                CurrentPage = Pages.FirstOrDefault();
            }
        }

        public HomeViewModel CurrentPage
        {
            get {return this._currentPage;}
            set { this.SetObservableProperty(ref _currentPage, value); }
        }

    }

    public class HomeViewModel : BaseViewModel, ITabProvider
    {
        #region Properties
        public string Title { get; set; }
        public Color Background { get; set; }
        public string ImageSource { get; set; }
        #endregion

        #region Constructor
        public HomeViewModel()
        {            
            
        }
        #endregion       
        
    }     
}
