/*
 * Pairs two VectorStreamDeformation instances, Upper and Lower. Each can produce one vector per
 * slice through GetVectors, as a Vector3DCollection, the same type LeafVisual reads as
 * UpperVectors and LowerVectors. Both default to null and register no change callback, so setting
 * them triggers nothing here.
 */
using System.Windows;
using System.Windows.Media.Animation;


namespace TORVALIX.Media3D
{

    public class VectorStreamDefinition : Animatable
    {
        #region Dependency Properties

        public static readonly DependencyProperty UpperProperty =
            DependencyProperty.Register("Upper",
                                        typeof(VectorStreamDeformation),
                                        typeof(VectorStreamDefinition),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty LowerProperty =
            DependencyProperty.Register("Lower",
                                        typeof(VectorStreamDeformation),
                                        typeof(VectorStreamDefinition),
                                        new PropertyMetadata(null));

        #endregion

        #region Properties

        public VectorStreamDeformation Upper { get { return (VectorStreamDeformation)GetValue(UpperProperty); } set { SetValue(UpperProperty, value); } }
        public VectorStreamDeformation Lower { get { return (VectorStreamDeformation)GetValue(LowerProperty); } set { SetValue(LowerProperty, value); } }

        #endregion

        #region Freezable

        /// <summary>
        /// Overriding this lets Freezable cloning produce a VectorStreamDefinition rather than a
        /// base instance.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new VectorStreamDefinition();
        }

        #endregion
    }
}
