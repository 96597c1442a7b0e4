/*
 * A WrapPanel replacement that splits the cross axis into equal rows (horizontal) or columns
 * (vertical). The number of rows is estimated as the children's total natural length divided by
 * the available length, rounded up. Measure derives that count, re-measures each child capped at
 * one row's share, and reports a size. Arrange recomputes the count from the children's
 * DesiredSize, places each child at a running offset within a row whose thickness is that share,
 * and moves to the next row using a two-child-lengths rule. Arrange depends on the DesiredSize
 * values left by the second measure pass.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace TORVALIX.Mirevex.Windows.Views.Shared
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;

    /// <summary>
    /// A WrapPanel with small modification to work better in ItemsControls
    /// </summary>
    public class StretchingWrapPanel : WrapPanel
    {
        /// <summary>
        /// Measures children twice. The first pass is unconstrained, to learn natural sizes; the
        /// second caps each child at an even share of the available extent. The panel reports
        /// the whole available size as its desired size, or the children's extent along an unbounded axis.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // The base WrapPanel result is discarded; every child is measured again below.
            base.MeasureOverride(availableSize);

            Size curLineSize = new Size(0.0, 0.0);
            if (Orientation == Orientation.Horizontal)
            {
                double rowMinHeight = 0.0;
                double totalWidth = 0;
                foreach (UIElement child in Children)
                {
                    // An unbounded constraint yields each child's natural size, and those widths
                    // are summed into totalWidth.
                    child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    totalWidth += child.DesiredSize.Width;
                    if (curLineSize.Width > availableSize.Width - child.DesiredSize.Width)
                    {
                        curLineSize.Height = curLineSize.Height + child.DesiredSize.Height;
                        curLineSize.Width = 0.0;
                    }
                    else
                    {
                        curLineSize.Width = curLineSize.Width + child.DesiredSize.Width;
                        rowMinHeight = Math.Max(rowMinHeight, curLineSize.Height);
                    }
                }

                // For example, widths 120 + 150 + 200 = 470 in an available width of 200 give
                // Math.Ceiling(2.35) = 3 rows. An unbounded width counts as 1 row.
                double rowsCount = Double.IsInfinity(availableSize.Width) ? 1.0 : Math.Ceiling(totalWidth / availableSize.Width);
                // Each row's share of the available height. For example, a height of 300 over 3
                // rows gives 100, and an unbounded height gives an unbounded share.
                double rowMinWidth = (availableSize.Height / rowsCount);
                double rowHeight = 0.0;

                foreach (UIElement child in Children)
                {
                    // Caps each child's height at the row share and leaves its width free;
                    // rowHeight keeps the tallest result.
                    child.Measure(new Size(Double.PositiveInfinity, rowMinWidth));
                    rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
                }
                // An unbounded height reports the tallest child times the row count. For example,
                // a tallest child of 80 over 3 rows reports 240.
                return new Size(Double.IsInfinity(availableSize.Width) ? totalWidth : availableSize.Width,
                    Double.IsInfinity(availableSize.Height) ? rowHeight * rowsCount : availableSize.Height);
            }
            else
            {
                double columnMinWidth = 0.0;
                double totalHeight = 0;
                foreach (UIElement child in Children)
                {
                    child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    totalHeight += child.DesiredSize.Height;
                    if (curLineSize.Height > availableSize.Height - child.DesiredSize.Height)
                    {
                        curLineSize.Width = curLineSize.Width + child.DesiredSize.Width;
                        curLineSize.Height = 0.0;
                    }
                    else
                    {
                        curLineSize.Height = curLineSize.Height + child.DesiredSize.Height;
                        columnMinWidth = Math.Max(curLineSize.Width, columnMinWidth);
                    }
                }

                // Mirrors the horizontal branch with axes swapped: column count from summed
                // heights, then each column's share of the width.
                double columnsCount = Double.IsInfinity(availableSize.Height) ? 1.0 : Math.Ceiling(totalHeight / availableSize.Height);
                double columnMinHeight = (availableSize.Width / columnsCount);
                double columnWidth = 0.0;

                foreach (UIElement child in Children)
                {
                    // Caps each child's width at the column share, and columnWidth keeps the
                    // widest result.
                    child.Measure(new Size(columnMinHeight, Double.PositiveInfinity));
                    columnWidth = Math.Max(columnWidth, child.DesiredSize.Width);
                }
                return new Size(Double.IsInfinity(availableSize.Width) ? columnWidth * columnsCount : availableSize.Width,
                    Double.IsInfinity(availableSize.Height) ? totalHeight : availableSize.Height);

            }
        }

        /// <summary>
        /// Counts here come from DesiredSize after the capped measure, so they can differ from the
        /// counts found during measure.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size curLineSize = new Size(0.0, 0.0);

            if (Orientation == Orientation.Horizontal)
            {
                double totalWidth = 0;
                foreach (FrameworkElement child in Children)
                {
                    totalWidth += child.DesiredSize.Width;
                }

                // Without any width the row count would be zero. An empty panel returns an empty
                // size, as the vertical branch does.
                if (Children.Count == 0)
                {
                    return curLineSize;
                }
                // A non-empty panel whose widths sum to zero throws, while the vertical branch
                // returns an empty size when heights sum to zero.
                if (totalWidth == 0)
                {
                    throw new NotSupportedException("Elements in a horizontally-aligned StretchingWrapPanel must declare width");
                }

                // For example, a total of 470 in a final width of 200 gives 3 rows, each 300 / 3 =
                // 100 tall for a final height of 300.
                double rowsCount = Math.Ceiling(totalWidth / finalSize.Width);
                double rowMinWidth = (finalSize.Height / rowsCount);

                int currentRow = 0;
                foreach (UIElement child in Children)
                {
                    // Every child gets the full row height regardless of its own height; x is the
                    // running width and y is the row index times the row height.
                    Rect rcChild = new Rect(curLineSize.Width, rowMinWidth * currentRow, child.DesiredSize.Width, rowMinWidth);
                    child.Arrange(rcChild);

                    // Wraps after a child once less than two of its widths remain past its own x.
                    // For example, with 100-wide children in 400, children at x 0, 100, 200 and 300
                    // share a row and the next starts a new one.
                    if (curLineSize.Width > finalSize.Width - child.DesiredSize.Width * 2)
                    {
                        curLineSize.Height = curLineSize.Height + child.DesiredSize.Height;
                        curLineSize.Width = 0.0;
                        currentRow++;
                    }
                    else
                    {
                        curLineSize.Width = curLineSize.Width + child.DesiredSize.Width;
                    }
                }
                // Claims the whole final size, even if fewer rows than the estimate were used.
                return finalSize;
            }
            else
            {
                double totalHeight = 0;
                foreach (FrameworkElement child in Children)
                {
                    totalHeight += child.DesiredSize.Height;
                }

                // Covers an empty panel too; in that case no child is arranged.
                if (totalHeight == 0)
                {
                    return curLineSize;
                }

                double columnsCount = Math.Ceiling(totalHeight / finalSize.Height);
                double columnMinHeight = (finalSize.Width / columnsCount);

                int currentColumn = 0;
                foreach (UIElement child in Children)
                {
                    // Every child gets the full column width, with its own height, at a y given by
                    // the running height.
                    Rect rcChild = new Rect(columnMinHeight * currentColumn, curLineSize.Height, columnMinHeight, child.DesiredSize.Height);
                    child.Arrange(rcChild);

                    // Uses the same two-lengths wrap rule as the horizontal branch, applied to
                    // heights.
                    if (curLineSize.Height > finalSize.Height - child.DesiredSize.Height * 2)
                    {
                        curLineSize.Width = curLineSize.Width + child.DesiredSize.Width;
                        curLineSize.Height = 0.0;
                        currentColumn++;
                    }
                    else
                    {
                        curLineSize.Height = curLineSize.Height + child.DesiredSize.Height;
                    }
                }
                return finalSize;
            }
        }
    }
}
