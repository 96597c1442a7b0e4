// Stand-in for Microsoft.Practices.ServiceLocation.IServiceLocator (Common Service Locator 1.x),
// with only the members the program calls.
namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// Resolves services by type.
    /// </summary>
    public interface IServiceLocator
    {
        /// <summary>
        /// Gets the instance registered for <typeparamref name="TService"/>.
        /// </summary>
        TService GetInstance<TService>();
    }
}
