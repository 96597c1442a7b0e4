using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using TORVALIX.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Reflection;

namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// A UniformGrid that virtualizes its children.
    /// It's an alternative to VirtualizingStackPanel for vertical scrolling and thus only supports vertical scrolling.
    /// The children will size themselves in the horizontal direction to fit within the available space.
    /// The major difference between UniformGrid and VirtualizingUniformGrid is that UniformGrid determines
    /// its size to be large enough to accommodate all of its children and VirtualizingUniformGrid determines
    /// its size by taking the constraints of its parent into account.
    /// It can be used in an ItemsPanel in an ItemsControl.
    /// </summary>
    public class VirtualizingUniformGrid : VirtualizingPanel, IScrollInfo
    {
        #region Dependency properties

        /// <summary>
        /// Dependency property definition for the ChildSize property in support of accessors below.
        /// Child width is determined by the Columns property if set to a value other than 0.
        /// Otherwise, the width of this Size determines the width of children.
        /// The child height always uses this Size's height.
        /// </summary>
        public static readonly DependencyProperty ChildSizeProperty =
           DependencyProperty.Register("ChildSize", typeof(Size), typeof(VirtualizingUniformGrid),
           new FrameworkPropertyMetadata(new Size(200, 200),
               FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public Size ChildSize
        {
            get { return (Size)GetValue(ChildSizeProperty); }
            set { SetValue(ChildSizeProperty, value); }
        }

        /// <summary>
        /// Dependency property definition for the Columns property in support of accessors below.
        /// By default (value of 0), this grid will size itself to fit the number of children side by side (if possible), 
        /// horizontally.
        /// When Columns is set to a value other than 0, it will override other sizing determining how many
        /// columns of children the grid will have.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(int), typeof(VirtualizingUniformGrid),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        #endregion Dependency properties

        /// <summary>
        /// Rows realized beyond the viewport on each side. With 3 items per row, up to 12 extra
        /// items are realized above and 12 below.
        /// </summary>
        const int ExtraPopulatedRowCount = 4;

        int _firstPopulatedItemIndex, _lastPopulatedItemIndex;
        /// <summary>
        /// Realized containers in item order. Children keeps these in the same relative order, but
        /// between measures it may also hold recycled containers that DisconnectRecycledContainers
        /// later removes.
        /// </summary>
        List<UIElement> _populatedChildren;

        private Point _offset;
        private TranslateTransform _translateTransform = new TranslateTransform();
        private Size _extent = new Size(0, 0);
        private Size _viewport = new Size(0, 0);

        public VirtualizingUniformGrid()
        {
            // Scrolling moves the whole panel through this transform. Children are arranged at
            // absolute row positions, so a new offset needs no re-arrange.
            this.RenderTransform = _translateTransform;
        }

        #region MeasureOverride

        /// <summary>
        /// The order matters. Scroll info is updated first so GetVisibleRange sees the current
        /// extent and viewport. Out-of-range containers are recycled before generation so they can
        /// be reused, and leftover recycled containers are removed from Children last.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            ScrollViewer scrollOwner = ScrollOwner;
            EnsurePopulatedChildren();

            UpdateScrollInfo(availableSize);

            // Determine if we are going to need more/less children
            GetVisibleRange(out _firstPopulatedItemIndex, out _lastPopulatedItemIndex);

            RecycleContainers();

            IItemContainerGenerator generator = this.ItemContainerGenerator;

            GeneratorPosition startPos = generator.GeneratorPositionFromIndex(_firstPopulatedItemIndex);
            // An Offset of 0 means the item at this index is already realized, so its container
            // sits at startPos.Index. Otherwise the first item lies after that realized one, so
            // its container goes one slot later.
            int childPopulatedIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;

            int itemIndex;
            bool newlyRealized;
            UIElement child;
            // allowStartingAtRealizedItem is true so generation can begin at an item whose
            // container already exists.
            using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
            {
                for (itemIndex = _firstPopulatedItemIndex; itemIndex <= _lastPopulatedItemIndex; ++itemIndex)
                {
                    // A null container is skipped without advancing childPopulatedIndex.
                    child = generator.GenerateNext(out newlyRealized) as UIElement;
                    if (child == null)
                        continue;

                    if (newlyRealized)
                    {
                        // Recycled or kept containers may already be in Children at another
                        // position, and InsertContainer moves them. New ones are only inserted.
                        InsertContainer(childPopulatedIndex, child, false);
                    }
                    else
                    {
                        // check if item needs to be moved into a new position in the Children collection
                        if (childPopulatedIndex >= _populatedChildren.Count || !object.ReferenceEquals(_populatedChildren[childPopulatedIndex], child))
                            InsertContainer(childPopulatedIndex, child, true);
                    }
                    ++childPopulatedIndex;

                    // Children are measured at ChildSize even when Columns makes them wider or
                    // narrower; ArrangeChild applies the actual column width.
                    child.Measure(ChildSize);
                }
            }

            DisconnectRecycledContainers();

            // The panel takes all of the offered size. The scrollable size is reported through the
            // extent instead.
            return availableSize;
        }

        #endregion // MeasureOverride

        #region ArrangeOverride

        protected override Size ArrangeOverride(Size finalSize)
        {
            UpdateScrollInfo(finalSize);

            IItemContainerGenerator generator = this.ItemContainerGenerator;
            for (int i = 0; i < Children.Count; i++)
            {
                UIElement child = Children[i];
                // Maps each visual child to its item index. Containers with no item get -1, and
                // ArrangeChild moves them off screen.
                int itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                ArrangeChild(itemIndex, child, finalSize);
            }

            return finalSize;
        }

        #endregion // ArrangeOverride

        protected override void OnRender(DrawingContext dc)
        {
            Brush background = Background;
            if (background != null)
            {
                // The panel is shifted by the scroll transform, so the background is drawn over
                // the full extent height rather than only the render height.
                dc.DrawRectangle(background, null, new System.Windows.Rect(0, 0, RenderSize.Width, ExtentHeight));
            }
        }

        protected override void BringIndexIntoView(int index)
        {
            int itemsPerRow = CalculateChildrenPerRow(RenderSize);
            // For example, index 7 with 3 items per row and a height of 200 lies in row 2, so the
            // span 400 to 600 is brought into view.
            double minY = (index / itemsPerRow) * ChildSize.Height;
            double maxY = minY + ChildSize.Height;
            MakeVisible(minY, maxY);
        }

        #region Container recycling

        /// <summary>
        /// Built once, from whatever Children holds at the first measure.
        /// </summary>
        private void EnsurePopulatedChildren()
        {
            if (_populatedChildren == null)
            {
                _populatedChildren = new List<UIElement>(Children.Count);
                for (int i = 0; i < Children.Count; ++i)
                {
                    _populatedChildren.Add(Children[i]);
                }
            }
        }

        /// <summary>
        /// Keeps Children in the same relative order as _populatedChildren by placing the container
        /// right after the visual position of the previous populated child.
        /// </summary>
        private void InsertContainer(int populatedChildIndex, UIElement container, bool isRecycled)
        {
            int visualIndex = 0;

            UIElementCollection visualChildren = this.Children;
            if (populatedChildIndex > 0)
            {
                visualIndex = VisualChildIndexFromPopulatedChildIndex(populatedChildIndex - 1);

                // start inserting after the previous visual child
                ++visualIndex;
            }

            // A recycled container that is already in place only has its list entry and
            // preparation updated.
            if (isRecycled && visualIndex < visualChildren.Count && object.ReferenceEquals(visualChildren[visualIndex], container))
            {
                // no need to insert because container is already where it belongs
            }
            else
            {
                // insert the container into the correct place
                if (visualIndex < visualChildren.Count)
                {
                    if (isRecycled && VisualTreeHelper.GetParent(container) != null)
                    {
                        int containerIndex = visualChildren.IndexOf(container);
                        RemoveInternalChildRange(containerIndex, 1);
                        // Removing a container that sits before the target position shifts that
                        // position left by one.
                        if (containerIndex < visualIndex)
                        {
                            --visualIndex;
                        }
                        InsertInternalChild(visualIndex, container);
                    }
                    else
                    {
                        InsertInternalChild(visualIndex, container);
                    }
                }
                else
                {
                    if (isRecycled && VisualTreeHelper.GetParent(container) != null)
                    {
                        int containerIndex = visualChildren.IndexOf(container);
                        RemoveInternalChildRange(containerIndex, 1);
                        AddInternalChild(container);
                    }
                    else
                    {
                        AddInternalChild(container);
                    }
                }
            }

            // Add it to the list of populated children
            if (isRecycled)
            {
                // The container is removed first so it never appears twice in the list after
                // moving.
                if (_populatedChildren.Contains(container))
                    _populatedChildren.Remove(container);
            }
            _populatedChildren.Insert(populatedChildIndex, container);


            // Prepare the item
            ItemContainerGenerator.PrepareItemContainer(container);
        }

        /// <summary>
        /// get visual child index given the corresponding populated child index
        /// </summary>
        /// <param name="populatedChildIndex"></param>
        /// <returns></returns>
        int VisualChildIndexFromPopulatedChildIndex(int populatedChildIndex)
        {
            // The search starts at the populated index, because Children holds the populated
            // children in the same order, possibly with other containers between them. If the
            // child is not found, the populated index itself is returned.
            if (populatedChildIndex < _populatedChildren.Count)
            {
                // try next sibling
                UIElement child = _populatedChildren[populatedChildIndex];
                UIElementCollection visualChildren = this.Children;
                for (int visualChildIndex = populatedChildIndex; visualChildIndex < visualChildren.Count; ++visualChildIndex)
                {
                    if (object.ReferenceEquals(visualChildren[visualChildIndex], child))
                        return visualChildIndex;
                }
            }

            return populatedChildIndex;
        }

        /// <summary>
        /// recycle any containers that are no longer within the visible range
        /// </summary>
        private void RecycleContainers()
        {
            // With no visual children there is nothing to recycle, and the list is cleared to
            // match.
            if (Children.Count == 0)
            {
                _populatedChildren.Clear();
                return;
            }

            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            IItemContainerGenerator generator = ItemContainerGenerator;

            int firstIndexToRecycle = -1;
            int childCount = 0;

            int populatedChildCount = _populatedChildren.Count;
            for (int i = 0; i < populatedChildCount; ++i)
            {
                bool outOfRange = false;

                var pos = new GeneratorPosition(i, 0);
                // Position (i, 0) is the generator's i-th realized container. This lines up with
                // _populatedChildren[i] only while both lists keep the same order.
                int itemIndex = generator.IndexFromGeneratorPosition(pos);

                // the index is -1 for containers that are in the pool.
                if (itemIndex < 0 || !Children.Contains(_populatedChildren[i]))
                {
                    // live list is out of synch with reality - maybe not all containers
                    // get recycled on scrolling?  Just remove the spurious data.
                    _populatedChildren.RemoveAt(i);
                    // Steps back so the entry that shifted into slot i is examined next, and keeps
                    // the count in step.
                    --i;
                    --populatedChildCount;
                }
                else if (itemIndex < _firstPopulatedItemIndex || itemIndex > _lastPopulatedItemIndex)
                {
                    outOfRange = true;
                }

                if (outOfRange)
                {
                    if (firstIndexToRecycle == -1)
                    {
                        // begin recycle range
                        firstIndexToRecycle = i;
                        childCount = 1;
                    }
                    else
                    { // extend recycle range
                        ++childCount;
                    }
                }
                else
                {
                    // A contiguous run of out-of-range containers is recycled in one call once an
                    // in-range child ends it. For example, with realized items 0 to 9 and a range
                    // of 4 to 9, items 0 to 3 go in a single Recycle(position 0, count 4).
                    if (childCount > 0)
                    {
                        // recycle previous block
                        GeneratorPosition blockStart = new GeneratorPosition(firstIndexToRecycle, 0);
                        ((IRecyclingItemContainerGenerator)ItemContainerGenerator).Recycle(blockStart, childCount);

                        // remove recycled ones from live list
                        _populatedChildren.RemoveRange(firstIndexToRecycle, childCount);
                        populatedChildCount -= childCount;

                        // After the run is removed, the current in-range child sits childCount
                        // slots earlier, so i is moved back to keep pointing at it.
                        i -= childCount;

                        // reset recycle range
                        childCount = 0;
                        firstIndexToRecycle = -1;
                    }
                }
            }

            // A run that reaches the end of the list is recycled here. An
            // InvalidOperationException from Recycle is ignored, and the entries are still removed
            // from the list.
            if (childCount > 0)
            {
                GeneratorPosition blockStart = new GeneratorPosition(firstIndexToRecycle, 0);
                try
                {
                    ((IRecyclingItemContainerGenerator)ItemContainerGenerator).Recycle(blockStart, childCount);
                }
                catch (InvalidOperationException)
                {
                }
                _populatedChildren.RemoveRange(firstIndexToRecycle, childCount);
            }
        }

        /// <summary>
        /// Walks Children and _populatedChildren together. Any visual child that is not the next
        /// expected populated child is treated as recycled, and each contiguous run of them is
        /// removed with a single RemoveInternalChildRange.
        /// </summary>
        private void DisconnectRecycledContainers()
        {
            int testChildIndex = 0;
            UIElement testPopulatedChild = _populatedChildren.Count > 0 ? _populatedChildren[0] : null;

            UIElementCollection visualChildren = this.Children;
            int firstRecycledChildIndex = -1;
            int recycledChildCount = 0;
            for (int childIndex = 0; childIndex < visualChildren.Count; ++childIndex)
            {
                UIElement child = visualChildren[childIndex];
                if (object.ReferenceEquals(child, testPopulatedChild))
                {
                    if (recycledChildCount > 0)
                    {
                        RemoveInternalChildRange(firstRecycledChildIndex, recycledChildCount);
                        // After the removal the matched child has shifted down by the run length,
                        // so the index follows it.
                        childIndex -= recycledChildCount;
                        recycledChildCount = 0;
                        firstRecycledChildIndex = -1;
                    }

                    ++testChildIndex;
                    if (testChildIndex < _populatedChildren.Count)
                    {
                        testPopulatedChild = _populatedChildren[testChildIndex];
                    }
                    else
                    {
                        testPopulatedChild = null;
                    }
                }
                else
                {
                    if (firstRecycledChildIndex == -1)
                    {
                        firstRecycledChildIndex = childIndex;
                    }
                    ++recycledChildCount;
                }
            }

            if (recycledChildCount > 0)
            {
                RemoveInternalChildRange(firstRecycledChildIndex, recycledChildCount);
            }
        }

        [Conditional("DEBUG")]
        private void ValidateRecyclingState()
        {
            foreach (UIElement populatedChild in _populatedChildren)
            {
            }
        }

        /// <summary>
        /// Calls are compiled only when DEBUG_CONTAINER_RECYCLING is defined.
        /// </summary>
        [Conditional("DEBUG_CONTAINER_RECYCLING")]
        static void DebugMessage(string message)
        {
            Debug.WriteLine(message);
        }

        #endregion Container recycling

        #region Layout specific code

        /// <summary>
        /// With Columns 4 and a width of 1000, each child is 250 wide. The height is always
        /// ChildSize.Height. An infinite width keeps ChildSize.Width.
        /// </summary>
        private Size GetActualChildSize(Size availableSize)
        {
            // determine the size we should make it 
            Size size = ChildSize;

            if (Columns > 0 && !double.IsInfinity(availableSize.Width))
            {  // divvy up the available width evenly among the columns
                size.Width = availableSize.Width / Columns;
            }

            return size;
        }

        /// <summary>
        /// For example, 10 items at 3 per row and a height of 200 give ceil(10/3) = 4 rows, so the
        /// extent is 800 high and 3 child widths wide.
        /// </summary>
        private Size CalculateExtent(Size availableSize, int itemCount)
        {
            // calculate the Extent of the panel
            int childrenPerRow = CalculateChildrenPerRow(availableSize);

            Size childSize = GetActualChildSize(availableSize);

            // calculate extent
            return new Size(childrenPerRow * childSize.Width,
                childSize.Height * System.Math.Ceiling((double)itemCount / (double)childrenPerRow));
        }

        /// <summary>
        /// Items per row is taken from _extent, so UpdateScrollInfo must run first. For example,
        /// with an offset of 450, a row height of 200, a viewport of 500 and 3 per row, the visible
        /// range is 6 to 14, and the 4 extra rows widen it to 0 to 26, capped at itemCount - 1.
        /// With no items the last index is -1 and nothing is generated.
        /// </summary>
        private void GetVisibleRange(out int firstVisibleItemIndex, out int lastVisibleItemIndex)
        {
            int itemsPerRow = CalculateChildrenPerRow(_extent);

            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

            // first, calculate the indices of the visible range
            firstVisibleItemIndex = (((int)System.Math.Floor(_offset.Y / ChildSize.Height)) * itemsPerRow);
            lastVisibleItemIndex = ((int)System.Math.Ceiling(((_offset.Y + _viewport.Height) / ChildSize.Height)) * itemsPerRow) - 1;

            // next, extend the range to include extra container rows above and below
            firstVisibleItemIndex = Math.Max(0, firstVisibleItemIndex - (ExtraPopulatedRowCount * itemsPerRow));
            lastVisibleItemIndex = Math.Min(lastVisibleItemIndex + (ExtraPopulatedRowCount * itemsPerRow), itemCount - 1);
        }

        private void ArrangeChild(int itemIndex, UIElement child, Size finalSize)
        {
            if (itemIndex < 0)
            {
                // move off screen
                child.Arrange(new Rect(-1000, -1000, 0, 0));
                return;
            }

            int itemsPerRow = CalculateChildrenPerRow(finalSize);
            Size childSize = GetActualChildSize(finalSize);


            // With 3 per row, item 7 lands in row 2, column 1.
            int row = itemIndex / itemsPerRow;
            int col = itemIndex % itemsPerRow;

            child.Arrange(new Rect(col * childSize.Width, row * childSize.Height, childSize.Width, childSize.Height));
        }

        /// <summary>
        /// Columns wins when it is positive. An infinite width puts every current child in one row.
        /// Otherwise it is floor(width / ChildSize.Width), at least 1; for example, a width of 650
        /// with children 200 wide gives 3.
        /// </summary>
        private int CalculateChildrenPerRow(Size availableSize)
        {
            // Figure out how many children to have per row
            int childrenPerRow = Columns;

            // if Columns is not set then calculate it based on the availableSize and child width
            if (childrenPerRow <= 0)
            {
                if (availableSize.Width == Double.PositiveInfinity)
                    childrenPerRow = Math.Max(1, Children.Count);
                else
                    childrenPerRow = Math.Max(1, (int)System.Math.Floor(availableSize.Width / ChildSize.Width));
            }
            return childrenPerRow;
        }

        /// <summary>
        /// A change in extent invalidates the visual because OnRender paints the background to the
        /// extent height. Any change re-clamps the offset so it stays valid after items are removed
        /// or the viewport grows.
        /// </summary>
        private void UpdateScrollInfo(Size availableSize)
        {
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

            // See how big we are
            Size newExtent = CalculateExtent(availableSize, itemCount);

            bool invalidateScrollInfo = false;

            if (newExtent != _extent)
            {
                _extent = newExtent;
                invalidateScrollInfo = true;
                InvalidateVisual();
            }

            if (availableSize != _viewport)
            {
                _viewport = availableSize;
                invalidateScrollInfo = true;
            }

            // If we have an owner and ScrollInfo has been invalidated then
            // clean up the offset and tell the owner
            if (invalidateScrollInfo && _owner != null)
            {
                // notifyIsScrolling is false so a layout-driven correction never raises
                // IsScrolling or starts the animated subclass's scroll animation.
                SetVerticalOffsetCore(_offset.Y, false);
                _owner.InvalidateScrollInfo();
            }
        }

        #endregion Layout specific code

        #region IScrollInfo Members

        public ScrollViewer ScrollOwner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        private ScrollViewer _owner;

        public bool CanHorizontallyScroll
        {
            get { return _canHorizontallyScroll; }
            set { _canHorizontallyScroll = value; }
        }

        private bool _canHorizontallyScroll;

        public bool CanVerticallyScroll
        {
            get { return _canVerticallyScroll; }
            set { _canVerticallyScroll = value; }
        }

        private bool _canVerticallyScroll;

        public double HorizontalOffset
        {
            get { return _offset.X; }
        }

        public double VerticalOffset
        {
            get { return _offset.Y; }
        }

        public double ExtentHeight
        {
            get { return _extent.Height; }
        }

        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        public double ViewportHeight
        {
            get { return _viewport.Height; }
        }

        public double ViewportWidth
        {
            get { return _viewport.Width; }
        }

        /// <summary>
        /// Line and wheel steps move one row height, and page steps move one viewport height. All
        /// are clamped by SetVerticalOffsetCore.
        /// </summary>
        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - ChildSize.Height);
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + ChildSize.Height);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - _viewport.Height);
        }

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + _viewport.Height);
        }


        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - ChildSize.Height);
        }

        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + ChildSize.Height);
        }

        /// <summary>
        /// Horizontal members do nothing; the horizontal offset is never assigned and stays 0.
        /// </summary>
        public void LineLeft()
        {
        }

        public void LineRight()
        {
        }

        /// <summary>
        /// Only the vertical span is brought into view. The rectangle is returned unchanged.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            GeneralTransform visualTransform = visual.TransformToVisual(this);
            Rect visualRect = visualTransform.TransformBounds(rectangle);
            MakeVisible(visualRect.Top, visualRect.Bottom);
            return rectangle;
        }

        /// <summary>
        /// Scrolls the least amount needed, with 15 units of padding on each side. For example,
        /// with an offset of 0 and a viewport of 500, the span 600 to 800 sets the offset to 815 -
        /// 500 = 315. A span taller than the viewport aligns its top.
        /// </summary>
        private void MakeVisible(double top, double bottom)
        {
            // add some padding
            top -= 15;
            bottom += 15;

            if (top < VerticalOffset)
            {
                SetVerticalOffset(top);
            }
            else if (bottom > (VerticalOffset + ViewportHeight))
            {
                SetVerticalOffset(bottom - ViewportHeight);
            }
        }

        public void MouseWheelLeft()
        {
        }

        public void MouseWheelRight()
        {
        }

        public void PageLeft()
        {
        }

        public void PageRight()
        {
        }

        public void SetHorizontalOffset(double offset)
        {
        }

        protected double ClampVerticalOffset(double offsetParameter)
        {
            // A negative offset, or content that fits in the viewport, gives 0. An offset past the
            // end snaps to extent - viewport; for example, with an extent of 800, a viewport of
            // 500 and a requested offset of 400, the result is 300.
            if (offsetParameter < 0 ||
                _viewport.Height >= _extent.Height)
            {
                offsetParameter = 0;
            }
            else if (offsetParameter + _viewport.Height >= _extent.Height)
            {
                offsetParameter = _extent.Height - _viewport.Height;
            }

            return offsetParameter;
        }

        public void SetVerticalOffset(double offsetParameter)
        {
            SetVerticalOffsetCore(offsetParameter, true);
        }

        protected virtual void SetVerticalOffsetCore(double offsetParameter, bool notifyIsScrolling)
        {
            offsetParameter = ClampVerticalOffset(offsetParameter);

            // Work is done only on an actual change. The measure that follows realizes containers
            // for the new range.
            if (_offset.Y != offsetParameter)
            {
                if (notifyIsScrolling)
                    OnScrollingStarted();

                _offset.Y = offsetParameter;
                if (_owner != null)
                    _owner.InvalidateScrollInfo();
                // Content moves up by the offset.
                _translateTransform.Y = -offsetParameter;

                // Force us to realize the correct children
                InvalidateMeasure();
            }
        }

        #endregion IScrollInfo Members

        #region Auxillary methods

        /// <summary>
        /// Retrieves the number of items that are displayed per row by the given UniformGrid
        /// </summary>
        /// <param name="itemsControl">The UniformGrid</param>
        /// <returns>The number of items that are displayed per row</returns>
        public static int GetItemsPerRow(ItemsControl itemsControl)
        {
            VirtualizingUniformGrid uniformGrid = GetVirtualizingUniformGrid(itemsControl);
            if (uniformGrid != null)
            {
                return uniformGrid.CalculateChildrenPerRow(uniformGrid.RenderSize);
            }

            return 0;
        }

        /// <summary>
        /// Retrieves the number of items displayed on a single page
        /// </summary>
        /// <param name="itemsControl">The UniformGrid that holds the items</param>
        /// <returns>The number of items that is displayed</returns>
        public static int GetItemsPerPage(ItemsControl itemsControl)
        {
            VirtualizingUniformGrid uniformGrid = GetVirtualizingUniformGrid(itemsControl);
            if (uniformGrid != null)
            {
                int itemsPerRow = uniformGrid.CalculateChildrenPerRow(uniformGrid.RenderSize);
                // Counts only fully visible rows; for example, a height of 700 with rows 200 high
                // gives 3 rows.
                int rows = (int)Math.Floor(uniformGrid.ActualHeight / uniformGrid.ChildSize.Height);
                return itemsPerRow * rows;
            }

            return 0;
        }

        private static VirtualizingUniformGrid GetVirtualizingUniformGrid(ItemsControl itemsControl)
        {
            // The items host is read through the non-public ItemsHost property. The result is null
            // when the host is not a VirtualizingUniformGrid.
            PropertyInfo itemsHostPropertyInfo = typeof(ItemsControl).GetProperty("ItemsHost", BindingFlags.NonPublic | BindingFlags.Instance);
            Panel itemsHost = (Panel)itemsHostPropertyInfo.GetValue(itemsControl, null);
            return itemsHost as VirtualizingUniformGrid;
        }

        #endregion Auxillary methods

        #region IsScrolling

        private static readonly DependencyPropertyKey IsScrollingPropertyKey =
            DependencyProperty.RegisterReadOnly("IsScrolling", typeof(bool), typeof(VirtualizingUniformGrid), new PropertyMetadata(false));

        public static readonly DependencyProperty IsScrollingProperty =
            IsScrollingPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets a value indicating whether the grid is scrolling now
        /// </summary>
        public bool IsScrolling
        {
            get { return (bool)GetValue(IsScrollingProperty); }
            protected set { SetValue(IsScrollingPropertyKey, value); }
        }

        private void OnScrollingStarted()
        {
            IsScrolling = true;
            // IsScrolling stays true until the next layout pass, and the handler then detaches
            // itself.
            this.LayoutUpdated += new EventHandler(VirtualizingUniformGrid_LayoutUpdated);
        }

        private void VirtualizingUniformGrid_LayoutUpdated(object sender, EventArgs e)
        {
            IsScrolling = false;
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added earlier.
            this.LayoutUpdated -= new EventHandler(VirtualizingUniformGrid_LayoutUpdated);
        }

        #endregion
    }
}
