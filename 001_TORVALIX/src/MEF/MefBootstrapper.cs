/*
 * Creates the MEF aggregate catalog and container. It adds an assembly catalog for each matching
 * assembly already loaded and, through the AssemblyLoad event, for each one loaded later.
 * Initialize must run before RegisterAssembly, which otherwise has no catalog to add to, and
 * before Resolve uses the container.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;

namespace TORVALIX.MEF
{
    /// <summary>
    /// Builds the MEF catalog from assemblies whose full name starts with "Midezo".
    /// </summary>
    public static class MefBootstrapper
    {
        private static AggregateCatalog _catalog;
        private static bool _initialized;

        public static void Initialize()
        {
            _initialized = true;
            _catalog = new AggregateCatalog();
  
            // Subscribing before enumerating lets assemblies loaded after this point still be
            // added to the same aggregate catalog that the container is built on.
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly.FullName.StartsWith("Midezo"));
            assemblies
                .ToList()
                .ForEach(RegisterAssembly);
            CompositionHost.Initialize(new CompositionContainer(_catalog));
        }

        private static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            var assembly = args.LoadedAssembly;
            if (assembly != null && assembly.FullName.StartsWith("Midezo"))
            {
                RegisterAssembly(args.LoadedAssembly);
            }
        }

        public static void RegisterAssembly(Assembly assembly)
        {
            _catalog.Catalogs.Add(new AssemblyCatalog(assembly)); 
        }

        public static void RegisterInstance<T>(T target)
        {
            // Before Initialize the container is null, and the instance is silently not
            // registered.
            var container = CompositionHost.Container;
            if (container == null) return;
            container.ComposeExportedValue(target);
        }

        /// <summary>
        /// After Initialize, this calls the parameterless generic GetExportedValue via reflection
        /// for the runtime type. Before Initialize it creates a plain instance with Activator,
        /// which needs a public parameterless constructor and fills no imports.
        /// </summary>
        public static object Resolve(this Type type)
        {
            if (_initialized)
            {
                var container = CompositionHost.Container;
                var method = typeof (CompositionContainer).GetMethod("GetExportedValue",
                                                                     System.Type.EmptyTypes);
                var generic = method.MakeGenericMethod(type);
                return generic.Invoke(container, null);
            }
            return Activator.CreateInstance(type);
        }
    }
}
