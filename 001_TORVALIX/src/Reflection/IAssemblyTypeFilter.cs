using System;

namespace TORVALIX.Reflection
{
    /// <summary>
    /// Decides which types an AssemblyEnumerator reports: those implementing an interface,
    /// deriving from a class, or having a property of a given name and type.
    /// </summary>
    public interface IAssemblyTypeFilter
    {
        /// <summary>
        /// The interface a matching type implements, or null.
        /// </summary>
        Type InterfaceFilter { get; set; }

        /// <summary>
        /// The class a matching type derives from, or null.
        /// </summary>
        Type DerivedFromFilter { get; set; }

        /// <summary>
        /// The type of the property named PropertyName, or null.
        /// </summary>
        Type PropertyTypeFilter { get; set; }

        /// <summary>
        /// The name of the property PropertyTypeFilter applies to.
        /// </summary>
        string PropertyName { get; set; }

        /// <summary>
        /// True when the type passes the filter.
        /// </summary>
        bool IsMatch(Type type);
    }
}
