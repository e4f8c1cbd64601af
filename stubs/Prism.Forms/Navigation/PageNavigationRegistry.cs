// Stand-in for Prism.Navigation.PageNavigationRegistry (Prism 6): page names known to navigation.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Maps the names used in navigation URIs to page types, and makes the pages.
    /// </summary>
    public static class PageNavigationRegistry
    {
        private static readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>(StringComparer.Ordinal);

        public static void Register(string name, Type pageType)
        {
            lock (_pages)
                _pages[name] = pageType;
        }

        public static Type GetPageType(string name)
        {
            lock (_pages)
                return _pages.TryGetValue(name, out var type) ? type : null;
        }

        /// <summary>
        /// Makes a new page of the type registered under the name.
        /// </summary>
        public static Page CreatePage(string name)
        {
            var type = GetPageType(name)
                ?? throw new InvalidOperationException($"No page has been registered for navigation with the name '{name}'.");
            try
            {
                return (Page)Activator.CreateInstance(type, nonPublic: true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // The page's own constructor failed: surface its exception, not the reflection wrapper.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
