// Stand-in for Prism.Navigation.IDestructible (Prism 6).
namespace Prism.Navigation
{
    /// <summary>
    /// Told when its page is removed by the navigation service for good.
    /// </summary>
    public interface IDestructible
    {
        void Destroy();
    }
}
