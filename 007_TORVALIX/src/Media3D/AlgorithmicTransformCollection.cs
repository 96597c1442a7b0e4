using System.Windows;

namespace TORVALIX.Media3D
{
    /// <summary>
    /// Represents a collection of <see cref="AlgorithmicTransform"/>'s.
    /// </summary>
    public class AlgorithmicTransformCollection : FreezableCollection<AlgorithmicTransform>
    {
        /// <summary>
        /// Creates an instance of this <see cref="Freezable"/>.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            // Freezable copies such as Clone call this method, so the copy keeps this collection
            // type.
            return new AlgorithmicTransformCollection();
        }
    }
}
