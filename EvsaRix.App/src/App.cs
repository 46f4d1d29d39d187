using EvsaRix.App.CustomControls.UIHelper;
using EvsaRix.App.Enigne;
using EvsaRix.App.ViewModels;
using EvsaRix.Models.Enums;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EvsaRix.App
{
    /// <summary>
    /// The application: starts the engine, opens the walkthrough, and holds the navigation helpers
    /// the pages call. Pages call these from background jobs, so every push and pop is marshalled
    /// to the UI thread.
    /// </summary>
    public class App : Application
    {
        public static App CurrentEvsaRix { get; private set; }

        public App()
        {
            CurrentEvsaRix = this;
            Manager.Start(ShowNoInternetPopup);
            UIHelper.SetScreenSizes();
            MainPage = new NavigationPage(new Walkthrough());
        }

        void ShowNoInternetPopup()
        {
            PushUniversalPopUp<UniversalPopup>(new UniversalPopUpConstructor
            {
                Heading = "Internet connection required.",
                Body = "Please connect to the Internet via wifi or cellular data.",
                Image = UserAccountImages.CloseBlack.DescriptionAttribute<UserAccountImages>(),
                ButtonOneText = "OK",
                MessagingCenterMethod = PopupMessagingEnums.NoInternetPopup.DescriptionAttribute<PopupMessagingEnums>()
            });
        }

        INavigation Navigation => MainPage.Navigation;

        void OnMainThread(Func<Task> action)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await action();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            });
        }

        static T Create<T>(object arg)
        {
            if (arg == null && typeof(T).GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance<T>();
            }
            return (T)Activator.CreateInstance(typeof(T), arg);
        }

        public void ExecuteWhileLoadingScreen(Action job)
        {
            ExecuteWhileLoadingThen(job, null);
        }

        /// <summary>
        /// Runs the job off the UI thread behind the loader, removes the loader when it ends, then
        /// runs the second callback.
        /// </summary>
        public void ExecuteWhileLoadingThen(Action job, Action then)
        {
            var loader = new Loader();
            OnMainThread(() => PopupNavigation.Instance.PushAsync(loader, false));
            Task.Run(job).ContinueWith(task =>
            {
                if (task.Exception != null)
                {
                    Crashes.TrackError(task.Exception);
                }
                OnMainThread(() => PopupNavigation.Instance.PopupStack.Contains(loader)
                    ? PopupNavigation.Instance.RemovePageAsync(loader, false)
                    : Task.CompletedTask);
                then?.Invoke();
            });
        }

        public void ExecuteInBackground(Action job)
        {
            Task.Run(job).ContinueWith(task => Crashes.TrackError(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        public void PushToNavigationSafe<T>(object arg = null) where T : Page
        {
            OnMainThread(() => Navigation.PushAsync(Create<T>(arg)));
        }

        public void PushToNavigationSafeWithConstructor<T, A>(A arg) where T : Page
        {
            OnMainThread(() => Navigation.PushAsync(Create<T>(arg)));
        }

        public void PushPopupToNavigationSafe<T>() where T : PopupPage
        {
            OnMainThread(() => PopupNavigation.Instance.PushAsync(Create<T>(null)));
        }

        public void PushPopupToNavigationSafeWithConstructor<T, A>(A arg) where T : PopupPage
        {
            OnMainThread(() => PopupNavigation.Instance.PushAsync(Create<T>(arg)));
        }

        public void PushUniversalPopUp<T>(UniversalPopUpConstructor popup) where T : PopupPage
        {
            PushPopupToNavigationSafeWithConstructor<T, UniversalPopUpConstructor>(popup);
        }

        /// <summary>
        /// Opens practice for a song: the part selection page, or straight on to practice when the
        /// song has only one part to choose.
        /// </summary>
        public void PushToPracticeSafe(Song song)
        {
            SelectPartPage page = new SelectPartPage(song);
            OnMainThread(() =>
            {
                if (page.skipSelectPartPage)
                {
                    // With one part there is nothing to choose: it is selected as a tap on it
                    // would, since SelectPartContinue goes on only with a selected part.
                    var part = PartFrames(page).FirstOrDefault();
                    if (part != null)
                    {
                        page.selectPart(part);
                    }
                    page.SelectPartContinue();
                    return Task.CompletedTask;
                }
                return Navigation.PushAsync(page);
            });
        }

        // The part rows of SelectPartPage: frames holding the part's image and then its title.
        static System.Collections.Generic.IEnumerable<Frame> PartFrames(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child =>
                child is Frame frame && frame.Content is StackLayout row && row.Children.FirstOrDefault() is Image ? new[] { frame } : PartFrames(child));

        public void RemovePageSafe(Page page)
        {
            OnMainThread(() =>
            {
                if (Navigation.NavigationStack.Contains(page))
                {
                    Navigation.RemovePage(page);
                }
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Pops until the newest page of type T is on top.
        /// </summary>
        public void PopBackToSafe<T>() where T : Page
        {
            OnMainThread(async () =>
            {
                while (Navigation.NavigationStack.Count > 1 && !(Navigation.NavigationStack.Last() is T))
                {
                    await Navigation.PopAsync(false);
                }
            });
        }

        public void PopBackToSafeAndReload<T>() where T : Page
        {
            ExecuteWhileLoadingScreen(() => ReloadBackTo<T>(null));
        }

        public void PopBackToSafeAndReloadWithConstructor<T, A>(A arg) where T : Page
        {
            ExecuteWhileLoadingScreen(() => ReloadBackTo<T>(arg));
        }

        public void PopBackToSafeAndReloadWithConstructorNoLoader<T, A>(A arg) where T : Page
        {
            ReloadBackTo<T>(arg);
        }

        /// <summary>
        /// Puts a fresh T in place of the newest T on the stack and pops everything above it; with
        /// no T on the stack the fresh page is pushed.
        /// </summary>
        void ReloadBackTo<T>(object arg) where T : Page
        {
            T page = Create<T>(arg);
            OnMainThread(async () =>
            {
                Page old = Navigation.NavigationStack.LastOrDefault(p => p is T);
                if (old == null)
                {
                    await Navigation.PushAsync(page);
                    return;
                }
                Navigation.InsertPageBefore(page, old);
                while (Navigation.NavigationStack.Last() != page)
                {
                    await Navigation.PopAsync(false);
                }
            });
        }
    }
}
