// Stand-in for Prism.Navigation.INavigationAware (Prism 6).
namespace Prism.Navigation
{
    /// <summary>
    /// Told by the navigation service when its page is navigated to or away from.
    /// </summary>
    public interface INavigationAware
    {
        /// <summary>Called on the page left, after the navigation.</summary>
        void OnNavigatedFrom(NavigationParameters parameters);

        /// <summary>Called on the page reached, after it is shown.</summary>
        void OnNavigatedTo(NavigationParameters parameters);

        /// <summary>Called on the page reached, before it is shown.</summary>
        void OnNavigatingTo(NavigationParameters parameters);
    }
}
