// Stand-in for the platform's page renderers: which pages are on screen, their appearing and
// disappearing, and the "platform enabled" state a page needs before its alerts can show.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Phone
{
    internal static class Screen
    {
        private static readonly List<Page> _visible = new List<Page>();
        private static Application _application;
        private static Page _lastShown;

        /// <summary>
        /// Brings the screen up to date with the application's pages: every page in the tree is
        /// enabled, pages no longer seen get SendDisappearing and newly seen ones SendAppearing.
        /// Runs on the main thread after each item of work.
        /// </summary>
        public static void Update()
        {
            var app = Application.Current;
            if (app != _application)
            {
                _visible.Clear();
                _lastShown = null;
                _application = app;
                // A page that appears outside the tree (a popup) can show alerts too.
                if (app != null)
                    app.PageAppearing += (sender, page) => page.IsPlatformEnabled = true;
            }
            if (app == null)
                return;

            // Appearing handlers may navigate; go on until the screen is stable.
            for (var round = 0; round < 10; round++)
            {
                var roots = new List<Page>();
                if (app.MainPage != null)
                    roots.Add(app.MainPage);
                roots.AddRange(app.NavigationProxy.ModalStack);
                foreach (var page in roots.SelectMany(Tree))
                    page.IsPlatformEnabled = true;

                var top = roots.LastOrDefault();
                var visible = top == null ? new List<Page>() : VisibleChain(top);
                var gone = _visible.Where(p => !visible.Contains(p)).Reverse().ToList();
                var come = visible.Where(p => !_visible.Contains(p)).ToList();
                if (gone.Count == 0 && come.Count == 0)
                    break;

                foreach (var page in gone)
                {
                    _visible.Remove(page);
                    page.SendDisappearing();
                }
                foreach (var page in come)
                {
                    _visible.Add(page);
                    page.SendAppearing();
                }
            }

            var shown = _visible.LastOrDefault();
            if (shown != null && shown != _lastShown)
            {
                _lastShown = shown;
                PhonePlatform.RecordShownPage(shown);
            }
        }

        /// <summary>
        /// The page the user sees (inside its containers), or null.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                var app = Application.Current;
                if (app == null)
                    return null;
                var modals = app.NavigationProxy.ModalStack;
                var top = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
                return top == null ? null : VisibleChain(top).Last();
            }
        }

        /// <summary>
        /// The page and the pages shown inside it: a NavigationPage's current page, a flyout page's
        /// detail (and its flyout while presented), a tabbed page's current tab.
        /// </summary>
        private static List<Page> VisibleChain(Page page)
        {
            var chain = new List<Page>();
            while (page != null)
            {
                chain.Add(page);
                switch (page)
                {
                    case NavigationPage navigationPage:
                        page = navigationPage.CurrentPage;
                        break;
                    case FlyoutPage flyoutPage:
                        if (flyoutPage.IsPresented && flyoutPage.Flyout != null)
                            chain.AddRange(VisibleChain(flyoutPage.Flyout));
                        page = flyoutPage.Detail;
                        break;
                    case TabbedPage tabbedPage:
                        page = tabbedPage.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            return chain;
        }

        /// <summary>
        /// The page and every page it holds.
        /// </summary>
        private static IEnumerable<Page> Tree(Page page)
        {
            yield return page;
            IEnumerable<Page> children = Enumerable.Empty<Page>();
            if (page is NavigationPage navigationPage)
                children = navigationPage.Navigation.NavigationStack;
            else if (page is FlyoutPage flyoutPage)
                children = new[] { flyoutPage.Flyout, flyoutPage.Detail };
            else if (page is TabbedPage tabbedPage)
                children = tabbedPage.Children;
            foreach (var child in children.Where(c => c != null).ToList())
                foreach (var inner in Tree(child))
                    yield return inner;
        }
    }
}
