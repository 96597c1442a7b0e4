/*
 * A filter is a titled list of items, and each item has a display title, an arbitrary tag and a
 * selection flag.
 */
using System.Collections.Generic;


namespace TORVALIX.Store.Services
{
    public class Filter
    {
        public string Title { get; set; }
        public List<FilterItem> FilterItems { get; set; }
    }

    public class FilterItem
    {
        public string Title { get; set; }
        public object Tag { get; set; }
        public bool Selected;
    }
}
