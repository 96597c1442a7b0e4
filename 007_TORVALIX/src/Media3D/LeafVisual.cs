/*
 * Builds a leaf-shaped surface mesh: a grid of (Stacks + 1) by (Slices + 1) vertices whose left
 * edge runs from UpperLeft down to LowerLeft and whose rows extend sideways along per-column
 * direction vectors. Every dependency property registers ModelVisualBase.PropertyChanged as its
 * change callback. Triangulate overrides the base class and fills the vertex, index and texture
 * collections it is handed. The directions blend UpperVectors and LowerVectors row by row, so the
 * top row follows UpperVectors exactly and the bottom row follows LowerVectors.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace TORVALIX.Media3D
{

    public class LeafVisual : ModelVisualBase
    {
        #region Dependency Properties

        public static readonly DependencyProperty UpperLeftProperty =
            DependencyProperty.Register("UpperLeft",
                                        typeof(Point3D),
                                        typeof(LeafVisual),
                                        new PropertyMetadata(new Point3D(0, 5.5, 0),
                                                             ModelVisualBase.PropertyChanged));

        public static readonly DependencyProperty LowerLeftProperty =
            DependencyProperty.Register("LowerLeft",
                                        typeof(Point3D),
                                        typeof(LeafVisual),
                                        new PropertyMetadata(new Point3D(0, -5.5, 0),
                                                             ModelVisualBase.PropertyChanged));

        /// <summary>
        /// Each of the Slices steps across a row moves LeafWidth / Slices times the blended
        /// direction vector, so the row spans LeafWidth only when that vector has unit length.
        /// </summary>
        public static readonly DependencyProperty LeafWidthProperty =
            DependencyProperty.Register("LeafWidth",
                                        typeof(double),
                                        typeof(LeafVisual),
                                        new PropertyMetadata(8.5,
                                                             ModelVisualBase.PropertyChanged));

        /// <summary>
        /// Top-row directions, one per column; columns past the end reuse the last entry. Null or
        /// empty here or in LowerVectors yields no geometry, as with the defaults.
        /// </summary>
        public static readonly DependencyProperty UpperVectorsProperty =
            DependencyProperty.Register("UpperVectors",
                                        typeof(Vector3DCollection),
                                        typeof(LeafVisual),
                                        new PropertyMetadata(null,
                                                             ModelVisualBase.PropertyChanged));

        public static readonly DependencyProperty LowerVectorsProperty =
            DependencyProperty.Register("LowerVectors",
                                        typeof(Vector3DCollection),
                                        typeof(LeafVisual),
                                        new PropertyMetadata(null,
                                                             ModelVisualBase.PropertyChanged));

        /// <summary>
        /// Quad columns per row; validated positive because Triangulate divides by it, as it does
        /// by Stacks.
        /// </summary>
        public static readonly DependencyProperty SlicesProperty =
            DependencyProperty.Register("Slices",
                                        typeof(int),
                                        typeof(LeafVisual),
                                        new PropertyMetadata(1,
                                                             ModelVisualBase.PropertyChanged),
                                        new ValidateValueCallback(ValidateSlicesAndStacks));

        public static readonly DependencyProperty StacksProperty =
            DependencyProperty.Register("Stacks",
                                        typeof(int),
                                        typeof(LeafVisual),
                                        new PropertyMetadata(1,
                                                             ModelVisualBase.PropertyChanged),
                                        new ValidateValueCallback(ValidateSlicesAndStacks));


        #endregion

        #region Properties

        public Point3D UpperLeft { get { return (Point3D)GetValue(UpperLeftProperty); } set { SetValue(UpperLeftProperty, value); } }
        public Point3D LowerLeft { get { return (Point3D)GetValue(LowerLeftProperty); } set { SetValue(LowerLeftProperty, value); } }
        public double LeafWidth { get { return (double)GetValue(LeafWidthProperty); } set { SetValue(LeafWidthProperty, value); } }
        public Vector3DCollection UpperVectors { get { return (Vector3DCollection)GetValue(UpperVectorsProperty); } set { SetValue(UpperVectorsProperty, value); } }
        public Vector3DCollection LowerVectors { get { return (Vector3DCollection)GetValue(LowerVectorsProperty); } set { SetValue(LowerVectorsProperty, value); } }
        public int Slices { get { return (int)GetValue(SlicesProperty); } set { SetValue(SlicesProperty, value); } }
        public int Stacks { get { return (int)GetValue(StacksProperty); } set { SetValue(StacksProperty, value); } }

        /// <summary>
        /// Rejecting zero and negatives keeps the divisions in Triangulate finite; SetValue throws
        /// an ArgumentException rather than storing a rejected value.
        /// </summary>
        private static bool ValidateSlicesAndStacks(object value)
        {
            return ((int)value) > 0;
        }

        #endregion

        #region ModelVisualBase

        protected override void Triangulate(DependencyPropertyChangedEventArgs args,
                                 Point3DCollection vertices,
                                 Vector3DCollection normals,
                                 Int32Collection indices,
                                 PointCollection textures)
        {
            // The collections are emptied first so an early return leaves an empty mesh, not the
            // previous geometry.
            vertices.Clear();
            normals.Clear();
            indices.Clear();
            textures.Clear();

            if (UpperVectors == null || UpperVectors.Count == 0 || LowerVectors == null || LowerVectors.Count == 0)
            {
                return;
            }

            Vector3D upperLeft = (Vector3D)UpperLeft;
            Vector3D lowerLeft = (Vector3D)LowerLeft;

            Point textureMin = new Point(0, 0);
            // Texture steps of 1/Slices in u and 1/Stacks in v map the grid onto the unit square;
            // with Slices = 4, column 2 gets u = 0.5.
            Vector textureU = (new Point(1, 0) - textureMin) / Slices;
            Vector textureV = (new Point(0, 1) - textureMin) / Stacks;

            for (int stack = 0; stack <= Stacks; ++stack)
            {
                // Weighted blend of the edge ends: with Stacks = 2 and the defaults (0, 5.5, 0)
                // and (0, -5.5, 0), stack 1 gives (0, 0, 0).
                Point3D left = (Point3D)((Stacks - stack) * upperLeft + stack * lowerLeft);
                left = (Point3D)((Vector3D)left / Stacks);

                for (int slice = 0; slice <= Slices; ++slice)
                {
                    // left advances after each vertex, walking across the row.
                    vertices.Add(left);
                    textures.Add(textureMin + stack * textureV + slice * textureU);

                    // Only vertices with a right and a lower neighbour start a quad, so the last
                    // column and the last row add no triangles.
                    if (slice < Slices && stack < Stacks)
                    {
                        // Row stride is Slices + 1: with Slices = Stacks = 1 the vertices are 0, 1
                        // above and 2, 3 below, giving triangles (0, 2, 1) and (1, 2, 3).
                        indices.Add((Slices + 1) * stack + slice);
                        indices.Add((Slices + 1) * (stack + 1) + slice);
                        indices.Add((Slices + 1) * stack + slice + 1);

                        indices.Add((Slices + 1) * stack + slice + 1);
                        indices.Add((Slices + 1) * (stack + 1) + slice);
                        indices.Add((Slices + 1) * (stack + 1) + slice + 1);
                    }

                    // The column index is clamped, so a short list extends its last direction over
                    // the remaining columns.
                    Vector3D vDown = UpperVectors[System.Math.Min(slice, UpperVectors.Count - 1)];
                    Vector3D vUp = LowerVectors[System.Math.Min(slice, LowerVectors.Count - 1)];

                    // Stack 0 uses the UpperVectors entry alone and stack == Stacks uses the
                    // LowerVectors entry alone, mirroring the left-edge blend.
                    Vector3D direction = (Stacks - stack) * vDown + stack * vUp;
                    direction = direction / Stacks;

                    left += direction * LeafWidth / Slices;
                }
            }
        }

        #endregion
    }

}
