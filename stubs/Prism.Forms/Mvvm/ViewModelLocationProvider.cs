// Stand-in for Prism.Mvvm.ViewModelLocationProvider (Prism 6): finds and makes a page's view model.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    /// <summary>
    /// Finds the view model type of a view (its registration, else the naming convention
    /// Views.XPage -> ViewModels.XPageViewModel or ViewModels.XViewModel) and makes it through the
    /// factory the application sets (the container).
    /// </summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<Type, Type> _registrations = new Dictionary<Type, Type>();

        private static Func<object, Type, object> _factory = (view, viewModelType) => Activator.CreateInstance(viewModelType, nonPublic: true);

        /// <summary>
        /// Registers the view model type of a view type.
        /// </summary>
        public static void Register(Type viewType, Type viewModelType)
        {
            lock (_registrations)
                _registrations[viewType] = viewModelType;
        }

        /// <summary>
        /// Sets how view models are made: from the view and the view model type.
        /// </summary>
        public static void SetDefaultViewModelFactory(Func<object, Type, object> factory)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>
        /// The registered view model type of the view type, else the conventional one, else null.
        /// </summary>
        public static Type GetViewModelType(Type viewType)
        {
            lock (_registrations)
            {
                if (_registrations.TryGetValue(viewType, out var registered))
                    return registered;
            }

            if (viewType.Namespace == null)
                return null;

            var viewModelNamespace = string.Join(".", viewType.Namespace.Split('.').Select(part => part == "Views" ? "ViewModels" : part));
            var names = new List<string> { viewType.Name + "ViewModel" };
            if (viewType.Name.EndsWith("Page", StringComparison.Ordinal))
                names.Add(viewType.Name.Substring(0, viewType.Name.Length - "Page".Length) + "ViewModel");

            return names.Select(name => viewType.Assembly.GetType(viewModelNamespace + "." + name)).FirstOrDefault(type => type != null);
        }

        /// <summary>
        /// Sets the view's BindingContext to a new view model of its type; a view with no view model
        /// type is left alone.
        /// </summary>
        public static void AutoWireViewModelChanged(BindableObject view)
        {
            var viewModelType = GetViewModelType(view.GetType());
            if (viewModelType == null)
                return;

            view.BindingContext = _factory(view, viewModelType);
        }
    }
}
