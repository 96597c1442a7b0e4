/*
 * Collection of VectorStream keyframes that GetVectors sorts by Time before searching.
 */
using System.Windows;
using System.Windows.Media.Animation;


namespace TORVALIX.Media3D
{
    public class VectorStreamCollection : SortableFreezableCollection<VectorStream>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new VectorStreamCollection();
        }
    }
}
