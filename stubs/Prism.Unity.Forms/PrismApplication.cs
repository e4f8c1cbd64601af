// Stand-in for Prism.Unity.PrismApplication (Prism 6): a Xamarin.Forms application over a Unity 5 container.
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Unity
{
    /// <summary>
    /// The application: from its constructor it makes the container, registers the navigation and
    /// dialog services, runs the platform initializer's and then its own RegisterTypes, and then
    /// OnInitialized. View models are made by the container with a navigation service bound to
    /// their page.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        protected PrismApplication(IPlatformInitializer initializer = null)
        {
            Container = new UnityContainer();
            Container.RegisterType<IPageDialogService, PageDialogService>(new ContainerControlledLifetimeManager());
            Container.RegisterFactory<INavigationService>(c => new PageNavigationService(null));

            ViewModelLocationProvider.SetDefaultViewModelFactory((view, viewModelType) =>
                Container.Resolve(viewModelType, new DependencyOverride(typeof(INavigationService), new PageNavigationService(view as Page))));

            initializer?.RegisterTypes(Container);
            RegisterTypes();
            OnInitialized();
        }

        /// <summary>
        /// The Unity container of the application.
        /// </summary>
        public IUnityContainer Container { get; protected set; }

        /// <summary>
        /// Registers the pages (RegisterTypeForNavigation) and services of the application.
        /// </summary>
        protected abstract void RegisterTypes();

        /// <summary>
        /// Called once the types are registered; sets the first page.
        /// </summary>
        protected abstract void OnInitialized();
    }
}
