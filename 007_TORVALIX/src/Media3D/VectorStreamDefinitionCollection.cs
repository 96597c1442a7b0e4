/*
 * Freezable list of VectorStreamDefinition items; unlike VectorStreamCollection, it keeps no sort
 * order.
 */
using System.Windows;
using System.Windows.Media.Animation;


namespace TORVALIX.Media3D
{
    public class VectorStreamDefinitionCollection : FreezableCollection<VectorStreamDefinition>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new VectorStreamDefinitionCollection();
        }
    }
}
