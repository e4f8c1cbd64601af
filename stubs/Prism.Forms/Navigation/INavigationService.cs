// Stand-in for Prism.Navigation.INavigationService (Prism 6 signatures).
using System.Threading.Tasks;

namespace Prism.Navigation
{
    /// <summary>
    /// Page navigation by registered names, bound to the page of the view model it was given to.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Navigates to a URI of registered page names: "X" (relative), "/X/Y" (absolute: a new
        /// MainPage), "NavigationPage/X", "SlideMenu/NavigationPage/HomePage"; a segment may carry a
        /// query ("X?from=Y") merged into the parameters.
        /// </summary>
        Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);

        /// <summary>
        /// Pops the page of this service (modal or from its NavigationPage) and passes the parameters
        /// to the page shown again.
        /// </summary>
        /// <returns>False when nothing could be popped or the page refused to leave.</returns>
        Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
    }
}
