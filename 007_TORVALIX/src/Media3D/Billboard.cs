using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TORVALIX.Media3D
{
    /// <summary>
    /// A flat rectangle given by three corners; the lower right corner completes the parallelogram.
    /// The texture fills it from (0,0) at UpperLeft to (1,1) at the lower right.
    /// </summary>
    public class Billboard : ModelVisualBase
    {
        #region Dependency Properties

        public static readonly DependencyProperty UpperLeftProperty =
            DependencyProperty.Register("UpperLeft", typeof(Point3D), typeof(Billboard),
                                        new PropertyMetadata(new Point3D(-1, 1, 0), ModelVisualBase.PropertyChanged));

        public static readonly DependencyProperty UpperRightProperty =
            DependencyProperty.Register("UpperRight", typeof(Point3D), typeof(Billboard),
                                        new PropertyMetadata(new Point3D(1, 1, 0), ModelVisualBase.PropertyChanged));

        public static readonly DependencyProperty LowerLeftProperty =
            DependencyProperty.Register("LowerLeft", typeof(Point3D), typeof(Billboard),
                                        new PropertyMetadata(new Point3D(-1, -1, 0), ModelVisualBase.PropertyChanged));

        #endregion

        #region Properties

        public Point3D UpperLeft { get { return (Point3D)GetValue(UpperLeftProperty); } set { SetValue(UpperLeftProperty, value); } }
        public Point3D UpperRight { get { return (Point3D)GetValue(UpperRightProperty); } set { SetValue(UpperRightProperty, value); } }
        public Point3D LowerLeft { get { return (Point3D)GetValue(LowerLeftProperty); } set { SetValue(LowerLeftProperty, value); } }

        #endregion

        #region ModelVisualBase

        protected override void Triangulate(DependencyPropertyChangedEventArgs args,
                                            Point3DCollection vertices,
                                            Vector3DCollection normals,
                                            Int32Collection indices,
                                            PointCollection textures)
        {
            Point3D lowerRight = LowerLeft + (UpperRight - UpperLeft);
            Vector3D normal = Vector3D.CrossProduct(LowerLeft - UpperLeft, UpperRight - UpperLeft);
            normal.Normalize();

            vertices.Add(UpperLeft);
            vertices.Add(UpperRight);
            vertices.Add(LowerLeft);
            vertices.Add(lowerRight);
            textures.Add(new Point(0, 0));
            textures.Add(new Point(1, 0));
            textures.Add(new Point(0, 1));
            textures.Add(new Point(1, 1));
            for (int i = 0; i < 4; i++)
            {
                normals.Add(normal);
            }

            // Counter-clockwise seen from the normal's side.
            foreach (int index in new[] { 0, 2, 1, 1, 2, 3 })
            {
                indices.Add(index);
            }
        }

        #endregion
    }
}
