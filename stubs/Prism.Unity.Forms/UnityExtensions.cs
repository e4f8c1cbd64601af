// Stand-in for Prism.Unity's container extensions (Prism 6): RegisterTypeForNavigation.
using System;
using Prism.Mvvm;
using Prism.Navigation;
using Unity;

namespace Prism.Unity
{
    public static class UnityExtensions
    {
        /// <summary>
        /// Makes the page reachable by navigation under the name (the type's name by default).
        /// </summary>
        public static IUnityContainer RegisterTypeForNavigation<TView>(this IUnityContainer container, string name = null)
        {
            return container.RegisterTypeForNavigation(typeof(TView), name);
        }

        /// <summary>
        /// Makes the page reachable by navigation under the name (the type's name by default), with
        /// TViewModel as the view model its AutowireViewModel makes.
        /// </summary>
        public static IUnityContainer RegisterTypeForNavigation<TView, TViewModel>(this IUnityContainer container, string name = null)
            where TViewModel : class
        {
            ViewModelLocationProvider.Register(typeof(TView), typeof(TViewModel));
            return container.RegisterTypeForNavigation(typeof(TView), name);
        }

        private static IUnityContainer RegisterTypeForNavigation(this IUnityContainer container, Type viewType, string name)
        {
            PageNavigationRegistry.Register(string.IsNullOrEmpty(name) ? viewType.Name : name, viewType);
            return container;
        }
    }
}
