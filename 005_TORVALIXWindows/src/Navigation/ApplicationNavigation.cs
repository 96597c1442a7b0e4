using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System;

namespace TORVALIX.Navigation
{
    public class ApplicationNavigation : IApplicationNavigation, INotifyPropertyChanged
    {
        private readonly Stack<INavigationItem> stack = new Stack<INavigationItem>();
        private readonly Stack<INavigationItem> forwardQueue = new Stack<INavigationItem>();

        public static IApplicationNavigation Instance;

        public ApplicationNavigation()
        {
            // The last constructed instance wins, and the progress and PropertyChanged events of
            // every instance use it as sender rather than this.
            ApplicationNavigation.Instance = this;
        }

        /// <summary>
        /// Starts with an empty history, so the first Navigate is raised even for the item that
        /// was current before.
        /// </summary>
        public void Initialize()
        {
            this.ClearHistory();
        }

        /// <summary>
        /// Drops the history.
        /// </summary>
        public void Release()
        {
            this.ClearHistory();
        }

        public void ClearHistory()
        {
            // Neither the cached flags nor Navigating are updated here, so CanNavigateBackward and
            // CanNavigateForward keep their old values until next read.
            while (this.stack.Count > 0)
            {
                this.stack.Pop();
            }

            while (this.forwardQueue.Count > 0)
            {
                this.forwardQueue.Pop();
            }

            this.Previous = null;
        }

        public INavigationItem Previous
        {
            get;
            set;
        }

        public INavigationItem CurrentItem
        {
            get
            {
                // CurrentItem is null only before the first Navigate or after ClearHistory.
                if (this.stack.Count > 0)
                {
                    return this.stack.Peek();
                }
                else
                {
                    return null;
                }
            }
        }

        public bool IsSameItems(INavigationItem item1, INavigationItem item2)
        {
            // Reference equality also makes two nulls equal, so the null check below only sees one
            // null.
            if (item1 == item2)
            {
                return true;
            }
            else if (item1 == null || item2 == null)
            {
                return false;
            }

            if (item1.Type != item2.Type)
            {
                return false;
            }

            if (item1.ResourceId == item2.ResourceId)
                return true;

            // Different ids still count as the same title when IsbnMapper.Map gives equal results
            // for both.
            return TORVALIX.Windows.Data.IsbnMapper.Map(item1.ResourceId) ==
                   TORVALIX.Windows.Data.IsbnMapper.Map(item2.ResourceId);
        }

        public void Navigate(INavigationItem item)
        {
            // if same item, do not navigate.
            if (this.CurrentItem != null && this.IsSameItems(this.CurrentItem, item))
            {
                return;
            }

            // Previous is taken before the push, while CurrentItem is still the page being left.
            this.Previous = this.CurrentItem;

            this.stack.Push(item);

            // If the new page matches the top forward entry, only that entry is dropped and the
            // rest of the forward history survives; any other page discards all forward history.
            if (this.forwardQueue.Count > 0)
            {
                INavigationItem forwardTop = this.forwardQueue.Peek();
                if (this.IsSameItems(item, forwardTop))
                {
                    this.forwardQueue.Pop();
                }
                else
                {
                    this.forwardQueue.Clear();
                }
            }
            // Transition is set before raising Navigating so handlers see the slide direction.
            item.Transition = NavigationTransition.SlideLeft;
            this.OnNavigating(item, NavigationDirection.Forward);
        }

        /// <summary>
        /// Raised when the current page's view model needs to navigate (e.g. tapping an item in a
        /// list item opens a page detail for the item.
        /// </summary>
        public event EventHandler<NavigationEventArgs> Navigating;

        public void UpdateProgress(string msg)
        {
            var handler = this.UpdateProgressEvent;
            if (null != handler)
            {
                // The message itself is passed as the sender argument.
                handler(msg, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raised when working progress indicator should be shown. Can be useful for updating digest
        /// status.
        /// </summary>
        public event EventHandler StartWorkingProgressEvent;

        /// <summary>
        /// Raised when working progress indicator should end.
        /// </summary>
        public event EventHandler StopWorkingProgressEvent;

        public event EventHandler UpdateProgressEvent;

        /// <summary>
        /// Raised to request starting working progress indicator.
        /// </summary>
        public void StartWorkingProgress()
        {
            var handler = this.StartWorkingProgressEvent;
            if (handler != null)
            {
                handler(ApplicationNavigation.Instance, EventArgs.Empty);
            }
        }


        public void StopWorkingProgress()
        {
            var handler = this.StopWorkingProgressEvent;
            if (handler != null)
            {
                handler(ApplicationNavigation.Instance, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the Navigating event.
        /// </summary>
        /// <param name="item">The new navigation item</param>
        /// <param name="direction">The direction of navigation</param>
        private void OnNavigating(INavigationItem item, NavigationDirection direction)
        {
            var handler = this.Navigating;
            if (handler != null)
            {
                NavigationEventArgs e =
                    new NavigationEventArgs()
                    {
                        Item = item,
                        Direction = direction,
                    };
                handler(this, e);

                // Reading both properties refreshes their cached flags and raises PropertyChanged
                // for any that changed. Because of &&, CanNavigateForward is only read when
                // CanNavigateBackward is true, and none of this runs when Navigating has no handlers.
                if (this.CanNavigateBackward && this.CanNavigateForward)
                {
                }
            }
        }

        private bool canGoBack;

        /// <summary>
        /// Gets a value indicating whether the current page can navigate to a previous page.
        /// </summary>
        public bool CanNavigateBackward
        {
            // PropertyChanged fires only from this getter, when a read finds the stack count
            // disagrees with the cached flag; changing the stack alone raises nothing.
            get
            {
                // Determine whether there is more than one item on the backwards stack
                // (the initial "landing" page, is not considered a backwards navigation item)
                bool actual = this.stack.Count > 1;
                if (actual != this.canGoBack)
                {
                    this.canGoBack = actual;
                    var handler = this.PropertyChanged;
                    if (handler != null)
                    {
                        handler(ApplicationNavigation.Instance, new PropertyChangedEventArgs("CanNavigateBackward"));
                    }
                }
                return this.canGoBack;
            }
        }

        private bool canGoForward;

        /// <summary>
        /// Gets a value indicating whether the current page can navigate to its next page.
        /// </summary>
        public bool CanNavigateForward
        {
            get
            {
                // Determine whether there are any items in the forward queue
                bool actual = this.forwardQueue.Count > 0;
                if (actual != this.canGoForward)
                {
                    this.canGoForward = actual;
                    var handler = this.PropertyChanged;
                    if (handler != null)
                    {
                        handler(ApplicationNavigation.Instance, new PropertyChangedEventArgs("CanNavigateForward"));
                    }
                }
                return this.canGoForward;
            }
        }

        /// <summary>
        /// Go back to the previous NavigationItem (if one exists).
        /// </summary>
        public void NavigateBack()
        {
            // Ignore if NavigateBack is called erroneously and we don't have anywhere to go.
            if (this.stack.Count > 1)
            {
                this.Previous = this.CurrentItem;

                // Move current item from Items to Forward
                INavigationItem forwardItem = this.stack.Pop();
                // The page being left becomes the top of the forward stack, so NavigateForward
                // returns to it first.
                this.forwardQueue.Push(forwardItem);

                // Raise OnNavigating event for the newly selected item
                INavigationItem backwardItem = this.stack.Peek();
                backwardItem.Transition = NavigationTransition.SlideRight;
                this.OnNavigating(backwardItem, NavigationDirection.Back);
            }
        }

        /// <summary>
        /// Go forward to the next NavigationItem (if one exists).
        /// </summary>
        public void NavigateForward()
        {
            // Ignore if NavigateForward is called erroneously and we don't have anywhere to go.
            if (this.forwardQueue.Count > 0)
            {
                this.Previous = this.CurrentItem;

                // Move current item from Queue to Backwards stack
                INavigationItem backwardItem = this.forwardQueue.Pop();
                this.stack.Push(backwardItem);

                // Raise OnNavigating event for the newly selected item
                backwardItem.Transition = NavigationTransition.SlideLeft;
                this.OnNavigating(backwardItem, NavigationDirection.Forward);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
