/*
 * A process-wide registry, created on first use through a Lazy singleton, that maps a contract
 * type to a concrete type. Add records a factory and replaces any earlier one for the same
 * contract. Get builds the instance on its first request and returns that same object afterwards,
 * or null when nothing is registered.
 */
using System;
using System.Collections.Generic;

namespace PrivaRo.Helpers
{
    public sealed class ServiceLocator
    {
        static readonly Lazy<ServiceLocator> instance = new Lazy<ServiceLocator>(() => new ServiceLocator());

        readonly Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        public static void Add<TContract, TService>() where TService : new()
        {
            Instance.InternalAdd<TContract, TService>();
        }
        void InternalAdd<TContract, TService>() where TService : new()
        {
            services[typeof(TContract)] = new Lazy<object>(() => Activator.CreateInstance(typeof(TService)));
        }

        public static T Get<T>() where T : class
        {
            return Instance.Resolve<T>();
        }
        T Resolve<T>() where T : class
        {
            Lazy<object> service;

            if (services.TryGetValue(typeof(T), out service))
            {
                // TService is not constrained to TContract, so this cast throws
                // InvalidCastException if the registered type does not implement T.
                return (T)service.Value;
            }

            return null;
        }

        static ServiceLocator Instance
        {
            get
            {
                return instance.Value;
            }
        }
    }
}
