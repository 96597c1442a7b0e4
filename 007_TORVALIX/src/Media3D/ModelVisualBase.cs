using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TORVALIX.Media3D
{
    /// <summary>
    /// A ModelVisual3D holding one GeometryModel3D whose mesh is rebuilt by Triangulate each time a
    /// property registered with PropertyChanged changes.
    /// </summary>
    public abstract class ModelVisualBase : ModelVisual3D
    {
        #region Dependency Properties

        public static readonly DependencyProperty MaterialProperty =
            DependencyProperty.Register("Material",
                                        typeof(Material),
                                        typeof(ModelVisualBase),
                                        new PropertyMetadata(null, MaterialChanged));

        public static readonly DependencyProperty BackMaterialProperty =
            DependencyProperty.Register("BackMaterial",
                                        typeof(Material),
                                        typeof(ModelVisualBase),
                                        new PropertyMetadata(null, MaterialChanged));

        #endregion

        private readonly GeometryModel3D _model;

        protected ModelVisualBase()
        {
            _model = new GeometryModel3D { Geometry = new MeshGeometry3D() };
            Content = _model;
            Retriangulate(new DependencyPropertyChangedEventArgs());
        }

        #region Properties

        /// <summary>
        /// Material of the front faces.
        /// </summary>
        public Material Material { get { return (Material)GetValue(MaterialProperty); } set { SetValue(MaterialProperty, value); } }

        /// <summary>
        /// Material of the back faces.
        /// </summary>
        public Material BackMaterial { get { return (Material)GetValue(BackMaterialProperty); } set { SetValue(BackMaterialProperty, value); } }

        #endregion

        /// <summary>
        /// Property-changed callback for the geometry properties of derived classes: rebuilds the mesh.
        /// </summary>
        protected static void PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ModelVisualBase)obj).Retriangulate(args);
        }

        private static void MaterialChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ModelVisualBase visual = (ModelVisualBase)obj;
            visual._model.Material = visual.Material;
            visual._model.BackMaterial = visual.BackMaterial;
        }

        private void Retriangulate(DependencyPropertyChangedEventArgs args)
        {
            Point3DCollection vertices = new Point3DCollection();
            Vector3DCollection normals = new Vector3DCollection();
            Int32Collection indices = new Int32Collection();
            PointCollection textures = new PointCollection();

            Triangulate(args, vertices, normals, indices, textures);

            MeshGeometry3D mesh = (MeshGeometry3D)_model.Geometry;
            mesh.Positions = vertices;
            mesh.Normals = normals;
            mesh.TriangleIndices = indices;
            mesh.TextureCoordinates = textures;
        }

        /// <summary>
        /// Fills the (empty) collections with the mesh of the current property values.
        /// </summary>
        protected abstract void Triangulate(DependencyPropertyChangedEventArgs args,
                                            Point3DCollection vertices,
                                            Vector3DCollection normals,
                                            Int32Collection indices,
                                            PointCollection textures);
    }
}
