// Stand-in for Rg.Plugins.Popup's popup navigation: PopupNavigation, IPopupNavigation and the
// INavigation extensions. Popups are kept on one stack; the top one is the popup on screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        // A copy of the stack, bottom first; the last page is the popup on top.
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationStack();

        public static Task PopAsync(bool animate = true) => Instance.PopAsync(animate);

        public static Task PopAllAsync(bool animate = true) => Instance.PopAllAsync(animate);
    }

    internal class PopupNavigationStack : IPopupNavigation
    {
        private readonly object locker = new object();
        private readonly List<PopupPage> stack = new List<PopupPage>();
        // Pages whose removal has started, so a second removal of the same page fails.
        private readonly HashSet<PopupPage> closing = new HashSet<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (locker)
                {
                    return stack.ToArray();
                }
            }
        }

        /// <summary>
        /// The animate flag is ignored in this stub: nothing is drawn, so the page appears and its
        /// appearing animation ends at once, unlike Rg.Plugins.Popup, which plays the page's
        /// animation when the flag is true.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return Run(() =>
            {
                if (page == null)
                {
                    throw new ArgumentNullException(nameof(page));
                }
                lock (locker)
                {
                    if (stack.Contains(page))
                    {
                        throw new InvalidOperationException("The popup page is already on the popup stack.");
                    }
                    stack.Add(page);
                }
                page.Parent = Application.Current;
                page.SendAppearing();
                page.SendAppearingAnimationEnd();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (locker)
            {
                page = stack.LastOrDefault(e => !closing.Contains(e));
            }
            if (page == null)
            {
                return Task.FromException(new InvalidOperationException("There is no popup page on the popup stack."));
            }
            return RemovePageAsync(page, animate);
        }

        public Task PopAllAsync(bool animate = true)
        {
            PopupPage[] pages;
            lock (locker)
            {
                pages = stack.Where(e => !closing.Contains(e)).Reverse().ToArray();
            }
            return Run(() =>
            {
                // Top first; a page someone else removed meanwhile is passed over.
                foreach (var page in pages)
                {
                    lock (locker)
                    {
                        if (!stack.Contains(page) || closing.Contains(page))
                        {
                            continue;
                        }
                    }
                    RemovePageAsync(page, animate).GetAwaiter().GetResult();
                }
            });
        }

        /// <summary>
        /// Here too animate is ignored, and the disappearing steps run at once, with no animation.
        /// </summary>
        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            return Run(() =>
            {
                if (page == null)
                {
                    throw new ArgumentNullException(nameof(page));
                }
                lock (locker)
                {
                    if (!stack.Contains(page) || closing.Contains(page))
                    {
                        throw new InvalidOperationException("The popup page is not on the popup stack.");
                    }
                    closing.Add(page);
                }
                try
                {
                    page.SendDisappearingAnimationBegin();
                    page.SendDisappearing();
                }
                finally
                {
                    lock (locker)
                    {
                        stack.Remove(page);
                        closing.Remove(page);
                    }
                    page.Parent = null;
                }
            });
        }

        // Runs the work now; a failure goes into the returned task, as an awaited call would give it.
        private static Task Run(Action work)
        {
            // The work runs at once on the calling thread, so every task this stub returns is
            // already finished. In Rg.Plugins.Popup the task finishes only after the platform has
            // shown or removed the page.
            try
            {
                work();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }

        public static Task PopAllPopupAsync(this INavigation sender, bool animate = true)
        {
            return PopupNavigation.Instance.PopAllAsync(animate);
        }

        public static Task RemovePopupPageAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.RemovePageAsync(page, animate);
        }
    }
}
