/*
 * Scans assemblies for types that meet a pluggable filter and reports each match through the
 * TypeDiscovered event. Enumerate writes all four criteria onto one lazily created filter. It then
 * adds the application's assembly, this assembly and loaded assemblies with the given name prefix
 * to an accumulating list, and passes every type of each listed assembly through the filter.
 * Failures at each level are caught and raised as the Error event rather than thrown.
 * DefaultAssemblyFilter counts a type as a match when any one of its interface, base-class or
 * property criteria holds.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace TORVALIX.Reflection
{
    /// <summary>
    /// Enumerates an assemlby that uses a filter to determine if a given type qualifies.
    /// </summary>
    public class AssemblyEnumerator<TFilter> where TFilter : IAssemblyTypeFilter, new()
    {
        /// <summary>
        /// Raised only by EnumerateModule; the Enumerate overloads never raise it.
        /// </summary>
        public event EventHandler<AssemblyEventArgs> AssemblyDiscovered;

        public event EventHandler<AssemblyTypeEventArgs> TypeDiscovered;

        public event EventHandler<AssemblyErrorArgs> Error;

        /// <summary>
        /// Kept across calls and only grows, so each Enumerate call rescans every assembly added
        /// before, including ones added directly through IncludeAssembly.
        /// </summary>
        List<Assembly> assemblies = new List<Assembly>();

        IAssemblyTypeFilter _Filter;

        /// <summary>
        /// Created on first access and reused, so the criteria seen by IsMatch are whatever the
        /// last Enumerate call wrote.
        /// </summary>
        public IAssemblyTypeFilter TypeFilter
        {
            get
            {
                if (_Filter == null)
                    _Filter = new TFilter();

                return _Filter;
            }
        }

        /// <summary>
        /// The Contains check keeps each assembly once, so repeated Enumerate calls do not scan or
        /// report an assembly twice per pass.
        /// </summary>
        public void IncludeAssembly(Assembly assembly)
        {
            if (!assemblies.Contains(assembly))
            {
                assemblies.Add(assembly);
            }
        }

        /// <summary>
        /// Enumerates the application's assembly, this assembly and all loaded assemblies
        /// whose names start with the product prefix.
        /// </summary>
        /// <param name="interfaceType">The interface that will serve as a filter of the enumeration</param>
        public void Enumerate(Type interfaceType, Type derivedType, Type propertyType, string propertyName)
        {
            try
            {
                // All four criteria are written on every call, so a criterion from an earlier call
                // is reset to null or empty unless passed again.
                TypeFilter.InterfaceFilter = interfaceType;
                TypeFilter.DerivedFromFilter = derivedType;
                TypeFilter.PropertyTypeFilter = propertyType;
                TypeFilter.PropertyName = propertyName;

                // Application.Current is null when no WPF Application exists, and the resulting
                // exception is swallowed so the other assemblies are still scanned.
                try
                {
                    IncludeAssembly(System.Windows.Application.Current.GetType().Assembly);
                }
                catch
                {
                }

                this.IncludeAssembly(this.GetType().Assembly);

                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    AssemblyName assemblyName = assembly.GetName();
                    // Only loaded assemblies whose simple name begins with this prefix are added;
                    // the comparison is case-sensitive.
                    if (assemblyName.Name.StartsWith("Midezo"))
                    {
                        IncludeAssembly(assembly);
                    }
                }

                // EnumerateAssembly catches its own exceptions, so one failing assembly does not
                // stop the loop over the rest.
                for (int i = 0; i < assemblies.Count; i++)
                {
                    EnumerateAssembly(assemblies[i]);
                }
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
        }

        /// <summary>
        /// With every criterion null or empty, DefaultAssemblyFilter matches no type, so this
        /// overload raises TypeDiscovered only for a custom TFilter that matches on other grounds.
        /// </summary>
        public void Enumerate()
        {
            Enumerate(null, null, null, String.Empty);
        }

        /// <summary>
        /// Enumerates the interface.
        /// </summary>
        /// <typeparam name="T">The interface that will serve as a filter of the enumeration</typeparam>
        public void EnumerateInterfaces<T>()
        {
            Enumerate(typeof(T), null, null, String.Empty);
        }

        /// <summary>
        /// Enumerates all classes that derived from the given class T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public void EnumerateDerivations<T>()
        {
            Enumerate(null, typeof(T), null, String.Empty);
        }

        /// <summary>
        /// Enumerates all routes that define a property of the given type T.
        /// </summary>
        /// <typeparam name="T">The type of property being tested</typeparam>
        /// <param name="propertyName">The name of the property</param>
        public void EnumerateByPropertyType<T>(String propertyName)
        {
            // DefaultAssemblyFilter ignores the property criterion when propertyName is null or
            // empty, so such a call finds nothing.
            Enumerate(null, null, typeof(T), propertyName);
        }

        /// <summary>
        /// Scans the whole assembly that owns the module, not just the module's own types, using
        /// whatever criteria the filter last held.
        /// </summary>
        public void EnumerateModule(Module module)
        {
            try
            {
                if (module != null && module.Assembly != null)
                {
                    OnAssemblyDiscovered(module.Assembly);

                    EnumerateAssembly(module.Assembly);
                }
            }
            catch (System.Exception ex)
            {
                OnException(ex);
            }
        }

        /// <summary>
        /// Enumerates the assembly for all public classes that match the criteria specified by the
        /// filter
        /// </summary>
        /// <param name="assembly">The assembly to be scanned</param>
        public void EnumerateAssembly(Assembly assembly)
        {
            try
            {
                if (assembly != null)
                {
                    // GetTypes can throw, for example a ReflectionTypeLoadException when a type
                    // cannot load; the exception is reported and no type from that assembly is
                    // passed on.
                    EnumerateTypes(assembly.GetTypes());
                }
            }
            catch (System.Exception ex)
            {
                OnException(ex);
            }
        }

        public void EnumerateTypes(Type[] types)
        {
            try
            {
                if (types != null)
                {
                    for (int i = 0; i < types.Length; i++)
                    {
                        Type type = types[i];

                        // Every type GetTypes returns, non-public and nested ones included, goes
                        // through the filter.
                        OnTypeDiscovered(type);
                    }
                }
            }
            catch (System.Exception ex)
            {
                OnException(ex);
            }
        }

        void OnAssemblyDiscovered(Assembly assembly)
        {
            if (AssemblyDiscovered != null)
                AssemblyDiscovered(this, new AssemblyEventArgs(assembly));
        }

        void OnTypeDiscovered(Type type)
        {
            if (IsMatch(type))
            {
                if (TypeDiscovered != null)
                    TypeDiscovered(this, new AssemblyTypeEventArgs(type));
            }
        }

        /// <summary>
        /// A filter that throws counts as no match, and the exception is still raised as Error.
        /// </summary>
        bool IsMatch(Type type)
        {
            bool match = false;

            try
            {
                match = TypeFilter.IsMatch(type);
            }
            catch (System.Exception ex)
            {
                match = false;

                OnException(ex);
            }

            return match;
        }

        /// <summary>
        /// With no Error subscriber, caught exceptions are dropped without a trace.
        /// </summary>
        void OnException(Exception ex)
        {
            if (Error != null)
                Error(this, new AssemblyErrorArgs(ex));
        }
    }

    public sealed class AssemblyEnumerator : AssemblyEnumerator<DefaultAssemblyFilter>
    {
    }

    public class DefaultAssemblyFilter : IAssemblyTypeFilter
    {
        public DefaultAssemblyFilter()
        {
            InterfaceFilter = null;
            DerivedFromFilter = null;
            PropertyTypeFilter = null;
            PropertyName = string.Empty;
        }

        public Type InterfaceFilter { get; set; }

        public Type DerivedFromFilter { get; set; }

        public Type PropertyTypeFilter { get; set; }

        public string PropertyName { get; set; }

        /// <summary>
        /// The three criteria are tried in order and the first true result wins; a criterion that
        /// is not set contributes false.
        /// </summary>
        public bool IsMatch(Type type)
        {
            if (IsInterfaceMatch(type)) return true;

            if (IsDerivationMatch(type)) return true;

            if (IsPropertyTypeMatch(type)) return true;

            return false;
        }

        bool IsInterfaceMatch(Type type)
        {
            bool match = false;

            try
            {
                if (InterfaceFilter != null)
                {
                    // Matches on the interface's simple Name, case-sensitively, so an interface
                    // with the same name in another namespace also matches. The filter interface
                    // itself is excluded, but an interface that extends it passes. An
                    // AmbiguousMatchException from several same-named interfaces lands in the
                    // catch and gives false.
                    match = type != InterfaceFilter && null != type.GetInterface(InterfaceFilter.Name, false);
                }
            }
            catch (Exception)
            {
                match = false;
            }

            return match;
        }

        bool IsDerivationMatch(Type type)
        {
            bool match = false;

            try
            {
                if (DerivedFromFilter != null)
                {
                    // IsSubclassOf is strict: DerivedFromFilter itself does not match, and
                    // implemented interfaces are not considered.
                    match = type.IsSubclassOf(DerivedFromFilter);
                }
            }
            catch (Exception)
            {
                match = false;
            }

            return match;
        }

        bool IsPropertyTypeMatch(Type type)
        {
            bool match = false;

            try
            {
                // Both a type and a non-empty name are needed. For example, with
                // PropertyTypeFilter = typeof(string) and PropertyName = "Title", a class with a
                // public string Title property matches but one with an object Title property does
                // not.
                if (PropertyTypeFilter != null && !String.IsNullOrEmpty(PropertyName))
                {
                    PropertyInfo info = type.GetProperty(PropertyName);

                    // Compares full type names exactly, so a property of a derived or assignable
                    // type does not match. GetProperty throws on ambiguous names, and that
                    // exception gives false.
                    match = (info != null) ? (String.Compare(info.PropertyType.FullName, PropertyTypeFilter.FullName) == 0 ? true : false) : false;

                    if (match) return true;
                }
            }
            catch (Exception)
            {
                match = false;
            }

            return match;
        }
    }

    public class AssemblyEventArgs : EventArgs
    {
        public readonly Assembly Assembly;

        public AssemblyEventArgs(Assembly assembly)
        {
            Assembly = assembly;
        }
    }

    public class AssemblyTypeEventArgs : EventArgs
    {
        public readonly Type Type;

        public AssemblyTypeEventArgs(Type type)
        {
            Type = type;
        }
    }

    public class AssemblyErrorArgs : EventArgs
    {
        public readonly Exception Error;

        public AssemblyErrorArgs(Exception ex)
        {
            Error = ex;
        }
    }
}
