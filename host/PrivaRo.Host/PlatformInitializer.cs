using Prism.Unity;
using PrivaRo.Abstractions;
using Unity;

namespace PrivaRo.Host
{
    /// <summary>
    /// Registers the platform's own services in the app's container.
    /// </summary>
    public class PlatformInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IUnityContainer container)
        {
            container.RegisterType<IServiceCustom, ServiceCustom>();
        }
    }

    /// <summary>
    /// The platform service the sleep timer page is handed; the app calls nothing on it.
    /// </summary>
    public class ServiceCustom : IServiceCustom
    {
    }
}
