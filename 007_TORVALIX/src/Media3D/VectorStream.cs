/*
 * A keyframe for VectorStreamDeformation: a Time plus one offset per key vector. Streams are
 * ordered by Time, so a sorted collection of them can be searched for the pair around a given
 * time.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Media.Media3D;

namespace TORVALIX.Media3D
{
    [ContentProperty("KeyVectors")]
    public class VectorStream : Animatable, System.IComparable<VectorStream>
    {
        #region Dependency Properties

        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register("Time",
                                        typeof(double),
                                        typeof(VectorStream),
                                        new PropertyMetadata(0.0));

        public static readonly DependencyProperty OffsetsProperty =
            DependencyProperty.Register("Offsets",
                                        typeof(DoubleCollection),
                                        typeof(VectorStream),
                                        new PropertyMetadata(null));

        #endregion

        public VectorStream()
            : base()
        {
            // Each instance gets its own list, since the registered default is null. GetVectors
            // returns null unless this list's count equals the deformation's Vectors count.
            Offsets = new DoubleCollection();
        }

        public double Time
        {
            get { return (double)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        public DoubleCollection Offsets
        {
            get { return (DoubleCollection)GetValue(OffsetsProperty); }
            set { SetValue(OffsetsProperty, value); }
        }

        #region IComparable<VectorStream> Members

        /// <summary>
        /// Orders streams by Time only, which is what SortableFreezableCollection.Sort uses; other
        /// must not be null.
        /// </summary>
        public int CompareTo(VectorStream other)
        {
            return Time.CompareTo(other.Time);
        }

        #endregion

        #region Freezable

        /// <summary>
        /// Freezable cloning needs a fresh instance of this same type.
        /// </summary>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new VectorStream();
        }

        #endregion
    }
}
