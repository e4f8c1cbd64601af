// Stand-in for Prism.Navigation.IConfirmNavigation (Prism 6).
namespace Prism.Navigation
{
    /// <summary>
    /// Asked before its page is navigated away from; false cancels the navigation.
    /// </summary>
    public interface IConfirmNavigation
    {
        bool CanNavigate(NavigationParameters parameters);
    }
}
