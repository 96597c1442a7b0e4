/*
 * Fills the target's imports from CompositionHost.Container, so the container must be set up
 * first.
 */
using System.ComponentModel.Composition;

namespace TORVALIX.MEF
{
    public static class CompositionInitializer
    {
        public static void SatisfyImports(object target)
        {
            AttributedModelServices.ComposeParts(CompositionHost.Container, target);
        }
    }
}
