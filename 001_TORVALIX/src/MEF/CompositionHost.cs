/*
 * Holds the process-wide MEF container, which stays null until Initialize is called, as
 * MefBootstrapper.Initialize does.
 */
using System.ComponentModel.Composition.Hosting;

namespace TORVALIX.MEF
{
    public static class CompositionHost
    {
        internal static CompositionContainer Container { get; private set; }

        public static void Initialize(CompositionContainer container)
        {
            Container = container;
        }
    }
}
