// Stand-in for CuttingEdge.ServiceLocation.SimpleServiceLocator, with only the members the
// program calls.
using System;
using System.Collections.Generic;
using Microsoft.Practices.ServiceLocation;

namespace CuttingEdge.ServiceLocation
{
    /// <summary>
    /// A service locator whose registrations map a type to a factory or to one shared instance.
    /// </summary>
    public class SimpleServiceLocator : IServiceLocator
    {
        private readonly Dictionary<Type, Func<object>> _registrations = new Dictionary<Type, Func<object>>();

        /// <summary>
        /// Registers a factory for <typeparamref name="T"/>; it runs at each resolve.
        /// </summary>
        public void Register<T>(Func<T> instanceCreator)
        {
            _registrations[typeof(T)] = () => instanceCreator();
        }

        /// <summary>
        /// Registers one instance of <typeparamref name="T"/> that every resolve returns.
        /// </summary>
        public void RegisterSingle<T>(T instance)
        {
            _registrations[typeof(T)] = () => instance;
        }

        /// <summary>
        /// Gets the instance registered for <typeparamref name="TService"/>.
        /// </summary>
        public TService GetInstance<TService>()
        {
            Func<object> creator;
            if (!_registrations.TryGetValue(typeof(TService), out creator))
            {
                throw new InvalidOperationException("No registration for type " + typeof(TService).FullName + " was found.");
            }

            return (TService)creator();
        }
    }
}
