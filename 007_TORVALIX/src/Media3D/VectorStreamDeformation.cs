/*
 * Turns key vectors into one direction per slice at a given time. Each VectorStream keyframe gives
 * every key vector an offset along the slice axis. GetVectors blends the two keyframes around the
 * time into one offset list, then, for each slice, rotates between the two key vectors whose
 * offsets bracket it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Media.Media3D;


namespace TORVALIX.Media3D
{

    [ContentProperty("VectorStreams")]
    public class VectorStreamDeformation : Animatable
    {
        /// <summary>
        /// Scratch buffer for the time-blended offsets; each GetVectors call refills it, so it
        /// reflects only the latest call.
        /// </summary>
        public DoubleCollection offsets = new DoubleCollection();

        #region Dependency Properties

        public static readonly DependencyProperty VectorsProperty =
            DependencyProperty.Register("Vectors",
                                        typeof(Vector3DCollection),
                                        typeof(VectorStreamDeformation),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty VectorStreamsProperty =
            DependencyProperty.Register("VectorStreams",
                                        typeof(VectorStreamCollection),
                                        typeof(VectorStreamDeformation),
                                        new PropertyMetadata(null));

        #endregion

        public VectorStreamDeformation()
            : base()
        {
            // Each instance gets fresh collections because the registered defaults are null, and
            // GetVectors reads both without null checks.
            VectorStreams = new VectorStreamCollection();
            Vectors = new Vector3DCollection();
        }

        #region Properties

        public Vector3DCollection Vectors { get { return (Vector3DCollection)GetValue(VectorsProperty); } set { SetValue(VectorsProperty, value); } }
        public VectorStreamCollection VectorStreams { get { return (VectorStreamCollection)GetValue(VectorStreamsProperty); } set { SetValue(VectorStreamsProperty, value); } }

        #endregion

        #region User Accessible Methods

        public Vector3DCollection GetVectors(double time, int slices)
        {
            VectorStreams.Sort();

            if (VectorStreams.Count == 0)
            {
                return null;
            }

            if (Vectors.Count == 0)
            {
                return null;
            }

            VectorStream prev = null;
            VectorStream next = null;
            // Outside the keyframe range, the first or last stream is used alone (prev == next).
            // Inside it, prev is the last stream with Time < time and next is the first with Time
            // >= time; both exist because time lies strictly between the end times.
            if (time <= VectorStreams[0].Time)
            {
                prev = VectorStreams[0];
                next = VectorStreams[0];
            }
            else if (time >= VectorStreams[VectorStreams.Count - 1].Time)
            {
                prev = VectorStreams[VectorStreams.Count - 1];
                next = VectorStreams[VectorStreams.Count - 1];
            }
            else
            {
                foreach (VectorStream vectorStream in VectorStreams)
                {
                    if (vectorStream.Time < time)
                    {
                        prev = vectorStream;
                    }
                    else if (vectorStream.Time >= time)
                    {
                        next = vectorStream;
                        break;
                    }
                }
            }

            if (prev.Offsets.Count != Vectors.Count) return null;
            if (next.Offsets.Count != Vectors.Count) return null;

            // With prev.Time = 0, next.Time = 2 and time = 0.5, morph = 0.25, so each offset is
            // 0.75 * prev + 0.25 * next. When prev == next the division is 0/0, which is mapped to
            // 0.
            double morph = (time - prev.Time) / (next.Time - prev.Time);
            if (double.IsNaN(morph) || double.IsInfinity(morph)) morph = 0;

            offsets.Clear();
            for (int index = 0; index < Vectors.Count; ++index)
            {
                double offset = (1 - morph) * prev.Offsets[index] + morph * next.Offsets[index];
                offsets.Add(offset);
            }

            Vector3DCollection vectors = new Vector3DCollection();

            // Returns exactly slices vectors, or none if slices <= 0; slices = 4 samples positions
            // 0, 0.25, 0.5 and 0.75, never 1.
            for (int slice = 0; slice < slices; ++slice)
            {
                // normalized slice index
                double offset = (double)slice / (double)slices;

                int prevIdx = -1;
                int nextIdx = -1;
                // Offsets are searched as if ascending: positions outside the key range use the
                // end vector alone. Otherwise prevIdx is the last key at or below the position and
                // nextIdx is the first key above it.
                if (offset <= offsets[0])
                {
                    prevIdx = 0;
                    nextIdx = 0;
                }
                else if (offset >= offsets[offsets.Count - 1])
                {
                    prevIdx = offsets.Count - 1;
                    nextIdx = offsets.Count - 1;
                }
                else
                {
                    for (int index = 0; index < offsets.Count; ++index)
                    {
                        double keyOffset = offsets[index];
                        if (keyOffset <= offset)
                        {
                            prevIdx = index;
                        }
                        else if (keyOffset >= offset)
                        {
                            nextIdx = index;
                            break;
                        }
                    }
                }

                // Equal bracketing offsets give NaN, which is treated as 0 so Vectors[prevIdx] is
                // used unchanged.
                morph = (offset - offsets[prevIdx]) / (offsets[nextIdx] - offsets[prevIdx]);
                if (double.IsNaN(morph) || double.IsInfinity(morph)) morph = 0;

                // Rotates Vectors[prevIdx] toward Vectors[nextIdx] by morph of the angle between
                // them, keeping the first vector's length; parallel pairs return the first vector.
                Vector3D vector = VectorHelper.Interpolate(Vectors[prevIdx], Vectors[nextIdx], morph);
                vectors.Add(vector);
            }

            return vectors;
        }

        #endregion

        #region Freezable

        protected override Freezable CreateInstanceCore()
        {
            return new VectorStreamDeformation();
        }

        #endregion
    }
}
