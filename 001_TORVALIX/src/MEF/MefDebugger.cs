/*
 * Hooks a MEF container's ExportsChanged event, but only while a debugger is attached. The handler
 * does nothing, and the helper methods only walk parts, exports and metadata without keeping any
 * results.
 */
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;

namespace TORVALIX.MEF
{
    public class MefDebugger
    {
        private readonly CompositionContainer _container;

        public MefDebugger(CompositionContainer container)
        {
            // Without a debugger attached, _container stays null and no handler is added.
            if (!Debugger.IsAttached) return;
            
            _container = container;
            _container.ExportsChanged += _container_ExportsChanged;
        }

        /// <summary>
        /// Calls to this method and the other Conditional("DEBUG") methods are removed from builds
        /// where DEBUG is not defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void ProcessContainer(CompositionContainer container)
        {
            foreach (var part in container.Catalog.Parts)
            {
                foreach (var import in part.ImportDefinitions)
                {
                }
            }
        }

        void _container_ExportsChanged(object sender, ExportsChangeEventArgs e)
        {
        }

        [Conditional("DEBUG")]
        private void ProcessChange(ExportsChangeEventArgs e)
        {
            var added = e.AddedExports;
            var removed = e.RemovedExports;

        }

        [Conditional("DEBUG")]
        private static void ParseExports(string action, System.Collections.Generic.IEnumerable<System.ComponentModel.Composition.Primitives.ExportDefinition> exports)
        {
            foreach (var export in exports)
            {
                var metaData = export.Metadata;
            }
        }

        [Conditional("DEBUG")]
        private static void ParseMetadata(System.Collections.Generic.IDictionary<string, object> metadata)
        {
            foreach (var key in metadata.Keys)
            {
            }
        }
    }
}
