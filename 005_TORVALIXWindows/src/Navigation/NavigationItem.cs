/*
 * Describes one navigation target: the view type, its parameters, title, transition and
 * RetainControl flag. Each new item starts with RetainControl false and a fresh GUID string as its
 * ResourceId.
 */
using System;
using System.Collections.Generic;
namespace TORVALIX.Navigation
{
	public class NavigationItem : INavigationItem
    {
		public NavigationItem()
        {
            RetainControl = false;
            ResourceId = Guid.NewGuid().ToString();
        }

        public string ResourceId { get; set; }

		public Type Type { get; set; }
        public object Parameters { get; set; }

        public string Title { get; set; }

        public bool RetainControl { get; set; }

        public NavigationTransition Transition { get; set; }
    }
}
