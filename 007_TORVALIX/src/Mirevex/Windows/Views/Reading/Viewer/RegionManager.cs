using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer {
    /// <summary>
    /// A generic manager to produce reasonable rectangular regions from a sequence of input rectangles.
    /// </summary>
    public class RegionManager {
        private double _scale;
        private double _offsetX;
        private double _offsetY;
        private List<ScanLineRange> _scanLineRanges;

        /// <summary>
        /// Gets a rectangle which conservatively contains all input rectangles.
        /// </summary>
        /// <value>A conservative bounding rectangle.</value>
        public Int32Rect Bounds { get; private set; }

        private List<Int32Rect> _rectangleList = new List<Int32Rect>();

        /// <summary>
        /// Initializes a new instance of the RegionManager class.
        /// </summary>
        /// <remarks>
        /// The scale and offsets used in the constructor are used to map rectangles into
        /// pixel coordinates.
        /// </remarks>
        /// <param name="scale">The scale factor to convert doubles to ints.</param>
        /// <param name="offsetX">Horizontal offset for rectangles.</param>
        /// <param name="offsetY">Vertical offset for rectangles.</param>
        public RegionManager(double scale, double offsetX, double offsetY) {
            _scale = scale;
            _offsetX = offsetX;
            _offsetY = offsetY;
            Clear();
        }

        /// <summary>
        /// Clears all added rectangles.
        /// </summary>
        public void Clear() {
            _rectangleList.Clear();
            Bounds = Int32Rect.Empty;
        }

        /// <summary>
        /// Adds a rectangle.
        /// </summary>
        /// <param name="rect">The rectangle to add.</param>
        public void Add(Rect rect) {
            // Empty rects are skipped and leave Bounds unchanged.
            if (!rect.IsEmpty) {
                // Left and top round down while right and bottom round up, so the integer rect
                // always covers the scaled one. Example: scale 2 with left 1.2 and right 3.7 gives
                // x 2, right 8 and width 6.
                int x = (int)Math.Floor(_scale * rect.Left + _offsetX);
                int y = (int)Math.Floor(_scale * rect.Top + _offsetY);
                int right = (int)Math.Ceiling(_scale * rect.Right + _offsetX);
                int bottom = (int)Math.Ceiling(_scale * rect.Bottom + _offsetY);
                Int32Rect r = new Int32Rect(x, y, right - x, bottom - y);
                _rectangleList.Add(r);
                Bounds = Union(Bounds, r);
            }
        }

        /// <summary>
        /// Produces a geometry covering the added rectangles.
        /// </summary>
        /// <returns>The new geometry, or null if no rectangles were added.</returns>
        public Geometry GetGeometry() {
            // Returning early also keeps Average below from ever seeing an empty list.
            if (_rectangleList.Count == 0) {
                return null;
            }

            // Create a scan line for the whole page, so we can test rectangles to see if they belong on this line
            int boundsMinY = Bounds.Y;
            int boundsMaxY = Bounds.Y + Bounds.Height;
            _scanLineRanges = new List<ScanLineRange>();
            // One scan line spans all of Bounds at first, and each rectangle splits it where its
            // edges fall. Y ranges treat Max as inclusive.
            _scanLineRanges.Add(new ScanLineRange() { YRange = new IntRange(boundsMinY, boundsMaxY) });

            // The average highlight height is used as the horizontal gap tolerance
            int lineHeight = (int)Math.Round(_rectangleList.Average(r => r.Height));

            // Add each rect to the list of scan lines
            foreach (Int32Rect r in _rectangleList)
            {
                AddRectToScanLineRanges(r, lineHeight);
            }

            // Merge all the scan lines into one geometry object
            Geometry geometry = null;
            foreach (ScanLineRange scanLine in _scanLineRanges)
            {
                foreach (IntRange xRange in scanLine.XRanges)
                {
                    // Max is inclusive, hence the +1 on the far corner.
                    RectangleGeometry g = new RectangleGeometry(new Rect(
                        new Point(xRange.Min, scanLine.YRange.Min),
                        new Point(xRange.Max + 1, scanLine.YRange.Max + 1)));
                    if (geometry == null)
                    {
                        geometry = g;
                    }
                    else
                    {
                        // Flattening after each union keeps the result a single path rather than a
                        // growing chain of nested CombinedGeometry.
                        geometry = new CombinedGeometry(GeometryCombineMode.Union, geometry, g).GetFlattenedPathGeometry();
                    }
                }
            }

            return geometry;
        }

        /// <summary>
        /// Add a rectangle to the list of scan line ranges.
        /// </summary>
        private void AddRectToScanLineRanges(Int32Rect rect, int gapTolerance) {
            // Scan lines stay sorted by Y, contiguous and non-overlapping. A rectangle splits any
            // line it only partly covers, so each line keeps a single set of x ranges.
            IntRange vRange = new IntRange(rect.Y, rect.Y + rect.Height);
            IntRange hRange = new IntRange(rect.X, rect.X + rect.Width);
            for (int i = 0; i < _scanLineRanges.Count; i++)
            {
                ScanLineRange scanLine = _scanLineRanges[i];

                // A rectangle lying wholly above or below this scan line falls through both
                // branches and changes nothing.
                if (vRange.Min <= scanLine.YRange.Min)
                {
                    if (vRange.Max >= scanLine.YRange.Max)
                    {
                        // The input range completely encompasses the scan line
                        scanLine.AddXRange(hRange, gapTolerance);
                    }
                    else if (vRange.Max >= scanLine.YRange.Min)
                    {
                        // The input range overlaps the top of the scan line, so split it and add the top portion
                        ScanLineRange newScanLine = scanLine.Split(vRange.Max + 1);
                        scanLine.AddXRange(hRange, gapTolerance);
                        // The pre-increment steps past the inserted piece, so the loop does not
                        // visit it again for this rectangle.
                        _scanLineRanges.Insert(++i, newScanLine);
                    }                    
                }
                else if (vRange.Min <= scanLine.YRange.Max)
                {
                    if (vRange.Max >= scanLine.YRange.Max)
                    {
                        // The input ranges overlaps the bottom of the scan line, so split it and add the bottom portion
                        ScanLineRange newScanLine = scanLine.Split(vRange.Min);
                        newScanLine.AddXRange(hRange, gapTolerance);
                        _scanLineRanges.Insert(++i, newScanLine);
                    }
                    else
                    {
                        // The input range inserts in the middle of the range, not touching the top or bottom, so
                        // split the scanline, and then split again, then add the middle part
                        ScanLineRange mid = scanLine.Split(vRange.Min);
                        ScanLineRange end = mid.Split(vRange.Max + 1);
                        mid.AddXRange(hRange, gapTolerance);
                        _scanLineRanges.Insert(++i, mid);
                        _scanLineRanges.Insert(++i, end);
                    }
                }
            }
        }

        private class ScanLineRange {
            public ScanLineRange() {
                XRanges = new List<IntRange>();
            }

            public IntRange YRange { get; set; }

            public List<IntRange> XRanges { get; set; }

            /// <summary>
            /// Keeps XRanges sorted and disjoint. Every range within gapTolerance of the new one is
            /// removed and unioned into it, and the result goes in before the first range starting
            /// past the tolerance. Example with tolerance 12: adding [60, 80] next to [0, 50]
            /// yields [0, 80].
            /// </summary>
            public void AddXRange(IntRange xRange, int gapTolerance) {
                IntRange toleranceRange = new IntRange(xRange.Min - gapTolerance, xRange.Max + gapTolerance);
                int i = 0;
                while (i < XRanges.Count) {
                    IntRange range = XRanges[i];
                    if (range.Intersects(toleranceRange)) {
                        xRange = IntRange.Union(xRange, XRanges[i]);
                        XRanges.RemoveAt(i);
                    }
                    else if (XRanges[i].Min > toleranceRange.Max) {
                        XRanges.Insert(i, xRange);
                        return;
                    }
                    else {
                        i++;
                    }
                }

                XRanges.Add(xRange);
            }

            /// <summary>
            /// Keeps [Min, y - 1] here and returns [y, Max] with a copy of the x ranges, so later
            /// additions to one half do not reach the other. Example: [10, 30].Split(20) leaves
            /// [10, 19] and returns [20, 30].
            /// </summary>
            public ScanLineRange Split(int y) {
                ScanLineRange result = new ScanLineRange { YRange = new IntRange(y, YRange.Max), XRanges = new List<IntRange>(XRanges) };
                YRange = new IntRange(YRange.Min, y - 1);
                return result;
            }
        }

        private static Int32Rect Union(Int32Rect a, Int32Rect b) {
            // An empty rect acts as the identity, so the first Add sets Bounds to that rect.
            if (a.IsEmpty) return b;
            if (b.IsEmpty) return a;
            int x = Math.Min(a.X, b.X);
            int y = Math.Min(a.Y, b.Y);
            int x2 = Math.Max(a.X + a.Width, b.X + b.Width);
            int y2 = Math.Max(a.Y + a.Height, b.Y + b.Height);
            return new Int32Rect(x, y, x2 - x, y2 - y);
        }

        private struct IntRange {
            /// <summary>
            /// Max &lt; Min marks a range as empty, and this value is one such range.
            /// </summary>
            private static IntRange _empty = new IntRange(int.MaxValue, int.MinValue);

            public IntRange(int min, int max) : this() {
                Min = min;
                Max = max;
            }

            public static IntRange Empty {
                get { return _empty; }
            }

            public int Min { get; private set; }

            public int Max { get; private set; }

            public bool IsEmpty {
                get { return Max < Min; }
            }

            public bool Contains(int value) {
                return !IsEmpty && Min <= value && value <= Max;
            }

            public bool Intersects(IntRange range) {
                return !IsEmpty && !range.IsEmpty && Max >= range.Min && Min <= range.Max;
            }

            public override bool Equals(object obj) {
                if (!(obj is IntRange)) return false;
                return this == (IntRange)obj;
            }

            public override int GetHashCode() {
                return Min.GetHashCode() ^ Max.GetHashCode();
            }

            public override string ToString() {
                return string.Format("[{0}, {1}]", Min, Max);
            }

            public static bool operator ==(IntRange range1, IntRange range2) {
                // Any two empty ranges compare equal, whatever their bounds.
                return (range1.IsEmpty && range2.IsEmpty) || (range1.Min == range2.Min && range1.Max == range2.Max);
            }

            public static bool operator !=(IntRange range1, IntRange range2) {
                return !(range1 == range2);
            }

            public static IntRange Union(IntRange range1, IntRange range2) {
                if (range1.IsEmpty) {
                    return range2;
                }
                else if (range2.IsEmpty) {
                    return range1;
                }
                return new IntRange(Math.Min(range1.Min, range2.Min), Math.Max(range1.Max, range2.Max));
            }
        }
    }
}
