using System;
using System.ComponentModel.Composition;

namespace TORVALIX.MEF
{
    /// <summary>
    /// Creates a non-shared MEF export on demand, with its imports filled.
    /// </summary>
    public class ExportFactory<T> where T : class
    {
        public ExportFactory()
        {
            // Composition happens on the first access to Factory.Value, not at construction.
            Factory = new Lazy<T>(() =>
            {
                CompositionInitializer.SatisfyImports(this);
                return ValueTemplate;
            });
        }

        /// <summary>
        /// NonShared means each factory gets its own new instance rather than a shared one.
        /// </summary>
        [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]
        public T ValueTemplate { get; set; }

        public Lazy<T> Factory { get; private set; }

        /// <summary>
        /// Creates a one-off import from the MEF container so its own imports can be filled.
        /// </summary>
        /// <remarks>
        /// This use of the ExportFactory class is designed to replace 'new' on MEF imported classes so they will have
        /// their imports resolved.  To use this, create the container instance from the Boostrapper (constructor via
        /// the CompositionInitializer) on those classes where 'new' is needed.
        /// </remarks>
        public static Lazy<T> CreateExport()
        { return new ExportFactory<T>().Factory; }
    }
}
