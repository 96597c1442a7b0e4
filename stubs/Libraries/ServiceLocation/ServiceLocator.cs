// Stand-in for Microsoft.Practices.ServiceLocation.ServiceLocator (Common Service Locator 1.x),
// with only the members the program calls.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// Holds the application-wide service locator.
    /// </summary>
    public static class ServiceLocator
    {
        private static Func<IServiceLocator> _provider;

        /// <summary>
        /// Gets the locator that the provider set with <see cref="SetLocatorProvider"/> returns.
        /// </summary>
        public static IServiceLocator Current
        {
            get
            {
                if (_provider == null)
                {
                    throw new InvalidOperationException("ServiceLocator.SetLocatorProvider has not been called.");
                }

                return _provider();
            }
        }

        /// <summary>
        /// Sets the function that returns the current locator.
        /// </summary>
        public static void SetLocatorProvider(Func<IServiceLocator> newProvider)
        {
            _provider = newProvider;
        }
    }
}
