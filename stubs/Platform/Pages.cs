// The phone platform stand-in: which pages are on screen, their Appearing and Disappearing as a phone's
// renderers send them, also when the app goes to the background and comes back, and the back button.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DaltaRa.Platform
{
    static class Pages
    {
        static List<Page> shown = new List<Page>();
        static bool paused;

        public static void Reset()
        {
            shown = new List<Page>();
            paused = false;
        }

        /// <summary>The page on top: the last modal page, else the application's MainPage.</summary>
        public static Page Top
        {
            get
            {
                var app = Application.Current;
                if (app == null) return null;
                var modal = app.NavigationProxy?.ModalStack;
                if (modal != null && modal.Count > 0) return modal[modal.Count - 1];
                return app.MainPage;
            }
        }

        /// <summary>The pages from the top down to the page whose content fills the screen (flyout detail, current tab, top of the stack).</summary>
        public static List<Page> Chain()
        {
            var chain = new List<Page>();
            var page = Top;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = Inner(page);
            }
            return chain;
        }

        static Page Inner(Page page)
        {
            if (page is FlyoutPage flyout) return flyout.Detail;
            if (page is IPageContainer<Page> container) return container.CurrentPage;
            return null;
        }

        /// <summary>Every page a phone would have on screen: the chain, and each flyout's own chain (Android keeps the drawer's page attached).</summary>
        static List<Page> OnScreen()
        {
            var all = new List<Page>();
            void Add(Page page)
            {
                while (page != null && !all.Contains(page))
                {
                    all.Add(page);
                    if (page is FlyoutPage flyout) Add(flyout.Flyout);
                    page = Inner(page);
                }
            }
            Add(Top);
            return all;
        }

        /// <summary>Sends Disappearing to pages that left the screen and Appearing to pages that came onto it; true if any was sent.</summary>
        public static bool Update()
        {
            var now = paused ? new List<Page>() : OnScreen();   // in the background no page is on screen
            if (now.SequenceEqual(shown)) return false;
            var before = shown;
            shown = now;
            for (int i = before.Count - 1; i >= 0; i--)
                if (!now.Contains(before[i])) Safely(before[i].SendDisappearing);
            foreach (var page in now)
            {
                Safely(() => page.IsPlatformEnabled = true);
                if (!before.Contains(page)) Safely(page.SendAppearing);
                if (page is INavigationPageController nav)
                {
                    nav.PopRequested -= Popped;
                    nav.PopRequested += Popped;
                }
            }
            return true;
        }

        /// <summary>A renderer's pop: the page leaves the stack when the pop has run on the main thread, not at once.</summary>
        static void Popped(object sender, Xamarin.Forms.Internals.NavigationRequestedEventArgs e)
        {
            var done = new System.Threading.Tasks.TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() => done.SetResult(true));
            e.Task = done.Task;
        }

        /// <summary>The Android head's pause: Disappearing to the pages on screen, then the app's sleep.</summary>
        public static string Pause()
        {
            if (paused) return "the app is already in the background";
            paused = true;
            Update();
            Safely(Application.Current.SendSleep);
            return null;
        }

        /// <summary>The Android head's resume: the app's resume, then Appearing to the pages on screen.</summary>
        public static string Resume()
        {
            if (!paused) return "the app is not in the background";
            paused = false;
            Safely(Application.Current.SendResume);
            Update();
            return null;
        }

        static void Safely(Action action)
        {
            try { action(); }
            catch (Exception e) { Phone.ReportError(e); }
        }

        /// <summary>The back button, as Android's platform handles it; returns an error line or null.</summary>
        public static string Back()
        {
            var flyout = Chain().OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            if (flyout != null)
            {
                flyout.IsPresented = false;
                return null;
            }
            var app = Application.Current;
            if (app == null) return "no application";
            var modal = app.NavigationProxy.ModalStack;
            if (modal.Count > 0)
            {
                if (!modal[modal.Count - 1].SendBackButtonPressed())
                    app.MainPage.Navigation.PopModalAsync();
                return null;
            }
            if (app.MainPage != null && app.MainPage.SendBackButtonPressed()) return null;
            return "back: nothing to go back to (a phone would close the app)";
        }

        public static string Tab(string title)
        {
            var tabs = Chain().OfType<MultiPage<Page>>().FirstOrDefault();
            if (tabs == null) return "no tabs on this screen";
            var pages = tabs.Children.ToList();
            var page = pages.FirstOrDefault(p => Screen.Same(TabTitle(p), title))
                ?? pages.FirstOrDefault(p => Screen.Contains(TabTitle(p), title));
            if (page == null && int.TryParse(title, out int n) && n >= 1 && n <= pages.Count) page = pages[n - 1];
            if (page == null) return "no tab '" + title + "'";
            tabs.CurrentPage = page;
            return null;
        }

        public static string TabTitle(Page page)
        {
            if (!string.IsNullOrEmpty(page.Title)) return page.Title;
            if (page is NavigationPage nav && !string.IsNullOrEmpty(nav.RootPage?.Title)) return nav.RootPage.Title;
            return Screen.Source(page.IconImageSource) ?? "";   // an untitled tab shows its icon
        }

        public static string Menu()
        {
            var flyout = Chain().OfType<FlyoutPage>().FirstOrDefault();
            if (flyout == null) return "no menu on this screen";
            flyout.IsPresented = !flyout.IsPresented;
            return null;
        }
    }
}
