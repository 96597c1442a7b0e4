using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows;

namespace TORVALIX.Media3D
{
    /// <summary>
    /// Provides the ability to change a <see cref="Point3DCollection"/>
    /// using an algorithm.
    /// </summary>
    public abstract class AlgorithmicTransform : Animatable
    {
        /// <summary>
        /// Changes the points in the supplied <see cref="Point3DCollection"/>.
        /// </summary>
        public abstract void Transform(Point3DCollection points);
    }
}
