// Stand-in for Prism.Unity.IPlatformInitializer (Prism 6): the platform's own registrations.
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// Given to the application by the platform project; it registers the platform's services.
    /// </summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IUnityContainer container);
    }
}
