// Stand-in for Prism.Navigation.PageNavigationService (Prism 6): navigation over Xamarin.Forms pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// The navigation service of one page (the page whose view model it was given to): it pushes,
    /// pops and replaces Xamarin.Forms pages by their registered names.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        private readonly Page _page;

        /// <param name="page">The page navigation starts from; null means the page shown.</param>
        public PageNavigationService(Page page)
        {
            _page = page;
        }

        private Page CurrentPage => _page ?? PageUtilities.GetVisiblePage();

        public async Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException(nameof(name));

            var app = Application.Current;
            var source = CurrentPage;
            var given = parameters ?? new NavigationParameters();
            if (source != null && !PageUtilities.CanNavigate(source, given))
                return;

            var absolute = name.StartsWith("/", StringComparison.Ordinal);
            var segments = new Queue<string>(name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            if (segments.Count == 0)
                throw new ArgumentException($"'{name}' names no page.", nameof(name));

            var shown = new List<KeyValuePair<Page, NavigationParameters>>();
            var removed = new List<Page>();
            var current = source;
            var first = true;
            while (segments.Count > 0)
            {
                var created = new List<KeyValuePair<Page, NavigationParameters>>();
                var root = await BuildAsync(segments, given, created);
                if ((absolute && first) || current == null)
                    removed.AddRange(await ReplaceMainPageAsync(app, root));
                else
                    removed.AddRange(await AttachAsync(app, current, root, useModalNavigation, animated));

                shown.AddRange(created);
                current = created[created.Count - 1].Key;
                first = false;
            }

            if (source != null)
                PageUtilities.OnNavigatedFrom(source, given);
            foreach (var entry in shown)
                PageUtilities.OnNavigatedTo(entry.Key, entry.Value);
            foreach (var page in removed)
                PageUtilities.Destroy(page);
        }

        public async Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            var page = CurrentPage;
            var app = Application.Current;
            if (page == null || app == null)
                return false;

            var given = parameters ?? new NavigationParameters();
            if (!PageUtilities.CanNavigate(page, given))
                return false;

            var modals = app.NavigationProxy.ModalStack;
            var navigationPage = page.Parent as NavigationPage;
            var canPop = navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1;
            var isModal = modals.Contains(GetRoot(page));

            // Modal first when asked (or when the page is not inside a NavigationPage with something
            // under it), else the NavigationPage; whichever of the two the page is in.
            var popModal = useModalNavigation ?? !canPop;
            if (popModal && !isModal)
                popModal = false;
            if (!popModal && !canPop)
                popModal = isModal;
            if (!popModal && !canPop)
                return false;

            Page target;
            if (popModal)
                target = modals.Count > 1 ? modals[modals.Count - 2] : app.MainPage;
            else
            {
                var stack = navigationPage.Navigation.NavigationStack;
                target = stack[stack.Count - 2];
            }
            target = target == null ? null : PageUtilities.GetLeaf(target);

            PageUtilities.OnNavigatingTo(target, given);
            var popped = popModal
                ? await app.NavigationProxy.PopModalAsync(animated)
                : await navigationPage.PopAsync(animated);
            if (popped == null)
                return false;

            PageUtilities.OnNavigatedFrom(page, given);
            PageUtilities.OnNavigatedTo(target, given);
            PageUtilities.Destroy(popped);
            return true;
        }

        /// <summary>
        /// Makes the pages of the next segments: a container page (NavigationPage, flyout page) takes
        /// the following segment's page inside it; the first plain page ends the group.
        /// </summary>
        private static async Task<Page> BuildAsync(Queue<string> segments, NavigationParameters given, List<KeyValuePair<Page, NavigationParameters>> created)
        {
            var root = CreateSegmentPage(segments.Dequeue(), given, created);
            var container = root;
            while (segments.Count > 0 && (container is NavigationPage || container is FlyoutPage))
            {
                var child = CreateSegmentPage(segments.Dequeue(), given, created);
                if (container is NavigationPage navigationPage)
                    await navigationPage.PushAsync(child, false);
                else
                    ((FlyoutPage)container).Detail = child;
                container = child;
            }
            return root;
        }

        /// <summary>
        /// Makes the page of one segment ("Name?query"), gives it its parameters (the query merged
        /// with the ones passed) and calls OnNavigatingTo.
        /// </summary>
        private static Page CreateSegmentPage(string segment, NavigationParameters given, List<KeyValuePair<Page, NavigationParameters>> created)
        {
            var index = segment.IndexOf('?');
            var name = index < 0 ? segment : segment.Substring(0, index);
            var parameters = new NavigationParameters(index < 0 ? null : segment.Substring(index + 1));
            foreach (var entry in given.Where(e => !parameters.ContainsKey(e.Key)))
                parameters.Add(entry.Key, entry.Value);

            var page = PageNavigationRegistry.CreatePage(name);
            PageUtilities.OnNavigatingTo(page, parameters);
            created.Add(new KeyValuePair<Page, NavigationParameters>(page, parameters));
            return page;
        }

        /// <summary>
        /// Absolute navigation: the modal pages are closed and the page becomes the MainPage.
        /// </summary>
        /// <returns>The pages removed.</returns>
        private static async Task<List<Page>> ReplaceMainPageAsync(Application app, Page page)
        {
            var removed = new List<Page>();
            while (app.NavigationProxy.ModalStack.Count > 0)
            {
                var modal = await app.NavigationProxy.PopModalAsync(false);
                if (modal == null)
                    break;
                removed.Add(modal);
            }
            if (app.MainPage != null)
                removed.Add(app.MainPage);
            app.MainPage = page;
            return removed;
        }

        /// <summary>
        /// Relative navigation from the current page: a flyout page takes it as its detail unless a
        /// modal push is asked; a page inside a NavigationPage pushes it there unless a modal push is
        /// asked; otherwise it is pushed modally. Container pages are always pushed modally.
        /// </summary>
        /// <returns>The pages removed.</returns>
        private static async Task<List<Page>> AttachAsync(Application app, Page current, Page page, bool? useModalNavigation, bool animated)
        {
            var removed = new List<Page>();
            var isContainer = page is NavigationPage || page is FlyoutPage;

            if (current is FlyoutPage flyoutPage && useModalNavigation != true)
            {
                if (flyoutPage.Detail != null)
                    removed.Add(flyoutPage.Detail);
                flyoutPage.Detail = page;
                return removed;
            }

            var navigationPage = current as NavigationPage ?? current.Parent as NavigationPage;
            var modal = isContainer || (useModalNavigation ?? navigationPage == null);
            if (!modal && navigationPage != null)
                await navigationPage.PushAsync(page, animated);
            else
                await app.NavigationProxy.PushModalAsync(page, animated);
            return removed;
        }

        /// <summary>
        /// The outermost page holding this one (a modal page or the MainPage).
        /// </summary>
        private static Page GetRoot(Page page)
        {
            while (page.Parent is Page parent)
                page = parent;
            return page;
        }
    }
}
