/*
 * Event data for one navigation step: the item, its direction and a settable Cancel flag.
 */
using System;

namespace TORVALIX.Navigation
{
	public class NavigationEventArgs : EventArgs
    {
		public INavigationItem Item { get; set; }
        public NavigationDirection Direction { get; set; }
        public bool Cancel { get; set; }
    }
}
