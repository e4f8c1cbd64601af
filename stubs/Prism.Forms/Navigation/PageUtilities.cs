// Stand-in for Prism's page helpers (Prism 6): the page tree and the calls on pages and their view models.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Walks the page tree and calls the navigation interfaces on a page and on its view model.
    /// </summary>
    internal static class PageUtilities
    {
        /// <summary>
        /// The page the user sees: the leaf of the top modal page, else of the MainPage.
        /// </summary>
        public static Page GetVisiblePage()
        {
            var app = Application.Current;
            if (app == null)
                return null;

            var modals = app.NavigationProxy.ModalStack;
            var top = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            return top == null ? null : GetLeaf(top);
        }

        /// <summary>
        /// The page shown inside containers: a NavigationPage's current page, a flyout page's detail,
        /// a tabbed page's current tab.
        /// </summary>
        public static Page GetLeaf(Page page)
        {
            while (true)
            {
                Page inner = null;
                if (page is NavigationPage navigationPage)
                    inner = navigationPage.CurrentPage;
                else if (page is FlyoutPage flyoutPage)
                    inner = flyoutPage.Detail;
                else if (page is TabbedPage tabbedPage)
                    inner = tabbedPage.CurrentPage;

                if (inner == null)
                    return page;
                page = inner;
            }
        }

        /// <summary>
        /// The page and every page inside it, the inner ones first.
        /// </summary>
        public static IEnumerable<Page> GetPageTree(Page page)
        {
            IEnumerable<Page> children = Enumerable.Empty<Page>();
            if (page is NavigationPage navigationPage)
                children = navigationPage.Navigation.NavigationStack.Reverse();
            else if (page is FlyoutPage flyoutPage)
                children = new[] { flyoutPage.Detail, flyoutPage.Flyout };
            else if (page is TabbedPage tabbedPage)
                children = tabbedPage.Children;

            foreach (var child in children.Where(c => c != null).ToList())
            {
                foreach (var inner in GetPageTree(child))
                    yield return inner;
            }
            yield return page;
        }

        public static bool CanNavigate(Page page, NavigationParameters parameters)
        {
            foreach (var target in Targets(page))
            {
                if (target is IConfirmNavigation confirm && !confirm.CanNavigate(parameters))
                    return false;
            }
            return true;
        }

        public static void OnNavigatingTo(Page page, NavigationParameters parameters)
        {
            foreach (var target in Targets(page))
                (target as INavigationAware)?.OnNavigatingTo(parameters);
        }

        public static void OnNavigatedTo(Page page, NavigationParameters parameters)
        {
            foreach (var target in Targets(page))
                (target as INavigationAware)?.OnNavigatedTo(parameters);
        }

        public static void OnNavigatedFrom(Page page, NavigationParameters parameters)
        {
            foreach (var target in Targets(page))
                (target as INavigationAware)?.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Calls Destroy on every page of the tree and on their view models.
        /// </summary>
        public static void Destroy(Page page)
        {
            foreach (var inner in GetPageTree(page).ToList())
            {
                foreach (var target in Targets(inner))
                    (target as IDestructible)?.Destroy();
            }
        }

        /// <summary>
        /// The page, then its own view model: not one inherited from the page holding it (a
        /// NavigationPage inside a flyout page shares the flyout page's).
        /// </summary>
        private static IEnumerable<object> Targets(Page page)
        {
            if (page == null)
                yield break;
            yield return page;
            var viewModel = page.BindingContext;
            if (viewModel == null || ReferenceEquals(viewModel, page))
                yield break;
            if (page.Parent is Page holder && ReferenceEquals(holder.BindingContext, viewModel))
                yield break;
            yield return viewModel;
        }
    }
}
